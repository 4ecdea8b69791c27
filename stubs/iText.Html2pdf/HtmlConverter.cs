// Stand-in for iText pdfHTML (iText.Html2pdf: HtmlConverter, ConverterProperties), which no registry
// here serves. HtmlConverter.ConvertToPdf hands the HTML to Debian's `weasyprint` command and writes
// the PDF it makes to the output stream.
using System;
using System.Diagnostics;
using System.IO;

namespace iText.Html2pdf
{
    public class ConverterProperties
    {
    }

    public static class HtmlConverter
    {
        /// <summary>
        /// This stub ignores converterProperties and its ConverterProperties class is empty, unlike
        /// iText, where the properties carry settings such as the base URI used to resolve relative
        /// links in the HTML.
        /// </summary>
        public static void ConvertToPdf(Stream htmlStream, Stream pdfStream, ConverterProperties converterProperties)
        {
            var pasta = Path.Combine(Path.GetTempPath(), "html2pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            try
            {
                var arquivoHtml = Path.Combine(pasta, "documento.html");
                var arquivoPdf = Path.Combine(pasta, "documento.pdf");

                using (var html = File.Create(arquivoHtml))
                    htmlStream.CopyTo(html);

                var inicio = new ProcessStartInfo("weasyprint", "--encoding utf-8 \"" + arquivoHtml + "\" \"" + arquivoPdf + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };
                using (var processo = Process.Start(inicio))
                {
                    processo.StandardOutput.ReadToEndAsync();
                    var erros = processo.StandardError.ReadToEnd();
                    processo.WaitForExit();
                    if (processo.ExitCode != 0 || !File.Exists(arquivoPdf))
                        throw new IOException("weasyprint falhou (código " + processo.ExitCode + "): " + erros);
                }

                using (var pdf = File.OpenRead(arquivoPdf))
                    pdf.CopyTo(pdfStream);
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }
    }
}
