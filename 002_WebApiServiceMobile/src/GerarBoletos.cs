/*
 * Builds bank payment slip (boleto) PDFs with iTextSharp and returns the generated file name.
 * MontarBoletoIndividual writes three stacked slips for one Boleto: the payer copy, the payer's
 * receipt and the compensation slip. Each slip is a bank strip from gerarCabecalho plus a body
 * from GeraCorpoBoleto, and the last one ends with a barcode when a code is present.
 * MontarBoletoFatura2 instead starts with an invoice block from gerarCabecalhoFatura2 (optional
 * PIX QR code, issuer, customer and item lines), then adds a single compensation slip and its
 * barcode. Layout is nested PdfPTable and PdfPCell structures made through the Relatorio helpers,
 * styled with the shared static fonts and the border and alignment constants, and each body build
 * also queries the database for the payer's keys.
 */
using GeradorRelatorios;
using Inside.ServiceTools;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using System;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.IO;
using WebApiServiceMobile.Models;

/// <summary>
/// Every member is static, so all calls share the same Font instances and constants, and the
/// methods hold no per-slip state between calls.
/// </summary>
public class GerarBoletos
{
    #region Faturas

    /// <summary>
    /// Title and normal fonts have identical settings (Arial 7, normal, black). Labels mostly use
    /// fontePadraoTitulos and values use fontePadrao, so either one can be restyled on its own.
    /// </summary>
    public static Font fontePadraoTitulos = FontFactory.GetFont("Arial", 7, Font.NORMAL, BaseColor.BLACK);
    public static Font fontePadrao = FontFactory.GetFont("Arial", 7, Font.NORMAL, BaseColor.BLACK);
    public static Font fonteNegrito = FontFactory.GetFont("Arial", 7, Font.BOLD, BaseColor.BLACK);
    /// <summary>
    /// The 12pt bold font is used for the digitable line or the receipt title in the bank strip.
    /// The 14pt bold bank font is used only for the bank code cell.
    /// </summary>
    public static Font fonteCabecalho = FontFactory.GetFont("Arial", 12, Font.BOLD, BaseColor.BLACK);
    public static Font fonteBanco = FontFactory.GetFont("Arial", 14, Font.BOLD, BaseColor.BLACK);

    /// <summary>
    /// Border values match iText's Rectangle flags (TOP 1, BOTTOM 2, LEFT 4, RIGHT 8, BOX 15 for
    /// all four edges, 0 for none). They are added together to combine edges, e.g. borTop + borLeft
    /// = 5 draws the top and left lines.
    /// </summary>
    private static int borBranco = 0;
    private static int borBotton = 2;
    private static int borTop = 1;
    private static int borBox = 15;
    private static int borRigth = 8;
    private static int borLeft = 4;

    /// <summary>
    /// Alignment values match iText's Element constants: 0 is left, 1 is center and 2 is right.
    /// </summary>
    private static int aliLeft = 0;
    private static int aliRigth = 2;
    private static int aliCenter = 1;


    public static decimal valorOriginal = 0;

    /// <summary>
    /// Builds the three-column bank strip that heads a slip, with widths of 16%, 12% and 72%: bank
    /// logo, bank code with check digit, and a third cell chosen by numeroVia. Via 1 or 3 prints
    /// linhaDigitavel right-aligned over a bottom border. Via 2 prints the fixed text RECIBO DO
    /// PAGADOR whatever linhaDigitavel holds, and any other number adds only two cells.
    /// </summary>
    private static PdfPTable gerarCabecalho(string linhaDigitavel, string CodBanco, string cedDigitoBanco, int numeroVia)
    {
        // Cabeçalho
        float[] hCabecalho = { 0.16f, 0.12f, 0.72f }; //ok
        PdfPTable tCabecalho = Relatorio.criaTabela(3, 100, 0, hCabecalho);
        //Logo banco
        PdfPCell cLogo = new PdfPCell();
        // 8 is the right-edge flag, so the logo cell is set off from the bank code only by a
        // vertical line.
        cLogo.Border = 8;
        // The logo is looked up as logos\B<bank code>.jpg under the application base directory.
        // When the file is missing, the cell stays empty but is still added, so the bank code
        // still lands in the second column.
        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\logos\B" + CodBanco + ".jpg"))
        {
            Image pdfImage = Image.GetInstance(AppDomain.CurrentDomain.BaseDirectory + "\\logos\\B" + CodBanco + ".jpg");
            pdfImage.Border = 0;
            //jogando imagem da logomarca para o PDF
            cLogo.AddElement(pdfImage);
        }
        tCabecalho.AddCell(cLogo);
        // An empty check digit prints as 0, e.g. code 123 with "" gives 123-0. The cell uses the
        // 14pt bank font and a right border to close the code column.
        tCabecalho.AddCell(Relatorio.gerarCelula(CodBanco + "-" + (Convert.ToString(cedDigitoBanco) == "" ? "0" : Convert.ToString(cedDigitoBanco)), aliCenter, 6, 3, 2, borRigth, fonteBanco));
        if (numeroVia == 1 || numeroVia == 3)
        {
            tCabecalho.AddCell(Relatorio.gerarCelula(linhaDigitavel, aliRigth, 6, 3, 2, borBotton, fonteCabecalho));
        }
        else if (numeroVia == 2)
        {
            // This call uses a gerarCelula overload with an extra trailing argument, and its
            // border argument is 0, so the receipt title has no bottom line.
            tCabecalho.AddCell(Relatorio.gerarCelula("RECIBO DO PAGADOR", 2, 6, 3, 2, 0, fonteCabecalho, 4));
        }

        return tCabecalho;
    }

