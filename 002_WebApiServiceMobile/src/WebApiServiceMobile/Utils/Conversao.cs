/*
 * Turns any text into its MD5 digest written out as hexadecimal.
 */
using System.Security.Cryptography;
using System.Text;

namespace WebApiServiceMobile.Utils
{
    public static class Conversao
    {
        /// <summary>
        /// MD5 do texto (UTF-8) em hexadecimal maiúsculo, 32 caracteres.
        /// </summary>
        public static string ParaHashMD5(string texto)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null text is hashed as the empty string instead of throwing.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(texto ?? ""));
                StringBuilder resultado = new StringBuilder();
                // Each byte gives exactly two digits, so 0x0A is written "0A" and never "A".
                foreach (byte b in hash)
                    resultado.Append(b.ToString("X2"));
                return resultado.ToString();
            }
        }
    }
}
