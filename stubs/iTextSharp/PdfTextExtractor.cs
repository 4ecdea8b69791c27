// Stand-in for iTextSharp 5's iTextSharp.text.pdf.parser.PdfTextExtractor, which the served
// iTextSharp.LGPLv2.Core (iTextSharp 4.1.6) lacks: the text of one page, read from its content stream
// with that package's PdfContentParser. Strings are decoded through the font's ToUnicode map when it
// has one, else as WinAnsi bytes; a line break is put where the text moves to another line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace iTextSharp.text.pdf.parser
{
    public static class PdfTextExtractor
    {
        /// <summary>
        /// This stub returns text in content-stream order, unlike iTextSharp 5, whose default
        /// LocationTextExtractionStrategy sorts text chunks by their position on the page; it also
        /// skips text inside form XObjects drawn with Do, which iTextSharp 5 reads.
        /// </summary>
        public static string GetTextFromPage(PdfReader reader, int pageNumber)
        {
            PdfDictionary pagina = reader.GetPageN(pageNumber);
            PdfDictionary recursos = (PdfDictionary)PdfReader.GetPdfObject(pagina.Get(PdfName.Resources));
            PdfDictionary fontes = recursos == null ? null : (PdfDictionary)PdfReader.GetPdfObject(recursos.Get(PdfName.Font));

            var texto = new StringBuilder();
            var operandos = new List<PdfObject>();
            var parser = new PdfContentParser(new PrTokeniser(reader.GetPageContent(pageNumber)));
            Dictionary<string, string> mapa = null;

            while (parser.Parse(operandos).Count > 0)
            {
                switch (operandos[operandos.Count - 1].ToString())
                {
                    case "Tf":
                        // This stub decodes text only through a font's ToUnicode map and otherwise
                        // reads the bytes as Cp1252, ignoring the font's Encoding entry and CID
                        // font type, where iTextSharp 5 applies the font's own encoding.
                        mapa = fontes == null ? null : LerToUnicode((PdfDictionary)PdfReader.GetPdfObject(fontes.Get((PdfName)operandos[0])));
                        break;
                    case "Tj":
                        texto.Append(Decodificar(operandos[0], mapa));
                        break;
                    case "TJ":
                        foreach (PdfObject item in ((PdfArray)operandos[0]).ArrayList)
                        {
                            if (item.IsString())
                            {
                                texto.Append(Decodificar(item, mapa));
                            }
                            else if (((PdfNumber)item).FloatValue < -200)
                            {
                                // This stub adds a space only where a TJ shift goes past 200
                                // thousandths of text space, unlike iTextSharp 5, which infers
                                // spaces from the gaps between rendered glyph positions.
                                texto.Append(' ');
                            }
                        }
                        break;
                    case "'":
                        texto.Append('\n').Append(Decodificar(operandos[0], mapa));
                        break;
                    case "\"":
                        texto.Append('\n').Append(Decodificar(operandos[2], mapa));
                        break;
                    case "T*":
                        texto.Append('\n');
                        break;
                    case "Td":
                    case "TD":
                        if (((PdfNumber)operandos[1]).FloatValue != 0)
                        {
                            texto.Append('\n');
                        }
                        break;
                    case "BT":
                    case "Tm":
                        if (texto.Length > 0 && texto[texto.Length - 1] != '\n')
                        {
                            texto.Append('\n');
                        }
                        break;
                }
            }
            return texto.ToString();
        }

        private static string Decodificar(PdfObject obj, Dictionary<string, string> mapa)
        {
            byte[] bytes = ((PdfString)obj).GetOriginalBytes();
            if (mapa == null)
            {
                return PdfEncodings.ConvertToString(bytes, "Cp1252");
            }
            // The map's keys are hex codes of one or two bytes; the longest that matches is taken.
            var sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                string um = bytes[i].ToString("X2");
                string dois = i + 1 < bytes.Length ? um + bytes[i + 1].ToString("X2") : null;
                if (dois != null && mapa.TryGetValue(dois, out string s2))
                {
                    sb.Append(s2);
                    i++;
                }
                else if (mapa.TryGetValue(um, out string s1))
                {
                    sb.Append(s1);
                }
            }
            return sb.ToString();
        }

        private static Dictionary<string, string> LerToUnicode(PdfDictionary fonte)
        {
            PrStream fluxo = fonte == null ? null : PdfReader.GetPdfObject(fonte.Get(PdfName.Tounicode)) as PrStream;
            if (fluxo == null)
            {
                return null;
            }
            string cmap = Encoding.ASCII.GetString(PdfReader.GetStreamBytes(fluxo));
            var mapa = new Dictionary<string, string>();

            foreach (Match bloco in Regex.Matches(cmap, @"beginbfchar(.*?)endbfchar", RegexOptions.Singleline))
            {
                foreach (Match par in Regex.Matches(bloco.Groups[1].Value, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>"))
                {
                    mapa[par.Groups[1].Value.ToUpperInvariant()] = Utf16(par.Groups[2].Value);
                }
            }
            foreach (Match bloco in Regex.Matches(cmap, @"beginbfrange(.*?)endbfrange", RegexOptions.Singleline))
            {
                foreach (Match faixa in Regex.Matches(bloco.Groups[1].Value, @"<([0-9A-Fa-f]+)>\s*<([0-9A-Fa-f]+)>\s*(<[0-9A-Fa-f]+>|\[[^\]]*\])"))
                {
                    string ini = faixa.Groups[1].Value;
                    int de = int.Parse(ini, NumberStyles.HexNumber), ate = int.Parse(faixa.Groups[2].Value, NumberStyles.HexNumber);
                    string destino = faixa.Groups[3].Value;
                    MatchCollection lista = Regex.Matches(destino, @"<([0-9A-Fa-f]+)>");
                    for (int c = de; c <= ate; c++)
                    {
                        string chave = c.ToString(ini.Length > 2 ? "X4" : "X2");
                        if (destino.StartsWith("["))
                        {
                            if (c - de < lista.Count) mapa[chave] = Utf16(lista[c - de].Groups[1].Value);
                        }
                        else
                        {
                            string hex = lista[0].Groups[1].Value;
                            int ultimo = int.Parse(hex.Substring(hex.Length - 4), NumberStyles.HexNumber) + (c - de);
                            mapa[chave] = Utf16(hex.Substring(0, hex.Length - 4) + ultimo.ToString("X4"));
                        }
                    }
                }
            }
            return mapa;
        }

        private static string Utf16(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return Encoding.BigEndianUnicode.GetString(bytes);
        }
    }
}
