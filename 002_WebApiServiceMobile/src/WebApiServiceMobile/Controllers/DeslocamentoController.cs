/*
 * Records technician travel (deslocamento) for service orders and reports on client notification,
 * delegating to static DeslocamentoMobile methods. Every action carries both a bare Authorize and
 * one requiring the Service role, so a caller must pass both checks.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class DeslocamentoController : ApiController
    {
        [Authorize]
        [Authorize(Roles = "Service")]
        [HttpPost]
        public DeslocamentoMobile PostGravarDeslocamento([FromBody] DeslocamentoMobile deslocamento)
        {
            // Passes null for the two trailing arguments and returns what gravarNovoDeslocamento
            // returns. Exceptions are not caught here.
            return DeslocamentoMobile.gravarNovoDeslocamento(deslocamento, null, null);
        }

        [Authorize]
        [Authorize(Roles = "Service")]
        [HttpPut]
        public HttpResponseMessage EnviarComunicacaoDeslocamentoOS(int planilhaOS, int unidade, string nomeTecnico)
        {
            try
            {
                // A false result becomes 500 with a fixed message. An exception also gives 500,
                // but with its own text as the body.
                Boolean resultado = DeslocamentoMobile.EnviaComunicacaoDeslocamentoOS(planilhaOS, unidade, nomeTecnico);

                if (resultado)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "Mensagem Enviada com Sucesso!");
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.InternalServerError, "Houve um erro ao enviar a Mensagem para o Cliente");
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        [Authorize(Roles = "Service")]
        [HttpPost]
        public HttpResponseMessage GravarLogErroComunicacao(int planilhaOS)
        {
            try
            {
                // No result is read from this call, so the action answers 200 whenever it does not
                // throw.
                DeslocamentoMobile.GravaLogErroComunicacaoDeslocamentoOS(planilhaOS);

                return Request.CreateResponse(HttpStatusCode.OK, "Log Gravado com Sucesso!");
                
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