    /// <summary>
    /// Builds the invoice section as a one-column table whose rows, in order, are: an optional PIX
    /// block, issuer data with invoice number and dates, customer data, a Detalhes dos Itens label,
    /// and the item lines with totals. Rows are appended with AddCell in sequence, so the order of
    /// the blocks below is the printed order.
    /// </summary>
    private static PdfPTable gerarCabecalhoFatura2(Boleto dadosBoleto)
    {
        //Primeira Tabela
        float[] hCabecalho = { 1f };
        PdfPTable tCabecalho = Relatorio.criaTabela(1, 100, 0, hCabecalho);

        //PIX
        if (!string.IsNullOrWhiteSpace(dadosBoleto.pixURL))
        {
            PdfPCell cPix = Relatorio.criaCelula(0, 0, 10, 20, 0);
            float[] hPix = { 0.79f, 0.21f };
            PdfPTable tPix = Relatorio.criaTabela(2, 100, 0, hPix);
            PdfPCell cPixCopiaCola = Relatorio.criaCelula(0, 1, 0, 50, 15);
            PdfPCell cQrCode = Relatorio.criaCelula(0, 1, 0, 10, 15);
            // pixURL is followed by seven line breaks to lengthen the copy-and-paste column beside
            // the QR code before the total line. The total is bolValor formatted with N2 in the
            // current culture, e.g. 1234.5 gives 1,234.50 under en-US.
            string[] textoPix = { "Pix Copia e Cola: ", dadosBoleto.pixURL + "\n\n\n\n\n\n\n", "Valor Total:            R$" + string.Format("{0:N2}", dadosBoleto.bolValor) };
            int[] alignPix = { borBranco, borBranco, borBranco };
            Font[] fontPix = { fonteNegrito, fontePadrao, fonteNegrito };

            cPixCopiaCola.AddElement(Relatorio.GerarTabelaColunas(textoPix, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignPix, fontPix));

            //Qr Code
            iTextSharp.text.Image imgQrCode = new BarcodeQRCode(dadosBoleto.pixURL, 30, 30, null).GetImage();
            imgQrCode.Alignment = Image.ALIGN_CENTER;
            imgQrCode.ScaleToFit(100, 100);
            cQrCode.AddElement(imgQrCode);

            // The text, border and font arrays are reassigned together as one-element arrays for
            // the hint under the QR code. This keeps the three parallel arrays the same length.
            textoPix = new[] { "Aponte a câmera do seu celular para este Qr Code e pague o boleto com PIX!" };
            alignPix = new[] { borBranco };
            fontPix = new[] { fontePadrao };
            cQrCode.AddElement(Relatorio.GerarTabelaColunas(textoPix, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignPix, fontPix));

            tPix.AddCell(cPixCopiaCola);
            tPix.AddCell(cQrCode);

            cPix.AddElement(tPix);

            tCabecalho.AddCell(cPix);
        }

        PdfPCell cInfoEmpresa = Relatorio.criaCelula(0, 0, 10, 20, 0);
        //Tabela Informaçoes Empresa   
        float[] hCabecalhoIn = { 0.15f, 0.70f, 0.15f }; //ok
        PdfPTable tCabecalhoIn = Relatorio.criaTabela(3, 100, 0, hCabecalhoIn);

        //Logo Empresa
        PdfPCell cLogoEmpresa = Relatorio.criaCelula(0, 1, 0, 0, 0);
        //Conteudo
        PdfPCell cEmpresa = Relatorio.criaCelula(0, 1, 0, 0, 0);
        //Dados Empresa
        PdfPCell cDadosEmpresa = Relatorio.criaCelula(0, 1, 0, 0, 15);

        // The issuer logo is drawn only for non-null, non-empty byte data. The bytes go through
        // Imagem.ObterImage, are embedded as JPEG, and are scaled to fit 50 by 50 points.
        if (dadosBoleto.cedLogo != null && dadosBoleto.cedLogo.Length > 0)
        {
            Image pdfImage = Image.GetInstance(Imagem.ObterImage(dadosBoleto.cedLogo), ImageFormat.Jpeg);
            pdfImage.Alignment = Image.ALIGN_CENTER;
            pdfImage.ScaleToFit(50f, 50f);
            cLogoEmpresa.AddElement(pdfImage);
        }

        //Dados Empresa
        string[] endereco = dadosBoleto.cedEndereco.Split(new string[] { " FONE: " }, StringSplitOptions.None);
        string[] textoIdentificacaoEmp = { dadosBoleto.cedNome, endereco[0], "CNPJ: " + dadosBoleto.cedCPFCNPJ + " - " + dadosBoleto.cedInscMunicipal };
        int[] alignCopEmp = { borBranco, borBranco, borBranco };
        Font[] fonteCopEmp = { fonteNegrito, fontePadrao, fontePadrao };
        cEmpresa.AddElement(Relatorio.GerarTabelaColunas(textoIdentificacaoEmp, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignCopEmp, fonteCopEmp));

        //Informacoes fatura
        int[] alignFatura = { aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth };
        // The invoice number is numeroNota, a hyphen and serieNFE, with TMP printed when the
        // series is null or empty. For example, 1500 with no series prints 1500-TMP.
        string[] textoIdentificacaoFat = { "FATURA Nº", dadosBoleto.numeroNota + "-" + (string.IsNullOrEmpty(dadosBoleto.serieNFE) ? "TMP" : dadosBoleto.serieNFE), "EMISSÃO:", dadosBoleto.bolDataEmissao.ToString("dd/MM/yyyy"), "VENCIMENTO:", dadosBoleto.bolDataVencimento.ToString("dd/MM/yyyy") };
        int[] alignFatEmp = { borBranco, borBotton, borBranco, borBotton, borBranco, borBranco };
        Font[] fonteFatEmp = { fonteNegrito, fontePadrao, fonteNegrito, fontePadrao, fonteNegrito, fontePadrao };
        cDadosEmpresa.AddElement(Relatorio.gerarTabelaColunas(textoIdentificacaoFat, 1, new float[] { 1f }, alignFatura, 0, 1, 0, alignFatEmp, fonteFatEmp));

        tCabecalhoIn.AddCell(cLogoEmpresa);
        tCabecalhoIn.AddCell(cEmpresa);
        tCabecalhoIn.AddCell(cDadosEmpresa);

        // Adiciona tabela de informacoes da Empresa ao bloco
        cInfoEmpresa.AddElement(tCabecalhoIn);

        // Adiciona bloco de informacoes da Empresa na tabela principal
        tCabecalho.AddCell(cInfoEmpresa);

        //Segunda tabela
        PdfPCell cInfoCliente = Relatorio.criaCelula(0, 0, 0, 10, 0);
        //Tabela Informações Cliente
        float[] hCDC = { 0.7f, 0.15f, 0.15f };
        PdfPTable tCDC = Relatorio.criaTabela(3, 100, 0, hCDC);
        // Cliente
        PdfPCell cCliente = Relatorio.criaCelula(0, 1, 0, 0, 0);
        // CPF
        PdfPCell cCPF = Relatorio.criaCelula(0, 1, 0, 0, 0);
        // Inscrição Estadual
        PdfPCell cInscE = Relatorio.criaCelula(0, 1, 0, 0, 0);

        // Border sums draw the customer box around this column: label top+left (5), name
        // left+bottom (6), address label left+right (12), address left+right+bottom (14). The CPF
        // and state registration columns supply the matching top, bottom and right edges.
        string[] textoIdentificacaoCli = { "CLIENTE:", dadosBoleto.sacCodigo + " - " + dadosBoleto.sacNome, "ENDEREÇO:", dadosBoleto.sacEndereco };
        int[] alignCopCli = { borTop + borLeft, borLeft + borBotton, borLeft + borRigth, borLeft + borRigth + borBotton };
        Font[] fonteCopCli = { fonteNegrito, fontePadrao, fonteNegrito, fontePadrao };
        cCliente.AddElement(Relatorio.GerarTabelaColunas(textoIdentificacaoCli, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignCopCli, fonteCopCli));

        string[] textoIdenCCPF = { "CPF/CNPJ:", dadosBoleto.sacCPFCNPJ };
        int[] alignCCPF = { borTop, borBotton };
        Font[] fonteCCPF = { fonteNegrito, fontePadrao };
        cCPF.AddElement(Relatorio.GerarTabelaColunas(textoIdenCCPF, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignCCPF, fonteCCPF));

        string[] textoIdenCInscE = { "INSC. ESTADUAL:", dadosBoleto.sacInscEstadual };
        int[] alignCInscE = { borTop + borRigth, borBotton + borRigth };
        Font[] fonteCInscE = { fonteNegrito, fontePadrao };
        cInscE.AddElement(Relatorio.GerarTabelaColunas(textoIdenCInscE, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignCInscE, fonteCInscE));

        tCDC.AddCell(cCliente);
        tCDC.AddCell(cCPF);
        tCDC.AddCell(cInscE);

        cInfoCliente.AddElement(tCDC);
        tCabecalho.AddCell(cInfoCliente);

        //Tercera tabela identificação item
        PdfPCell cDetalheItens = Relatorio.criaCelula(0, 0, 3, 3, 0);
        string[] textoDtI = { "Detalhes dos Itens:" };
        int[] alignDtI = { borBranco };
        Font[] fonteDtI = { fonteNegrito };
        cDetalheItens.AddElement(Relatorio.GerarTabelaColunas(textoDtI, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignDtI, fonteDtI));
        tCabecalho.AddCell(cDetalheItens);

        //Quarta tabela detalhe itens
        PdfPCell cInfoItens = Relatorio.criaCelula(0, 0, 10, 0, 0);
        // Tabela Detalhe dos itens

        float[] hItens = { 0.79f, 0.21f };
        PdfPTable tItens = Relatorio.criaTabela(2, 100, 0, hItens);
        // Descrição dos itens
        PdfPCell cDescItens = Relatorio.criaCelula(0, 1, 0, 0, 15);
        // Valores dos itens
        PdfPCell cValorItens = Relatorio.criaCelula(0, 1, 5, 5, 15);

        // The ten textoNF fields print one per line, in field order, in the left 79% column. The
        // text, border and font arrays each hold ten entries to stay parallel.
        string[] textoDtItens = { dadosBoleto.textoNF1, dadosBoleto.textoNF2, dadosBoleto.textoNF3, dadosBoleto.textoNF4, dadosBoleto.textoNF5, dadosBoleto.textoNF6, dadosBoleto.textoNF7, dadosBoleto.textoNF8, dadosBoleto.textoNF9, dadosBoleto.textoNF10 };
        int[] alignDtItem = { borBranco, borBranco, borBranco, borBranco, borBranco, borBranco, borBranco, borBranco, borBranco, borBranco };
        Font[] fonteDtItens = { fontePadrao, fontePadrao, fontePadrao, fontePadrao, fontePadrao, fontePadrao, fontePadrao, fontePadrao, fontePadrao, fontePadrao };
        cDescItens.AddElement(Relatorio.GerarTabelaColunas(textoDtItens, 1, new float[] { 1f }, aliLeft, 0, 1, 0, alignDtItem, fonteDtItens));

        int[] alignDtValor = { aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth };
        // The right column pairs labels with values: rental value, note value and total, each
        // formatted with N2. The total shown is bolValor itself, not a sum computed from the other
        // two values.
        string[] textoDtValores = { "Valor Locação", "R$" + string.Format("{0:N2}", dadosBoleto.valorLocacao), "Valor Nota", "R$" + string.Format("{0:N2}", dadosBoleto.valorNotaNF), "Valor Total", "R$" + string.Format("{0:N2}", dadosBoleto.bolValor) };
        int[] aligFonteDtValor = { borBranco, borBranco, borBranco, borBranco, borBranco, borBranco };
        Font[] fontValDTitens = { fonteNegrito, fonteNegrito, fonteNegrito, fonteNegrito, fonteNegrito, fonteNegrito };
        cValorItens.AddElement(Relatorio.gerarTabelaColunas(textoDtValores, 1, new float[] { 1f }, alignDtValor, 0, 1, 0, aligFonteDtValor, fontValDTitens));

        tItens.AddCell(cDescItens);
        tItens.AddCell(cValorItens);

        cInfoItens.AddElement(tItens);

        tCabecalho.AddCell(cInfoItens);

        return tCabecalho;

    }

