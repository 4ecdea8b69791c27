using System;

namespace Inside.Service.Cobranca.Imagens
{
    public static class Imagem
    {
        /// <summary>
        /// Encodes the image bytes as base64, for a data: URL in the layout.
        /// </summary>
        public static string ObterBase64(byte[] dadosImagem)
        {
            return Convert.ToBase64String(dadosImagem);
        }
    }
}
