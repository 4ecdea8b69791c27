/*
 * Handles SoWill central requests: resolving a key and partition into an identifier, listing a
 * central's events and listing a client's keys. Each action writes an alert log with its inputs
 * before calling the SoWill model. Any exception is logged with the method and class name and
 * returned as a 500 with its message. The two identifier actions chain two calls:
 * SoWill.RetornaCodChave turns empresaMonitoramento, chave and particao into a key code, which
 * SoWill.RetornaIdentificadorSoWill then resolves.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SoWill;
using static WebApiServiceMobile.Models.V2.SoWill.SoWill;

namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Controller de todos os apontamentos do SoWill
    /// </summary>
    public class SoWillController : ApiController
    {
        /// <summary>
        /// Bloquear central SoWill
        /// </summary>
        [Authorize(Roles = "Service")]
        [Route("api/soWill/bloqueiaCentral")]
        [HttpPut]
        public HttpResponseMessage BloquearCentral(int empresaMonitoramento, string chave, string particao)
        {
            try
            {
                // The log is written before the SoWill calls, so the request is recorded even when
                // resolution fails.
                LogHandler.WriteAlertLog($"BloquearCentral({empresaMonitoramento}/{chave}-{particao})", MethodBase.GetCurrentMethod().Name);

                // This is the same chain as RetornaDadosSowill. The only difference is the flag
                // passed to RetornaIdentificadorSoWill: true here, false there.
                return Request.CreateResponse(HttpStatusCode.OK, SoWill.RetornaIdentificadorSoWill(SoWill.RetornaCodChave(empresaMonitoramento, chave, particao), true));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Retornando dados da SoWill
        /// </summary>
        [Authorize(Roles = "Portal")]
        [Route("api/sowill/dados")]    
        [HttpGet]
        public HttpResponseMessage RetornaDadosSowill(int empresaMonitoramento, string chave, string particao)
        {
            try
            {
                LogHandler.WriteAlertLog($"ListaDadosSoWill({empresaMonitoramento}/{chave}-{particao})", MethodBase.GetCurrentMethod().Name);

                // Passing false is the only thing that separates this result from
                // BloquearCentral's.
                return Request.CreateResponse(HttpStatusCode.OK, SoWill.RetornaIdentificadorSoWill(SoWill.RetornaCodChave(empresaMonitoramento, chave, particao), false));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }


        /// <summary>
        /// Lista os eventos de uma central a partir do início da manutenção
        /// </summary>
        [Authorize(Roles = "Service, Portal")]
        [Route("api/soWill/listaEventos")]
        [HttpPost]
        public HttpResponseMessage ListarEventos([FromBody] IdentificadorSoWill identificadorSoWill, DateTime dateTimeInicioManutencao)
        {
            try
            {
                // identificadorSoWill comes from the body and dateTimeInicioManutencao from the
                // query string. If the body is missing, identificadorSoWill is null, this log line
                // throws, and the catch answers 500.
                LogHandler.WriteAlertLog($"ListaEventos({identificadorSoWill.IdCliente} - {identificadorSoWill.CodInternoChave} - {dateTimeInicioManutencao})", MethodBase.GetCurrentMethod().Name);

                // The start date is handed to Eventos.ListarEventosCentral as is; no range check
                // is made here.
                return Request.CreateResponse(HttpStatusCode.OK, Eventos.ListarEventosCentral(identificadorSoWill, dateTimeInicioManutencao));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// Lista as chaves pertencentes a um cliente
        /// </summary>
        [Authorize(Roles = "Service, Portal")]
        [Route("api/soWill/listaChavesCliente")]
        [HttpGet]
        public HttpResponseMessage ListarChavesCliente(int codCliente, int unidade)
        {
            try
            {
                LogHandler.WriteAlertLog($"ListaEventos({codCliente} - {unidade})", MethodBase.GetCurrentMethod().Name);

                // codCliente and unidade go straight to SoWill.ListarChavesCliente, and its result
                // becomes the body of a 200.
                return Request.CreateResponse(HttpStatusCode.OK, SoWill.ListarChavesCliente(codCliente, unidade));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

    }
}
