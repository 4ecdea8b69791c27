using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Providers
{
    /// <summary>
    /// The bearer token that POST /token issues (ProvedorToken) and each request brings back
    /// (AutenticacaoToken): "header.payload.signature" (JWT form, HMAC-SHA256) whose payload carries
    /// the name (unique_name), the roles (role) and the expiry (exp, Unix seconds). The key is the
    /// appSetting "chaveToken" (start.sh puts a fresh random one into the web root's Web.config).
    /// </summary>
    public static class TokenAcesso
    {
        public static readonly TimeSpan Validade = TimeSpan.FromHours(24);

        public static string Gerar(string nome, string[] papeis, DateTime expiracaoUtc)
        {
            JObject payload = new JObject
            {
                ["unique_name"] = nome,
                ["role"] = new JArray(papeis),
                ["exp"] = new DateTimeOffset(expiracaoUtc).ToUnixTimeSeconds()
            };
            string dados = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Newtonsoft.Json.Formatting.None)));
            return dados + "." + Assinar(dados);
        }

        /// <summary>The principal of a valid token; null when the token is malformed, badly signed or expired.</summary>
        public static IPrincipal Validar(string token)
        {
            try
            {
                string[] partes = (token ?? string.Empty).Split('.');
                if (partes.Length != 3) { return null; }

                byte[] esperada = Encoding.ASCII.GetBytes(Assinar(partes[0] + "." + partes[1]));
                byte[] recebida = Encoding.ASCII.GetBytes(partes[2]);
                int diferenca = esperada.Length ^ recebida.Length;
                for (int i = 0; i < Math.Min(esperada.Length, recebida.Length); i++) { diferenca |= esperada[i] ^ recebida[i]; }
                if (diferenca != 0) { return null; }

                JObject payload = JObject.Parse(Encoding.UTF8.GetString(DeBase64Url(partes[1])));
                if (DateTimeOffset.FromUnixTimeSeconds((long)payload["exp"]) <= DateTimeOffset.UtcNow) { return null; }

                string nome = (string)payload["unique_name"];
                if (string.IsNullOrEmpty(nome)) { return null; }
                string[] papeis = (payload["role"] as JArray)?.Select(p => (string)p).ToArray() ?? new string[0];
                return new GenericPrincipal(new GenericIdentity(nome, "Bearer"), papeis);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Assinar(string dados)
        {
            string chave = ConfigurationManager.AppSettings["chaveToken"];
            if (string.IsNullOrEmpty(chave))
            {
                throw new InvalidOperationException("A chave de assinatura dos tokens (appSetting chaveToken) não está configurada.");
            }

            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(chave)))
            {
                return Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(dados)));
            }
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] DeBase64Url(string texto)
        {
            string base64 = texto.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
