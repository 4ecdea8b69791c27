/*
 * Handles a POST that sends an SMS. It checks the accessToken header against the SmsToken app
 * setting, then requires a body with a phone and message, and finally hands the command to
 * SmsHandler. The token check runs before any body validation.
 */
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Controllers.Sms.Commands;

namespace WebApiServiceMobile.Controllers.Sms.Controller
{
    public class SmsController : ApiController
    {
        [HttpPost]
        [Route("api/v1/sms/enviar-sms")]
        public HttpResponseMessage EnviarSms([FromBody] EnviarSmsCommand command)
        {
            // Only the first accessToken header value is compared.
            var accessToken = Request.Headers.GetValues("accessToken").First();

            // Equals is an exact, case-sensitive match, so a missing SmsToken setting rejects
            // every token.
            if (!accessToken.Equals(ConfigurationManager.AppSettings["SmsToken"]))
            {
                return Request.CreateResponse(HttpStatusCode.Unauthorized, "accessToken inválido");
            }
            
            if (command == null)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, "Parâmetros inválidos");
            }

            if (string.IsNullOrWhiteSpace(command.Telefone))
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, "Informe o telefone");
            }

            if (string.IsNullOrWhiteSpace(command.Mensagem))
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, "Informe a mensagem de texto");
            }

            // The handler's status code and result are passed back unchanged.
            var response = SmsHandler.EnviarSms(command);

            return Request.CreateResponse(response.StatusCode, response.Result);
        }
    }
}
