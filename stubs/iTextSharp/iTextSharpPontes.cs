// Bridge from the iTextSharp 5 API that the code calls to the served iTextSharp.LGPLv2.Core (the
// iTextSharp 4.1.6 API): only the members that package lacks. BaseColor's upper-case colour names,
// Image.GetInstance(System.Drawing.Image, ImageFormat) and BarcodeQRCode (drawn from QRCoder's matrix).
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace iTextSharp.text
{
    public static class BaseColorPontes
    {
        extension(BaseColor)
        {
            public static BaseColor BLACK => BaseColor.Black;
            public static BaseColor DARK_GRAY => BaseColor.DarkGray;
            public static BaseColor LIGHT_GRAY => BaseColor.LightGray;
        }
    }

    public static class ImagePontes
    {
        extension(Image)
        {
            /// <summary>Encodes the System.Drawing image in the given format and reads it back as a PDF image.</summary>
            public static Image GetInstance(System.Drawing.Image imagem, ImageFormat formato)
            {
                using (var ms = new MemoryStream())
                {
                    imagem.Save(ms, formato);
                    return Image.GetInstance(ms.ToArray());
                }
            }
        }
    }
}

namespace iTextSharp.text.pdf
{
    /// <summary>QR code as a PDF image: one pixel per module, so ScaleToFit sets its printed size.</summary>
    public class BarcodeQRCode
    {
        private readonly List<BitArray> matriz;

        public BarcodeQRCode(string conteudo, int largura, int altura, IDictionary hints)
        {
            using (var gerador = new QRCodeGenerator())
            {
                matriz = gerador.CreateQrCode(conteudo ?? "", QRCodeGenerator.ECCLevel.L).ModuleMatrix;
            }
        }

        public Image GetImage()
        {
            int lado = matriz.Count;
            int bytesLinha = (lado + 7) / 8;
            var dados = new byte[bytesLinha * lado];
            for (int y = 0; y < lado; y++)
            {
                for (int x = 0; x < lado; x++)
                {
                    // 1-bit DeviceGray: a set bit is white, so only the light modules are set.
                    if (!matriz[y][x])
                    {
                        dados[y * bytesLinha + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }
            return Image.GetInstance(lado, lado, 1, 1, dados);
        }
    }
}