    /// <summary>
    /// Writes the three-part slip to Boleto&lt;NossoNumeroOriginal&gt;.pdf in the folder from
    /// Funcoes.RetornaPastaPDF and returns just the file name. Parts print in this order: payer
    /// copy (via 1 strip, body, separator), payer receipt (via 2 strip, body, authentication label,
    /// separator) and compensation slip (via 3 strip, body, label, barcode). Each GeraCorpoBoleto
    /// call runs its own database queries, so one slip queries three times.
    /// </summary>
    public static string MontarBoletoIndividual(Boleto dadosBoleto)
    {
        string arq = Funcoes.RetornaPastaPDF() + "Boleto" + dadosBoleto.NossoNumeroOriginal + ".pdf";
        // Cria o documento de trabalho
        Document PdfReport = new Document(PageSize.A4, 10, 10, 10, 10);
        // FileMode.Create truncates an existing file of the same name, so regenerating a slip for
        // the same number overwrites the earlier PDF.
        FileStream arquivoPdf = new FileStream(arq, FileMode.Create);
        // The writer is kept in a variable because GeraCodigoBarrasBoleto draws the barcode
        // through its DirectContent.
        PdfWriter PdfWriterDoc = PdfWriter.GetInstance(PdfReport, arquivoPdf);
        //Abre o documento de trabalho
        PdfReport.Open();

        try
        {
            // One LineSeparator instance is added after the first and second parts to draw the cut
            // lines between slips.
            VerticalPositionMark seperator = new LineSeparator();
            //Recibo do cliente
            PdfReport.Add(gerarCabecalho(dadosBoleto.bolLinhaDigitavel, dadosBoleto.cedBanco, dadosBoleto.cedDigitoBanco, 1));
            PdfReport.Add(GeraCorpoBoleto(dadosBoleto));
            PdfReport.Add(seperator);
            //Recibo do pagador
            PdfReport.Add(gerarCabecalho("RECIBO DO PAGADOR", dadosBoleto.cedBanco, dadosBoleto.cedDigitoBanco, 2));
            PdfReport.Add(GeraCorpoBoleto(dadosBoleto));
            PdfReport.Add(Relatorio.GerarTabela(new string[] { "- Autenticação Mecânica -" }, new float[] { 1f }, aliRigth, 1, 15, 1, borBranco, fontePadraoTitulos));
            PdfReport.Add(seperator);
            //Ficha de compensacao
            PdfReport.Add(gerarCabecalho(dadosBoleto.bolLinhaDigitavel, dadosBoleto.cedBanco, dadosBoleto.cedDigitoBanco, 3));
            PdfReport.Add(GeraCorpoBoleto(dadosBoleto));
            PdfReport.Add(Relatorio.GerarTabela(new string[] { "- Autenticação Mecânica - Ficha de Compensação -" }, new float[] { 1f }, aliRigth, 1, 4, 1, borBranco, fontePadraoTitulos));
            // The barcode is added only when bolCodigoDeBarras has text. Without it the file still
            // holds all three parts.
            if (!string.IsNullOrEmpty(dadosBoleto.bolCodigoDeBarras)) PdfReport.Add(GeraCodigoBarrasBoleto(dadosBoleto.bolCodigoDeBarras, PdfWriterDoc));
            // Close has to run before returning, because it completes the PDF in the stream. The
            // finally block then disposes the document and the stream.
            PdfReport.Close();

            // Returns the text after the last backslash, e.g. C:\pdf\Boleto123.pdf gives
            // Boleto123.pdf. A path without a backslash gives LastIndexOf -1, so the start is 0
            // and the whole string is returned.
            return arq.Substring(arq.LastIndexOf("\\") + 1, arq.Length - (arq.LastIndexOf("\\") + 1));

        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception that carries only the original message.
            // Callers therefore cannot catch it by the original exception type.
            throw new Exception(ex.Message);
        }
        finally
        {
            PdfReport.Dispose();
            // iTextSharp.LGPLv2.Core leaves the file open when the document closes (iTextSharp 5 closed it),
            // which blocks the next print of the same slip.
            arquivoPdf.Dispose();
        }
    }

