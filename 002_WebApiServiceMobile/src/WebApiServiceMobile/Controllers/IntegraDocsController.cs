/*
 * Serves a document found by its hash through IntegraDocs.ObterDocumentoAsync and returns it with
 * 200; any exception during the lookup is answered as 400 Bad Request carrying the exception
 * message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class IntegraDocsController : ApiController
    {
        [HttpGet]
        public async Task<HttpResponseMessage> ObterDocumento(string hash)
        {
            try
            {
                var documento = await IntegraDocs.ObterDocumentoAsync(hash);
                return Request.CreateResponse(HttpStatusCode.OK, documento);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
    }
}
