/*
 * Builds a bank payment slip as an A4 PDF with iTextSharp. It has two parts: a payer's receipt and
 * a clearing slip. Each part is a bank header followed by the same body grid, and the second part
 * ends with a barcode. montarBoletoIndividual drives the flow: it opens the document and writer,
 * then calls gerarCabecalho and GeraCorpoBoleto once per part. It calls GeraCodigoBarrasBoleto
 * last, and that method draws on the writer's direct content, so it must run while the document is
 * still open. The layout tables come from Relatorio helpers, and the static fonts and
 * border/alignment aliases are shared by every call.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Web;

namespace BoletoBancario
{
    public class GerarBoletos
    {
        /// <summary>
        /// Captions use this 7 pt font and values use 8 pt, with 8 pt bold for emphasised values.
        /// The typeable line uses 12 pt bold and the bank code uses 14 pt bold. These are static
        /// instances shared by all slips.
        /// </summary>
        public static Font fontePadraoTitulos = FontFactory.GetFont("Arial", 7f, Font.NORMAL, BaseColor.BLACK);
        public static Font fontePadrao = FontFactory.GetFont("Arial", 8f, Font.NORMAL, BaseColor.BLACK);
        public static Font fonteNegrito = FontFactory.GetFont("Arial", 8f, Font.BOLD, BaseColor.BLACK);
        public static Font fonteCabecalho = FontFactory.GetFont("Arial", 12f, Font.BOLD, BaseColor.BLACK);
        public static Font fonteBanco = FontFactory.GetFont("Arial", 14f, Font.BOLD, BaseColor.BLACK);

        /// <summary>
        /// Short aliases for iText border flags. The flags are distinct bits, so a sum such as
        /// borRigth + borBotton draws both sides.
        /// </summary>
        private static int borBranco = PdfPCell.NO_BORDER;
        private static int borBotton = PdfPCell.BOTTOM_BORDER;
        private static int borTop = PdfPCell.TOP_BORDER;
        private static int borBox = PdfPCell.BOX;
        private static int borRigth = PdfPCell.RIGHT_BORDER;
        private static int borLeft = PdfPCell.LEFT_BORDER;

        /// <summary>
        /// Alignment aliases. ALIGN_LEFT is 0 in iText, so a literal 0 passed as an alignment means
        /// the same as aliLeft.
        /// </summary>
        private static int aliLeft = PdfPCell.ALIGN_LEFT;
        private static int aliRigth = PdfPCell.ALIGN_RIGHT;
        private static int aliCenter = PdfPCell.ALIGN_CENTER;


        /// <summary>
        /// Builds the three-cell header row: the logo, the bank code with its check digit, and a
        /// right-aligned text. That text is the typeable line on the clearing slip and a caption on
        /// the receipt.
        /// </summary>
        private static PdfPTable gerarCabecalho(string linhaDigitavel, string CodBanco, string digitoBanco)
        {
            PdfPCell celLogo = new PdfPCell();
            celLogo.Border = borRigth;
            // Reads the logo from the logos folder under the application base directory, named B
            // plus the bank code; for example, CodBanco "001" reads B001.jpg. If the file is
            // missing, Image.GetInstance throws and the exception leaves montarBoletoIndividual.
            Image img = Image.GetInstance(System.AppDomain.CurrentDomain.BaseDirectory + @"\logos\B" + CodBanco + ".jpg");
            img.SpacingBefore = 15;
            // The fixed height of 40 keeps the header row at the same height whatever the image
            // size.
            celLogo.FixedHeight = 40;
            celLogo.HorizontalAlignment = aliCenter;
            celLogo.AddElement(img);

            // Relative widths that sum to 1: logo 16 %, bank code 12 %, text 72 %.
            float[] colunas = new float[] { .16f, .12f, .72f };
            PdfPTable tbCabeca = Relatorio.criaTabela(3, 100f, 0, colunas);
            tbCabeca.AddCell(celLogo);
            // Bank code and digit are joined by a hyphen; for example, "001" and "9" print as
            // "001-9".
            tbCabeca.AddCell(Relatorio.gerarCelula(CodBanco + "-" + digitoBanco, GerarBoletos.aliCenter, 6, 3, 2, borRigth, fonteBanco));
            tbCabeca.AddCell(Relatorio.gerarCelula(linhaDigitavel, GerarBoletos.aliRigth, 6, 3, 2, borBotton, fonteCabecalho));

            return tbCabeca;
        }

        /// <summary>
        /// Renders one slip into a new timestamped PDF on disk and then opens it. Nothing is
        /// returned, so the caller never gets the path.
        /// </summary>
        public static void montarBoletoIndividual(Boleto dadosBoleto)
        {

            // The name holds day, month, year, 12-hour hour, minutes and seconds. FileMode.Create
            // overwrites an existing file with the same name.
            string caminho = @"D:\BoletoIndividual" + String.Format("{0:ddMMyyyyhhmmss}", DateTime.Now) + ".pdf";
            // A4 page with 7 pt margins on all four sides.
            Document documento = new Document(PageSize.A4, 7f, 7f, 7f, 7f);
            PdfWriter wrt = PdfWriter.GetInstance(documento, new FileStream(caminho, FileMode.Create));
            // The document must be open before any Add call and before the barcode uses the
            // writer's direct content.
            documento.Open();

            var stp = new iTextSharp.text.pdf.draw.LineSeparator();
            //Recibo do sacado
            documento.Add(GerarBoletos.gerarCabecalho("RECIBO DO SACADO", dadosBoleto.cedBanco, dadosBoleto.cedDigitoBanco));
            documento.Add(GeraCorpoBoleto(dadosBoleto));
            documento.Add(Relatorio.GerarTabela(new string[] { "- Autenticação Mecânica -" }, new float[] { 1f }, aliRigth, 1, 15, 1, borBranco, fontePadraoTitulos));
            // A horizontal rule separates the receipt from the clearing slip.
            documento.Add(stp);

            //Ficha de compensação
            documento.Add(GerarBoletos.gerarCabecalho(dadosBoleto.bolLinhaDigitavel, dadosBoleto.cedBanco, dadosBoleto.cedDigitoBanco));
            // GeraCorpoBoleto builds new table objects on every call, so the body appears twice
            // without sharing instances.
            documento.Add(GeraCorpoBoleto(dadosBoleto));
            documento.Add(Relatorio.GerarTabela(new string[] { "- Autenticação Mecânica - Ficha de Compensação -" }, new float[] { 1f }, aliRigth, 1, 4, 1, GerarBoletos.borBranco, fontePadraoTitulos));
            // The barcode is added last, built from bolCodigoDeBarras.
            documento.Add(GerarBoletos.GeraCodigoBarrasBoleto(dadosBoleto.bolCodigoDeBarras, wrt));

            // Close completes the PDF file, and it has to come before the file is opened below.
            documento.Close();
            // Opens the finished file with the program associated with .pdf on the machine running
            // this code.
            System.Diagnostics.Process.Start(caminho);
        }

        /// <summary>
        /// Builds the body as one outer table. A left block (payment place, payee, document data,
        /// instructions, fees, messages) sits beside a right column of caption/value pairs, with
        /// the payer box underneath.
        /// </summary>
        private static PdfPTable GeraCorpoBoleto(Boleto dadosBoleto)
        {
            PdfPTable tbPrincipal = Relatorio.criaTabela(1, 100, 0, new float[] { 1f });
            int[] aligns;
            string[] textos;
            int[] bordas;
            float[] larguras;
            Font[] cores;

            PdfPCell celPrincipal = Relatorio.criaCelula(0, 0, 0, 0, 0);

            PdfPTable tbPrincipal2 = Relatorio.criaTabela(2, 100, 0, new float[] { 6f, 1.5f });
            // The left block takes 75 % of the width and the right column 25 %.
            PdfPTable tbCorpoEsquerda = Relatorio.criaTabela(2, 100, 0, new float[] { .75f, 0.25f });

            PdfPCell cellEsquerda = Relatorio.criaCelula(0, 1, 0, 0, 15);
            PdfPCell cellDireita = Relatorio.criaCelula(0, 1, 0, 0, 15);

            // Five stacked rows: caption, instruction text, payee caption, payee name with CNPJ,
            // and payee address. The bordas array puts bottom rules under the instruction and the
            // address only.
            textos = new string[] { "Local de Pagamento", dadosBoleto.bolIsntrucao,
                                    "Cedente",dadosBoleto.cedNome + " - CNPJ:" + dadosBoleto.cedCPFCNPJ , dadosBoleto.cedEndereco};
            bordas = new int[] { borBranco, borBotton, borBranco, borBranco, borBotton };
            cores = new Font[] { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fonteNegrito, fontePadrao, fontePadrao };
            cellEsquerda.AddElement(Relatorio.GerarTabelaColunas(textos, 1, new float[] { 1f }, GerarBoletos.aliLeft, 0, 1, 0, bordas, cores));

            // The caption row and the value row below it share larguras, so each value lines up
            // under its caption.
            textos = new string[] { "Data do Documento", "Nº Documento", "Esp. Doc.", "Aceite", "Dt.Proc." };
            larguras = new float[] { 1f, 1.3f, 1f, 0.7f, 1f };
            cellEsquerda.AddElement(Relatorio.GerarTabela(textos, larguras, aliLeft, 0, 1, 0, borRigth, fontePadraoTitulos));
            aligns = new int[] { GerarBoletos.aliLeft, GerarBoletos.aliCenter, GerarBoletos.aliLeft, GerarBoletos.aliLeft, GerarBoletos.aliRigth };
            // Both dates print as dd/MM/yyyy, and the Esp. Doc. and Aceite values are fixed at
            // "DM" and "N".
            textos = new string[] { dadosBoleto.bolDataEmissao.ToString("dd/MM/yyyy"), dadosBoleto.bolNumeroDocumento, "DM", "N", dadosBoleto.bolDataProcessamento.ToString("dd/MM/yyyy") };
            cellEsquerda.AddElement(Relatorio.gerarTabela(textos, larguras, aligns, 0, 1, 0, borRigth + borBotton, fontePadrao));

            textos = new string[] { "Uso do Banco", "Cateira", "Especie", "Quantidade", "Valor" };
            larguras = new float[] { 1f, .8f, 0.5f, 1f, 1.7f };
            // The alignment argument here is the literal 0, which is left.
            cellEsquerda.AddElement(Relatorio.GerarTabela(textos, larguras, 0, 0, 1, 0, borRigth, fontePadraoTitulos));
            aligns = new int[] { GerarBoletos.aliLeft, GerarBoletos.aliCenter, GerarBoletos.aliLeft, GerarBoletos.aliLeft, GerarBoletos.aliRigth };
            // Only the carteira and the "R$" currency are filled; the other cells hold a single
            // space.
            textos = new string[] { " ", dadosBoleto.cedCarteira, "R$", " ", " " };
            cellEsquerda.AddElement(Relatorio.gerarTabela(textos, larguras, aligns, 0, 1, 0, borRigth + borBotton, fontePadrao));

            cores = new Font[] { GerarBoletos.fontePadraoTitulos, GerarBoletos.fonteNegrito, GerarBoletos.fontePadrao };
            textos = new string[] { dadosBoleto.bolIsntrucao, "Ref.Duplicata:", dadosBoleto.bolNumero };
            larguras = new float[] { 0.7f, .15f, .15f };
            // This overload takes one font per text, matched by index: the instruction is small,
            // the reference label is bold and the number is regular.
            cellEsquerda.AddElement(Relatorio.gerarTabela(textos, larguras, GerarBoletos.aliLeft, 1, 4, 0, borBranco, cores));

            // The fine is bolValor × bolMulta / 100, formatted N2 in the current culture. For
            // example, 1500 with 2 gives 30, printed as R$ 30.00 or R$ 30,00 depending on culture.
            textos = new string[] { "MULTA DE", "R$ " + String.Format("{0:N2}", dadosBoleto.bolValor * dadosBoleto.bolMulta / 100) + " APOS O VENCIMENTO" };
            larguras = new float[] { .2f, .8f };
            cellEsquerda.AddElement(Relatorio.GerarTabela(textos, larguras, aliLeft, 1, 2, 5, borBranco, fontePadrao));
            // Daily interest uses the same percentage formula with bolJuros; for example, 1500
            // with 1 gives 15.00 per day. The larguras from the fine row is reused.
            textos = new string[] { "JUROS DE", "R$ " + String.Format("{0:N2}", dadosBoleto.bolValor * dadosBoleto.bolJuros / 100) + " AO DIA" };
            cellEsquerda.AddElement(Relatorio.GerarTabela(textos, larguras, aliLeft, 1, 4, 0, borBranco, fontePadrao));

            // The protest message and the free message are stacked in one borderless column.
            textos = new string[] {dadosBoleto.bolMsgProtesto,dadosBoleto.bolMsgLivre };
            cores = new Font[] { fontePadrao,fontePadrao };
            bordas = new int[] { borBranco,borBranco };
            larguras = new float[] { 1f};
            cellEsquerda.AddElement(Relatorio.GerarTabelaColunas(textos, 1, larguras, aliLeft, 1, 8, 10, bordas, cores));


            // The right column has 18 entries that alternate caption and value. aligns, bordas,
            // textos and cores are read by index, so all four must keep the same length and
            // pairing. Captions are left-aligned with no border; values are right-aligned over a
            // bottom rule.
            aligns = new int[] { GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth, GerarBoletos.aliLeft, GerarBoletos.aliRigth };
            bordas = new int[] { borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton, borBranco, borBotton };
            // PadLeft zero-pads but never truncates; for example, agency "123", account "4567" and
            // digit "8" give 00123/0004567-8. Only the due date, agency/account, nosso número and
            // document value are filled; the deduction and total lines print blank.
            textos = new string[] { "Vencimento", dadosBoleto.bolDataVencimento.ToString("dd/MM/yyyy"), "Agência/Codigo do Cedente", dadosBoleto.cedAgencia.PadLeft(5, '0') + "/" + dadosBoleto.cedConta.PadLeft(7, '0') + "-" + dadosBoleto.cedContaDigito,
                "Nosso Numero",dadosBoleto.bolNossoNumero,
                "(=)Valor do Documento", String.Format("{0:N2}", dadosBoleto.bolValor),
                "(-)Desconto", " ",
                "(-)Outras deduções/Abatimento", " ",
                "(+)Mora/Multa", " ",
                "Outros Acrescimos", " ",
                "(=)Valor Cobrado", " " };
            cores = new Font[] { fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao, fontePadraoTitulos, fontePadrao };
            cellDireita.AddElement(Relatorio.gerarTabelaColunas(textos, 1, new float[] { 1f } , aligns, 0, 1, 0, bordas, cores));

            PdfPCell celSacado = Relatorio.criaCelula(0, 0, 1, 1, borBox);
            PdfPTable tbCorpoBaixo = Relatorio.criaTabela(1, 100, 0, new float[] { 1f });
            // Payer name and trade name are joined by a hyphen and followed by the CPF/CNPJ, using
            // widths of 7, 73 and 20 %.
            textos = new string[] { "Sacado: ", dadosBoleto.sacNome + "-" + dadosBoleto.sacNomeFantasia, dadosBoleto.sacCPFCNPJ };
            cores = new Font[] { fontePadraoTitulos, fontePadrao, fontePadrao };
            larguras = new float[] { 0.07f, 0.73f, .20f };
            celSacado.AddElement(Relatorio.gerarTabela(textos, larguras, aliLeft, 1, 3, 1, 0, cores));

            // The empty first cell indents the address under the name, matching the 0.07 caption
            // width above.
            textos = new string[] { "", dadosBoleto.sacEndereco };
            larguras = new float[] { 0.07f, 0.93f };
            celSacado.AddElement(Relatorio.GerarTabela(textos, larguras, aliLeft, 1, 3, 1, 0, fontePadrao));

            larguras = new float[] { .12f, .83f };
            celSacado.AddElement(Relatorio.GerarTabela(new string[] { "Sacador/Avalista:", " " }, larguras, aliLeft, 1, 2, 1, borBranco, fontePadraoTitulos));
            tbCorpoBaixo.AddCell(celSacado);

            // Assembly order: the left and right blocks go side by side, then that row and the
            // payer box are stacked inside the single outer cell.
            tbCorpoEsquerda.AddCell(cellEsquerda);
            tbCorpoEsquerda.AddCell(cellDireita);
            celPrincipal.AddElement(tbCorpoEsquerda);
            celPrincipal.AddElement(tbCorpoBaixo);
            tbPrincipal.AddCell(celPrincipal);

            return tbPrincipal;
        }
        /// <summary>
        /// Builds the barcode as an image inside a one-cell table without borders.
        /// </summary>
        private static PdfPTable GeraCodigoBarrasBoleto(string codigo, PdfWriter pdfWriter)
        {
            PdfPCell cb1 = new PdfPCell();
            cb1.Border = borBranco;

            // BarcodeInter25 encodes digits in pairs. A null Font leaves out the human-readable
            // text under the bars, and BarHeight is given in points.
            BarcodeInter25 barCode = new BarcodeInter25();
            barCode.CodeType = Barcode.CODABAR;
            barCode.Code = codigo;
            barCode.Font = null;
            barCode.BarHeight = 32;
            PdfContentByte cb = pdfWriter.DirectContent;
            // The image is rendered through the writer's direct content, so the writer passed in
            // must belong to the open document.
            iTextSharp.text.Image img = barCode.CreateImageWithBarcode(cb, null, null);
            // Scales the barcode image to the full width of its cell.
            img.WidthPercentage = 100f;
            cb1.AddElement(img);

            PdfPTable tbBarra = Relatorio.criaTabela(1, 53, 0, new float[] { 1f });
            tbBarra.AddCell(cb1);
            return tbBarra;
        }
    }
}
