/*
 * Builds short links for COM callers. Each public method checks its arguments and throws a plain
 * Exception with a Portuguese message on bad input. It then assembles a long URL and passes it to
 * RequestShortUrl.ObterUrlCurta to be shortened. CotacaoDigital first asks OraculoService for the
 * client's subdomain, GerarLink takes its base URL from the caller, and GerarLinkAceiteDigital
 * shortens the given link as it is.
 */
using Inside.Cryptography;
using Inside.Integradocs;
using Inside.Integradocs.Services;
using Inside.IntegraDocs.Extensions;
using Inside.IntegraDocs.Services;
using System;
using System.Runtime.InteropServices;
using System.Web;

namespace Inside.IntegraDocs
{
    /// <summary>
    /// ClassInterfaceType.None exposes no generated class interface, so COM clients reach these
    /// methods through IIntegraDocs.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("de7e9d53-1cfa-442e-a5d7-bfcf5dc2df55"), ComSourceInterfaces(typeof(IIntegraDocs))]
    public class IntegraDocs : IIntegraDocs
    {
        public string CotacaoDigital(int codCotacao, int codFornecedor, string codUnidade)
        {
            if (!(codCotacao > 0))
            {
                throw new Exception("Por favor, utilize uma cotação válida.");
            }

            if (!(codFornecedor > 0))
            {
                throw new Exception("Por favor, utilize uma fornecedor válido.");
            }

            if (string.IsNullOrEmpty(codUnidade))
            {
                throw new Exception("Por favor, utilize uma unidade válida.");
            }

            // Rejects codes that Convert.ToInt32 cannot parse, such as "12a" or one too large for
            // an int, and zero or negative codes such as "-3".
            if (!IsNumeric(codUnidade) || !(Convert.ToInt32(codUnidade) > 0))
            {
                throw new Exception("Por favor, utilize uma unidade válida.");
            }

            string oInfoCliente = OraculoService.ObterInfoCliente(codUnidade);

            if (string.IsNullOrEmpty(oInfoCliente))
            {
                throw new Exception($"Não foi possível obter o subdomínio para a unidade {codUnidade.PadLeft(4, '0')}.");
            }

            // Quote 15 and supplier 7 give the string "15CF7", which is encrypted and then
            // URL-encoded so it can sit in the path.
            string token = HttpUtility.UrlEncode(HashBase64.Encrypt($"{codCotacao}CF{codFornecedor}"));

            // The top-level part is "br" when the subdomain is "staging" in any casing, otherwise
            // "net".
            string url = $"https://{oInfoCliente}.cotacaodigital.provedor.{(oInfoCliente.ToUpper().Equals("STAGING") ? "br" : "net")}.example/{token}";

            return RequestShortUrl.ObterUrlCurta(url);
        }

        public string GerarLink(string serial, string identificador, string urlIntegraService)
        {
            // Validation runs first so ValidaUrl is never called on a null base URL.
            ValidarCampos(serial, identificador, urlIntegraService);

            // Serial "ABC" and identificador "12" are joined as "ABC12" before encryption.
            string link = urlIntegraService.ValidaUrl() + "IntegraDocs/#/document/" + HttpUtility.UrlEncode(HashBase64.Encrypt(serial + identificador));


            return RequestShortUrl.ObterUrlCurta(link);
        }

        private void ValidarCampos(string serial, string identificador, string urlIntegraService)
        {
            if (string.IsNullOrEmpty(serial) || !serial.Length.Equals(3))
            {
                throw new Exception("Serial inválido por favor utilize um serial com 3 campos.");
            }

            if (string.IsNullOrEmpty(identificador))
            {
                throw new Exception("Por favor, utilize um identificador válido.");
            }

            if (string.IsNullOrEmpty(urlIntegraService))
            {
                throw new Exception("Por favor, utilize uma URL válida do Integra Service.");
            }
        }

        /// <summary>
        /// Returns true for any text Convert.ToInt32 accepts, including negative values; format and
        /// overflow errors are caught and give false.
        /// </summary>
        private bool IsNumeric(string texto)
        {
            try
            {
                Convert.ToInt32(texto);

                return true;
            }
            catch
            {
                return false;
            }
        }
        public string GerarLinkAceiteDigital(string linkOriginal)
        {
            // Unlike the other checks, this one also rejects input made only of whitespace.
            if (string.IsNullOrWhiteSpace(linkOriginal))
            {
                throw new Exception("Por favor, utilize link válido para o aceite digital.");
            }

            return RequestShortUrl.ObterUrlCurta(linkOriginal);
        }
    }
}
