/*
 * One WhatsApp channel as returned by the channel query; its Id and Status decide whether sending
 * is allowed.
 */
using Newtonsoft.Json;

namespace Inside.Service.RalteZo.Dto
{
    public class CanalWhatsAppDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("status")]
        public string Status { get; set; }
        
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        /// <summary>
        /// Produces "Id - Name - Status - ChannelId", the text joined by
        /// ObterCanaisCommandResult.ToString.
        /// </summary>
        public override string ToString()
        {
            return $"{ Id } - { Name } - { Status } - { ChannelId }";
        }
    }
}
