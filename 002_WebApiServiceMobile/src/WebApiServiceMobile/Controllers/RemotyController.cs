/*
 * Exposes Remoty operations on monitoring centrals over HTTP; each action passes its query values
 * to a static Remoty method and wraps the result. Three actions catch exceptions, log them through
 * LogHandler with the method and class name, and answer 500 with the message. The portal action
 * first refuses with 403 when Remoty.ConexaoRemoty returns a blank value for the monitoring
 * company.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class RemotyController : ApiController
    {
        [Authorize(Roles = "Service")]
        [HttpPut]
        public HttpResponseMessage BloquearDesbloquearCentral(
            int codOs, int empresaMonitoramento, bool bloqueia,
            int chave = 0, string particao = "", int tempoManutencao = 0)
        {
            try
            {
                // The result is serialized by JsonConvert first, so the body carries that JSON
                // text as a string value rather than the object itself. When omitted, chave,
                // particao and tempoManutencao are passed on as 0, "" and 0.
                return Request.CreateResponse(HttpStatusCode.OK,
                    JsonConvert.SerializeObject(Remoty.BloqueiaDesbloqueiaCentral(codOs, empresaMonitoramento,
                        bloqueia, chave, particao, tempoManutencao)));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Service, Portal")]
        [HttpGet]
        public HttpResponseMessage ListaEventosCentral(
            int idEquipamento, int empresaMonitoramento,
            DateTime? dtInicio = null, DateTime? dtFim = null)
        {
            try
            {
                // Null dtInicio and dtFim are passed through unchanged, so Remoty.ListaEventos
                // decides how an open range is treated.
                return Request.CreateResponse(HttpStatusCode.OK,
                    JsonConvert.SerializeObject(Remoty.ListaEventos(idEquipamento, empresaMonitoramento, dtInicio,
                        dtFim)));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Portal")]
        [HttpGet]
        [Route("api/portal/remoty/eventos")]
        public HttpResponseMessage RetornaListaEventos(int idEquipamento, int empresaMonitoramento,
            DateTime? dtInicio = null, DateTime? dtFim = null)
        {
            try
            {
                // This check runs before ListaEventosPortal, so no event query is made for a
                // company without a Remoty connection.
                if (string.IsNullOrWhiteSpace(Remoty.ConexaoRemoty(empresaMonitoramento)))
                    return Request.CreateResponse(HttpStatusCode.Forbidden,
                        "Cliente Remoty não configurado no Service.");

                var listaEvents =
                    Remoty.ListaEventosPortal(idEquipamento, empresaMonitoramento, dtInicio, dtFim);

                // As in the other actions, the list is serialized to JSON text before it goes into
                // the response.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(listaEvents));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
        

        [Authorize(Roles = "Service")]
        [Route("api/remoty/retornaDadosCentral")]
        [HttpGet]
        public int RetornaDadosCentral(int codOs, int empresaMonitoramento)
        {
            // There is no try/catch here, so exceptions reach the Web API pipeline instead of
            // LogHandler. The int from Remoty is returned as is.
            return Remoty.RetornaDadosCentral(codOs, empresaMonitoramento);
        }
    }
}
