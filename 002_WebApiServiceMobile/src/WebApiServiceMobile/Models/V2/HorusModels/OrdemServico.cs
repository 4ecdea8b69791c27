/*
 * Builds and runs SQL Server queries that list, search and detail service orders for the mobile
 * API, and maps most result rows through the OrdemServicoBase or OrdemServico mappers. The search
 * methods share one SELECT shape: a technician CTE, an address CTE that exposes the client's main
 * address as CodInterno 0, and a Prazo computed from Agendada. They take their WHERE text from
 * CriarCondicaoBuscaOSs or CriarCondicaoBuscaOSsRota and bind the eight date parameters those
 * fragments may reference. Whether an order is in atendimento comes from today's OSNotificações
 * rows, read through BuscarPlanilhasEmAtendimento or BuscarPlanilhaOsAtendimento and merged in
 * after mapping. Rows are then filtered in memory by statusPrazo and Prazo and collapsed by
 * codigo, and further methods list a unidade's clients and the products that have stock for an
 * order's company.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    /// <summary>
    /// Extends OrdemServicoBase with the detail fields that BuscarDetalhesOs fills. Every member
    /// here is static, and each method that builds a SqlCommand opens its own connection from
    /// Funcoes.ConnString(false), so calls share no state.
    /// </summary>
    public class OrdemServico : OrdemServicoBase
    {
        public string telefoneCliente;
        public string telefoneTecnico;
        public int codigoUnidade;
        public string bairro;
        /// <summary>
        /// Set by BuscarDetalhesOs through MapToTecnicoOs from the same row as the order. That row
        /// exists only when the technician is an active type Z record, because the query
        /// inner-joins that CTE.
        /// </summary>
        public ClienteOsBase tecnico;
        /// <summary>
        /// Set by BuscarDetalhesOs through MapToClienteOs from the order's own row.
        /// </summary>
        public ClienteOsBase cliente;
        public string statusAtendimento;
        public double latitude;
        public double longitude;
        public string observacoes;
        public string observacoesFechamento;
        /// <summary>
        /// Loaded by BuscarDetalhesOs in a separate call keyed by the order's planilha, not read
        /// from the detail row. It stays null when no order is found.
        /// </summary>
        public List<ServicoOs> servicos;
        /// <summary>
        /// Loaded the same way as servicos, through ProdutoOs.BuscarProdutosDetalhesOs and the
        /// planilha.
        /// </summary>
        public List<ProdutoDetalheOs> produtos;
        /// <summary>
        /// Carries only the unidades whose active type Z technicians limit BuscarOSsEmAtendimento.
        /// The list is joined verbatim into an IN list, so it must hold at least one value.
        /// </summary>
        public struct BuscarOSsEmAtendimentoParams {
            public List<int> unidades;
        }
        /// <summary>
        /// Search filters for BuscarOSs. Because this is a struct it is copied on each call, so the
        /// quoting that CriarCondicaoBuscaOSs applies to its text lists never reaches the caller's
        /// value. A null or empty list means no filter on that field.
        /// </summary>
        public struct BuscarOSsParams {
            /// <summary>
            /// Status codes. T, null or an empty list stands for A, B, F and E together, and a list
            /// holding only B widens to B, F and E, as GetStatusQuery shows.
            /// </summary>
            public List<string> status;
            /// <summary>
            /// Not part of the WHERE fragment. It limits the technician CTE, so orders whose
            /// technician belongs to another unidade drop out through the inner join.
            /// </summary>
            public List<int> unidades;
            public List<int> tecnicos;
            public List<int> empresas;
            public List<int> gerentes;
            public List<int> atividades;
            public List<int> defeitos;
            public List<string> prioridades;
            public List<string> tipos;
            /// <summary>
            /// Applied after mapping, against the statusPrazo value the mapper computes, not in
            /// SQL.
            /// </summary>
            public List<string> statusPrazo;
            public List<string> cidades;
            public List<string> bairros;
            /// <summary>
            /// A bound left at DateTime.MinValue is ignored. This range is tested twice: against
            /// OSs.DataFechamento in SQL and against the row's Prazo in memory, so an order must
            /// pass both.
            /// </summary>
            public BuscarOSsDateParams dataEncerramento;
            public BuscarOSsDateParams dataAbertura;
            public BuscarOSsDateParams dataAgendamento;
            public BuscarOSsDateParams dataEntrega;
            /// <summary>
            /// When true, BuscarOSs drops every order whose planilha is a key of
            /// BuscarPlanilhasEmAtendimento, that is, every order flagged emAtendimento.
            /// </summary>
            public bool ocultarOsEmRota;
            public List<int> areas;
            public List<int> subAreas;
        }
        /// <summary>
        /// Has the same filters as BuscarOSsParams except status and ocultarOsEmRota, because route
        /// searches accept status A only. Adds codigoRota.
        /// </summary>
        public struct BuscarOSsRotaParams
        {
            public List<int> unidades;
            public List<int> tecnicos;
            public List<int> empresas;
            public List<int> gerentes;
            public List<int> atividades;
            public List<int> defeitos;
            public List<string> prioridades;
            public List<string> tipos;
            public List<string> statusPrazo;
            public List<string> cidades;
            public List<string> bairros;
            public BuscarOSsDateParams dataEncerramento;
            public BuscarOSsDateParams dataAbertura;
            public BuscarOSsDateParams dataAgendamento;
            public BuscarOSsDateParams dataEntrega;
            public List<int> areas;
            public List<int> subAreas;
            /// <summary>
            /// When above zero, pending entries on this route are ignored by the exclusion in
            /// CriarCondicaoBuscaOSsRota and BuscarOSsRota, so orders already pending on it still
            /// qualify. At zero or below, pending entries on every active route exclude the order.
            /// </summary>
            public int codigoRota;
        }

        /// <summary>
        /// Turns status codes into quoted SQL literals for an IN list and doubles any single quote
        /// inside a code. Example: null gives 'A','B','F','E'; a list holding only B gives
        /// 'B','F','E'; A and E give 'A','E'. BuscarOSs reuses the result to filter in memory by
        /// wrapping each os.status in quotes before the lookup.
        /// </summary>
        public static List<string> GetStatusQuery(List<string> status)
        {
            List<string> query = new List<string>();
            if (status == null || !status.Any())
            {
                // Null and empty input are treated exactly like a request for T.
                status = new List<string> { "T" };
            }

            // T wins over any other code in the list, so T together with A still yields all four
            // literals.
            if (status.Contains("T"))
            {
                query.AddRange(new List<string> { "'A'", "'B'", "'F'", "'E'" });
            }
            else if (status.Count == 1 && status.Contains("B"))
            {
                query.AddRange(new List<string> { "'B'", "'F'", "'E'" });
            }
            else
            {
                // A null entry becomes '' because tipo?.Replace yields null, which interpolates as
                // empty text.
                query.AddRange(status.Select(tipo => $"'{tipo?.Replace("'", "''")}'"));
            }
            return query;
        }
        public static string CriarCondicaoBuscaOSs(BuscarOSsParams @params)
        {
            try
            {
                // Wraps each text value in single quotes and doubles any inner quote so it can sit
                // inside an IN list; for example D'Oeste becomes 'D''Oeste'. The reassignment
                // changes only this method's copy of the struct.
                @params.tipos = @params.tipos?.Select(tipo => $"'{tipo?.Replace("'", "''")}'").ToList();
                @params.prioridades = @params.prioridades?.Select(tipo => $"'{tipo?.Replace("'", "''")}'").ToList();
                @params.cidades = @params.cidades?.Select(cidade => $"'{cidade?.Replace("'", "''")}'").ToList();
                @params.bairros = @params.bairros?.Select(bairro => $"'{bairro?.Replace("'", "''")}'").ToList();
                // GetStatusQuery never returns an empty list, so the fragment can open with
                // OSs.Status IN without a leading And.
                List<string> status = GetStatusQuery(@params.status);
                // Each optional filter adds its own leading And only when its list is non-null and
                // has at least one item. ISNULL maps a null column to 0 or to empty text, so a
                // defeitos list holding 0 also matches orders whose IDDefeitoSigma is null. A date
                // bound is emitted only when it differs from DateTime.MinValue, the default of an
                // unset DateTime. The fragment names only the parameter; its value comes from the
                // caller's bindings.
                return
                    $@"
                    {$"OSs.Status IN ({string.Join(",", status)})"}
                        {(@params.tipos?.Count > 0 ? $" And OSs.Tipo IN ({string.Join(",", @params.tipos)})" : string.Empty)}
                    {(@params.tecnicos?.Count > 0 ? $" And ISNULL(OSs.Técnico, 0) IN ({string.Join(",", @params.tecnicos)})" : string.Empty)}
                    {(@params.atividades?.Count > 0 ? $" And ISNULL(cli.CodOcupação, 0) IN ({string.Join(",", @params.atividades)})" : string.Empty)}
                    {(@params.prioridades?.Count > 0 ? $" And OSs.Prioridade IN ({string.Join(",", @params.prioridades)})" : string.Empty)}
                    {(@params.defeitos?.Count > 0 ? $" And ISNULL(OSs.IDDefeitoSigma, 0) IN ({string.Join(",", @params.defeitos)})" : string.Empty)}
                    {(@params.gerentes?.Count > 0 ? $" And ISNULL(OSs.Getec, 0) IN ({string.Join(",", @params.gerentes)})" : string.Empty)}
                    {(@params.cidades?.Count > 0 ? $" And ISNULL(ende.Cidade, '') IN ({string.Join(",", @params.cidades)})" : string.Empty)}
                    {(@params.cidades?.Count > 0 ? $" And ISNULL(ende.Cidade, '') IN ({string.Join(",", @params.cidades)})" : string.Empty)}
                    {(@params.bairros?.Count > 0 ? $" And ISNULL(ende.Bairro, '') IN ({string.Join(",", @params.bairros)})" : string.Empty)}
                    {(@params.empresas?.Count > 0 ? $" And OSs.Empresa IN ({string.Join(",", @params.empresas)})" : string.Empty)}
                    {(@params.areas?.Count > 0 ? $" And ISNULL(cli.Área, 0) IN ({string.Join(",", @params.areas)})" : string.Empty)}
                    {(@params.subAreas?.Count > 0 ? $" And ISNULL(cli.SubÁrea, 0) IN ({string.Join(",", @params.subAreas)})" : string.Empty)}

                    {(@params.dataAbertura.inicio != DateTime.MinValue ? " And OSs.DataAbertura >= @DataAbertura" : string.Empty)}
                    {(@params.dataAbertura.final != DateTime.MinValue ? " And OSs.DataAbertura <= @DataAberturaFinal" : string.Empty)}
                    
                    {(@params.dataEncerramento.inicio != DateTime.MinValue ? " And OSs.DataFechamento >= @DataFechamento" : string.Empty)}
                    {(@params.dataEncerramento.final != DateTime.MinValue ? " And OSs.DataFechamento <= @DataFechamentoFinal" : string.Empty)}
                    
                    {(@params.dataEntrega.inicio != DateTime.MinValue ? " And OSs.DataEntrega >= @DataEntrega" : string.Empty)}
                    {(@params.dataEntrega.final != DateTime.MinValue ? " And OSs.DataEntrega <= @DataEntregaFinal" : string.Empty)}
                    
                    {(@params.dataAgendamento.inicio != DateTime.MinValue ? " And OSs.DataAgenda >= @DataAgenda" : string.Empty)}
                    {(@params.dataAgendamento.final != DateTime.MinValue ? " And OSs.DataAgenda <= @DataAgendaFinal" : string.Empty)}";
            }
            catch (Exception ex)
            {
                // Logs the method and class name with the message, then rethrows with throw; so
                // the original stack trace is kept.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw;
            }
        }

        /// <summary>
        /// Builds the WHERE body for route searches. Only status 'A' orders qualify. An order is
        /// also left out while it has a row in OSsRotas with an empty status on a route whose
        /// RoteirizacaoOS status is 'A', meaning it is still pending on an active route. When
        /// codigoRota is above zero, rows on that route do not count.
        /// </summary>
        public static string CriarCondicaoBuscaOSsRota(BuscarOSsRotaParams buscarOSsRotaParams)
        {
            try
            {
                // Quotes the text lists the same way as CriarCondicaoBuscaOSs. The struct is a
                // copy, so the caller's lists stay unquoted.
                buscarOSsRotaParams.tipos = buscarOSsRotaParams.tipos?.Select(tipo => $"'{tipo?.Replace("'", "''")}'").ToList();
                buscarOSsRotaParams.prioridades = buscarOSsRotaParams.prioridades?.Select(tipo => $"'{tipo?.Replace("'", "''")}'").ToList();
                buscarOSsRotaParams.cidades = buscarOSsRotaParams.cidades?.Select(cidade => $"'{cidade?.Replace("'", "''")}'").ToList();
                buscarOSsRotaParams.bairros = buscarOSsRotaParams.bairros?.Select(bairro => $"'{bairro?.Replace("'", "''")}'").ToList();
                
                // Unlike CriarCondicaoBuscaOSs, the Tipo test wraps OSs.Tipo in ISNULL, so a
                // filter holding an empty string matches orders with no Tipo. codigoRota is an int
                // and is interpolated directly into the subquery. Example: an order pending on
                // active routes 5 and 9 with codigoRota 5 counts one row and is left out. If it is
                // pending only on route 5, it counts zero and stays.
                return 
                    $@" OSs.Status IN ('A')
                    {(buscarOSsRotaParams.tipos?.Count > 0 ? $" And ISNULL(OSs.Tipo, '') IN ({string.Join(",", buscarOSsRotaParams.tipos)})" : string.Empty)}
                    {(buscarOSsRotaParams.tecnicos?.Count > 0 ? $" And ISNULL(OSs.Técnico, 0) IN ({string.Join(",", buscarOSsRotaParams.tecnicos)})" : string.Empty)}
                    {(buscarOSsRotaParams.atividades?.Count > 0 ? $" And ISNULL(cli.CodOcupação, 0) IN ({string.Join(",", buscarOSsRotaParams.atividades)})" : string.Empty)}
                    {(buscarOSsRotaParams.prioridades?.Count > 0 ? $" And OSs.Prioridade IN ({string.Join(",", buscarOSsRotaParams.prioridades)})" : string.Empty)}
                    {(buscarOSsRotaParams.defeitos?.Count > 0 ? $" And ISNULL(OSs.IDDefeitoSigma, 0) IN ({string.Join(",", buscarOSsRotaParams.defeitos)})" : string.Empty)}
                    {(buscarOSsRotaParams.gerentes?.Count > 0 ? $" And ISNULL(OSs.Getec, 0) IN ({string.Join(",", buscarOSsRotaParams.gerentes)})" : string.Empty)}
                    {(buscarOSsRotaParams.cidades?.Count > 0 ? $" And ISNULL(ende.Cidade, '') IN ({string.Join(",", buscarOSsRotaParams.cidades)})" : string.Empty)}
                    {(buscarOSsRotaParams.cidades?.Count > 0 ? $" And ISNULL(ende.Cidade, '') IN ({string.Join(",", buscarOSsRotaParams.cidades)})" : string.Empty)}
                    {(buscarOSsRotaParams.bairros?.Count > 0 ? $" And ISNULL(ende.Bairro, '') IN ({string.Join(",", buscarOSsRotaParams.bairros)})" : string.Empty)}
                    {(buscarOSsRotaParams.empresas?.Count > 0 ? $" And OSs.Empresa IN ({string.Join(",", buscarOSsRotaParams.empresas)})" : string.Empty)}
                    {(buscarOSsRotaParams.areas?.Count > 0 ? $" And ISNULL(cli.Área, 0) IN ({string.Join(",", buscarOSsRotaParams.areas)})" : string.Empty)}
                    {(buscarOSsRotaParams.subAreas?.Count > 0 ? $" And ISNULL(cli.SubÁrea, 0) IN ({string.Join(",", buscarOSsRotaParams.subAreas)})" : string.Empty)}

                    {(buscarOSsRotaParams.dataAbertura.inicio != DateTime.MinValue ? " And OSs.DataAbertura >= @DataAbertura" : string.Empty)}
                    {(buscarOSsRotaParams.dataAbertura.final != DateTime.MinValue ? " And OSs.DataAbertura <= @DataAberturaFinal" : string.Empty)}
                    
                    {(buscarOSsRotaParams.dataEncerramento.inicio != DateTime.MinValue ? " And OSs.DataFechamento >= @DataFechamento" : string.Empty)}
                    {(buscarOSsRotaParams.dataEncerramento.final != DateTime.MinValue ? " And OSs.DataFechamento <= @DataFechamentoFinal" : string.Empty)}
                    
                    {(buscarOSsRotaParams.dataEntrega.inicio != DateTime.MinValue ? " And OSs.DataEntrega >= @DataEntrega" : string.Empty)}
                    {(buscarOSsRotaParams.dataEntrega.final != DateTime.MinValue ? " And OSs.DataEntrega <= @DataEntregaFinal" : string.Empty)}
                    
                    {(buscarOSsRotaParams.dataAgendamento.inicio != DateTime.MinValue ? " And OSs.DataAgenda >= @DataAgenda" : string.Empty)}
                    {(buscarOSsRotaParams.dataAgendamento.final != DateTime.MinValue ? " And OSs.DataAgenda <= @DataAgendaFinal" : string.Empty)}

                    AND ISNULL(
                       (SELECT COUNT(1) 
                        FROM OSsRotas ORR 
                        INNER JOIN RoteirizacaoOS RO ON RO.CodRota = ORR.CodRota And ISNULL(RO.STATUS, '') = 'A'
                        WHERE ORR.CodOS = OSs.CodInterno AND ISNULL(ORR.Status, '') = ''
                        {(buscarOSsRotaParams.codigoRota > 0 ? $" AND ORR.CodRota <> {buscarOSsRotaParams.codigoRota}" : string.Empty)})
                    , 0) = 0
                    ";
            }
            catch (Exception ex)
            {
                // Same logging and rethrow as CriarCondicaoBuscaOSs, which keeps the stack trace.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw;
            }
        }

        /// <summary>
        /// Runs the full order search in four stages. It loads active routes and the planilhas in
        /// atendimento, queries the orders that match the WHERE from CriarCondicaoBuscaOSs, filters
        /// and collapses the rows in memory, and finally keeps only the statuses in
        /// GetStatusQuery's list. Both preloads open their own connections before this method opens
        /// its own.
        /// </summary>
        public static List<OrdemServicoBase> BuscarOSs(BuscarOSsParams @params)
        {
            try
            {
                List<OrdemServicoBase> result = new List<OrdemServicoBase>();
                // Passed to the MapToModelBasic overload that accepts it. It is read once per
                // search, not once per row.
                List<OsRotaAtiva> rotasAtivasOs = HorusRoteirizacao.BuscarRotasAtivas();
                // Keys are planilha numbers. The map sets emAtendimento and, together with
                // ocultarOsEmRota, drops rows.
                Dictionary<int, int> osEmAtendimento = BuscarPlanilhasEmAtendimento();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var cmd = new SqlCommand())
                {
                    conn.Open();

                    // The cliente CTE holds the active type Z records of the requested unidades,
                    // and the inner join on OSs.Técnico drops orders whose technician is not among
                    // them. unidades must be non-null and non-empty: string.Join throws on null,
                    // and an empty list leaves IN (), which SQL Server rejects. The enderecos CTE
                    // lists each client's main address as CodInterno 0 beside its extra addresses,
                    // so an order with a null CodEndereço joins the main address. Prazo is
                    // DataEntrega when Agendada is null or 0, otherwise DataAgenda + FimAgenda +
                    // 2.
                    var query = $@"
                            WITH 
                            cliente AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0 
                                    AND Unidade IN ({string.Join(",", @params.unidades)}) 
                            ),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            )
                            SELECT
                                Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, Oss.MobileEncerrada,
                                OSs.DataAbertura, DataEntrega, Agendada,  
                                (Convert(DateTime, Convert(varchar, OSs.DataFechamento, 101) + ' ' + Convert(varchar, OSs.HoraFechamento, 108))) as DataFechamento,	
                                OSs.codInterno, Agendada,cliente.Celular FoneTecnico, cliente.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Fantasia ClienteFantasia,
                                OSs.prioridade, OSs.Tipo, OSs.status, OSs.Observações, OSs.ObservaçõesFechamento, cli.Área, cli.SubÁrea,
                                ISNULL(cli.Celular, cli.Fone1) FoneCliente,
	                            ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,
                                Convert(DateTime, Convert(varchar, DataAgenda, 101) + ' ' + Convert(varchar, HoraAgenda, 108)) as DataAgenda,
                                Convert(DateTime, Convert(varchar, CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda,
                                OSs.GeCom, OSs.Getec,
                                CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega
                                    ELSE DataAgenda + FimAgenda + 2 
                                END AS Prazo, 
                                ISNULL(vs.StatusInstalação, '') AS StatusStartup
                            FROM OSs
                                INNER JOIN cliente ON cliente.CodCliente = OSs.Técnico
                                INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
	                            LEFT JOIN ClientesEndereços ce ON ce.CodInterno = OSs.CodEndereço
                            WHERE 
                                {CriarCondicaoBuscaOSs(@params)}
                            ORDER BY OSs.CodInterno DESC              
                        ";

                    // The SELECT rebuilds DataFechamento, DataAgenda and FimAgenda by joining the
                    // date part of one value, formatted in style 101, to the time part of another,
                    // formatted in style 108, and converting the text back to DateTime.
                    cmd.CommandText = query;
                    cmd.Parameters.Clear();
                    // All eight date parameters are always bound, even when the fragment does not
                    // reference them, so every name the fragment may emit is present. Lower bounds
                    // pass through truncarData with true and upper bounds with false.
                    cmd.Parameters.AddWithValue("@DataAbertura", Funcoes.truncarData(@params.dataAbertura.inicio, true));
                    cmd.Parameters.AddWithValue("@DataAberturaFinal", Funcoes.truncarData(@params.dataAbertura.final, false));
                    cmd.Parameters.AddWithValue("@DataFechamento", Funcoes.truncarData(@params.dataEncerramento.inicio, true));
                    cmd.Parameters.AddWithValue("@DataFechamentoFinal", Funcoes.truncarData(@params.dataEncerramento.final, false));
                    cmd.Parameters.AddWithValue("@DataEntrega", Funcoes.truncarData(@params.dataEntrega.inicio, true));
                    cmd.Parameters.AddWithValue("@DataEntregaFinal", Funcoes.truncarData(@params.dataEntrega.final, false));
                    cmd.Parameters.AddWithValue("@DataAgenda", Funcoes.truncarData(@params.dataAgendamento.inicio, true));
                    cmd.Parameters.AddWithValue("@DataAgendaFinal", Funcoes.truncarData(@params.dataAgendamento.final, false));
                    

                    cmd.Connection = conn;

                    using (DataTable data = new DataTable())
                    {
                        // Load consumes the whole reader into the DataTable before any row is
                        // mapped.
                        data.Load(cmd.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            OrdemServicoBase os = OrdemServicoBase.MapToModelBasic(row, rotasAtivasOs);
                            // True when the order's planilha is a key of today's in-atendimento
                            // map.
                            os.emAtendimento = osEmAtendimento.ContainsKey(os.planilha);
                            // statusPrazo comes from the mapper, so this filter cannot run in SQL.
                            // A null or empty list keeps every row.
                            if (@params.statusPrazo?.Count > 0 && !@params.statusPrazo.Contains(os.statusPrazo))
                            {
                                continue;
                            }

                            // Must run after emAtendimento is set on the line above, because it
                            // reads that flag.
                            if (@params.ocultarOsEmRota && os.emAtendimento)
                            {
                                continue;
                            }

                            // Prazo is read again from the raw row, not from the model, for the
                            // in-memory range test.
                            DateTime prazo = row["Prazo"].DefaultDateTime();
                            // Applies dataEncerramento's bounds to the Prazo date as well, and a
                            // row whose Prazo reads as MinValue passes. Example: with inicio on
                            // day 10 and Prazo on day 9 the row is dropped, even though
                            // DataFechamento matched in SQL.
                            if (@params.dataEncerramento.inicio != DateTime.MinValue && prazo != DateTime.MinValue && prazo.Date < @params.dataEncerramento.inicio.Date)
                            {
                                continue;
                            }
                            if (@params.dataEncerramento.final != DateTime.MinValue && prazo != DateTime.MinValue && prazo.Date > @params.dataEncerramento.final.Date)
                            {
                                continue;
                            }

                            // Collapses repeated rows of one order: the last row for a codigo
                            // replaces earlier ones and moves to the end of the list. Example:
                            // rows with codigo 7, 8, 7 leave 8 then 7. When no earlier match
                            // exists, Find returns null, Remove(null) does nothing and the row is
                            // appended. When the stored match has codigo 0, the new row is added
                            // beside it instead of replacing it.
                            OrdemServicoBase osEncontrada = result.Find(x => x.codigo == os.codigo);
                            if (osEncontrada != null && osEncontrada.codigo == 0)
                            {
                                result.Add(os);
                                continue;
                            }
                            result.Remove(osEncontrada);
                            result.Add(os);
                        }
                    }
                }

                // Derives the same status list that was used in SQL. os.status is quoted before
                // Contains, so it compares against entries such as 'A'.
                List<string> statusParams = GetStatusQuery(@params.status);
                
                return result.Where(os => statusParams.Contains($"'{os.status}'")).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists status A orders that can be added to a route, using CriarCondicaoBuscaOSsRota.
        /// Unlike BuscarOSs it loads neither active routes nor in-atendimento planilhas, so
        /// emAtendimento stays as the mapper sets it.
        /// </summary>
        public static List<OrdemServicoBase> BuscarOSsRota(BuscarOSsRotaParams buscarOSsRotaParams)
        {
            try
            {
                List<OrdemServicoBase> result = new List<OrdemServicoBase>();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var cmd = new SqlCommand())
                {
                    conn.Open();

                    // Same SELECT and joins as BuscarOSs. After the fragment, the query applies
                    // the pending-route exclusion a second time, using RO.Status = 'A'. For a
                    // non-null status this matches the ISNULL form in the fragment, so a change to
                    // that rule has to be made in both places.
                    var query = $@"
                            WITH 
                            cliente AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0 
                                    AND Unidade IN ({string.Join(",", buscarOSsRotaParams.unidades)}) 
                            ),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            )
                            SELECT
                                Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, Oss.MobileEncerrada,
                                OSs.DataAbertura, DataEntrega, Agendada,  
                                (Convert(DateTime, Convert(varchar, OSs.DataFechamento, 101) + ' ' + Convert(varchar, OSs.HoraFechamento, 108))) as DataFechamento,	
                                OSs.codInterno, Agendada,cliente.Celular FoneTecnico, cliente.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Fantasia ClienteFantasia,
                                OSs.prioridade, OSs.Tipo, OSs.status, OSs.Observações, OSs.ObservaçõesFechamento, cli.Área, cli.SubÁrea,
                                ISNULL(cli.Celular, cli.Fone1) FoneCliente,
	                            ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,
                                Convert(DateTime, Convert(varchar, DataAgenda, 101) + ' ' + Convert(varchar, HoraAgenda, 108)) as DataAgenda,
                                Convert(DateTime, Convert(varchar, CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda,
                                OSs.GeCom, OSs.Getec,
                                CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega
                                    ELSE DataAgenda + FimAgenda + 2 
                                END AS Prazo, 
                                ISNULL(vs.StatusInstalação, '') AS StatusStartup
                            FROM OSs 
                                INNER JOIN cliente ON cliente.CodCliente = OSs.Técnico
                                INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
	                            LEFT JOIN ClientesEndereços ce ON ce.CodInterno = OSs.CodEndereço
                            WHERE 
                                {CriarCondicaoBuscaOSsRota(buscarOSsRotaParams)}
                                AND (
                                    SELECT COUNT(1)
                                    FROM OSsRotas OSR 
	                                INNER JOIN RoteirizacaoOS RO ON RO.CodRota = OSR.CodRota AND RO.Status = 'A'
                                    WHERE 
	                                ISNULL(OSR.Status, '') = '' 
	                                {(buscarOSsRotaParams.codigoRota > 0 ? $" AND OSR.CodRota <> {buscarOSsRotaParams.codigoRota}" : string.Empty)}
	                                And OSR.CodOS = OSs.CodInterno                            
                                ) = 0
                    
                            ORDER BY OSs.CodInterno DESC              
                        ";

                    cmd.CommandText = query;
                    cmd.Parameters.Clear();
                    // The same eight date parameters as in BuscarOSs, always bound whether or not
                    // the fragment uses them.
                    cmd.Parameters.AddWithValue("@DataAbertura", Funcoes.truncarData(buscarOSsRotaParams.dataAbertura.inicio, true));
                    cmd.Parameters.AddWithValue("@DataAberturaFinal", Funcoes.truncarData(buscarOSsRotaParams.dataAbertura.final, false));
                    cmd.Parameters.AddWithValue("@DataFechamento", Funcoes.truncarData(buscarOSsRotaParams.dataEncerramento.inicio, true));
                    cmd.Parameters.AddWithValue("@DataFechamentoFinal", Funcoes.truncarData(buscarOSsRotaParams.dataEncerramento.final, false));
                    cmd.Parameters.AddWithValue("@DataEntrega", Funcoes.truncarData(buscarOSsRotaParams.dataEntrega.inicio, true));
                    cmd.Parameters.AddWithValue("@DataEntregaFinal", Funcoes.truncarData(buscarOSsRotaParams.dataEntrega.final, false));
                    cmd.Parameters.AddWithValue("@DataAgenda", Funcoes.truncarData(buscarOSsRotaParams.dataAgendamento.inicio, true));
                    cmd.Parameters.AddWithValue("@DataAgendaFinal", Funcoes.truncarData(buscarOSsRotaParams.dataAgendamento.final, false));


                    cmd.Connection = conn;

                    using (DataTable data = new DataTable())
                    {
                        data.Load(cmd.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            OrdemServicoBase os = OrdemServicoBase.MapToModelBasic(row);
                            // Status is checked again on the mapped model, so only A survives even
                            // though SQL already asked for it.
                            if (os.status != "A")
                            {
                                continue;
                            }
                            // Same in-memory statusPrazo filter as BuscarOSs; a null or empty list
                            // keeps every row.
                            if (buscarOSsRotaParams.statusPrazo?.Count > 0 && !buscarOSsRotaParams.statusPrazo.Contains(os.statusPrazo))
                            {
                                continue;
                            }

                            DateTime prazo = row["Prazo"].DefaultDateTime();
                            // Same Prazo test against the dataEncerramento bounds as BuscarOSs.
                            if (buscarOSsRotaParams.dataEncerramento.inicio != DateTime.MinValue && prazo != DateTime.MinValue && prazo.Date < buscarOSsRotaParams.dataEncerramento.inicio.Date)
                            {
                                continue;
                            }
                            if (buscarOSsRotaParams.dataEncerramento.final != DateTime.MinValue && prazo != DateTime.MinValue && prazo.Date > buscarOSsRotaParams.dataEncerramento.final.Date)
                            {
                                continue;
                            }

                            // Same collapse by codigo as BuscarOSs: the last row for an order wins
                            // and moves to the end.
                            OrdemServicoBase osEncontrada = result.Find(x => x.codigo == os.codigo);
                            if (osEncontrada != null && osEncontrada.codigo == 0)
                            {
                                result.Add(os);
                                continue;
                            }
                            result.Remove(osEncontrada);
                            result.Add(os);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up one order by its CodInterno. The technician CTE is not limited by unidade here,
        /// but the inner join still drops an order whose technician is inactive or not type Z. With
        /// no row the method returns a fresh OrdemServicoBase. With several rows, the last one
        /// mapped wins.
        /// </summary>
        public static OrdemServicoBase BuscarOS(int codigoInternoOs)
        {
            try
            {
                OrdemServicoBase os = new OrdemServicoBase();
                Dictionary<int, int> osEmAtendimento = BuscarPlanilhasEmAtendimento();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var cmd = new SqlCommand())
                {
                    conn.Open();

                    string query = @"
                            WITH 
                            cliente AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0
                            ),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            )
                            SELECT
                                Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, Oss.MobileEncerrada,
                                OSs.DataAbertura, DataEntrega, Agendada,  
                                (Convert(DateTime, Convert(varchar, OSs.DataFechamento, 101) + ' ' + Convert(varchar, OSs.HoraFechamento, 108))) as DataFechamento,	
                                OSs.codInterno, Agendada,cliente.Celular FoneTecnico, cliente.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Fantasia ClienteFantasia,
                                OSs.prioridade, OSs.Tipo, OSs.status, OSs.Observações, OSs.ObservaçõesFechamento, cli.Área, cli.SubÁrea,
                                ISNULL(cli.Celular, cli.Fone1) FoneCliente,
	                            ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,
                                Convert(DateTime, Convert(varchar, DataAgenda, 101) + ' ' + Convert(varchar, HoraAgenda, 108)) as DataAgenda,
                                Convert(DateTime, Convert(varchar, CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda,
                                OSs.GeCom, OSs.Getec,
                                CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega
                                    ELSE DataAgenda + FimAgenda + 2 
                                END AS Prazo, 
                                ISNULL(vs.StatusInstalação, '') AS StatusStartup
                            FROM OSs
                                INNER JOIN cliente ON cliente.CodCliente = OSs.Técnico
                                INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
	                            LEFT JOIN ClientesEndereços ce ON ce.CodInterno = OSs.CodEndereço
                            WHERE 
                                OSs.CodInterno = @CodInternoOs
                            ORDER BY OSs.CodInterno DESC              
                        ";

                    cmd.CommandText = query;
                    cmd.Parameters.Clear();
                    // The order code is bound as a parameter, not interpolated into the text.
                    cmd.Parameters.AddWithValue("@CodInternoOs", codigoInternoOs);

                    cmd.Connection = conn;

                    using (DataTable data = new DataTable())
                    {
                        data.Load(cmd.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            os = OrdemServicoBase.MapToModelBasic(row);
                        }
                    }
                }
                return os;
            }
            catch (Exception ex)
            {
                // Logs the method and class names, then rethrows the same exception object.
                LogHandler.WriteErrorLog($"{MethodBase.GetCurrentMethod().Name}", ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the orders whose planilha is in atendimento today for technicians of the given
        /// unidades, leaving out status B and F.
        /// </summary>
        public static List<OrdemServicoBase> BuscarOSsEmAtendimento(BuscarOSsEmAtendimentoParams buscarOSsEmAtendimentoParams)
        {
            try
            {
                List<OrdemServicoBase> result = new List<OrdemServicoBase>();
                Dictionary<int, int> osEmAtendimento = BuscarPlanilhasEmAtendimento();

                // The early return matters: with no keys the IN list below would be empty and SQL
                // Server would reject the statement.
                if (osEmAtendimento.Count == 0)
                {
                    return result;
                }

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var cmd = new SqlCommand())
                {
                    conn.Open();

                    // Planilha keys are ints and are joined into the IN list directly. unidades
                    // still limits technicians through the cliente CTE.
                    string query = $@"
                            WITH 
                            cliente AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0 
                                    AND Unidade IN ({string.Join(",", buscarOSsEmAtendimentoParams.unidades)}) 
                            ),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            )
                            SELECT
                                Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, Oss.MobileEncerrada,
                                OSs.DataAbertura, DataEntrega, Agendada, 
                                (Convert(DateTime, Convert(varchar, OSs.DataFechamento, 101) + ' ' + Convert(varchar, OSs.HoraFechamento, 108))) as DataFechamento,	
                                OSs.codInterno, Agendada,cliente.Celular FoneTecnico, cliente.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Fantasia ClienteFantasia,
                                OSs.prioridade, OSs.Tipo, OSs.status, OSs.Observações, OSs.ObservaçõesFechamento, cli.Área, cli.SubÁrea,
                                ISNULL(cli.Celular, cli.Fone1) FoneCliente,
	                            ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,
                                Convert(DateTime, Convert(varchar, DataAgenda, 101) + ' ' + Convert(varchar, HoraAgenda, 108)) as DataAgenda,
                                Convert(DateTime, Convert(varchar, CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda,
                                OSs.GeCom, OSs.Getec,
                                CASE ISNULL(Agendada, 0) 
                                    WHEN 0 
                                        THEN DataEntrega
                                    ELSE DataAgenda + FimAgenda + 2 
                                END AS Prazo, 
                                ISNULL(vs.StatusInstalação, '') AS StatusStartup
                            FROM OSs
                                INNER JOIN cliente ON cliente.CodCliente = OSs.Técnico
                                INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
	                            LEFT JOIN ClientesEndereços ce ON ce.CodInterno = OSs.CodEndereço
                            WHERE  OSs.Planílha In ({string.Join(",", osEmAtendimento.Select(p => p.Key))})
                            ORDER BY OSs.CodInterno DESC
                        ";

                    cmd.CommandText = query;
                    cmd.Parameters.Clear();

                    cmd.Connection = conn;

                    using (DataTable data = new DataTable())
                    {
                        data.Load(cmd.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            OrdemServicoBase os = OrdemServicoBase.MapToModelBasic(row);

                            // Set from the same map that produced the IN list.
                            os.emAtendimento = osEmAtendimento.ContainsKey(os.planilha);

                            // B and F are dropped after mapping. A, E and any other status stay.
                            if (os.status.Equals("B") || os.status.Equals("F"))
                            {
                                continue;
                            }

                            // Same collapse by codigo as BuscarOSs.
                            OrdemServicoBase osEncontrada = result.Find(x => x.codigo == os.codigo);
                            if (osEncontrada != null && osEncontrada.codigo == 0)
                            {
                                result.Add(os);
                                continue;
                            }
                            result.Remove(osEncontrada);
                            result.Add(os);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads one order with everything the detail view needs. The base fields come through
        /// MapToModel and the client and technician through their own mappers, then services and
        /// products are loaded by planilha in separate calls. An unknown codigoInterno returns a
        /// new OrdemServico with default fields and null lists.
        /// </summary>
        public static OrdemServico BuscarDetalhesOs(int codigoInterno)
        {
            try
            {
                OrdemServico os = new OrdemServico();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var cmd = new SqlCommand())
                {
                    conn.Open();

                    // Adds cli.Unidade, Modalidade (empty when null) and TipoUltimaNotificação.
                    // That last column is the type of the most recent notification for this
                    // planilha, by Data, whose type is neither empty nor offline in any letter
                    // case.
                    string query = @"
                            WITH 
                            tecnico AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular, Tipo
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0
                            ),
                            notificacoes AS (SELECT TOP 1 Data, PlanílhaOS FROM OSNotificações ORDER BY Data DESC),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            )   
                            SELECT
                                Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, 
                                OSs.DataAbertura, DataEntrega, Convert(DateTime, Convert(varchar, CASE ISNULL(Agendada, 0)  
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda, Agendada, 
                                (Convert(DateTime, Convert(varchar, OSs.DataFechamento, 101) + ' ' + Convert(varchar, OSs.HoraFechamento, 108))) as DataFechamento,	
                                OSs.codInterno, Agendada, tecnico.Celular FoneTecnico, tecnico.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Fantasia ClienteFantasia,
                                OSs.prioridade, OSs.Tipo, OSs.status, OSs.Observações, OSs.ObservaçõesFechamento,
                                ISNULL(cli.Celular, cli.Fone1) FoneCliente, cli.Unidade, ISNULL(cli.Modalidade, '') Modalidade,
	                            ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,
                                Convert(DateTime, Convert(varchar, DataAgenda, 101) + ' ' + Convert(varchar, HoraAgenda, 108)) as DataAgenda,
                                OSs.GeCom, OSs.Getec, OSs.MobileEncerrada,
                                CASE ISNULL(Agendada, 0)  
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END AS Prazo, 
                                ISNULL(vs.StatusInstalação, '') AS StatusStartup,
                                (
                                    SELECT TOP 1 osa.TipoNotificação 
                                    FROM OSNotificações osa
			                        WHERE Isnull(osa.PlanílhaOS,0) = OSs.Planílha And LOWER(ISNULL(osa.TipoNotificação, '')) NOT IN ('', 'offline')
                                    ORDER BY Data DESC
                                ) TipoUltimaNotificação
                            FROM OSs
                                INNER JOIN tecnico ON tecnico.CodCliente = OSs.Técnico
                                INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
	                            LEFT JOIN ClientesEndereços ce ON ce.CodInterno = OSs.CodEndereço
                            WHERE 
                                OSs.CodInterno = @CodigoInterno            
                        ";

                    cmd.CommandText = query;
                    cmd.Parameters.AddWithValue("@CodigoInterno", codigoInterno);

                    cmd.Connection = conn;

                    using (DataTable data = new DataTable())
                    {
                        data.Load(cmd.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            // All three mappers read this same row, so the columns they use must
                            // stay in the SELECT.
                            os = OrdemServico.MapToModel(row);
                            os.cliente = OrdemServico.MapToClienteOs(row);
                            os.tecnico = OrdemServico.MapToTecnicoOs(row);
                            // These calls run while this method's connection is still open, once
                            // per returned row.
                            os.servicos = ServicoOs.BuscarServicos(os.planilha);
                            os.produtos = ProdutoOs.BuscarProdutosDetalhesOs(os.planilha);
                        }
                    }
                }
                return os;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the planilha a technician is working on today, or 0. It takes the technician's
        /// latest notification of the current server day that has a non-zero planilha, ordered by
        /// CodInterno, and returns 0 when that notification is a cancellation. Example: if the
        /// latest row is Cancelamento for planilha 40, the result is 0 even when an earlier row of
        /// the day names planilha 35.
        /// </summary>
        public static int BuscarPlanilhaOsAtendimento(int codTecnico)
        {
            try
            {
                int result = 0;
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var command = new SqlCommand())
                {
                    conn.Open();

                    // TOP 1 means the loop below sees at most one row. Casting both sides to DATE
                    // compares calendar days using the database server's GETDATE.
                    string query = @"
                            SELECT TOP 1 osn.PlanílhaOs, osn.TipoNotificação
	                        FROM OSNotificações osn
                            WHERE 
                                osn.Técnico = @CodigoTecnico
                                AND CAST(osn.Data As DATE) = CAST(GETDATE() As DATE)
                                AND ISNULL(osn.PlanílhaOs, 0) <> 0
                            ORDER BY osn.CodInterno Desc
                        ";

                    command.Connection = conn;
                    command.CommandText = query;
                    command.Parameters.AddWithValue("@CodigoTecnico", codTecnico);
                    using (DataTable data = new DataTable())
                    {
                        data.Load(command.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            // break leaves the loop and falls through to result, which is still 0.
                            // The type comparison is exact and case-sensitive.
                            if (new string[] { "Cancelamento", "Cancelou Atendimento" }.Contains(row["TipoNotificação"].DefaultString()))
                            {
                                break;
                            }
                            // A null planilha reads as 0, the fallback passed to DefaultInt.
                            return row["PlanílhaOs"].DefaultInt(0);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Maps each planilha in atendimento today to the technician whose latest notification
        /// points at it. The inner query finds each technician's newest Data of the day among rows
        /// with a non-zero planilha. CROSS APPLY keeps that newest row only when its type is not a
        /// cancellation, so a technician whose last event was a cancel contributes nothing rather
        /// than an earlier planilha.
        /// </summary>
        public static Dictionary<int, int> BuscarPlanilhasEmAtendimento()
        {
            try
            {
                Dictionary<int, int> result = new Dictionary<int, int>();
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                using (var cmd = new SqlCommand())
                {
                    conn.Open();

                    // The loop reads the alias PlanilhaOs without an accent and the column Técnico
                    // with one, so renaming either breaks the lookups. When several notifications
                    // share a technician's newest Data, only the non-cancel ones qualify, and TOP
                    // 1 picks one of them with no defined tie-break.
                    string query = @"
                                SELECT
                                    o.Data,
                                    m.Técnico,
                                    o.PlanílhaOs PlanilhaOs 
                                FROM (
                                    SELECT 
                                        Técnico,
                                        MAX(Data) AS MaxData
                                    FROM OSNotificações
                                    WHERE 
                                        CAST(Data AS DATE) = CAST(GETDATE() AS DATE)
                                        AND ISNULL(PlanílhaOs, 0) <> 0
                                    GROUP BY Técnico
                                ) m
                                CROSS APPLY (
                                    SELECT TOP 1 
                                        Data,
                                        PlanílhaOs
                                    FROM OSNotificações o
                                    WHERE
                                        ISNULL(tipoNotificação, '') NOT IN ('Cancelamento', 'Cancelou Atendimento')
                                        AND o.Técnico = m.Técnico
                                        AND o.Data = m.MaxData
                                        AND ISNULL(o.PlanílhaOs, 0) <> 0
                                    ORDER BY o.Data DESC
                                ) o ORDER BY o.Data DESC";

                    cmd.Connection = conn;
                    cmd.CommandText = query;

                    using (DataTable data = new DataTable())
                    {
                        data.Load(cmd.ExecuteReader());
                        foreach (DataRow row in data.Rows)
                        {
                            // When a planilha comes from two technicians, the first row read is
                            // kept. Rows arrive by Data descending, so that is the technician with
                            // the newest notification. Example: technician 3 at 10:05 and
                            // technician 8 at 09:50 on planilha 40 give {40: 3}.
                            if (result.ContainsKey(row["PlanilhaOs"].DefaultInt(0)))
                            {
                                continue;
                            }
                            result.Add(row["PlanilhaOs"].DefaultInt(0), row["Técnico"].DefaultInt(0));
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the orders placed on one route, in route order, with each entry's code, distance
        /// and attended flag. emAtendimento is true only for the order whose planilha equals the
        /// technician's current one from BuscarPlanilhaOsAtendimento.
        /// </summary>
        public static List<OSRota> BuscarOSsRota(int codigoRota, int codigoTecnico)
        {
            try
            {
                List<OSRota> result = new List<OSRota>();
                // Fetched before this method opens its connection; the called method uses its own
                // connection.
                int osEmAtendimento = BuscarPlanilhaOsAtendimento(codigoTecnico);
                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // The query starts from OSsRotas, so an order appears once per route
                        // entry, and the inner join on tecnicos drops orders whose technician is
                        // not an active type Z record. Observações is built with FOR XML PATH and
                        // STUFF: each text gets a '; ' prefix and STUFF removes the first two
                        // characters, so a single value x comes out as x. StatusStartup is a
                        // constant empty string here. Entries sort by Ordenacao and fall back to
                        // CodOsRota when Ordenacao is null.
                        cmd.CommandText = @"
                            WITH 
                            tecnicos AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0
                            ),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            ) 
                            SELECT
                                osRota.codOSRota Codigo,
                                OSs.CodInterno,
                                OSs.Ordem,
                                OSs.Planílha,
                                OSs.Técnico,
                                tec.Nome NomeTécnico,
                                OSs.Cliente,
                                OSs.Empresa, 
                                OSs.DataAbertura,
                                OSs.MobileEncerrada,
                                OSs.DataEntrega,
	                            obs.Observacoes as Observações,
                                Convert(DateTime, Convert(varchar, CASE ISNULL(OSs.Agendada , 0) 
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda,
                                (Convert(DateTime, Convert(varchar, OSs.DataFechamento, 101) + ' ' + Convert(varchar, OSs.HoraFechamento, 108))) as DataFechamento,
                                OSs.Agendada,
                                cli.Nome As NomeCliente,
                                cli.Fantasia ClienteFantasia,
                                cli.Área,
                                cli.SubÁrea,
                                OSs.prioridade,
                                OSs.Tipo,
                                OSs.status,
                                osRota.KmRota,
                                '' StatusStartup,
                                ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,
                                Convert(DateTime, Convert(varchar, OSs.DataAgenda, 101) + ' ' + Convert(varchar, OSs.HoraAgenda, 108)) as DataAgenda,
                                CASE ISNULL(OSs.Agendada , 0)  
                                    WHEN 0 
                                        THEN OSs.DataEntrega 
                                    ELSE OSs.DataAgenda + OSs.FimAgenda + 2 
                                END AS Prazo,
                                ISNULL(osRota.Status, '') StatusRota,
                                OSs.DefeitoSigma
                            FROM OSsRotas osRota
                                INNER JOIN RoteirizacaoOS rota ON (rota.codRota = osRota.codRota)
                                INNER JOIN OSs ON (OSs.codInterno = osRota.codOS)
                                INNER JOIN Clientes cli ON (Cli.CodCliente = OSs.Cliente)
                                INNER JOIN tecnicos tec ON (tec.CodCliente = OSs.Técnico)
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))  
                                OUTER APPLY (SELECT STUFF((
                                                SELECT '; ' + CAST(o.Observações AS NVARCHAR(MAX))
                                                FROM OSs o
                                                WHERE o.CodInterno = OSs.CodInterno
                                                FOR XML PATH(''), TYPE
                                            ).value('.', 'NVARCHAR(MAX)'), 1, 2, '') AS Observacoes
                                        ) AS obs
                            WHERE rota.codRota = @CodigoRota
                            ORDER BY ISNULL(osRota.Ordenacao, osRota.CodOsRota)
                        ";
                        cmd.Parameters.AddWithValue("@CodigoRota", codigoRota);
                        using (DataTable data = new DataTable())
                        {
                            data.Load(cmd.ExecuteReader());
                            foreach (DataRow row in data.Rows)
                            {
                                OSRota osRota = new OSRota();
                                osRota.os = OrdemServicoBase.MapToModelBasic(row);
                                osRota.os.emAtendimento = osEmAtendimento.Equals(osRota.os.planilha);
                                osRota.codigo = row["Codigo"].DefaultInt(0);
                                // KmRota is read as text and its decimal comma becomes a dot, so
                                // 12,5 becomes 12.5.
                                osRota.distancia = row["KmRota"].DefaultString().Replace(",", ".");
                                // An entry counts as attended only when its route status is
                                // exactly A. A null status reads as empty text, so it counts as
                                // not attended.
                                osRota.atendida = row["StatusRota"].DefaultString().Equals("A");
                                result.Add(osRota);
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Only the message survives. The new Exception carries neither the original type
                // nor its stack trace, so callers cannot tell SQL errors apart from others raised
                // here.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Lists the non-inactive Clientes rows of one unidade with a given Tipo, ordered by Nome.
        /// A null Inativo counts as active because ISNULL maps it to 0.
        /// </summary>
        public static List<ClienteV2> BuscarClientesOs(int unidade, string tipoCadastro)
        {
            try
            {
                List<ClienteV2> result = new List<ClienteV2>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        string query = @"
                           SELECT 
                                Empresa,
                                Codcliente,
                                Nome,
                                Unidade,
                                Fantasia,
                                Tipo,
                                Modalidade,
                                Celular,
                                Fone1 as Telefone
                            FROM Clientes
                            WHERE Unidade = @CodigoUnidade AND Tipo = @TipoCadastro AND ISNULL(Inativo, 0) <> 1
                            ORDER BY Nome
                        ";
                        command.CommandText = query;
                        command.Parameters.AddWithValue("@TipoCadastro", tipoCadastro);
                        command.Parameters.AddWithValue("@CodigoUnidade", unidade);
                        command.Connection = conn;
                        using (var dataTable = new DataTable())
                        {
                            dataTable.Load(command.ExecuteReader());
                            foreach (DataRow row in dataTable.Rows)
                            {
                                ClienteV2 cliente = new ClienteV2();
                                cliente.codigoEmpresa = row["Empresa"].DefaultInt(0);
                                cliente.codigoUnidade = row["Unidade"].DefaultInt(0);
                                cliente.codigoCliente = row["CodCliente"].DefaultInt(0);
                                cliente.nome = row["Nome"].DefaultString();
                                cliente.nomeFantasia = row["Fantasia"].DefaultString();
                                // V and C are the fallbacks passed to DefaultString for Modalidade
                                // and Tipo.
                                cliente.modalidade = row["Modalidade"].DefaultString("V");
                                cliente.tipoCadastro = row["Tipo"].DefaultString("C");
                                // Both phone columns go through Funcoes.KeepDigits, with empty
                                // text as the fallback for a null value.
                                cliente.telefone = Funcoes.KeepDigits(row["Telefone"].DefaultString(""));
                                cliente.celular = Funcoes.KeepDigits(row["Celular"].DefaultString(""));
                                result.Add(cliente);
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // The log entry includes the unidade and tipoCadastro arguments in the method
                // label.
                LogHandler.WriteErrorLog($"{MethodBase.GetCurrentMethod().Name}({unidade}, {tipoCadastro})", ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the unidade's OS products that have a stock row for the order's company,
        /// optionally narrowed by a search term. Quantity, cost and price are copied from that
        /// stock row onto each product object.
        /// </summary>
        public static IEnumerable<ProdutoOs> BuscarProdutosParaOs(long codigoUnidade, long codigoEmpresaOs, string produtoPesquisado)
        {
            try
            {
                List<ProdutoOs> produtosOs = ProdutoOs.BuscarProdutosOs(codigoUnidade);
                List<ProdutoOs> produtos = new List<ProdutoOs>();
                if (!string.IsNullOrWhiteSpace(produtoPesquisado))
                {
                    // The term is upper-cased, but Contains stays case-sensitive, so a description
                    // matches only where it holds the term in upper case. The code test uses the
                    // number's text, so the term 12 matches product code 1234.
                    produtoPesquisado = produtoPesquisado.ToUpper();
                    produtosOs = produtosOs.Where(x => x.codigoProduto.ToString().Contains(produtoPesquisado) || x.descricao.Contains(produtoPesquisado) || x.descricaoAlternativa.Contains(produtoPesquisado)).ToList();
                }
                Unidade.UnidadeModel unidade = Unidade.BuscarUnidade(codigoUnidade);
                List<Empresa> empresasVinculadasaUnidade = Empresa.BuscarEmpresasUnidade(codigoUnidade);
                List<ProdutoEstoque> estoquesPesquisados = ProdutoOs.BuscarEstoqueProdutos(codigoEmpresaOs);
                foreach (ProdutoOs produto in produtosOs)
                {
                    // Products with no stock row for codigoEmpresaOs are left out, not returned
                    // with zero stock.
                    ProdutoEstoque estoquePesquisado = estoquesPesquisados.Find(estoque => estoque.codigoProduto == produto.codigoProduto);
                    if (estoquePesquisado != null)
                    {
                        // The ProdutoOs objects from BuscarProdutosOs are changed in place before
                        // being added to the result.
                        produto.quantidadeEstoque = estoquePesquisado.quantidade;
                        produto.custo = estoquePesquisado.custo;
                        produto.preco = estoquePesquisado.preco;
                        produtos.Add(produto);
                    }
                }
                return produtos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog($"{MethodBase.GetCurrentMethod().Name}({codigoUnidade}, {codigoEmpresaOs})", ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Walks the conciliated companies, skips the order's own company and calls
        /// BuscarEstoqueProduto for the product at each of the others.
        /// </summary>
        public static ProdutoEstoque SomarEstoquesConciliados(ProdutoEstoque estoqueProduto, IEnumerable<Empresa> empresasConciliadas, long codigoEmpresaOs, long codigoProduto)
        {
            foreach (Empresa empresaConciliada in empresasConciliadas)
            {
                if (empresaConciliada.codEmpresa == codigoEmpresaOs) continue;
                
                ProdutoOs.BuscarEstoqueProduto(empresaConciliada.codEmpresa, codigoProduto);
            }

            return estoqueProduto;
        }
    }
}
