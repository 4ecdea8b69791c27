using System;
using System.Globalization;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Security.Cryptography;
using Inside.Service.Commons;
using Inside.Service.Commons.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Reflection;
using WebApiServiceMobile.Services;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Inside.ServiceTools;
using Microsoft.VisualBasic;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        /// <summary>
        /// Monta documento em PDF com dados dos orcamentos lidos
        /// </summary>
        public async Task<string> CriarOrcamentoPDF(bool exibeValores, bool novaVersao, string diretorioNovoArquivo)
        {
            // The document is created outside the try block so the catch handler can still close
            // it when any later step fails.
            var doc = new Document(PageSize.A4, 10f, 10f, 10f, 10f);

            try
            {
                var unidade = Unidade.BuscarUnidadePorEmpresa(codEmpresa);
                codUnidade = unidade.CodUnidade;

                //Cria o diretório caso não exista
                Funcoes.ValidaDiretorio(ArquivoPortal.DIRETORIO_TEMPORARIO_ORCAMENTOS_LOCAL);

                var diretorioArquivo = string.Empty;

                // With S3 enabled, the PDF is written to the machine temp folder. Otherwise it
                // goes to the unit's file folder. Either way it is named Orc plus the quote
                // number.
                if (unidade.S3Ativo)
                    diretorioArquivo = $"{Path.GetTempPath()}Orc{numOrcamento}.pdf";
                else
                    diretorioArquivo = $"{Funcoes.RetornaPastaArquivos(unidade.CodUnidade).Replace("/", "//")}Orc{numOrcamento}.pdf";

                // The writer must be bound before doc.Open, and the file stream is created with
                // FileMode.Create, overwriting any earlier PDF for this quote.
                var writer = PdfWriter.GetInstance(doc, new FileStream(diretorioArquivo, FileMode.Create));

                //Configura as fontes
                var fontTitulo = FontFactory.GetFont("Tahoma", 12, Font.BOLD, BaseColor.BLACK);
                var fontNegrito = FontFactory.GetFont("Tahoma", 10, Font.BOLD, BaseColor.BLACK);
                var fontDados = FontFactory.GetFont("Tahoma", 9, Font.BOLD, BaseColor.BLACK);
                var fontTr = FontFactory.GetFont("Tahoma", 9, Font.NORMAL, BaseColor.BLACK);
                var fontDadosNegrito = FontFactory.GetFont("Tahoma", 8, Font.BOLD, BaseColor.BLACK);
                var fontDadosNormal = FontFactory.GetFont("Tahoma", 8, Font.NORMAL, BaseColor.BLACK);

                doc.Open();

                // A logo stored on the company record takes priority. The folder logo.jpg below is
                // used only when this is null.
                var logoOrcamento = (byte[])Funcoes.Pesquisa("LogoOrçamentos", "Empresas", $"CodEmpresa={codEmpresa}", true);

                if (logoOrcamento != null)
                {
                    var imgOrcamento = Image.GetInstance(Inside.ServiceTools.Imagem.ObterImage(logoOrcamento), System.Drawing.Imaging.ImageFormat.Jpeg);

                    // Wide logos are shrunk to the page width. Narrower ones keep their width,
                    // scaled only if taller than the page width.
                    if (imgOrcamento.Width > doc.PageSize.Width)
                        imgOrcamento.ScaleToFit(doc.PageSize.Width, doc.PageSize.Height);
                    else
                        imgOrcamento.ScaleToFit(imgOrcamento.Width, doc.PageSize.Width);

                    // The logo is anchored at the top-left margin on the content layer under the
                    // text, so the tables flow over it rather than being pushed down.
                    imgOrcamento.SetAbsolutePosition(doc.LeftMargin, doc.PageSize.Height - imgOrcamento.ScaledHeight - doc.TopMargin);
                    writer.DirectContentUnder.SaveState();
                    writer.DirectContentUnder.AddImage(imgOrcamento, true);
                    writer.DirectContentUnder.RestoreState();
                }

                if (!unidade.S3Ativo)
                {
                    //Monta diretorio
                    var diretorio = Funcoes.RetornaPastaArquivos(unidade.CodUnidade).Replace("/", "//");

                    //LOGO
                    iTextSharp.text.Image imagemLogo = null;

                    // The local logo.jpg is used only without S3 and only when the company has no
                    // stored logo.
                    if (File.Exists(diretorio + "logo.jpg") && logoOrcamento == null)
                    {
                        imagemLogo = iTextSharp.text.Image.GetInstance(diretorio + "logo.jpg");

                        if (imagemLogo != null)
                        {
                            imagemLogo.ScaleToFit(70, 70);
                            imagemLogo.SetAbsolutePosition(10, doc.PageSize.Height - imagemLogo.ScaledHeight - 25);
                            doc.Add(imagemLogo);
                        }
                    }
                }

                // orc is the single-column outer table. Every section is nested into it as one
                // cell, and it is added to the document once at the end.
                var orc = new PdfPTable(1)
                {
                    TotalWidth = 575f,
                    WidthPercentage = 100f,
                    LockedWidth = true
                };

                var tabela = new PdfPTable(4)
                {
                    TotalWidth = 575f,
                    WidthPercentage = 100f,
                    LockedWidth = true
                };

                float[] larguraC1T1 = { 12f, 49.8f, 8.2f, 30f };
                tabela.SetWidths(larguraC1T1);

                //Titulos
                var cell = new PdfPCell(new Phrase("Orçamento nº: " + numOrcamento.ToString() + " / " + DateTime.Now.Year, fontTitulo))
                {
                    Border = 0,
                    Colspan = 4,
                    HorizontalAlignment = 1,
                    PaddingTop = 20,
                    PaddingBottom = 10,
                };

                tabela.AddCell(cell);

                if (titulo != "")
                {
                    cell = new PdfPCell(new Phrase(titulo, fontNegrito))
                    {
                        Border = 0,
                        Colspan = 4,
                        PaddingBottom = 10,
                        HorizontalAlignment = 1,
                    };
                    tabela.AddCell(cell);
                }

                var sTipo = " ";
                int itens;
                string colunas;
                // Any modalidade other than 'V' or 'L' is labelled as vehicle tracking.
                if (modalidade == 'V') sTipo = "Venda de Equipamento";
                else if (modalidade == 'L') sTipo = "Comodato/Locação de Equipamentos";
                else sTipo = "Rastreamento de Veículos";

                cell = new PdfPCell(new Phrase(sTipo, fontNegrito))
                {
                    Border = 0,
                    Colspan = 4,
                    PaddingBottom = 30,
                    HorizontalAlignment = 1
                };

                tabela.AddCell(cell);

                //Dados do Cliente
                cell = new PdfPCell(new Phrase("Cliente:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                var dadosCliente = codCliente + " " + clienteNome;
                cell = new PdfPCell(new Phrase(dadosCliente, fontTr))
                {
                    Border = 0,
                    Colspan = 3
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("CNPJ/CPF:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(CGCCPF, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Inscrição:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(inscricao, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Endereço:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(endereco, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Numero:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(numCasa, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Bairro:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(bairro, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Cidade:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(cidade + "/" + estado, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Complemento:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(complEndereco, fontTr))
                {
                    Border = 0,
                    Colspan = 3
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("CEP:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(cep, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Telefone:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(telefone, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Contato:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(nomeContato, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Celular:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(celular, fontTr))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("E-mail:", fontDados))
                {
                    Border = 0
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(email, fontTr))
                {
                    Border = 0,
                    Colspan = 3
                };
                tabela.AddCell(cell);

                cell = new PdfPCell(tabela)
                {
                    Border = 0,
                    PaddingBottom = 5
                };
                orc.AddCell(cell);

                tabela = new PdfPTable(6)
                {
                    TotalWidth = 575F,
                    WidthPercentage = 100,
                    LockedWidth = true
                };
                float[] larguraC2T1 = { 1.2f, 3.2f, 1.1f, 3.1f, 1.4f, 3.2f };
                tabela.SetWidths(larguraC2T1);

                cell = new PdfPCell(new Phrase("Valido até:", fontDados))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(string.Format("{0:dd/MM/yyyy}", validade), fontTr))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase("Emissão:", fontDados))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(string.Format("{0:dd/MM/yyyy}", emissao), fontTr))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                // A default DateTime means no closing date, so both the label and the value are
                // left blank to keep the six-column row intact.
                var semFechamento = fechamento.ToString("dd/MM/yyyy").Equals("01/01/0001");

                cell = new PdfPCell(new Phrase(semFechamento ? string.Empty : "Fechamento:", fontDados))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(new Phrase(semFechamento ? string.Empty : string.Format("{0:dd/MM/yyyy}", fechamento), fontTr))
                {
                    Border = 0,
                };

                tabela.AddCell(cell);

                cell = new PdfPCell(tabela)
                {
                    Border = 0,
                    PaddingBottom = 5
                };

                orc.AddCell(cell);

                if (produtos.Count > 0)
                {
                    // The discount setting adds two columns, gross total and discount, so every
                    // Colspan and widths array here must match 7 or 5 columns.
                    PdfPTable tb8 = new PdfPTable(unidade.ExibeDescontoOrcamento ? 7 : 5);
                    tb8.SpacingBefore = 5;
                    tb8.TotalWidth = 575f;
                    tb8.WidthPercentage = 100;
                    tb8.LockedWidth = true;
                    float[] widthsC8T8 = unidade.ExibeDescontoOrcamento ? new float[] { 10f, 40f, 10f, 10f, 10f, 10f, 10f } : new float[] { 12.5f, 50f, 12.5f, 12.5f, 12.5f };
                    tb8.SetWidths(widthsC8T8);

                    cell = new PdfPCell(new Phrase("Produtos", fontNegrito))
                    {
                        Border = 2,
                        Colspan = 7,
                        HorizontalAlignment = 1,
                        BackgroundColor = new BaseColor(232, 232, 232)
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Código", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Produto", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Quantidade", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Unitário" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Total" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tb8.AddCell(cell);

                    if (unidade.ExibeDescontoOrcamento)
                    {
                        cell = new PdfPCell(new Phrase(exibeValores ? "Descontos" : string.Empty, fontDadosNegrito))
                        {
                            Border = 2,
                            HorizontalAlignment = 1
                        };

                        tb8.AddCell(cell);

                        cell = new PdfPCell(new Phrase(exibeValores ? "Total Líquido" : string.Empty, fontDadosNegrito))
                        {
                            Border = 2,
                            HorizontalAlignment = 1
                        };

                        tb8.AddCell(cell);
                    }

                    decimal total, total2, dValor;

                    // Sorting by group keeps each group's items contiguous, so a header is emitted
                    // only when the group changes. Empty group names sort first and are then
                    // labelled "OUTROS".
                    produtos = produtos.OrderBy(produto => produto.grupoOrcamento).ToList();
                    for (itens = 0; itens < produtos.Count; itens++)
                    {
                        if (produtos[itens].grupoOrcamento.Equals(string.Empty))
                            produtos[itens].grupoOrcamento = "OUTROS";

                        // Items with zero or negative quantity are skipped entirely, so they get
                        // no row, no header and no discount.
                        if (produtos[itens].quantidade > 0)
                        {
                            // A group header goes before the first item and whenever the group
                            // differs from the previous item. Before each new header, the previous
                            // group's totals row is closed.
                            if (produtos.Count(prod => !prod.grupoOrcamento.Equals(string.Empty)) > 0
                               && (itens.Equals(0) || (produtos[itens].grupoOrcamento != produtos[itens - 1].grupoOrcamento)))
                            {
                                if (!itens.Equals(0) && exibeValores)
                                    GeraCelulasTotalizadoresGrupo(produtos[itens - 1].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, true).ForEach(c => tb8.AddCell(c));

                                cell = new PdfPCell(new Phrase(produtos[itens].grupoOrcamento.ToString(), fontDadosNegrito))
                                {
                                    Colspan = 7,
                                    Border = 0,
                                };

                                tb8.AddCell(cell);
                            }

                            cell = new PdfPCell(new Phrase(produtos[itens].codProduto.ToString(), fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            cell = new PdfPCell(new Phrase(produtos[itens].descricao, fontDadosNormal))
                            {
                                Border = 0
                            };
                            tb8.AddCell(cell);

                            // Whole quantities print without decimals and fractional ones with
                            // two, in pt-BR format. For example, 3 prints as "3" and 2.5 as
                            // "2,50".
                            colunas = produtos[itens].quantidade.ToString(produtos[itens].quantidade % 1 == 0 ? "N0" : "N2", CultureInfo.GetCultureInfo("pt-BR"));
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            total = 0;
                            total2 = 0;

                            // The unit price shown is the larger of the quoted unit price and the
                            // sale price, falling back to the sale price when no unit price was
                            // given. For example, unitario 90 with precoVenda 100 gives 100, and
                            // unitario 120 gives 120.
                            dValor = produtos[itens].unitario == 0 ? produtos[itens].precoVenda : produtos[itens].unitario > produtos[itens].precoVenda ? produtos[itens].unitario : produtos[itens].precoVenda;

                            // Under rental and tracking modes, only items flagged cobraLocado
                            // carry a price. Under sale mode 'V', every item does.
                            if ((produtos[itens].cobraLocado || modalidade.Equals('V')) && exibeValores)
                                colunas = "R$ " + string.Format("{0:0,0.00}", dValor);
                            else
                                colunas = exibeValores ? "R$ 0,00" : string.Empty;

                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            if ((produtos[itens].cobraLocado || modalidade.Equals('V')) && exibeValores)
                            {
                                // Adds the quote-wide percentage discount to the item's own
                                // discount, based on the sale price and not on dValor. For
                                // example, precoVenda 100, pDesconto 10 and quantity 2 add 20. The
                                // item object is changed, so the later Sum over desconto and the
                                // group totals see the increased value.
                                produtos[itens].desconto += produtos[itens].precoVenda * ((decimal)pDesconto / 100) * produtos[itens].quantidade;
                                total2 = dValor * produtos[itens].quantidade;
                                // total2 is the gross line and total is the net line. Both stay 0
                                // when the item is not charged or values are hidden, which prints
                                // "R$ 0,00".
                                total = total2 - produtos[itens].desconto;
                            }

                            if (unidade.ExibeDescontoOrcamento)
                            {
                                cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", total2) : string.Empty, fontDadosNormal))
                                {
                                    Border = 0,
                                    HorizontalAlignment = 1
                                };
                                tb8.AddCell(cell);

                                cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", produtos[itens].desconto) : string.Empty, fontDadosNormal))
                                {
                                    Border = 0,
                                    HorizontalAlignment = 1
                                };
                                tb8.AddCell(cell);
                            }

                            cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", total) : string.Empty, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tb8.AddCell(cell);

                            // The last group's totals are added only after the final item, and
                            // only if that item has a positive quantity.
                            if (itens.Equals(produtos.Count - 1) && exibeValores)
                                GeraCelulasTotalizadoresGrupo(produtos[itens].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, true).ForEach(c => tb8.AddCell(c));
                        }
                    }
                    if (exibeValores)
                    {
                        decimal percentualDesconto = new decimal(0);
                        if (totalProdutos != new decimal(0))
                            percentualDesconto = ((totalProdutos - (totalProdutos - produtos.Sum(x => x.desconto))) * new decimal(100)) / totalProdutos;

                        if (unidade.ExibeDescontoOrcamento)
                        {
                            cell = new PdfPCell(new Phrase("Total Bruto de Produtos:", fontDadosNegrito))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = unidade.ExibeDescontoOrcamento ? 5 : 3
                            };
                            tb8.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalProdutos);
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = 2
                            };
                            tb8.AddCell(cell);

                            cell = new PdfPCell(new Phrase("Descontos:", fontDadosNegrito))
                            {
                                Border = 0,
                                HorizontalAlignment = 2,
                                Colspan = 5
                            };
                            tb8.AddCell(cell);

                            colunas = string.Format("{0:0,0.00}", percentualDesconto) + " %";
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tb8.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalProdutos * (percentualDesconto / new decimal(100)));
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tb8.AddCell(cell);
                        }
                        cell = new PdfPCell(new Phrase("Total de Produtos:", fontDadosNegrito))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = unidade.ExibeDescontoOrcamento ? 5 : 3
                        };
                        tb8.AddCell(cell);

                        // The net product total is recomputed from the percentage, so it equals
                        // totalProdutos minus the summed discounts.
                        colunas = "R$ " + string.Format("{0:0,0.00}", totalProdutos - totalProdutos * (percentualDesconto / new decimal(100)));
                        cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = 2
                        };
                        tb8.AddCell(cell);
                    }

                    cell = new PdfPCell(tb8)
                    {
                        Border = 0,
                        PaddingBottom = 5
                    };
                    orc.AddCell(cell);
                }

                if (servicos.Count > 0)
                {
                    // The service table has one discount column instead of two, so it uses 6 or 5
                    // columns and its totals use Colspan 4 plus 2.
                    PdfPTable tbRodape = new PdfPTable(unidade.ExibeDescontoOrcamento ? 6 : 5);
                    tbRodape.TotalWidth = 575;
                    tbRodape.WidthPercentage = 100;
                    tbRodape.LockedWidth = true;
                    tbRodape.SpacingBefore = 5;
                    float[] larguraC8T8 = unidade.ExibeDescontoOrcamento ? new float[] { 10f, 50f, 10f, 10f, 10f, 10f } : new float[] { 12.5f, 50f, 12.5f, 12.5f, 12.5f };
                    tbRodape.SetWidths(larguraC8T8);

                    cell = new PdfPCell(new Phrase("Serviços", fontNegrito))
                    {
                        Border = 2,
                        Colspan = 6,
                        HorizontalAlignment = 1,
                        BackgroundColor = new BaseColor(232, 232, 232)
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Código", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Serviço", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase("Quantidade", fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Unitário" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    cell = new PdfPCell(new Phrase(exibeValores ? "Total" : string.Empty, fontDadosNegrito))
                    {
                        Border = 2,
                        HorizontalAlignment = 1
                    };

                    tbRodape.AddCell(cell);

                    if (unidade.ExibeDescontoOrcamento)
                    {
                        cell = new PdfPCell(new Phrase(exibeValores ? "Desconto" : string.Empty, fontDadosNegrito))
                        {
                            Border = 2,
                            HorizontalAlignment = 1
                        };

                        tbRodape.AddCell(cell);
                    }

                    servicos = servicos.OrderBy(x => x.grupoOrcamento).ToList();

                    for (itens = 0; itens < servicos.Count; itens++)
                    {
                        if (servicos[itens].grupoOrcamento.Equals(string.Empty))
                            servicos[itens].grupoOrcamento = "OUTROS";

                        if (servicos[itens].quantidade > 0)
                        {
                            // A header is emitted for the first service or when the group name
                            // changes from the previous service.
                            if (servicos.Any(servico => itens.Equals(0) || !servicos[itens].grupoOrcamento.Equals(servicos[itens - 1].grupoOrcamento)))
                            {
                                if (!itens.Equals(0) && exibeValores)
                                    GeraCelulasTotalizadoresGrupo(servicos[itens - 1].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, false).ForEach(c => tbRodape.AddCell(c));

                                cell = new PdfPCell(new Phrase(servicos[itens].grupoOrcamento.ToString(), fontDadosNegrito))
                                {
                                    Colspan = unidade.ExibeDescontoOrcamento ? 6 : 5,
                                    Border = 0,
                                };

                                tbRodape.AddCell(cell);
                            }

                            cell = new PdfPCell(new Phrase(servicos[itens].codServico.ToString(), fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };

                            tbRodape.AddCell(cell);

                            cell = new PdfPCell(new Phrase(servicos[itens].descricao, fontDadosNormal))
                            {
                                Border = 0
                            };
                            tbRodape.AddCell(cell);

                            colunas = servicos[itens].quantidade.ToString(servicos[itens].quantidade % 1 == 0 ? "N0" : "N2", CultureInfo.GetCultureInfo("pt-BR"));
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tbRodape.AddCell(cell);

                            // The service price is precoVenda when bruto is 0, otherwise the
                            // larger of precoReal and bruto. This is the same rule used for
                            // totalBruto below.
                            var dValor = servicos[itens].bruto == 0 ? servicos[itens].precoVenda : servicos[itens].precoReal > servicos[itens].bruto ? servicos[itens].precoReal : servicos[itens].bruto;
                            // Because && binds tighter than ||, sale mode 'V' prints the price
                            // even when exibeValores is false. The outer exibeValores check still
                            // blanks the cell.
                            if (modalidade == 'V' || servicos[itens].cobraLocado && exibeValores)
                                colunas = "R$ " + string.Format("{0:0,0.00}", dValor);
                            else
                                colunas = "R$ 0,00";

                            cell = new PdfPCell(new Phrase(exibeValores ? colunas : string.Empty, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tbRodape.AddCell(cell);

                            // The unit price is rounded to cents before multiplying, so the
                            // printed line total matches the printed unit × quantity.
                            if (modalidade == 'V' || servicos[itens].cobraLocado && exibeValores)
                                colunas = "R$ " + string.Format("{0:0,0.00}", Math.Round(dValor, 2) * servicos[itens].quantidade);
                            else
                                colunas = "R$ 0,00";

                            cell = new PdfPCell(new Phrase(exibeValores ? colunas : string.Empty, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 1
                            };
                            tbRodape.AddCell(cell);

                            if (unidade.ExibeDescontoOrcamento)
                            {
                                cell = new PdfPCell(new Phrase(exibeValores ? "R$ " + string.Format("{0:0,0.00}", servicos[itens].desconto) : string.Empty, fontDadosNormal))
                                {
                                    Border = 0,
                                    HorizontalAlignment = 1
                                };
                                tbRodape.AddCell(cell);
                            }
                        }

                        // Unlike products, this also runs when the last service has zero quantity,
                        // so the final group's totals still print.
                        if (itens.Equals(servicos.Count - 1) && exibeValores)
                            GeraCelulasTotalizadoresGrupo(servicos[itens].grupoOrcamento, fontDadosNegrito, unidade.ExibeDescontoOrcamento, modalidade, false)
                                .ForEach(celulaGrupo => tbRodape.AddCell(celulaGrupo));
                    }

                    if (exibeValores)
                    {
                        decimal totalDesconto = 0;
                        // This Sum also accumulates totalDesconto as a side effect, so discounts
                        // of uncharged services are counted while their gross value is 0.
                        var totalBruto = servicos.Sum(x =>
                        {
                            totalDesconto += x.desconto;
                            return x.cobraLocado || modalidade == 'V' ? (x.bruto == 0 ? x.precoVenda : (x.bruto < x.precoReal ? x.precoReal : x.bruto)) * x.quantidade : 0;
                        });

                        decimal percentualDesconto = new decimal(0);
                        // The percentage is the discount over gross. For example, 30 over 600
                        // gives 5 %. It stays 0 when nothing is charged.
                        if (totalBruto != new decimal(0))
                            percentualDesconto = (totalDesconto * new decimal(100)) / totalBruto;

                        if (unidade.ExibeDescontoOrcamento)
                        {
                            cell = new PdfPCell(new Phrase("Total Bruto de Serviços:", fontDadosNegrito))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = 4
                            };
                            tbRodape.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalBruto);
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 1,
                                HorizontalAlignment = 2,
                                Colspan = 2
                            };
                            tbRodape.AddCell(cell);

                            cell = new PdfPCell(new Phrase("Descontos:", fontDadosNegrito))
                            {
                                Border = 0,
                                HorizontalAlignment = 2,
                                Colspan = 4
                            };
                            tbRodape.AddCell(cell);

                            colunas = string.Format("{0:0,0.00}", percentualDesconto) + " %";
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tbRodape.AddCell(cell);

                            colunas = "R$ " + string.Format("{0:0,0.00}", totalDesconto);
                            cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                            {
                                Border = 0,
                                HorizontalAlignment = 2
                            };
                            tbRodape.AddCell(cell);
                        }

                        cell = new PdfPCell(new Phrase("Total de Serviços:", fontDadosNegrito))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = 4
                        };
                        tbRodape.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", totalBruto - totalDesconto);
                        cell = new PdfPCell(new Phrase(colunas, fontDadosNormal))
                        {
                            Border = 0,
                            HorizontalAlignment = 2,
                            Colspan = 2
                        };
                        tbRodape.AddCell(cell);
                    }

                    cell = new PdfPCell(tbRodape)
                    {
                        Border = 0,
                        PaddingBottom = 5
                    };
                    orc.AddCell(cell);
                }

                //Totalizador geral de produto e serviços
                PdfPTable tb10 = new PdfPTable(5);
                tb10.TotalWidth = 575;
                tb10.WidthPercentage = 100;
                tb10.LockedWidth = true;
                float[] larguraC10T10 = { 1.2f, 6.8f, 1.2f, 2f, 2f };
                tb10.SetWidths(larguraC10T10);

                cell = new PdfPCell(new Phrase("Total Geral:", fontDados))
                {
                    Border = 1,
                    HorizontalAlignment = 2,
                    Colspan = 3
                };
                tb10.AddCell(cell);

                // The general total uses the stored net totals rather than the sums drawn above.
                // It is also the base amount for the payment instalments below.
                var value = totalLiquidoProdutos + totalLiquidoServicos;
                colunas = "R$ " + string.Format("{0:0,0.00}", value);
                cell = new PdfPCell(new Phrase(colunas, fontDados))
                {
                    Border = 1,
                    HorizontalAlignment = 2,
                    Colspan = 2
                };
                tb10.AddCell(cell);

                cell = new PdfPCell(tb10)
                {
                    Border = 0,
                    PaddingBottom = 5
                };
                orc.AddCell(cell);

                //Mensalidades
                if ((valorMonitoramento + valorComodato) > 0 || servicosAdicionais.Count > 0)
                {
                    var tb11 = new PdfPTable(2)
                    {
                        TotalWidth = 575f,
                        WidthPercentage = 100,
                        SpacingBefore = 5,
                        LockedWidth = true
                    };

                    var larguraC11T11 = new float[] { 9.2f, 4f };
                    tb11.SetWidths(larguraC11T11);

                    cell = new PdfPCell(new Phrase("Cobrança Mensal", fontNegrito))
                    {
                        Border = 2,
                        Colspan = 5,
                        HorizontalAlignment = 1,
                        BackgroundColor = new BaseColor(232, 232, 232)
                    };

                    tb11.AddCell(cell);

                    // The vehicle count applies only to tracking mode 'R'.
                    if (modalidade == 'R')
                    {
                        cell = new PdfPCell(new Phrase("Quantidade de Veículos:", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = veiculosQuantidade.ToString();
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);
                    }

                    if (valorMonitoramento > 0)
                    {
                        cell = new PdfPCell(new Phrase("Valor Mensal:", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", valorMonitoramento);
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);
                    }

                    if (valorComodato > 0)
                    {
                        cell = new PdfPCell(new Phrase("Valor Mensal Locação:", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", valorComodato);
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);
                    }

                    decimal somatoriaServicosAdicionais = 0;
                    for (int i = 0; i < servicosAdicionais.Count; i++)
                    {
                        cell = new PdfPCell(new Phrase(servicosAdicionais[i].descreve + ":", fontTr))
                        {
                            Border = 0
                        };

                        tb11.AddCell(cell);

                        colunas = "R$ " + string.Format("{0:0,0.00}", servicosAdicionais[i].valor);
                        cell = new PdfPCell(new Phrase(colunas, fontTr))
                        {
                            Border = 0,
                            HorizontalAlignment = 2
                        };

                        tb11.AddCell(cell);

                        somatoriaServicosAdicionais += servicosAdicionais[i].valor;
                    }

                    cell = new PdfPCell(new Phrase("Valor Total da Mensalidade:", fontDados))
                    {
                        Border = 0
                    };

                    tb11.AddCell(cell);

                    // The monthly total is monitoring plus rental plus every additional service
                    // value.
                    colunas = "R$ " + string.Format("{0:0,0.00}", valorComodato + valorMonitoramento + somatoriaServicosAdicionais);
                    cell = new PdfPCell(new Phrase(colunas, fontDados))
                    {
                        Border = 0,
                        HorizontalAlignment = 2
                    };

                    tb11.AddCell(cell);

                    cell = new PdfPCell(tb11)
                    {
                        Border = 0,
                        PaddingBottom = 5,
                        HorizontalAlignment = 3,
                    };

                    orc.AddCell(cell);
                }

                string sSql;
                var parametrosSql = new List<SqlParameter>();
                // Chooses which payment conditions to list. The explicit list on the quote comes
                // first, then a single chosen condition, and otherwise every active condition of
                // the payment form. Values always go in as SQL parameters.
                sSql = "Select * From CondiçõesPagto Where ";
                if (condicoesPagamento.Count > 0)
                {
                    sSql += "CodCondição IN (";

                    for (int i = 0; i < condicoesPagamento.Count; i++)
                    {
                        if (i > 0)
                        {
                            sSql += " , ";
                        }

                        // Each code gets its own numbered parameter, so the IN list grows with
                        // condicoesPagamento, for example "@condicao0 , @condicao1".
                        sSql = $"{sSql}@condicao{i}";
                        parametrosSql.Add(new SqlParameter($"@condicao{i}", condicoesPagamento[i].codCondicao));
                    }

                    sSql += ")";
                }
                else if (condicaoPagamento != 0)
                {
                    sSql += "CodCondição = @condicaoPagamento";
                    parametrosSql.Add(new SqlParameter("@condicaoPagamento", condicaoPagamento));
                }
                else
                {
                    sSql += "CodFormaPagto = @formaPagamento And Isnull(CondInativa,0)=0";
                    parametrosSql.Add(new SqlParameter("@formaPagamento", formaPagamento));
                }

                // Conditions with an entry are sorted first, then by their instalment day offsets.
                sSql += " Order By Entrada Desc, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10";

                using (SqlConnection objSQLConnection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    objSQLConnection.Open();

                    using (SqlCommand objSQLCommand = new SqlCommand())
                    {
                        objSQLCommand.Connection = objSQLConnection;
                        objSQLCommand.CommandText = sSql;
                        objSQLCommand.Parameters.AddRange(parametrosSql.ToArray());
                        using (SqlDataReader objSQLDataReader = objSQLCommand.ExecuteReader())
                        {
                            // The whole payment table, including the price-change notice, is
                            // emitted only when at least one condition row exists.
                            if (objSQLDataReader.HasRows)
                            {
                                PdfPTable tb12 = new PdfPTable(5)
                                {
                                    TotalWidth = 575f,
                                    WidthPercentage = 100f,
                                    SpacingBefore = 5,
                                    LockedWidth = true,
                                };

                                float[] larguraC12T12 = { 1.5f, 4.5f, 2f, 2f, 3.2f };
                                tb12.SetWidths(larguraC12T12);

                                cell = new PdfPCell(new Phrase("Condições de Pagamento", fontNegrito))
                                {
                                    Border = 2,
                                    Colspan = 5,
                                    HorizontalAlignment = 1,
                                    BackgroundColor = new BaseColor(232, 232, 232)
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Entrada", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Condições de Pagamento", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Entrada", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Parcelas", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Valor Final", fontDadosNegrito))
                                {
                                    Border = 2,
                                    HorizontalAlignment = 1
                                };

                                tb12.AddCell(cell);

                                string sDias = "";
                                decimal iParc, iTotal, iEnt, iVlrParc, iTaxaMes;
                                // iEnt is set only on "E" rows and is not reset per row, so an "S"
                                // row that follows an "E" row shows the previous entry.
                                iEnt = 0;
                                iVlrParc = 0;
                                iTotal = 0;
                                iTaxaMes = 0;
                                int ii = 0;

                                while (objSQLDataReader.Read())
                                {
                                    // These values are reset for each condition row so that days
                                    // and counts from the previous row do not carry over.
                                    sDias = "";
                                    ii = 0;
                                    // Converts the stored daily rate, as a percentage, into a
                                    // monthly fraction for Pmt. For example, 0.1 per day gives 0.1
                                    // × 30 / 100 = 0.03 per month.
                                    iTaxaMes = Convert.ToDecimal(Funcoes.DbNull(objSQLDataReader, "JuroDiário")) * 30 / 100;

                                    //Capta os Dias
                                    for (int aux = 1; aux <= 10; aux++)
                                    {
                                        if (Convert.ToString(Funcoes.DbNull(objSQLDataReader, "Data" + aux)) != "")
                                        {
                                            sDias += " " + Convert.ToString(Funcoes.DbNull(objSQLDataReader, "Data" + aux));
                                            ii++;
                                        }
                                    }
                                    //Valor da Entrada
                                    if (objSQLDataReader["Entrada"].ToString() == "E")
                                    {
                                        // With an entry payment and no preset valorEntrada, the
                                        // total is split evenly across the entry plus the
                                        // instalments. For example, 1000.00 with three dated
                                        // instalments gives an entry of 250.00 and 750.00 left to
                                        // finance.
                                        iEnt = (valorEntrada.Equals(0)) ? Math.Round(value / (ii + 1), 2) : Convert.ToDecimal(valorEntrada);
                                        iParc = value - iEnt;
                                        // Financial.Pmt takes the financed amount as a negative
                                        // present value so that the payment comes out positive.
                                        // The instalment count is the number of filled Data
                                        // columns, the rate is the monthly rate, and payments fall
                                        // at the end of each period.
                                        iVlrParc = Convert.ToDecimal(Financial.Pmt(Convert.ToDouble(iTaxaMes), Convert.ToDouble(ii), Convert.ToDouble(iParc * -1), 0, DueDate.EndOfPeriod));
                                        // The final value is the instalments plus the entry, so
                                        // any interest from a non-zero rate shows up as the
                                        // difference from value.
                                        iTotal = (iVlrParc * ii) + iEnt;
                                    }
                                    else
                                    {
                                        // Without an entry, the whole general total is financed
                                        // over the filled Data columns.
                                        iVlrParc = Convert.ToDecimal(Financial.Pmt(Convert.ToDouble(iTaxaMes), Convert.ToDouble(ii), Convert.ToDouble(value * -1), 0, DueDate.EndOfPeriod));
                                        iTotal = iVlrParc * ii;
                                    }

                                    cell = new PdfPCell(new Phrase(objSQLDataReader["Entrada"].ToString(), fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase($"{sDias} DIAS", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 3
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase(iEnt.Equals(0) ? string.Empty : $"R$ {string.Format("{0:0,0.00}", iEnt)}", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase($"R$ {string.Format("{0:0,0.00}", iVlrParc)}", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);

                                    cell = new PdfPCell(new Phrase($"R$ {string.Format("{0:0,0.00}", iTotal)}", fontDadosNormal))
                                    {
                                        Border = 0,
                                        HorizontalAlignment = 1
                                    };
                                    tb12.AddCell(cell);
                                }

                                cell = new PdfPCell(new Phrase("* S: Sem Entrada     * E: Com Entrada", fontDadosNegrito))
                                {
                                    Border = 0,
                                    Colspan = 5,
                                    PaddingBottom = 5
                                };
                                tb12.AddCell(cell);

                                cell = new PdfPCell(new Phrase("Os preços podem sofrer alterações e devem ser confirmados no fechamento da proposta.", fontNegrito))
                                {
                                    Border = 0,
                                    Colspan = 5,
                                    PaddingBottom = 5
                                };
                                tb12.AddCell(cell);

                                cell = new PdfPCell(tb12)
                                {
                                    Border = 0,
                                    PaddingBottom = 20
                                };
                                orc.AddCell(cell);
                            }
                        }
                    }
                }

                if (observacoes != "")
                {
                    PdfPTable tb14 = new PdfPTable(1);
                    tb14.TotalWidth = 575;
                    tb14.WidthPercentage = 100;
                    tb14.SpacingBefore = 5;
                    tb14.LockedWidth = true;
                    float[] larguraC14T14 = { 13.2f };
                    tb14.SetWidths(larguraC14T14);

                    cell = new PdfPCell(new Phrase(observacoes, fontDados))
                    {
                        Border = 1
                    };
                    tb14.AddCell(cell);

                    cell = new PdfPCell(tb14)
                    {
                        Border = 0,
                        PaddingBottom = 5
                    };
                    orc.AddCell(cell);
                }

                cell = new PdfPCell(new Phrase("Obs: Autorizo a execução dos produtos e serviços acima orçados.", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 5,
                    PaddingBottom = 5
                };
                orc.AddCell(cell);

                var trailer = new PdfPTable(5)
                {
                    TotalWidth = 575f,
                    WidthPercentage = 100,
                    LockedWidth = true,
                    SpacingBefore = 1,
                };

                var larguraC3T1 = new float[] { 1f, 5f, 1f, 5f, 1f };
                trailer.SetWidths(larguraC3T1);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 2
                };
                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };
                trailer.AddCell(cell);

                if (unidade.S3Ativo)
                {
                    // The signature image is looked up as ORC, the planilha number padded to 10
                    // characters, then "-Assinatura.jpg". If no file is found, a 30-point blank
                    // cell keeps the signature row's height.
                    var arquivoAssinatura = (await new Arquivo()
                                                        .ObterArquivosPastaS3(unidade.CodUnidade, Funcoes.RetornaPastaArquivos(unidade.CodUnidade), "ORC" + Funcoes.PadLeft(planilha, 10) + "-Assinatura" + ".jpg", true))
                                                        .FirstOrDefault();

                    if (string.IsNullOrWhiteSpace(arquivoAssinatura))
                    {
                        cell = new PdfPCell(new Phrase("", fontDadosNormal))
                        {
                            Border = 0,
                            Colspan = 2,
                            FixedHeight = 30
                        };

                        trailer.AddCell(cell);
                    }
                    else
                    {
                        var assinaturaClienteImg = iTextSharp.text.Image.GetInstance(arquivoAssinatura);

                        assinaturaClienteImg.ScaleAbsolute(120f, 60f);
                        cell = new PdfPCell(assinaturaClienteImg);
                        cell.HorizontalAlignment = 1;
                        cell.Border = 0;
                        cell.Colspan = 2;
                        trailer.AddCell(cell);

                    }
                }
                else
                {
                    // Same file name as the S3 case, but read from the unit's local folder.
                    var arquivoAssinaturaLocal = Funcoes.RetornaPastaArquivos(unidade.CodUnidade) + "ORC" + Funcoes.PadLeft(planilha, 10) + "-Assinatura.jpg";

                    if (File.Exists(arquivoAssinaturaLocal))
                    {
                        var assinaturaImg = iTextSharp.text.Image.GetInstance(arquivoAssinaturaLocal);

                        assinaturaImg.ScaleAbsolute(120f, 60f);
                        cell = new PdfPCell(assinaturaImg);
                        cell.HorizontalAlignment = 1;
                        cell.Border = 0;
                        cell.Colspan = 2;
                        trailer.AddCell(cell);
                    }
                    else
                    {
                        cell = new PdfPCell(new Phrase("", fontDadosNormal))
                        {
                            Border = 0,
                            Colspan = 2,
                            FixedHeight = 30
                        };

                        trailer.AddCell(cell);
                    }
                }

                cell = new PdfPCell(new Phrase("Responsável Orçamento", fontDadosNormal))
                {
                    Border = 1,
                    HorizontalAlignment = 1,
                    Colspan = 2
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("Cliente", fontDadosNormal))
                {
                    Border = 1,
                    HorizontalAlignment = 1,
                    Colspan = 2
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("Contato:", fontDadosNormal))
                {
                    Border = 0,
                    PaddingTop = 5
                };

                trailer.AddCell(cell);

                // The person responsible for the quote is looked up by codVendedor in the Clientes
                // table for name, phone and e-mail.
                var dados = string.Format("{0} {1}", codVendedor, Funcoes.Pesquisa("Nome", "Clientes", $"CodCliente={codVendedor}", false).ToString());

                cell = new PdfPCell(new Phrase(dados, fontDadosNormal))
                {
                    Border = 0,
                    PaddingTop = 5
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    PaddingTop = 5,
                    Colspan = 3
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                dados = Convert.ToString(Funcoes.Pesquisa("Fone1", "Clientes", "CodCliente=" + codVendedor, false));

                cell = new PdfPCell(new Phrase(dados, fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 3
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                dados = Convert.ToString(Funcoes.Pesquisa("Email", "Clientes", "CodCliente=" + codVendedor, false));

                cell = new PdfPCell(new Phrase(dados, fontDadosNormal))
                {
                    Border = 0
                };

                trailer.AddCell(cell);

                cell = new PdfPCell(new Phrase("", fontDadosNormal))
                {
                    Border = 0,
                    Colspan = 3
                };

                trailer.AddCell(cell);

                var enderecoEmpresa = RetornaEnderecoEmpresa();

                // The company name and address footer can be hidden per unit.
                if (!unidade.OcultarRodapeOrcamento)
                {
                    cell = new PdfPCell(new Phrase(enderecoEmpresa.nomeCnpj, fontDadosNegrito))
                    {
                        HorizontalAlignment = 1,
                        PaddingTop = 20,
                        Colspan = 5,
                        Border = 0
                    };

                    trailer.AddCell(cell);

                    cell = new PdfPCell(new Phrase(enderecoEmpresa.enderecoCompleto.ToUpper(), fontDadosNormal))
                    {
                        HorizontalAlignment = 1,
                        Colspan = 5,
                        Border = 0
                    };

                    trailer.AddCell(cell);
                }

                cell = new PdfPCell(trailer)
                {
                    Border = 0
                };

                orc.AddCell(cell);

                // The outer table is added only now, so everything appears in the order the cells
                // were appended.
                doc.Add(orc);
                doc.Close();

                // The finished file is copied to the caller's destination, replacing any existing
                // file there. The original stays in place and its path is returned.
                File.Copy(diretorioArquivo, diretorioNovoArquivo, true);

                File.SetAttributes(diretorioArquivo, FileAttributes.Normal);

                // The doubled slashes from the folder path are turned into single backslashes in
                // the returned path.
                return diretorioArquivo.Replace("//", @"\");
            }
            catch (Exception ex)
            {
                // Logs the failure, closes the document so the partly written PDF is released,
                // then rethrows with the source and message only.
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                doc.Close();

                throw new Exception($"{ex.Source} - {ex.Message}");
            }
        }
    }
}
