/*
 * Provides two attribute-routed v3 endpoints: one returns the TiposAtendimentoSAC list and the
 * other stores a Reclamacoes record. Each wraps its model call in a try block that turns any
 * exception into a 500 response whose body is the exception message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models.All_Manager;

namespace WebApiServiceMobile.Controllers
{
    public class AllManagerSACController : ApiController
    {
        [Route("api/v3/AllManagerSAC/tipos")]
        [HttpGet]
        public HttpResponseMessage RetornaTipoSAC()
        {
            try
            {
                return Request.CreateResponse<List<TiposAtendimentoSAC>>(HttpStatusCode.OK, TiposAtendimentoSAC.GetTiposAtendimentos());
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/v3/AllManagerSAC")]
        [HttpPost]
        public HttpResponseMessage InsereSAC([FromBody]Reclamacoes input)
        {
            try
            {
                // The reclamante comes from the same body and is passed alongside it. The value
                // returned by gravarReclamacao is wrapped in an anonymous object, so the JSON body
                // is { codInterno: ... }. A null body throws on input.reclamante and comes back as
                // a 500.
                return Request.CreateResponse(HttpStatusCode.OK, new { codInterno = Reclamacoes.gravarReclamacao(input, input.reclamante) });
            }
            catch (Exception ex)
            {
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
