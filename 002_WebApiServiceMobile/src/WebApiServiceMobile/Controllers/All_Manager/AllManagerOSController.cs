/*
 * Web API endpoints for service orders: saving a new order, loading the lookup lists the order
 * form needs, and searching technicians. GravarOS fills server-side defaults before passing the
 * order to OrdemServico.GravarOs. The first two actions log failures through LogHandler and answer
 * 500 with the exception message. RetornaTecnicos lets exceptions propagate to the framework.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers.All_Manager
{
    public class AllManagerOSController : ApiController
    {
        [Route("api/v3/AllManagerOS/GravarOS")]
        [HttpPost]
        public HttpResponseMessage GravarOS(OrdemServico ordemServico)
        {
            try
            {
                // The server sets these opening fields and overrides whatever the client sent: no
                // travel notice, the server's local time, and status "A".
                ordemServico.avisoViagem = false;
                ordemServico.dataAbertura = DateTime.Now;
                ordemServico.status = "A";

                // A blank or whitespace priority defaults to "N"; a priority supplied by the
                // client is kept.
                if (string.IsNullOrWhiteSpace(ordemServico.prioridade))
                {
                    ordemServico.prioridade = "N";
                }

                // The value returned by GravarOs is sent back under the key codCliente.
                return Request.CreateResponse(HttpStatusCode.OK, new { codCliente = OrdemServico.GravarOs(ordemServico, true) });
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/v3/AllManagerOS/getdadoscadastroos")]
        [HttpGet]
        public HttpResponseMessage GetDadosCadastroOS(int unidade)
        {
            try
            {
                // The three lookups are gathered into one response, and only the defects list
                // depends on the unit. An exception in any of them fails the whole request.
                var result = new
                {
                    DefeitosOs = SupervisorOsCadastro.RetornaDefeitosOS(unidade),
                    OperacaoOs = SupervisorOsCadastro.RetornaOperacoes(),
                    OrigensOs = SupervisorOsCadastro.RetornaOrigens()
                };
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("api/v3/AllManagerOS/RetornaTecnicos")]
        [HttpGet]
        public HttpResponseMessage RetornaTecnicos(string filterValue)
        {
            try
            {
                // Each technician is projected to just codigo and nome, so no other fields of the
                // list entries are serialized.
                List<Object> tecnicos = Supervisor.ListaTecnicos(filterValue).Select(x => new { codigo = x.codCliente, nome = x.nome }).ToList<Object>();
                return Request.CreateResponse(HttpStatusCode.OK, tecnicos);
            }
            catch
            {
                // Rethrows with the original stack; the exception is not turned into a response
                // here.
                throw;
            }
        }
    }
}
