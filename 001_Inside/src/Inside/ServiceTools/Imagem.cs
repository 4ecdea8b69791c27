using System.Drawing;
using System.IO;

namespace Inside.ServiceTools
{
    public static class Imagem
    {
        /// <summary>
        /// Monta a imagem a partir dos bytes gravados no banco (logos). O stream fica aberto, pois a
        /// imagem o lê enquanto existir.
        /// </summary>
        public static Image ObterImage(byte[] dados)
        {
            return Image.FromStream(new MemoryStream(dados));
        }
    }
}
