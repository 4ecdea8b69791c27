/*
 * Fills placeholder keys in Word .docx files through the Open XML SDK, then can send the result to
 * a remote service for PDF conversion. The replaceText overloads do the core work. A key found
 * inside one Text node is replaced directly. A key split across neighbouring Text nodes is found
 * by joining windows of consecutive nodes of growing size. The replacement goes into the first
 * node of the window, and the remaining nodes of the window are removed. replaceAllVariables and
 * replaceAllVariablesDatabase build one key per field or column and call the document overload for
 * each. insertElement puts an element, usually a table from createTable/createCell, where a key
 * is. Except for the path overload of replaceText and converterToPDF, callers open, save and
 * dispose the WordprocessingDocument themselves.
 */
using Newtonsoft.Json;
using RestSharp;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Validation;
using System.Text.RegularExpressions;
using WebApiServiceMobile.Classes;
using WebApiServiceMobile.Handlers;
using System.Net;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using System.Reflection;
using System.Diagnostics;

namespace WebApiServiceMobile.Models.Util
{
    /// <summary>
    /// Holds only static helpers with no shared state except the two fields below, so every method
    /// works on the document or path it is given.
    /// </summary>
    public class WorkingWord
    {
        /// <summary>
        /// Base address of the conversion service. converterToPDF appends "api/WordFiles" for the
        /// upload and the returned relative path for the download, so this value must end with a
        /// slash. It is public and mutable, so a caller can point it elsewhere at runtime.
        /// </summary>
        public static string SERVER_CONVERTER = "http://docconvert.example/";
        /// <summary>
        /// Largest window, in consecutive Text nodes, that the split-key scans will join. For
        /// example, a key spread over 11 Text nodes in one paragraph is never matched. When the
        /// window would grow to 11 and the key is still present, the scan throws instead.
        /// </summary>
        public const int MAX_LETRAS = 10;
        /// <summary>
        /// Opens the file for editing and disposes it at the end of the using block; with the SDK's
        /// default auto-save, this writes the changes back to the same path. Matching here is case-
        /// and accent-sensitive, unlike the document overload.
        /// </summary>
        public static void replaceText(string file, string chave, string valor)
        {
            using (WordprocessingDocument document = WordprocessingDocument.Open(file, true))
            {
                Body body = document.MainDocumentPart.Document.Body;

                // First pass: replaces every occurrence that lies wholly inside a single Text
                // node.
                foreach (Text text in body.Descendants<Text>())
                {
                    if (text.Text.Contains(chave))
                    {
                        text.Text = text.Text.Replace(chave, valor);
                    }
                }
                // Whatever is still found after the first pass must be split across runs. Only
                // top-level paragraphs are scanned, so split keys inside tables are left as they
                // are.
                if (body.InnerText.Contains(chave))
                {
                    foreach (Paragraph paragraph in body.Elements<Paragraph>())
                    {
                        if (paragraph.InnerText.Contains(chave))
                        {
                            // i2 is the window size and grows from 2. For each start index i, up
                            // to i2 consecutive Text nodes are joined. Example: the key "{nome}"
                            // stored as "{no" + "me}" is matched at i2 = 2, i = 0. Descendants is
                            // re-read on every use because the loop body changes the tree.
                            for (int i2 = 2; i2 <= paragraph.Descendants<Text>().Count(); i2++)
                            {
                                // Reached only while the key is still in the paragraph, so the
                                // scan stops with an error rather than growing the window without
                                // limit.
                                if (i2 > MAX_LETRAS)
                                {
                                    throw new Exception("A chave \"" + chave + "\" não pode ser Substituída!");
                                }
                                for (int i = 0; i < paragraph.Descendants<Text>().Count(); i++)
                                {
                                    string novoTexto = "";
                                    int j = 0;
                                    for (; j < i2; j++)
                                    {
                                        // A window that runs past the last Text node is cut short.
                                        // j then counts how many nodes were actually joined.
                                        if ((i + j) == paragraph.Descendants<Text>().Count())
                                        {
                                            break;
                                        }
                                        novoTexto += (paragraph.Descendants<Text>().ElementAt(i + j) as Text).Text;
                                    }
                                    // The whole joined text, key replaced, goes into one new Text
                                    // node. It keeps the first run's formatting, and the other
                                    // runs in the window lose their text.
                                    if (novoTexto.Contains(chave))
                                    {
                                        Text newText = new Text(novoTexto.Replace(chave, valor));
                                        // After the loop, j is the number of joined nodes, so
                                        // decrementing it gives the offset of the last one.
                                        // Removal goes from the back (i+j down to i+1) so the
                                        // earlier indexes stay valid. Example: i2 = 3 gives j = 3,
                                        // then 2, and removes i+2, then i+1.
                                        j--;
                                        paragraph.Descendants<Text>().ElementAt(i).Parent.ReplaceChild(newText, paragraph.Descendants<Text>().ElementAt(i));
                                        for (; j > 0; j--)
                                        {
                                            paragraph.Descendants<Text>().ElementAt(i + j).Parent.RemoveChild(paragraph.Descendants<Text>().ElementAt(i + j));
                                        }
                                        // Only one window is replaced per window size. If the key
                                        // occurs again, the check below lets the scan continue
                                        // with the next, larger window, which still contains a
                                        // two-node split.
                                        break;
                                    }
                                    else
                                    {
                                        // Stops scanning start positions once the paragraph no
                                        // longer contains the key.
                                        if (!paragraph.InnerText.Contains(chave))
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!paragraph.InnerText.Contains(chave))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses reflection over the object's public fields; properties are not included. Each field
        /// becomes the key Prefixo + "." + the field name passed through Funcoes.removeAcentos.
        /// Example: Prefixo "Cliente" and field "Nome" give "Cliente.Nome". Each field starts a
        /// full replaceText pass over the document.
        /// </summary>
        public static void replaceAllVariables(string Prefixo, WordprocessingDocument doc, Object obj)
        {
            FieldInfo[] informacoes = obj.GetType().GetFields();
            for (int i = 0; i < informacoes.Length; i++)
            {
                string valor = "";
                // Chooses the format by the declared type's simple name. A nullable DateTime field
                // has the name "Nullable`1", so it falls to the default branch.
                switch (informacoes[i].FieldType.Name)
                {
                    case nameof(DateTime):
                        var data = informacoes[i].GetValue(obj) as DateTime?;
                        // Formats dates as day/month/year. A value equal to default(DateTime)
                        // becomes an empty string, so unset dates leave the key blank rather than
                        // showing 01/01/0001.
                        valor = data.HasValue && !data.Value.Date.Equals(default(DateTime)) ? Convert.ToDateTime(data.Value.Date).ToString("dd/MM/yyyy") : String.Empty;
                        break;
                    case nameof(Decimal):
                    case "decimal":
                        // Formats decimals with "N2": two decimals and group separators in the
                        // current culture. For example, 1234.5 becomes "1,234.50" under en-US.
                        valor = Convert.ToDecimal(Convert.ToDecimal(Funcoes.Nz(informacoes[i].GetValue(obj), "0"))).ToString("N2");
                        break;
                    default:
                        valor = Funcoes.Nz(informacoes[i].GetValue(obj), "").ToString();
                        break;
                }
                replaceText(doc, Prefixo + "." + Funcoes.removeAcentos(informacoes[i].Name), valor);
            }
        }

        /// <summary>
        /// Reads at most one row from the given table with the given WHERE text; both are placed
        /// into the SQL string as passed. Each column becomes the key prefixo + column name. There
        /// is no separator and no accent removal, unlike replaceAllVariables. When no row matches,
        /// nothing in the document changes.
        /// </summary>
        public static void replaceAllVariablesDatabase(string tabela, string where, string prefixo, WordprocessingDocument doc)
        {
            try
            {
                // Takes its connection string from Funcoes.ConnString(false). The connection,
                // command and reader are disposed by their using blocks even when replaceText
                // throws.
                using (var con = new System.Data.SqlClient.SqlConnection(Classes.Funcoes.ConnString(false)))
                {
                    con.Open();
                    using (var comm = new System.Data.SqlClient.SqlCommand())
                    {
                        comm.CommandText = $"SELECT TOP 1 * FROM {tabela} WHERE {where}";
                        comm.Connection = con;
                        using (var dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                for (int i = 0; i < dr.FieldCount; i++)
                                {
                                    string valor = "";
                                    // Compares the runtime type name of the column value with
                                    // TypeCode names; "Decimal", "Single" and "Double" are also
                                    // the System type names. A NULL value has the type DBNull, so
                                    // it falls to the last branch.
                                    if (dr[i].GetType().Name == TypeCode.Decimal.ToString()
                                            || dr[i].GetType().Name == TypeCode.Single.ToString()
                                            || dr[i].GetType().Name == TypeCode.Double.ToString())
                                    {
                                        // Numeric columns whose name contains "Cod"
                                        // (case-sensitive) keep a plain number. All other numeric
                                        // columns are formatted as currency with "C2" in the
                                        // current culture. For example, 1500 becomes "R$ 1.500,00"
                                        // under pt-BR.
                                        if (dr.GetName(i).Contains("Cod"))
                                        {
                                            valor = Convert.ToDecimal(dr.GetValue(i)).ToString();
                                        }
                                        else
                                        {
                                            valor = Convert.ToDecimal(dr.GetValue(i)).ToString("C2");
                                        }
                                    }
                                    else if (dr[i].GetType().Name == TypeCode.String.ToString())
                                    {
                                        valor = Convert.ToString(dr.GetValue(i));
                                    }
                                    else if (dr[i].GetType().Name == TypeCode.DateTime.ToString())
                                    {
                                        valor = Convert.ToDateTime(dr.GetValue(i)).ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        // Integers, booleans, NULLs and any other type go through
                                        // Funcoes.DbNull using the column name.
                                        valor = Convert.ToString(Funcoes.DbNull(dr, dr.GetName(i)));
                                    }

                                    replaceText(doc, prefixo + dr.GetName(i), valor);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message joins the original message and
                // source. The original type and stack trace are not carried over.
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }

        /// <summary>
        /// Works on an already open document in three passes. The first handles keys inside single
        /// Text nodes, matching regardless of accents and case. The second handles paragraphs whose
        /// whole text equals the key, splitting the value on tabs. The third handles keys split
        /// across Text nodes in any top-level body element, tables included. The caller must save
        /// the document.
        /// </summary>
        public static void replaceText(WordprocessingDocument doc, string chave, string valor)
        {

            Body body = doc.MainDocumentPart.Document.Body;

            foreach (Text text in body.Descendants<Text>())
            {
                // Both sides are normalized with removeAcentos and ToUpper, so "{NOME}" in the
                // template matches the key "{nome}".
                if (Funcoes.removeAcentos(text.Text).ToUpper().Contains(Funcoes.removeAcentos(chave).ToUpper()))
                {
                    // A value containing newlines is written as its first line in place of the
                    // key. Each later line is appended to the same run after a Break. Example:
                    // "Rua A\nCentro" gives "Rua A", a line break, then "Centro".
                    var txts = valor.Split('\n');
                    if (txts.Count() > 1)
                    {
                        for (int i = 0; i < txts.Count(); i++)
                        {
                            if (i == 0)
                            {
                                // The key's position is found in the normalized text, and that
                                // span of the original text is taken as the string to replace. The
                                // original spelling is therefore what Replace removes, and every
                                // identical occurrence in the node is replaced.
                                text.Text = text.Text.Replace(text.Text.Substring(Funcoes.removeAcentos(text.Text).ToUpper().IndexOf(Funcoes.removeAcentos(chave).ToUpper()), chave.Length), txts[i]);
                            }
                            else
                            {
                                text.Parent.AppendChild(new Break());
                                text.Parent.AppendChild(new Text(txts[i]));
                            }
                        }
                    }
                    else
                    {
                        if (text.Text.Contains("-"))
                        {
                            string toReplace = text.Text.Substring(Funcoes.removeAcentos(text.Text).ToUpper().IndexOf(Funcoes.removeAcentos(chave).ToUpper()), chave.Length);
                            text.Text = text.Text.Replace(toReplace, valor);
                        }
                        else
                        {
                            string toReplace = text.Text.Substring(Funcoes.removeAcentos(text.Text).ToUpper().IndexOf(Funcoes.removeAcentos(chave).ToUpper()), chave.Length);
                            text.Text = text.Text.Replace(toReplace, valor);
                        }
                    }
                }
            }
            // Second pass. It only matches a top-level paragraph whose entire text equals the key
            // exactly, case-sensitively.
            if (Funcoes.removeAcentos(body.InnerText).ToUpper().Contains(chave.ToUpper()))
            {
                foreach (Paragraph paragraph in body.Elements<Paragraph>())
                {
                    if (paragraph.InnerText == chave)
                    {
                        // A tab-separated value becomes alternating text runs and TabChar runs, so
                        // columns line up with the paragraph's tab stops. Each piece is followed
                        // by a tab run.
                        var valores = valor.Split('\t');// Tab
                        if (valores.Length > 1)
                        {
                            Paragraph newParagraph = new Paragraph();
                            for (int i = 0; i < valores.Length; i++)
                            {
                                newParagraph.Append(new Run(new Text(valores[i])));
                                if (i < valores.Length)
                                {
                                    newParagraph.Append(new Run(new TabChar()));
                                }
                            }
                            // Only Run children are removed, so the paragraph properties (style,
                            // alignment) stay. The new runs are cloned because they still belong
                            // to the temporary paragraph.
                            paragraph.RemoveAllChildren<Run>();
                            paragraph.Append(newParagraph.ChildElements.Select(c => c.CloneNode(true)));
                        }
                        else
                        {
                            paragraph.RemoveAllChildren<Run>();
                            paragraph.AppendChild(new Run(new Text(valor)));
                        }
                    }
                }
            }

            // Third pass. It works like the split-key scan in the path overload but over every
            // top-level element, so keys split inside tables are found too. It also adds newline
            // handling and an exact-match case.
            if (Funcoes.removeAcentos(body.InnerText).ToUpper().Contains(chave.ToUpper()))
            {
                foreach (OpenXmlElement paragraph in body.Elements())
                {
                    if (paragraph.InnerText.Contains(chave))
                    {
                        // Same window logic as the path overload: i2 is the window size, from 2 up
                        // to MAX_LETRAS, and i is the start index.
                        for (int i2 = 2; i2 <= paragraph.Descendants<Text>().Count(); i2++)
                        {
                            if (i2 > MAX_LETRAS)
                            {
                                throw new Exception("A chave \"" + chave + "\" não pode ser Substituída!");
                            }

                            for (int i = 0; i < paragraph.Descendants<Text>().Count(); i++)
                            {
                                string novoTexto = "";
                                int j = 0;
                                for (; j < i2; j++)
                                {
                                    if ((i + j) == paragraph.Descendants<Text>().Count())
                                    {
                                        break;
                                    }

                                    novoTexto += (paragraph.Descendants<Text>().ElementAt(i + j) as Text).Text;
                                }
                                // The first node of the window is overwritten in place, so its run
                                // formatting stays. A multi-line value puts its first line there
                                // and appends Break + Text pairs to that run. A window whose
                                // trimmed text is exactly the key takes the bare value. Otherwise
                                // the joined text with the key replaced is written.
                                if (novoTexto.Contains(chave))
                                {
                                    var oldText = (paragraph.Descendants<Text>().ElementAt(i) as Text);
                                    var txt = valor.Split('\n');
                                    if (txt.Count() > 1)
                                    {
                                        for (int i3 = 0; i3 < txt.Count(); i3++)
                                        {
                                            if (i3 == 0)
                                            {
                                                (paragraph.Descendants<Text>().ElementAt(i) as Text).Text = txt[i3];
                                            }
                                            else
                                            {
                                                (paragraph.Descendants<Text>().ElementAt(i) as Text).Parent.AppendChild(new Break());
                                                (paragraph.Descendants<Text>().ElementAt(i) as Text).Parent.AppendChild(new Text(txt[i3]));
                                            }
                                        }
                                    }
                                    else if (novoTexto.Trim().Equals(chave))
                                    {
                                        (paragraph.Descendants<Text>().ElementAt(i) as Text).Text = valor;
                                    }
                                    else
                                    {
                                        (paragraph.Descendants<Text>().ElementAt(i) as Text).Text = novoTexto.Replace(chave, valor);
                                    }
                                    // Converts j from the joined count to the offset of the last
                                    // joined node, then removes the other nodes from the back.
                                    // Afterwards, the first node is marked to preserve spaces so
                                    // that leading and trailing blanks in the value survive.
                                    j--;
                                    for (; j > 0; j--)
                                    {
                                        (paragraph.Descendants<Text>().ElementAt(i + j) as Text).Parent.RemoveChild(paragraph.Descendants<Text>().ElementAt(i + j));
                                    }
                                    (paragraph.Descendants<Text>().ElementAt(i) as Text).Space = SpaceProcessingModeValues.Preserve;
                                    // One replacement per window size; the checks below decide
                                    // whether scanning continues for further occurrences.
                                    break;
                                }
                                else
                                {
                                    // Checked after normalizing accents and case, so scanning ends
                                    // only when no variant of the key is left in the element.
                                    if (!Funcoes.removeAcentos(paragraph.InnerText).ToUpper().Contains(chave.ToUpper()))
                                    {
                                        break;
                                    }
                                }
                            }
                            if (!Funcoes.removeAcentos(paragraph.InnerText).ToUpper().Contains(chave.ToUpper()))
                            {
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uploads path + arquivo as the multipart field "file". On HTTP 200, it reads the JSON
        /// "file" string, keeps the part from "Arquivos" onward and downloads that PDF beside the
        /// source. The PDF name is the source name with "docx" replaced by "pdf". path must end
        /// with a separator because it is concatenated directly.
        /// </summary>
        public static string converterToPDF(string path, string arquivo, int unidade)
        {
            try
            {
                string caminho = path + arquivo;
                var client = new RestClient(SERVER_CONVERTER + "api/WordFiles");

                var request = new RestRequest(Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "multipart/form-data");
                request.AddFile("file", caminho);
                IRestResponse response = client.Execute(request);
                // Any status other than 200 ends in the exception below, which the catch logs and
                // rethrows.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    dynamic result = JsonConvert.DeserializeObject(response.Content);
                    string caminhoOriginal = path + arquivo.Replace("docx", "pdf");
                    WebClient wc = new WebClient();
                    string caminhoRemoto = result.file.Value as string;
                    // If the returned path lacks "Arquivos", IndexOf returns -1 and Substring
                    // throws. The catch then logs that failure.
                    wc.DownloadFile(SERVER_CONVERTER + caminhoRemoto.Substring(caminhoRemoto.IndexOf("Arquivos")), caminhoOriginal);
                    // Copies the local PDF into the folder returned by
                    // Funcoes.RetornaPastaArquivos for the unit, overwriting any file of the same
                    // name. Forward slashes in that folder are doubled before use.
                    string destino = Funcoes.RetornaPastaArquivos(unidade).Replace("/", "//") + arquivo.Replace("docx", "pdf");
                    File.Copy(caminhoOriginal, destino, true);
                    // Deletes the source .docx only after the copy succeeded. The local PDF at
                    // caminhoOriginal is kept, and the returned value is the copied path.
                    File.Delete(caminho);
                    return destino;
                }
                throw new Exception("Ops, houve um problema ao converter o arquivo em PDF");
            }
            catch (Exception ex)
            {
                // Every failure is written to the error log and the trace. It is then rethrown as
                // a new Exception that carries only the message.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                Trace.WriteLine(DateTime.Now + "ConverterToPDF" + ex.Message);
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Runs only when searchVariable finds the bracketed form of the variable. It then takes
        /// the RunFonts whose third ancestor contains the variable: Run properties → Run →
        /// Paragraph, or paragraph-mark properties → paragraph properties → Paragraph. It returns
        /// the first distinct Ascii font name. The result is null when no element qualifies and ""
        /// when the placeholder is absent or the attribute is missing.
        /// </summary>
        public static string retornaFonte(WordprocessingDocument doc, string variavel)
        {
            if (searchVariable(doc, variavel) != "")
            return doc.MainDocumentPart.Document.Descendants<RunFonts>().Where(c => c.Parent.Parent.Parent.InnerText.Contains(variavel)).Select(c => c.Ascii.HasValue ? c.Ascii.InnerText : string.Empty).Distinct().ToList().FirstOrDefault();
            return "";
        }

        /// <summary>
        /// Returns true as soon as some Text node contains the variable and the variable, read as a
        /// regular expression, matches the body text. The while returns on its first test. A
        /// variable split across Text nodes is not seen by the first check, so the result is false.
        /// </summary>
        public static bool hasVariable(WordprocessingDocument doc, string variable)
        {
            Body body = doc.MainDocumentPart.Document.Body;

            foreach (Text text in body.Descendants<Text>())
            {
                if (text.Text.Contains(variable))
                {
                    Regex regex = new Regex(variable);
                    Match match = regex.Match(body.InnerText);
                    while (match.Success)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks for "[variable(...)]": a literal bracket, the variable, one or more "(", then
        /// characters from the A-z range or commas, then ")]". Example: variable "Valor" in
        /// "[Valor(Arial,B)]" returns that whole string. The A-z range also includes [ \ ] ^ _ and
        /// the backtick.
        /// </summary>
        public static string searchVariable(WordprocessingDocument doc, string variable)
        {
            Body body = doc.MainDocumentPart.Document.Body;

            foreach (Text text in body.Descendants<Text>())
            {
                if (text.Text.Contains(variable))
                {
                    // The first pass requires the variable to sit inside one Text node, but it
                    // matches the pattern against the whole body text, so the result may come from
                    // another occurrence.
                    Regex regex = new Regex(@"\[" + variable + @"\(+[A-z,]*\)]");
                    Match match = regex.Match(body.InnerText);
                    while (match.Success)
                    {
                        return match.Value.ToString();
                    }
                }
            }
            // The second pass tests each top-level paragraph separately, and its pattern also
            // allows spaces inside the parentheses. "" means no match was found.
            if (body.InnerText.Contains(variable))
            {
                foreach (Paragraph paragraph in body.Elements<Paragraph>())
                {
                    if (paragraph.InnerText.Contains(variable))
                    {
                        Regex regex = new Regex(@"\[" + variable + @"\(+[A-z, ]*\)]");
                        Match match = regex.Match(paragraph.InnerText);
                        while (match.Success)
                        {
                            return match.Value.ToString();
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Works like retornaFonte, but it returns the FontSize value, which Word stores in
        /// half-points. For example, "24" means 12 pt.
        /// </summary>
        public static string retornaFonteSize(WordprocessingDocument doc, string variavel)
        {
            if (searchVariable(doc, variavel) != "")
            return doc.MainDocumentPart.Document.Descendants<FontSize>().Where(c => c.Parent.Parent.Parent.InnerText.Contains(variavel)).Select(c => c.Val).Distinct().ToList().FirstOrDefault();
            return "";
        }

        /// <summary>
        /// Places elemento where the key is. The key is lower-cased and accent-normalized first,
        /// and every later comparison uses that form. The first pass handles the first Text node
        /// that holds the whole key. Later passes handle further occurrences in paragraphs, tables
        /// one level of nesting deep, and whole-paragraph matches. Any key still present at the end
        /// raises an error.
        /// </summary>
        public static void insertElement(Body corpo, string chave, OpenXmlElement elemento)
        {
            try
            {
                bool encontrou = false;
                chave = Funcoes.removeAcentos(chave).ToLower();
                foreach (Text text in corpo.Descendants<Text>())
                {
                    // The first match decides everything. If no single Text node holds the key,
                    // the method returns unchanged, so a key that is only split across nodes is
                    // ignored.
                    if (Funcoes.removeAcentos(text.Text).ToLower().Contains(chave))
                    {
                        encontrou = true;
                        if (elemento.GetType() != new Table().GetType())
                        {
                            // The key's characters are cut from the text at the position found in
                            // the normalized text, and the element is appended to the run.
                            // Example: "Ver {tabela} abaixo" with key "{tabela}" cuts index 4,
                            // length 8, leaving "Ver  abaixo".
                            text.Text = text.Text.Remove(Funcoes.removeAcentos(text.Text).ToLower().IndexOf(chave), chave.Length);
                        }
                        else
                        {
                            text.RemoveAllChildren();
                        }
                        text.Parent.Contains(text);
                        text.Parent.Append(elemento);
                        break;
                    }
                }
                if (!encontrou)
                {
                    return;
                }
                // Later passes run only if another occurrence remains after the first insertion.
                if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                {
                    foreach (Paragraph paragraph in corpo.Elements<Paragraph>())
                    {
                        if (Funcoes.removeAcentos(paragraph.InnerText).ToLower().Contains(chave))
                        {
                            // For a table, the whole top-level paragraph is replaced with a copy
                            // of it. The loop then stops, because the body's children changed
                            // during enumeration. It returns if the key is gone; otherwise it
                            // continues to the table pass.
                            if (elemento.GetType() == new Table().GetType())
                            {
                                corpo.ReplaceChild(elemento.Clone() as OpenXmlElement, paragraph);
                                if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                                {
                                    break;
                                }
                                return;
                            }
                            // Same window scan as replaceText. The first Text node of the matching
                            // window is replaced by elemento itself, and the rest of the window is
                            // removed from the back.
                            for (int i2 = 2; i2 <= paragraph.Descendants<Text>().Count(); i2++)
                            {
                                if (i2 > MAX_LETRAS)
                                {
                                    throw new Exception("A chave \"" + chave + "\" não pode ser Encontrada!");
                                }
                                for (int i = 0; i < paragraph.Descendants<Text>().Count(); i++)
                                {
                                    string novoTexto = "";
                                    int j = 0;
                                    for (; j < i2; j++)
                                    {
                                        if ((i + j) == paragraph.Descendants<Text>().Count())
                                        {
                                            break;
                                        }
                                        novoTexto += (paragraph.Descendants<Text>().ElementAt(i + j) as Text).Text;
                                    }
                                    if (Funcoes.removeAcentos(novoTexto).ToLower().Contains(chave))
                                    {
                                        j--;
                                        (paragraph.Descendants<Text>().ElementAt(i) as Text).Parent.ReplaceChild(elemento, paragraph.Descendants<Text>().ElementAt(i));
                                        for (; j > 0; j--)
                                        {
                                            (paragraph.Descendants<Text>().ElementAt(i + j) as Text).Parent.RemoveChild(paragraph.Descendants<Text>().ElementAt(i + j));
                                        }
                                        break;
                                    }
                                    else if (!Funcoes.removeAcentos(paragraph.InnerText).ToLower().Contains(chave))
                                    {
                                        break;
                                    }
                                }
                                if (!Funcoes.removeAcentos(paragraph.InnerText).ToLower().Contains(chave))
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Searches top-level tables and tables nested one level inside their cells. A
                    // nested cell holding the key is emptied, given an auto width and receives
                    // elemento. An outer cell holding the key is emptied, and a copy of elemento
                    // is appended to its row after the existing cells.
                    if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                    {
                        foreach (OpenXmlElement paragraph in corpo.Elements<Table>())
                        {
                            foreach (var row in paragraph.Elements<TableRow>())
                            {
                                foreach (var cell in row.Elements<TableCell>())
                                {
                                    foreach (var table in cell.Elements<Table>())
                                    {
                                        foreach (var row2 in table.Elements<TableRow>())
                                        {
                                            foreach (var cell2 in row2.Elements<TableCell>())
                                            {
                                                if (Funcoes.removeAcentos(cell2.InnerText).ToLower().Contains(chave))
                                                {
                                                    cell2.RemoveAllChildren<Text>();
                                                    cell2.RemoveAllChildren<Run>();
                                                    cell2.RemoveAllChildren<Paragraph>();
                                                    TableCellProperties cellProperties = new TableCellProperties();

                                                    // Apply property for CELL.
                                                    cellProperties.Append(new TableCellWidth() { Type = TableWidthUnitValues.Auto, Width = "0" });

                                                    // Apply properties to cell.
                                                    cell2.TableCellProperties = cellProperties;
                                                    cell2.Append(elemento);
                                                }
                                            }
                                        }
                                    }
                                    if (Funcoes.removeAcentos(cell.InnerText).ToLower().Contains(chave))
                                    {
                                        cell.RemoveAllChildren<Text>();
                                        cell.RemoveAllChildren<Run>();
                                        cell.RemoveAllChildren<Paragraph>();
                                        row.AppendChild(elemento.CloneNode(true));
                                    }
                                }
                            }
                        }
                    }
                    // Last placement attempt: a top-level paragraph whose text equals the
                    // normalized key is replaced by elemento. Because the key was lower-cased,
                    // only paragraphs already in lower case without accents can match. Failures
                    // here are only written to the console.
                    if (corpo.InnerText.ToLower().Contains(chave))
                    {
                        foreach (Paragraph paragraph in corpo.Elements<Paragraph>())
                        {
                            if (paragraph.InnerText == chave)
                            {
                                try
                                {
                                    paragraph.Parent.ReplaceChild<Paragraph>(elemento, paragraph);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }

                    }
                    // Any occurrence that survived every pass is reported as an error rather than
                    // left in the output.
                    if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                    {
                        throw new Exception("A chave \"" + chave + "\" não pode ser Encontrada!");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the method and class name, then rethrows with the message only.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// celulas is row-major: numColumns cells per row, so its length must be a multiple of
        /// numColumns. Example: 3 columns with 6 cells gives 2 rows; 7 cells throws. tamanhoColunas
        /// needs numColumns entries, each multiplied by 100 to give a width in dxa. totalizadores,
        /// if given, runs parallel to celulas and makes matching cells bold. titulosNegrito bolds
        /// row 0.
        /// </summary>
        public static Table createTable(int numColumns, int[] tamanhoColunas, string[] celulas, bool titulosNegrito, string fonte, string fontSize, bool[] totalizadores = null, bool usarBorda = true)
        {
            if (celulas.Length % numColumns > 0)
            {
                throw new Exception("Número de células Errado!");
            }
            Table table = new Table();
            TableProperties tableProperties = new TableProperties();
            TableStyle tableStyle = new TableStyle() { Val = "Tabelacomgrade" };
            TableWidth tableWidthProperty1 = new TableWidth() { Width = "10000", Type = TableWidthUnitValues.Auto };
            TableLook tableLook1 = new TableLook() { Val = "04A0" };
            // When borders are requested, all six table borders are single, white and size 0.
            if (usarBorda)
            {
                //// table border
                TableBorders tableBorders1 = new TableBorders();
                TopBorder topBorder1 = new TopBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0U, Space = (UInt32Value)0U };
                LeftBorder leftBorder1 = new LeftBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = (UInt32Value)0U };
                BottomBorder bottomBorder1 = new BottomBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0U, Space = (UInt32Value)0U };
                RightBorder rightBorder1 = new RightBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = (UInt32Value)0U, Space = (UInt32Value)0U };
                InsideHorizontalBorder insideHorizontalBorder1 = new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = (UInt32Value)0U, Space = (UInt32Value)0U };
                InsideVerticalBorder insideVerticalBorder1 = new InsideVerticalBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0U, Space = (UInt32Value)0U };

                tableBorders1.Append(topBorder1);
                tableBorders1.Append(leftBorder1);
                tableBorders1.Append(bottomBorder1);
                tableBorders1.Append(rightBorder1);
                tableBorders1.Append(insideHorizontalBorder1);
                tableBorders1.Append(insideVerticalBorder1);

                tableProperties.Append(tableBorders1);
            }
            tableProperties.TableStyle = tableStyle;
            tableProperties.TableWidth = tableWidthProperty1;
            tableProperties.Append(tableLook1);
            // The grid declares numColumns columns with no widths; the actual widths come from
            // each cell.
            TableGrid tableGrid1 = new TableGrid();
            for (int i = 0; i < numColumns; i++)
            {
                var gridcol = new GridColumn();
                tableGrid1.Append(gridcol);
            }
            table.Append(tableProperties);
            table.Append(tableGrid1);

            // For row i, k runs over flat indexes i*numColumns up to count (exclusive), and j is
            // the column within the row. Example: row 1 of 3 columns covers k = 3..5 and j = 0..2.
            for (int i = 0; i < celulas.Length / numColumns; i++)
            {
                TableRow tableRow = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };
                TableRowProperties tableRowProperties = new TableRowProperties();
                TableJustification tableJustificationInRow = new TableJustification() { Val = TableRowAlignmentValues.Center };
                tableRowProperties.Append(tableJustificationInRow);
                tableRow.Append(tableRowProperties);
                int count = (i * numColumns) + numColumns;
                int j = 0;
                for (int k = i * numColumns; k < count; k++)
                {
                    bool isBold = false;
                    if ((titulosNegrito && i == 0) || (totalizadores != null && totalizadores[k]))
                    {
                        isBold = true;
                    }
                    // A column size of 20 becomes a cell width of 2000 dxa. The last argument 0
                    // leaves no extra space before the paragraph.
                    tableRow.Append(createCell(celulas[k], isBold, fonte, fontSize, (((decimal)tamanhoColunas[j])) * 100, 0));
                    j++;
                }
                table.Append(tableRow);
            }
            return table;
        }
        /// <summary>
        /// Builds one cell holding one paragraph and one run. An empty font falls back to Arial,
        /// and an empty size falls back to "16" half-points (8 pt). width is in dxa. heigth becomes
        /// the space before the paragraph, so it adds top spacing rather than fixing the row
        /// height.
        /// </summary>
        public static TableCell createCell(string texto, bool negrito, string fonte, string fontSizeParagrafo, decimal width, decimal heigth = 0)
        {
            if (String.IsNullOrEmpty(fonte))
            {
                fonte = "Arial";
            }
            if (String.IsNullOrEmpty(fontSizeParagrafo))
            {
                fontSizeParagrafo = "16";
            }
            TableCell tbleCell = new TableCell();

            TableCellProperties tableCellProperties1 = new TableCellProperties();
            TableCellWidth tableCellWidth1 = new TableCellWidth() { Width = width.ToString(), Type = TableWidthUnitValues.Dxa };

            tableCellProperties1.Append(tableCellWidth1);

            Paragraph paragraph3 = new Paragraph() { RsidParagraphAddition = "00BF7569", RsidParagraphProperties = "00AA6DD0", RsidRunAdditionDefault = "00BF7569" };

            ParagraphProperties paragraphProperties3 = new ParagraphProperties();
            ParagraphStyleId paragraphStyleId3 = new ParagraphStyleId() { Val = "NormalWeb" };
            SpacingBetweenLines spacingBetweenLines6 = new SpacingBetweenLines() { Before = heigth.ToString(), BeforeAutoSpacing = false, After = "0", AfterAutoSpacing = false };
            // Text that parses as a double in the current culture is centered; any other text is
            // left-aligned. Example: "12,5" under pt-BR is centered, while "Total" is
            // left-aligned.
            Justification justification4 = new Justification() { Val = Double.TryParse(texto, out double res) ? JustificationValues.Center : JustificationValues.Left };

            // Font and size are set both on the paragraph mark and on the run, so an empty cell
            // and its text look the same.
            ParagraphMarkRunProperties paragraphMarkRunProperties3 = new ParagraphMarkRunProperties();
            FontCharSet fontCharSet1 = new FontCharSet();
            RunFonts runFonts3 = new RunFonts() { Ascii = fonte, HighAnsi = fonte, ComplexScript = fonte };
            FontSize fontSize3 = new FontSize() { Val = fontSizeParagrafo };
            FontSizeComplexScript fontSizeComplexScript3 = new FontSizeComplexScript() { Val = fontSizeParagrafo };

            paragraphMarkRunProperties3.Append(runFonts3);
            paragraphMarkRunProperties3.Append(fontSize3);
            paragraphMarkRunProperties3.Append(fontSizeComplexScript3);

            paragraphProperties3.Append(paragraphStyleId3);
            paragraphProperties3.Append(spacingBetweenLines6);
            paragraphProperties3.Append(justification4);
            paragraphProperties3.Append(paragraphMarkRunProperties3);

            Run run1 = new Run();

            RunProperties runProperties3 = new RunProperties();
            if (negrito)
                runProperties3.Append(new Bold());
            RunFonts runFonts4 = new RunFonts() { Ascii = fonte, HighAnsi = fonte, ComplexScript = fonte };
            FontSize fontSize4 = new FontSize() { Val = fontSizeParagrafo };
            FontSizeComplexScript fontSizeComplexScript4 = new FontSizeComplexScript() { Val = fontSizeParagrafo };

            runProperties3.Append(runFonts4);
            runProperties3.Append(fontSize4);
            runProperties3.Append(fontSizeComplexScript4);
            Text text1 = new Text();
            text1.Text = texto;
            run1.Append(runProperties3);
            run1.Append(text1);

            paragraph3.Append(paragraphProperties3);
            paragraph3.Append(run1);

            tbleCell.Append(tableCellProperties1);
            tbleCell.Append(paragraph3);
            return tbleCell;
        }

        /// <summary>
        /// Appends "\n" after every item, including the last, and hands the text to replaceText,
        /// which turns each newline into a line break. Example: ["A","B"] becomes "A\nB\n", giving
        /// "A", a break, "B", a break, then an empty text.
        /// </summary>
        public static void replaceTabText(WordprocessingDocument doc, string chave, List<string> valor)
        {
            string valores = "";
            foreach (string textos in valor)
            {
                valores += textos + "\n";
            }
            replaceText(doc, chave, valores);
        }

    }
}
