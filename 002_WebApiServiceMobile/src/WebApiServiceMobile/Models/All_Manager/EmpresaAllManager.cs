/*
 * Builds a dashboard snapshot of companies grouped by unit by reading a SQL Server database
 * through plain ADO.NET queries. RetornaTodasUnidades checks that the given unit exists, lists
 * every unit, and calls RetornaDadosEmpresa for each one. RetornaEmpresasAllManager loads the
 * unit's companies and then passes the same list through four enrichment steps: cash and
 * receivable/payable balances, service-order counts per order type, sales figures, and recent
 * customer sign-ups and cancellations. The steps match query rows to companies by CodEmpresa, so
 * the company list must be filled before any of them runs. Each step opens its own connection, and
 * each returns the list it was given after changing its items in place.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.All_Manager
{
    /// <summary>
    /// A company read from the Empresas table, plus the nested value-type summaries filled in by
    /// the enrichment steps. It is a class, so list items are references and the enrichment steps
    /// can assign to their struct fields in place.
    /// </summary>
    public class EmpresaAllManager
    {
        /// <summary>
        /// Holds Empresas.CodEmpresa. GetFinancas and GetModalidades match their query rows to
        /// companies by this key, and DadosVendas and DadosRecorrencia filter by it.
        /// </summary>
        public int idIntegracao;
        /// <summary>
        /// Trade name, taken from the Fantasia column.
        /// </summary>
        public string nome;
        /// <summary>
        /// These four are struct fields, so until a step assigns them they hold zeros, or null for
        /// the list members of recorrencia and tecnica. A company with no matching rows keeps those
        /// defaults.
        /// </summary>
        public Financas financas;
        public Venda venda;
        public Recorrencia recorrencia;
        public Tecnica tecnica;

        /// <summary>
        /// Public entry point for one unit. It gives the fully enriched company list for
        /// codigoUnidade, or an empty list when the unit has no companies.
        /// </summary>
        public static List<EmpresaAllManager> RetornaDadosEmpresa(int codigoUnidade)
        {
            return RetornaEmpresasAllManager(codigoUnidade);
        }
        /// <summary>
        /// Reads every CodUnidade from Unidades with no filter and wraps each value in a
        /// UnidadeAllManager that only has its code set.
        /// </summary>
        private static List<UnidadeAllManager> RetornaUnidades()
        {
            try
            {
                List<UnidadeAllManager> listaUnidades = new List<UnidadeAllManager>();

                // The connection, command and reader are each disposed by their using block, so
                // the connection is closed before the list is returned or the exception is logged.
                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conexao.Open();
                    string query = "SELECT CodUnidade FROM Unidades";
                    using (SqlCommand cmd = new SqlCommand(query, conexao))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while(dr.Read())
                            {
                                listaUnidades.Add(
                                    new UnidadeAllManager { codigo = Convert.ToInt32(dr["CodUnidade"]) }
                                );
                            }
                        }
                    }

                }

                return listaUnidades;
            }
            catch (Exception ex)
            {
                // GetCurrentMethod is called inside the catch, so the log records this method's
                // name and EmpresaAllManager as the class.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Callers get a plain Exception that carries only the original message. The
                // original exception type does not reach them.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads the companies of one unit and then runs the enrichment steps in a fixed order.
        /// GetFinancas and GetModalidades look companies up by idIntegracao, so they need the list
        /// that the read loop fills.
        /// </summary>
        private static List<EmpresaAllManager> RetornaEmpresasAllManager(int codigoUnidade)
        {
            try
            {
                List<EmpresaAllManager> listaEmpresas = new List<EmpresaAllManager>();

                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
                {

                    conexao.Open();
                    // The unit code is passed as the @unidade parameter, not spliced into the SQL
                    // text.
                    string query = "SELECT CodEmpresa, Fantasia FROM Empresas WHERE Unidade = @unidade";
                    using (SqlCommand cmd = new SqlCommand(query, conexao))
                    {

                        cmd.Parameters.AddWithValue("@unidade", codigoUnidade);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {

                            while (dr.Read())
                            {
                                listaEmpresas.Add(
                                    new EmpresaAllManager
                                    {
                                        nome = dr["Fantasia"].ToString(),
                                        idIntegracao = Convert.ToInt32(dr["CodEmpresa"])
                                    }
                                );
                            }
                            // These calls run while the outer reader and connection are still
                            // open. Each step opens a second connection of its own, so the two
                            // readers never share a connection.
                            listaEmpresas = GetFinancas(listaEmpresas, codigoUnidade);
                            listaEmpresas = GetModalidades(listaEmpresas, codigoUnidade);
                            listaEmpresas = RetornaDadosVendas(listaEmpresas);
                            listaEmpresas = RetornarDadosRecorrencia(listaEmpresas);
                        }
                    }
                }

                return listaEmpresas;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Calls DadosVendas once per company and stores the result in that company's venda. The
        /// list passed in is changed in place and returned. DadosVendas runs several separate
        /// lookups, so the cost grows with the number of companies.
        /// </summary>
        public static List<EmpresaAllManager> RetornaDadosVendas(List<EmpresaAllManager> listEmpresas)
        {
            listEmpresas.ForEach((e => {
                e.venda = DadosVendas(e.idIntegracao);
            }));

            return listEmpresas;
        }

        /// <summary>
        /// Same pattern as RetornaDadosVendas: one DadosRecorrencia call per company. Each call
        /// opens one connection and runs three queries on it.
        /// </summary>
        public static List<EmpresaAllManager> RetornarDadosRecorrencia(List<EmpresaAllManager> listaEmpresas)
        {
            listaEmpresas.ForEach((e => {
                e.recorrencia = DadosRecorrencia(e.idIntegracao);
            }));
            return listaEmpresas;
        }

        /// <summary>
        /// Fills tecnica.modalidades with one ModalidadeOS per order type that has orders. Each row
        /// from GetScriptModalidadeOss carries a company, a type letter, a counter name in "tipo"
        /// and a count, and sets one counter on that type's entry.
        /// </summary>
        private static List<EmpresaAllManager> GetModalidades(List<EmpresaAllManager> listEmpresas, int unidade)
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
            {
                conexao.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conexao;
                    // Only the @unidade parameter is bound. The script itself limits orders to
                    // companies of that unit, so every Empresa in the result is expected to be in
                    // listEmpresas.
                    cmd.Parameters.AddWithValue("@unidade", unidade);
                    cmd.CommandText = GetScriptModalidadeOss;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while(dr.Read())
                        {
                            // The lambda reads dr["Empresa"] for each list item it compares, so
                            // the row's company code is converted again on every comparison.
                            var indexEmpresas = listEmpresas.FindIndex(e => e.idIntegracao == Convert.ToInt32(dr["Empresa"]));
                            // The list starts out null because tecnica is a default struct. It is
                            // created when the first row for the company arrives, so a company
                            // with no orders keeps null here.
                            if(listEmpresas[indexEmpresas].tecnica.modalidades == null)
                            {
                                listEmpresas[indexEmpresas].tecnica.modalidades = new List<ModalidadeOS>();
                            }

                            // The type letter is turned into its description, and a new entry is
                            // added only the first time that description appears for this company.
                            // Letters outside the six known ones all map to the empty string, so
                            // they share one entry.
                            if (!listEmpresas[indexEmpresas].tecnica.modalidades.Any(e => e.descricao == GetDescricaoTipoModalidade(dr["modalidade"].ToString())))
                            {
                                listEmpresas[indexEmpresas].tecnica.modalidades.Add(
                                    new ModalidadeOS { descricao = GetDescricaoTipoModalidade(dr["modalidade"].ToString()) }
                                );
                            }

                            // tecnica is a field of a class instance, so tecnica.modalidades gives
                            // back the same List object, not a copy.
                            var modalidade = listEmpresas[indexEmpresas].tecnica.modalidades;
                            var indexModalidade = modalidade.FindIndex(e => e.descricao == GetDescricaoTipoModalidade(dr["modalidade"].ToString()));
                            // ModalidadeOS is a struct, so m is a copy of the list element. The
                            // counter set below changes only the copy until it is written back.
                            var m = modalidade[indexModalidade];
                            // Example: the rows (5, 3, 'M', 'ABERTAS') and (5, 1, 'M', 'VENCIDAS')
                            // leave company 5 with one "Corretiva" entry where atualmenteAbertas
                            // is 3 and vencidas is 1. A tipo value that is not listed leaves m
                            // unchanged.
                            switch (dr["tipo"].ToString())
                            {
                                case "A-UT30":
                                    m.abertasUltTrintaDias = Convert.ToInt32(dr["Qtd"]);
                                    break;
                                case "FX-UT30":
                                    m.fechadasUltTrintaDias = Convert.ToInt32(dr["Qtd"]);
                                    break;
                                case "ABERTAS":
                                    m.atualmenteAbertas = Convert.ToInt32(dr["Qtd"]);
                                    break;
                                case "VENCIDAS":
                                    m.vencidas = Convert.ToInt32(dr["Qtd"]);
                                    break;
                                case "VENCENDO":
                                    m.vencendoHoje = Convert.ToInt32(dr["Qtd"]);
                                    break;
                                case "A_VENCER":
                                    m.aVencer = Convert.ToInt32(dr["Qtd"]);
                                    break;
                                case "CANCELADAS":
                                    m.canceladasUltTrintaDias = Convert.ToInt32(dr["Qtd"]);
                                    break;
                            }

                            // Writing the copy back into the list is what makes the counter change
                            // visible. Without this line, every count would stay zero.
                            modalidade[indexModalidade] = m;
                            listEmpresas[indexEmpresas].tecnica.modalidades = modalidade;

                        }
                    }
                }
            }

            return listEmpresas;
        }

        /// <summary>
        /// Builds the sales summary of one company for the last 30 days through separate
        /// Funcoes.Pesquisa lookups. Each lookup takes an aggregate expression, a table and a
        /// criterion, and the company code is written into the criterion text.
        /// </summary>
        private static Venda DadosVendas(int empresa)
        {
            Venda dados = new Venda();

            // Holds both bounds of a BETWEEN. Each bound is turned into mm/dd/yyyy text with style
            // 101 and cast back to a date, which drops the time of day. Together they cover from
            // the date 30 days ago up to today's date at midnight.
            string filtro = " Cast(Convert(nvarchar(10), GetDate() - 30, 101) As Date) AND Cast(Convert(nvarchar(10), GetDate(), 101) As Date)";

            //Quantidade clientes novos
            dados.quantidadeNovosClientes = Convert.ToInt32(Funcoes.Pesquisa("Count(1)", "Clientes",
                $"PrimeiroFaturamento BETWEEN {filtro} AND Empresa = {empresa}"));

            //Total Venda Produtos
            dados.totalVendaProdutos = Convert.ToDecimal(Funcoes.Pesquisa("Sum(TotalProdutos)", "Orçamentos",
                $@"(Select CAST(DataAbertura AS Date) as DataAbertura From OSs
                 Where Planílha=(Select Top 1 PlanílhaOS From OSImportação
                 Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN {filtro} And  Empresa = {empresa}"));

            //Total Venda Serviços/ Instalação
            dados.totalVendaServicosInstalacao = Convert.ToDecimal(Funcoes.Pesquisa("Sum(TotalServiços)", "Orçamentos",
                @"(Select CAST(DataAbertura AS Date) as DataAbertura From OSs
                Where Planílha=(Select Top 1 PlanílhaOS From OSImportação
                Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno))  BETWEEN " + filtro + " And  Empresa = " + empresa));

            //Quantidade clientes cancelados no mês
            dados.quantidadeClientesCancelados = Convert.ToInt32(Funcoes.Pesquisa("Count(CodCliente)", "Clientes",
                "Isnull(FaturaLote,0)=0 And Cancelamento  BETWEEN " + filtro + " And  Empresa = " + empresa));

            //Total Mensal Cancelados
            dados.totalMensalCancelados = Convert.ToDecimal(Funcoes.Pesquisa("Sum(ValorNF)", "Clientes",
                "Isnull(FaturaLote,0)=0 And Cancelamento  BETWEEN " + filtro + " And  Empresa = " + empresa));

            //Total Mensal Novos
            dados.totalMensalNovos = 0;

            // Uses the same criterion as quantidadeNovosClientes, so this is the ValorNF total
            // over the clients counted there.
            dados.totalMensalNovos = Convert.ToDecimal(Funcoes.Pesquisa("Sum(ValorNF)", "Clientes",
                $"PrimeiroFaturamento BETWEEN {filtro} AND Empresa = {empresa}"));

            return dados;
        }

        /// <summary>
        /// Collects one company's newly billed clients and its cancellations into a Recorrencia.
        /// Both helpers run on a single shared command object. The two date parameters are not
        /// read.
        /// </summary>
        private static Recorrencia DadosRecorrencia(int empresa, DateTime filtroInicial = new DateTime(), DateTime filtroFinal = new DateTime())
        {
            Recorrencia dados = new Recorrencia();

            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
            {
                conexao.Open();
                // The command has no parameters. Each helper replaces CommandText and embeds the
                // company code itself.
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conexao;
                    // GetNovosClientes must dispose its reader before GetClientesCancelados
                    // executes on the same command and connection. The using blocks inside the
                    // helpers ensure this.
                    dados.listaNovosClientes = GetNovosClientes(empresa, cmd);
                    dados.listaCancelados = GetClientesCancelados (empresa, cmd);
                }
            }
            return dados;
        }

        /// <summary>
        /// Runs the new-clients script on the caller's command and maps each row to a
        /// ClientesRecorrencia. The status is "A", the motive is empty, and dataEvento is the first
        /// billing date.
        /// </summary>
        private static List<ClientesRecorrencia> GetNovosClientes(int empresa, SqlCommand cmd)
        {
            List<ClientesRecorrencia> dados = new List<ClientesRecorrencia>();
            // Setting CommandText replaces whatever query the shared command held before.
            cmd.CommandText = GetScriptNovosClientes(empresa);
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    dados.Add(
                        new ClientesRecorrencia
                        {
                            codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente")),
                            nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")),
                            valor = Convert.ToDouble(Funcoes.DbNull(dr, "ValorNF")),
                            dataEvento = Convert.ToDateTime(Funcoes.DbNull(dr, "PrimeiroFaturamento")),
                            status = "A",
                            motivo = string.Empty
                        }
                    );
                }
            }

            return dados;
        }

        /// <summary>
        /// Builds the cancellation list in two passes on one command. The first pass adds clients
        /// cancelled in the last 30 days, with status "X". The second appends pending cancellation
        /// requests, with their own StatusCancelamento. Rows from the first pass come first, and
        /// each pass keeps its own date order.
        /// </summary>
        private static List<ClientesRecorrencia> GetClientesCancelados(int empresa, SqlCommand cmd)
        {
            List<ClientesRecorrencia> dados = new List<ClientesRecorrencia>();
            // The first reader is disposed before CommandText changes. A second ExecuteReader on
            // the same connection needs the first reader closed.
            cmd.CommandText = GetScriptClientesCancelados30dias(empresa);
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while(dr.Read())
                {
                    dados.Add(
                        new ClientesRecorrencia
                        {
                            codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente")),
                            nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")),
                            valor = Convert.ToDouble(Funcoes.DbNull(dr, "ValorNF")),
                            dataEvento = Convert.ToDateTime(Funcoes.DbNull(dr, "Cancelamento")),
                            status = "X",
                            motivo = Convert.ToString(Funcoes.DbNull(dr, "MotivoCancelamento"))
                        }
                    );
                }
            }

            // These rows come from ClientesCancelamentos joined to Clientes. A client can appear
            // here and in the first pass.
            cmd.CommandText = GetScriptClientesCancelamentos(empresa);
            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // dataEvento takes DataComunicação, status takes the request's
                    // StatusCancelamento (P or V by the script's filter), and motivo takes the
                    // request's Observações.
                    dados.Add(
                        new ClientesRecorrencia
                        {
                            codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente")),
                            nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")),
                            valor = Convert.ToDouble(Funcoes.DbNull(dr, "ValorNF")),
                            dataEvento = Convert.ToDateTime(Funcoes.DbNull(dr, "DataComunicação")),
                            status = Convert.ToString(Funcoes.DbNull(dr, "StatusCancelamento")),
                            motivo = Convert.ToString(Funcoes.DbNull(dr, "Observações"))
                        }
                    );
                }
            }

            return dados;
        }

        /// <summary>
        /// Maps a one-letter order type from OSs.Tipo to its Portuguese description. GetModalidades
        /// uses the description as the key of each ModalidadeOS entry.
        /// </summary>
        public static string GetDescricaoTipoModalidade(string tipo)
        {
            switch (tipo)
            {
                case "M":
                    return "Corretiva";
                case "V":
                    return "Instalação";
                case "P":
                    return "Preventiva";
                case "A":
                    return "Ampliação";
                case "R":
                    return "Retirada";
                case "I":
                    return "Interna";
                // Any other code, including null text converted to an empty string, returns the
                // empty string.
                default:
                    return "";
            }
        }
        private static List<EmpresaAllManager> GetFinancas(List<EmpresaAllManager> listEmpresas, int unidade)
        {
            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString(false)))
            {
                conexao.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conexao;
                    // The parameter stays on the command when CommandText changes, so all three
                    // scripts can use @unidade.
                    cmd.Parameters.AddWithValue("@unidade", unidade);
                    cmd.CommandText = GetScriptFinancasDisponibilidade;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // financas is a struct field of a class instance, so the assignments
                            // below change the stored struct directly. No write-back is needed,
                            // unlike ModalidadeOS in GetModalidades.
                            var indexEmpresa = listEmpresas.FindIndex(e => e.idIntegracao == Convert.ToInt32(dr["Empresa"]));
                            // Each company gets at most one row per type, so every field is set
                            // once. A company with no rows for a type keeps 0.
                            switch (dr["Tipo"].ToString())
                            {
                                case "CX":
                                    listEmpresas[indexEmpresa].financas.valorCaixas = Convert.ToDecimal(dr["Valor"]);
                                    break;
                                case "CC":
                                    listEmpresas[indexEmpresa].financas.valorContasCorrentes = Convert.ToDecimal(dr["Valor"]);
                                    break;
                                case "CA":
                                    listEmpresas[indexEmpresa].financas.valorAplicacoes = Convert.ToDecimal(dr["Valor"]);
                                    break;

                            }
                        }
                    }

                    // The earlier reader has been disposed, so the same command can run the next
                    // script.
                    cmd.CommandText = GetScriptFinancasContaReceber;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var indexEmpresa = listEmpresas.FindIndex(e => e.idIntegracao == Convert.ToInt32(dr["Empresa"]));
                            // Same codes as the payables pass below, but written to the receivable
                            // fields. Example: receivables due 3 days after today fall in A8 and
                            // land in valorTotalSeteDias.
                            switch (dr["Tipo"].ToString())
                            {
                                case "CV":
                                    listEmpresas[indexEmpresa].financas.valorTotalVencidas = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                                case "AV":
                                    listEmpresas[indexEmpresa].financas.valorTotalVencidasHoje = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                                case "A8":
                                    listEmpresas[indexEmpresa].financas.valorTotalSeteDias = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                                case "A16":
                                    listEmpresas[indexEmpresa].financas.valorTotalOitoQuinzeDias = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                            }
                        }
                    }

                    // Third pass: identical bucket codes, stored in the valorTotalPagar fields.
                    cmd.CommandText = GetScriptFinancasContaPagar;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {

                            var indexEmpresa = listEmpresas.FindIndex(e => e.idIntegracao == Convert.ToInt32(dr["Empresa"]));
                            switch (dr["Tipo"].ToString())
                            {
                                case "CV":
                                    listEmpresas[indexEmpresa].financas.valorTotalPagarVencidas = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                                case "AV":
                                    listEmpresas[indexEmpresa].financas.valorTotalPagarVencidasHoje = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                                case "A8":
                                    listEmpresas[indexEmpresa].financas.valorTotalPagarSeteDias = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                                case "A16":
                                    listEmpresas[indexEmpresa].financas.valorTotalPagarOitoQuinzeDias = Convert.ToDecimal(dr["Saldo"]);
                                    break;
                            }
                        }
                    }
                }
            }

            return listEmpresas;
        }

        /// <summary>
        /// Checks that codUnidade exists. It then returns every unit in Unidades, not only the one
        /// asked for, each with its enriched companies.
        /// </summary>
        public static List<UnidadeAllManager> RetornaTodasUnidades(int codUnidade)
        {
            // The count comes from Funcoes.DCount with the unit code written into the criterion. A
            // count of zero throws an exception whose message says the unit does not exist.
            if (Convert.ToInt32(Funcoes.DCount("CodUnidade", "Unidades", $"CodUnidade = {codUnidade}")) <= 0)
            {
                throw new Exception("Unidade informada não existe na base de dados!");
            }
            // Listing the units and filling their companies are separate steps. Each
            // RetornaDadosEmpresa call opens its own connections.
            List<UnidadeAllManager> lstUnidades = RetornaUnidades();

            lstUnidades.ForEach((unidade => {
                unidade.empresasUnidade = RetornaDadosEmpresa(unidade.codigo);
            }));

            return lstUnidades;
        }

        private static string GetScriptFinancasDisponibilidade
        {
            get
            {
                // Branch rules: 'CX' takes rows where both ContaCorrente and Aplicação are 0. 'CC'
                // takes bank-account rows that are not applications and have Compensado nonzero.
                // 'CA' takes rows with Aplicação = 1. Example: movements of 500 in and 200 out
                // give a Valor of 300. UNION drops no rows, because the tipo literal differs in
                // each branch.
                return @"WITH m AS (
                SELECT Empresa, Entrada, Saída , ContaCorrente, Aplicação, Compensado
                    FROM MovimentoCaixa mc
                    INNER JOIN Empresas e ON (e.CodEmpresa = mc.Empresa)
                    INNER JOIN ContasCaixa cc ON (mc.Caixa=cc.CodCaixa)
                WHERE 
                    e.Unidade = @unidade AND
                    Movimento <= GETDATE() AND 
                    Origem='CX' AND 
                    Eliminado = 0  AND
                    ISNULL(Inativo, 0) = 0
                )

                --Valor Caixa
                SELECT 'CX' tipo, cxCaixa.Empresa
                , SUM(cxCaixa.Entrada-cxCaixa.Saída) as Valor
                FROM m cxCaixa 
                WHERE cxCaixa.ContaCorrente = 0 
                    AND cxCaixa.Aplicação = 0
                    GROUP BY cxCaixa.Empresa

                UNION
                --Valor ContaCorrente
                SELECT 'CC' tipo,cxCaixa.Empresa
                , SUM(cxCaixa.Entrada-cxCaixa.Saída) AS Valor
                FROM m cxCaixa 
                WHERE cxCaixa.ContaCorrente <> 0 
                    AND cxCaixa.Aplicação = 0
                    AND ISNULL(Compensado,0) <> 0
                    GROUP BY cxCaixa.Empresa

                UNION
                --Valor Aplicações
                SELECT 'CA' tipo, cxCaixa.Empresa
                , SUM(cxCaixa.Entrada-cxCaixa.Saída) AS Valor
                FROM m cxCaixa 
                WHERE cxCaixa.Aplicação = 1
                    GROUP BY cxCaixa.Empresa
                ";
            }
        }

        private static string GetScriptFinancasContaReceber
        {
            get
            {
                // Taking today as day 0: CV is due before today, AV is due today, A8 is due on
                // days 1 to 8, and A16 is due on days 9 to 16. Dates are compared after casting to
                // date, so the buckets do not overlap.
                return @"WITH cr AS (
                    SELECT contRec.Empresa, Saldo, Vencimento
                        FROM ContasReceber contRec
                        INNER JOIN Empresas e ON (e.CodEmpresa = contRec.Empresa)
                        WHERE 
                        e.Unidade = @unidade AND
                        Vencimento <= GETDATE()+16
                    )

                    SELECT cr.Empresa, SUM(cr.SALDO) Saldo, 'CV' Tipo
                    FROM cr 
                    WHERE Vencimento < CAST(GETDATE() as date)
                    GROUP BY cr.Empresa

                    UNION

                    SELECT cr.Empresa, SUM(cr.SALDO) Saldo, 'AV' Tipo
                    FROM cr 
                    WHERE CAST(Vencimento as date) = CAST(GETDATE() as date)
                    GROUP BY cr.Empresa

                    UNION 

                    SELECT cr.Empresa, SUM(cr.SALDO) Saldo, 'A8' Tipo
                    FROM cr 
                    WHERE CAST(Vencimento as date) BETWEEN CAST(GETDATE()+1 as date) AND CAST(GETDATE()+8 as date)
                    GROUP BY cr.Empresa

                    UNION 

                    SELECT cr.Empresa, SUM(cr.SALDO) Saldo, 'A16' Tipo
                    FROM cr 
                    WHERE CAST(Vencimento as date) BETWEEN CAST(GETDATE()+9 as date) AND CAST(GETDATE()+16 as date)
                    GROUP BY cr.Empresa";
            }
        }

        /// <summary>
        /// Same buckets as the receivables script, computed over ContasPagar.
        /// </summary>
        private static string GetScriptFinancasContaPagar
        {
            get
            {
                return @"WITH cp AS (
                    SELECT contPag.Empresa, Saldo, Vencimento
                        FROM ContasPagar contPag
                        INNER JOIN Empresas e ON (e.CodEmpresa = contPag.Empresa)
                        WHERE 
                        e.Unidade = @unidade AND
                        Vencimento <= GETDATE()+16
                    )

                    SELECT cp.Empresa, SUM(cp.SALDO) Saldo, 'CV' Tipo  
                    FROM cp 
                    WHERE Vencimento < CAST(GETDATE() as date)
                    GROUP BY cp.Empresa

                    UNION

                    SELECT cp.Empresa, SUM(cp.SALDO) Saldo, 'AV' Tipo  
                    FROM cp 
                    WHERE CAST(Vencimento as date) = CAST(GETDATE() as date)
                    GROUP BY cp.Empresa

                    UNION 

                    SELECT cp.Empresa, SUM(cp.SALDO) Saldo, 'A8' Tipo  
                    FROM cp 
                    WHERE CAST(Vencimento as date) BETWEEN CAST(GETDATE()+1 as date) AND CAST(GETDATE()+8 as date)
                    GROUP BY cp.Empresa

                    UNION 

                    SELECT cp.Empresa, SUM(cp.SALDO) Saldo, 'A16' Tipo  
                    FROM cp 
                    WHERE CAST(Vencimento as date) BETWEEN CAST(GETDATE()+9 as date) AND CAST(GETDATE()+16 as date)
                    GROUP BY cp.Empresa";
            }
        }

        private static string GetScriptModalidadeOss
        {
            get
            {
                // Status 'A' is treated as open, 'B' or 'F' as closed, and 'C' as cancelled. The
                // 30-day windows start at this moment minus 30 days, time included. An open order
                // due earlier today counts in both VENCIDAS and VENCENDO, and one due later today
                // counts in both VENCENDO and A_VENCER.
                return @"WITH Ordens AS (
                    Select
                    Empresa,
                    Tipo,
                    Status,
                    DataAbertura,
                    DataFechamento,
                    DataEntrega,
                    DataCancelamento
                    From OSs
                    where
                    Empresa IN(
                        Select
                        CodEmpresa
                        From Empresas
                        Where
                        Unidade = @unidade
                    )
                )
                Select
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'A-UT30' as tipo
                from Ordens
                where
                    DataAbertura >= GETDATE() - 30
                GROUP BY
                    Empresa,
                    Tipo
                UNION
                Select
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'FX-UT30' as tipo
                from Ordens
                where
                    DataFechamento >= GETDATE() - 30
                    AND Status In ('B', 'F')
                GROUP BY
                    Empresa,
                    Tipo
                UNION
                Select
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'VENCIDAS' as tipo
                from Ordens
                where
                    DataEntrega < GETDATE()
                    AND Status = 'A'
                GROUP BY
                    Empresa,
                    Tipo
                UNION
                Select
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'VENCENDO' as tipo
                from Ordens
                where
                    Cast(DataEntrega as date) = Cast(GETDATE() as date)
                    AND Status = 'A'
                GROUP BY
                    Empresa,
                    Tipo
                UNION
                Select
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'A_VENCER' as tipo
                from Ordens
                where
                    DataEntrega > GETDATE()
                    AND Status = 'A'
                GROUP BY
                    Empresa,
                    Tipo
                UNION
                Select
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'CANCELADAS' as tipo
                from Ordens
                where
                    DataCancelamento >= GETDATE() -30
                    AND Status = 'C'
                GROUP BY
                    Empresa,
                    Tipo
                UNION
                SELECT
                    Empresa,
                    count(1) as Qtd,
                    Tipo as modalidade,
                    'ABERTAS' as tipo
                FROM Ordens
                WHERE 
                    Status = 'A'
                GROUP BY
                    Empresa,
                    Tipo";
            }
        }

        /// <summary>
        /// SQL for clients of one company cancelled in the last 30 days, excluding rows with a
        /// nonzero FaturaLote. The upper bound is tomorrow's date, so cancellations at any time
        /// today are included. The company code is formatted into the text.
        /// </summary>
        private static string GetScriptClientesCancelados30dias(int empresa)
        {
            return string.Format(@"SELECT
                CodCliente, 
                Nome, 
                ValorNF, 
                Cancelamento, 
                MotivoCancelamento 
                FROM Clientes 
                WHERE ISNULL(FaturaLote,0)=0 
                    AND Cancelamento BETWEEN 
                        CAST(CONVERT(nvarchar(10), GetDate() - 30, 101) As Date) 
                        AND CAST(CONVERT(nvarchar(10), GetDate() + 1, 101) As Date)
                    AND Empresa = {0}
            ORDER BY Cancelamento", empresa);
        }

        /// <summary>
        /// SQL for pending cancellation requests (status P or V) of one company's clients, ordered
        /// by communication date.
        /// </summary>
        private static string GetScriptClientesCancelamentos(int empresa)
        {
            return string.Format(@"SELECT 
                Clientes.CodCliente, 
                Nome, 
                ValorNF,
                DataComunicação, 
                StatusCancelamento, 
                ClientesCancelamentos.Observações 
            FROM ClientesCancelamentos 
            INNER JOIN Clientes ON (Clientes.CodCliente = ClientesCancelamentos.CodCliente)
            WHERE StatusCancelamento In('P', 'V') 
                AND Empresa = {0} 
                ORDER BY DataComunicação", empresa);
        }

        /// <summary>
        /// SQL for clients first billed between the date 30 days ago and today's date. It uses the
        /// same window as DadosVendas, so the counts there match the length of this list.
        /// </summary>
        private static string GetScriptNovosClientes(int empresa)
        {
            return string.Format(@"SELECT
                CodCliente, 
                Nome, 
                ValorNF, 
                PrimeiroFaturamento
              FROM Clientes
              WHERE PrimeiroFaturamento BETWEEN  
                     Cast(Convert(nvarchar(10), GetDate() - 30, 101) As Date) 
                      AND Cast(Convert(nvarchar(10), GetDate(), 101) As Date)
               AND Empresa = {0}", empresa);
        }

        /// <summary>
        /// One entry of a recurrence list. status is "A" for new clients, "X" for cancelled ones,
        /// or the request status for pending cancellations. dataEvento is the date that matches
        /// that status.
        /// </summary>
        public struct ClientesRecorrencia
        {
            public long codCliente;
            public string nome;
            public double valor;
            public DateTime dataEvento;
            public string motivo;
            public string status;
        }

        /// <summary>
        /// Cash and receivable/payable totals filled by GetFinancas. valorTotal, valorTotalEntradas
        /// and valorTotalDespesas are not assigned in this class.
        /// </summary>
        public struct Financas
        {
            public decimal valorCaixas;
            public decimal valorContasCorrentes;
            public decimal valorAplicacoes;
            public decimal valorTotal;
            /// <summary>
            /// The four receivable buckets (overdue, due today, days 1 to 8, days 9 to 16), as
            /// produced by GetScriptFinancasContaReceber.
            /// </summary>
            public decimal valorTotalVencidas;
            public decimal valorTotalVencidasHoje;
            public decimal valorTotalSeteDias;
            public decimal valorTotalOitoQuinzeDias;
            /// <summary>
            /// The same four buckets for payables.
            /// </summary>
            public decimal valorTotalPagarVencidas;
            public decimal valorTotalPagarVencidasHoje;
            public decimal valorTotalPagarSeteDias;
            public decimal valorTotalPagarOitoQuinzeDias;
            public decimal valorTotalEntradas;
            public decimal valorTotalDespesas;
        }

        /// <summary>
        /// Order counts for one type letter of one company. descricao is the mapped description and
        /// acts as the key within tecnica.modalidades.
        /// </summary>
        public struct ModalidadeOS
        {
            public string descricao;
            public int abertasUltTrintaDias;
            public int fechadasUltTrintaDias;
            public int atualmenteAbertas;
            public int vencidas;
            public int vencendoHoje;
            public int aVencer;
            public int canceladasUltTrintaDias;
        }

        /// <summary>
        /// Both lists are set for every company by DadosRecorrencia, even when they are empty.
        /// </summary>
        public struct Recorrencia
        {
            public List<ClientesRecorrencia> listaNovosClientes;
            public List<ClientesRecorrencia> listaCancelados;
        }

        /// <summary>
        /// Wraps the per-type order counts. The list stays null when the company has no orders.
        /// </summary>
        public struct Tecnica
        {
            public List<ModalidadeOS> modalidades;
        }

        /// <summary>
        /// Counts and totals for the last 30 days, filled by DadosVendas.
        /// </summary>
        public struct Venda
        {
            public int quantidadeNovosClientes;
            public int quantidadeClientesCancelados;
            public decimal totalVendaProdutos;
            public decimal totalVendaServicosInstalacao;
            public decimal totalMensalNovos;
            public decimal totalMensalCancelados;
        }
    }
}
