/*
 * Exposes HTTP endpoints, restricted to callers in the Service role, that list, delete and save
 * OSProblemas records, each delegating to a new OSProblemas instance. Only the save action catches
 * exceptions: it logs them and returns status 500 with the exception message. Listing and deleting
 * let errors reach the framework.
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
    public class OsProblemasController : ApiController
    {
        [Authorize(Roles = "Service")]
        public List<OSProblemas> GetOsProblemas(int planilha)
        {
            return new OSProblemas().ListaProblemasOS(planilha);
        }

        [Authorize(Roles = "Service")]
        [HttpDelete]
        public List<OSProblemas> DeleteProblemasOs(OSProblemas problema)
        {
            return new OSProblemas().deletarProblema(problema);
        }

        [Authorize(Roles = "Service")]
        [HttpPost]
        public HttpResponseMessage Post([FromBody] OSProblemas problema)
        {
            try
            {
                // No server-side stamping happens before saving; the posted object goes to
                // gravaProblemaOS as received.
                var modelit = new OSProblemas().gravaProblemaOS(problema);
                // The result is serialized to a JSON string first, and that string is the response
                // content.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(modelit));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
