/*
 * Serves task endpoints restricted to the Service role: a paged client lookup, a string list from
 * retornaUsuarioTarefa, and task saving, all through static methods on Models.V2.Tarefa. Each
 * action wraps its call in a try block that logs the failing action and class name and returns 500
 * with the exception message.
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
    public class TarefaController : ApiController
    {
        /// <summary>
        /// cliente, pagina and unidade come from the query string and are passed unchanged to
        /// retornaClientesFiltro, which does the filtering and paging.
        /// </summary>
        [Authorize(Roles="Service")]
        [HttpGet]
        public HttpResponseMessage retornaClienteTarefa (string cliente, int pagina, int unidade)
        {
            try
            {
                return Request.CreateResponse<List<Models.V2.Tarefa.ClienteTarefa>>(HttpStatusCode.OK, Models.V2.Tarefa.retornaClientesFiltro(cliente, pagina, unidade));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
        [Authorize(Roles="Service")]
        [HttpGet]
        public HttpResponseMessage retornaUsuarioTarefa()
        {
            try
            {
                return Request.CreateResponse<List<string>>(HttpStatusCode.OK, Models.V2.Tarefa.retornaUsuarioTarefa());
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);

            }
        }
        [Authorize(Roles="Service")]
        [HttpPost]
        public HttpResponseMessage gravaTarefa([FromBody] Models.V2.Tarefa tarefa)
        {
            try
            {
                // The body is the bool returned by gravaTarefa, so a false result still comes back
                // with status 200.
                return Request.CreateResponse<bool>(HttpStatusCode.OK, Models.V2.Tarefa.gravaTarefa(tarefa));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
