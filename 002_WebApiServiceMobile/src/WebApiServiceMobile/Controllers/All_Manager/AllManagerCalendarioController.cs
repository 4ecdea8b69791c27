/*
 * Exposes a GET endpoint that returns a user's calendar events, taken from
 * CalendarioAllManager.ObterEventos, as the response body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models.All_Manager;

namespace WebApiServiceMobile.Controllers.All_Manager
{
    public class AllManagerCalendarioController : ApiController
    {
        [Route("api/v3/AllManager/ObterEventos")]
        [HttpGet]
        public HttpResponseMessage ObterEventos(string usuario)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, CalendarioAllManager.ObterEventos(usuario));
            }
            catch (Exception ex)
            {
                // Any failure becomes a 400 carrying only the exception message; nothing is logged
                // here.
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
    }
}
