using Newtonsoft.Json;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

namespace Inside.Service.Commons.OAuth
{
    public static class LoginOAuth
    {
        /// <summary>
        /// Endpoint de token da Microsoft; a chave urlTokenMicrosoftOAuth do appSettings o troca.
        /// </summary>
        private const string URL_TOKEN_MICROSOFT = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        private const string ESCOPO_MICROSOFT = "https://outlook.office.com/SMTP.Send offline_access";

        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Troca o refresh token por um novo access token (grant refresh_token). Uma recusa do
        /// servidor volta como resultado sem AccessToken.
        /// </summary>
        public static async Task<OAuthResult> RefreshMicrosoftToken(string refreshToken)
        {
            var parametros = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
                { "client_id", ConfigurationManager.AppSettings["clientIdMicrosoftOAuth"] ?? string.Empty },
                { "scope", ESCOPO_MICROSOFT }
            };

            string clientSecret = ConfigurationManager.AppSettings["clientSecretMicrosoftOAuth"];
            if (!string.IsNullOrEmpty(clientSecret))
            {
                parametros.Add("client_secret", clientSecret);
            }

            string url = ConfigurationManager.AppSettings["urlTokenMicrosoftOAuth"] ?? URL_TOKEN_MICROSOFT;

            using (var resposta = await client.PostAsync(url, new FormUrlEncodedContent(parametros)))
            {
                string conteudo = await resposta.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<OAuthResult>(conteudo) ?? new OAuthResult();
            }
        }
    }
}
