/*
 * Builds the acceptance receipt. It copies every page of the acceptance's backup PDF into a new
 * document, then adds a page with a watermark, company logo, title, protocol, signer blocks and
 * footer. The constructor opens the document onto a fresh temp file, and Add draws the content.
 * Dispose closes the document, writer and the reader opened in Add, so Add is expected to run
 * first. Dispose then reads the temp file, saves it through the base class to the backup, main and
 * temp paths, and deletes it.
 */
using WebApiServiceMobile.Enums;
using System;
using System.Diagnostics;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Inside.ServiceTools;


namespace WebApiServiceMobile.Models.Pdf
{
    public class ComprovantePdf : AceiteDigitalPdf, IDisposable
    {
        private Document documento;
        private PdfContentByte contentByte;

        private PdfWriter writer;
        private PdfReader reader;

        /// <summary>
        /// A GUID-named file in the system temp folder; the constructor creates it and Dispose
        /// removes it.
        /// </summary>
        protected readonly string tempFile;

        // Construtor
        public ComprovantePdf(int codAceite)
            : base(codAceite)
        {
            documento = new Document();
            tempFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.pdf");
            // The FileStream is handed to the writer, which owns it from here on.
            writer = PdfWriter.GetInstance(documento, new FileStream(tempFile, FileMode.OpenOrCreate));
            documento.Open();
            contentByte = writer.DirectContent;
        }

        /// <summary>
        /// Every text block uses Helvetica in dark gray; only the size and bold flag vary.
        /// </summary>
        protected static Font GetDefaultFont(int fontSize, bool isBold = false) => FontFactory.GetFont("Helvetica", fontSize, isBold ? Font.BOLD : Font.NORMAL, BaseColor.DARK_GRAY);

        // Métodos de adição - nova página
        public void Add()
        {
            // The order matters: the imported pages come first, and the watermark is added before
            // the text so it sits under the receipt content.
            AddNovaPagina();

            AddMarcaDAgua();

            AddLogoEmpresa();

            AddInicioDoc();

            AddAssinantes();

            AddRodapeInside();
        }

        private void AddNovaPagina()
        {
            var pathPDF = AceiteDigital.pdfBackup;
            reader = new PdfReader(pathPDF);
            
            // Pages are numbered from 1 in iText. Every imported page gets the size and rotation
            // of page 1.
            for (var i = 1; i < reader.NumberOfPages + 1; i++)
            {
                documento.SetPageSize(reader.GetPageSizeWithRotation(1));
                documento.NewPage();

                PdfImportedPage page;
                
                // The first imported page gets a one-space chunk marked as a local destination
                // named after the backup path.
                if (i == 1)
                {
                    var textLink = new Chunk(" ");
                    textLink.SetLocalDestination(pathPDF);

                    documento.Add(textLink);
                }

                page = writer.GetImportedPage(reader, i);
                // The identity matrix places each imported page unscaled at the origin.
                contentByte.AddTemplate(page, 1f, 0, 0, 1f, 0, 0);
            }
            // The wider left margin of 70 applies only to the receipt page that NewPage starts
            // here.
            documento.SetMargins(70, documento.RightMargin, documento.TopMargin, documento.BottomMargin);
            documento.NewPage();
        }

        private void AddMarcaDAgua()
        {
            var caminhotStart = AppDomain.CurrentDomain.BaseDirectory;
            Image image = Image.GetInstance($@"{caminhotStart}\AceiteDigital\assets\comprovante\background-watermark.png");
            // UNDERLYING at position (0,0) draws the image behind the text, anchored at the
            // bottom-left corner.
            image.Alignment = Image.UNDERLYING;
            image.SetAbsolutePosition(0, 0);
            documento.Add(image);
        }

        private void AddLogoEmpresa()
        {
            var codEmpresa = Funcoes.GetCodEmpresa(AceiteDigital.cliCodigo);
            // No logo is drawn when the company code is 0 or negative or when the Logo column
            // yields null. A conversion error is only traced, so the receipt is still produced.
            if (codEmpresa <= 0) return;

            byte[] imageBytes = (byte[])Funcoes.Pesquisa("Logo", "Empresas", $"CodEmpresa = {codEmpresa}", false);
            if (imageBytes == null)
            {
                Trace.WriteLine($"{DateTime.Now} Logo da empresa não encontrada");
                return;
            }

            try
            {
                System.Drawing.Image img = Imagem.ObterImage(imageBytes);
                iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(img, img.RawFormat);

                // Forced to 64×64 points whatever the logo's aspect ratio.
                logo.ScaleAbsolute(64, 64);

                logo.Alignment = Element.ALIGN_CENTER;
                documento.Add(logo);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"{DateTime.Now} Ocorreu um erro ao adicionar a logo da empresa ao comprovante: {e.Message}\n{e.StackTrace}");
            }
        }

