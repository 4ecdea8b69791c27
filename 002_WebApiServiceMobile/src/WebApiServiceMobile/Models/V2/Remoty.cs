/*
 * Drives a remote service-order REST API through RestSharp for a monitoring company. Each public
 * entry point reads the company's authorization token from the database with ConexaoRemoty and
 * sends it as the Authorization header. BloqueiaDesbloqueiaCentral switches a panel's maintenance
 * flag, then moves the matching service order's status and returns the panel's equipment id. Other
 * methods read an order, list a panel's events, close an order with its solution and technician,
 * and list a client's panels. Replies are read by Newtonsoft as dynamic JSON, where an object with
 * idResult 135 means no record.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One service order in the shape the API returns it; RetornaDadosOS fills only equipment, and
    /// the nested types mirror the JSON objects inside an order or event.
    /// </summary>
    public class Remoty
    {
        public static string URL = "https://api.remoty.com.br/RemotyApi/api/manager/v1/";
        /// <summary>
        /// Status codes sent as idServiceOrderStatus; blocking a panel moves its order to 2 and
        /// unblocking returns it to 1.
        /// </summary>
        public static int STATUS_ABERTA = 1;
        public static int STATUS_EM_ATENDIMENTO = 2;
        public static int STATUS_CANCELADA = 3;
        public static int STATUS_FECHADA = 4;
        public int idServiceOrder { get; set; }
        public ServiceOrderDefect serviceOrderDefect { get; set; }
        public ServiceOrderTechnical serviceOrderTechnical { get; set; }
        public ServiceOrderStatus serviceOrderStatus { get; set; }
        public string nmDescription { get; set; }
        public string dtCreatedFormatted { get; set; }
        public int nrEstimatedTime { get; set; }
        public bool flScheduler { get; set; }
        public Equipment equipment { get; set; }
        public ClientLogin clientLogin { get; set; }
        public bool flServiceImported { get; set; }

        public class ServiceOrderDefect
        {
            public int idServiceOrderDefect { get; set; }
            public string nmServiceOrderDefect { get; set; }
        }

        public class ServiceOrderTechnical
        {
            public int idServiceOrderTechnical { get; set; }
            public string nmServiceOrderTechnical { get; set; }
        }

        public class ServiceOrderStatus
        {
            public int idServiceOrderStatus { get; set; }
            public string nmServiceOrderStatus { get; set; }
        }

        public class Equipment
        {
            public int idEquipment { get; set; }
            public string nmEquipment { get; set; }
            public string nmAccount { get; set; }
            public bool flActive { get; set; }
            public bool flMonitoring { get; set; }
            public bool flMaintenance { get; set; }
        }

        public class ClientLogin
        {
            public int idClientLogin { get; set; }
            public string nmClientLogin { get; set; }
        }

        /// <summary>
        /// One event entry nested inside each EventRemoty record.
        /// </summary>
        public struct Event
        {
            public int idEvent { get; set; }
            public string codEvent { get; set; }
            public string nmEvent { get; set; }
        }

        public class EventRemoty
        {
            /// <summary>
            /// The JSON key is "event", a C# keyword, so the attribute maps it onto this
            /// differently named property.
            /// </summary>
            [JsonProperty(PropertyName = "event")]
            public Event eventRemoty { get; set; }
            public string dtEventFormatted { get; set; }
            public string nmCodUser { get; set; }
            public int nrPartition { get; set; }
            public string nmPanelUser { get; set; }
        }

        /// <summary>
        /// Returns the API token stored for the company, reading the first row whose connection
        /// type is 3; callers treat an empty result as not configured and refuse to continue.
        /// </summary>
        public static string ConexaoRemoty(int empresaMonitoramento)
        {
            try
            {
                return Convert.ToString(Funcoes.Pesquisa(@"TOP 1 TokenSigmaCloud", "ConexãoSigma", string.Format(@"TipoConexão=3 AND IdSigma = {0}", empresaMonitoramento), false));
            }
            catch (Exception e)
            {
                // Logs the failure, then throws a new exception that carries only the message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// When chave is 0 the maintenance call is addressed by the order number, otherwise by
        /// panel account and partition, and the returned equipment id comes from the same source.
        /// Any failure is logged and rethrown as a message-only exception.
        /// </summary>
        public static int BloqueiaDesbloqueiaCentral(int codOS, int empresa, bool bloqueia, int chave, string particao, int tempoManutencao)
        {
            try
            {
                string remotyClientHash = ConexaoRemoty(empresa);
                if (string.IsNullOrEmpty(remotyClientHash))
                    throw new Exception("Cliente Remoty não configurado no Service.");
                int unidade = Convert.ToInt32(Funcoes.Pesquisa($"SELECT e.Unidade FROM Empresas e INNER JOIN OSs os ON (os.Empresa = e.CodEmpresa AND ordem = {codOS})"));
                // usaChave is true when no key is given, meaning the order number identifies the
                // panel.
                bool usaChave = chave == 0;
                // For example chave 0 and codOS 55 give maintenanceServiceOrder/55, while chave
                // 123 and particao "01" give maintenanceServiceOrder/123/01.
                var client = new RestClient($"{URL}maintenanceServiceOrder/{(!usaChave ? $"{chave}/{particao}" : $"{codOS}")}");
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Authorization", remotyClientHash);
                request.AddHeader("Content-Type", "application/json");
                // A maintenance time of 0 is sent as 1, and flMaintenance carries the block (true)
                // or unblock (false) request.
                request.AddJsonBody(new
                {
                    tmMaintenance = tempoManutencao.Equals(0) ? 1 : tempoManutencao,
                    equipment = new
                    {
                        flMaintenance = bloqueia
                    }
                });
                IRestResponse response = client.Execute(request);
                dynamic jsonResult = JsonConvert.DeserializeObject(response.Content);
                // Success needs both HTTP 200 and idResult 1 in the body; otherwise the server's
                // result text is used as the error, with a local message as fallback.
                if (response.StatusCode != HttpStatusCode.OK || jsonResult.idResult != 1)
                    throw new Exception(jsonResult?.result.Value ?? $"Não foi possível realizar o {(bloqueia ? "Bloqueio " : " Desbloqueio")} da Central!");
                // The order status is updated only after the panel call succeeded: 2 when
                // blocking, 1 when unblocking.
                AtualizaStatusOS(codOS, remotyClientHash, bloqueia ? STATUS_EM_ATENDIMENTO : STATUS_ABERTA);
                return usaChave ? RetornaDadosOS(codOS, remotyClientHash).equipment.idEquipment : RetornaDadosEquipamento(chave, particao, remotyClientHash);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Looks a panel up by account and partition and returns the id of the first equipment in
        /// the reply.
        /// </summary>
        private static int RetornaDadosEquipamento(int chave, string particao, string remotyClientHash)
        {
            // The account is left-padded with zeros to four digits, so chave 42 becomes "0042".
            var client = new RestClient($"{URL}equipment/{chave.ToString().PadLeft(4, '0')}/{particao}");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", remotyClientHash);
            IRestResponse response = client.Execute(request);
            // On a non-200 reply the body's message field is appended to the thrown error.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                dynamic jsonResult = JsonConvert.DeserializeObject(response.Content);
                string erro = jsonResult.message;
                throw new Exception($"Não foi possível obter os dados do painel {erro}");
            }
            dynamic json = JsonConvert.DeserializeObject(response.Content);
            return (int)json.equipments[0].idEquipment;
        }

        /// <summary>
        /// Reads one service order and returns a Remoty whose only filled part is equipment.
        /// </summary>
        public static Remoty RetornaDadosOS(int codOS, string hash)
        {
            var client = new RestClient($"{URL}serviceOrder/{codOS}");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", hash);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                dynamic jsonResult = JsonConvert.DeserializeObject(response.Content);
                string erro = jsonResult.message;
                throw new Exception("Não foi possível obter os dados da OS " + erro);
            }
            dynamic json = JsonConvert.DeserializeObject(response.Content);
            // An object reply with idResult 135 means the order was not found and is thrown with
            // the server's result text; any other reply is expected to be an array whose first
            // element is the order.
            if (ValidaRegistroExistente(json) && json?.idResult == 135)
                throw new Exception(string.Concat("Remoty - ", json.result.ToString()));
            json = json[0];
            Remoty remoty = new Remoty();
            remoty.equipment = new Equipment();
            remoty.equipment.idEquipment = (int)((dynamic)json).equipment.idEquipment;
            remoty.equipment.nmEquipment = (string)((dynamic)json).equipment.nmEquipment;
            remoty.equipment.nmAccount = (string)((dynamic)json).equipment.nmAccount;
            // Missing flag values in the JSON become false instead of failing the cast.
            remoty.equipment.flActive = (bool)(((dynamic)json).equipment.flActive ?? false);
            remoty.equipment.flMonitoring = (bool)(((dynamic)json).equipment.flMonitoring ?? false);
            remoty.equipment.flMaintenance = (bool)(((dynamic)json).equipment.flMaintenance ?? false);
            return remoty;
        }

        /// <summary>
        /// Sets an order's status by its number; it returns true only, because any reply other than
        /// HTTP 200 with idResult 1 throws with the server's result text.
        /// </summary>
        public static bool AtualizaStatusOS(int codOS, string hash, int status)
        {
            var client = new RestClient($"{URL}changeServiceOrderStatus/{codOS}");
            var request = new RestRequest(Method.PUT);
            request.AddHeader("Authorization", hash);
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(new
            {
                idServiceOrderStatus = status
            });
            IRestResponse response = client.Execute(request);
            dynamic jsonResult = JsonConvert.DeserializeObject(response.Content);
            if (response.StatusCode != HttpStatusCode.OK || jsonResult.idResult != 1)
            {
                string erro = jsonResult.result;
                throw new Exception("Não foi possível atualizar o status da Central do cliente " + erro);
            }

            return jsonResult.idResult == 1;
        }

        /// <summary>
        /// Lists a panel's events, all of them when neither date is given, or within the period
        /// otherwise. An unconfigured company throws before any request is sent.
        /// </summary>
        public static List<EventRemoty> ListaEventos(int idEquipamento, int empresa, DateTime? dtInicio = null, DateTime? dtFim = null)
        {
            string remotyClientHash = ConexaoRemoty(empresa);
            if (string.IsNullOrEmpty(remotyClientHash))
                throw new Exception("Cliente Remoty não configurado no Service.");

            // Each bound is written as year-month-day; if only one is given, the missing bound
            // leaves an empty path segment.
            var client = new RestClient(dtInicio == null && dtFim == null ? $"{URL}equipmentEvent/{idEquipamento}" :
                $"{URL}equipmentEvent/period/{idEquipamento}/{dtInicio?.ToString("yyyy-MM-dd")}/{dtFim?.ToString("yyyy-MM-dd")}");
            
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", remotyClientHash);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            List<EventRemoty> lstEvent = new List<EventRemoty>();

            // An empty body yields an empty list; a non-empty body is first checked for the
            // no-record reply, then read as a JSON array of events.
            if (!string.IsNullOrEmpty(response.Content))
            {
                ValidaRegistroNaoEncontrado(response.Content);
                lstEvent = JsonConvert.DeserializeObject<List<EventRemoty>>(response.Content);
            }

            return lstEvent;
        }

        /// <summary>
        /// Same request and parsing as ListaEventos, except that an empty token is not rejected
        /// here and the request is sent with it.
        /// </summary>
        public static List<EventRemoty> ListaEventosPortal(int idEquipamento, int empresa, DateTime? dtInicio = null, DateTime? dtFim = null)
        {
            string remotyClientHash = ConexaoRemoty(empresa);

            var client = new RestClient(dtInicio == null && dtFim == null ? $"{URL}equipmentEvent/{idEquipamento}" : $"{URL}equipmentEvent/period/{idEquipamento}/{dtInicio?.ToString("yyyy-MM-dd")}/{dtFim?.ToString("yyyy-MM-dd")}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", remotyClientHash);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            List<EventRemoty> lstEvent = new List<EventRemoty>();

            if (!string.IsNullOrEmpty(response.Content))
            {
                ValidaRegistroNaoEncontrado(response.Content);
                lstEvent = JsonConvert.DeserializeObject<List<EventRemoty>>(response.Content);
            }

            return lstEvent;
        }

        /// <summary>
        /// Throws the no-events message when the reply is a JSON object with idResult 135; an array
        /// passes untouched.
        /// </summary>
        private static void ValidaRegistroNaoEncontrado(string content)
        {
            dynamic json = JsonConvert.DeserializeObject(content);
            if (json.GetType().Name != "JArray" && json.idResult == 135)
                throw new Exception("Não há eventos para a central");
        }

        /// <summary>
        /// True when the parsed reply is not an array and its idResult is 135, the API's no-record
        /// answer.
        /// </summary>
        private static bool ValidaRegistroExistente(dynamic obj)
        {
            return obj.GetType().Name != "JArray" && obj.idResult == 135;
        }

        /// <summary>
        /// Returns the equipment id tied to a service order, logging and rethrowing any failure,
        /// including a missing token.
        /// </summary>
        public static int RetornaDadosCentral(int codOS, int empresa)
        {
            try
            {
                string remotyClientHash = ConexaoRemoty(empresa);
                if (string.IsNullOrEmpty(remotyClientHash))
                    throw new Exception("Cliente Remoty não configurado no Service.");

                return RetornaDadosOS(codOS, remotyClientHash).equipment.idEquipment;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Closes an order in the remote system, looking up the company and the solution code
        /// inside the caller's connection and transaction.
        /// </summary>
        public bool FechaOSSigmaRemoty(int codOs, OSAtendimentos os, SqlConnection conn, SqlTransaction trans)
        {
            try
            {
                int empresa = Convert.ToInt32(Funcoes.Pesquisa("EmpresaSigma", "OSS", $"OsSigma= {codOs}", conn, trans));
                string remotyClientHash = ConexaoRemoty(empresa);
                if (string.IsNullOrEmpty(remotyClientHash))
                    throw new Exception("Cliente Remoty não configurado no Service.");

                // The solution code is looked up only when the order has one; otherwise 0 is used.
                int codSolucao = os.codSolucao > 0 ? Convert.ToInt32(Funcoes.Pesquisa("CodSigma", "EntidadesSigma", "Entidade='S' And DescricaoSigma='" + os.codSolucao + "'", conn, trans)) : 0;
                // The technician code comes first from the client record; when that gives 0 it is
                // looked up by name among the company's 'O' entities.
                int codInstalador = Convert.ToInt32(Funcoes.Pesquisa("CodigoSigma", "Clientes", $"CodCliente= {os.codTecnico}", false));
                // Single quotes are doubled so the name can sit inside the SQL string literal.
                string tecnico = os.tecnico?.Replace("'", "''");
                if (codInstalador == 0)
                    codInstalador = Convert.ToInt32(Funcoes.Pesquisa("CodSigma", "EntidadesSigma", $@"IDEmpresa={empresa} And Entidade='O' And DescricaoSigma='{tecnico}' Collate Latin1_General_CI_AI", false));

                // Each fragment is empty when its code is 0, so the request carries it only when a
                // code was found.
                string jsoSolucao = codSolucao > 0 ? @" serviceOrderSolution = new
                {
                    idServiceOrderSolution = idSolucao
                }" : string.Empty;
                string jsonInstalador = codInstalador > 0 ? @" serviceOrderTechnical = new
                {
                    idServiceOrderTechnical = idInstalador
                }" : string.Empty;

                var client = new RestClient($"{URL}closeServiceOrder/{codOs}");
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Authorization", remotyClientHash);
                request.AddHeader("Content-Type", "application/json");
                // The close date is the server's local time in day/month/year
                // hours:minutes:seconds form.
                request.AddJsonBody(JsonConvert.SerializeObject(new
                {
                    nmSolution = os.observacoes,
                    dtClosed = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"),
                    jsoSolucao,
                    jsonInstalador
                }));
                IRestResponse response = client.Execute(request);
                dynamic jsonResult = JsonConvert.DeserializeObject(response.Content);
                // Closing counts as done only on HTTP 200 with idResult 1; otherwise the server's
                // result text goes into the thrown error.
                if (response.StatusCode != HttpStatusCode.OK || jsonResult.idResult != 1)
                    throw new Exception($"Não foi possível fechar a OS no sistema Remoty {jsonResult.result}");

                // The call is recorded through gravaEventoAPI only after success, with the token
                // masked and the serialized request body kept.
                Funcoes.gravaEventoAPI(os.usuario, "Remoty", "POST", URL, request.Body.Value.ToString(), "Authorization ***", response.StatusCode != HttpStatusCode.OK ? $"{response.StatusCode}-{response.ErrorMessage}" : "", response.StatusCode.ToString(), jsonResult.result.ToString());
                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Gathers the panels of every key listed for the client by Chaves.listarChaves, querying
        /// each with its own account, partition and company. Any exception is logged and returns an
        /// empty list, dropping panels already found.
        /// </summary>
        public List<Equipment> BuscarCentrais(int codCliente)
        {
            try
            {
                List<Equipment> centrais = new List<Equipment>();
                Chaves.listarChaves(codCliente, false).ForEach(chave =>
                {
                    centrais.AddRange(requisitarConsultaCentral(chave.chave, chave.particao, chave.empresaSigma));
                });
                return centrais;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return new List<Equipment>();
            }
        }

        /// <summary>
        /// Unlike the other lookups, a company without a token yields an empty list here instead of
        /// an error, and the account is used without padding.
        /// </summary>
        private List<Equipment> requisitarConsultaCentral(string conta, string particao, int empresa)
        {
            string remotyClientHash = ConexaoRemoty(empresa);
            if (string.IsNullOrEmpty(remotyClientHash))
                return new List<Equipment>();

            var client = new RestClient($"{URL}equipment/{conta}/{particao}");
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", remotyClientHash);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            dynamic json = JsonConvert.DeserializeObject(client.Execute(request).Content);
            List<Equipment> painel = new List<Equipment>();
            // Only the id, name and account of each equipment are copied; its flags stay false.
            if (json?.equipments != null)
                foreach (var item in json?.equipments)
                {
                    Equipment equipment = new Equipment();
                    equipment.idEquipment = (((dynamic)item).idEquipment);
                    equipment.nmEquipment = (((dynamic)item).nmEquipment);
                    equipment.nmAccount = (((dynamic)item).nmAccount);
                    painel.Add(equipment);
                }
            return painel;
        }
    }
}
