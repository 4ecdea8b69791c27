/*
 * Response body of a media registration, holding one media key.
 */
using Newtonsoft.Json;

namespace Inside.Service.RalteZo.Dto
{
    internal class CadastrarMidiaDto
    {
        [JsonProperty("mediaKey")]
        public string MediaKey { get; set; }
    }
}
