/*
 * Exposes HTTP endpoints that list, create, update and remove alarm-panel users for a client
 * through static operations on Models.V2.Moni. Every action copies the unidade, empresaMoni and
 * codCliente query values into a new Moni instance, which serves as the context argument for the
 * model call. The write actions first turn the JSON body into a UsuarioAlarme with
 * ConverteObjetoUsuario and pass an optional tecnico value. Results are serialized to a JSON
 * string before being wrapped in a 200 response, and failures are logged through LogHandler before
 * being reported.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Controllers
{
    public class MoniUsuarioController : ApiController
    {
        /// <summary>
        /// Plain Authorize requires an authenticated caller but no particular role, unlike the
        /// portal route below.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/moni/listaUsuarios")]
        public HttpResponseMessage listaUsuariosCentral(int unidade, int empresaMoni, int codCliente)
        {
            try
            {
                // The instance is only a holder for the three query values; a new one is built per
                // request, so no state is shared between calls.
                Models.V2.Moni moni = new Models.V2.Moni();

                moni.unidade = unidade;
                moni.empresaMoni = empresaMoni;
                moni.codCliente = codCliente;

                var retorno = Models.V2.Moni.ListaUsuarioAlarmeCentral(moni);

                // The result is serialized to text first, so content negotiation then formats that
                // text as a string value rather than as a structured object.
                return Request.CreateResponse(HttpStatusCode.OK, new JavaScriptSerializer().Serialize(retorno) /*string*/);
            }
            catch (Exception e)
            {
                // MethodBase supplies the action and controller names for the log entry, so the
                // call can be copied between actions unchanged.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Only the message survives the rethrow, so the caller gets the framework's error
                // response for an unhandled exception.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Same query contract as the route above, but restricted to callers in the Portal role and
        /// backed by BuscarUsuariosCentral.
        /// </summary>
        [Authorize(Roles = "Portal")]
        [HttpGet]
        [Route("api/portal/moni/lista-usuarios")]
        public HttpResponseMessage buscarUsuariosCentral(int unidade, int empresaMoni, int codCliente)
        {
            try
            {
                Models.V2.Moni moni = new Models.V2.Moni();

                moni.unidade = unidade;
                moni.empresaMoni = empresaMoni;
                moni.codCliente = codCliente;

                var retorno = Models.V2.Moni.BuscarUsuariosCentral(moni);

                return Request.CreateResponse(HttpStatusCode.OK, new JavaScriptSerializer().Serialize(retorno) /*string*/);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Unlike the other actions, failures here return a 500 whose body is the exception
                // message instead of rethrowing.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/moni/cadastraUsuario")]
        public HttpResponseMessage gravaUsuarioCentral([FromBody] JObject usuarioAlarme, int unidade, int empresaMoni, int codCliente, string tecnico = "")
        {
            try
            {
                Models.V2.Moni moni = new Models.V2.Moni();
                moni.unidade = unidade;
                moni.empresaMoni = empresaMoni;
                moni.codCliente = codCliente;

                // Shared by the create, update and remove actions, so the JSON body must have the
                // same shape for all three.
                Models.V2.Moni.UsuarioAlarme request = Models.V2.Moni.ConverteObjetoUsuario(usuarioAlarme);

                // Json.NET is used here, while the read routes use JavaScriptSerializer, so date
                // and property formatting may differ between them.
                string retorno = JsonConvert.SerializeObject(Models.V2.Moni.CadastraUsuarioAlarmeCentral(moni, request, tecnico));

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/moni/atualizaUsuario")]
        public HttpResponseMessage atualizaUsuarioCentral([FromBody] JObject usuarioAlarme, int unidade, int empresaMoni, int codCliente, string tecnico = "")
        {
            try
            {
                Models.V2.Moni moni = new Models.V2.Moni();
                moni.unidade = unidade;
                moni.empresaMoni = empresaMoni;
                moni.codCliente = codCliente;

                Models.V2.Moni.UsuarioAlarme request = Models.V2.Moni.ConverteObjetoUsuario(usuarioAlarme);

                string retorno = JsonConvert.SerializeObject(Models.V2.Moni.AtualizaUsuarioAlarmeCentral(moni, request, tecnico));

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        [Authorize]
        [HttpDelete]
        [Route("api/moni/removeUsuario")]
        public HttpResponseMessage removeUsuarioCentral([FromBody] JObject usuarioAlarme, int unidade, int empresaMoni, int codCliente, string tecnico = "")
        {
            try
            {
                Models.V2.Moni moni = new Models.V2.Moni();
                moni.unidade = unidade;
                moni.empresaMoni = empresaMoni;
                moni.codCliente = codCliente;

                Models.V2.Moni.UsuarioAlarme request = Models.V2.Moni.ConverteObjetoUsuario(usuarioAlarme);

                string retorno = JsonConvert.SerializeObject(Models.V2.Moni.RemoveUsuarioAlarmeCentral(moni, request, tecnico));

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Same log-then-rethrow handling as the create and update actions.
                throw new Exception(e.Message);
            }
        }
    }
}
