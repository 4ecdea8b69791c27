/*
 * Keeps service orders in the local SQL database in step with an external service-order platform
 * over REST. RetornaDadosOS loads one order, with its client, address, company and service lines,
 * into an instance whose properties then feed the create and update requests. The expected order
 * is RetornaDadosOS, then CreateOSEvbetor, then SetPKEvbetor, which writes the returned id into
 * OSs.EvbetorPK; UpdateOSEvbetor needs that id already loaded in OrderServiceId. The static
 * methods handle the opposite direction: they take changes keyed by that platform id and write
 * them to the local row. UpdateOSService builds a dynamic UPDATE for the technician, schedule and
 * status, and CloseOSService records a closing visit.
 */
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Data.SqlClient;
using System.Dynamic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Web.UI;
using WebApiServiceMobile.Handlers;
using Newtonsoft.Json.Linq;
using System.Linq;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.Evbetor
{
    public class EvbetorOSService
    {
        #region Const CreateOS

        /// <summary>
        /// Each address column comes from ClientesEndereços when OSs.CodEndereço is neither null
        /// nor 0, and from the client row otherwise. Because Empresas is an INNER JOIN, an order
        /// with no matching company returns no row, and RetornaDadosOS then throws.
        /// </summary>
        private const string SCRIPT_GET_OS = @"SELECT 
                OSs.Cliente,
                CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Endereço ELSE ce.Endereço END AS Endereço, 	
                CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.NumCasa ELSE ce.NumCasa END AS NumCasa, 	
		        CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Bairro ELSE ce.Bairro END AS Bairro, 	
		        CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Cidade ELSE ce.Cidade END AS Cidade, 	
		        CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Estado ELSE ce.Estado END AS Estado, 	
		        CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Cep ELSE ce.Cep END AS CEP, 
                CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Latitude ELSE ce.Latitude END AS Latitude, 
		        CASE ISNULL(OSs.CodEndereço,0) WHEN 0 THEN Clientes.Longitude ELSE ce.Longitude END AS Longitude, 
                OSs.Solicitante,
                OSs.Técnico,
                OSs.CodInterno,
                OSs.Ordem,
                OSs.Planílha,
                OSs.Tipo,
                OSs.TotalServiços,
                OSs.Observações,
                OSs.DataEntrega,
                OSs.EvbetorPK,
                emp.CGC,
                Clientes.Celular,
                Clientes.Nome
            FROM OSs 
            INNER JOIN Clientes ON OSs.Cliente=Clientes.CodCliente	       
            LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)
            INNER JOIN Empresas emp ON (emp.CodEmpresa = OSs.Empresa)
            WHERE OSs.CodInterno = @CodInterno";
        /// <summary>
        /// Run by SetPKEvbetor. It matches the row by CodInterno, the local key held in CodOS.
        /// </summary>
        private const string SCRIPT_UPDATE_OS_PK = @"UPDATE OSs 
                SET EvbetorPK = @CodEvbetor 
                WHERE CodInterno = @CodInterno";
        /// <summary>
        /// Lists the service lines of the order's sheet (Planílha). GetServicesDescription appends
        /// each line to Observacao.
        /// </summary>
        private const string SCRIPT_GET_DESC_SERV = @"SELECT 
                CodServiço,
                Descrição
            FROM OSServiços
            WHERE planílha = @Planilha";


        #endregion

        #region Const UpdateOS

        /// <summary>
        /// UpdateOSService puts this prefix, the SET list from ReturnSetUpdate and
        /// SCRIPT_UPDATE_OS_WHERE together, in that order.
        /// </summary>
        private const string SCRIPT_UPDATE_OS_INIT = @"UPDATE OSs 
                SET ";
        /// <summary>
        /// Inbound updates find the row by the platform id, not by CodInterno. If several rows
        /// share that EvbetorPK, all of them are updated.
        /// </summary>
        private const string SCRIPT_UPDATE_OS_WHERE = @" WHERE EvbetorPK = @IdOS";

        #endregion

        #region "Propriedades"

        /// <summary>
        /// Every property is set only by the object initializer in RetornaDadosOS. The one
        /// exception is Observacao, which GetServicesDescription extends afterwards.
        /// </summary>
        public int CodOS { get; private set; }
        public int IdCliente { get; private set; }
        public string Endereco { get; private set; }
        public string Numero { get; private set; }
        public string Bairro { get; private set; }
        public string Cidade { get; private set; }
        public string Estado { get; private set; }
        public string Cep { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public string Contato { get; private set; }
        public int Tecnico { get; private set; }
        public decimal TotalServicos { get; private set; }
        public string ServicoIntegrado { get; private set; }
        public string Observacao { get; private set; }
        public DateTime DataEntrega { get; private set; }
        public string OrderServiceId { get; private set; }
        public string CNPJ { get; private set; }
        public string Celular { get; private set; }
        public string NomeCliente { get; private set; }

        #endregion

        public EvbetorOSService() { }

        #region URLs Evbetor

        /// <summary>
        /// Base address for the orderServices read and update calls. Creating an order uses the
        /// separate address below.
        /// </summary>
        private static string URL_EVBETOR = "https://devapitranpo.azurewebsites.net/v1/";
        private static string URL_EVBETOR_ABERTURA_OS = "https://tranpointegration.azurewebsites.net/ServiceOrder";
        /// <summary>
        /// Sent unchanged as the Authorization header value on every request in this class.
        /// </summary>
        private static string TOKEN_EVBETOR = "bearer YOUR_EVBETOR_TOKEN";

        #endregion

        #region Create

        /// <summary>
        /// Runs AtualizaBancoScripts.adicionaPKEvbetor on the same command before the query, then
        /// clears its parameters so that nothing left over reaches SCRIPT_GET_OS. A missing row, or
        /// a Planílha of 0, throws. The message then reaches the caller wrapped twice, as
        /// "RetornaDadosOS: RetornaDadosOS - OS não localizada…".
        /// </summary>
        internal static EvbetorOSService RetornaDadosOS(int codInterno)
        {
            try
            {
                // Replaced at the initializer below once a row is read. If no row is read, the
                // method throws instead of returning this empty instance.
                EvbetorOSService OS = new EvbetorOSService();
                long planilha = 0;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        AtualizaBancoScripts.adicionaPKEvbetor(cmd);
                        cmd.Parameters.Clear();
                        cmd.CommandText = SCRIPT_GET_OS;
                        cmd.Parameters.AddWithValue("@CodInterno", codInterno);
                        using (SqlDataReader rs = cmd.ExecuteReader())
                        {
                            if (rs.Read())
                            {
                                // ServicoIntegrado holds the description that
                                // OSOrdemServico.ObterDescricaoTipo gives for the Tipo code, not
                                // the raw code.
                                OS = new EvbetorOSService
                                {
                                    CodOS = Convert.ToInt32(rs.DbNull("CodInterno")),
                                    IdCliente = Convert.ToInt32(rs.DbNull("Cliente")),
                                    NomeCliente = Convert.ToString(rs.DbNull("Nome")),
                                    Tecnico = Convert.ToInt32(rs.DbNull("Técnico")),
                                    Endereco = Convert.ToString(rs.DbNull("Endereço")),
                                    Numero = Convert.ToString(rs.DbNull("NumCasa")),
                                    Bairro = Convert.ToString(rs.DbNull("Bairro")),
                                    Cidade = Convert.ToString(rs.DbNull("Cidade")),
                                    Estado = Convert.ToString(rs.DbNull("Estado")),
                                    Cep = Convert.ToString(rs.DbNull("CEP")),
                                    Latitude = Convert.ToDouble(rs.DbNull("Latitude")),
                                    Longitude = Convert.ToDouble(rs.DbNull("Longitude")),
                                    DataEntrega = Convert.ToDateTime(rs.DbNull("DataEntrega")),
                                    Contato = Convert.ToString(rs.DbNull("Solicitante")),
                                    Celular = Convert.ToString(rs.DbNull("Celular")),
                                    Observacao = Convert.ToString(rs.DbNull("Observações")),
                                    CNPJ = Convert.ToString(rs.DbNull("CGC")),
                                    ServicoIntegrado = OSOrdemServico.ObterDescricaoTipo(Convert.ToString(rs.DbNull("Tipo"))),
                                    TotalServicos = Convert.ToDecimal(rs.DbNull("TotalServiços")),
                                    OrderServiceId = Convert.ToString(rs.DbNull("EvbetorPK")),
                                };

                                // Read from the same row, before the reader closes. It selects the
                                // service lines loaded below.
                                planilha = Convert.ToInt32(rs.DbNull("Planílha"));
                            }
                        }

                        // The reader is disposed by this point, so the same command and connection
                        // can run the second reader in GetServicesDescription.
                        if (planilha > 0) { OS.GetServicesDescription(cmd, planilha); }
                        else { throw new Exception("RetornaDadosOS - OS não localizada no Service "); }
                    }
                }

                return OS;

            }
            catch (Exception ex)
            {
                // Each layer logs the error and rethrows with its own prefix, so nested failures
                // read like "RetornaDadosOS: ObtemDescricaoServicos: …".
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"RetornaDadosOS: {ex.Message}");
            }
        }

        /// <summary>
        /// This opens the order on the platform and returns the id it assigns. The caller stores
        /// that id through SetPKEvbetor.
        /// </summary>
        internal string CreateOSEvbetor()
        {
            try
            {
                // The request body comes from the instance properties through AddBodyCreateOS, so
                // RetornaDadosOS must have filled this instance first.
                var client = new RestClient(URL_EVBETOR_ABERTURA_OS);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", TOKEN_EVBETOR);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(AddBodyCreateOS());

                // Sets TLS 1.2 for the whole process before each call, not only for this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                IRestResponse response = client.Execute(request);

                // The platform answers the JSON as a quoted string, so this throws only when the
                // body neither starts with "{ nor ends with }" (e.g. a quoted error message).
                if (!response.Content.StartsWith("\"{") && !response.Content.EndsWith("}\""))
                {
                    throw new Exception(response.Content);
                }

                // The first parse turns the quoted string into the inner JSON text. The second
                // parse turns that text into an object with an id member.
                dynamic jsonstring = JsonConvert.DeserializeObject(response.Content);
                dynamic jsonObject = JsonConvert.DeserializeObject<dynamic>(jsonstring);

                // Throws only when the status is not OK and no id came back. A non-OK response
                // that still carries an id returns that id.
                if (response.StatusCode != HttpStatusCode.OK && jsonObject.id == null)
                {
                    throw new Exception((string)(jsonstring != null ? jsonstring : "Não foi possível abrir a OS na Integração Evbetor"));
                }

                return jsonObject.id;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // TrataExcecao rewrites a "<CNPJ> not found" reply into a Portuguese message about
                // the client's CNPJ. Any other message passes through unchanged.
                throw new Exception($"CreateOSEvbetor: {TrataExcecao(ex.Message)}");
            }
        }

        /// <summary>
        /// Drops " not found", then removes dots, slashes, dashes and quotes and tests whether only
        /// a number is left. For example, "11.222.333/0001-44 not found" becomes 11222333000144,
        /// which parses, so the CNPJ message is returned with the original punctuation kept. An
        /// empty message does not parse and is returned as is.
        /// </summary>
        private string TrataExcecao(string message)
        {
            string cnpj = message.Replace(" not found", "");

            long campoTratado;
            bool ehCnpj = long.TryParse(cnpj.Replace(".", "").Replace("/", "").Replace("-", "").Replace("\"", ""), out campoTratado);

            return ehCnpj ? $"CNPJ do cliente {cnpj} não localizado na integração Evbetor" : message;
        }


        #endregion

        #region Update

        /// <summary>
        /// The PUT body is built by AddBodyUpdateOS, which first GETs the same order. Each update
        /// therefore makes two calls, and OrderServiceId must already hold the platform id. Only
        /// 204 NoContent counts as success; any other status throws the first entry of
        /// errorMessages.
        /// </summary>
        internal bool UpdateOSEvbetor()
        {
            try
            {
                var client = new RestClient($"{URL_EVBETOR}orderServices/{OrderServiceId}");
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Authorization", TOKEN_EVBETOR);
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(JsonConvert.SerializeObject(AddBodyUpdateOS()));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    dynamic jsonstring = JsonConvert.DeserializeObject(response.Content);
                    throw new Exception((string)jsonstring.errorMessages[0]);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"UpdateOSEvbetor: {ex.Message}");
            }

        }
        /// <summary>
        /// Returns "" on success and a Portuguese message when there is nothing to change or a
        /// validation fails. It throws on database errors and on a status other than A or C, which
        /// AddParameters checks. A codTecnico of 0 means the technician is left unchanged.
        /// </summary>
        internal static string UpdateOSService(string idOS, int codTecnico, DateTime? dataAgendamento, string statusOS)
        {
            try
            {
                //Só atualiza se um desses campos for diferente de nulo
                if (codTecnico == 0 && dataAgendamento == null && string.IsNullOrEmpty(statusOS))
                {
                    return "Não há dados para atualizar";
                }

                // These checks read the database before anything is written. The first rule that
                // fails is the message returned.
                string msgValidate = ValidateUpdateOS(idOS, codTecnico, dataAgendamento, statusOS);

                if (!string.IsNullOrEmpty(msgValidate))
                {
                    return msgValidate;
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    // For example, codTecnico 5, no date and status "C" give " Técnico =
                    // @CodTecnico, ObservacoesInternas = '<old>' + @Observacao ,Status = @Status".
                    // AddParameters must add exactly the parameters this text uses, so both apply
                    // the same conditions.
                    using (SqlCommand cmd = new SqlCommand(SCRIPT_UPDATE_OS_INIT + ReturnSetUpdate(codTecnico, dataAgendamento, statusOS, idOS) + SCRIPT_UPDATE_OS_WHERE, conn))
                    {
                        AddParameters(cmd, idOS, codTecnico, dataAgendamento, statusOS);
                        // An empty string means success. Zero affected rows, for example when no
                        // OSs row has this EvbetorPK, returns an error message.
                        return cmd.ExecuteNonQuery() > 0 ? "" : "Erro ao AtulizarOS";
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"UpdateOSService: {ex.Message}");
            }
        }

        /// <summary>
        /// The checks run in this order: the order must be open, the schedule must not be in the
        /// past, and the technician must be a client of type "Z". Each check returns its message at
        /// once. The platform id is put into the filter as a literal with single quotes doubled.
        /// </summary>
        private static string ValidateUpdateOS(string idOS, int codTecnico, DateTime? dataAgendamento, string statusOS)
        {
            try
            {
                var status = Convert.ToString(Funcoes.Pesquisa("Status", "OSs", $" EvbetorPK = '{idOS?.Replace("'", "''")}'"));

                // Any status other than "A" blocks editing, whichever field is being changed.
                if (Convert.ToString(status) != "A")
                {
                    return "A OS não está aberta, não é possível editar!";
                }
                // Compared with the current date and time, so a time earlier today is rejected as
                // well.
                if (dataAgendamento != null && dataAgendamento < DateTime.Now)
                {
                    return "A data de agendamento deve ser maior que a data atual";
                }
                // Skipped when codTecnico is 0. The id is an int, so it goes into the filter
                // without quotes.
                if (codTecnico > 0 && Convert.ToString(Funcoes.Pesquisa("Tipo", "Clientes", $"CodCliente = {codTecnico}")) != "Z")
                {
                    return "O Técnico informado não foi localizado ou o usuário não possui perfil de técnico";
                }

                return "";
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"ValidateUpdateOS: {ex.Message}");
            }
        }

        #endregion

        #region PK Evbetor

        /// <summary>
        /// Uses CodOS from this instance, so the instance must come from RetornaDadosOS. Returns
        /// false when no OSs row has that CodInterno.
        /// </summary>
        internal bool SetPKEvbetor(string pkOsEvbetor)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(SCRIPT_UPDATE_OS_PK, conn))
                    {
                        // The platform id is stored against the local order so that later updates
                        // can find the row by EvbetorPK.
                        cmd.Parameters.AddWithValue("@CodEvbetor", pkOsEvbetor);
                        cmd.Parameters.AddWithValue("@CodInterno", CodOS);
                        return cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"SetPKEvbetor: {ex.Message}");
            }
        }

        #endregion

        /// <summary>
        /// Reuses the caller's open command and replaces its text and parameters. Each service is
        /// appended as "code - description" right after the existing observations, with no
        /// separator. For example, "Urgente" with services 10 Troca and 11 Ajuste becomes
        /// "Urgente10 - Troca11 - Ajuste".
        /// </summary>
        private void GetServicesDescription(SqlCommand cmd, long planilha)
        {
            try
            {
                cmd.CommandText = SCRIPT_GET_DESC_SERV;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@Planilha", planilha);
                using (SqlDataReader rs = cmd.ExecuteReader())
                {
                    while (rs.Read())
                    {
                        Observacao += $"{Convert.ToString(rs.DbNull("CodServiço"))} - {Convert.ToString(rs.DbNull("Descrição"))}";
                    }

                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"ObtemDescricaoServicos: {ex.Message}");
            }
        }

        /// <summary>
        /// Finds the sheet by platform id and refuses to close if the order is not open or is
        /// already closed on mobile. OSOrdemServico.UpdateOSStatusClose then gets the empty
        /// command, the visit record and the platform id. ValidateParamsFechamento is not called
        /// from here.
        /// </summary>
        internal static bool CloseOSService(OSFechamento osFechamento)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        // The platform id is inlined as a literal with single quotes doubled, as
                        // in ValidateUpdateOS.
                        var planilha = Convert.ToInt64(Funcoes.Pesquisa($"Planílha", "OSS", $"EvbetorPK= '{osFechamento.idOS?.Replace("'", "''")}'"));

                        if (!ValidateStatusOS(planilha))
                        {
                            throw new Exception("A OS já está fechada, não é possível realizar o procedimento.");
                        }

                        return OSOrdemServico.UpdateOSStatusClose(cmd, ConvertOSFechamentoToAtendimento(planilha, osFechamento), osFechamento.idOS);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"UpdateOSService: {ex.Message}");
            }
        }

        /// <summary>
        /// The visit starts at the moment of the call and ends at the closing hour sent by the
        /// platform. It is always recorded under the fixed user "EVBETOR".
        /// </summary>
        private static OSAtendimentos ConvertOSFechamentoToAtendimento(long planilha, OSFechamento osFechamento)
        {
            return new OSAtendimentos()
            {
                planilha = planilha,
                data = osFechamento.dataFechamento,
                hrInicio = DateTime.Now,
                hrFim = osFechamento.horaFechamento,
                codTecnico = osFechamento.tecnico,
                observacoes = osFechamento.observacao,
                usuario = "EVBETOR",
            };
        }

        internal static string ReturnSetUpdate(int codTecnico, DateTime? dataAgendamento, string statusOS, string idOS)
        {
            String observacaoInterna = "";
            if (codTecnico > 0 || !string.IsNullOrEmpty(statusOS))
            {
                // Single quotes are doubled because the text is placed inside a SQL string
                // literal, not passed as a parameter.
                observacaoInterna = ReturnInternalObservation(idOS).Replace("'", "''");
            }

            // Each part adds a leading comma only if an earlier part was emitted, so any mix of
            // the three inputs gives a valid SET list. ObservacoesInternas keeps the text read
            // beforehand, inlined as a literal, with the new @Observacao line appended after it.
            // It is assigned once: with a technician, the status part sets only Status and
            // @Observacao carries both notes.
            return (codTecnico > 0 ? $" Técnico = @CodTecnico, ObservacoesInternas =  '{observacaoInterna}' + @Observacao " : "") +
                    (dataAgendamento != null ? ((codTecnico > 0 ? "," : "") + " DataAgenda = @DataAgenda, HoraAgenda = @HoraAgenda") : "") +
                    (string.IsNullOrEmpty(statusOS) ? "" : ((codTecnico > 0 || dataAgendamento != null ? "," : "") + "Status = @Status" + (codTecnico > 0 ? "" : $",  ObservacoesInternas =  '{observacaoInterna}' +  @Observacao  ")));
        }

        /// <summary>
        /// ISNULL makes a null column come back as "", so the appended note does not depend on how
        /// null is concatenated.
        /// </summary>
        public static string ReturnInternalObservation(string idOS)
        {
            return Funcoes.Pesquisa($"ISNULL(ObservacoesInternas, '')", "OSs", $" EvbetorPK = '{idOS?.Replace("'", "''")}'").ToString();
        }

        /// <summary>
        /// A technician takes precedence: with codTecnico &gt; 0 the status argument is ignored.
        /// That is why AddParameters calls this method a second time with 0 to get the status note.
        /// The timestamp uses the server's current culture format, and each note ends with a
        /// newline.
        /// </summary>
        internal static string ReturnObservation(int codTecnico = 0, string status = "")
        {
            if (codTecnico > 0)
            {
                return $"<EVBETOR {DateTime.Now}>  TÉCNICO Vinculado {codTecnico}{Environment.NewLine}";
            }
            else
            {
                return $"<EVBETOR {DateTime.Now}>  STATUS ALTERADO PARA {status}{Environment.NewLine}";
            }
        }

        internal static void AddParameters(SqlCommand cmd, string idOS, int codTecnico, DateTime? dataAgendamento, string statusOS)
        {
            // Always added, because the WHERE clause in SCRIPT_UPDATE_OS_WHERE uses it on every
            // update.
            cmd.Parameters.AddWithValue("@IdOS", idOS);
            if (codTecnico > 0)
            {
                cmd.Parameters.AddWithValue("@CodTecnico", codTecnico);
                cmd.Parameters.AddWithValue("@Observacao", ReturnObservation(codTecnico));

            }
            if (dataAgendamento != null)
            {
                // DataAgenda keeps only the date part of the schedule.
                cmd.Parameters.AddWithValue("@DataAgenda", new DateTime(dataAgendamento.Value.Year, dataAgendamento.Value.Month, dataAgendamento.Value.Day));
                // HoraAgenda keeps only the hour, minute and second, placed on the fixed base day
                // 1899-12-30; milliseconds are dropped.
                cmd.Parameters.AddWithValue("@HoraAgenda", new DateTime(1899, 12, 30, dataAgendamento.Value.Hour, dataAgendamento.Value.Minute, dataAgendamento.Value.Second));
            }
            if (!String.IsNullOrEmpty(statusOS))
            {
                // Throws for anything but "A" or "C". The check is case-sensitive, so "a" is
                // rejected. The throw happens after ValidateUpdateOS has passed but before the
                // UPDATE runs.
                ValidateStatus(statusOS);
                cmd.Parameters.AddWithValue("@Status", statusOS);
                // With a technician too, the status note follows the technician's in the one
                // @Observacao.
                if (codTecnico > 0)
                    cmd.Parameters["@Observacao"].Value += ReturnObservation(0, statusOS);
                else
                    cmd.Parameters.AddWithValue("@Observacao", ReturnObservation(0, statusOS));
            }
        }

        /// <summary>
        /// Uses an ExpandoObject so the top-level member names are exactly those assigned here. The
        /// nested anonymous objects keep their C# property names.
        /// </summary>
        private object AddBodyCreateOS()
        {
            dynamic jsonObject = new ExpandoObject();

            jsonObject.contact = new
            {
                Contato,
                Celular
            };
            jsonObject.customer = NomeCliente;
            jsonObject.address = new
            {
                Endereco,
                Numero,
                Cep,
                Cidade,
                Estado,
                location = new
                {
                    Latitude = Latitude.ToString(CultureInfo.InvariantCulture),
                    Longitude = Longitude.ToString(CultureInfo.InvariantCulture),
                }
            };
            jsonObject.service = ServicoIntegrado;
            jsonObject.ownerCnpj = CNPJ;
            jsonObject.price = TotalServicos;
            jsonObject.description = Observacao;
            // Sends the local CodInterno as text, so the platform order points back to the local
            // row.
            jsonObject.externalId = CodOS.ToString();
            // The execution date is the moment the request is sent, not DataEntrega.
            jsonObject.executionDate = DateTime.Now;

            return jsonObject;
        }

        /// <summary>
        /// Parses the remote order and turns it into an update payload that keeps its current
        /// values. Only price and description are replaced with local values.
        /// </summary>
        private object AddBodyUpdateOS()
        {
            var OSEvbetor = EvbetorOS.GetOS(GetOsEvbetor(OrderServiceId)).ConvertToUpdate();

            OSEvbetor.Price = TotalServicos;
            OSEvbetor.Description = Observacao;
            return OSEvbetor;
        }

        /// <summary>
        /// Returns the raw JSON of the remote order on 200 OK. Any other status throws the first
        /// errorMessages entry from the reply. The URL uses the OrderServiceId property; the one
        /// caller passes that same value.
        /// </summary>
        private string GetOsEvbetor(string orderServiceId) // Pesquisa da Evbetor
        {
            try
            {
                var client = new RestClient($"{URL_EVBETOR}orderServices/{OrderServiceId}");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", TOKEN_EVBETOR);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                IRestResponse response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    dynamic jsonstring = JsonConvert.DeserializeObject(response.Content);
                    throw new Exception((string)(jsonstring != null ? jsonstring.errorMessages[0] : null));
                }

                return response.Content;

            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception($"CreateOSEvbetor: {TrataExcecao(ex.Message)}");
            }
        }
        /// <summary>
        /// LINQ Contains compares with object equality here; string overrides Equals, so the
        /// comparison is by value.
        /// </summary>
        private static void ValidateStatus(object status)
        {
            if (!new[] { "A", "C" }.Contains(status))
            {
                throw new Exception("Status da OS inválido!");
            }
        }

        /// <summary>
        /// Fields the sender leaves out keep their defaults, 0 or DateTime.MinValue, so those
        /// defaults are treated as missing. The first missing field throws.
        /// </summary>
        internal static void ValidateParamsFechamento(OSFechamento osFechamento)
        {
            if (osFechamento.tecnico == 0)
            {
                throw new Exception("Campo Código do técnico é obrigatório!");
            }
            if (osFechamento.dataFechamento == DateTime.MinValue)
            {
                throw new Exception("Campo Data Fechamento é obrigatório!");
            }
            if (osFechamento.horaFechamento == DateTime.MinValue)
            {
                throw new Exception("Campo Hora do Fechamento é obrigatório!");
            }
        }

        /// <summary>
        /// Adds one when Status is not 'A' (a null status counts too) and one when MobileEncerrada
        /// is non-zero. Returns true only for a total of 0. For example, status 'A' with
        /// MobileEncerrada 1 gives 1, so CloseOSService refuses.
        /// </summary>
        private static bool ValidateStatusOS(long planilha)
        {
            return Convert.ToInt32(Convert.ToString(Funcoes.Pesquisa($@"SELECT	
	                            (CASE (Status)	
		                            WHEN'A'
			                            THEN(0)
			                            ELSE 1  
	                            END) +
	                            (CASE(ISNULL(MobileEncerrada, 0))
		                            WHEN 0 
			                            THEN 0
		                            ELSE 1
	                            END) AS dado FROM OSs WHERE Planílha = {planilha} "))) == 0;
        }

        #region Classes Auxiliares
        /// <summary>
        /// Closing data from the platform. idOS is the platform id, matched against OSs.EvbetorPK,
        /// and horaFechamento supplies the visit's end time.
        /// </summary>
        public class OSFechamento
        {
            public string idOS;
            public int tecnico;
            public DateTime dataFechamento;
            public DateTime horaFechamento;
            public string observacao;
        }
        #endregion
    }
}
