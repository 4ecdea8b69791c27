/*
 * Two endpoints that require the Service role and send email. enviarEmail reads loose JSON fields
 * and passes them to Email.EnviarEmailSemUsuarioService, mapping its boolean result to 200 or 400.
 * TestaEmail looks up a user by code and sends a fixed test message through the V2 Mailer path.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class EmailController : ApiController
    {
        [System.Web.Http.HttpPost]
        [Authorize(Roles = "Service")]
        public HttpResponseMessage enviarEmail([FromBody] dynamic opcoesEmail)
        {
            try
            {
                // opcoesEmail is dynamic, so each field and its .Value are resolved at runtime. A
                // missing field fails there and falls into the catch.
                if (Email.EnviarEmailSemUsuarioService(destinatario: opcoesEmail.destinatario.Value,
                                                       remetente: opcoesEmail.remetente.Value,
                                                       assunto: opcoesEmail.assunto.Value,
                                                       mensagem: opcoesEmail.mensagem.Value,
                                                       nomeRemetente: opcoesEmail.nomeRemetente.Value))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, true);
                }
                else
                {
                    // A false result from the sender is reported as 400 with body false.
                    // Exceptions are logged and rethrown instead.
                    return Request.CreateResponse(HttpStatusCode.BadRequest, false);
                }
            }
            catch (Exception erro)
            {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                    erro.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw erro;
            }
        }

        [System.Web.Http.HttpGet]
        [Authorize(Roles = "Service")]
        [Route("api/TestaEmail")]
        public HttpResponseMessage TestaEmail(Int32 codUsuario, string destinatario)
        {
            try
            {
                // The test email uses a constant subject and body, and the remaining arguments are
                // empty strings and false.
                var usuario = Models.V2.Email.RetornaUsuario(codUsuario);
                var resultado = Models.V2.Email.EnviarEmailMailer(usuario, destinatario,
                                                        "Email teste", "Teste de envio de email", string.Empty, "", false);
                return Request.CreateResponse(HttpStatusCode.OK, resultado);
            }
            catch (Exception erro)
            {
                Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                    erro.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Unlike enviarEmail, failures here are not rethrown; they return 400 with the
                // exception message.
                return Request.CreateResponse(HttpStatusCode.BadRequest, erro.Message);
            }
        }
    }
}
