/*
 * Handles authorized PUT and DELETE requests for OsProdutosRetirar records. Each action creates a
 * fresh model instance, calls its single-save, list-save or delete method with the request body,
 * and returns the result. Every action serializes that result to JSON itself and sends the text as
 * a string, so the response body is a JSON-encoded string that clients must decode twice.
 * Exceptions are written to the error log under the action and class name and are returned as a
 * 500 with the message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class OsProdutosRetirarController : ApiController
    {
        /// <summary>
        /// There is no HTTP-verb attribute here. Web API selects this action for PUT by its "Put"
        /// name prefix on the default route, while the list overload below is reached through its
        /// explicit gravaTodos route.
        /// </summary>
        [Authorize]
        public HttpResponseMessage Put([FromBody] OsProdutosRetirar produtoRetirar)
        {
            try
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, JsonConvert.SerializeObject(new OsProdutosRetirar().GravaProdutosRetirarOS(produtoRetirar)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }

        }
        [Authorize]
        [Route("api/OsProdutosRetirar/gravaTodos")]
        public HttpResponseMessage Put([FromBody] List<OsProdutosRetirar> produtoRetirar)
        {
            try
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, JsonConvert.SerializeObject(new OsProdutosRetirar().GravaListaProdutosRetirarOS(produtoRetirar)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }

        }
        [Authorize]
        public HttpResponseMessage Delete([FromBody] OsProdutosRetirar produtoRetirar)
        {
            try
            {
                var model = new OsProdutosRetirar();
                return Request.CreateResponse<string>(HttpStatusCode.OK, JsonConvert.SerializeObject(model.DeletarProdutosOS(produtoRetirar)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
