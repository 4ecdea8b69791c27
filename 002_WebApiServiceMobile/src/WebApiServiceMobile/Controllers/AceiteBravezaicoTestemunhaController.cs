/*
 * Takes a POST whose body binds to AceiteDigitalTestemunha and whose aceiteAceito flag comes from
 * the query string, then awaits GravarRespostaAceiteAsync with both. The result comes back as 200;
 * any exception is logged and returned as 500.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class AceiteBravezaicoTestemunhaController : ApiController
    {
        [HttpPost]
        public async Task<HttpResponseMessage> GravaResposta([FromBody] AceiteDigitalTestemunha aceite, bool aceiteAceito)
        {
            try
            {
                var ctx = ControllerContext.Request;
                var resp = await AceiteDigitalTestemunha.GravarRespostaAceiteAsync(aceite, aceiteAceito);
                return ctx.CreateResponse(HttpStatusCode.OK, resp);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message,
                        MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The exception message becomes the 500 body, so the client sees the raw error
                // text.
                return ControllerContext.Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
    }
}
