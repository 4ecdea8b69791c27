/*
 * Base class for editors of a digital-acceptance PDF: it holds the AceiteDigital record and offers
 * two ways to persist the edited bytes. Subclasses pass either a record that is already loaded or
 * an acceptance code to load. SalvarAlteracoesPDF writes the same bytes to the backup path, the
 * main path and a temp-directory copy derived from the backup path. SalvarAlteracoesPDFS3 writes
 * to a given local file and then uploads it twice.
 */
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Handlers;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web.Hosting;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Unidade;

namespace WebApiServiceMobile.Models.Pdf
{
    public abstract class AceiteDigitalPdf
    {
        protected AceiteDigital AceiteDigital;

        protected AceiteDigitalPdf(int codAceite)
        {
            // Waits for the load so AceiteDigital is set before the constructor returns.
            AceiteDigital = Task.Run(() => AceiteDigital.RetornaDadosAceite("", false, codAceite, true)).GetAwaiter().GetResult();
        }

        protected AceiteDigitalPdf(AceiteDigital aceiteDigital)
        {
            AceiteDigital = aceiteDigital;
        }

        protected void SalvarAlteracoesPDF(byte[] fileBytes)
        {
            // Writing the backup path here means a later read of pdfBackup sees the edited file,
            // not the original.
            LogHandler.WriteAlertLog("Salvando as alterações nos arquivos PDFs", nameof(SalvarAlteracoesPDF));

            File.WriteAllBytes(AceiteDigital.pdfBackup, fileBytes);
            File.WriteAllBytes(AceiteDigital.pdf, fileBytes);
            File.WriteAllBytes(ArquivoPortal.FormataDiretorioTemporarioAceiteDigital(AceiteDigital.pdfBackup), fileBytes);
        }
        
        protected async Task SalvarAlteracoesPDFS3(byte[] fileBytes, int codUnidade, string diretorioPDF, string diretorioArquivoS3)
        {            
            File.WriteAllBytes(diretorioPDF, fileBytes);
            
            // The S3 directory is passed with a trailing backslash, separately from the file name.
            // The second upload uses the backup file's name with an empty directory.
            var diretorioSemArquivo = Path.GetDirectoryName(diretorioArquivoS3) + "\\";

            var arquivo = new ArquivoPortal();
            await arquivo.SalvarAceiteDigitalS3(codUnidade, AceiteDigital.email, diretorioPDF, Path.GetFileName(diretorioArquivoS3), diretorioSemArquivo);
            await arquivo.SalvarAceiteDigitalS3(codUnidade, AceiteDigital.email, diretorioPDF, Path.GetFileName(AceiteDigital.pdfBackup), "");
        }
    }
}
