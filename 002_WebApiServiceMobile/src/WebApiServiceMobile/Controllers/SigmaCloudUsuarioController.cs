/*
 * Web API endpoints that read, create, update and delete the users of a central. Each action
 * builds a new SigmaCloudUsuario and forwards its parameters unchanged. Every action except
 * GetUsuario catches exceptions, logs the message with the action and class name, and returns 500
 * with that message. The PUT, POST and DELETE actions turn their result into JSON text with
 * JsonConvert before calling CreateResponse, so the content is that string, which the negotiated
 * formatter then writes.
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
    public class SigmaCloudUsuarioController : ApiController
    {
        /// <summary>
        /// There is no try/catch here, so any exception goes to Web API's default error handling.
        /// The value from listaUsuarioCentral is returned directly for the formatter to serialize.
        /// </summary>
        [HttpGet]
        [Authorize]
        public SigmaCloudUsuario GetUsuario(int codCentral, int empresaSigma)
        {
            var objSigmaCloudUsuario = new SigmaCloudUsuario();
            var lstSigmaCloudUsuarios = objSigmaCloudUsuario.listaUsuarioCentral(codCentral, empresaSigma);

            return lstSigmaCloudUsuarios;
        }
        
        /// <summary>
        /// This performs the same lookup as GetUsuario. It is limited to callers in the "Portal"
        /// role and is reached through the fixed attribute route. A failure becomes a 500 response
        /// instead of an unhandled exception.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/sigmacloud/lista-usuarios")]
        public HttpResponseMessage RetornaListaUsuarios(int codCentral, int empresaSigma)
        {
            try
            {
                var objSigmaCloudUsuario = new SigmaCloudUsuario();
                var lstSigmaCloudUsuarios = objSigmaCloudUsuario.listaUsuarioCentral(codCentral, empresaSigma);
                return this.Request.CreateResponse(HttpStatusCode.OK, lstSigmaCloudUsuarios);

            }
            catch (Exception e)
            {
                // GetCurrentMethod is called inside the catch, so the log names this action and
                // its controller.
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
            
        }

        /// <summary>
        /// When unidade, tecnico and contato are omitted from the query, they default to 0, "" and
        /// false before reaching atualizarUsuario.
        /// </summary>
        [HttpPut]
        [Authorize]
        public HttpResponseMessage PutUsuario([FromBody] SigmaCloudUsuario.Usuario usuario, int empresaSigma,  int centralId,
                                                  int unidade=0, string tecnico="", bool contato=false)
        {
            try
            {
                var objSigmaCloudUsuario = new SigmaCloudUsuario();
                var result = objSigmaCloudUsuario.atualizarUsuario(usuario, empresaSigma, centralId, unidade, tecnico, contato);

                return this.Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// This takes the same parameters and defaults as PutUsuario, but creates the user through
        /// gravarNovoUsuario.
        /// </summary>
        [HttpPost]
        [Authorize]
        public HttpResponseMessage PostUsuario([FromBody] SigmaCloudUsuario.Usuario usuario, int empresaSigma, int centralId, 
                                                int unidade = 0, string tecnico = "", bool contato = false)
        {
            try
            {
                var objSigmaCloudUsuario = new SigmaCloudUsuario();
                var result = objSigmaCloudUsuario.gravarNovoUsuario(usuario, empresaSigma, centralId, unidade, tecnico, contato);

                return this.Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// This overload sends deletarUsuario an empty Usuario, along with 0 for unidade and
        /// codCentral and "" for tecnico. empresaSigma goes first, ahead of usuarioId.
        /// </summary>
        [HttpDelete]
        [Authorize]
        [Obsolete]
        public HttpResponseMessage DeleteUsuario(int usuarioId, int empresaSigma)
        {
            try
            {
                var objSigmaCloudUsuario = new SigmaCloudUsuario();                
                var result = objSigmaCloudUsuario.deletarUsuario(empresaSigma, usuarioId, new SigmaCloudUsuario.Usuario(), 0, 0, "");

                return this.Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// Both DELETE actions are named DeleteUsuario. Web API picks between them by the query
        /// parameters present. unidade, codCentral and tecnico have no defaults, so all three must
        /// be supplied to reach this one.
        /// </summary>
        [HttpDelete]
        [Authorize]        
        public HttpResponseMessage DeleteUsuario([FromBody]SigmaCloudUsuario.Usuario usuario, int usuarioId, 
                                                 int empresaSigma, int unidade, int codCentral, string tecnico)
        {
            try
            {
                var objSigmaCloudUsuario = new SigmaCloudUsuario();
                // The argument order differs from the action's parameter order: empresaSigma comes
                // first, then usuarioId, with the body user third.
                var result = objSigmaCloudUsuario.deletarUsuario(empresaSigma, usuarioId, usuario, unidade, codCentral, tecnico);

                return this.Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(result));
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(e.Message));
            }
        }
    }
}
