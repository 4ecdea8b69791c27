using System;
using System.Configuration;
using System.Net.Http;

namespace WebApiServiceMobile.Providers
{
    /// <summary>
    /// Access of the Evbetor (Tranpo) integration, whose endpoints carry no [Authorize]: the
    /// request must bring "Authorization: Bearer &lt;token&gt;" with the token agreed with the
    /// partner, kept in the appSetting "EvbetorToken". Without that setting every request is
    /// refused.
    /// </summary>
    public static class CustomAuthProvider
    {
        public static bool CustomTokenValidator(HttpRequestMessage request)
        {
            string tokenEsperado = ConfigurationManager.AppSettings["EvbetorToken"];
            var autorizacao = request?.Headers?.Authorization;

            if (string.IsNullOrWhiteSpace(tokenEsperado) || autorizacao == null)
                return false;

            return string.Equals(autorizacao.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase)
                   && string.Equals(autorizacao.Parameter?.Trim(), tokenEsperado.Trim(), StringComparison.Ordinal);
        }
    }
}