    /// <summary>
    /// Writes the invoice layout under the same Boleto&lt;NossoNumeroOriginal&gt;.pdf name as
    /// MontarBoletoIndividual, so the two methods replace each other's file for the same number.
    /// The file holds the invoice block, a separator, then one compensation slip: via 3 strip,
    /// GeraCorpoBoletoFatura2 body, authentication label and barcode. The barcode here is always
    /// added.
    /// </summary>
    public static string MontarBoletoFatura2(Boleto dadosBoleto)
    {
        string arq = Funcoes.RetornaPastaPDF() + "Boleto" + dadosBoleto.NossoNumeroOriginal + ".pdf";
        // Cria o documento de trabalho
        Document PdfReport = new Document(PageSize.A4, 10, 10, 10, 10);
        FileStream arquivoPdf = new FileStream(arq, FileMode.Create);
        PdfWriter PdfWriterDoc = PdfWriter.GetInstance(PdfReport, arquivoPdf);
        //Abre o documento de trabalho
        PdfReport.Open();
        VerticalPositionMark seperator = new LineSeparator();
        //Recibo do cliente
        PdfReport.Add(gerarCabecalhoFatura2(dadosBoleto));
        PdfReport.Add(seperator);
        //Recibo do banco
        PdfReport.Add(gerarCabecalho(dadosBoleto.bolLinhaDigitavel, dadosBoleto.cedBanco, dadosBoleto.cedDigitoBanco, 3));
        PdfReport.Add(GeraCorpoBoletoFatura2(dadosBoleto));
        PdfReport.Add(Relatorio.GerarTabela(new string[] { "- Autenticação Mecânica - Ficha de Compensação -" }, new float[] { 1f }, aliRigth, 1, 4, 1, borBranco, fontePadraoTitulos));
        PdfReport.Add(GeraCodigoBarrasBoleto(dadosBoleto.bolCodigoDeBarras, PdfWriterDoc));
        PdfReport.Close();
        // The stream is disposed right after Close, so the file is released before its name is
        // returned.
        arquivoPdf.Dispose();

        return arq.Substring(arq.LastIndexOf("\\") + 1, arq.Length - (arq.LastIndexOf("\\") + 1));

    }

