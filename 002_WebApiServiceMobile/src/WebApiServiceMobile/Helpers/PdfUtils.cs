using System.IO;
using System.Text;
using iTextSharp.text.pdf;

namespace WebApiServiceMobile.Helpers
{
    public static class PdfUtils
    {
        /// <summary>
        /// Copia o PDF da pasta de PDFs protegido por senha (a mesma para abrir e para o dono, só
        /// impressão liberada) e devolve o nome da cópia, na mesma pasta.
        /// </summary>
        public static string CriarPdfComSenha(string nomeArquivo, string senha)
        {
            string pasta = Funcoes.RetornaPastaPDF();
            string nomeSeguro = Path.GetFileNameWithoutExtension(nomeArquivo) + "_Seguro.pdf";

            PdfReader reader = new PdfReader(Path.Combine(pasta, nomeArquivo));
            try
            {
                using (FileStream saida = new FileStream(Path.Combine(pasta, nomeSeguro), FileMode.Create))
                {
                    byte[] senhaBytes = Encoding.UTF8.GetBytes(senha ?? "");
                    PdfEncryptor.Encrypt(reader, saida, senhaBytes, senhaBytes, PdfWriter.AllowPrinting, PdfWriter.STRENGTH128BITS);
                }
            }
            finally
            {
                reader.Close();
            }

            return nomeSeguro;
        }
    }
}
