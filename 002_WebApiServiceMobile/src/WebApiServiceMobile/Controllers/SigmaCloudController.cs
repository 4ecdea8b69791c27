/*
 * Blocks and unblocks a central in Sigma Cloud for a service order, lists its events, and reads or
 * saves installation data for an account, each through a static model method. Every action
 * serializes the model's result with JsonConvert before wrapping it in a 200 response. Any
 * exception is logged with the action and controller names and turned into a 500 whose body is the
 * exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels;

namespace WebApiServiceMobile.Controllers
{
    public class SigmaCloudController : ApiController
    {
        /// <summary>
        /// This three-argument form fixes supervisor to false; both overloads pass true as the
        /// final argument.
        /// </summary>
        [Authorize]
        [HttpGet]
        public HttpResponseMessage BloquearCentral(int codOs, string chave, string particao, int empresaSigma)
        {
            try
            {
                // SerializeObject turns the result into text first, and the response formatter
                // then writes that text as a string value, so a JSON client receives a quoted
                // string that must be parsed again.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(CentralSigma.BloqueiaCentralCloud(codOs, empresaSigma, chave, particao, false, true)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// This makes the same call as the overload above, except that the caller chooses the
        /// supervisor flag.
        /// </summary>
        [Authorize]
        [HttpGet]
        public HttpResponseMessage BloquearCentral(int codOs, string chave, string particao, int empresaSigma, bool supervisor)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(CentralSigma.BloqueiaCentralCloud(codOs, empresaSigma, chave, particao, supervisor, true)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Unblocking goes by service order and activity id rather than by chave and partition;
        /// empresaOs defaults to 0 when it is omitted from the query.
        /// </summary>
        [Authorize]
        [HttpPut]
        public HttpResponseMessage DesbloquearCentral(int codOs, int idActivity, int empresaOs = 0)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(CentralSigma.DesbloqueiaCentralCloud(codOs, idActivity, empresaOs)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Events are looked up by the same service-order and activity pair that DesbloquearCentral
        /// uses.
        /// </summary>
        [Authorize]
        [HttpGet]
        public HttpResponseMessage ListaEventosCentral(int codOs, int idActivity)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(EventoCentralSigma.ListaEventosCentralCloud(codOs, idActivity)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpGet]
        public HttpResponseMessage ListaDadosInstalacao(int accountId, int empresaSigma)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(DadosInstalacao.ListaDadosInstalacaoCloud(accountId, empresaSigma)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// dadosInstalacao comes from the body, and the account and company come from the query;
        /// unidade and tecnico are optional and default to 0 and empty text.
        /// </summary>
        [Authorize]
        [HttpPost]
        public HttpResponseMessage SalvaDadosInstalacao([FromBody] DadosInstalacao dadosInstalacao, int accountId, int empresaSigma, int unidade = 0, string tecnico = "")
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(DadosInstalacao.AtualizaDadosInstalacaoCloud(dadosInstalacao, accountId, empresaSigma, unidade, tecnico)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
