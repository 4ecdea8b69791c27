/*
 * Serves delivery service orders to authenticated callers. One GET lists a technician's orders,
 * another returns one order by internal code and delivery sheet, and a POST records a delivery
 * authorization. Both GETs return the OSOrdemServico data from OsEntregas unchanged, and only the
 * POST catches exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.OsEntregas;

namespace WebApiServiceMobile.Controllers
{
    public class OsEntregasController : ApiController
    {
        [HttpGet]
        [Authorize]
        [Route("api/OssEntregas")]
        public HttpResponseMessage GetOssEntregas(int codTecnico)
        {
            // There is no try/catch here, so any exception goes to Web API's own error handling.
            List<Models.OSOrdemServico> listaRegistro = Models.V2.OsEntregas.RetornaOssEntregas(codTecnico);

            return Request.CreateResponse(HttpStatusCode.OK, listaRegistro);
        }

        [HttpGet]
        [Authorize]
        [Route("api/OsEntregas")]
        public HttpResponseMessage GetOsEntregas(int codInternoOs, int planilhaEntrega)
        {
            Models.OSOrdemServico ordemServico = Models.V2.OsEntregas.RetornaOsEntregas(codInternoOs, planilhaEntrega);

            return Request.CreateResponse(HttpStatusCode.OK, ordemServico);
        }

        [HttpPost]
        [Authorize]
        [Route("api/OsEntregasAutorizacao")]
        public HttpResponseMessage PostOsEntregasAutorizacao([FromBody]OsEntregasAutorizado osEntregasAutorizado)
        {
            try
            {
                Models.V2.OsEntregas.GravaOsEntregasAutorizacao(osEntregasAutorizado);
                // Success is reported as a bare true, and any exception from
                // GravaOsEntregasAutorizacao becomes a 500 with its message.
                return Request.CreateResponse(HttpStatusCode.OK, true);
            }
            catch (Exception error)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, error.Message);
            }
        }
    }
}
