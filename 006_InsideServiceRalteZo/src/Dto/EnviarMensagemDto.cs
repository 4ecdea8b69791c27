/*
 * JSON request body for a send call, and the message returned by one. A batch names the WhatsApp
 * id, channel and ticket status, gives minimum and maximum intervals, and holds the messages, each
 * with a number, text, optional media key and type, and a queue id.
 */
using System.Collections.Generic;
using Inside.Service.RalteZo.Commands.Inputs;
using Newtonsoft.Json;

namespace Inside.Service.RalteZo.Dto
{
    internal class EnviarMensagemDto
    {
        public EnviarMensagemDto()
        {
            Messages = new List<Message>();
        }

        [JsonProperty("whatsappId")]
        public string WhatsappId { get; set; }

        /// <summary>
        /// Unless a caller sets them, every request sends 30000 as the minimum interval and 35000
        /// as the maximum.
        /// </summary>
        [JsonProperty("minMsgInterval")]
        public int MinMsgInterval { get; set; } = 30000;

        [JsonProperty("maxMsgInterval")]
        public int MaxMsgInterval { get; set; } = 35000;

        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("ticketStatus")]
        public string TicketStatus { get; set; }

        /// <summary>
        /// Starts as an empty list, so a body with no messages added still sends an empty array
        /// rather than null.
        /// </summary>
        [JsonProperty("messages")]
        public IEnumerable<Message> Messages { get; set; }
    }

    internal class Message
    {
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("mediaKey")]
        public string MediaKey { get; set; }

        [JsonProperty("mediaType")]
        public string MediaType { get; set; }

        [JsonProperty("queueId")]
        public string QueueId { get; set; }
    }
    /// <summary>
    /// Reads only the "message" text from a send response.
    /// </summary>
    internal class EnviarMessageResult
    {

        [JsonProperty("message")]
        public string Message { get; set; }
    }

}
