/*
 * Serves service orders (OSs) to the mobile API: it reads them with their client, address,
 * products, visits, installed equipment and problems, and changes the technician assigned to them.
 * The supervisor listing builds one SQL statement from text pieces. RetornaFilterWhere picks the
 * tab's WHERE clause, filtraTipoOS adds the order types the unit allows, and the caller's filters
 * are appended after that; per-order detail queries then fill each row. A technician change
 * updates OSs, appends a line to the order's event log and then calls trocaTecnicoOSMonitoramento
 * to repeat the change in the linked monitoring order. Most public methods log an error and
 * rethrow it as a new Exception carrying the message and source.
 */
using Dapper;
using Microsoft.CSharp.RuntimeBinder;
using MyApp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using WebApiServiceMobile.Constants;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One class serves both as the service-order record sent to the app and as the home of the
    /// queries that fill it, so callers create an instance only to call its methods; each method
    /// returns new instances and leaves the caller's fields untouched.
    /// </summary>
    public class OsOrdemServico
    {
        /// <summary>
        /// Order number shown to users; listaOrdensSupervisor and listaOrdensPendentesSupervisor
        /// put that number in numOS instead, and only listaOSsVencidasAVencer and
        /// listaOrdensPlanilha fill this field.
        /// </summary>
        public int ordem;
        /// <summary>
        /// Key of the OSs row (column Planílha); every detail query and every update in this file
        /// selects the order by this value, not by ordem.
        /// </summary>
        public int planilha;
        public DateTime dataAgenda;
        public string idFcm;
        public string idPacote;
        public int empresa;
        public int codTecnico;
        public int codSupervisor;
        /// <summary>
        /// The first list comes from a subquery whose columns are combined into one string, so it
        /// uses the string form "yyyy-mm-dd hh:mi:ss" rather than the separate DataAgenda and
        /// HoraAgenda columns.
        /// </summary>
        public int codInterno;
        /// <summary>
        /// Unit taken from Empresas.Unidade through the order's company; listaOrdensSupervisor
        /// compares it with 890 to force the connection type.
        /// </summary>
        public long unidade;

        public long numOS;
        public long codCliente;
        public string cliente = "";
        public string fantasia = "";
        /// <summary>
        /// Monitoring key written as "CentralSigma/Partição"; it is emptied when both parts are
        /// zero or both are empty.
        /// </summary>
        public string chave = "";
        public string solicitante = "";
        /// <summary>
        /// Holds the raw OSs.Status letter while a row is read, then listaOrdensSupervisor replaces
        /// it with "hoje", "fora" or "dentro" according to the deadline.
        /// </summary>
        public string status = "";
        public long codVendedor;
        public DateTime abertura;
        public DateTime previsao;
        public string endereco = "";
        public string tipo = "";
        /// <summary>
        /// Address joined with '+' and ending in "+Brasil", for use as a map search text.
        /// </summary>
        public string enderecoMapa = "";
        public double latitude;
        public double longitude;
        public string executar = "";
        public string nomeTecnico = "";
        /// <summary>
        /// Text of several lines for the supervisor card: technician first, then problem, closing
        /// or opening details according to the tab.
        /// </summary>
        public string mensagemVencimento = "";
        public string encodeAssinatura = "";
        public string encodeAssinaturaTecnico = "";
        public string fone1 = "";
        public string fone2 = "";
        public string celular = "";
        public string obsFechamento = "";
        public string refSigma = "";
        public string placaVeiculo = "";
        public string modalidade = "";
        public List<OSProduto> listaProdutos;
        public List<OsProdutosRetirar> listaProdutosRetirar;
        public List<Cliente.ProdutosInstalados> listaProdutosInstalados;
        public List<OSLaudos> listaLaudos;
        public List<OSServicos> listaOsServicos;
        public List<OSAtendimentos> listaAtendimentos;
        public List<OSProblemas> listaProblemas;
        public List<Tecnico> listaTecnicosAuxiliares;
        public bool agendada;
        public DateTime dataFechamento;
        public DateTime horaFechamento;
        public double pDesconto;
        public long codTabela;
        public int codVeiculo;
        public bool exibeVeiculos;
        public List<Veiculo> veiculos;
        public List<Veiculo> veiculosRetirar;
        public List<Veiculo> veiculosInstaladosCliente;
        public Veiculo veiculoOs;
        public bool atendidaRoteirizacao;
        public int codOsSigma;
        /// <summary>
        /// -1 when the order has no connection type, otherwise the value of
        /// ConexãoSigma.TipoConexão or the SENTINELA constant.
        /// </summary>
        public int tipoConexao;
        public int empresaMonitoramento;

        /// <summary>
        /// Product line of an order; listaOrdensSupervisor fills only codProduto, produto and
        /// quantidade, and the other members keep their defaults.
        /// </summary>
        public struct OSProduto
        {
            public long codProduto;
            public string descricao;
            public string produto;
            public string motivo;
            public double quantidade;
            public bool cobraCliente;
            public double unitario;
        }

        /// <summary>
        /// Groups the three filter lists taken by listaOrdensSupervisor and
        /// listaOrdensPendentesSupervisor.
        /// </summary>
        public struct Params
        {
            public List<string> statusOs;
            public List<int> tecnicos;
            public List<string> tipoOs;
        }

        /// <summary>
        /// Request shape for closing an order: the survey answers plus the visit, which match the
        /// two arguments of gravaAtendimentoSupervisor.
        /// </summary>
        public struct ParamsFechamento
        {
            public List<OSOrdemServico.Respostas> respostas;
            public OSAtendimentos atendimento;
        }

        //**********************************   
        //Lista as ordens do Técnico
        //**********************************   
        public List<OsOrdemServico> listaOSsVencidasAVencer(bool vencidas)
        {
            // Returns open orders whose technician has an enabled mobile device with a push id,
            // split by whether the scheduled moment has passed; technicians with active routing
            // are removed afterwards.
            try
            {
                List<OsOrdemServico> lista = new List<OsOrdemServico>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    // The date is converted with style 121 to "yyyy-mm-dd" and the time with style
                    // 108 to "hh:mi:ss", and both are joined; GetDate with style 101 and a cast
                    // gives today at midnight. So with vencidas, an order scheduled yesterday at
                    // 15:00 is returned, and one scheduled today at 09:00 is returned only when
                    // vencidas is false.
                    string varData = vencidas ? " WHERE convert(varchar(10),dataAgenda,121)+ ' ' + convert(varchar(10),HoraAgenda,108) <= Cast(Convert(nvarchar(10), GetDate(), 101) AS DateTime)" :
                                                "WHERE convert(varchar(10),dataAgenda,121)+ ' ' + convert(varchar(10),HoraAgenda,108) > Cast(Convert(nvarchar(10), GetDate(), 101) AS DateTime)";
                    // UA keeps each user's latest UltimoAcesso, and the join to DispositivosMobile
                    // keeps only the device rows with that exact time, so each technician is
                    // reached through the device used last. If two devices share that time, the
                    // order comes out once for each device.
                    string sqlString =
                    "WITH UA AS ( SELECT IDUsuário\r\n" +
                                        ", MAX(UltimoAcesso) as UltimoAcesso\r\n" +
                                        "FROM DispositivosMobile\r\n" +
                                        "GROUP BY IDUsuário)\r\n" +
                                        ", OS as (\r\n" +
										"\t\t\t\t\t\tSELECT convert(varchar(10),dataAgenda,121)+ ' ' + convert(varchar(10),HoraAgenda,108) AS DataAgendada, \r\n" +
                                        "ordem, \r\n" +
                                        "planílha,\r\n" +
                                        "empresa,\r\n" +
										"técnico,\r\n" +
                                        "status\r\n" +
										"FROM OSs " + varData + ")\r\n" +
                                        " SELECT\r\n" +
                                        "OS.DataAgendada, \r\n" +
                                        "OS.ordem, \r\n" +
                                        "OS.planílha,\r\n" +
                                        "OS.empresa,\r\n" +
                                        "OS.Técnico,\r\n" +
                                        "dm.IDFcm,\r\n" +
                                        "dm.IDPacote\r\n" +
                                    "FROM OS \r\n" +
                                    "INNER JOIN Senhas s ON (s.Funcionário = OS.Técnico)\r\n" +
	                                "INNER JOIN UA ON (UA.IDUsuário = s.IDUsuário)\r\n" +
	                                "INNER JOIN DispositivosMobile dm ON (dm.IDUsuário = UA.IDUsuário AND dm.UltimoAcesso = UA.UltimoAcesso)\r\n" +
                                    "WHERE os.status = 'A'  AND dm.IdFcm IS NOT NULL AND dm.IDUsuário != 0 AND dm.habilitado = 1\r\n" +
                                    "ORDER BY  OS.DataAgendada DESC ";

                    // The connection is opened only after the SQL text is built, and it closes
                    // when the using block ends, before the routing check below.
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sqlString, conn))
                    {
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                OsOrdemServico item = new OsOrdemServico();
                                // Column names are matched without regard to case, so "Planílha"
                                // and "técnico" find the aliases of the CTE.
                                item.planilha = Convert.ToInt32(Funcoes.DbNull(rdr, "Planílha"));
                                item.ordem = Convert.ToInt32(Funcoes.DbNull(rdr, "Ordem"));
                                item.empresa = Convert.ToInt32(Funcoes.DbNull(rdr, "Empresa"));
                                // DataAgendada is a string of the form "yyyy-mm-dd hh:mi:ss", and
                                // Convert.ToDateTime parses it back into a single moment.
                                item.dataAgenda = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAgendada"));
                                item.idFcm = Convert.ToString(Funcoes.DbNull(rdr, "IDFcm"));
                                item.idPacote = Convert.ToString(Funcoes.DbNull(rdr, "IDPacote"));
                                item.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr, "técnico"));

                                lista.Add(item);
                            }
                        }
                    }
                }

                // Walks the list by index because entries are removed while it runs; after a
                // removal i-- makes the next pass look at the entry that moved into slot i.
                for (int i = 0; i < lista.Count; i++)
                {
                    // Counts the technician's routings with Status 'A' that started between the
                    // first day one month back at 00:00 and today at 23:59:59. For example, if
                    // today is the 15th, the window begins on the 15th of the last month. Any
                    // match at all drops the order, and one query runs for each order.
                    if (Convert.ToInt32(Funcoes.DCount("codRota", "RoteirizacaoOS", "(DataInicio between '" + DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd 00:00:00") + "' and '" + DateTime.Now.ToString("yyyy-MM-dd 23:59:59") + "') AND Status = 'A' AND codTecnico = " + lista[i].codTecnico)) > 0)
                    {
                        lista.Remove(lista[i]);
                        i--;
                    }
                }

                // The list may be empty, either when no order matched or when every technician had
                // an active routing.
                return lista;
            }
            catch (Exception e)
            {
                // The method name and class name come from reflection, so the log entry stays
                // correct if the code is moved.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The original exception is not kept as InnerException; the caller gets only its
                // message and source joined by " - ".
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        //**********************************   
        //Salva IDFcm caso ordem atrasada gerada pelo schedule de controle
        //**********************************   
        public void saveIdScheduleNotification(string idNotification, int ordem)
        {
            // Stores the push notification id on the order, so the scheduled job can tie the
            // notification it sent to that OSs row.
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "Update OSs Set IdNotificacaoMobile=@idNotificacao WHERE Ordem=@Ordem";
                        // The parameter names have no '@'; SqlClient adds it, so they bind to
                        // @Ordem and @idNotificacao in the text. The update is matched by Ordem,
                        // not by Planílha.
                        cmd.Parameters.Add("Ordem", System.Data.SqlDbType.Int).Value = ordem;
                        cmd.Parameters.Add("idNotificacao", System.Data.SqlDbType.NVarChar).Value = idNotification;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Returns one page of up to 20 orders for a supervisor tab (statusPage "A", "C", "R" or
        /// "E"), filtered by text, deadline state, technicians and types, and filled with products,
        /// visits, installed equipment and problems. Callers ask for later pages by passing the
        /// count of rows already shown in paginacao.
        /// </summary>
        public List<OsOrdemServico> listaOrdensSupervisor(int codGetec, string statusPage, string filtro, List<string> statusOs, List<int> tecnicos, List<string> tipoOs, string ordenacao, int paginacao, int unidade, string usuario)
        {
            List<OsOrdemServico> lista = new List<OsOrdemServico>();
            // Read before the try, so a failure in this unit setting reaches the caller with its
            // own wrapped message and is not logged here.
            bool naoListarOsAtendidaParaAvaliacao = NaoListarOsAtendidaParaAvaliacao(unidade);

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        string sqlString = "";
                        
                        // Tabs "E" and "C" need the OsAtend CTE because RetornaFilterWhere's
                        // clauses for those tabs refer to it. It holds, for each order, the latest
                        // end of a visit of type 'E' or 'C', built from Data plus HoraFinal. For
                        // other tabs the CTE is left out, and the query starts straight at SELECT.
                        if (statusPage.Equals("E") || statusPage.Equals("C"))
                        {
                            //Reabertura 30 - Pegar o último atendimento de encerramento ou cancelamento.
                            sqlString += @"WITH OsAtend As (
	                                    Select Planílha, MAX(CAST(convert(varchar(10), data,121)+ ' ' + convert(varchar(10), HoraFinal,108)AS DATETIME)) As DataAtendimento
	                                        From OSAtendimentos
	                                        WHERE TipoAtendimento IN('E','C')
	                                        Group By Planílha
                                    )";
                        }

                        // Words with '@' here are of two kinds: @Filtro, @Order and
                        // @OrderPaginacao are text slots replaced with SQL before execution, and
                        // @Usuario, @Paginacao, @CodTecnico and @FiltroTxt are real parameters.
                        // The inner query numbers every matching row, and the outer one keeps TOP
                        // 20 from position paginacao+1, so paginacao 20 returns rows 21 to 40.
                        sqlString += @"SELECT TOP 20 * 
                                            FROM (
                                                SELECT OSs.Planílha,
                                                    OSs.Ordem,
                                                    OSs.Cliente,
                                                    OSs.Observações, 
                                                    LTRIM( Clientes.Nome)  as Nome,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Endereço Else ce.Endereço End As Endereço, 	
		                                            Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.NumCasa Else ce.NumCasa End As NumCasa, 	
		                                            Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Bairro Else ce.Bairro End As Bairro, 	
		                                            Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Cidade Else ce.Cidade End As Cidade, 	
		                                            Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Estado Else ce.Estado End As Estado, 	
		                                            Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.ComplEndereço Else ce.Complemento End As ComplEndereço,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Latitude Else ce.Latitude End As Latitude, 
		                                            Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Longitude Else ce.Longitude End As Longitude, 
                                                    OSs.DataAbertura,
                                                    OSs.DataEntrega,
                                                    OSs.Tipo,
                                                    OSs.Agendada,
                                                    OSs.DataAgenda+OSs.HoraAgenda+2 As DataAgenda,
                                                    Case Isnull(Agendada,0) When 0 Then OSs.DataEntrega
                                                    Else OSs.DataAgenda+OSs.HoraAgenda+2 End As DataFim,
                                                    OSs.Técnico,
                                                    OSs.Getec,
                                                    (Select Nome From Clientes Where CodCliente=OSs.Técnico) As NomeTécnico,
                                                    OSs.EncodeAssinatura,
                                                    OSs.Status,
                                                    OSs.MobileEncerramento,
                                                    OSs.DataFechamento+OSs.HoraFechamento+2 As OSFechamento,
                                                    OSs.ObservaçõesFechamento,
                                                    OSs.OSSigma,
                                                    Clientes.Fone1,
                                                    Clientes.Fone2, 
                                                    Clientes.Celular, 
                                                    Clientes.ReferênciaSigma,
                                                    (Select Unidade From Empresas Where CodEmpresa=OSs.Empresa) As OSUnidade,
                                                    OSs.Vendedor,
                                                    ISNULL(ConexãoSigma.TipoConexão, 0) AS TipoConexão,
        	                                        ConexãoSigma.IDSigma AS empresaMonitoramento,
                                                    OSs.CentralSigma, 
                                                    OSs.Partição,
                                                    ROW_NUMBER() OVER( ORDER BY @Order) AS r_n_n
                                                FROM OSs 
                                                INNER JOIN Clientes On OSs.Cliente=Clientes.CodCliente
                                                LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)

                                                INNER JOIN Empresas ON Empresas.CodEmpresa = OSs.Empresa
                                                LEFT JOIN ConexãoSigma ON ConexãoSigma.IDSigma = OSs.EmpresaSigma AND ConexãoSigma.Unidade = Empresas.Unidade

                                                WHERE @Filtro
                                                AND OSs.Empresa NOT IN (SELECT Empresa FROM EmpresasRestritas WHERE EmpresasRestritas.Usuário = @Usuario)
                                            ) AS xx
                                                WHERE r_n_n >= (@Paginacao + 1)
                                                ORDER BY @OrderPaginacao";

                        // Manter AND OSs.Status<>'C' sempre.
                        string filter = RetornaFilterWhere(statusPage, codGetec);

                        #region Filtrando Coluna Filtro

                        // The search text is matched against the client name; when it is also a
                        // whole number, it is matched against the client code and the order number
                        // as well.
                        if (filtro != null && filtro.Length > 0)
                        {
                            int numero;
                            // Only a value that int.TryParse accepts as a whole integer gets the
                            // code and order clauses, so "123" does and "12a" does not.
                            bool aux = int.TryParse(filtro, out numero);
                            // Brings the client code clause followed by "OR", so it can sit before
                            // the name test inside the same parentheses.
                            string codCliente = aux ? $"Clientes.CodCliente = {numero} OR " : "";

                            if (filtro.Length > 0)
                            {
                                // The Latin1_General_CI_AI collation ignores case and accents, so
                                // "jose" also finds "José"; the pattern itself arrives later as
                                // @FiltroTxt.
                                filter += $" AND ({codCliente} Clientes.Nome LIKE @FiltroTxt COLLATE Latin1_General_CI_AI ";
                            }

                            if (aux)
                            {
                                // Closes the parenthesis opened above; for filtro "123" the added
                                // text is " AND (Clientes.CodCliente = 123 OR  Clientes.Nome LIKE
                                // @FiltroTxt ... OR OSs.Ordem = 123)".
                                filter += $"OR OSs.Ordem = {filtro})";
                            }
                            else
                            {
                                filter += ")";
                            }
                        }

                        #endregion

                        #region Filtrando Coluna Status

                        // Deadline filter: "A" means due after today, "D" due today and "V"
                        // overdue, all compared with today at midnight and joined by OR inside one
                        // parenthesis. For ["A","V"] the text is " AND (OSs.DataEntrega > today OR
                        // OSs.DataEntrega < today)".
                        if (statusOs.Count > 0)
                        {
                            filter += " AND (";

                            foreach (var stts in statusOs)
                            {
                                if (stts == "A")
                                {
                                    filter += @"OSs.DataEntrega > Cast(Convert(nvarchar,GETDATE(), 101) As DateTime)";
                                }
                                else if (stts == "D")
                                {
                                    filter += @"OSs.DataEntrega = Cast(Convert(nvarchar,GETDATE(), 101) As DateTime)";
                                }
                                else if (stts == "V")
                                {
                                    filter += @"OSs.DataEntrega < Cast(Convert(nvarchar,GETDATE(), 101) As DateTime)";
                                }

                                // The closing parenthesis follows the entry whose first place in
                                // the list is the last index; every other entry is followed by "
                                // OR ".
                                if (((statusOs.FindIndex(0, x => x.Equals(stts)) + 1) == statusOs.Count))
                                {
                                    filter += ")";
                                }
                                else
                                {
                                    filter += " OR ";
                                }
                            }
                        }
                        #endregion

                        #region Filtrando Coluna Técnico

                        // Unlike statusOs and tipoOs, the technician list may be null, and that
                        // skips this filter.
                        if (tecnicos != null && tecnicos.Count > 0)
                        {
                            filter += " AND OSs.Técnico IN(";

                            foreach (int item in tecnicos)
                            {
                                // The integers go straight into the text, giving for example " AND
                                // OSs.Técnico IN(12 , 15)".
                                filter += item;

                                if (((tecnicos.FindIndex(0, x => x.Equals(item)) + 1) == tecnicos.Count))
                                {
                                    filter += ")";
                                }
                                else
                                {
                                    filter += " , ";
                                }
                            }
                        }

                        #endregion

                        #region Filtrando Coluna Tipo

                        // Carrega dados do banco buscando as colunas informadas
                        filter += filtraTipoOS(unidade);

                        // The caller's type list narrows the types already allowed by the unit;
                        // both IN clauses must hold.
                        if (tipoOs.Count > 0)
                        {
                            filter += " AND OSs.Tipo IN('";

                            foreach (var item in tipoOs)
                            {
                                // Single quotes are doubled so that each type stays inside its
                                // quoted item; for ["M","V"] the text is " AND OSs.Tipo IN('M' ,
                                // 'V')".
                                filter += item?.Replace("'", "''");

                                if (((tipoOs.FindIndex(0, x => x.Equals(item)) + 1) == tipoOs.Count))
                                {
                                    filter += "')";
                                }
                                else
                                {
                                    filter += "' , '";
                                }
                            }
                        }

                        #endregion

                        #region Filtra Ordenação

                        // order is the key for ROW_NUMBER in the inner query, and orderPaginacao
                        // is the key for the final ORDER BY over the derived table xx; the two
                        // must agree, or the pages would be cut in one order and shown in another.
                        string order = "";
                        string orderPaginacao = "";

                        if (ordenacao != null)
                        {
                            if (ordenacao == "D")
                            {
                                // Orders with no schedule are given a date ten years ahead, so
                                // they sort after all scheduled ones; Ordem breaks ties in the
                                // outer sort.
                                order = "COALESCE(DataAgenda, DATEADD(YEAR,10, GETDATE()))";
                                orderPaginacao = "COALESCE(xx.DataAgenda, DATEADD(YEAR,10, GETDATE())), xx.Ordem ";
                            }
                            else if (ordenacao == "N")
                            {
                                // LTRIM matches the LTRIM used on Nome in the SELECT, so leading
                                // spaces do not change the place of a client in the sort.
                                order = "LTRIM(Nome)";
                                orderPaginacao = "LTRIM(xx.Nome)";
                            }
                            else
                            {
                                // Any other value, including an empty one, sorts by order number;
                                // a null ordenacao leaves both keys empty.
                                order = "Ordem";
                                orderPaginacao = "xx.Ordem";
                            }
                        }
                        #endregion

                        // OS: 000043813 – OS esta aparecendo na Página principal do Supervisor com aba "Em andamento" mesmo sendo atendida pelo técnico
                        if (naoListarOsAtendidaParaAvaliacao)
                        {
                            // Driven by the unit setting read at the start: orders already closed
                            // on the mobile are kept out of every tab.
                            filter += " AND OSs.MobileEncerrada <> 1";
                        }

                        // String.Replace does not search the text it has just inserted, so the
                        // "@FiltroTxt" inside filter stays as it is and is bound as a parameter
                        // below.
                        sqlString = sqlString.Replace("@Filtro", filter);

                        // @OrderPaginacao must be replaced before @Order, because "@Order" is its
                        // prefix; in the other order "@OrderPaginacao" would become the order text
                        // followed by "Paginacao".
                        sqlString = sqlString.Replace("@OrderPaginacao", orderPaginacao);
                        sqlString = sqlString.Replace("@Order", order);

                        if (filtro != null)
                        {
                            // The LIKE pattern puts the text between '%' signs, so the name
                            // matches when it contains filtro anywhere.
                            cmd.Parameters.AddWithValue("@FiltroTxt", $"%{filtro}%");
                        }

                        cmd.CommandText = sqlString;

                        // @CodTecnico is used by the "OSs.Getec IN(..., @CodTecnico)" clause that
                        // RetornaFilterWhere put into the filter.
                        cmd.Parameters.AddWithValue("@CodTecnico", codGetec);
                        // Binds the row offset: rows with r_n_n >= paginacao+1 are kept.
                        cmd.Parameters.AddWithValue("@Paginacao", paginacao);
                        cmd.Parameters.AddWithValue("@Usuario", usuario);

                        // Each row read from this reader opens further connections for its detail
                        // lists, so the main reader stays open until every order is fully loaded.
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                OsOrdemServico item = new OsOrdemServico();
                                item.planilha = Convert.ToInt32(Funcoes.DbNull(rdr, "Planílha"));
                                item.unidade = Convert.ToInt32(Funcoes.DbNull(rdr, "OSUnidade"));
                                // numOS takes the order number, and ordem stays 0 for these items.
                                item.numOS = Convert.ToInt32(Funcoes.DbNull(rdr, "Ordem"));
                                item.codCliente = Convert.ToInt32(Funcoes.DbNull(rdr, "Cliente"));
                                item.cliente = Convert.ToString(Funcoes.DbNull(rdr, "Nome"));
                                item.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr, "Técnico"));
                                item.nomeTecnico = Convert.ToString(Funcoes.DbNull(rdr, "NomeTécnico"));
                                item.codVendedor = Convert.ToInt32(Funcoes.DbNull(rdr, "Vendedor"));
                                item.latitude = Convert.ToDouble(Funcoes.DbNull(rdr, "Latitude"));
                                item.longitude = Convert.ToDouble(Funcoes.DbNull(rdr, "Longitude"));
                                item.abertura = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAbertura"));
                                item.previsao = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataEntrega"));
                                item.executar = Convert.ToString(Funcoes.DbNull(rdr, "Observações"));
                                item.endereco = Convert.ToString(Funcoes.DbNull(rdr, "Endereço"))
                                    + ", " + Convert.ToString(Funcoes.DbNull(rdr, "NumCasa"))
                                    + " - " + Convert.ToString(Funcoes.DbNull(rdr, "Bairro"))
                                    + " - " + Convert.ToString(Funcoes.DbNull(rdr, "Cidade"))
                                    + "/" + Convert.ToString(Funcoes.DbNull(rdr, "Estado"));
                                // Spaces become '+', and "++" becomes '+' once, so "Rua  das
                                // Flores" gives "Rua+das+Flores"; the address number, city and
                                // state follow, and "+Brasil" comes last. The neighbourhood is
                                // left out of this text.
                                item.enderecoMapa = Convert.ToString(Funcoes.DbNull(rdr, "Endereço")).Replace(" ", "+").Replace("++", "+")
                                    + "+" + Convert.ToString(Funcoes.DbNull(rdr, "NumCasa")).Replace(" ", "+").Replace("++", "+")
                                    + "+" + Convert.ToString(Funcoes.DbNull(rdr, "Cidade")).Replace(" ", "+").Replace("++", "+")
                                    + "+" + Convert.ToString(Funcoes.DbNull(rdr, "Estado"))
                                    + "+Brasil";
                                item.status = Convert.ToString(Funcoes.DbNull(rdr, "Status"));
                                item.agendada = Convert.ToBoolean(Funcoes.DbNull(rdr, "Agendada"));
                                item.dataAgenda = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAgenda"));
                                item.fone1 = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Fone1")));
                                item.fone2 = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Fone2")));
                                item.celular = Funcoes.limpaLetras(Convert.ToString(Funcoes.DbNull(rdr, "Celular")));
                                item.tipo = Convert.ToString(Funcoes.DbNull(rdr, "Tipo"));
                                item.refSigma = Convert.ToString(Funcoes.DbNull(rdr, "ReferênciaSigma"));
                                item.refSigma = Convert.ToString(Funcoes.DbNull(rdr, "ReferênciaSigma"));
                                item.codOsSigma = Convert.ToInt32(Funcoes.DbNull(rdr, "OSSigma"));
                                item.codSupervisor = Convert.ToInt32(Funcoes.DbNull(rdr, "Getec"));
                                item.empresaMonitoramento = Convert.ToInt32(Funcoes.DbNull(rdr, "empresaMonitoramento"));

                                // Unit 890 is given the SENTINELA connection type whatever is
                                // stored for it; other units use ConexãoSigma.TipoConexão, whose
                                // ISNULL in the query turns a missing link into 0.
                                if (item.unidade == 890)
                                {
                                    item.tipoConexao = Aplicacoes.TipoMonitoramento.SENTINELA;
                                }
                                else if(Convert.ToString(rdr["TipoConexão"]).Trim() != "")
                                {
                                    // Read straight from the reader without DbNull; the column
                                    // can't be NULL because of the ISNULL in the SELECT.
                                    item.tipoConexao = Convert.ToInt16(rdr["TipoConexão"]);
                                }
                                else
                                {
                                    // -1 is used when TipoConexão comes back as text that is blank
                                    // after trimming.
                                    item.tipoConexao = -1;
                                }

                                // "0/0" and "/" both mean no central and partition were given, so
                                // the key is emptied rather than shown.
                                item.chave = Convert.ToString(Funcoes.DbNull(rdr, "CentralSigma")) + "/" + Convert.ToString(Funcoes.DbNull(rdr, "Partição"));
                                if (item.chave.Equals("0/0") || item.chave.Equals("/"))
                                    item.chave = "";

                                // The complement is added only when it is not empty, so there is
                                // no trailing " - ".
                                if (!Convert.ToString(Funcoes.DbNull(rdr, "ComplEndereço")).Equals(""))
                                {
                                    item.endereco = item.endereco + " - " + Convert.ToString(Funcoes.DbNull(rdr, "ComplEndereço"));
                                }
                                // Without a schedule, the deadline is compared by date: due today
                                // is "hoje", a past day is "fora" and a later day is "dentro".
                                // With a schedule, the full moment is compared with now, so an
                                // order scheduled for today at 08:00 is "fora" at 10:00 and
                                // "dentro" at 07:00.
                                if (!item.agendada)
                                {
                                    if (item.previsao.Date == DateTime.Today)
                                    {
                                        item.status = "hoje";
                                    }
                                    else if (item.previsao.Date < DateTime.Today)
                                    {
                                        item.status = "fora";
                                    }
                                    else
                                    {
                                        item.status = "dentro";
                                    }
                                }
                                else
                                {
                                    if (item.dataAgenda >= DateTime.Now)
                                    {
                                        item.status = "dentro";
                                    }
                                    else
                                    {
                                        item.status = "fora";
                                    }
                                }
                                // Every tab starts the card text with the technician, for example
                                // "Téc: 12 - name"; the branches below add lines that depend on
                                // the tab.
                                item.mensagemVencimento = "Téc: " + item.codTecnico + " - " + item.nomeTecnico;

                                #region Pegar os problemas somente se página for Com Pendência antiga 02

                                // Only the "R" tab (open problems) adds problem details, and it
                                // uses its own connection because the main reader still holds the
                                // first one.
                                if (statusPage == "R")
                                {
                                    using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                                    {
                                        con.Open();
                                        using (SqlCommand cmd2 = new SqlCommand())
                                        {
                                            cmd2.Connection = con;
                                            // A problem counts as open when its DataFinal is today
                                            // or later, or is NULL; the description comes from
                                            // DadosEntidades by the problem code.
                                            cmd2.CommandText = "Select *, (Select Rtrim(Descreve) From DadosEntidades Where DadosEntidades.CodInterno=OSProblemas.Problema) As DescProb From OSProblemas Where PlanílhaOS=" + item.planilha + " And (DataFinal>=Cast(Convert(nvarchar, GetDate(), 101) As DateTime) Or DataFinal Is Null)";
                                            using (SqlDataReader rdr2 = cmd2.ExecuteReader())
                                            {
                                                // if and not while: the text describes only the
                                                // first open problem returned, even when there are
                                                // several.
                                                if (rdr2.Read())
                                                {
                                                    item.mensagemVencimento += "\nProb: ";
                                                    // Origin "E" is shown as company and any other value
                                                    // as client.
                                                    if (Convert.ToString(Funcoes.DbNull(rdr2, "Origem")) == "E")
                                                    {
                                                        item.mensagemVencimento += "Empresa - ";
                                                    }
                                                    else
                                                    {
                                                        item.mensagemVencimento += "Cliente - ";
                                                    }
                                                    item.mensagemVencimento += Convert.ToString(Funcoes.DbNull(rdr2, "DescProb"));
                                                    item.mensagemVencimento += "\nObs: " + Convert.ToString(Funcoes.DbNull(rdr2, "Pendência"));
                                                    item.mensagemVencimento += "\nEm: " + Convert.ToDateTime(Funcoes.DbNull(rdr2, "DataInicial")).ToString("dd/MM/yyyy");
                                                    // Only a DataFinal later than the start of the year
                                                    // 1900 counts as an end date; anything else is shown
                                                    // as having no forecast.
                                                    if (Convert.ToDateTime(Funcoes.DbNull(rdr2, "DataFinal")) > new DateTime(1900, 1, 1))
                                                    {
                                                        item.mensagemVencimento += " finalizando em " + Convert.ToDateTime(Funcoes.DbNull(rdr2, "DataFinal")).ToString("dd/MM/yyyy");
                                                    }
                                                    else
                                                    {
                                                        item.mensagemVencimento += " sem previsão de resolução";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                #endregion

                                else if (statusPage == "E")
                                {
                                    // For the "E" tab, orders with status "B" or "F" show the
                                    // closing moment from DataFechamento+HoraFechamento, and
                                    // orders closed only on the mobile show MobileEncerramento.
                                    if (Convert.ToString(Funcoes.DbNull(rdr, "Status")) == "B" || Convert.ToString(Funcoes.DbNull(rdr, "Status")) == "F")
                                    {
                                        item.mensagemVencimento += "\nOS fechada em " + Convert.ToDateTime(Funcoes.DbNull(rdr, "OSFechamento")).ToString("dd/MM/yyyy HH:mm:ss");
                                    }
                                    else
                                    {
                                        item.mensagemVencimento += "\nOS finalizada em " + Convert.ToDateTime(Funcoes.DbNull(rdr, "MobileEncerramento")).ToString("dd/MM/yyyy HH:mm:ss");
                                    }

                                    item.mensagemVencimento += "\nObs: " + Convert.ToString(Funcoes.DbNull(rdr, "ObservaçõesFechamento"));
                                }
                                else
                                {

                                    // The remaining tabs show the opening moment and either the
                                    // requested deadline or the scheduled moment.
                                    if (!item.agendada)
                                    {
                                        item.mensagemVencimento += "\nOS aberta em " + item.abertura.ToString("dd/MM/yyyy HH:mm:ss") + " fechamento solicitado até " + item.previsao.ToString("dd/MM/yyyy HH:mm:ss");
                                    }
                                    else
                                    {
                                        item.mensagemVencimento += "\nOS aberta em " + item.abertura.ToString("dd/MM/yyyy HH:mm:ss") + " agendada para " + item.dataAgenda.ToString("dd/MM/yyyy HH:mm:ss");
                                    }

                                }

                                // The product list is rebuilt for each order with one more
                                // connection, keeping the insertion order by CodInterno.
                                item.listaProdutos = new List<OSProduto>();
                                using (SqlConnection conn2 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn2.Open();
                                    using (SqlCommand cmd2 = new SqlCommand())
                                    {
                                        // Only code, description and quantity are read, so motivo,
                                        // unitario and cobraCliente keep their default values in
                                        // each OSProduto.
                                        cmd2.CommandText = "SELECT CodProduto, Descrição, Quantidade From OSProdutos Where Planílha=@Planilha Order By CodInterno";
                                        cmd2.Connection = conn2;
                                        cmd2.Parameters.AddWithValue("@Planilha", item.planilha);
                                        using (SqlDataReader rdr2 = cmd2.ExecuteReader())
                                        {
                                            while (rdr2.Read())
                                            {
                                                OSProduto prod = new OSProduto();
                                                prod.codProduto = Convert.ToInt32(Funcoes.DbNull(rdr2, "CodProduto"));
                                                prod.produto = Convert.ToString(Funcoes.DbNull(rdr2, "Descrição"));
                                                prod.quantidade = Convert.ToDouble(Funcoes.DbNull(rdr2, "Quantidade"));
                                                item.listaProdutos.Add(prod);
                                            }
                                        }
                                    }
                                }


                                // Items to remove are loaded by OsProdutosRetirar, with the
                                // order's Planílha as the key.
                                item.listaProdutosRetirar = OsProdutosRetirar.ListaProdutosRetirar((long)item.planilha);


                                // Visits are listed in time order (date, then start, then end),
                                // with the technician's name from the Clientes join.
                                item.listaAtendimentos = new List<OSAtendimentos>();
                                using (SqlConnection conn2 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn2.Open();
                                    using (SqlCommand cmd2 = new SqlCommand())
                                    {
                                        // The Inner Join drops any visit whose technician code has
                                        // no Clientes row.
                                        cmd2.CommandText = @"SELECT OSAtendimentos.*,
                                                                        Clientes.Nome
                                                                    From OSAtendimentos 
                                                                    Inner Join Clientes
                                                                        On OSAtendimentos.Técnico=Clientes.CodCliente 
                                                                    Where Planílha=@Planilha
                                                                    Order By Data, HoraInicial, HoraFinal";
                                        cmd2.Connection = conn2;
                                        cmd2.Parameters.AddWithValue("@Planilha", item.planilha);
                                        using (SqlDataReader rdr2 = cmd2.ExecuteReader())
                                        {
                                            while (rdr2.Read())
                                            {
                                                OSAtendimentos atend = new OSAtendimentos();
                                                atend.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr2, "Técnico"));
                                                atend.tecnico = Convert.ToString(Funcoes.DbNull(rdr2, "Nome"));
                                                atend.data = Convert.ToDateTime(Funcoes.DbNull(rdr2, "Data"));
                                                atend.hrInicio = Convert.ToDateTime(Funcoes.DbNull(rdr2, "HoraInicial"));
                                                atend.hrFim = Convert.ToDateTime(Funcoes.DbNull(rdr2, "HoraFinal"));
                                                atend.observacoes = Convert.ToString(Funcoes.DbNull(rdr2, "Observações"));
                                                atend.responsavel = Convert.ToString(Funcoes.DbNull(rdr2, "MobileResponsável"));
                                                atend.tipoAtendimento = Convert.ToString(Funcoes.DbNull(rdr2, "TipoAtendimento"));
                                                atend.planilha = item.planilha;
                                                item.listaAtendimentos.Add(atend);
                                            }
                                        }
                                    }
                                }


                                // Builds the client's installed equipment balance from every
                                // closed order (status neither 'A' nor 'C') of that client, not
                                // only from this order. Quantities are summed for each product and
                                // mode pair, retirados are subtracted and CorrigeLocados
                                // adjustments are added.
                                item.listaProdutosInstalados = new List<Cliente.ProdutosInstalados>();

                                using (SqlConnection conn2 = new SqlConnection(Funcoes.ConnString(false)))
                                {
                                    conn2.Open();
                                    using (SqlCommand cmd2 = new SqlCommand())
                                    {
                                        // The one @CodCliente parameter is reused by all three
                                        // commands run on cmd2 below.
                                        cmd2.Parameters.AddWithValue("@CodCliente", item.codCliente);
                                        // Tipo is 'Vendido' when the line was charged to the
                                        // client and Motivo otherwise; rows with Motivo 'Direta'
                                        // are left out.
                                        cmd2.CommandText = @"Select OSProdutos.CodInterno,
                                                                        OSProdutos.Custo,
                                                                        CodProduto,
                                                                        Descrição, 
                                                                        Quantidade, 
                                                                        DataFechamento As Data,
                                                                        Case CobraCliente When 0 Then Motivo Else 'Vendido' End As Tipo
                                                                    From OSProdutos
                                                                    Inner Join OSs On OSProdutos.Planílha=OSs.Planílha Where Isnull(Motivo,'')<>'Direta' And Status<>'A' And Status<>'C'
                                                                        And OSs.Cliente=@CodCliente
                                                                    Order By DataFechamento, Descrição";

                                        cmd2.Connection = conn2;
                                        using (SqlDataReader readerEquip = cmd2.ExecuteReader())
                                        {
                                            while (readerEquip.Read())
                                            {
                                                // Only the modes "Locado", "Vendido" and "Gratifica"
                                                // count as installed; other motives are skipped.
                                                if ((Convert.ToString(readerEquip["Tipo"]) == "Locado"
                                                    || (Convert.ToString(readerEquip["Tipo"]) == "Vendido")) || (Convert.ToString(readerEquip["Tipo"]) == "Gratifica"))
                                                {
                                                    // Looks for an entry with the same product and mode,
                                                    // so one product can appear once as "Locado" and
                                                    // once as "Vendido".
                                                    int ind = item.listaProdutosInstalados.FindIndex(p => p.codProduto == Convert.ToInt32(readerEquip["CodProduto"]) && p.modalidade == Convert.ToString(readerEquip["Tipo"]));
                                                    Cliente.ProdutosInstalados prod = new Cliente.ProdutosInstalados();
                                                    if (ind == -1)
                                                    {
                                                        prod.codProduto = Convert.ToInt32(Funcoes.DbNull(readerEquip, "CodProduto"));
                                                        prod.descreveProduto = Convert.ToString(Funcoes.DbNull(readerEquip, "Descrição"));
                                                        prod.quantidade = Convert.ToDecimal(Funcoes.DbNull(readerEquip, "Quantidade"));
                                                        prod.modalidade = Convert.ToString(Funcoes.DbNull(readerEquip, "Tipo"));
                                                        prod.data = Convert.ToDateTime(Funcoes.DbNull(readerEquip, "Data"));
                                                        item.listaProdutosInstalados.Add(prod);
                                                    }
                                                    else
                                                    {
                                                        // The existing entry is read, its description
                                                        // replaced by the current row's, its quantity
                                                        // increased, and the result stored back at the same
                                                        // index.
                                                        prod = item.listaProdutosInstalados[ind];
                                                        prod.descreveProduto = Convert.ToString(Funcoes.DbNull(readerEquip, "Descrição"));
                                                        prod.quantidade = prod.quantidade + Convert.ToDecimal(Funcoes.DbNull(readerEquip, "Quantidade"));
                                                        item.listaProdutosInstalados[ind] = prod;
                                                    }
                                                }
                                            }

                                            // Sorts by description after the installations pass;
                                            // entries added later by retirados or corrections go
                                            // to the end of this sorted list.
                                            item.listaProdutosInstalados = item.listaProdutosInstalados.OrderBy(p => p.descreveProduto).ToList();
                                            
                                        }
                                        
                                        // Produtos retirados
                                        cmd2.CommandText = @"Select osprodutosretirar.CodInterno,
                                                                        CodProduto,
                                                                        Descrição,
                                                                        Entregue as Quantidade,
                                                                        DataFechamento As Data,
                                                                        Motivo from osprodutosretirar
                                                                    inner join OSs on oss.planílha=osprodutosretirar.planílha where cliente=@CodCliente And status<>'A' And Status<>'C'
                                                                    Order By DataFechamento, Descrição";
                                        // Runs on the same connection after the earlier reader was
                                        // disposed at the end of its using block; a second reader
                                        // on one connection can't be open at the same time here.
                                        using (SqlDataReader readerEquipRetirados = cmd2.ExecuteReader())
                                        {
                                            while (readerEquipRetirados.Read())
                                            {
                                                // Only "Locado" and "Vendido" retirados change the
                                                // balance; "Gratifica" does not.
                                                if ((Convert.ToString(readerEquipRetirados["Motivo"]) == "Locado" || (Convert.ToString(readerEquipRetirados["Motivo"]) == "Vendido")))
                                                {
                                                    int ind = item.listaProdutosInstalados.FindIndex(p => p.codProduto == Convert.ToInt32(readerEquipRetirados["CodProduto"]) && p.modalidade == Convert.ToString(readerEquipRetirados["Motivo"]));
                                                    Cliente.ProdutosInstalados prod = new Cliente.ProdutosInstalados();
                                                    if (ind == -1)
                                                    {
                                                        prod.codProduto = Convert.ToInt32(Funcoes.DbNull(readerEquipRetirados, "CodProduto"));
                                                        prod.descreveProduto = Convert.ToString(Funcoes.DbNull(readerEquipRetirados, "Descrição"));
                                                        // A retirado with no earlier installed entry starts
                                                        // a negative balance; for example, 2 units retirados
                                                        // give -2.
                                                        prod.quantidade = (-1) * Convert.ToDecimal(Funcoes.DbNull(readerEquipRetirados, "Quantidade"));
                                                        prod.modalidade = Convert.ToString(Funcoes.DbNull(readerEquipRetirados, "Motivo"));
                                                        prod.data = Convert.ToDateTime(Funcoes.DbNull(readerEquipRetirados, "Data"));
                                                        item.listaProdutosInstalados.Add(prod);
                                                    }
                                                    else
                                                    {
                                                        prod = item.listaProdutosInstalados[ind];
                                                        prod.descreveProduto = Convert.ToString(Funcoes.DbNull(readerEquipRetirados, "Descrição"));
                                                        // Removes from the existing balance: 3 "Locado"
                                                        // installed and 1 retirado leaves 2.
                                                        prod.quantidade = prod.quantidade - Convert.ToDecimal(Funcoes.DbNull(readerEquipRetirados, "Quantidade"));
                                                        item.listaProdutosInstalados[ind] = prod;
                                                    }
                                                }
                                            }
                                        }

                                        // Correções
                                        cmd2.CommandText = @"Select * from CorrigeLocados Where CodCliente=@CodCliente Order By Data, CodInterno";

                                        // Corrections always apply to the "Locado" entry of the
                                        // product and are added with their own sign, so a quantity
                                        // of -1 in CorrigeLocados lowers the balance.
                                        using (SqlDataReader rdr2 = cmd2.ExecuteReader())
                                        {
                                            while (rdr2.Read())
                                            {
                                                Cliente.ProdutosInstalados prod = new Cliente.ProdutosInstalados();
                                                prod.codProduto = AppExtensions.DefaultInt(rdr2["CodProduto"], 0);
                                                // The product code is read with
                                                // AppExtensions.DefaultInt and a default of 0, so
                                                // the lookup uses 0 when CodProduto can't be turned
                                                // into an int.
                                                int ind = item.listaProdutosInstalados.FindIndex(p => p.codProduto == prod.codProduto && p.modalidade == "Locado");
                                                if (ind == -1)
                                                {
                                                    // A new entry made from a correction gets its
                                                    // description from the Produtos table, because
                                                    // CorrigeLocados is not joined to it.
                                                    prod.descreveProduto = Convert.ToString(Funcoes.Pesquisa("Descriçao", "Produtos", "CodProduto=" + prod.codProduto, false));
                                                    prod.quantidade = Convert.ToDecimal(Funcoes.DbNull(rdr2, "Quantidade"));
                                                    prod.modalidade = "Locado";
                                                    prod.data = Convert.ToDateTime(Funcoes.DbNull(rdr2, "Data"));
                                                    item.listaProdutosInstalados.Add(prod);
                                                }
                                                else
                                                {
                                                    prod = item.listaProdutosInstalados[ind];
                                                    prod.quantidade = prod.quantidade + Convert.ToDecimal(Funcoes.DbNull(rdr2, "Quantidade"));
                                                    item.listaProdutosInstalados[ind] = prod;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Problems of the order are loaded through OSProblemas, by
                                // Planílha.
                                OSProblemas problemas = new OSProblemas();
                                item.listaProblemas = problemas.ListaProblemasOS((long)item.planilha);

                                // An order is added only after all its detail lists are filled, so
                                // a failure in any detail query ends the whole call with an
                                // exception and no list.
                                lista.Add(item);
                            }
                        }
                    }
                }
                // Up to 20 items; an empty list means the page is past the last row or nothing
                // matched.
                return lista;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        private string RetornaFilterWhere(string statusPage, int codTecnico)
        {
            // Manter AND OSs.Status<>'C' sempre.
            string where = " OSs.Status<>'C' and ";

            switch (statusPage)
            {
                // --> Aba em Andamento
                case "A":
                    where += @" (OSs.Status='A' Or OSs.Status='P') And Isnull(MobileEncerrada,0)=0 
                                                AND NOT EXISTS (Select 1 From OSAtendimentos WHERE OSAtendimentos.Planílha=Oss.Planílha AND OSAtendimentos.TipoAtendimento<>'D')
                                                And (Select Count(CodInterno) From OSProblemas Where OSProblemas.PlanílhaOS=OSs.Planílha 
                                                And (DataFinal>=Cast(Convert(nvarchar, GetDate(), 101) As DateTime) Or DataFinal Is Null))=0 ";
                    break;

                // --> Aba Em andamento - Reabertas
                case "C":
                    where += @" (OSs.Status='A' Or OSs.Status='P') And Isnull(MobileEncerrada,0)=0
                                                AND EXISTS (Select 1 From OSAtendimentos Where OSAtendimentos.Planílha=OSs.Planílha)                                                
                                                AND (NOT EXISTS (Select 1 From OSAtendimentos Where OSAtendimentos.Planílha=OSs.Planílha And OSAtendimentos.TipoAtendimento='C')
                                                    OR EXISTS (Select 1 From OsAtend WHERE OsAtend.Planílha = Oss.Planílha
                                                        AND OsAtend.DataAtendimento < OSs.DataReabertura  AND OSs.DataReabertura IS NOT NULL))
                                                AND (Select Count(CodInterno) 
                                                    From OSProblemas 
                                                    Where OSProblemas.PlanílhaOS=OSs.Planílha 
                                                And (DataFinal>=Cast(Convert(nvarchar, GetDate(), 101) As DateTime) Or DataFinal Is Null))=0 ";
                    break;
                // --> Com Pendência
                case "R":
                    where += @" (OSs.Status='A' Or OSs.Status='P') And Isnull(MobileEncerrada,0)=0 
                                                And (Select Count(CodInterno) 
                                            From OSProblemas
                                            Where OSProblemas.PlanílhaOS=OSs.Planílha
                                                And DataFinal Is Null)>0 ";
                    break;
                // --> Finalizadas - Pendência Supervisor
                case "E":
                    where += @" ((OSs.Status='B' Or OSs.Status='F') OR Isnull(MobileEncerrada,0)<>0) 
                                                AND (NOT EXISTS (Select 1 From OSAtendimentos oa WHERE oa.Planílha = Oss.Planílha AND oa.TipoAtendimento='E' ) 
															OR EXISTS (Select 1 From OsAtend WHERE OsAtend.Planílha = Oss.Planílha
                                                    AND OsAtend.DataAtendimento < OSs.DataReabertura  AND OSs.DataReabertura IS NOT NULL))";
                    break;
            }
            where += $" And OSs.Getec IN({RetornaFilterTecnicoVinculado(codTecnico)} @CodTecnico)";
            return where;
        }

        /// <summary>
        /// Turns the unit's supervisor settings into an IN list of the order types it may see. The
        /// list starts with "''" so it is never empty: with only the corrective and sale flags set,
        /// the result is " AND OSs.Tipo IN('','M','V')", which also keeps orders with an empty
        /// type.
        /// </summary>
        private string filtraTipoOS(int unidade)
        {
            // Carrega dados do banco buscando as colunas informadas
            dynamic unidadeOSSupervisor = consultaTipoOS(unidade);

            List<string> filtroTipoOS = new List<string> { "''" };

            // The object is dynamic, so each property is resolved at run time; if consultaTipoOS
            // found no row, it has no such members and this first read throws.
            if (unidadeOSSupervisor.corretiva)
            {
                filtroTipoOS.Add("'M'");
            }
            if (unidadeOSSupervisor.venda)
            {
                filtroTipoOS.Add("'V'");
            }
            if (unidadeOSSupervisor.manutencao)
            {
                filtroTipoOS.Add("'P'");
            }
            if (unidadeOSSupervisor.ampiacao)
            {
                filtroTipoOS.Add("'A'");
            }
            if (unidadeOSSupervisor.retirada)
            {
                filtroTipoOS.Add("'R'");
            }
            if (unidadeOSSupervisor.interna)
            {
                filtroTipoOS.Add("'I'");
            }

            return $" AND OSs.Tipo IN({String.Join(",", filtroTipoOS)})";
        }

        /// <summary>
        /// Reads the six OSSupervisorOS* flags of one unit into an ExpandoObject, with the
        /// properties corretiva, venda, manutencao, ampiacao, retirada and interna.
        /// </summary>
        public dynamic consultaTipoOS(int unidade)
        {
            try
            {
                dynamic unidadeOSSupervisor = new ExpandoObject();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.CommandText = @"SELECT OSSupervisorOSM ,OSSupervisorOSV, OSSupervisorOSP , OSSupervisorOSA , OSSupervisorOSR , OSSupervisorOSI 
                                                    FROM Unidades WHERE CodUnidade = @CodUnidade";

                        cmd.Parameters.AddWithValue("@CodUnidade", unidade);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // The properties exist only when the unit row is found; for an unknown
                            // unit the object comes back with no members.
                            if (rdr.Read())
                            {
                                unidadeOSSupervisor.corretiva = Convert.ToBoolean(Funcoes.DbNull(rdr, "OSSupervisorOSM"));
                                unidadeOSSupervisor.venda = Convert.ToBoolean(Funcoes.DbNull(rdr, "OSSupervisorOSV"));
                                unidadeOSSupervisor.manutencao = Convert.ToBoolean(Funcoes.DbNull(rdr, "OSSupervisorOSP"));
                                unidadeOSSupervisor.ampiacao = Convert.ToBoolean(Funcoes.DbNull(rdr, "OSSupervisorOSA"));
                                unidadeOSSupervisor.retirada = Convert.ToBoolean(Funcoes.DbNull(rdr, "OSSupervisorOSR"));
                                unidadeOSSupervisor.interna = Convert.ToBoolean(Funcoes.DbNull(rdr, "OSSupervisorOSI"));
                            }
                        }
                    }
                }

                return unidadeOSSupervisor;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Tells whether the unit wants orders already closed on the mobile to stay out of the
        /// supervisor tabs. A missing unit row gives a null scalar and so false, and a NULL column
        /// becomes 0 through ISNULL, which is also false.
        /// </summary>
        private static bool NaoListarOsAtendidaParaAvaliacao(int unidade)
        {
            try
            {
                using (var connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    var query = @"SELECT ISNULL(NãoListarOSAtendidaParaAvaliação, 0) AS NãoListarOSAtendidaParaAvaliação
                         FROM Unidades 
                         WHERE CodUnidade = @CodUnidade";

                    using (var command = new SqlCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@CodUnidade", unidade);

                        connection.Open();
                        var result = command.ExecuteScalar();

                        return result != null && Convert.ToBoolean(result);
                    }
                }
            }
            catch (Exception erro)
            {
                // Unlike the other methods, it keeps the original exception as InnerException and
                // writes no log entry.
                throw new Exception($"Erro ao verificar configuração da unidade: {erro.Message}", erro);
            }

        }

        //**********************************   
        //Retorna os dados da ordem pela planílha
        //**********************************   
        public OsOrdemServico listaOrdensPlanilha(long planilha)
        {
            try
            {
                OsOrdemServico item = new OsOrdemServico();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // The read runs inside a ReadCommitted transaction, while the NOLOCK hints on
                    // each table let it read rows that other sessions have not yet committed.
                    using (SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            using (SqlCommand cmd = new SqlCommand("", conn, trans))
                            {
                                cmd.CommandText = @"SELECT 
                                              Clientes.Nome,
                                              OSs.Ordem, 
                                              OSs.Empresa, 
                                              OSs.Técnico, 
                                              OSs.Getec,
                                              Empresas.Unidade, 
                                              OSs.tipo  
                                           FROM OSs WITH (NOLOCK)
                                           INNER JOIN Clientes WITH (NOLOCK) ON (CodCliente = OSs.Técnico) 
                                           INNER JOIN Empresas WITH (NOLOCK) ON (CodEmpresa = OSs.Empresa)
                                           WHERE planílha = @Planilha";
                                cmd.Parameters.AddWithValue("@Planilha", planilha);
                                using (SqlDataReader rdr = cmd.ExecuteReader())
                                {
                                    if (rdr.Read())
                                    {
                                        item.planilha = Convert.ToInt32(planilha);
                                        item.ordem = Convert.ToInt32(Funcoes.DbNull(rdr, "Ordem"));
                                        item.empresa = Convert.ToInt32(Funcoes.DbNull(rdr, "Empresa"));
                                        item.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr, "Técnico"));
                                        item.codSupervisor = Convert.ToInt32(Funcoes.DbNull(rdr, "Getec"));
                                        item.unidade = Convert.ToInt32(Funcoes.DbNull(rdr, "Unidade"));
                                        item.nomeTecnico = Convert.ToString(Funcoes.DbNull(rdr, "Nome"));
                                        item.tipo = Convert.ToString(Funcoes.DbNull(rdr, "Tipo"));
                                    }
                                }
                            }
                            // Commit only closes the transaction, since nothing was written.
                            trans.Commit();
                        }
                        catch
                        {
                            // An error during Rollback is swallowed, so that "throw" below passes
                            // on the first exception rather than the rollback failure.
                            try
                            {
                                trans.Rollback();
                            }
                            catch
                            {
                            }
                            throw;
                        }
                    }
                }

                return item;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        //**********************************   
        //Consulta a lista de ordens pendentes na área do Supervisor para Distribuição de O.S para Background
        //**********************************   
        public Supervisor.OSsSupervisor listaOrdensPendentesSupervisor(int codGetec, List<string> statusOs, List<int> tecnicos, List<string> tipoOs, string ordenacao)
        {

            // Returns the supervisor's own open or pending orders, those whose technician and
            // supervisor are both codGetec, with the technicians of that supervisor so the app can
            // hand the orders out.
            Supervisor.OSsSupervisor retorno = new Supervisor.OSsSupervisor();

            List<OsOrdemServico> lista = new List<OsOrdemServico>();
            try
            {
                // The unit comes from the supervisor's Clientes row; with a unit of 0 the unit's
                // type restriction is skipped, and only the caller's filters apply.
                int unidade = Convert.ToInt32(Funcoes.Pesquisa("ISNULL(Unidade,0)", "Clientes", string.Format("CodCliente = {0}", codGetec), false));

                string filter = "";
                if (unidade > 0)
                {
                    filter = filtraTipoOS(unidade);
                }

                #region Filtro Tipo OS

                // Same text-building rules as in listaOrdensSupervisor: quotes are doubled, and
                // the last item by first place closes the list.
                if (tipoOs.Count > 0)
                {
                    filter += " AND OSs.Tipo IN('";

                    foreach (var item in tipoOs)
                    {
                        filter += item?.Replace("'", "''");

                        if (((tipoOs.FindIndex(0, x => x.Equals(item)) + 1) == tipoOs.Count))
                        {
                            filter += "')";
                        }
                        else
                        {
                            filter += "' , '";
                        }
                    }
                }
                #endregion

                #region Filtro Status

                // "A", "D" and "V" compare DataEntrega with today at midnight, the same as the
                // supervisor listing.
                if (statusOs.Count > 0)
                {
                    filter += " AND (";

                    foreach (var stts in statusOs)
                    {
                        if (stts == "A")
                        {
                            filter += @"OSs.DataEntrega > Cast(Convert(nvarchar,GETDATE(), 101) As DateTime)";
                        }
                        else if (stts == "D")
                        {
                            filter += @"OSs.DataEntrega = Cast(Convert(nvarchar,GETDATE(), 101) As DateTime)";
                        }
                        else if (stts == "V")
                        {
                            filter += @"OSs.DataEntrega < Cast(Convert(nvarchar,GETDATE(), 101) As DateTime)";
                        }

                        if (((statusOs.FindIndex(0, x => x.Equals(stts)) + 1) == statusOs.Count))
                        {
                            filter += ")";
                        }
                        else
                        {
                            filter += " OR ";
                        }
                    }
                }
                #endregion

                #region Filtro Tecnico

                if (tecnicos != null && tecnicos.Count > 0)
                {
                    filter += " AND OSs.Técnico IN(";

                    foreach (int item in tecnicos)
                    {
                        filter += item;

                        if (((tecnicos.FindIndex(0, x => x.Equals(item)) + 1) == tecnicos.Count))
                        {
                            filter += ")";
                        }
                        else
                        {
                            filter += " , ";
                        }
                    }
                }

                #endregion

                #region Ordenação

                string order = "";

                // A null ordenacao leaves order empty; "D" puts unscheduled orders last, "N" sorts
                // by client name, and any other value sorts by order number.
                if (ordenacao != null)
                {
                    if (ordenacao == "D")
                    {
                        order = "COALESCE(DataAgenda, DATEADD(YEAR,10, GETDATE()))";
                    }
                    else if (ordenacao == "N")
                    {
                        order = "LTRIM(Nome)";
                    }
                    else
                    {
                        order = "Ordem";
                    }
                }

                #endregion

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        // String.Format puts the filter in place of {0}; @Order is replaced next
                        // by plain text, and only @Getec is a real parameter in the final
                        // statement.
                        string sqlString = String.Format(
                                        @"SELECT OSs.Planílha,
                                                    OSs.Ordem,
                                                    OSs.Cliente,
                                                    OSs.Observações, 
                                                    Clientes.Nome,
                                                    Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Endereço Else ce.Endereço End As Endereço, 	
	                                                Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.NumCasa Else ce.NumCasa End As NumCasa, 	
	                                                Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Bairro Else ce.Bairro End As Bairro, 	
	                                                Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Cidade Else ce.Cidade End As Cidade, 	
	                                                Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.Estado Else ce.Estado End As Estado, 	
	                                                Case Isnull(OSs.CodEndereço,0) When 0 Then Clientes.ComplEndereço Else ce.Complemento End As ComplEndereço,
                                                    OSs.DataAbertura,
                                                    OSs.DataEntrega,
                                                    OSs.Agendada,
                                                    OSs.DataAgenda+OSs.HoraAgenda+2 As DataAgenda,
                                                    Case Isnull(Agendada,0) When 0 Then OSs.DataEntrega
                                                    Else OSs.DataAgenda+OSs.HoraAgenda+2 End As DataFim,
                                                    OSs.Técnico,
                                                    (Select Nome From Clientes Where CodCliente=OSs.Técnico) As NomeTécnico
                                                FROM OSs 
                                                Inner Join Clientes On OSs.Cliente=Clientes.CodCliente
                                                LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)
                                                WHERE OSs.Técnico = @Getec AND OSs.GeTec = @Getec AND (OSs.Status='A' Or OSs.Status='P')
                                                {0}
                                                ORDER BY @Order", string.IsNullOrEmpty(filter) ? "" : filter);

                        sqlString = sqlString.Replace("@Filtro", filter);
                        sqlString = sqlString.Replace("@Order", order);

                        cmd.CommandText = sqlString;

                        cmd.Parameters.AddWithValue("@Getec", codGetec);
                        cmd.Parameters.AddWithValue("@CodTecnico", codGetec);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                OsOrdemServico item = new OsOrdemServico();
                                item.planilha = Convert.ToInt32(Funcoes.DbNull(rdr, "Planílha"));
                                // As in the supervisor listing, the order number goes to numOS and
                                // ordem stays 0.
                                item.numOS = Convert.ToInt32(Funcoes.DbNull(rdr, "Ordem"));
                                item.codCliente = Convert.ToInt32(Funcoes.DbNull(rdr, "Cliente"));
                                item.cliente = Convert.ToString(Funcoes.DbNull(rdr, "Nome"));
                                item.codTecnico = Convert.ToInt32(Funcoes.DbNull(rdr, "Técnico"));
                                item.nomeTecnico = Convert.ToString(Funcoes.DbNull(rdr, "NomeTécnico"));
                                item.abertura = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAbertura"));
                                item.previsao = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataEntrega"));
                                item.executar = Convert.ToString(Funcoes.DbNull(rdr, "Observações"));
                                item.endereco = Convert.ToString(Funcoes.DbNull(rdr, "Endereço"))
                                    + ", " + Convert.ToString(Funcoes.DbNull(rdr, "NumCasa"))
                                    + " - " + Convert.ToString(Funcoes.DbNull(rdr, "Bairro"))
                                    + " - " + Convert.ToString(Funcoes.DbNull(rdr, "Cidade"))
                                    + "/" + Convert.ToString(Funcoes.DbNull(rdr, "Estado"));
                                item.agendada = Convert.ToBoolean(Funcoes.DbNull(rdr, "Agendada"));
                                item.dataAgenda = Convert.ToDateTime(Funcoes.DbNull(rdr, "DataAgenda"));
                                if (!Convert.ToString(Funcoes.DbNull(rdr, "ComplEndereço")).Equals(""))
                                {
                                    item.endereco = item.endereco + " - " + Convert.ToString(Funcoes.DbNull(rdr, "ComplEndereço"));
                                }
                                lista.Add(item);
                            }
                        }
                    }
                }
                retorno.ordemServicos = lista;
                // The technicians are loaded after the orders; if that call fails, the whole
                // result is lost through the catch below.
                retorno.tecnicos = Supervisor.ListaTecnicosPorGetec(codGetec);

                return retorno;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        //**********************************   
        //Realiza a troca de técnico que é atribuído a O.S na área do Supervisor para Background
        //**********************************   
        public bool distribuiOrdensSupervisor(List<OsOrdemServico> oss, int codGetec, string usuario)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        foreach (OsOrdemServico os in oss)
                        {
                            // trocaTecnicoOSMonitoramento, called at the end of each pass, is
                            // given null and opens its own connection, so this one stays open. The
                            // state check reopens it if it has been closed.
                            if (conn.State == System.Data.ConnectionState.Closed)
                            {
                                conn.Open();
                            }
                            cmd.Connection = conn;
                            cmd.CommandText = "Update OSs Set Técnico=@IdTecnico WHERE Planílha=@Planilha";
                            // The same command is reused for every order, so the parameters of the
                            // last pass are cleared before new ones are added.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add("Planilha", System.Data.SqlDbType.Int).Value = os.planilha;
                            cmd.Parameters.Add("IdTecnico", System.Data.SqlDbType.NVarChar).Value = os.codTecnico;
                            cmd.ExecuteNonQuery();

                            using (SqlCommand cmdEventos = new SqlCommand())
                            {
                                cmdEventos.Connection = conn;
                                // Reads the current event text and adds a line break only when the
                                // text already has content, so the first entry does not start with
                                // an empty line.
                                string SqlEventos = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "Planílha=" + os.planilha, false));
                                if (SqlEventos != "")
                                {
                                    SqlEventos += "\r\n";
                                }
                                // The line has the form "<USER dd/MM/yyyy HH:mm:ss> [Mobile]
                                // SUPERVISOR - Técnico alterado de X para Y", with the user name
                                // in capitals; codGetec is written as the old technician, because
                                // these orders were assigned to the supervisor.
                                SqlEventos = SqlEventos + "<" + usuario.ToUpper() + " " + string.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now) + "> [Mobile] SUPERVISOR - Técnico alterado de " + codGetec + " para " + os.codTecnico;

                                cmdEventos.CommandText = "Update OSs Set EventosOS=@EventosOS Where Planílha=" + os.planilha;
                                cmdEventos.Parameters.Add("@EventosOS", System.Data.SqlDbType.NText).Value = SqlEventos;
                                cmdEventos.ExecuteNonQuery();
                            }

                            // The monitoring order is updated after the local one; if that step
                            // throws, the local change and the event line stay written.
                            trocaTecnicoOSMonitoramento(os.planilha, os.codTecnico, null);
                        }
                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        //**********************************   
        //Realiza a troca de técnico que é atribuído a O.S na área do Supervisor
        //**********************************   
        public bool alteraTecnicoOrdemServico(int tecnicoAnterior, int planilha, int codTecnico, string usuario)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "Update OSs Set Técnico=@IdTecnico WHERE Planílha=@Planilha";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("Planilha", System.Data.SqlDbType.Int).Value = planilha;
                        cmd.Parameters.Add("IdTecnico", System.Data.SqlDbType.NVarChar).Value = codTecnico;
                        cmd.ExecuteNonQuery();

                        using (SqlCommand cmdEventos = new SqlCommand())
                        {
                            cmdEventos.Connection = conn;
                            string SqlEventos = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "Planílha=" + planilha, false));
                            if (SqlEventos != "")
                            {
                                SqlEventos += "\r\n";
                            }
                            // The text differs from distribuiOrdensSupervisor's by the missing " -
                            // " after SUPERVISOR, so readers of EventosOS see both forms.
                            SqlEventos = SqlEventos + "<" + usuario.ToUpper() + " " + string.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now) + "> [Mobile] SUPERVISOR Técnico alterado de " + tecnicoAnterior + " para " + codTecnico;

                            cmdEventos.CommandText = "Update OSs Set EventosOS=@EventosOS Where Planílha=" + planilha;
                            cmdEventos.Parameters.Add("@EventosOS", System.Data.SqlDbType.NText).Value = SqlEventos;
                            cmdEventos.ExecuteNonQuery();
                        }

                        // Must stay the last use of conn: trocaTecnicoOSMonitoramento wraps the
                        // connection it gets in a using block and disposes it.
                        trocaTecnicoOSMonitoramento(planilha, codTecnico, conn);

                    }
                    return true;
                }

            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }



        //**********************************   
        //Grava atendimento e pesquisa pendente finalizada pelo supervisor
        //**********************************   
        public bool gravaAtendimentoSupervisor(OSAtendimentos atendimento, List<OSOrdemServico.Respostas> respostas)
        {
            // Writes a visit entered by the supervisor and, when answers are given, replaces the
            // order's closing survey; both writes share one transaction. The signature is saved
            // after the commit.
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                try
                {
                    using (SqlCommand cmd = new SqlCommand("", conn, trans))
                    {
                        cmd.CommandText = "INSERT INTO OSAtendimentos (Planílha, Data, HoraInicial, HoraFinal, Técnico, Observações, MobileResponsável, TipoAtendimento, Parecer, CodParecer) VALUES (@Planilha, @Data, @HoraInicial, @HoraFinal, @Tecnico, @Observacoes, @Responsavel, @TipoAtendimento, @Parecer, @CodParecer)";
                        cmd.Connection = conn;
                        cmd.Parameters.Add("@Planilha", System.Data.SqlDbType.Int).Value = atendimento.planilha;
                        // Only the date part of the visit is kept, at midnight; the times go in
                        // separate columns.
                        DateTime dt = new DateTime(atendimento.data.Year, atendimento.data.Month, atendimento.data.Day);
                        cmd.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = dt;
                        // Times are stored on the fixed day 1899-12-30, keeping only hour, minute
                        // and second; the queries of this file add DataAgenda+HoraAgenda+2 on the
                        // same basis to get a full moment.
                        DateTime dtHrInicio = new DateTime(1899, 12, 30, atendimento.hrInicio.Hour, atendimento.hrInicio.Minute, atendimento.hrInicio.Second);
                        cmd.Parameters.Add("@HoraInicial", System.Data.SqlDbType.DateTime).Value = dtHrInicio;
                        DateTime dtHrFim = new DateTime(1899, 12, 30, atendimento.hrFim.Hour, atendimento.hrFim.Minute, atendimento.hrFim.Second);
                        cmd.Parameters.Add("@HoraFinal", System.Data.SqlDbType.DateTime).Value = dtHrFim;
                        cmd.Parameters.Add("@Tecnico", System.Data.SqlDbType.Int).Value = atendimento.codTecnico;
                        // An empty or null observation is stored as NULL, while a null responsavel
                        // becomes NULL and an empty one stays empty.
                        cmd.Parameters.Add("@Observacoes", System.Data.SqlDbType.NText).Value = !string.IsNullOrEmpty(atendimento.observacoes) ? atendimento.observacoes : (object)DBNull.Value;
                        cmd.Parameters.Add("@Responsavel", System.Data.SqlDbType.NVarChar).Value = (object)atendimento.responsavel ?? DBNull.Value;
                        cmd.Parameters.Add("@TipoAtendimento", System.Data.SqlDbType.NVarChar).Value = atendimento.tipoAtendimento;
                        cmd.Parameters.Add("@Parecer", System.Data.SqlDbType.NVarChar).Value = atendimento.parecer;
                        cmd.Parameters.Add("@CodParecer", System.Data.SqlDbType.Int).Value = atendimento.codParecer;
                        cmd.ExecuteNonQuery();
                    }

                    if (respostas.Count > 0)
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn, trans))
                        {
                            cmd.Connection = conn;
                            // Any earlier survey of type 'E' for this order is removed first, so
                            // saving twice leaves one row.
                            cmd.CommandText = "Delete From SacPesquisas Where Tipo='E' And CodOS=" + atendimento.planilha;
                            cmd.ExecuteNonQuery();

                            string sqlCampo = "";
                            string sqlValor = "";
                            string sqlCampoValor = "";
                            string sqlCampoValor2 = "";

                            // Column lists are built by position; for two answers the insert names
                            // P1, P2, SugestãoP1 and SugestãoP2 with the values @P1, @P2,
                            // @SugestaoP1 and @SugestaoP2.
                            for (int i = 0; i < respostas.Count; i++)
                            {
                                sqlCampo += ",P" + (i + 1);
                                sqlValor += ",SugestãoP" + (i + 1);
                                sqlCampoValor += ",@P" + (i + 1);
                                sqlCampoValor2 += ",@SugestaoP" + (i + 1);
                            }

                            cmd.CommandText = "INSERT INTO SacPesquisas (CodCliente, Tipo, Data, Usuário, Contato, CodOS" + sqlCampo + sqlValor + ") VALUES (@CodCliente, @Tipo, @Data, @Usuario, @Contato, @CodOS" + sqlCampoValor + sqlCampoValor2 + ")";
                            cmd.Parameters.Add("@CodOS", System.Data.SqlDbType.Int).Value = atendimento.planilha;
                            DateTime dt = new DateTime(atendimento.data.Year, atendimento.data.Month, atendimento.data.Day);
                            cmd.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = dt;

                            cmd.Parameters.Add("@Tipo", System.Data.SqlDbType.NText).Value = "E";
                            cmd.Parameters.Add("@Usuario", System.Data.SqlDbType.NText).Value = atendimento.usuario;
                            cmd.Parameters.Add("@Contato", System.Data.SqlDbType.NVarChar).Value = atendimento.responsavel;

                            // The client code is read from the order by Planílha, so the survey is
                            // filed under the order's client.
                            cmd.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = (Funcoes.Pesquisa("Cliente", "OSs", "Planílha=" + atendimento.planilha, false));

                            for (int i = 0; i < respostas.Count; i++)
                            {
                                // Each answer is turned into an int; a null obs is stored as an
                                // empty suggestion.
                                cmd.Parameters.Add("@P" + (i + 1), System.Data.SqlDbType.Int).Value = (Convert.ToInt32(respostas[i].resposta));
                                cmd.Parameters.Add("@SugestaoP" + (i + 1), System.Data.SqlDbType.NVarChar).Value = (respostas[i].obs != null) ? respostas[i].obs : "";
                            }
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException e)
                            {
                                // A SqlException on this insert is rethrown as an Exception
                                // carrying the server message; the outer catch then rolls back the
                                // visit too.
                                throw new Exception("Uma ou mais perguntas não possuem resposta cadastrada no Banco de dados, entre em contato com o Suporte Vertix Software \n " + e.Message);
                            }

                        }
                    }

                    // Commit comes before the signature, so the visit and the survey stay saved
                    // even if the signature step fails.
                    trans.Commit();

                    //atendimento de assinatura digital
                    if (atendimento.encodeAssinatura != "")
                    {
                        // The signature is saved under the key "OS" plus Planílha padded by
                        // Funcoes.PadLeft to 10, for the unit of the order's company.
                        int codUnidade = Funcoes.RetornaCodUnidade(Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", string.Format("Planílha={0}", atendimento.planilha), false)));
                        OSOrdemServico.GravaAssinatura(atendimento.encodeAssinatura, "OS" + Funcoes.PadLeft(Convert.ToInt32(atendimento.planilha), 10), true, codUnidade, false, false);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    trans.Rollback();

                    LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(e.Message + " - " + e.Source);
                }
            }
        }
        /// <summary>
        /// Repeats a technician change in the monitoring system linked to the order, when the order
        /// has a monitoring order id (OSSigma &gt; 0). It uses the connection it is given, or opens
        /// one when conn is null, and always disposes it at the end.
        /// </summary>
        private void trocaTecnicoOSMonitoramento(int planilha, int codTecnico, SqlConnection conn)
        {
            try
            {
                int codColaboradorSigma = 0;
                string nomeTecnico = "";

                if (conn == null)
                {
                    conn = new SqlConnection(Funcoes.ConnString(false));
                    conn.Open();
                }

                // The using block disposes conn whether it was opened here or passed in, so a
                // caller must not use its connection after this call.
                using (conn)
                {
                    int codOSSigma = 0;
                    int unidade = 0;
                    int empresaMonitoramento = 0;

                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.CommandText = @"SELECT OSSigma, Empresa, EmpresaSigma FROM OSs 
                                            WHERE Planílha= @Planilha";

                        cmd.Parameters.AddWithValue("@Planilha", planilha);

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                // A missing row leaves codOSSigma at 0, and nothing more is done.
                                codOSSigma = Convert.ToInt32(Funcoes.DbNull(rdr, "OSSigma"));
                                empresaMonitoramento = Convert.ToInt32(Funcoes.DbNull(rdr, "EmpresaSigma"));
                                unidade = Funcoes.RetornaCodUnidade(Convert.ToInt32(Funcoes.DbNull(rdr, "Empresa")));

                            }
                        }
                    }

                    if (codOSSigma > 0)
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandText = @"SELECT Nome, CodigoSigma FROM Clientes 
                                            WHERE CodCliente= @CodCliente";

                            cmd.Parameters.AddWithValue("@CodCliente", codTecnico);

                            using (SqlDataReader rdr = cmd.ExecuteReader())
                            {
                                if (rdr.Read())
                                {
                                    // CodigoSigma is the technician's code in the monitoring
                                    // system; 0 makes each branch below look for it another way.
                                    codColaboradorSigma = Convert.ToInt32(Funcoes.DbNull(rdr, "CodigoSigma"));
                                    nomeTecnico = Convert.ToString(Funcoes.DbNull(rdr, "Nome"));
                                }
                            }
                        }

                        // Pesquisa se a empresa é nova versão do sigma.
                        int tipoConexao = Convert.ToInt32(Funcoes.Pesquisa("TipoConexão", "ConexãoSigma", "Isnull(ConexãoPadrão,0)<>0 AND Unidade=" + unidade, conn));

                        if (tipoConexao == Aplicacoes.TipoMonitoramento.SIGMA)
                        {
                            // An empty connection string skips the update without an error.
                            string connectionString = Funcoes.connStringSigma(unidade, empresaMonitoramento);

                            if (connectionString != "")
                            {

                                using (SqlConnection connSigma = new SqlConnection(connectionString))
                                {
                                    connSigma.Open();
                                    if (codColaboradorSigma == 0)
                                    {
                                        // When the technician has no stored code, the monitoring
                                        // database is searched by exact name, with quotes doubled;
                                        // nothing is updated if this still gives 0.
                                        codColaboradorSigma = Convert.ToInt32(Funcoes.Pesquisa("CD_COLABORADOR", "COLABORADOR", string.Format("NM_COLABORADOR='{0}'", nomeTecnico.Replace("'", "''")), connSigma));
                                    }

                                    if (codColaboradorSigma > 0)
                                    {
                                        using (SqlCommand cmd = new SqlCommand())
                                        {
                                            cmd.Connection = connSigma;
                                            // The colaborador code is put in with String.Format in
                                            // place of {0}, and the monitoring order id is added
                                            // by concatenation.
                                            cmd.CommandText = @"Update dbORDEM Set ID_Instalador={0} WHERE ID_Ordem=" + codOSSigma;
                                            cmd.CommandText = String.Format(cmd.CommandText, codColaboradorSigma);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }
                        else if (tipoConexao == Aplicacoes.TipoMonitoramento.SIGMA_CLOUD)
                        {
                            SigmaCloud sigmaCloud = new SigmaCloud();
                            string connectionString = SigmaCloud.ConexaoSigma(empresaMonitoramento);
                            if (string.IsNullOrEmpty(connectionString))
                            {
                                // Unlike the SIGMA branch, a missing cloud configuration stops the
                                // call with an error that reaches the caller.
                                throw new Exception("Cliente Sigma Cloud não configurado no Service.");
                            }


                            // The order detail is dynamic, and only its first activity is used,
                            // both as a fallback technician and as the activity to refresh.
                            dynamic detalheOS = SigmaCloud.DetalhesOSSigma(connectionString, codOSSigma, 0);

                            if (codColaboradorSigma == 0)
                            {
                                // When the technician has no stored code, the technician already
                                // on the first activity is kept, so the refresh sends the same
                                // technicianId back.
                                codColaboradorSigma = detalheOS.activities[0].technicianId;
                            }

                            dynamic ordemServico = new { technicianId = codColaboradorSigma };
                            int idAtividade = detalheOS.activities[0].id;

                            // The anonymous object carries only technicianId, so that is the one
                            // field sent in the activity update.
                            SigmaCloudActivity.RefreshActivity(ordemServico, connectionString, codOSSigma, idAtividade);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }

        }

        /// <summary>
        /// Retorna todos os tecnicos vinculados caso exita
        /// </summary>
        /// <param name="codTecnico"></param>
        /// <returns>Vinculados separados por virgula</returns>
        public string RetornaFilterTecnicoVinculado(int codTecnico)
        {
            try
            {
                string vinculados = "";
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.CommandText = "SELECT Vinculado FROM TécnicosVinculados WHERE Técnico = @CodTecnico";
                        cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            List<int> listaDeVinculados = new List<int>();
                            while (rdr.Read())
                            {
                                // A NULL Vinculado goes through Funcoes.DbNull and Convert.ToInt32
                                // before it is added.
                                listaDeVinculados.Add(Convert.ToInt32(Funcoes.DbNull(rdr, "Vinculado")));
                            }
                            vinculados = string.Join(",", listaDeVinculados);
                            if (!string.IsNullOrEmpty(vinculados))
                            {
                                vinculados += ",";
                            }
                        }
                    }
                }
                return vinculados;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
    }
}
