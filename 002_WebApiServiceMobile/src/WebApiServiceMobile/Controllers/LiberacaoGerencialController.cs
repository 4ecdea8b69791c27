/*
 * Serves managerial release requests at the single path api/v3/LiberacaoGerencial, where GET lists
 * the requests for a unit and POST updates one request sent in the body. Both actions call static
 * methods on the LiberacaoGerencial model itself and return 200 with the result. On any exception
 * they write an error log entry and return 500 with the message.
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
    public class LiberacaoGerencialController : ApiController
    {
        [HttpGet]
        [Route("api/v3/LiberacaoGerencial")]
        public HttpResponseMessage retornaSolicitacoes(int unidade)
        {
            try
            {
                List<LiberacaoGerencial> lst = LiberacaoGerencial.BuscaSolicitacoes(unidade);
                return Request.CreateResponse(HttpStatusCode.OK, lst);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpPost]
        [Route("api/v3/LiberacaoGerencial")]
        public HttpResponseMessage atualizaSolicitacao([FromBody] LiberacaoGerencial liberacao)
        {
            try
            {
                // The boolean from AtualizaSolicitacao becomes the body of a 200 response, so a
                // false result leaves the status code unchanged.
                bool resultado = LiberacaoGerencial.AtualizaSolicitacao(liberacao); 
                return Request.CreateResponse(HttpStatusCode.OK, resultado);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
