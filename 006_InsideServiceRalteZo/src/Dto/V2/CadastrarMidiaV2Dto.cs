/*
 * Response body of a media registration that returns several media keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Inside.Service.RalteZo.Dto.V2
{
    internal class CadastrarMidiaV2Dto
    {
        [JsonProperty("mediaKeys")]
        public IEnumerable<string> MediaKeys { get; set; }
    }
}
