/*
 * Authorized HTTP endpoints for the services on a planilha: list them, look up a service price,
 * delete one and save one. Each action either builds a new OSServicos or uses the one bound from
 * the request body, then delegates to it, so the controller keeps no state between calls. Both
 * save paths send the model's result to the client as a JSON-serialized string with a 200 status.
 * On any exception they log the method and class names through LogHandler and return a 500 whose
 * body is the exception message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using WebApiServiceMobile.Handlers;
using System.Reflection;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;

namespace WebApiServiceMobile.Controllers
{
    public class OsServicosController : ApiController
    {   
        [Authorize]
        public List<OSServicos> GetOsServicos(int planilha)
        {
            OSServicos os = new OSServicos();

            return os.ListaServicosOS(planilha);            
        }

        [Authorize]
        public double GetOsServicoPreco(int codigo)
        {
            OSServicos os = new OSServicos();

            return os.BuscaPrecoServico(codigo);
            
        }

        [Authorize]
        public List<OSServicos> DeleteServicoOs([FromBody]  OSServicos servico)
        {            
            // The bound body runs the delete on itself, and the list it returns goes back to the
            // client unchanged.
            return servico.DeletarServicosOS();
            
        }

        [Authorize]
        [HttpPost]
        public HttpResponseMessage Post([FromBody]OSServicos servico)
        {
            try
            {
                // JsonConvert serializes the result before CreateResponse, so the body carries
                // that JSON text as a string value, not the object graph.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(servico.GravaServicosOS()));
            }
            catch (Exception ex)
            {
                // GetCurrentMethod is evaluated inside the catch, so the log records this action's
                // name and the controller's type name.
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/OSServicos/GravarServicoKm")]
        public HttpResponseMessage GravaServicoKm(int codServico, int unidade, long planilha, double quantidade)
        {

            try
            {
                // Only element [0] of the lookup is used, so a codServico/unidade pair with no
                // match throws and ends in the catch below as a 500.
                var servico = Orcamentos.buscaServico($@"CodServiço = {codServico} And Unidade= {unidade}")[0];
                var servicoOs = OSServicos.ConvertOrcamentoServicoToOSServico(servico);
                // The calculation runs on the converted object before the save, so what gets saved
                // has been through CalculaServico with this planilha and quantidade.
                servicoOs.CalculaServico(planilha, quantidade);
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(servicoOs.GravaServicosOS()));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
    
}
