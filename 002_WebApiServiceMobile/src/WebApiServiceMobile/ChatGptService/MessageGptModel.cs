using System.Text.Json.Serialization;

namespace WebApiServiceMobile.ChatGptService
{
    public class MessageGptModel
    {
        [JsonPropertyName("role")]
        public string Role { get; set; }

        [JsonPropertyName("content")]
        public string Content { get; set; }
    }
}
