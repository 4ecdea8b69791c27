/*
 * Asks a SoWill server, through an HTTP POST to its return_events.php, for one client's events
 * since a given moment, and returns the JSON array it answers without mapping it. The server
 * address and token come from the client record behind the SoWill identifier.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Net;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.SoWill
{
    /// <summary>
    /// Events of a SoWill panel, as the SoWill integration returns them.
    /// </summary>
    public class Eventos
    {
        /// <summary>
        /// Events received since the start of the maintenance (return_events.php), passed on as
        /// the service sends them.
        /// </summary>
        public static JArray ListarEventosCentral(SoWill.IdentificadorSoWill identificadorSoWill, DateTime inicioManutencao)
        {
            try
            {
                var credenciais = SoWill.RetornaDadosCliente(identificadorSoWill.CodInternoChave);

                // Sets TLS 1.2 on the process-wide ServicePointManager, which affects every later
                // HTTP connection of the application.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var cliente = new RestClient($"{credenciais.servidor}{SoWill.URL_ACTION}return_events.php");
                IRestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json");
                // datahora_inicial carries the start of maintenance as year-month-day
                // hours:minutes:seconds.
                request.AddJsonBody(new
                {
                    token = credenciais.token,
                    ClientID = identificadorSoWill.IdCliente,
                    datahora_inicial = inicioManutencao.ToString("yyyy-MM-dd HH:mm:ss")
                });
                IRestResponse response = cliente.Execute(request);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    dynamic resultado = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    // A non-200 answer throws the service's mensagem when the body has one,
                    // otherwise a text with the status code.
                    throw new Exception(resultado?.mensagem?.ToString() ?? $"SoWill retornou {response.StatusCode}");
                }

                return JArray.Parse(response.Content);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // throw; rethrows the same exception, keeping its type and stack trace.
                throw;
            }
        }
    }
}
