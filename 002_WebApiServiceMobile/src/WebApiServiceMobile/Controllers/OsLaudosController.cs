/*
 * Exposes authenticated HTTP endpoints that list, save and delete OSLaudos records, each
 * delegating to a new OSLaudos instance. Only the save path catches exceptions: it logs them and
 * answers 500 with the message, while failures in listing or deleting propagate to the framework.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class OsLaudosController : ApiController
    {
        [Authorize]
        public List<OSLaudos> Get(int planilha)
        {
            return new OSLaudos().listaLaudosPendentes(planilha);
        }

        [Authorize]
        public HttpResponseMessage GravarLaudo([FromBody] OSLaudos laudo)
        {
            try
            {
                // dataLaudo is overwritten with server local time only when codInterno is 0;
                // otherwise the date sent by the client is kept.
                if (laudo.codInterno == 0)
                    laudo.dataLaudo = DateTime.Now;

                var modelit = new OSLaudos().gravaLaudo(laudo);
                // The saved model is serialized to a JSON string here, and that string becomes the
                // response content.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(modelit));
            }
            catch (Exception ex)
            {
                // Logs the method name and declaring class name with the exception message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }

        }

        [Authorize]
        public List<OSLaudos> Delete([FromBody] OSLaudos laudo)
        {
            return new OSLaudos().deletarLaudo(laudo);
        }
    }
}
