/*
 * Exposes HTTP endpoints that create, update and close service orders and record atendimentos
 * through EvbetorOSService and AtendimentoEvbetor. Every action first checks the request with
 * CustomAuthProvider.CustomTokenValidator. If that check fails, the action returns 401 and does no
 * work. If it passes, the action delegates to the service and wraps the outcome in an anonymous
 * object with a response flag and a data field. Any exception raised inside an action is logged
 * with the method and class name and returned as a 500 carrying the exception.
 */
using System;
using System.Web.Http;
using System.Reflection;
using System.Net;
using WebApiServiceMobile.Handlers;
using System.Net.Http;
using WebApiServiceMobile.Providers;
using WebApiServiceMobile.Models.Evbetor;
using static WebApiServiceMobile.Models.Evbetor.EvbetorOSService;

namespace WebApiServiceMobile.Controllers.Evbetor
{
    public class OSEvbetorController : ApiController
    {

        [HttpGet]        
        [Route("evbetor/os/CreateIdOs")]
        public IHttpActionResult CreateIdOs(int codOs)
        {
            try
            {
                // The token check runs before any service call, so a rejected request never reads
                // or changes order data.
                if (CustomAuthProvider.CustomTokenValidator(Request))
                {
                    var te = EvbetorOSService.RetornaDadosOS(codOs);
                    // The order is loaded, created remotely and then given the returned id, in
                    // that sequence. SetPKEvbetor needs the id that CreateOSEvbetor produces, so
                    // these lines cannot be reordered.
                    string idOS = te.CreateOSEvbetor();
                    te.SetPKEvbetor(idOS);
                    return Ok(new { response = true, data = idOS });
                }

                // Unauthorized takes authentication challenges, so the 401 sends back the caller's
                // own Authorization header as its challenge value.
                return Unauthorized(new[] { Request.Headers.Authorization });
            }
            catch (Exception ex)
            {
                // Inside the catch, MethodBase.GetCurrentMethod() names this action and its
                // controller, which lets the log entry point at the failing endpoint.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return InternalServerError(ex);
            }
        }                  


        /// <summary>
        /// The route path ends in UpdateOSEvbetor although the method is UpdateOSService, and the
        /// next action has the opposite pairing. Clients must follow the route strings.
        /// </summary>
        [Route("evbetor/os/UpdateOSEvbetor")]
        [HttpPost]
        public IHttpActionResult UpdateOSService(string idOS, int codTecnico = 0, DateTime? dataAgendamento = null, string statusOS = "")
        {
            try
            {
                if (CustomAuthProvider.CustomTokenValidator(Request))
                {
                    var result = EvbetorOSService.UpdateOSService(idOS, codTecnico, dataAgendamento, statusOS);
                    // The service reports success with a null or empty string, and any other text
                    // is its error message. For example, a result of "" gives response true with
                    // the success text, while "Técnico inválido" gives response false with that
                    // text as data.
                    return Ok(new { response = string.IsNullOrEmpty(result), data = string.IsNullOrEmpty(result) ? "OS Atualizada com Sucesso!" : result });
                }

                return Unauthorized(new[] { Request.Headers.Authorization });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return InternalServerError(ex);
            }
        }


        [Route("evbetor/os/UpdateOSService")]
        [HttpPut]
        public IHttpActionResult UpdateOSEvbetor(int codOs)
        {
            try
            {
                if (CustomAuthProvider.CustomTokenValidator(Request))
                {
                    var te = EvbetorOSService.RetornaDadosOS(codOs);
                    // Loads the order by codOs and returns whatever UpdateOSEvbetor produces as
                    // data, with response fixed at true.
                    return Ok(new { response = true, data = te.UpdateOSEvbetor() });
                }

                return Unauthorized(new[] { Request.Headers.Authorization });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return InternalServerError(ex);
            }
        }


        [Route("evbetor/os/CloseOS")]
        [HttpPost]
        public IHttpActionResult CloseOSService([FromBody] EvbetorOSService.OSFechamento osFechamento)
        {
            try
            {
                if (CustomAuthProvider.CustomTokenValidator(Request))
                {
                    // Validation runs before the close, so anything it throws reaches the catch
                    // and becomes a 500 without the order being closed.
                    EvbetorOSService.ValidateParamsFechamento(osFechamento);
                    var result = EvbetorOSService.CloseOSService(osFechamento);
                    // The boolean from CloseOSService drives both the response flag and which of
                    // the two fixed messages is sent.
                    return Ok(new { response = result, data = result ? "Ordem de Serviço Fechada com Sucesso!" : "Erro ao Fechar Ordem de Serviço!" });
                }

                return Unauthorized(new[] { Request.Headers.Authorization });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return InternalServerError(ex);
            }
        }


        [Route("evbetor/atendimento/CreateAtendimento")]
        [HttpPost]
        public IHttpActionResult CreateAtendimento([FromBody]AtendimentoEvbetor atendimentoEvbetor)
        {
            try
            {
                if (CustomAuthProvider.CustomTokenValidator(Request))
                {
                    // The bound body is validated before insertion. If the body is missing,
                    // atendimentoEvbetor is null and this call throws into the catch.
                    atendimentoEvbetor.ValidateParams();
                    var result = atendimentoEvbetor.InsertAtendimento();
                    return Ok(new { response = result, data = result ? "Atendimento gravado com Sucesso!" : "Erro ao Gravar atendimento!" });
                }

                return Unauthorized(new [] { Request.Headers.Authorization });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return InternalServerError(ex);
            }
        }
    }
}
