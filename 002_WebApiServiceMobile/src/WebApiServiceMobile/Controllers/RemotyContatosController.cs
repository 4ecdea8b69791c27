/*
 * Bridges Remoty contact data for monitored equipment, with each action scoped by
 * empresaMonitoramento. Most actions pass straight through to static RemotyContato methods and let
 * Web API serialize the returned list or flag, so their exceptions are not caught here. Only
 * RetornaListaContato first checks that Remoty.ConexaoRemoty yields a non-blank value for the
 * company, answering 403 otherwise. It also turns exceptions into logged 500 responses.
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
    public class RemotyContatosController : ApiController
    {

        /// <summary>
        /// The Roles list is comma-separated, so a caller in either the Service or the Portal role
        /// is admitted.
        /// </summary>
        [Authorize(Roles = "Service, Portal")]
        [Route("api/remoty/listaContato")]
        [HttpGet]
        public List<RemotyContato> listaContatoCentral(int idEquipamento, int empresaMonitoramento)
        {
            return RemotyContato.listarContato(idEquipamento, empresaMonitoramento);
        }

        /// <summary>
        /// Retorna a lista de contatos cadastrados de um equipamento
        /// </summary>
        /// <param name="idEquipamento">ID do equipamento</param>
        /// <param name="empresaMonitoramento">Informa a empresa que realiza o monitoramento</param>
        [Authorize(Roles = "Portal")]
        [Route("api/portal/remoty/lista-contatos")]
        [HttpGet]
        public HttpResponseMessage RetornaListaContato(int idEquipamento, int empresaMonitoramento)
        {
            try
            {
                // A null, empty or whitespace-only result from ConexaoRemoty means the company has
                // no Remoty setup, so no contact query is attempted.
                if (string.IsNullOrWhiteSpace(Remoty.ConexaoRemoty(empresaMonitoramento)))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Cliente Remoty não configurado no Service.");
                }
                else
                {
                    var result = RemotyContato.ListarContatosPortal(idEquipamento, empresaMonitoramento);
                    return Request.CreateResponse(HttpStatusCode.OK, result);
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        /// <summary>
        /// By Web API's default binding, the complex contato comes from the request body and the
        /// simple empresaMonitoramento comes from the query string.
        /// </summary>
        [Authorize(Roles = "Service")]
        [Route("api/remoty/atualizaContato")]
        [HttpPut]
        public bool atualizaContatoCentral(RemotyContato contato, int empresaMonitoramento)
        {
            return RemotyContato.atualizarContato(contato, empresaMonitoramento);
        }

        [Authorize(Roles = "Service")]
        [Route("api/remoty/adicionaContato")]
        [HttpPost]
        public List<RemotyContato> adicionaContatoCentral(RemotyContato contato, int idEquipamento, int empresaMonitoramento)
        {
            return RemotyContato.adicionarContato(contato, idEquipamento, empresaMonitoramento);
        }

        [Authorize(Roles = "Service")]
        [Route("api/remoty/listaGrupos")]
        [HttpGet]
        public List<RemotyContato.DeviceGroup> listaGruposContato(int empresaMonitoramento)
        {
            return RemotyContato.listarGruposDispositivo(empresaMonitoramento);
        }
    }
}
