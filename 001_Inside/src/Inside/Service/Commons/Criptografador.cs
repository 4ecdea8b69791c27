/*
 * Hashes text to lowercase hexadecimal MD5; Secretaria compares it with a client's phone number
 * joined with the note type.
 */
using System.Security.Cryptography;
using System.Text;

namespace Inside.Service.Commons
{
    public static class Criptografador
    {
        /// <summary>
        /// MD5 do texto (UTF-8) em hexadecimal minúsculo, 32 caracteres.
        /// </summary>
        public static string GeraHashMd5(string texto)
        {
            using (var md5 = MD5.Create())
            {
                var hash = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(texto)))
                {
                    // x2 writes each of the 16 hash bytes as two lowercase hex digits with a
                    // leading zero, so 0x0A becomes "0a" and the result is always 32 characters.
                    hash.Append(b.ToString("x2"));
                }
                return hash.ToString();
            }
        }
    }
}