    /// <summary>
    /// Builds the slip body as a one-cell table holding two blocks. The first is a two-column grid:
    /// 79% on the left for payment place, beneficiary, document fields, instructions, fine,
    /// interest and messages, and 21% on the right for due date, agency, our number and amounts.
    /// Below it sits a boxed payer block, which also prints keys read from the Chaves table when
    /// the company check in Funcoes.Pesquisa allows it.
    /// </summary>
    private static PdfPTable GeraCorpoBoleto(Boleto dadosBoleto)
    {
        float[] alturaLinhasBoleto = { 1f };
        PdfPTable tCorpoBoleto = Relatorio.criaTabela(1, 100, 0, alturaLinhasBoleto);
        PdfPCell cCorpoBoleto = Relatorio.criaCelula(0, 0, 0, 0, 0);

        float[] colunasCorpoBoleto = { 0.79f, 0.21f }; //ok
        PdfPTable tCorpoBoletoPrinc = Relatorio.criaTabela(2, 100, 0, colunasCorpoBoleto);
        PdfPCell cColDadosPrinc = Relatorio.criaCelula(0, 1, 0, 0, 15);
        PdfPCell cColDadosSecd = Relatorio.criaCelula(0, 1, 0, 0, 15);
        // Five texts: payment place label and value, beneficiary label, name with CNPJ, and
        // address. The borders put a bottom line under the payment place and under the address to
        // split the sections.
        string[] conteudo = { "Local de Pagamento", dadosBoleto.bolIsntrucao, "Beneficiário", dadosBoleto.cedNome + " - CNPJ: " + dadosBoleto.cedCPFCNPJ, dadosBoleto.cedEndereco };
        int[] aligContCorpo = { borBranco, borBotton, borBranco, borBranco, borBotton };
        Font[] fonteTexto = { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fonteNegrito, fontePadrao, fontePadrao };
        cColDadosPrinc.AddElement(Relatorio.GerarTabelaColunas(conteudo, 1, alturaLinhasBoleto, aliLeft, 0, 1, 0, aligContCorpo, fonteTexto));

        conteudo = new string[] { "Data do Documento", "Nº Documento", "Esp. Doc.", "Aceite", "Dt.Proc." };
        float[] colunas = { 1f, 1.3f, 1f, 0.7f, 1f };
        // The label row and the value row below share the same column widths, so each label sits
        // over its value. Labels carry a right border, and values carry right plus bottom (8 + 2 =
        // 10).
        cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, aliLeft, 0, 1, 0, borRigth, fontePadraoTitulos));

        int[] alinh = { aliLeft, aliCenter, aliLeft, aliLeft, aliRigth };
        // Both the document date and the processing date show bolDataEmissao. The species DM and
        // the acceptance N are fixed texts.
        conteudo = new string[] { dadosBoleto.bolDataEmissao.ToString("dd/MM/yyyy"), dadosBoleto.bolNumeroDocumento, "DM", "N", dadosBoleto.bolDataEmissao.ToString("dd/MM/yyyy") };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, alinh, 0, 1, 0, (borRigth + borBotton), fontePadrao));

        conteudo = new string[] { "Uso do Banco", "Carteira", "Especie", "Quantidade", "Valor" };
        colunas = new float[] { 1f, 0.8f, 0.5f, 1f, 1.7f };
        cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, 0, 0, 1, 0, borRigth, fontePadraoTitulos));

        alinh = new int[] { aliLeft, aliCenter, aliLeft, aliLeft, aliRigth };
        // Only the wallet and the currency are filled in. The bank-use, quantity and value cells
        // hold a single space.
        conteudo = new string[] { " ", dadosBoleto.cedCarteira, "R$", " ", " " };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, alinh, 0, 1, 0, (borRigth + borBotton), fontePadrao));

        fonteTexto = new Font[] { fontePadraoTitulos, fonteNegrito, fontePadrao };
        conteudo = new string[] { "\"Instruções(Texto de responsabilidade do Beneficiário)\"", "Ref.Duplicata:", dadosBoleto.bolNumero };
        colunas = new float[] { 0.7f, 0.15f, 0.15f };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, aliLeft, 1, 2, 0, borBranco, fonteTexto));

        fonteTexto = new Font[] { fontePadrao, fontePadrao, fonteNegrito, fontePadrao };
        // The fine is a percentage of the slip value: bolValor 200.00 with bolMulta 2 gives 200 *
        // 2 / 100 = 4.00. The NFS-e cell is blank when serieNFE is exactly TMP; otherwise
        // retornaInformacaoNFSe formats it.
        conteudo = new string[] { "MULTA DE", "R$ " + string.Format("{0:N2}", (dadosBoleto.bolValor * dadosBoleto.bolMulta / 100)) + " APOS O VENCIMENTO", dadosBoleto.tituloNFSe
            , dadosBoleto.serieNFE == "TMP"  ? string.Empty : retornaInformacaoNFSe(dadosBoleto) };
        colunas = new float[] { 0.1f, 0.6f, 0.15f, 0.15f };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, aliLeft, 1, 2, 2, borBranco, fonteTexto));

        // Daily interest follows the same rule with bolJuros: 200.00 with 0.033 gives 0.066,
        // printed as 0.07 by N2.
        conteudo = new string[] { "JUROS DE", "R$ " + string.Format("{0:N2}", (dadosBoleto.bolValor * dadosBoleto.bolJuros / 100)) + " AO DIA", "" };
        colunas = new float[] { 0.1f, 0.6f, 0.3f };
        cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, aliLeft, 1, 4, 0, borBranco, fontePadrao));

        // The collection-fee notice is printed only when bolTaxaBoleto is false and bolTarifa is
        // above zero, e.g. a fee of 3.5 prints R$ 3.50.
        if (!dadosBoleto.bolTaxaBoleto && dadosBoleto.bolTarifa > 0)
        {
            conteudo = new string[] { "ESTÁ INCLUSO NO BOLETO O VALOR DE R$ " + string.Format("{0:N2}", dadosBoleto.bolTarifa) + " A TÍTULO DE DESPESAS DE COBRANÇA" };
            colunas = new float[] { 0.1f };
            cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, aliLeft, 1, 4, 0, borBranco, fontePadrao));
        }

        // Protest and free-text messages print on separate lines. A null or empty message still
        // produces its row.
        conteudo = new string[] { dadosBoleto.bolMsgProtesto, dadosBoleto.bolMsgLivre };
        fonteTexto = new Font[] { fontePadrao, fontePadrao };
        aligContCorpo = new int[] { borBranco, borBranco };
        colunas = new float[] { 1f };

        cColDadosPrinc.AddElement(Relatorio.GerarTabelaColunas(conteudo, 1, colunas, aliLeft, 1, 2, 4, aligContCorpo, fonteTexto));

        // The right column holds nine label/value pairs, with labels left-aligned and values
        // right-aligned. A bottom border under each value closes every pair with a line. Only the
        // due date, agency code, our number and document value carry data; the other values hold a
        // space.
        int[] aligContCorpo2 = { aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth };
        aligContCorpo = new int[] { borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton };
        conteudo = new string[] { "Vencimento", dadosBoleto.bolDataVencimento.ToString("dd/MM/yyyy"),
                                        "Agência/Codigo do Beneficiário", dadosBoleto.bolAgenciaCodigoCedente,
                                        "Nosso Numero", dadosBoleto.bolNossoNumero,
                                        "(=)Valor do Documento", string.Format("{0:N2}", dadosBoleto.bolValor),
                                        "(-)Desconto", " ",
                                        "(-)Outras deduções/Abatimento", " ",
                                        "(+)Mora/Multa", " ",
                                        "(+)Outros Acrescimos", " ",
                                        "(=)Valor Cobrado", " " };
        fonteTexto = new Font[] { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao};

        cColDadosSecd.AddElement(Relatorio.gerarTabelaColunas(conteudo, 1, new float[] { 1f }, aligContCorpo2, 0, 1, 1, aligContCorpo, fonteTexto));

        // Keys are gathered into a comma list, e.g. rows K1 and K2 give "K1, K2, ". The trailing
        // ", " is trimmed when the payer block is built.
        string chaves = string.Empty;

        // Each body build opens its own connection from Funcoes.ConnString(false). The payer code
        // is bound as a parameter of the query.
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand comm = new SqlCommand("SELECT Chave FROM Chaves WHERE CodCliente = @CodCliente", conn))
            {
                comm.Parameters.AddWithValue("@CodCliente", dadosBoleto.sacCodigo);
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        chaves += Convert.ToString(Funcoes.DbNull(dr, "Chave"));
                        chaves += ", ";
                    }
                }
            }
        }

        // Keys are shown only when COUNT(1) finds no Empresas row for this bolCodigoEmpresa among
        // the listed units. A match hides both the Chaves label and the list.
        bool exibeChaves = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "Empresas", "Unidade in (619, 639, 640, 641, 642, 643, 644, 659) AND CodEmpresa = " + dadosBoleto.bolCodigoEmpresa, false)) == 0;

        // Bloco de informacoes de pagador
        var cellPagador = Relatorio.criaCelula(0, 0, 1, 1, borBox);
        var tPagador = Relatorio.criaTabela(1, 100, 0, new float[] { 1f });

        // Name and nome fantasia are joined with no separator, e.g. ACME and LOJA give ACMELOJA,
        // followed by " - " and the CPF/CNPJ.
        var pagador = Funcoes.PadLeft(dadosBoleto.sacCodigo, 6) + "-" + dadosBoleto.sacNome + dadosBoleto.sacNomeFantasia +
            " - " + dadosBoleto.sacCPFCNPJ;

        // Trimming removes the last two characters, so "K1, K2, " becomes "K1, K2". A list of
        // length 2 or less, meaning no rows or one empty key giving ", ", prints nothing.
        string[] textoCli = { "Pagador: ", pagador, exibeChaves ? "Chaves:" : "", exibeChaves ? (chaves.Length > 2 ? chaves.Remove(chaves.Length - 2, 2) : "") : "" };
        Font[] fonteTextoCli = { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao };
        // Column widths are 7% for the payer label, 73% for the payer text, 7% for the keys label
        // and 13% for the keys.
        float[] alturaCli = { 0.07f, 0.73f, 0.07f, 0.13f };
        cellPagador.AddElement(Relatorio.gerarTabela(textoCli, alturaCli, aliLeft, 1, 3, 1, 0, fonteTextoCli));

        var aligValCli = new float[] { 0.07f, 0.93f };
        // The empty first cell, 7% wide like the payer label column, keeps the address aligned
        // under the payer text.
        cellPagador.AddElement(Relatorio.GerarTabela(new string[] { "", dadosBoleto.sacEndereco }, aligValCli,
            aliLeft, 1, 3, 1, 0, fontePadrao));

        var aligClient = new float[] { 0.12f, 0.83f };
        cellPagador.AddElement(Relatorio.GerarTabela(new string[] { "Sacador/Avalista:", " " }, aligClient, aliLeft, 1, 2, 1, borBranco, fontePadraoTitulos));

        tPagador.AddCell(cellPagador);

        // The two-column grid goes into the body cell before the payer table, which is why the
        // payer block prints below the grid.
        tCorpoBoletoPrinc.AddCell(cColDadosPrinc);
        tCorpoBoletoPrinc.AddCell(cColDadosSecd);
        cCorpoBoleto.AddElement(tCorpoBoletoPrinc);

        cCorpoBoleto.AddElement(tPagador);

        tCorpoBoleto.AddCell(cCorpoBoleto);

        return tCorpoBoleto;
    }

    /// <summary>
    /// Builds the same body as GeraCorpoBoleto, with the same queries, fine, interest, fee and key
    /// rules. The date row differs: Dt. Emissão shows DateTime.Now, the day the PDF is generated,
    /// and Data do Documento shows bolDataEmissao. Because the code is duplicated, a change to one
    /// body does not carry over to the other.
    /// </summary>
    private static PdfPTable GeraCorpoBoletoFatura2(Boleto dadosBoleto)
    {
        float[] alturaLinhasBoleto = { 1f };
        PdfPTable tCorpoBoleto = Relatorio.criaTabela(1, 100, 0, alturaLinhasBoleto);
        PdfPCell cCorpoBoleto = Relatorio.criaCelula(0, 0, 0, 0, 0);

        float[] colunasCorpoBoleto = { 0.79f, 0.21f };//ok
        PdfPTable tCorpoBoletoPrinc = Relatorio.criaTabela(2, 100, 0, colunasCorpoBoleto);
        PdfPCell cColDadosPrinc = Relatorio.criaCelula(0, 1, 0, 0, 15);
        PdfPCell cColDadosSecd = Relatorio.criaCelula(0, 1, 0, 0, 15);

        string[] conteudo = { "Local de Pagamento", dadosBoleto.bolIsntrucao, "Beneficiário", dadosBoleto.cedNome + " - CNPJ: "
            + dadosBoleto.cedCPFCNPJ, dadosBoleto.cedEndereco };
        int[] aligContCorpo = { borBranco, borBotton, borBranco, borBranco, borBotton };
        Font[] fonteTexto = { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fonteNegrito, fontePadrao, fontePadrao };
        cColDadosPrinc.AddElement(Relatorio.GerarTabelaColunas(conteudo, 1, alturaLinhasBoleto, aliLeft, 0, 1, 0, aligContCorpo, fonteTexto));

        conteudo = new string[] { "Dt. Emissão", "Nº Documento", "Esp. Doc.", "Aceite", "Data do Documento" };
        float[] colunas = { 1f, 1.3f, 1f, 0.7f, 1f };
        cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, aliLeft, 0, 1, 0, borRigth, fontePadraoTitulos));

        int[] alinh = { aliLeft, aliCenter, aliLeft, aliLeft, aliRigth };
        // In the dd/MM/yyyy pattern, "/" is the date separator of the current culture, so the
        // separator printed follows the server's culture settings.
        conteudo = new string[] { DateTime.Now.ToString("dd/MM/yyyy"), dadosBoleto.bolNumeroDocumento, "DM", "N", dadosBoleto.bolDataEmissao.ToString("dd/MM/yyyy") };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, alinh, 0, 1, 0, (borRigth + borBotton), fontePadrao));

        conteudo = new string[] { "Uso do Banco", "Cateira", "Especie", "Quantidade", "Valor" };
        colunas = new float[] { 1f, 0.8f, 0.5f, 1f, 1.7f };
        cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, 0, 0, 1, 0, borRigth, fontePadraoTitulos));

        alinh = new int[] { aliLeft, aliCenter, aliLeft, aliLeft, aliRigth };
        conteudo = new string[] { " ", dadosBoleto.cedCarteira, "R$", " ", " " };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, alinh, 0, 1, 0, (borRigth + borBotton), fontePadrao));

        fonteTexto = new iTextSharp.text.Font[] { fontePadraoTitulos, fonteNegrito, fontePadrao };
        conteudo = new string[] { "\"Instruções(Texto de responsabilidade do Beneficiário)\"", "Ref.Duplicata:", dadosBoleto.bolNumero };
        colunas = new float[] { 0.7f, 0.15f, 0.15f };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, aliLeft, 1, 2, 0, borBranco, fonteTexto));

        fonteTexto = new Font[] { fontePadrao, fontePadrao, fonteNegrito, fontePadrao };
        // The fine uses the same percentage rule as the other body: bolValor * bolMulta / 100. The
        // NFS-e cell is blank when serieNFE is exactly TMP.
        conteudo = new string[] { "MULTA DE", "R$ " + string.Format("{0:N2}", dadosBoleto.bolValor * dadosBoleto.bolMulta / 100) + " APOS O VENCIMENTO", dadosBoleto.tituloNFSe
            , dadosBoleto.serieNFE == "TMP" ? string.Empty : retornaInformacaoNFSe(dadosBoleto) };
        colunas = new float[] { 0.1f, 0.6f, 0.15f, 0.15f };
        cColDadosPrinc.AddElement(Relatorio.gerarTabela(conteudo, colunas, aliLeft, 1, 2, 2, borBranco, fonteTexto));

        conteudo = new string[] { "JUROS DE", "R$ " + string.Format("{0:N2}", dadosBoleto.bolValor * dadosBoleto.bolJuros / 100) + " AO DIA", "" };
        colunas = new float[] { 0.1f, 0.6f, 0.3f };
        cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, aliLeft, 1, 4, 0, borBranco, fontePadrao));

        // The fee notice appears under the same condition as in GeraCorpoBoleto: bolTaxaBoleto
        // false and bolTarifa above zero.
        if (!dadosBoleto.bolTaxaBoleto && dadosBoleto.bolTarifa > 0)
        {
            conteudo = new string[] { "ESTÁ INCLUSO NO BOLETO O VALOR DE R$ " + string.Format("{0:N2}", dadosBoleto.bolTarifa) + " A TÍTULO DE DESPESAS DE COBRANÇA" };
            colunas = new float[] { 0.1f };
            cColDadosPrinc.AddElement(Relatorio.GerarTabela(conteudo, colunas, aliLeft, 1, 4, 0, borBranco, fontePadrao));
        }
        conteudo = new string[] { dadosBoleto.bolMsgProtesto, dadosBoleto.bolMsgLivre };
        fonteTexto = new Font[] { fontePadrao, fontePadrao };
        aligContCorpo = new int[] { borBranco, borBranco };
        colunas = new float[] { 1f };

        cColDadosPrinc.AddElement(Relatorio.GerarTabelaColunas(conteudo, 1, colunas, aliLeft, 1, 2, 4, aligContCorpo, fonteTexto));

        int[] aligContCorpo2 = { aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth, aliLeft, aliRigth };
        aligContCorpo = new int[] { borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton };
        conteudo = new string[] { "Vencimento", dadosBoleto.bolDataVencimento.ToString("dd/MM/yyyy"),
                                        "Agência/Codigo do Beneficiário", dadosBoleto.bolAgenciaCodigoCedente,
                                        "Nosso Numero", dadosBoleto.bolNossoNumero,
                                        "(=)Valor do Documento", string.Format("{0:N2}", dadosBoleto.bolValor),
                                        "(-)Desconto", " ",
                                        "(-)Outras deduções/Abatimento", " ",
                                        "(+)Mora/Multa", " ",
                                        "(+)Outros Acrescimos", " ",
                                        "(=)Valor Cobrado", " " };
        fonteTexto = new Font[] { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao,
                                            fontePadraoTitulos, fontePadrao};

        cColDadosSecd.AddElement(Relatorio.gerarTabelaColunas(conteudo, 1, new float[] { 1f }, aligContCorpo2, 0, 1, 1, aligContCorpo, fonteTexto));

        // Builds the same comma-separated key list as GeraCorpoBoleto, with a trailing ", " that
        // is trimmed when the payer text is built.
        string chaves = "";

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand comm = new SqlCommand("SELECT Chave FROM Chaves WHERE CodCliente = @CodCliente", conn))
            {
                comm.Parameters.AddWithValue("@CodCliente", dadosBoleto.sacCodigo);
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        chaves += Convert.ToString(Funcoes.DbNull(dr, "Chave"));
                        chaves += ", ";
                    }
                }
            }
        }

        // The key list is hidden when the company belongs to one of the listed units, as in
        // GeraCorpoBoleto.
        bool exibeChaves = Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "Empresas", "Unidade in (619, 639, 640, 641, 642, 643, 644, 659) AND CodEmpresa = " + dadosBoleto.bolCodigoEmpresa, false)) == 0;

        // Bloco de informacoes de pagador
        var cellPagador = Relatorio.criaCelula(0, 0, 1, 1, borBox);
        var tPagador = Relatorio.criaTabela(1, 100, 0, new float[] { 1f });

        var pagador2 = Funcoes.PadLeft(dadosBoleto.sacCodigo, 6) + "-" + dadosBoleto.sacNome + dadosBoleto.sacNomeFantasia +
            " - " + dadosBoleto.sacCPFCNPJ;

        // Keys are trimmed the same way: the last two characters are removed, and a list of two
        // characters or fewer prints as empty.
        string[] textoCli = { "Pagador: ", pagador2, exibeChaves ? "Chaves:" : "", exibeChaves ? (chaves.Length > 2 ? chaves.Remove(chaves.Length - 2, 2) : "") : "" };
        Font[] fonteTextoCli = { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao };
        float[] alturaCli = { 0.07f, 0.73f, 0.07f, 0.13f };
        cellPagador.AddElement(Relatorio.gerarTabela(textoCli, alturaCli, aliLeft, 1, 3, 1, 0, fonteTextoCli));

        var aligValCli = new float[] { 0.07f, 0.93f };
        cellPagador.AddElement(Relatorio.GerarTabela(new string[] { "", dadosBoleto.sacEndereco }, aligValCli,
            aliLeft, 1, 3, 1, 0, fontePadrao));

        var aligClient = new float[] { 0.12f, 0.83f };
        cellPagador.AddElement(Relatorio.GerarTabela(new string[] { "Sacador/Avalista:", " " }, aligClient, aliLeft, 1, 2, 1, borBranco, fontePadraoTitulos));

        tPagador.AddCell(cellPagador);

        tCorpoBoletoPrinc.AddCell(cColDadosPrinc);
        tCorpoBoletoPrinc.AddCell(cColDadosSecd);
        cCorpoBoleto.AddElement(tCorpoBoletoPrinc);

        cCorpoBoleto.AddElement(tPagador);

        tCorpoBoleto.AddCell(cCorpoBoleto);

        return tCorpoBoleto;
    }

    /// <summary>
    /// Left-pads codNFE with zeros to eight characters, then appends "-" and the series unless the
    /// series is empty or the code already holds a hyphen. For example, 1234 with A1 gives
    /// 00001234-A1, and 12-3 gives 000012-3. A null codNFE throws here.
    /// </summary>
    private static string retornaInformacaoNFSe(Boleto dadosBoleto)
    {
        return string.Format("{0}{1}", dadosBoleto.codNFE.PadLeft(8, '0'), !string.IsNullOrEmpty(dadosBoleto.serieNFE) && !dadosBoleto.codNFE.Contains("-") ? string.Format("-{0}", dadosBoleto.serieNFE) : string.Empty);
    }

    /// <summary>
    /// Renders the code as a barcode image through the writer's DirectContent, with no printed
    /// digits (Font null) and bars 32 points tall. The image fills the width of a one-column table
    /// built with 53 as its width argument, where the other tables here pass 100.
    /// </summary>
    private static PdfPTable GeraCodigoBarrasBoleto(string codigo, PdfWriter pdfWriter)
    {
        PdfPCell cel = new PdfPCell();
        cel.Border = 0;
        BarcodeInter25 _BarCode = new BarcodeInter25();
        _BarCode.CodeType = iTextSharp.text.pdf.Barcode.CODABAR;
        _BarCode.Code = codigo;
        _BarCode.Font = null;
        _BarCode.BarHeight = 32f;

        PdfContentByte pdfContentByte = pdfWriter.DirectContent;
        // CreateImageWithBarcode needs the content byte of the writer that writes this document,
        // which is why callers pass their PdfWriter in.
        Image img = _BarCode.CreateImageWithBarcode(pdfContentByte, null, null);

        img.WidthPercentage = 100f;
        cel.AddElement(img);

        PdfPTable table = Relatorio.criaTabela(1, 53, 0, new float[] { 1f });
        table.AddCell(cel);
        return table;
    }

    #endregion
}
