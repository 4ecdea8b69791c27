/*
 * Holds the client information returned by the Oraculo lookup, deserialized with Newtonsoft.Json.
 * Each JsonProperty ties a property to the JSON key of the same name, so renaming a property in C#
 * does not change the expected JSON. The only value the shown code reads afterwards is
 * UrlSubdominioOnPremisses.
 */
using Newtonsoft.Json;

namespace Inside.Integradocs.Dto
{
    internal class OraculoInfoClienteDto
    {
        #region Get/Set

        [JsonProperty("Serie")]
        public string Serie { get; set; }
        [JsonProperty("UrlMobile")]
        public string UrlMobile { get; set; }
        [JsonProperty("UrlMobileInterno")]
        public string UrlMobileInterno { get; set; }
        [JsonProperty("UrlMobileSegware")]
        public string UrlMobileSegware { get; set; }
        [JsonProperty("UrlAceiteDigital")]
        public string UrlAceiteDigital { get; set; }
        [JsonProperty("UrlApiPainelIndicadores")]
        public string UrlApiPainelIndicadores { get; set; }
        [JsonProperty("UrlInternaApiPainelIndicadores")]
        public string UrlInternaApiPainelIndicadores { get; set; }
        /// <summary>
        /// Read by OraculoService.ObterInfoCliente and used by CotacaoDigital as the subdomain of
        /// the quote link; null when the key is missing or the lookup did not return OK.
        /// </summary>
        [JsonProperty("UrlSubdominioOnPremisses")]
        public string UrlSubdominioOnPremisses { get; set; }
        [JsonProperty("UrlMailGun")]
        public string UrlMailGun { get; set; }
        /// <summary>
        /// Keys missing from the JSON leave the bools false and the int at 0.
        /// </summary>
        [JsonProperty("UtilizaInBoleto")]
        public bool UtilizaInBoleto { get; set; }
        [JsonProperty("UtilizaMailgun")]
        public bool UtilizaMailgun { get; set; }
        [JsonProperty("UtilizaKitMobile")]
        public bool UtilizaKitMobile { get; set; }
        [JsonProperty("VersaoFaturamento")]
        public string VersaoFaturamento { get; set; }
        [JsonProperty("VersaoBancoDeDados")]
        public string VersaoBancoDeDados { get; set; }
        [JsonProperty("DataLiberacao")]
        public string DataLiberacao { get; set; }
        [JsonProperty("QuantidadeDispositivos")]
        public int QuantidadeDispositivos { get; set; }

        #endregion Get/Set
    }
}
