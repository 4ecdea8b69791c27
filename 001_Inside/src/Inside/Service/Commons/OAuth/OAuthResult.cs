using Newtonsoft.Json;

namespace Inside.Service.Commons.OAuth
{
    /// <summary>
    /// Resposta do endpoint de token OAuth 2.0 (campos no formato do protocolo).
    /// </summary>
    public class OAuthResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public string ExpireIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
