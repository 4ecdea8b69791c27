/*
 * Stamps the acceptance protocol hash on every page of a PDF, after optionally appending other PDF
 * files. Add first copies the source to a backup sibling. It merges the source pages and then the
 * attachments in memory with PdfCopy. It then reopens the merged bytes with PdfStamper to draw a
 * small icon and the hash at the bottom-left of each page. The result goes through the S3 save
 * when the unit has S3 enabled, and through the local base save otherwise.
 */
using static WebApiServiceMobile.Models.V2.Unidade;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WebApiServiceMobile.Models.Pdf
{
    public class HashRodapePdf : AceiteDigitalPdf
    {
        public HashRodapePdf(AceiteDigital aceiteDigital) : base(aceiteDigital)
        {
        }

        #region Método

        public async Task Add(UnidadeModel unidade, string diretorioPDF, string diretorioArquivoS3, List<string> arquivos = null)
        {
            var file = new FileInfo(diretorioPDF);
            // The backup name is the full path plus "_BACKUP.pdf", so "doc.pdf" becomes
            // "doc.pdf_BACKUP.pdf". An existing backup is overwritten.
            file.CopyTo($"{diretorioPDF}_BACKUP.pdf", true);
            var font = FontFactory.GetFont("Helvetica", 10, Font.NORMAL, BaseColor.BLACK);

            byte[] fileBytes;

            using (var finalMemoryStream = new MemoryStream())
            {
                var document = new Document();
                var writer = new PdfCopy(document, finalMemoryStream);

                document.Open();

                // The source is read fully into memory, so the reader does not keep the file open.
                var reader = new PdfReader(File.ReadAllBytes(diretorioPDF));

                for (var i = 1; i <= reader.NumberOfPages; ++i)
                {
                    PdfImportedPage page = writer.GetImportedPage(reader, i);
                    writer.AddPage(page);
                }

                reader.Close();

                if (arquivos != null && arquivos.Count > 0)
                {
                    foreach (var arquivo in arquivos)
                    {
                        // Attachments that are missing or do not have a .pdf extension (in any
                        // letter case) are skipped. The rest are appended in list order.
                        if (File.Exists(arquivo) && Path.GetExtension(arquivo).ToLower() == ".pdf")
                        {
                            var arquivoReader = new PdfReader(File.ReadAllBytes(arquivo));
                            for (var i = 1; i <= arquivoReader.NumberOfPages; ++i)
                            {
                                PdfImportedPage page = writer.GetImportedPage(arquivoReader, i);
                                writer.AddPage(page);
                            }
                            arquivoReader.Close();
                        }
                    }
                }

                // Closing finishes the merged PDF in finalMemoryStream. ToArray still works on a
                // MemoryStream after it has been closed.
                document.Close();
                writer.Close();
                
                using (var newMemoryStream = new MemoryStream())
                {
                    var finalReader = new PdfReader(finalMemoryStream.ToArray());

                    using (var stamp = new PdfStamper(finalReader, newMemoryStream))
                    {
                        var pageCount = finalReader.NumberOfPages;

                        for (var i = 1; i <= pageCount; ++i)
                        {
                            var caminhotStart = AppDomain.CurrentDomain.BaseDirectory;
                            // The icon is loaded again for each page from the assets folder under
                            // the application base directory.
                            var imageFavIcon = Image.GetInstance($@"{caminhotStart}\AceiteDigital\assets\comprovante\favicon.png");

                            imageFavIcon.ScaleAbsolute(14f, 14f);
                            // The 14×14 icon sits at (5,7), and the hash text starts just to its
                            // right at (20,10) with no rotation.
                            imageFavIcon.SetAbsolutePosition(5f, 7f);

                            var cb = stamp.GetOverContent(i);
                            cb.AddImage(imageFavIcon);

                            ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(AceiteDigital.hashProcesso, font), 20f, 10f,
                                0f);
                        }
                    }

                    // Read after the stamper's using block has ended, so the stamped output has
                    // been written to the stream.
                    fileBytes = newMemoryStream.ToArray();
                    finalReader.Close();
                }
            }

            // Only the S3 path writes to diretorioPDF. The local path writes to the record's
            // backup, main and temp paths instead.
            if (unidade.S3Ativo)
            {
                 await SalvarAlteracoesPDFS3(fileBytes, unidade.CodUnidade, diretorioPDF, diretorioArquivoS3);
            }
            else
            {
                SalvarAlteracoesPDF(fileBytes);
            }
        }

        #endregion

    }
}
