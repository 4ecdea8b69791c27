using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Models.Evbetor
{
    /// <summary>
    /// Ordem de serviço como a plataforma Evbetor a devolve. Só o preço e a descrição são lidos e
    /// alterados aqui; os demais campos são guardados como vieram, para voltarem iguais na
    /// atualização.
    /// </summary>
    public class EvbetorOS
    {
        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Campos { get; set; } = new Dictionary<string, JToken>();

        public static EvbetorOS GetOS(string json)
        {
            return JsonConvert.DeserializeObject<EvbetorOS>(json);
        }

        /// <summary>
        /// O corpo da atualização: uma cópia da ordem da plataforma.
        /// </summary>
        public EvbetorOS ConvertToUpdate()
        {
            return new EvbetorOS
            {
                Price = Price,
                Description = Description,
                Campos = new Dictionary<string, JToken>(Campos)
            };
        }
    }
}
