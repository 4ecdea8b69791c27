using System.IO;
using System.Text;

namespace Inside.Service.Cobranca.Properties
{
    /// <summary>
    /// The resources of the PIX slip: the logo drawn over the QR code and the HTML layout whose
    /// [Emp.*], [QRCode], [Cli.Nome] and [Dup.*] placeholders CobrancaPix fills.
    /// </summary>
    internal class Resources
    {
        internal static byte[] logo_service
        {
            get { return Ler("logo_service.png"); }
        }

        internal static string layout_pix
        {
            get { return Encoding.UTF8.GetString(Ler("layout_pix.html")); }
        }

        private static byte[] Ler(string nome)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Inside.Service.Cobranca.Properties." + nome))
            using (var memoria = new MemoryStream())
            {
                stream.CopyTo(memoria);
                return memoria.ToArray();
            }
        }
    }
}
