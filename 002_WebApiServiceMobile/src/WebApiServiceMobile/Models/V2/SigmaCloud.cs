/*
 * Closes a local service order on a remote service-order API and looks up the identifiers and
 * tokens those calls need. FecharOS drives the flow. It resolves the access token from the order's
 * company through ConexaoSigma, fetches the remote order with DetalhesOSSigma (which maps the
 * local number to a remote id through ObterIdOsSigma and, when no company id is given,
 * ObterIdSigma), then updates, comments on and closes the first activity, and finally closes the
 * order itself if it is not already CLOSED. The public static methods log their error and rethrow
 * it.
 */
using RestSharp;
using System;
using System.Data.SqlClient;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using WebApiServiceMobile.Models.V2.SigmaModels;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class SigmaCloud : SigmaCloudRequest
    {
        /// <summary>
        /// Base address for every request; the paths appended to it start without a leading slash,
        /// since this value ends with one.
        /// </summary>
        public static string URL = "https://api.segware.com.br/";
        /// <summary>
        /// Returns the stored API token for a company id, read from the first connection row of
        /// type 2. Callers treat a null or empty result as an unconfigured client.
        /// </summary>
        public static string ConexaoSigma(int idEmpresaSigma)
        {
            try
            {
                return Convert.ToString(Funcoes.Pesquisa("TOP 1 TokenSigmaCloud", "ConexãoSigma", $"TipoConexão=2 AND IdSigma = {idEmpresaSigma}", false));
            }
            catch (Exception ex)
            {
                // Records the failing method and class name before rethrowing, so the caller still
                // receives the exception.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// Returns true when all steps succeed and throws otherwise, so shown code never yields
        /// false. The conn and trans arguments are used only for the local lookups, letting them
        /// read inside the caller's open transaction.
        /// </summary>
        public static bool FecharOS(int codOs, OSAtendimentos os, SqlConnection conn, SqlTransaction trans)
        {
            try
            {
                // The company is read from the local order row whose OsSigma equals codOs; that
                // company id then selects the token.
                var sigmaCloudClientHash = ConexaoSigma(Convert.ToInt32(Funcoes.Pesquisa("EmpresaSigma", "OSS", $"OsSigma={codOs}", conn, trans)));
                if (string.IsNullOrEmpty(sigmaCloudClientHash))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                // The details lookup resolves the platform id of the order from the local order
                // number. The comment, close and status requests are built with that id in the
                // path; RefreshActivity resolves it from codOs itself.
                var detalhesOs = DetalhesOSSigma(sigmaCloudClientHash, codOs);
                int idOsSigma = Convert.ToInt32(detalhesOs.id);
                RestClient client;
                RestRequest request;

                // Only the first activity is updated, commented and closed; if the order has no
                // activities, the activity steps are skipped.
                dynamic atividade = detalhesOs.activities.Count > 0 ? detalhesOs.activities[0] : null;
                if (atividade != null)
                {
                    var activity = new SigmaCloudActivity
                    {
                        id = atividade.id
                    };
                    if (atividade.arrivalDate != null)
                        activity.arrivalDate = Convert.ToDateTime(atividade.arrivalDate).ToString("yyyy-MM-ddTHH:mm:ssZ");
                    activity.clientComments = atividade.clientComments;
                    activity.departureDate = atividade.departureDate;
                    // Missing ids on the fetched activity are sent as 0 rather than null.
                    activity.personExecutantId = atividade.personExecutantId != null ? atividade.personExecutantId : 0;
                    activity.requesterId = atividade.requesterId != null ? atividade.requesterId : 0;
                    activity.schedule = atividade.schedule;
                    activity.defectId = atividade.defectId != null ? atividade.defectId : 0;
                    // Quotes in the cause text are doubled so the text can sit inside the SQL
                    // string literal; entity 'A' holds causes and 'S' holds solutions.
                    int idCausaSigma = Convert.ToInt32(Funcoes.Pesquisa("CodSigma", "EntidadesSigma", $"Entidade='A' And DescricaoSigma='{Convert.ToString((object)os.codCausa).Replace("'", "''")}'", conn, trans));
                    int idSolucaoSigma = Convert.ToInt32(Funcoes.Pesquisa("CodSigma", "EntidadesSigma", $"Entidade='S' And DescricaoSigma='{Convert.ToString((object)os.codSolucao).Replace("'", "''")}'", conn, trans));
                    // A lookup result of 0 leaves the remote cause or solution unset instead of
                    // sending an unknown code.
                    if (idCausaSigma > 0)
                        activity.defectCauseId = idCausaSigma;
                    if (idSolucaoSigma > 0)
                        activity.defectSolutionId = idSolucaoSigma;

                    // The activity is refreshed before commenting and closing, so the new cause
                    // and solution are stored before the activity changes state.
                    SigmaCloudActivity.RefreshActivity(activity, sigmaCloudClientHash, codOs, activity.id);

                    //Fechando a atividade da OS
                    var obsSigma = new { serviceOrderNumber = codOs, activityId = activity.id, comment = "OS Fechada por " + os.usuario + ". Observações: " + os.observacoes };
                    client = new RestClient($"{URL}v1/serviceOrders/{idOsSigma}/activities/{activity.id}/comments");
                    request = new RestRequest(Method.POST);
                    request.AddHeader("Authorization", sigmaCloudClientHash);
                    request.AddHeader("Content-Type", "application/json");
                    request.AddJsonBody(obsSigma);
                    IRestResponse response = client.Execute(request);
                    // The comment endpoint is expected to answer 201 Created; any other status
                    // aborts before the activity is closed.
                    if (response.StatusCode != HttpStatusCode.Created)
                    {
                        var error = JsonConvert.DeserializeObject<dynamic>(response.Content);
                        throw new Exception("O servidor SigmaCloud retornou o erro: " + error.status + " - " + error.message);
                    }

                    client = new RestClient($"{URL}v1/serviceOrders/{idOsSigma}/activities/{activity.id}/close");
                    request = new RestRequest(Method.POST);
                    request.AddHeader("Authorization", sigmaCloudClientHash);
                    var response4 = client.Execute(request);
                    // The call is logged with the Authorization value masked; the error column is
                    // filled only when the status is not OK.
                    Funcoes.gravaEventoAPI(os.usuario, "SigmaCloud", "POST", URL, $"", "Authorization ***", response4.StatusCode != HttpStatusCode.OK ? response4.StatusCode + "-" + response4.ErrorMessage : "", response4.StatusCode.ToString(), "");
                    // Parsed before the status check because the error branch reads its
                    // messageKey.
                    dynamic results = JsonConvert.DeserializeObject(response4.Content);
                    if (response4.StatusCode != HttpStatusCode.OK)
                    {
                        var mensagensErros = JsonConvert.DeserializeObject<dynamic>(response4.Content);
                        // A refusal because the activity or order is already in a state that
                        // cannot change is tolerated, so an activity closed earlier does not stop
                        // the order close. Other keys are translated and thrown.
                        if (mensagensErros.messageKey != "service_order_activity_illegal_status_change" && mensagensErros.messageKey != "service_order_illegal_status_change")
                        {
                            throw new Exception("A OS não foi fechada no Sigma! " + TraduzirMensagensErros(results.messageKey.Value));
                        }
                    }
                }

                // The order is reread after the activity steps so its current status decides
                // whether a close request is still needed.
                client = new RestClient(URL + $"v1/serviceOrders/{idOsSigma}");
                request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", sigmaCloudClientHash);
                IRestResponse response5 = client.Execute(request);
                var results6 = JsonConvert.DeserializeObject<dynamic>(response5.Content);
                Funcoes.gravaEventoAPI(os.usuario, "SigmaCloud", "GET"
                                , URL
                                , ""
                                , "Authorization ***", response5.StatusCode != HttpStatusCode.OK ? response5.StatusCode + "-" + response5.ErrorMessage : "", response5.StatusCode.ToString(), response5.Content);
                // Closing an order whose status is already CLOSED is skipped, which keeps a
                // repeated call from failing.
                if (results6.status != "CLOSED")
                {
                    client = new RestClient($"{URL}v1/serviceOrders/{idOsSigma}/close");
                    request = new RestRequest(Method.POST);
                    request.AddHeader("Authorization", sigmaCloudClientHash);
                    IRestResponse response3 = client.Execute(request);
                    Funcoes.gravaEventoAPI(os.usuario, "SigmaCloud", "POST", URL, $"", "Authorization ***", response3.StatusCode != HttpStatusCode.OK ? response3.StatusCode + "-" + response3.ErrorMessage : "", response3.StatusCode.ToString(), response3.Content);
                    if (response3.StatusCode != HttpStatusCode.OK)
                    {
                        var error = JsonConvert.DeserializeObject<dynamic>(response3.Content);
                        // A refusal because activities are still open is tolerated; for example,
                        // an order with a second activity that stays open returns that key and the
                        // method still returns true.
                        if (Convert.ToString(error.messageKey.Value) != "service_order_has_opened_activities")
                            throw new Exception("A OS não foi fechada no Sigma!" + error.message);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// Maps two known message keys to Portuguese text and returns any other key unchanged,
        /// including null.
        /// </summary>
        public static string TraduzirMensagensErros(string mensagem)
        {
            switch (mensagem)
            {
                case "service_order_activity_technician_not_configured": //Técnico de atividade de ordem de serviço não configurado
                    return "Técnico de atividade de ordem de serviço não configurado no SIGMA Cloud.";
                case "duplicated_panel_user_code":
                    return "Código de usuário do painel duplicado.";
                default:
                    return mensagem;
            }
        }
        /// <summary>
        /// Returns the parsed order JSON; idSigma of 0 lets ObterIdOsSigma fall back to the default
        /// company id.
        /// </summary>
        public static dynamic DetalhesOSSigma(string sigmaCloudClientHash, int codOs, int idSigma = 0)
        {
            try
            {
                // The path segment is the remote id found by number lookup, or the local number
                // itself when the lookup finds nothing.
                var client = new RestClient(URL + "v1/serviceOrders/" + ObterIdOsSigma(sigmaCloudClientHash, codOs, idSigma));
                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", sigmaCloudClientHash);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    var error = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    // A not-found key gets a message asking the user to check how the order was
                    // opened; other failures report status and key.
                    if (error.messageKey == "service_order_not_found")
                        throw new Exception("OS não encontrada no SigmaCloud, verifique se a mesma foi aberta corretamente.");
                    throw new Exception("O servidor SigmaCloud retornou o erro: " + error.status + " - " + error.messageKey);
                }
                return JsonConvert.DeserializeObject<dynamic>(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// Searches orders by company id and order number and returns the id of the first match.
        /// </summary>
        public static dynamic ObterIdOsSigma(string sigmaCloudClientHash, int ordemOsSigma, int idSigma = 0)
        {
            try
            {
                if (idSigma.Equals(0))
                {
                    idSigma = ObterIdSigma();
                }
                // The trailing 0 is passed through to GETRequest unchanged.
                var response = SigmaCloudRequest.GETRequest(string.Format("v1/serviceOrders?companyId={0}&serviceOrderNumber={1}", idSigma, ordemOsSigma), sigmaCloudClientHash, 0);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    var error = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    if (error.messageKey == "service_order_not_found")
                        throw new Exception("OS não encontrada no SigmaCloud, verifique se a mesma foi aberta corretamente.");
                    throw new Exception("O servidor SigmaCloud retornou o erro: " + error.status + " - " + error.messageKey);
                }
                var result = JsonConvert.DeserializeObject<dynamic>(response.Content);
                // When the search returns an empty list the local number is returned as is, e.g.
                // 1234 gives 1234, and the later GET then fails if no order has that id.
                if (result.Count.Equals(0)) return ordemOsSigma;
                // The body is parsed a second time here; the first element's id is returned as its
                // raw value.
                return JsonConvert.DeserializeObject<dynamic>(response.Content)[0].id.Value;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// Reads the company id of the connection marked as default, with its own connection
        /// outside any caller transaction.
        /// </summary>
        private static int ObterIdSigma()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 IDSigma FROM ConexãoSigma WHERE ConexãoPadrão = 1", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first row is read; with no rows an exception states that no
                            // monitoring connection exists.
                            if (dr.HasRows && dr.Read())
                            {
                                return Convert.ToInt32(Funcoes.DbNull(dr, "IDSigma"));
                            }

                            throw new Exception("Não existem conexão de monitoramento na base de dados");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the description of the partition whose id equals codMonitoramento, or null when
        /// none matches.
        /// </summary>
        public string RetornaObsParticao(int empresa, string chave, string particao, int codMonitoramento)
        {
            try
            {
                // The token is used only to confirm the company is configured; the central data
                // itself comes from CentralSigma.
                var sigmaCloudClientHash = ConexaoSigma(empresa);
                if (string.IsNullOrEmpty(sigmaCloudClientHash))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                var dados = SigmaModels.CentralSigma.RetornaDadosCentralCloud(empresa, chave, particao);
                // The partitions array is converted to a list of dynamic objects so it can be
                // searched with Find; only the first match is used.
                var particaoFind = ((List<dynamic>)dados["partitions"].ToObject<List<dynamic>>()).Find(x => x.id == codMonitoramento);
                return particaoFind?.description;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
    }
}
