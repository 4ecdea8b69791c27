/*
 * Holds one entry of a chat response's choices, read from its "message" JSON property.
 */
using System.Text.Json.Serialization;

namespace WebApiServiceMobile.ChatGptService
{
    public class ChoicesGptModel
    {
        [JsonPropertyName("message")]
        public MessageGptModel Message { get; set; }
    }
}
