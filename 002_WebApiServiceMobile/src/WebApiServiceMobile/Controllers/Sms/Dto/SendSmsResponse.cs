/*
 * Maps the gateway's JSON reply, in which an outer sendSmsResponse object wraps status codes,
 * detail descriptions and the provider's message id.
 */
using Newtonsoft.Json;

namespace WebApiServiceMobile.Controllers.Sms.Dto
{
    public class SendSingleSmsResponse
    {
        /// <summary>
        /// The SMS sender reads DetailDescription through this property as its success text. If the
        /// reply lacks this object, the property stays null.
        /// </summary>
        [JsonProperty("sendSmsResponse")]
        public SendSmsResponse SendSmsResponse { get; set; }
    }

    public class SendSmsResponse
    {
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
        [JsonProperty("statusDescription")]
        public string StatusDescription { get; set; }
        [JsonProperty("detailCode")]
        public string DetailCode { get; set; }
        [JsonProperty("detailDescription")]
        public string DetailDescription { get; set; }
        [JsonProperty("idSmsProvider")]
        public string IdSmsProvider { get; set; }
    }
}
