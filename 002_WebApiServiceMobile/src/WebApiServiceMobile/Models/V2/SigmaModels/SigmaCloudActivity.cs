/*
 * Updates and pauses activities of service orders in the SigmaCloud REST service when a mobile
 * service order is finished. pausaAtividadeSigmaCloud reads the order's first activity and copies
 * its fields into a new SigmaCloudActivity. It translates the local cause and solution into
 * SigmaCloud codes through a lookup in the caller's open transaction. It then sends the activity
 * with RefreshActivity and pauses it with PauseActivity. VerificarAtividade instead finds a
 * technician's activities and pauses the first one. RefreshActivity logs and swallows its errors,
 * while the other methods log and rethrow, so a failed update does not stop the pause.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;
using Newtonsoft.Json;
using RestSharp;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;
using System.Diagnostics;
using System.Net;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    /// <summary>
    /// The public fields are the JSON body of the PUT sent by RefreshActivity; int fields left
    /// unset go out as 0.
    /// </summary>
    public class SigmaCloudActivity : SigmaCloudRequest
    {
        public int id;
        public int requesterId;
        public string arrivalDate;
        public string departureDate;
        public int personExecutantId;
        public string schedule;
        public string clientComments;
        public int defectId;
        public int defectCauseId;
        public int defectSolutionId;
        /// <summary>
        /// Resolves the SigmaCloud order id from codOs, then PUTs the activity; any non-OK status
        /// or exception is only logged with the OS number, so callers get no signal of failure.
        /// </summary>
        public static void RefreshActivity(object activity, string sigmaCloudClientHash, int codOs, int codActivity)
        {
            try
            {
                IRestResponse response = PUTRequest($"v1/serviceOrders/{SigmaCloud.ObterIdOsSigma(sigmaCloudClientHash, codOs)}/activities/{codActivity}", url: sigmaCloudClientHash, body: activity);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Expects an error body with status and message fields; a body that is not
                    // JSON makes deserialization throw, which lands in the same log.
                    dynamic content = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    throw new Exception("O servidor SigmaCloud retornou o erro: " + content.status + " - " + content.message);
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message + "  - OS: " + codOs, MethodBase.GetCurrentMethod().DeclaringType.Name);
            }
        }
        /// <summary>
        /// Returns true on OK, and also when the server answers with the illegal-status-change key,
        /// treating that refusal as success; other failures are logged and rethrown as a new
        /// Exception carrying only the message.
        /// </summary>
        public static bool PauseActivity(int codActivity, string reasonPause, int codOs, string hash)
        {
            try
            {
                string url = SigmaCloud.URL + "v1/serviceOrders/" + codOs + "/activities/" + codActivity + "/pause";

                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", hash);
                request.AddHeader("Content-Type", "application/json");

                // The reason id is always 0; only the free-text reason is sent.
                request.AddJsonBody(new { reasonId = 0, reasonComments = reasonPause });
                IRestResponse response = client.Execute(request);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    dynamic result = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    if (result.messageKey == "service_order_activity_illegal_status_change")
                        return true;
                    string Content = Convert.ToString(result.message);
                    throw new Exception("Não foi possível colocar o atendimento da atividade em pausa " + Content);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// conn and trans are used only for the cause and solution lookups, so those reads see the
        /// caller's uncommitted changes.
        /// </summary>
        public static bool pausaAtividadeSigmaCloud(int codOsSigma, OSAtendimentos os, int empresaOs, SqlConnection conn, SqlTransaction trans)
        {
            try
            {
                string conexaoSigma = SigmaCloud.ConexaoSigma(empresaOs);
                if (string.IsNullOrEmpty(conexaoSigma))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                dynamic detalhesOsSigmaCloud = SigmaCloud.DetalhesOSSigma(conexaoSigma, codOs: codOsSigma);
                // Only the first activity of the order is updated and paused.
                dynamic atividade = detalhesOsSigmaCloud.activities[0];
                if (atividade != null)
                {
                    SigmaCloudActivity activityMobile = new SigmaCloudActivity();
                    // Dates are rewritten in a fixed pattern ending in a literal Z; an absent
                    // arrival or departure date stays null.
                    if (atividade.arrivalDate != null)
                        activityMobile.arrivalDate = Convert.ToDateTime(atividade.arrivalDate).ToString("yyyy-MM-ddTHH:mm:ssZ");
                    activityMobile.clientComments = atividade.clientComments;
                    // Null numeric fields from the response become 0.
                    activityMobile.defectId = atividade.defectId == null ? 0 : atividade.defectId;
                    activityMobile.departureDate = atividade.departureDate == null ? atividade.departureDate : Convert.ToDateTime(atividade.departureDate).ToString("yyyy-MM-ddTHH:mm:ssZ");
                    activityMobile.personExecutantId = atividade.personExecutantId == null ? 0 : atividade.personExecutantId;
                    activityMobile.requesterId = atividade.requesterId == null ? 0 : atividade.requesterId;
                    activityMobile.schedule = atividade.schedule;
                    activityMobile.id = atividade.id == null ? 0 : atividade.id;

                    // Single quotes are doubled so the description fits inside the quoted literal
                    // of the filter, e.g. can't becomes can''t; a null value becomes an empty
                    // string.
                    string codCausa = (Convert.ToString(os.codCausa) ?? "").Replace("'", "''");
                    string codSolucao = (Convert.ToString(os.codSolucao) ?? "").Replace("'", "''");
                    int codEntidadeSigmaCloud = Convert.ToInt32(Funcoes.Pesquisa("CodSigma", "EntidadesSigma", "Entidade='A' And DescricaoSigma='" + codCausa + "'", conn, trans));
                    int codSolucaoSigmaCloud = Convert.ToInt32(Funcoes.Pesquisa("CodSigma", "EntidadesSigma", "Entidade='S' And DescricaoSigma='" + codSolucao + "'", conn, trans));

                    // A code replaces the default only when the lookup yields a positive value;
                    // otherwise defectCauseId and defectSolutionId stay 0.
                    if (codEntidadeSigmaCloud > 0)
                        activityMobile.defectCauseId = codEntidadeSigmaCloud;

                    if (codSolucaoSigmaCloud > 0)
                        activityMobile.defectSolutionId = codSolucaoSigmaCloud;

                    // The update must precede the pause; since RefreshActivity swallows its
                    // errors, the pause is attempted even if the update failed.
                    RefreshActivity(activityMobile, conexaoSigma, codOsSigma, activityMobile.id);
                    PauseActivity(activityMobile.id, "Finalizou Atendimento da OS - OS Mobile", codOsSigma, conexaoSigma);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The rethrown message has the exception's Source appended after a dash.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        /// <summary>
        /// Binds only three properties of each activity in the JSON list; other properties are
        /// ignored during deserialization.
        /// </summary>
        struct AtividadeTecnico
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("serviceOrderNumber")]
            public int OsOrdemSigma { get; set; }

            [JsonProperty("serviceOrderId")]
            public int OsIdSigma { get; set; }
        }

        /// <summary>
        /// Queries the technician's activities filtered by status 11 and pauses the first one
        /// found; throws on a non-OK answer or an empty list, otherwise returns PauseActivity's
        /// result.
        /// </summary>
        internal static bool VerificarAtividade(int idTecnicoSigma, string sigmaCloudClientHash)
        {

            IRestResponse response = SigmaCloudRequest.GETRequest($"v1/serviceOrders/activities?technicianId={idTecnicoSigma}&status=11", url: sigmaCloudClientHash);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                LogHandler.WriteAlertLog($" Obter ativdade -> Técnico {idTecnicoSigma} - {response.Content}"
                    , MethodBase.GetCurrentMethod().Name);
                System.Diagnostics.Trace.WriteLine($"{DateTime.Now} Obter ativdade -> Técnico {idTecnicoSigma}" + response.Content);
                throw new Exception("Técnico não foi possível comunicar com o servidor da Segware.");
            }

            List<AtividadeTecnico> atividade = JsonConvert.DeserializeObject<List<AtividadeTecnico>>(response.Content);
            if (atividade.Count.Equals(0))
            {
                throw new Exception("Não foi possível encontrar a atividade do técnico na base de dados do Sigma.");
            }

            // The activity's serviceOrderId fills the order segment of the pause URL.
            return PauseActivity(atividade[0].Id, "Finalizou Atendimento da OS - OS Mobile *", atividade[0].OsIdSigma, sigmaCloudClientHash);
        }
    }
}
