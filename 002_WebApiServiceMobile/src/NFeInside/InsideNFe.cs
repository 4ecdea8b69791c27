/*
 * Renders NF-e XML into one A4 PDF with iTextSharp, starting a new page for each note. GerarDanfe
 * opens the PDF, finds each note's infNFe and infProt, and passes them to Desenhar. Desenhar adds
 * the header, rows of boxed fields, the product table and the additional information, each added
 * to the document as soon as it is built, so call order is page order. The XML helpers read values
 * by local name, ignoring namespaces, and return "" for missing tags. The formatting helpers turn
 * invariant-culture numbers and dates into Brazilian text and pass unparsable text through
 * unchanged.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace NFeInside.Util
{
    /// <summary>
    /// DANFE (the printed aid of an NF-e) drawn from the authorized NF-e XML.
    /// </summary>
    public static class InsideNFe
    {
        /// <summary>
        /// Output culture for Numero and, through it, Moeda.
        /// </summary>
        private static readonly CultureInfo culturaBr = new CultureInfo("pt-BR");
        /// <summary>
        /// Shared fonts: small labels, bold values and section titles. The issuer name, DANFE title
        /// and product cells create their own sizes.
        /// </summary>
        private static readonly Font fonteRotulo = new Font(Font.HELVETICA, 5);
        private static readonly Font fonteValor = new Font(Font.HELVETICA, 7, Font.BOLD);
        private static readonly Font fonteSecao = new Font(Font.HELVETICA, 6, Font.BOLD);

        /// <summary>
        /// Writes one PDF (pasta + arquivo) with a DANFE per note of xmlList. Each item holds the
        /// note (Item1) and its authorization (Item2, the nfeProc with protNFe; often the same
        /// document). logo is the path of the issuer's logo, or empty. abrirArquivo is for desktop
        /// use (opening the PDF once written); on the server nothing is opened.
        /// </summary>
        public static bool GerarDanfe(List<Tuple<XmlDocument, XmlDocument>> xmlList, string pasta, string arquivo, string logo, bool abrirArquivo)
        {
            // A null or empty list writes no file and reports false.
            if (xmlList == null || xmlList.Count == 0)
            {
                return false;
            }

            // A4 with 20-point margins on every side; FileMode.Create replaces any file of that
            // name.
            Document doc = new Document(PageSize.A4, 20, 20, 20, 20);
            using (FileStream fs = new FileStream(Path.Combine(pasta, arquivo), FileMode.Create))
            {
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                foreach (Tuple<XmlDocument, XmlDocument> xml in xmlList)
                {
                    // A note without infNFe stops the run: the document is closed with the notes
                    // already drawn, and false is returned.
                    XmlElement infNFe = Elemento(xml.Item1.DocumentElement, "infNFe");
                    if (infNFe == null)
                    {
                        doc.Close();
                        return false;
                    }
                    // IndexOf compares by equality, so a new page starts before every entry except
                    // one equal to the list's first entry.
                    if (xmlList.IndexOf(xml) > 0)
                    {
                        doc.NewPage();
                    }
                    // infProt may be absent (null), in which case the protocol box stays empty.
                    Desenhar(doc, writer, infNFe, Elemento(xml.Item2.DocumentElement, "infProt"), logo);
                }
                doc.Close();
            }
            return true;
        }

        private static void Desenhar(Document doc, PdfWriter writer, XmlElement nfe, XmlElement prot, string logo)
        {
            // Id is "NFe" followed by the key, so removing "NFe" leaves the key. A missing Id
            // gives "" (GetAttribute returns empty), which skips the barcode.
            string chave = (nfe.GetAttribute("Id") ?? "").Replace("NFe", "");

            // Issuer, DANFE box and access key.
            PdfPTable cabecalho = Tabela(new float[] { 40, 20, 40 });
            PdfPCell emitente = new PdfPCell { Padding = 4 };
            // The logo is optional: an empty path or a file that does not exist leaves the issuer
            // cell with text only.
            if (!string.IsNullOrEmpty(logo) && File.Exists(logo))
            {
                Image imagem = Image.GetInstance(File.ReadAllBytes(logo));
                // Scaled to fit within 60 by 40 points, keeping its aspect ratio.
                imagem.ScaleToFit(60, 40);
                emitente.AddElement(imagem);
            }
            emitente.AddElement(new Paragraph(V(nfe, "emit/xNome"), new Font(Font.HELVETICA, 8, Font.BOLD)));
            emitente.AddElement(new Paragraph(Endereco(nfe, "emit/enderEmit") + "\nFone: " + V(nfe, "emit/enderEmit/fone"), fonteRotulo));
            cabecalho.AddCell(emitente);

            PdfPCell danfe = new PdfPCell { HorizontalAlignment = Element.ALIGN_CENTER };
            danfe.AddElement(new Paragraph("DANFE", new Font(Font.HELVETICA, 12, Font.BOLD)) { Alignment = Element.ALIGN_CENTER });
            danfe.AddElement(new Paragraph("Documento Auxiliar da Nota Fiscal Eletrônica\n0 - Entrada   1 - Saída:  " + V(nfe, "ide/tpNF") +
                "\nNº " + V(nfe, "ide/nNF") + "   Série " + V(nfe, "ide/serie"), fonteRotulo) { Alignment = Element.ALIGN_CENTER });
            cabecalho.AddCell(danfe);

            PdfPCell cChave = new PdfPCell { Padding = 4 };
            if (chave.Length > 0)
            {
                // Code 128 of the key with no printed text under the bars (Font null), since the
                // digits are printed separately below. CreateImageWithBarcode draws on the
                // writer's direct content, which is why Desenhar needs the PdfWriter.
                Barcode128 codigo = new Barcode128 { Code = chave, Font = null, BarHeight = 30 };
                Image barras = codigo.CreateImageWithBarcode(writer.DirectContent, null, null);
                barras.ScaleToFit(210, 30);
                cChave.AddElement(barras);
            }
            cChave.AddElement(new Paragraph("CHAVE DE ACESSO", fonteRotulo));
            // Splits the key into groups of four: (length+3)/4 is the rounded-up group count and
            // Math.Min shortens the last group. For example, 10 characters give groups of 4, 4 and
            // 2, and an empty key prints nothing.
            cChave.AddElement(new Paragraph(string.Join(" ", Enumerable.Range(0, (chave.Length + 3) / 4).Select(i => chave.Substring(i * 4, Math.Min(4, chave.Length - i * 4)))), fonteValor));
            cChave.AddElement(new Paragraph("Consulta de autenticidade no portal nacional da NF-e www.nfe.fazenda.gov.br/portal ou no site da Sefaz autorizadora", fonteRotulo));
            cabecalho.AddCell(cChave);
            doc.Add(cabecalho);

            // Protocol number and receipt time with hour, or blank when there is no infProt.
            string protocolo = prot == null ? "" : V(prot, "nProt") + " - " + Data(V(prot, "dhRecbto"), true);
            Linha(doc, new float[] { 60, 40 }, "NATUREZA DA OPERAÇÃO", V(nfe, "ide/natOp"), "PROTOCOLO DE AUTORIZAÇÃO DE USO", protocolo);
            // Documento formats the issuer's CNPJ, or CPF, with punctuation.
            Linha(doc, new float[] { 34, 33, 33 }, "INSCRIÇÃO ESTADUAL", V(nfe, "emit/IE"), "INSC. ESTADUAL DO SUBST. TRIB.", V(nfe, "emit/IEST"), "CNPJ", Documento(nfe, "emit"));

            Secao(doc, "DESTINATÁRIO / REMETENTE");
            // Joining both date tags uses whichever one the note carries; Data shows the joined
            // text unchanged if it does not parse.
            Linha(doc, new float[] { 55, 25, 20 }, "NOME / RAZÃO SOCIAL", V(nfe, "dest/xNome"), "CNPJ / CPF", Documento(nfe, "dest"), "DATA DA EMISSÃO", Data(V(nfe, "ide/dhEmi") + V(nfe, "ide/dEmi"), false));
            Linha(doc, new float[] { 45, 25, 10, 20 }, "ENDEREÇO", V(nfe, "dest/enderDest/xLgr") + ", " + V(nfe, "dest/enderDest/nro"), "BAIRRO / DISTRITO", V(nfe, "dest/enderDest/xBairro"),
                "CEP", V(nfe, "dest/enderDest/CEP"), "DATA DA SAÍDA/ENTRADA", Data(V(nfe, "ide/dhSaiEnt") + V(nfe, "ide/dSaiEnt"), false));
            Linha(doc, new float[] { 45, 25, 10, 20 }, "MUNICÍPIO", V(nfe, "dest/enderDest/xMun"), "FONE / FAX", V(nfe, "dest/enderDest/fone"), "UF", V(nfe, "dest/enderDest/UF"), "INSCRIÇÃO ESTADUAL", V(nfe, "dest/IE"));

            // Only cobr/dup as direct children of infNFe count, and with no duplicates the whole
            // section is left out.
            List<XmlElement> duplicatas = Elementos(nfe, "cobr", "dup");
            if (duplicatas.Count > 0)
            {
                Secao(doc, "FATURA / DUPLICATAS");
                // All duplicates share one cell, each shown as number, due date and value,
                // separated by four spaces.
                Linha(doc, new float[] { 100 }, "DUPLICATAS", string.Join("    ", duplicatas.Select(d => V(d, "nDup") + "  " + Data(V(d, "dVenc"), false) + "  " + Moeda(V(d, "vDup")))));
            }

            Secao(doc, "CÁLCULO DO IMPOSTO");
            // Every total below is read from infNFe/total/ICMSTot, and a missing tag prints as
            // 0,00 through Moeda.
            string t = "total/ICMSTot/";
            Linha(doc, new float[] { 20, 20, 20, 20, 20 }, "BASE DE CÁLC. DO ICMS", Moeda(V(nfe, t + "vBC")), "VALOR DO ICMS", Moeda(V(nfe, t + "vICMS")),
                "BASE DE CÁLC. ICMS S.T.", Moeda(V(nfe, t + "vBCST")), "VALOR DO ICMS SUBST.", Moeda(V(nfe, t + "vST")), "VALOR TOTAL DOS PRODUTOS", Moeda(V(nfe, t + "vProd")));
            Linha(doc, new float[] { 17, 17, 16, 17, 16, 17 }, "VALOR DO FRETE", Moeda(V(nfe, t + "vFrete")), "VALOR DO SEGURO", Moeda(V(nfe, t + "vSeg")), "DESCONTO", Moeda(V(nfe, t + "vDesc")),
                "OUTRAS DESPESAS", Moeda(V(nfe, t + "vOutro")), "VALOR TOTAL DO IPI", Moeda(V(nfe, t + "vIPI")), "VALOR TOTAL DA NOTA", Moeda(V(nfe, t + "vNF")));

            Secao(doc, "TRANSPORTADOR / VOLUMES TRANSPORTADOS");
            // The array index is the freight code: codes 0 to 4 show their label, so "2" prints "2
            // - Terceiros", and any other text is printed as read.
            string[] modalidades = { "0 - Emitente", "1 - Destinatário", "2 - Terceiros", "3 - Próprio remetente", "4 - Próprio destinatário" };
            string modFrete = V(nfe, "transp/modFrete");
            int mod;
            // Carrier CNPJ and CPF are joined, so whichever exists is shown, unformatted.
            Linha(doc, new float[] { 40, 20, 20, 20 }, "NOME / RAZÃO SOCIAL", V(nfe, "transp/transporta/xNome"),
                "FRETE POR CONTA", int.TryParse(modFrete, out mod) && mod < modalidades.Length ? modalidades[mod] : modFrete,
                "CNPJ / CPF", V(nfe, "transp/transporta/CNPJ") + V(nfe, "transp/transporta/CPF"), "QUANTIDADE / ESPÉCIE", V(nfe, "transp/vol/qVol") + " " + V(nfe, "transp/vol/esp"));

            Secao(doc, "DADOS DOS PRODUTOS / SERVIÇOS");
            string[] titulos = { "CÓDIGO", "DESCRIÇÃO", "NCM/SH", "CST", "CFOP", "UN", "QUANT.", "VALOR UNIT.", "VALOR TOTAL", "B.CÁLC. ICMS", "VALOR ICMS", "ALÍQ. ICMS" };
            // Twelve relative widths, one per title. Cells fill rows left to right, so each item
            // must add exactly twelve cells. HeaderRows = 1 repeats the title row on every page
            // the table spans.
            PdfPTable produtos = Tabela(new float[] { 8, 26, 7, 5, 5, 4, 7, 8, 8, 8, 7, 7 });
            produtos.HeaderRows = 1;
            foreach (string titulo in titulos)
            {
                produtos.AddCell(new PdfPCell(new Phrase(titulo, fonteRotulo)) { BackgroundColor = BaseColor.LightGray });
            }
            foreach (XmlElement det in Elementos(nfe, "det"))
            {
                // The name of the ICMS group's child varies with the tax situation, so the first
                // child element of ICMS is taken. Without ICMS the three tax cells stay blank.
                XmlElement icms = Elemento(Elemento(det, "ICMS"), null);
                // The CST column joins origin with CST or CSOSN, e.g. origin "0" and CST "00" give
                // "000". Quantity gets four decimals and money two.
                string[] valores =
                {
                    V(det, "prod/cProd"), V(det, "prod/xProd"), V(det, "prod/NCM"), icms == null ? "" : V(icms, "orig") + V(icms, "CST") + V(icms, "CSOSN"), V(det, "prod/CFOP"),
                    V(det, "prod/uCom"), Numero(V(det, "prod/qCom"), "N4"), Numero(V(det, "prod/vUnCom"), "N2"), Numero(V(det, "prod/vProd"), "N2"),
                    icms == null ? "" : Numero(V(icms, "vBC"), "N2"), icms == null ? "" : Numero(V(icms, "vICMS"), "N2"), icms == null ? "" : Numero(V(icms, "pICMS"), "N2")
                };
                foreach (string valor in valores)
                {
                    produtos.AddCell(new Phrase(valor, new Font(Font.HELVETICA, 6)));
                }
            }
            doc.Add(produtos);

            Secao(doc, "DADOS ADICIONAIS");
            // Trim drops the joining space when either part is missing.
            Linha(doc, new float[] { 100 }, "INFORMAÇÕES COMPLEMENTARES", (V(nfe, "infAdic/infAdFisco") + " " + V(nfe, "infAdic/infCpl")).Trim());
        }

        #region Leitura do XML

        /// <summary>
        /// The first element under root (at any depth) with that local name; with name null, the
        /// first child element.
        /// </summary>
        private static XmlElement Elemento(XmlElement raiz, string nome)
        {
            if (raiz == null)
            {
                return null;
            }
            if (nome == null)
            {
                // Skips text and comment nodes.
                return raiz.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            }
            // The root itself is checked first, then its descendants in document order. Matching
            // on LocalName ignores any namespace, so no namespace manager is needed.
            return raiz.LocalName == nome ? raiz : raiz.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.LocalName == nome);
        }

        /// <summary>
        /// Follows the path one level at a time through direct children only, keeping every match
        /// at each level, so ("cobr","dup") returns all dup under every cobr child. With no names
        /// it returns the root alone, and a missing step gives an empty list.
        /// </summary>
        private static List<XmlElement> Elementos(XmlElement raiz, params string[] caminho)
        {
            IEnumerable<XmlElement> atual = new[] { raiz };
            foreach (string nome in caminho)
            {
                atual = atual.SelectMany(e => e.ChildNodes.OfType<XmlElement>().Where(f => f.LocalName == nome));
            }
            return atual.ToList();
        }

        /// <summary>
        /// Text of the element at the path of local names under raiz ("emit/enderEmit/xMun"), or "".
        /// </summary>
        private static string V(XmlElement raiz, string caminho)
        {
            // Only the first match is used; InnerText joins the text of all its descendants.
            XmlElement elemento = Elementos(raiz, caminho.Split('/')).FirstOrDefault();
            return elemento == null ? "" : elemento.InnerText;
        }

        private static string Documento(XmlElement nfe, string parte)
        {
            string cnpj = V(nfe, parte + "/CNPJ");
            // A 14-digit CNPJ is printed as 00.000.000/0000-00, e.g. "12345678000195" becomes
            // "12.345.678/0001-95", and the fixed zeros restore leading zeros lost in the number.
            // Otherwise an 11-digit CPF gets 000.000.000-00, and anything else is returned raw as
            // CNPJ followed by CPF.
            if (cnpj.Length == 14)
            {
                return Convert.ToUInt64(cnpj).ToString(@"00\.000\.000\/0000\-00");
            }
            string cpf = V(nfe, parte + "/CPF");
            return cpf.Length == 11 ? Convert.ToUInt64(cpf).ToString(@"000\.000\.000\-00") : cnpj + cpf;
        }

        private static string Endereco(XmlElement nfe, string caminho)
        {
            // Two lines: street, number and complement, then district, city/state and postal code.
            // Missing parts leave their separators in place.
            return V(nfe, caminho + "/xLgr") + ", " + V(nfe, caminho + "/nro") + " " + V(nfe, caminho + "/xCpl") + "\n" + V(nfe, caminho + "/xBairro") +
                   " - " + V(nfe, caminho + "/xMun") + "/" + V(nfe, caminho + "/UF") + " - CEP " + V(nfe, caminho + "/CEP");
        }

        private static string Data(string valor, bool comHora)
        {
            DateTimeOffset data;
            // Parsed with invariant culture; text that does not parse, including "", is returned
            // unchanged. The output keeps the clock time stored with the offset rather than
            // converting it to local time.
            if (!DateTimeOffset.TryParse(valor, CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
            {
                return valor;
            }
            return data.ToString(comHora ? "dd/MM/yyyy HH:mm:ss" : "dd/MM/yyyy");
        }

        private static string Moeda(string valor)
        {
            // An absent value prints as "0,00" instead of blank.
            return Numero(valor == "" ? "0" : valor, "N2");
        }

        private static string Numero(string valor, string formato)
        {
            decimal numero;
            // Reads with invariant culture (dot as decimal separator) and writes with pt-BR, so
            // "1234.5" with N2 gives "1.234,50"; unparsable text is returned as is.
            return decimal.TryParse(valor, NumberStyles.Number, CultureInfo.InvariantCulture, out numero) ? numero.ToString(formato, culturaBr) : valor;
        }

        #endregion

        #region Desenho

        private static PdfPTable Tabela(float[] larguras)
        {
            PdfPTable tabela = new PdfPTable(larguras.Length);
            // Full page width. The widths are relative, so {60, 40} gives 60% and 40%.
            tabela.WidthPercentage = 100;
            tabela.SetWidths(larguras);
            return tabela;
        }

        private static void Secao(Document doc, string titulo)
        {
            // Adds 4 points of space above each section title.
            doc.Add(new Paragraph(titulo, fonteSecao) { SpacingBefore = 4 });
        }

        /// <summary>
        /// A row of boxed fields: pairs of label and value.
        /// </summary>
        private static void Linha(Document doc, float[] larguras, params string[] rotulosValores)
        {
            PdfPTable tabela = Tabela(larguras);
            // Stepping by two pairs each label with the next value, and a trailing label without a
            // value is dropped. Pass one pair per width so the row is complete.
            for (int i = 0; i + 1 < rotulosValores.Length; i += 2)
            {
                Phrase conteudo = new Phrase(rotulosValores[i] + "\n", fonteRotulo);
                // A null value prints as empty.
                conteudo.Add(new Chunk(rotulosValores[i + 1] ?? "", fonteValor));
                tabela.AddCell(new PdfPCell(conteudo) { PaddingBottom = 3 });
            }
            doc.Add(tabela);
        }

        #endregion
    }
}
