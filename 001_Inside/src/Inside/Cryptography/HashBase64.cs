using System;
using System.Security.Cryptography;
using System.Text;

namespace Inside.Cryptography
{
    /// <summary>
    /// Cifra textos curtos (links de documentos e de aceite) com TripleDES, chave derivada por MD5
    /// de uma frase fixa, e devolve o resultado em Base64; Decrypt desfaz o Encrypt.
    /// </summary>
    public static class HashBase64
    {
        private const string CHAVE = "Inside.Cryptography.HashBase64";

        public static string Encrypt(string texto)
        {
            using (var tripleDes = CriarTripleDes())
            using (var cifrador = tripleDes.CreateEncryptor())
            {
                byte[] dados = Encoding.UTF8.GetBytes(texto);
                return Convert.ToBase64String(cifrador.TransformFinalBlock(dados, 0, dados.Length));
            }
        }

        public static string Decrypt(string textoCriptografado)
        {
            using (var tripleDes = CriarTripleDes())
            using (var decifrador = tripleDes.CreateDecryptor())
            {
                byte[] dados = Convert.FromBase64String(textoCriptografado);
                return Encoding.UTF8.GetString(decifrador.TransformFinalBlock(dados, 0, dados.Length));
            }
        }

        private static TripleDESCryptoServiceProvider CriarTripleDes()
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                return new TripleDESCryptoServiceProvider
                {
                    Key = md5.ComputeHash(Encoding.UTF8.GetBytes(CHAVE)),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
            }
        }
    }
}
