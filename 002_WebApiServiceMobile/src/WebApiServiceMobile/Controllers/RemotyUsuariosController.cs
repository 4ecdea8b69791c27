/*
 * Lists and updates the users of a Remoty central through static RemotyUsuario methods, following
 * the same pattern as the sector endpoints. The Service/Portal actions return the model's result
 * directly and do not catch errors. The portal listing first needs a non-blank
 * Remoty.ConexaoRemoty for the company, answers 403 without one, and logs failures before a 500.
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
    public class RemotyUsuariosController : ApiController
    {
        [Authorize(Roles = "Service, Portal")]
        [HttpGet]
        [Route("api/remoty/listaUsuarios")]
        public List<RemotyUsuario> ListaUsuariosCentral(int idEquipamento, int empresaMonitoramento)
        {
            // Exceptions from listarUsuarios are not caught here and reach the Web API pipeline.
            return RemotyUsuario.listarUsuarios(idEquipamento, empresaMonitoramento);
        }

        [Authorize(Roles = "Portal")]
        [HttpGet]
        [Route("api/portal/remoty/lista-usuarios")]
        public HttpResponseMessage RetornaListaUsuarios(int idEquipamento, int empresaMonitoramento)
        {
            try
            {
                // This check comes before the user query, so an unconfigured company is refused
                // without touching RemotyUsuario.
                if (string.IsNullOrWhiteSpace(Remoty.ConexaoRemoty(empresaMonitoramento)))
                    return Request.CreateResponse(HttpStatusCode.Forbidden,
                        "Cliente Remoty não configurado no Service.");

                var listaProdutos = RemotyUsuario.ListarUsuariosPortal(idEquipamento, empresaMonitoramento);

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
        [HttpPut]
        [Route("api/remoty/atualizaUsuario")]
        public bool AtualizaUsuarioCentral(string usuario, int idUsuario, int empresaMonitoramento)
        {
            // This takes idUsuario rather than idEquipamento and returns the bool from
            // atualizarUsuario unchanged. Errors are not caught.
            return RemotyUsuario.atualizarUsuario(usuario, idUsuario, empresaMonitoramento);
        }
    }
}
