/*
 * Generic response envelope whose JSON "successed" field maps to Sucesso, with the payload in
 * Data.
 */
using Newtonsoft.Json;

namespace Inside.Service.RalteZo.Dto
{
    public class DefaultResponse<T>
    {
        [JsonProperty("successed")]
        public bool Sucesso { get; set; }
        
        [JsonProperty("message")]
        public string Mensagem { get; set; }
        
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