        private void AddInicioDoc()
        {
            var titulo = new Paragraph("Comprovante de Aceite Digital", GetDefaultFont(14, true))
            {
                Alignment = Element.ALIGN_CENTER
            };
            documento.Add(titulo);

            documento.Add(new Paragraph("\n"));

            // The document-type heading is looked up with the upper-cased tipo code.
            documento.Add(new Paragraph(
                $"{AceiteDigital.ObterDescricaoTipoDocumento(AceiteDigital.tipo.ToUpper())}", GetDefaultFont(12, true)
            ));

            documento.Add(new Phrase($"Protocolo: {AceiteDigital.hashProcesso}", GetDefaultFont(10, false)));
            documento.Add(new Paragraph("\n"));
        }

        private void AddAssinantes()
        {
            // The primary signer is always printed. The others are printed only when their code on
            // the record is non-zero.
            AddAssinante(TipoAssinanteAceiteDigital.CLIENTE);

            if (AceiteDigital.assinanteSecundario != 0)
                AddAssinante(TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO);

            if (AceiteDigital.testemunhaPrimaria != 0)
                AddAssinante(TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA);

            if (AceiteDigital.testemunhaSecundario != 0)
                AddAssinante(TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA);
        }

        private void AddAssinante(TipoAssinanteAceiteDigital tipoAssinante)
        {
            var nomeFont = GetDefaultFont(12, true);
            var defaultFont = GetDefaultFont(10, false);

            switch (tipoAssinante)
            {
                case TipoAssinanteAceiteDigital.CLIENTE:
                    documento.Add(new Paragraph("Assinante Principal", nomeFont));
                    break;
                case TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO:
                    documento.Add(new Paragraph("Assinante Secundário", nomeFont));
                    break;
                case TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA:
                    documento.Add(new Paragraph("Testemunha Primária", nomeFont));
                    break;
                case TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA:
                    documento.Add(new Paragraph("Testemunha Secundária", nomeFont));
                    break;
            }

            // AceiteDigitalAssinante supplies the name, CPF, e-mail, date, coordinates and IP
            // shown for the chosen signer type.
            var assinanteModel = new AceiteDigitalAssinante(AceiteDigital, tipoAssinante);

            documento.Add(new Phrase($"{assinanteModel.Nome}\n", defaultFont));
            documento.Add(new Phrase($"CPF: {assinanteModel.Cpf}\n", defaultFont));
            documento.Add(new Phrase($"Email: {assinanteModel.Email}\n", defaultFont));
            documento.Add(new Phrase($"Data: {assinanteModel.DataAssinatura}\n", defaultFont));
            documento.Add(new Phrase($"Geolocalização: {assinanteModel.Latitude} {assinanteModel.Longitude}\n", defaultFont));
            documento.Add(new Phrase($"IP: {assinanteModel.Ip}\n", defaultFont));

            documento.Add(new Paragraph("\n"));
        }

        private void AddRodapeInside()
        {
            // The footer text is set in a column spanning x 18–580 and y 20–90 with leading 15.
            // The logo is scaled to 12% and centred using the A4 width at y 50, whatever page size
            // was taken from the source PDF.
            var ct = new ColumnText(contentByte);
            var phrase = new Phrase("Desenvolvido por", FontFactory.GetFont("Inter", 10, BaseColor.LIGHT_GRAY));
            ct.SetSimpleColumn(phrase, 18, 20, 580, 90, 15, Element.ALIGN_CENTER);
            ct.Go();

            var caminhotStart = AppDomain.CurrentDomain.BaseDirectory;

            var image = Image.GetInstance($@"{caminhotStart}\AceiteDigital\assets\comprovante\inside-logo.png");
            image.ScalePercent(12f);
            image.SetAbsolutePosition((PageSize.A4.Width - image.ScaledWidth) / 2f, 50);
            image.Alignment = Element.ALIGN_CENTER;

            documento.Add(image);
        }

        private void SalvarAlteracoes()
        {
            // Called from Dispose after the document is closed, so the temp file holds the
            // finished PDF.
            var fileBytes = File.ReadAllBytes(tempFile);
            SalvarAlteracoesPDF(fileBytes);
        }

        // Métodos de manipulação do temp
        protected void DeleteTempFile()
        {
            if (File.Exists(tempFile))
                File.Delete(tempFile);
        }

        public void Dispose()
        {
            // The document is closed first so the PDF is complete on disk. The reader is closed
            // before SalvarAlteracoes overwrites the backup file it read from, and the temp file
            // is deleted last.
            documento.Close();
            writer.Close();
            reader.Close();

            SalvarAlteracoes();
            DeleteTempFile();
        }
    }
}
