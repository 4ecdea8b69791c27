using System;
using System.IO;
using System.Net;
using System.Text;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Push notices to the devices of the app users (OneSignal, player id from DispositivosMobile).
    /// </summary>
    public class Notificacao
    {
        /// <summary>
        /// Tells the salesperson that a supervisor recorded a visit on one of his orders. A failed
        /// send is only logged.
        /// </summary>
        public bool enviaNotificacaoVendedorAtendimentoSupervisor(string tecnico, long numOS, int codVendedor, long idAtendimento)
        {
            try
            {
                int idUsuario = Convert.ToInt32(Funcoes.Pesquisa("IDUsuário", "Senhas", $"Funcionário={codVendedor}", false));
                string playerId = Funcoes.Pesquisa("idFcm", "DispositivosMobile", $"IdUsuário={idUsuario} and Habilitado = 1", false)?.ToString();
                if (string.IsNullOrEmpty(playerId))
                    return false;

                HttpWebRequest request = WebRequest.Create("https://onesignal.com/api/v1/notifications") as HttpWebRequest;
                request.KeepAlive = true;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("authorization", "Basic <ONESIGNAL_REST_API_KEY>");
                string appId = "<ONESIGNAL_APP_ID>";

                string message = $"O técnico {tecnico} registrou um atendimento de supervisão na OS número {numOS}.";
                byte[] byteArray = Encoding.UTF8.GetBytes("{\"app_id\": \"" + appId + "\"," + "\"headings\": {\"en\": \"Atendimento de Supervisão\",\"pt\": \"Atendimento de Supervisão\"}," +
                        "\"contents\": {\"en\": \"" + message + "\",\"pt\": \"" + message + "\"}," +
                        "\"include_player_ids\": [\"" + playerId + "\"]," +
                        "\"data\": {\"TAG\":\"ATENDIMENTO_SUPERVISOR\", \"codInternoAtendimento\": " + idAtendimento + "}}");

                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
                using (HttpWebResponse httpResponse = request.GetResponse() as HttpWebResponse)
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    streamReader.ReadToEnd();
                }
                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return false;
            }
        }

        /// <summary>
        /// Tells the order's supervisor (Getec) that the technician reported a problem that holds the
        /// order. A failed send is only logged.
        /// </summary>
        public bool enviaNotificacaoRelatoProblema(OSProblemas problema, OsOrdemServico os)
        {
            try
            {
                int idUsuario = Convert.ToInt32(Funcoes.Pesquisa("IDUsuário", "Senhas", $"Funcionário={os.codSupervisor}", false));
                string playerId = Funcoes.Pesquisa("idFcm", "DispositivosMobile", $"IdUsuário={idUsuario} and Habilitado = 1", false)?.ToString();
                if (string.IsNullOrEmpty(playerId))
                    return false;

                HttpWebRequest request = WebRequest.Create("https://onesignal.com/api/v1/notifications") as HttpWebRequest;
                request.KeepAlive = true;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("authorization", "Basic <ONESIGNAL_REST_API_KEY>");
                string appId = "<ONESIGNAL_APP_ID>";

                string message = Newtonsoft.Json.JsonConvert.ToString($"O técnico {os.nomeTecnico} relatou um problema na OS número {os.ordem}: {problema.pendencia}");
                byte[] byteArray = Encoding.UTF8.GetBytes("{\"app_id\": \"" + appId + "\"," + "\"headings\": {\"en\": \"Problema na OS\",\"pt\": \"Problema na OS\"}," +
                        "\"contents\": {\"en\": " + message + ",\"pt\": " + message + "}," +
                        "\"include_player_ids\": [\"" + playerId + "\"]," +
                        "\"data\": {\"TAG\":\"RELATO_PROBLEMA\", \"planilha\": " + problema.planilha + "}}");

                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }
                using (HttpWebResponse httpResponse = request.GetResponse() as HttpWebResponse)
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    streamReader.ReadToEnd();
                }
                return true;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return false;
            }
        }
    }
}
