/*
 * Exposes account, maintenance, event and zone-history queries as authorized GET actions. Each
 * action passes its query-string arguments straight to a static Sentinela method and returns that
 * result. GetContas returns its list directly, so any exception there leaves through the Web API
 * pipeline. The other three actions wrap the call, log any failure, and answer 500 with the
 * exception message as the body.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class SentinelaController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<Sentinela> GetContas(int codCliente)
        {
            // There is no try block here, unlike the other actions, so failures in this lookup are
            // not written through LogHandler.
            return Sentinela.getContas(codCliente);
        }

        [Authorize]
        [HttpGet]
        public HttpResponseMessage contaManutencao(string idConta, int status)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, Sentinela.contaManutencao(idConta, status));
            }
            catch (Exception ex)
            {
                // Inside the catch, GetCurrentMethod gives this action's name and DeclaringType
                // gives the controller's, so the log entry reads, for example, contaManutencao in
                // SentinelaController.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public HttpResponseMessage getEventos(string idConta, DateTime dataAtual, bool mostrarTresDiasAnterior)
        {
            try
            {
                // dataAtual and mostrarTresDiasAnterior are forwarded unchanged; the date window
                // they select is worked out inside Sentinela.getEventos, not here.
                return Request.CreateResponse(HttpStatusCode.OK, Sentinela.getEventos(idConta, dataAtual, mostrarTresDiasAnterior));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public HttpResponseMessage getHistoricoPersonalizacaoZona(string idConta)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, Sentinela.getHistoricoPersonalizacaoZona(idConta));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
