/*
 * Reports an HTTP status and a text result for one SMS attempt.
 */
using System.Net;

namespace WebApiServiceMobile.Controllers.Sms.Commands
{
    public class EnviarSmsCommandResult
    {
        public HttpStatusCode StatusCode { get; set; }
        public string Result { get; set; }
    }
}
