/*
 * Builds a one-page A4 rental receipt (or billing note) as a PDF for a receipt code, saves it in
 * the server's PDF folder and returns only the generated file name. Both endpoints follow the same
 * path. They load the receipt, then the issuing company from the receipt's company code, then
 * check whether the title should read as a billing note. Next they fill seven iTextSharp tables
 * and add them to the document in a fixed order. Both share the fonts held statically on Relatorio
 * and set their sizes to 8 and 10 before drawing. The endpoints differ in authorization and in
 * that only GerarReciboLocacao fills the due-date cell; a small helper also turns a byte array
 * into a System.Drawing image.
 */
using Dapper;
using GeradorRelatoriosDLL;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Services;
using static GeradorRelatoriosDLL.Relatorio;
using static WebApiServiceMobile.Models.Funcoes;
using static WebApiServiceMobile.Models.RecibosLocacao;
using Font = iTextSharp.text.Font;

namespace WebApiServiceMobile.Controllers
{
    /// <summary>
    /// Web API controller whose PDF endpoints keep no instance state; what they leave behind is the
    /// file each one writes and the font sizes they set on Relatorio.
    /// </summary>
    public class RecibosLocacaoController : ApiController
    {
        /// <summary>
        /// Open to any authenticated caller and declared without an attribute route, unlike
        /// GerarReciboLocacao. It draws the same layout but leaves the due-date (VENCIMENTO) value
        /// empty.
        /// </summary>
        [Authorize]
        [HttpGet]
        public string imprimeReciboLocacao(int codigoRecibo)
        {
            // Any failure while loading data, looking up texts or writing the PDF ends in the
            // catch below, which logs it and rethrows.
            try
            {
                // The name is "Recibo", a 14-digit day-month-year-hour-minute-second stamp, an
                // underscore, a 32-character hex GUID (format N has no hyphens) and ".pdf". The
                // GUID part keeps two requests made in the same second from getting the same name.
                string nomeArquivo = "Recibo" + DateTime.Now.ToString("ddMMyyyyHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".pdf";
                // 7-point Arial, used for the items-table heading and for the captions of the
                // signature block.
                Font fFont = FontFactory.GetFont("Arial", 7, Font.NORMAL, BaseColor.BLACK);

                // Only the folder comes from this helper; the method returns the bare file name,
                // so whoever serves the file must resolve it against this same folder.
                string caminhoRelatorios = Funcoes.RetornaPastaPDF();

                // If the folder is missing, the FileStream below would throw
                // DirectoryNotFoundException, so it is created on demand.
                if (!Directory.Exists(caminhoRelatorios))
                {
                    Directory.CreateDirectory(caminhoRelatorios);
                }

                // A4 with 10-point margins on every side; the WidthPercentage values of the tables
                // below are relative to the space inside these margins.
                Document document = new Document(PageSize.A4, 10, 10, 10, 10);
                // The path is a plain concatenation, so the folder string must end with a
                // directory separator for the file to be created inside it. FileMode.Create
                // overwrites a file of the same name.
                FileStream arquivoPdf = new FileStream(caminhoRelatorios + nomeArquivo, FileMode.Create);
                // Attaches a writer to the document and the stream. This must happen before
                // document.Open, or nothing added to the document reaches the file.
                PdfWriter.GetInstance(document, arquivoPdf);

                document.Open();

                // Header table with a 23% column for the logo and a 77% column for the title
                // block. Default cells have no border, so the logo and the empty placeholder added
                // through AddCell get no frame.
                PdfPTable pGeralTabela = new PdfPTable(2); pGeralTabela.SetWidths(new float[] { 23, 77 }); pGeralTabela.WidthPercentage = 100; pGeralTabela.SpacingBefore = 5;
                pGeralTabela.DefaultCell.Border = PdfPCell.NO_BORDER;

                // Values passed to gerarCelula. tamanhoFonte1 mostly goes with caption cells and
                // tamanhoFonte2 with value cells, though the item row also uses tamanhoFonte1.
                int tamanhoFonte1 = 13;
                int tamanhoFonte2 = 14;
                // These sizes are set on fonts held statically by Relatorio, so they stay changed
                // after this request for any other code that uses those fonts. Each call here sets
                // them again before drawing.
                Relatorio.fontePadrao.Size = 8;
                Relatorio.fonteNegrito.Size = 10;
                Font fontTitulo = FontFactory.GetFont("Arial", 11, Font.NORMAL, BaseColor.BLACK);


                // The receipt supplies the recipient block, the number, the issue date, the amount
                // and the description. Its company code then selects the issuer data and the title
                // wording.
                RecibosLocacao recibo = RecibosLocacao.RetornaRecibo(codigoRecibo);
                Empresa empresa = RecibosLocacao.retornaDadosEmpresa(recibo.codigoEmpresa);

                // True switches the title from "Recibo de Locação" to "Nota de Cobrança"; the rest
                // of the document is built the same way in both cases.
                bool alterarNomenclaturaParaNotaCobranca = RecibosLocacao.alterarNomenclaturaParaNotaCobranca(recibo.codigoEmpresa);

                PdfPCell imageCell = new PdfPCell() { FixedHeight = 80, HorizontalAlignment = 1 };
                imageCell.Border = 0;
                imageCell.VerticalAlignment = PdfPCell.ALIGN_TOP;
                imageCell.Colspan = 2;
                imageCell.Rowspan = 3;

                // The logo comes from a fixed path under the application base directory; when the
                // file is absent the header still renders, with an empty first column.
                string imagem = AppDomain.CurrentDomain.BaseDirectory + @"PortalService/img/imagemLogoReciboLocacaoPortal.jpg";

                if (File.Exists(imagem))
                {
                    iTextSharp.text.Image sImagemTopo = iTextSharp.text.Image.GetInstance(imagem);

                    sImagemTopo.SpacingBefore = 15;
                    sImagemTopo.Border = 0;

                    pGeralTabela.AddCell(sImagemTopo);
                }
                else
                {
                    // The empty phrase occupies the first column so that the title block below
                    // still lands in the wider second column; without it the title would move into
                    // the 23% column.
                    pGeralTabela.AddCell(new Phrase(""));
                }

                // Example: with numeroNota 123 and the flag set, the title reads "Nota de Cobrança
                // Nº 123"; with the flag clear, it reads "Recibo de Locação N° 123".
                string nomenclatura = alterarNomenclaturaParaNotaCobranca ? string.Format("Nota de Cobrança Nº {0}", recibo.numeroNota) : string.Format("Recibo de Locação N° {0}", recibo.numeroNota);
                // The three lines of the title block. The page marker is fixed text: nothing here
                // counts pages.
                string[] texto = new string[] { nomenclatura, "PG    1/1", "Via Única" };
                pGeralTabela.AddCell(Relatorio.gerarTabelaColunas(texto, 1, new float[] { 1 }, new int[] { 2, 2, 2 }, 1, 2, 10, 0, fontTitulo));

                // Issuer block with four relative columns 44/24/20/12. The emission-date caption
                // fills the fourth column for the first two rows and its value (cPC2) for the next
                // two, so each of those rows takes one cell fewer on the left.
                PdfPTable tblEmit = new PdfPTable(4); tblEmit.SetWidths(new float[] { 44, 24, 20, 12 }); tblEmit.WidthPercentage = 100; tblEmit.SpacingAfter = 5; tblEmit.SpacingBefore = 5;

                tblEmit.AddCell(Relatorio.gerarCelula(empresa.razaoSocial, 0, 5, 2, 2, 0, Relatorio.fonteNegrito, 2));
                tblEmit.AddCell(Relatorio.gerarCelula("CNPJ", 0, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                PdfPCell cPC1 = Relatorio.gerarCelula("Data de Emissão", 1, 5, 2, 2, 15, Relatorio.fontePadrao);
                // Spans two rows, so the row after it gets its cells only in the first three
                // columns.
                cPC1.Rowspan = 2;
                tblEmit.AddCell(cPC1);

                tblEmit.AddCell(Relatorio.gerarCelula("Endereço: " + empresa.endereco.ToUpper(), 0, 5, 2, 2, 0, Relatorio.fontePadrao, 2));
                tblEmit.AddCell(Relatorio.gerarCelula(empresa.cnpj, 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                tblEmit.AddCell(Relatorio.gerarCelula("Bairro: " + empresa.bairro.ToUpper(), 0, 5, 2, 2, 0, Relatorio.fontePadrao));
                tblEmit.AddCell(Relatorio.gerarCelula("Município: " + empresa.cidade.ToUpper() + "/" + empresa.estado.ToUpper(), 1, 5, 2, 2, 0, Relatorio.fontePadrao));

                tblEmit.AddCell(Relatorio.gerarCelula("INSCRIÇÂO ESTADUAL", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                PdfPCell cPC2 = Relatorio.gerarCelula(recibo.dataEmissao.ToString("dd/MM/yyyy"), 1, 5, 2, 2, 15, Relatorio.fontePadrao);
                // Same two-row span as the caption above, covering the last column of the final
                // two rows of the issuer block.
                cPC2.Rowspan = 2;
                tblEmit.AddCell(cPC2);

                tblEmit.AddCell(Relatorio.gerarCelula("Fone/Fax: " + empresa.telefone, 0, 5, 2, 2, 0, Relatorio.fontePadrao));
                tblEmit.AddCell(Relatorio.gerarCelula("CEP: " + empresa.cep, 1, 5, 2, 2, 0, Relatorio.fontePadrao));
                tblEmit.AddCell(Relatorio.gerarCelula(empresa.inscricaoEstadual, 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                // Recipient block in four equal columns: a full-width heading followed by
                // alternating caption and value rows, all taken from the receipt.
                PdfPTable tblPrincipal = new PdfPTable(4); tblPrincipal.SetWidths(new float[] { 25, 25, 25, 25 }); tblPrincipal.WidthPercentage = 100; tblPrincipal.SpacingAfter = 5; tblPrincipal.SpacingBefore = 5;

                tblPrincipal.AddCell(Relatorio.gerarCelula("DESTINÁRIO", 0, 6, 1, 1, 0, Relatorio.fontePadrao, 4));

                tblPrincipal.AddCell(Relatorio.gerarCelula("NOME/RAZÃO SOCIAL", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao, 2));
                tblPrincipal.AddCell(Relatorio.gerarCelula("VENCIMENTO", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("C.N.P.J./C.P.F.", 1, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.nomeRazao.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao, 2));
                // The due-date value stays empty in this endpoint; GerarReciboLocacao prints
                // recibo.vencimentoNota in this cell instead.
                tblPrincipal.AddCell(Relatorio.gerarCelula("", 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.cnpjCpf, 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula("Endereço", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("Número", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("Bairro", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("CEP", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.endereco.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.numeroEndereco, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.bairro.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.cep, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula("MUNICÍPIO", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("FONE/FAX", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("UF", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("INSCRIÇÃO", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.cidade.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.fone, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.estado.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.inscricaoEstadual, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));


                // Items table; the description column takes 56 of 90 relative units and the other
                // three hold quantity, unit value and total.
                PdfPTable tblDados = new PdfPTable(4); tblDados.SetWidths(new float[] { 56, 10, 12, 12 }); tblDados.WidthPercentage = 100; tblDados.SpacingAfter = 5; tblDados.SpacingBefore = 5;

                tblDados.AddCell(Relatorio.gerarCelula("DADOS DO DOCUMENTO", 0, 6, 1, 1, 0, fFont, 4));

                tblDados.AddCell(Relatorio.gerarCelula("DESCRIÇÃO", 1, 5, 2, 2, 15, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("QUANTIDADE", 1, 5, 2, 2, 15, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("VALOR UNITÁRIO", 1, 5, 2, 2, 15, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("VALOR TOTAL", 1, 5, 2, 2, 15, Relatorio.fontePadrao));

                List<NotaFiscal.NotasFiscaisServicosContratados> listaServico = new List<NotaFiscal.NotasFiscaisServicosContratados>();
                // Description fallback chain: the receipt's own text, then the client's
                // TextoNFLocação column, then the unit's DadosEntidades entry 171, then a fixed
                // wording. Each step runs only when the previous result is null or empty. The
                // chosen text is written back to recibo.textoRecibo.
                if (string.IsNullOrEmpty(recibo.textoRecibo))
                {
                    // ISNULL in the selected expression turns a database NULL into an empty
                    // string, so the empty check below covers both cases.
                    string textoNFLocacao = Funcoes.Pesquisa("ISNULL(TextoNFLocação,'')", "Clientes", "CodCliente = " + recibo.cliCodigo).ToString();
                    if (string.IsNullOrEmpty(textoNFLocacao))
                    {
                        // Looked up by the issuer's unit, so every company in the same unit gets
                        // the same default text.
                        recibo.textoRecibo = Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=171 And Unidade=" + empresa.unidade).ToString();
                        if (string.IsNullOrEmpty(recibo.textoRecibo))
                        {
                            // Final default, used only when no stored text exists at any of the
                            // three levels.
                            recibo.textoRecibo = "Locação do Equipamento de Alarme";
                        }
                    }
                    else
                    {
                        recibo.textoRecibo = textoNFLocacao;
                    }
                }

                tblDados.AddCell(Relatorio.gerarCelula(recibo.textoRecibo, 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                // Quantity is fixed at 1, which is why both the unit value and the total value
                // below show recibo.valor.
                tblDados.AddCell(Relatorio.gerarCelula("1", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                // C2 formats as currency with two decimals in the thread's current culture, so the
                // symbol and separators follow the server setting.
                tblDados.AddCell(Relatorio.gerarCelula(recibo.valor.ToString("C2"), 1, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula(recibo.valor.ToString("C2"), 1, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                // Measured height of the heading, caption and item rows; the padding below works
                // from this value.
                float maxAltura = Relatorio.calculatePdfPTableHeightDLL(tblDados);

                // Pads the items area to 250 points. With a measured height of 90, each filler
                // cell gets FixedHeight 160, and 90 + 160 = 250. At 250 or more no filler row is
                // added and the table keeps its natural height.
                if (maxAltura < 250)
                {
                    PdfPCell tblDados2 = Relatorio.gerarCelula("", 0, 4, 2, 2, tamanhoFonte2, Relatorio.fontePadrao);
                    tblDados2.FixedHeight = 250 - maxAltura;

                    // Adding one cell per column (NumberOfColumns is 4) completes exactly one row;
                    // the same cell object is reused for all four.
                    for (int i = 0; i < tblDados.NumberOfColumns; i++)
                    {
                        tblDados.AddCell(tblDados2);
                    }
                }
                
                // Total box: a single column taking 30% of the page width, aligned right
                // (alignment 2).
                PdfPTable tblDadosCalculo = new PdfPTable(1); tblDadosCalculo.SetWidths(new float[] { 100 }); tblDadosCalculo.WidthPercentage = 30; tblDadosCalculo.HorizontalAlignment = 2; tblDadosCalculo.SpacingAfter = 5; tblDadosCalculo.SpacingBefore = 5;

                // With a single line item, the document total equals the receipt value.
                var totalNF = recibo.valor;

                tblDadosCalculo.AddCell(Relatorio.gerarCelula("VALOR TOTAL DA NOTA DE COBRANÇA", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblDadosCalculo.AddCell(Relatorio.gerarCelula(totalNF.ToString("C2"), 2, 5, 2, 2, tamanhoFonte2, Relatorio.fonteNegrito));

                // Additional-information block: a heading, a text cell from the unit's
                // DadosEntidades entry 181, and a fixed tax notice in bold.
                PdfPTable tblDadosCalculo2 = new PdfPTable(1); tblDadosCalculo2.SetWidths(new float[] { 100 }); tblDadosCalculo2.WidthPercentage = 100; tblDadosCalculo2.SpacingAfter = 5; tblDadosCalculo2.SpacingBefore = 5;

                tblDadosCalculo2.AddCell(Relatorio.gerarCelula("INFORMAÇÕES ADICIONAIS", 0, 6, 1, 1, 0, Relatorio.fontePadrao, 4));

                PdfPCell cPC = Relatorio.gerarCelula(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=181 And Unidade=" + empresa.unidade).ToString().Trim(), 0, 4, 2, 2, 15, Relatorio.fontePadrao);
                // The fixed height keeps this cell 100 points tall whatever the length of the
                // text, so long text does not make the block grow.
                cPC.FixedHeight = 100;
                tblDadosCalculo2.AddCell(cPC);

                tblDadosCalculo2.AddCell(Relatorio.gerarCelula("OPERAÇÃO NÃO SUJEITA AO I.S.S. DE ACORDO COM A LEI COMPLEMENTAR 116/03", 1, 5, 2, 2, 15, Relatorio.fonteNegrito));


                // Signature block. The widths add up to 102, but SetWidths treats them as
                // relative, so the first column gets 18/102, about 17.6% of the row.
                PdfPTable tblDadosCalculo3 = new PdfPTable(4); tblDadosCalculo3.SetWidths(new float[] { 18, 34, 32.5f, 17.5f }); tblDadosCalculo3.WidthPercentage = 100; tblDadosCalculo3.SpacingAfter = 5; tblDadosCalculo3.SpacingBefore = 5;

                // A full-width statement, then one row of four captions and one row of four
                // entries under them: blanks to fill in by hand and, last, the receipt number.
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("ATESTAMOS QUE OS DADOS ACIMA CONFEREM COM OS BENS CEDIDOS EM LOCAÇÃO", 0, 6, 2, 1, 15, Relatorio.fontePadrao, 4));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("DATA DO RECEBIMENTO", 0, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("IDENTIFICAÇÂO E ASSINATURA DO RECEBEDOR", 1, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("NOME LEGÍVEL", 0, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("NOTA DE COBRANÇA N°", 1, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("__ / __ / ____", 1, 1, 4, 2, 14, Relatorio.fontePadrao));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("______________________________", 1, 1, 4, 2, 14, Relatorio.fonteNegrito));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("______________________________", 1, 1, 4, 2, 14, Relatorio.fonteNegrito));
                // The receipt number appears again here, under its caption, on the signed part of
                // the form.
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula(recibo.numeroNota, 1, 1, 4, 2, 14, Relatorio.fonteNegrito));


                // The order of these Add calls is the order of the blocks on the page, top to
                // bottom.
                document.Add(pGeralTabela);
                document.Add(tblEmit);
                document.Add(tblPrincipal);
                document.Add(tblDados);
                document.Add(tblDadosCalculo);
                document.Add(tblDadosCalculo2);
                document.Add(tblDadosCalculo3);

                // Close finishes the PDF structure and flushes it to the stream; it has to come
                // before the stream is disposed, or the file on disk is incomplete.
                document.Close();
                arquivoPdf.Dispose();

                // Only the name is returned; the caller combines it with the PDF folder to reach
                // the file.
                return nomeArquivo;
            }
            catch (Exception erro)
            {
                // Records the method name, the message and the declaring class name before
                // rethrowing.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, erro.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The rethrown exception carries only the text "ERRO:" + message + " - " + source,
                // not the original exception object, so callers see that text alone.
                throw new Exception("ERRO:" + erro.Message + " - " + erro.Source);
            }
        }

        /// <summary>
        /// Restricted to the Portal role and served at api/portal/gerar-recibo-locacao. The body
        /// repeats imprimeReciboLocacao step by step, except that it prints the due date.
        /// </summary>
        [Authorize(Roles = "Portal"), Route("api/portal/gerar-recibo-locacao")]
        [HttpGet]
        public string GerarReciboLocacao(int codigoRecibo)
        {
            try
            {
                // Same naming scheme as the other endpoint. Files from both endpoints share one
                // folder and are kept apart by the GUID part.
                string nomeArquivo = "Recibo" + DateTime.Now.ToString("ddMMyyyyHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".pdf";
                Font fFont = FontFactory.GetFont("Arial", 7, Font.NORMAL, BaseColor.BLACK);

                // Same PDF folder as imprimeReciboLocacao, created below if missing.
                string caminhoRelatorios = Funcoes.RetornaPastaPDF();

                if (!Directory.Exists(caminhoRelatorios))
                {
                    Directory.CreateDirectory(caminhoRelatorios);
                }

                Document document = new Document(PageSize.A4, 10, 10, 10, 10);
                // Plain concatenation again: the folder string needs its trailing separator.
                FileStream arquivoPdf = new FileStream(caminhoRelatorios + nomeArquivo, FileMode.Create);
                // Attaching the writer has to come before document.Open, as in the other endpoint.
                PdfWriter.GetInstance(document, arquivoPdf);

                document.Open();

                PdfPTable pGeralTabela = new PdfPTable(2); pGeralTabela.SetWidths(new float[] { 23, 77 }); pGeralTabela.WidthPercentage = 100; pGeralTabela.SpacingBefore = 5;
                pGeralTabela.DefaultCell.Border = PdfPCell.NO_BORDER;

                int tamanhoFonte1 = 13;
                int tamanhoFonte2 = 14;
                // Sets the shared static font sizes again, since any other request may have
                // changed them in the meantime.
                Relatorio.fontePadrao.Size = 8;
                Relatorio.fonteNegrito.Size = 10;
                Font fontTitulo = FontFactory.GetFont("Arial", 11, Font.NORMAL, BaseColor.BLACK);


                // Receipt first, then its company; the company lookup depends on
                // recibo.codigoEmpresa.
                RecibosLocacao recibo = RecibosLocacao.RetornaRecibo(codigoRecibo);
                Empresa empresa = RecibosLocacao.retornaDadosEmpresa(recibo.codigoEmpresa);

                bool alterarNomenclaturaParaNotaCobranca = RecibosLocacao.alterarNomenclaturaParaNotaCobranca(recibo.codigoEmpresa);

                PdfPCell imageCell = new PdfPCell() { FixedHeight = 80, HorizontalAlignment = 1 };
                imageCell.Border = 0;
                imageCell.VerticalAlignment = PdfPCell.ALIGN_TOP;
                imageCell.Colspan = 2;
                imageCell.Rowspan = 3;

                string imagem = AppDomain.CurrentDomain.BaseDirectory + @"PortalService/img/imagemLogoReciboLocacaoPortal.jpg";

                if (File.Exists(imagem))
                {
                    iTextSharp.text.Image sImagemTopo = iTextSharp.text.Image.GetInstance(imagem);

                    sImagemTopo.SpacingBefore = 15;
                    sImagemTopo.Border = 0;

                    pGeralTabela.AddCell(sImagemTopo);
                }
                else
                {
                    // Keeps the title block in the second column when the logo file is missing.
                    pGeralTabela.AddCell(new Phrase(""));
                }

                // Title wording chosen by the company flag, numbered with recibo.numeroNota.
                string nomenclatura = alterarNomenclaturaParaNotaCobranca ? string.Format("Nota de Cobrança Nº {0}", recibo.numeroNota) : string.Format("Recibo de Locação N° {0}", recibo.numeroNota);
                string[] texto = new string[] { nomenclatura, "PG    1/1", "Via Única" };
                pGeralTabela.AddCell(Relatorio.gerarTabelaColunas(texto, 1, new float[] { 1 }, new int[] { 2, 2, 2 }, 1, 2, 10, 0, fontTitulo));

                PdfPTable tblEmit = new PdfPTable(4); tblEmit.SetWidths(new float[] { 44, 24, 20, 12 }); tblEmit.WidthPercentage = 100; tblEmit.SpacingAfter = 5; tblEmit.SpacingBefore = 5;

                tblEmit.AddCell(Relatorio.gerarCelula(empresa.razaoSocial, 0, 5, 2, 2, 0, Relatorio.fonteNegrito, 2));
                tblEmit.AddCell(Relatorio.gerarCelula("CNPJ", 0, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                PdfPCell cPC1 = Relatorio.gerarCelula("Data de Emissão", 1, 5, 2, 2, 15, Relatorio.fontePadrao);
                cPC1.Rowspan = 2;
                tblEmit.AddCell(cPC1);

                tblEmit.AddCell(Relatorio.gerarCelula("Endereço: " + empresa.endereco.ToUpper(), 0, 5, 2, 2, 0, Relatorio.fontePadrao, 2));
                tblEmit.AddCell(Relatorio.gerarCelula(empresa.cnpj, 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                tblEmit.AddCell(Relatorio.gerarCelula("Bairro: " + empresa.bairro.ToUpper(), 0, 5, 2, 2, 0, Relatorio.fontePadrao));
                tblEmit.AddCell(Relatorio.gerarCelula("Município: " + empresa.cidade.ToUpper() + "/" + empresa.estado.ToUpper(), 1, 5, 2, 2, 0, Relatorio.fontePadrao));

                tblEmit.AddCell(Relatorio.gerarCelula("INSCRIÇÂO ESTADUAL", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                PdfPCell cPC2 = Relatorio.gerarCelula(recibo.dataEmissao.ToString("dd/MM/yyyy"), 1, 5, 2, 2, 15, Relatorio.fontePadrao);
                cPC2.Rowspan = 2;
                tblEmit.AddCell(cPC2);

                tblEmit.AddCell(Relatorio.gerarCelula("Fone/Fax: " + empresa.telefone, 0, 5, 2, 2, 0, Relatorio.fontePadrao));
                tblEmit.AddCell(Relatorio.gerarCelula("CEP: " + empresa.cep, 1, 5, 2, 2, 0, Relatorio.fontePadrao));
                tblEmit.AddCell(Relatorio.gerarCelula(empresa.inscricaoEstadual, 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                PdfPTable tblPrincipal = new PdfPTable(4); tblPrincipal.SetWidths(new float[] { 25, 25, 25, 25 }); tblPrincipal.WidthPercentage = 100; tblPrincipal.SpacingAfter = 5; tblPrincipal.SpacingBefore = 5;

                tblPrincipal.AddCell(Relatorio.gerarCelula("DESTINÁRIO", 0, 6, 1, 1, 0, Relatorio.fontePadrao, 4));

                tblPrincipal.AddCell(Relatorio.gerarCelula("NOME/RAZÃO SOCIAL", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao, 2));
                tblPrincipal.AddCell(Relatorio.gerarCelula("VENCIMENTO", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("C.N.P.J./C.P.F.", 1, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.nomeRazao.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao, 2));
                // Unlike imprimeReciboLocacao, this endpoint prints the note's due date, formatted
                // as day/month/year.
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.vencimentoNota.ToString("dd/MM/yyyy"), 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.cnpjCpf, 1, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula("Endereço", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("Número", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("Bairro", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("CEP", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.endereco.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.numeroEndereco, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.bairro.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.cep, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula("MUNICÍPIO", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("FONE/FAX", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("UF", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula("INSCRIÇÃO", 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.cidade.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.fone, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.estado.ToUpper(), 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));
                tblPrincipal.AddCell(Relatorio.gerarCelula(recibo.inscricaoEstadual, 0, 5, 2, 2, tamanhoFonte2, Relatorio.fontePadrao));


                PdfPTable tblDados = new PdfPTable(4); tblDados.SetWidths(new float[] { 56, 10, 12, 12 }); tblDados.WidthPercentage = 100; tblDados.SpacingAfter = 5; tblDados.SpacingBefore = 5;

                tblDados.AddCell(Relatorio.gerarCelula("DADOS DO DOCUMENTO", 0, 6, 1, 1, 0, fFont, 4));

                tblDados.AddCell(Relatorio.gerarCelula("DESCRIÇÃO", 1, 5, 2, 2, 15, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("QUANTIDADE", 1, 5, 2, 2, 15, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("VALOR UNITÁRIO", 1, 5, 2, 2, 15, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("VALOR TOTAL", 1, 5, 2, 2, 15, Relatorio.fontePadrao));

                List<NotaFiscal.NotasFiscaisServicosContratados> listaServico = new List<NotaFiscal.NotasFiscaisServicosContratados>();
                // Same four-level description fallback as the other endpoint, ending in the fixed
                // default text.
                if (string.IsNullOrEmpty(recibo.textoRecibo))
                {
                    string textoNFLocacao = Funcoes.Pesquisa("ISNULL(TextoNFLocação,'')", "Clientes", "CodCliente = " + recibo.cliCodigo).ToString();
                    if (string.IsNullOrEmpty(textoNFLocacao))
                    {
                        recibo.textoRecibo = Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=171 And Unidade=" + empresa.unidade).ToString();
                        if (string.IsNullOrEmpty(recibo.textoRecibo))
                        {
                            recibo.textoRecibo = "Locação do Equipamento de Alarme";
                        }
                    }
                    else
                    {
                        recibo.textoRecibo = textoNFLocacao;
                    }
                }

                tblDados.AddCell(Relatorio.gerarCelula(recibo.textoRecibo, 0, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula("1", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula(recibo.valor.ToString("C2"), 1, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                tblDados.AddCell(Relatorio.gerarCelula(recibo.valor.ToString("C2"), 1, 4, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));

                // Measures the items table before padding, exactly as in the other endpoint.
                float maxAltura = Relatorio.calculatePdfPTableHeightDLL(tblDados);

                // Same 250-point padding: a measured height of 200 gives filler cells of 50
                // points; a height of 250 or more adds no row.
                if (maxAltura < 250)
                {
                    PdfPCell tblDados2 = Relatorio.gerarCelula("", 0, 4, 2, 2, tamanhoFonte2, Relatorio.fontePadrao);
                    tblDados2.FixedHeight = 250 - maxAltura;

                    for (int i = 0; i < tblDados.NumberOfColumns; i++)
                    {
                        tblDados.AddCell(tblDados2);
                    }
                }
                
                PdfPTable tblDadosCalculo = new PdfPTable(1); tblDadosCalculo.SetWidths(new float[] { 100 }); tblDadosCalculo.WidthPercentage = 30; tblDadosCalculo.HorizontalAlignment = 2; tblDadosCalculo.SpacingAfter = 5; tblDadosCalculo.SpacingBefore = 5;

                var totalNF = recibo.valor;

                tblDadosCalculo.AddCell(Relatorio.gerarCelula("VALOR TOTAL DA NOTA DE COBRANÇA", 1, 5, 2, 2, tamanhoFonte1, Relatorio.fontePadrao));
                // The total in bold, in the right-aligned 30% box.
                tblDadosCalculo.AddCell(Relatorio.gerarCelula(totalNF.ToString("C2"), 2, 5, 2, 2, tamanhoFonte2, Relatorio.fonteNegrito));

                PdfPTable tblDadosCalculo2 = new PdfPTable(1); tblDadosCalculo2.SetWidths(new float[] { 100 }); tblDadosCalculo2.WidthPercentage = 100; tblDadosCalculo2.SpacingAfter = 5; tblDadosCalculo2.SpacingBefore = 5;

                tblDadosCalculo2.AddCell(Relatorio.gerarCelula("INFORMAÇÕES ADICIONAIS", 0, 6, 1, 1, 0, Relatorio.fontePadrao, 4));

                // Trimmed text from the unit's entry 181; an empty result still produces a blank
                // cell 100 points high.
                PdfPCell cPC = Relatorio.gerarCelula(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade=181 And Unidade=" + empresa.unidade).ToString().Trim(), 0, 4, 2, 2, 15, Relatorio.fontePadrao);
                cPC.FixedHeight = 100;
                tblDadosCalculo2.AddCell(cPC);

                tblDadosCalculo2.AddCell(Relatorio.gerarCelula("OPERAÇÃO NÃO SUJEITA AO I.S.S. DE ACORDO COM A LEI COMPLEMENTAR 116/03", 1, 5, 2, 2, 15, Relatorio.fonteNegrito));


                PdfPTable tblDadosCalculo3 = new PdfPTable(4); tblDadosCalculo3.SetWidths(new float[] { 18, 34, 32.5f, 17.5f }); tblDadosCalculo3.WidthPercentage = 100; tblDadosCalculo3.SpacingAfter = 5; tblDadosCalculo3.SpacingBefore = 5;

                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("ATESTAMOS QUE OS DADOS ACIMA CONFEREM COM OS BENS CEDIDOS EM LOCAÇÃO", 0, 6, 2, 1, 15, Relatorio.fontePadrao, 4));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("DATA DO RECEBIMENTO", 0, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("IDENTIFICAÇÂO E ASSINATURA DO RECEBEDOR", 1, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("NOME LEGÍVEL", 0, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("NOTA DE COBRANÇA N°", 1, 5, 4, 2, 13, fFont));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("__ / __ / ____", 1, 1, 4, 2, 14, Relatorio.fontePadrao));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("______________________________", 1, 1, 4, 2, 14, Relatorio.fonteNegrito));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula("______________________________", 1, 1, 4, 2, 14, Relatorio.fonteNegrito));
                tblDadosCalculo3.AddCell(Relatorio.gerarCelula(recibo.numeroNota, 1, 1, 4, 2, 14, Relatorio.fonteNegrito));


                document.Add(pGeralTabela);
                document.Add(tblEmit);
                document.Add(tblPrincipal);
                document.Add(tblDados);
                document.Add(tblDadosCalculo);
                document.Add(tblDadosCalculo2);
                document.Add(tblDadosCalculo3);

                // Close comes before Dispose so the PDF on disk is complete.
                document.Close();
                arquivoPdf.Dispose();

                // Returns the bare file name, as the other endpoint does.
                return nomeArquivo;
            }
            catch (Exception erro)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, erro.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Same flattening into a message-only exception as in imprimeReciboLocacao.
                throw new Exception("ERRO:" + erro.Message + " - " + erro.Source);
            }
        }

        /// <summary>
        /// Decodes image bytes, in any format that System.Drawing can read, into an Image object.
        /// </summary>
        public System.Drawing.Image byteArrayToImage(byte[] byteArrayIn)
        {
            // The stream is not disposed here because GDI+ may keep reading from it for as long as
            // the image is alive; closing it early can break later use of the image.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            return System.Drawing.Image.FromStream(ms);
        }
    }
}
