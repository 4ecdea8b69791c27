/*
 * Lists and updates the sectors of a Remoty central through static RemotySetor methods. The two
 * actions open to both Service and Portal return the model's result directly and do not catch
 * errors. The portal listing first requires a non-blank Remoty.ConexaoRemoty for the company and
 * answers 403 otherwise; it logs failures before returning 500.
 */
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
    public class RemotySetoresController : ApiController
    {
        [Authorize(Roles = "Service, Portal")]
        [HttpGet]
        [Route("api/remoty/listaSetores")]
        public List<RemotySetor> ListaSetoresCentral(int idEquipamento, int empresaMonitoramento)
        {
            // Exceptions from listarSetores are not caught here and reach the Web API pipeline.
            return RemotySetor.listarSetores(idEquipamento, empresaMonitoramento);
        }

        [Authorize(Roles = "Portal")]
        [HttpGet]
        [Route("api/portal/remoty/lista-setores")]
        public HttpResponseMessage GetSetores(int idEquipamento, int empresaMonitoramento)
        {
            try
            {
                // This runs before the listing, so an unconfigured company gets 403 without any
                // sector query.
                if (string.IsNullOrWhiteSpace(Remoty.ConexaoRemoty(empresaMonitoramento)))
                    return Request.CreateResponse(HttpStatusCode.Forbidden,
                        "Cliente Remoty não configurado no Service.");

                var listaProdutos = RemotySetor.ListarSetoresPortal(idEquipamento, empresaMonitoramento);

                // Unlike RemotyController, the list goes into the response as an object, not as
                // pre-serialized JSON text.
                return Request.CreateResponse(HttpStatusCode.OK, listaProdutos);
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message,
                    MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/remoty/atualizaSetores")]
        [HttpPut]
        public bool AtualizaSetorCentral(string nomeSetor, int idEquipamento, int empresaMonitoramento, bool ativo)
        {
            // All four values are passed through as received, and the bool from atualizarSetor is
            // returned unchanged. Errors are not caught.
            return RemotySetor.atualizarSetor(nomeSetor, idEquipamento, empresaMonitoramento, ativo);
        }
    }
}
