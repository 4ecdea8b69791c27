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
                string message = $"O técnico {tecnico} registrou um atendimento de supervisão na OS número {numOS}.";
                return EnviarOneSignal(codVendedor, "Atendimento de Supervisão", "\"" + message + "\"",
                    "{\"TAG\":\"ATENDIMENTO_SUPERVISOR\", \"codInternoAtendimento\": " + idAtendimento + "}");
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
                string message = Newtonsoft.Json.JsonConvert.ToString($"O técnico {os.nomeTecnico} relatou um problema na OS número {os.ordem}: {problema.pendencia}");
                return EnviarOneSignal(os.codSupervisor, "Problema na OS", message,
                    "{\"TAG\":\"RELATO_PROBLEMA\", \"planilha\": " + problema.planilha + "}");
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return false;
            }
        }

        /// <summary>
        /// Sends one notice to the enabled device of the employee's user; false when he has none.
        /// <paramref name="conteudo"/> and <paramref name="dados"/> are JSON (a string and an object).
        /// </summary>
        private static bool EnviarOneSignal(int funcionario, string titulo, string conteudo, string dados)
        {
            int idUsuario = Convert.ToInt32(Funcoes.Pesquisa("IDUsuário", "Senhas", $"Funcionário={funcionario}", false));
            string playerId = Funcoes.Pesquisa("idFcm", "DispositivosMobile", $"IdUsuário={idUsuario} and Habilitado = 1", false)?.ToString();
            if (string.IsNullOrEmpty(playerId))
                return false;

            HttpWebRequest request = WebRequest.Create("https://onesignal.com/api/v1/notifications") as HttpWebRequest;
            request.KeepAlive = true;
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("authorization", "Basic <ONESIGNAL_REST_API_KEY>");
            string appId = "<ONESIGNAL_APP_ID>";

            byte[] byteArray = Encoding.UTF8.GetBytes("{\"app_id\": \"" + appId + "\"," + "\"headings\": {\"en\": \"" + titulo + "\",\"pt\": \"" + titulo + "\"}," +
                    "\"contents\": {\"en\": " + conteudo + ",\"pt\": " + conteudo + "}," +
                    "\"include_player_ids\": [\"" + playerId + "\"]," +
                    "\"data\": " + dados + "}");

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
    }
}
