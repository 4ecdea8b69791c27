/*
 * Shapes the From, To and Msg fields sent inside the gateway's sendSmsRequest body.
 */
using Newtonsoft.Json;

namespace WebApiServiceMobile.Controllers.Sms.Dto
{
    public class SendSmsRequest
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Msg { get; set; }
    }
}
