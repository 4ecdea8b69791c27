/*
 * Handles mobile login, logoff, feedback flag, active-user check and app version check, each by
 * calling the matching static on the Login model. There are two login routes: the obsolete GET
 * takes everything in the query and sends an empty app version, while the v2 POST reads a
 * DadosLogin body. Both serialize the user object themselves and hand the text to CreateResponse
 * as a string. Errors in the login routes are logged and returned as 500 with the message, while
 * the remaining actions have no catch.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Login;
using static WebApiServiceMobile.Handlers.LogHandler;

namespace WebApiServiceMobile.Controllers
{
    public class LoginController : ApiController
    {
        [Authorize(Roles = "Service")]
        [HttpGet]
        [Obsolete]
        public async Task<HttpResponseMessage> GetLogin(string user, string password, string guiId, string idFcm, string idPacote = "", bool liberaDispositivo = false, int unidade = 0, int empresa = 0, bool sincronizandoUsuario = false)
        {
            WriteAlertLog($"GetLogin({user})", MethodBase.GetCurrentMethod().Name);
            try
            {
                //LoginData -> Toda classe de login
                var usuario = await Login.LoginUsuarioMobile(user, password, "", guiId, idFcm, idPacote, liberaDispositivo, unidade, empresa, sincronizandoUsuario, "");
                // The content is already JSON text, and the response formatter writes it as a
                // string value rather than as an object.
                return Request.CreateResponse(HttpStatusCode.OK, Newtonsoft.Json.JsonConvert.SerializeObject(usuario));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Service")]
        [HttpPost]
        [Route("api/v2/Login")]
        public async Task<HttpResponseMessage> EfetuarLogin([FromBody] DadosLogin loginData)
        {
            WriteAlertLog($"GetLogin()", MethodBase.GetCurrentMethod().Name);
            try
            {
                //LoginData -> Toda classe de login
                var usuario = await Login.LoginUsuarioMobile(loginData.user, loginData.password, "", loginData.guiId, loginData.idFcm, loginData.idPacote, loginData.liberaDispositivo, loginData.unidade, loginData.empresa, loginData.sincronizaUsuario, loginData.appVersion);

                return Request.CreateResponse(HttpStatusCode.OK, Newtonsoft.Json.JsonConvert.SerializeObject(usuario));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// codUsuario is bound from the body as a bare integer, and the remaining values come from
        /// the query string.
        /// </summary>
        [HttpPost]
        public bool PostLogoff([FromBody] int codUsuario, string idPacote = "", string myGuid = "", string appVersao = "", int unidade = 0)
        {
            WriteAlertLog($"PostLogoff({codUsuario})", MethodBase.GetCurrentMethod().Name);
            return Login.LogoffUsuarioMobile(codUsuario, idPacote, myGuid, appVersao, unidade);
        }

        [HttpPost]
        [Authorize(Roles = "Service")]
        [Route("api/AtualizaFeedback")]
        public bool atualizaFeedback(int codUsuario)
        {
            WriteAlertLog($"atualizaFeedback({codUsuario})", "Login");
            return Login.atualizaFeedback(codUsuario);
        }

        [HttpGet]
        [Authorize(Roles = "Service")]
        [Route("api/ValidaUsuarioAtivo")]
        public HttpResponseMessage validaUsuarioAtivo(int codUsuario)
        {
            WriteAlertLog($"validaUsuarioAtivo({codUsuario})", MethodBase.GetCurrentMethod().Name);
            var validacao = Login.ValidaUsuarioAtivo(codUsuario);

            // A null or empty result means the user is active and gives 200. Any text is treated
            // as the reason for refusal and returned with 500.
            return Request.CreateResponse(string.IsNullOrEmpty(validacao) ? HttpStatusCode.OK : HttpStatusCode.InternalServerError, validacao);
        }

        [HttpGet]
        [Authorize(Roles = "Service")]
        [Route("api/ValidaVersao")]
        public HttpResponseMessage validaVersao(string idPacote = "", string appVersion = "")
        {
            // The version is checked only when appVersion is given, so a call without it always
            // passes.
            if (!String.IsNullOrEmpty(appVersion))
            {
                if (Login.ValidaUsuarioVersao(idPacote, appVersion) == false)
                    return Request.CreateResponse(HttpStatusCode.OK, new ErroLogin("Atualização Pendente", "Há uma nova versão disponível do aplicativo.<br/>Atualize para a versão mais recente para ter acesso a novos recursos."));
            }

            // An empty string with the default status 200 signals that no update is pending.
            return Request.CreateResponse("");
        }
    }
}
