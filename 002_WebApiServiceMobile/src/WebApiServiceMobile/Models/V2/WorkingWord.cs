/*
 * Fills placeholder keys in Word (.docx) documents through the Open XML SDK, puts tables or other
 * elements where a key stands, builds formatted tables, and sends finished files to a remote
 * converter to get PDFs back. A key is first looked for inside single Text nodes. When Word has
 * split a key over several runs, the code slides windows of 2 up to MAX_LETRAS neighbouring Text
 * nodes over each element. It merges the window that holds the key into its first node and removes
 * the others. ReplaceAllVariables, ReplaceAllVariablesDatabase and ReplaceTabText turn fields, a
 * database row or a list into keys and values for ReplaceText. createTable builds rows from
 * createCell for InsertElement. ConverterToPDF reads the file from disk, so edits reach it only
 * after the document is saved.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Static helpers only; no instance state is kept, and the two public static fields are read by
    /// every method that uses them.
    /// </summary>
    class WorkingWord
    {
        /// <summary>
        /// Base address of the converter service, used both for the upload endpoint and as the
        /// prefix of the download path, so it must end with a slash.
        /// </summary>
        public static string SERVER_CONVERTER = "http://fileconverter.example/";
        /// <summary>
        /// Largest window, counted in Text nodes, that the split-key search may merge before it
        /// gives up and throws.
        /// </summary>
        public static int MAX_LETRAS = 10;
        /// <summary>
        /// Opens the file for editing, so the changes are written back when the using block
        /// disposes the document. Matching here is case-sensitive and covers only the body's
        /// top-level paragraphs.
        /// </summary>
        public static void ReplaceText(string file, string chave, string valor)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(file, true))
            {
                Body corpo = doc.MainDocumentPart.Document.Body;
                // First pass: replaces every occurrence that lies wholly inside one Text node.
                foreach (Text t in corpo.Descendants<Text>())
                {
                    if (t.Text.Contains(chave))
                    {
                        t.Text = t.Text.Replace(chave, valor);
                    }
                }
                // A key still present in the body text was split across nodes by Word, so the
                // window search below is needed.
                if (corpo.InnerText.Contains(chave))
                {
                    foreach (Paragraph v in corpo.Elements<Paragraph>())
                    {
                        if (v.InnerText.Contains(chave))
                        {
                            // i is the window size in Text nodes. It starts at 2 because one-node
                            // matches were already handled, and it grows while the key is still in
                            // the paragraph.
                            for (int i = 2; i < v.Descendants<Text>().Count(); i++)
                            {
                                // A key split over more than MAX_LETRAS nodes is treated as
                                // impossible to rebuild and aborts the whole replacement.
                                if (i > MAX_LETRAS)
                                {
                                    throw new Exception("A chave \"" + chave + "\" não pode ser Substituída!");
                                }
                                // j is the index of the window's first node. The count is read
                                // again on each pass because merges shrink the node list.
                                for (int j = 0; j < v.Descendants<Text>().Count(); j++)
                                {
                                    string aux = "";
                                    int k;
                                    for (k = 0; k < i; k++)
                                    {
                                        aux += v.Descendants<Text>().ElementAt(j + k).Text;
                                    }
                                    if (aux.Contains(chave))
                                    {
                                        // Example: nodes "[reg", "istro.", "nome]" with i = 3 and
                                        // j = 0 give aux "[registro.nome]". A new Text holding the
                                        // replaced value takes node 0's place, and nodes 2 and
                                        // then 1 are removed.
                                        Text newText = new Text(aux.Replace(chave, valor));
                                        // After the loop k equals i; the decrement makes it the
                                        // offset of the window's last node.
                                        k--;
                                        v.Descendants<Text>().ElementAt(j).Parent
                                            .ReplaceChild(newText, v.Descendants<Text>().ElementAt(j));
                                        // Nodes are removed from the end of the window backwards,
                                        // so each re-evaluated ElementAt(j + k) still points at a
                                        // node of the original window.
                                        while (k > 0)
                                        {
                                            v.Descendants<Text>().ElementAt(j + k).Parent.RemoveChild(v.Descendants<Text>().ElementAt(j + k));
                                            k--;
                                        }
                                        // One merge per scan; the check after the j loop decides
                                        // whether another, larger window pass is needed.
                                        break;
                                    }
                                    else if (!v.InnerText.Contains(chave))
                                    {
                                        // Stops scanning this paragraph once an earlier merge has
                                        // removed the key.
                                        break;
                                    }
                                }
                                if (!v.InnerText.Contains(chave))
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
        /// Prefixo = "registro", ex: registro.data, registro.nome etc...
        /// </summary>
        public static void ReplaceAllVariables(string Prefixo, WordprocessingDocument doc, object obj)
        {
            // Only public fields are read (GetFields), so properties of obj never become keys.
            var fieldInfos = obj.GetType().GetFields();

            // Each field yields the key Prefixo + "." + the field name passed through
            // Funcoes.removeAcentos, and the whole body is searched once per field.
            for (var i = 0; i < fieldInfos.Length; i++)
            {
                var thisField = "";
                var d = fieldInfos[i].FieldType.Name;
                // The switch uses the runtime type name. A nullable field reports Nullable`1, so
                // only fields declared exactly as DateTime or Decimal reach the formatted
                // branches.
                switch (d)
                {
                    case "DateTime":
                        var v = fieldInfos[i].GetValue(obj) as DateTime?;
                        if (v == null)
                        {
                            thisField = string.Empty;
                        }
                        else
                        {
                            // A date equal to DateTime.MinValue's date, the default of an unset
                            // DateTime, prints as empty; any other date is written as dd/MM/yyyy.
                            thisField = (v.Value.Date != DateTime.MinValue.Date) ? Convert.ToDateTime(v.Value.Date).ToString("dd/MM/yyyy") : string.Empty;
                        }
                        
                        break;
                    case "Decimal":
                    case "decimal":
                        // A null value falls back to "0" through Funcoes.Nz. N2 then gives two
                        // decimals with the current culture's separators, for example 1234.5 as
                        // "1,234.50" under en-US.
                        thisField = Convert.ToDecimal(Funcoes.Nz(fieldInfos[i].GetValue(obj), "0")).ToString("N2");
                        break;
                    default:
                        thisField = Funcoes.Nz(fieldInfos[i].GetValue(obj), "").ToString();
                        break;
                }
                // The overload taking an open document is used, so matching is case-insensitive
                // and keys split across runs are also handled.
                ReplaceText(doc, Prefixo + "." + Funcoes.removeAcentos(fieldInfos[i].Name), thisField);
            }
        }

        /// <summary>
        /// Preenche todas as chaves que possuem como índice o campo(coluna) do banco de dados
        /// </summary>
        /// <param name="tabela">Tabela no banco de dados</param>
        /// <param name="where">Filtro</param>
        /// <param name="prefixo">Texto antes do campo no SQL</param>
        /// <param name="doc">objeto Word</param>
        public static void ReplaceAllVariablesDatabase(string tabela, string @where, string prefixo, WordprocessingDocument doc)
        {
            try
            {
                // The connection string comes from Funcoes.ConnString(false); connection, command
                // and reader are all disposed by their using blocks.
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
                    {
                        // The table name and filter go into the statement text as given, so where
                        // must be a complete SQL condition. TOP 1 means at most one row is used,
                        // and no row means no key is replaced.
                        cmd.CommandText = string.Format("SELECT TOP 1 * FROM {0} WHERE {1}", tabela, @where);
                        cmd.Connection = conn;
                        using (System.Data.SqlClient.SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            while (dtr.Read())
                            {
                                for (var i = 0; i < dtr.FieldCount; i++)
                                {
                                    string aux = "";
                                    // The value's runtime type is compared with the TypeCode
                                    // names. Decimal, Single and Double columns are formatted as
                                    // numbers, and a DBNull value falls through to the last
                                    // branch.
                                    if (dtr[i].GetType().Name == TypeCode.Decimal.ToString() || dtr[i].GetType().Name == TypeCode.Single.ToString() || dtr[i].GetType().Name == TypeCode.Double.ToString())
                                    {
                                        // Numeric columns whose name contains "Cod" keep a plain
                                        // number and others get currency format. For example
                                        // CodCliente 42 gives "42", while Valor 10.5 gives the
                                        // current culture's currency text with two decimals.
                                        if (dtr.GetName(i).Contains("Cod"))
                                        {
                                            aux = Convert.ToDecimal(dtr.GetValue(i)).ToString();
                                        }
                                        else
                                        {
                                            aux = Convert.ToDecimal(dtr.GetValue(i)).ToString("C2");
                                        }
                                    }
                                    else if (dtr[i].GetType().Name == TypeCode.String.ToString())
                                    {
                                        aux = Convert.ToString(dtr.GetValue(i));
                                    }
                                    else if (dtr[i].GetType().Name == TypeCode.DateTime.ToString())
                                    {
                                        aux = Convert.ToDateTime(dtr.GetValue(i)).ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        aux = Convert.ToString(Funcoes.DbNull(dtr, dtr.GetName(i)));
                                    }
                                    // Here the key is prefixo directly followed by the column
                                    // name, with no "." inserted as ReplaceAllVariables does.
                                    ReplaceText(doc, prefixo + dtr.GetName(i), aux);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown as a new Exception carrying message and
                // source, so the original exception type and stack trace are not passed on.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + "-" + e.Source);
            }
        }
        /// <summary>
        /// Runs three passes over the open document: single Text nodes, then whole paragraphs equal
        /// to the key, then keys split across Text nodes in top-level body elements. The caller
        /// saves the document.
        /// </summary>
        public static void ReplaceText(WordprocessingDocument doc, string chave, string valor)
        {
            Body corpo = doc.MainDocumentPart.Document.Body;
            foreach (Text t in corpo.Descendants<Text>())
            {
                if (Funcoes.removeAcentos(t.Text).ToUpper().Contains(Funcoes.removeAcentos(chave).ToUpper()))//CHAVES SÃO CASE INSENSITIVE
                {
                    // A value containing '\n' becomes several lines: the first replaces the key in
                    // the node, and each later line is added to the same run after a Break.
                    string[] linhas = valor.Split('\n');
                    if (linhas.Count() > 1)
                    {
                        for (int i = 0; i < linhas.Count(); i++)//sempre quebra linha pra não ficar preso ao [variaveis]
                        {
                            if (i == 0)
                            {
                                // The key's position is found in the transformed upper-case text,
                                // but the cut is taken from the original t.Text with chave's
                                // length. Replace then swaps every occurrence of that cut in the
                                // node.
                                t.Text = t.Text.Replace(t.Text.Substring(Funcoes.removeAcentos(t.Text).ToUpper().IndexOf(Funcoes.removeAcentos(chave).ToUpper()), chave.Length), linhas[i]);
                            }
                            else
                            {
                                // Lines are appended at the end of the run, so any text that
                                // followed the key in this node ends up before the added lines.
                                t.Parent.AppendChild(new Break());
                                t.Parent.AppendChild(new Text(linhas[i]));
                            }
                        }
                    }
                    else if (t.Text.Contains("-"))
                    {
                        string aux1 = t.Text.Substring(Funcoes.removeAcentos(t.Text).ToUpper().IndexOf(Funcoes.removeAcentos(chave).ToUpper()), chave.Length);
                        t.Text = t.Text.Replace(aux1, valor);
                    }
                    else
                    {
                        t.Text = t.Text.Replace(t.Text.Substring(Funcoes.removeAcentos(t.Text).ToUpper().IndexOf(Funcoes.removeAcentos(chave).ToUpper()), chave.Length), valor);
                    }
                }
            }
            if (Funcoes.removeAcentos(corpo.InnerText).ToUpper().Contains(chave.ToUpper()))//no corpo tem caracteres especiais = ?
            {
                // Second pass: only top-level paragraphs whose entire text equals the key exactly,
                // case included, are rebuilt.
                foreach (Paragraph p in corpo.Elements<Paragraph>())
                {
                    if (p.InnerText == chave)
                    {
                        // A value with tab characters is laid out as one run per piece, each
                        // followed by a TabChar run. These runs are gathered in paragraph c, which
                        // is appended to p after p's runs are cleared.
                        string[] tabulacoes = valor.Split('\t');
                        if (tabulacoes.Length > 1)
                        {
                            Paragraph c = new Paragraph();
                            for (int i = 0; i < tabulacoes.Length; i++)
                            {
                                c.Append(new Run(new Text(tabulacoes[i])));
                                if (i < tabulacoes.Length)
                                {
                                    c.Append(new Run(new TabChar()));
                                }
                            }
                            p.RemoveAllChildren<Run>();
                            p.AppendChild(c);
                        }
                        else//legendas e tabulações do paragrafo nao seram as mesmas apos MODIFICAR os paragrafos
                        {
                            // Replacing all runs with one plain run drops the run formatting the
                            // key had, such as bold or font, while the paragraph properties stay.
                            p.RemoveAllChildren<Run>();
                            p.AppendChild(new Run(new Text(valor)));
                        }
                    }
                }
            }
            if (Funcoes.removeAcentos(corpo.InnerText).ToUpper().Contains(chave.ToUpper()))
            {
                // Third pass: every top-level element, tables included, is searched for a key that
                // Word split across several Text nodes.
                foreach (OpenXmlElement p in corpo.Elements())
                {
                    if (p.InnerText.Contains(chave))
                    {
                        // Unlike the file-based overload, the window may grow to the full node
                        // count, and the check inside the k loop stops short windows at the end of
                        // the element.
                        for (int i = 2; i <= p.Descendants<Text>().Count(); i++)
                        {
                            if (i > MAX_LETRAS)
                            {
                                throw new Exception("A chave \"" + chave + "\" não pode ser Substituída!");
                            }
                            for (int j = 0; j < p.Descendants<Text>().Count(); j++)
                            {
                                string aux = "";
                                int k;
                                for (k = 0; k < i; k++)
                                {
                                    if (j + k == p.Descendants<Text>().Count())
                                    {
                                        break;
                                    }
                                    aux += p.Descendants<Text>().ElementAt(j + k).Text;
                                }
                                if (aux.Contains(chave))
                                {
                                    Text newText = p.Descendants<Text>().ElementAt(j);
                                    string[] linhas = valor.Split('\n');
                                    if (linhas.Count() > 1)
                                    {
                                        for (int l = 0; l < linhas.Count(); l++)//sempre quebra linha pra não ficar preso ao [variaveis]
                                        {
                                            if (l == 0)
                                            {
                                                p.Descendants<Text>().ElementAt(j).Text = linhas[l];
                                            }
                                            else
                                            {
                                                p.Descendants<Text>().ElementAt(j).Parent.AppendChild(new Break());
                                                p.Descendants<Text>().ElementAt(j).Parent.AppendChild(new Text(linhas[l]));
                                            }
                                        }
                                    }
                                    // If the merged window is just the key, the node gets the bare
                                    // value. Otherwise text around the key is kept, for example
                                    // "Nome: [reg" + "istro.nome]" becomes "Nome: " followed by
                                    // the value.
                                    if (aux.Trim().Equals(chave)) //caso seja somente a chave
                                    {
                                        p.Descendants<Text>().ElementAt(j).Text = valor;
                                    }
                                    else
                                    {
                                        p.Descendants<Text>().ElementAt(j).Text = aux.Replace(chave, valor);
                                    }
                                    // As in the first overload, the window's remaining nodes are
                                    // removed from the last one backwards.
                                    k--;
                                    while (k > 0)
                                    {
                                        p.Descendants<Text>().ElementAt(j + k).Parent
                                            .RemoveChild(p.Descendants<Text>().ElementAt(j + k));
                                        k--;
                                    }
                                    // Preserve keeps leading and trailing spaces of the merged
                                    // text, which Word would otherwise drop from a w:t element.
                                    p.Descendants<Text>().ElementAt(j).Space = SpaceProcessingModeValues.Preserve;
                                    break;
                                }
                                else if (!Funcoes.removeAcentos(p.InnerText).ToUpper().Contains(chave.ToUpper()))
                                {
                                    break;
                                }
                            }
                            if (!Funcoes.removeAcentos(p.InnerText).ToUpper().Contains(chave.ToUpper()))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads path + arquivo as the multipart field "file". The JSON reply's "file" value is a
        /// server path; its part from "Arquivos" onwards is appended to SERVER_CONVERTER to
        /// download the PDF.
        /// </summary>
        public static string ConverterToPDF(string path, string arquivo, Unidade.UnidadeModel unidade)
        {
            string arquivoLocal;
            try
            {
                arquivoLocal = path + arquivo;

                var client = new RestClient(SERVER_CONVERTER + "api/WordFiles");
                var request = new RestRequest(Method.POST)
                    .AddHeader("Accept", "application/json")
                    .AddHeader("Content-Type", "multipart/form-data");
                request.AddFile("file", arquivoLocal);
                var response = client.Execute(request);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dynamic obj = JsonConvert.DeserializeObject(response.Content);

                    // Every "docx" in the name becomes "pdf", so "contrato.docx" is saved as
                    // "contrato.pdf" in the same folder.
                    var downloadFile = path + arquivo.Replace("docx", "pdf");
                    var clientDoc = new WebClient();
                    var docpath = obj.file.Value as string;
                    // If the returned path does not contain "Arquivos", IndexOf gives -1 and
                    // Substring throws. The catch below then logs the error and rethrows it.
                    clientDoc.DownloadFile(SERVER_CONVERTER + (docpath.Substring(docpath.IndexOf("Arquivos"))), downloadFile);

                    // With S3Ativo the downloaded PDF stays in the temporary folder and its path
                    // is returned. The local .docx is left in place.
                    if (unidade.S3Ativo)
                    {
                        return downloadFile;
                    }
                    else
                    {//se estiver trabalhando em local mover o arquivo pdf da pasta temp para onde ele deve ficar como definitivo
                        // Otherwise the PDF is copied into the unit's folder from
                        // Funcoes.RetornaPastaArquivos, overwriting any same-named file. The
                        // source .docx is then deleted and the final path returned; the temporary
                        // PDF copy remains.
                        var pathDefinitivo = Funcoes.RetornaPastaArquivos(unidade.CodUnidade).Replace("/", "//") + arquivo.Replace("docx", "pdf");
                        File.Copy(downloadFile, pathDefinitivo, true);
                        File.Delete(arquivoLocal);
                        return pathDefinitivo;
                    }
                }
                else
                {//Erro :(
                    // Any status other than 200 OK is treated as a failed conversion.
                    throw new Exception("Ops, houve um problema ao converter o arquivo em PDF");
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Only the message is kept in the rethrown exception; the failure is logged first.
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Works only when SearchVariable finds the key in its bracketed form with an argument
        /// list. It returns the Ascii font name of the first RunFonts whose element three levels up
        /// has text containing the variable, or null when none qualify.
        /// </summary>
        public static string RetornaFonte(WordprocessingDocument doc, string variavel)
        {
            if (SearchVariable(doc, variavel) != "")
            {
                return doc.MainDocumentPart.Document
                       .Descendants<RunFonts>()
                       .Where(c => c.Parent.Parent.Parent.InnerText.Contains(variavel))
                       .Select(c => c.Ascii.HasValue ? c.Ascii.InnerText : string.Empty)
                       .Distinct()
                       .ToList()
                       .FirstOrDefault();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// variable is used as a regular expression, so callers must escape characters such as [ or
        /// ( to match them literally. The result is false when no single Text node contains the
        /// variable, even if it appears split across nodes.
        /// </summary>
        public static bool HasVariable(WordprocessingDocument doc, string variable)
        {
            Body corpo = doc.MainDocumentPart.Document.Body;
            foreach (Text t in corpo.Descendants<Text>())
            {
                if (t.Text.Contains(variable))//aqui sera texto de uma chave, onde desintegrou ela e ainda nao remontou
                {
                    Regex v_regexp = new Regex(variable);
                    Match m = v_regexp.Match(corpo.InnerText);

                    while (m.Success)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks for the key in the form "[" + variable + "(" ... ")]" and returns the whole match
        /// or "". For example, variable "tabela" finds "[tabela(Nome,Valor)]".
        /// </summary>
        public static string SearchVariable(WordprocessingDocument doc, string variable)
        {
            Body corpo = doc.MainDocumentPart.Document.Body;
            foreach (Text t in corpo.Descendants<Text>())
            {
                if (t.Text.Contains(variable))//aqui sera texto de uma chave, onde desintegrou ela e ainda nao remontou
                {
                    // This pattern is used when one Text node holds the variable and runs over the
                    // whole body text. It allows no spaces inside the parentheses.
                    Regex v_regexp = new Regex(@"\[" + variable + @"\(+[A-z,]*\)]");
                    Match m = v_regexp.Match(corpo.InnerText);

                    while (m.Success)
                    {
                        return m.Value.ToString();
                    }
                }
            }

            // Fallback for keys split across nodes: each top-level paragraph is matched on its
            // own, and this pattern also accepts spaces, such as "[tabela(Nome, Valor)]".
            if (corpo.InnerText.Contains(variable))//caso exista a chave completa
            {
                foreach (Paragraph v in corpo.Elements<Paragraph>())
                {
                    if (v.InnerText.Contains(variable))//aqui sera texto de uma chave, onde desintegrou ela e ainda nao remontou
                    {
                        Regex v_regexp = new Regex(@"\[" + variable + @"\(+[A-z, ]*\)]");
                        Match m = v_regexp.Match(v.InnerText);

                        while (m.Success)
                        {
                            return m.Value.ToString();
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Same lookup as RetornaFonte but returns a FontSize value, which Word stores in
        /// half-points, so "24" means 12 pt. It returns "" when no bracketed key is found.
        /// </summary>
        public static string RetornaFonteSize(WordprocessingDocument doc, string variavel)
        {
            if (SearchVariable(doc, variavel) != "")
            {
                return (doc.MainDocumentPart.Document
                       .Descendants<FontSize>()
                       .Where(c => c.Parent.Parent.Parent.InnerText.Contains(variavel))
                       .Select(c => c.Val)
                       .Distinct()
                       .ToList()
                       .FirstOrDefault());
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Puts elemento where the key stands, matching case-insensitively after
        /// Funcoes.removeAcentos. Paragraphs, split text, table cells and whole-key paragraphs are
        /// tried in turn, and the method throws if the key text survives all passes.
        /// </summary>
        public static void InsertElement(Body corpo, string chave, OpenXmlElement elemento)
        {
            try
            {
                var firstTextEncontrado = false;
                chave = Funcoes.removeAcentos(chave).ToLower();
                foreach (Text t in corpo.Descendants<Text>())
                {
                    if (Funcoes.removeAcentos(t.Text).ToLower().Contains(chave))//aqui sera texto de uma chave, onde desintegrou ela e ainda nao remontou
                    {
                        // The element is appended to the run of the first Text node that holds the
                        // whole key.
                        firstTextEncontrado = true;
                        t.RemoveAllChildren();
                        t.Parent.Append(elemento);
                        break;
                    }
                }
                // If no single Text node contains the whole key, the method ends without changes,
                // even when the key exists split across nodes.
                if (!firstTextEncontrado) { return; }
                if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))//caso exista a chave completa
                {
                    foreach (Paragraph p in corpo.Elements<Paragraph>())
                    {
                        if (Funcoes.removeAcentos(p.InnerText).ToLower().Contains(chave))
                        {
                            // A Table cannot sit inside a paragraph, so a paragraph containing the
                            // key is replaced by a clone of the table. The method returns once the
                            // key no longer appears in the body.
                            if (elemento.GetType() == new Table().GetType())
                            {
                                corpo.ReplaceChild(elemento.Clone() as Table, p);
                                if(Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                                {
                                    break;
                                }
                                else
                                {
                                    return;
                                }
                            }
                            // Same window merge as ReplaceText, except the window's first Text
                            // node is replaced by elemento itself rather than by text.
                            for (int i = 2; i <= p.Descendants<Text>().Count(); i++)
                            {
                                if (i > MAX_LETRAS)
                                {
                                    throw new Exception("A chave \"" + chave + "\" não pode ser Encontrada!");
                                }
                                for (int j = 0; j < p.Descendants<Text>().Count(); j++)
                                {
                                    string aux = "";
                                    int k;
                                    for (k = 0; k < i; k++)
                                    {
                                        if (j + k == p.Descendants<Text>().Count())
                                        {
                                            break;
                                        }
                                        aux += p.Descendants<Text>().ElementAt(j + k).Text;
                                    }
                                    if (Funcoes.removeAcentos(aux).ToLower().Contains(chave))//aqui sera texto de uma chave, onde desintegrou ela e ainda nao remontou
                                    {
                                        k--;
                                        p.Descendants<Text>().ElementAt(j).Parent
                                            .ReplaceChild(elemento, p.Descendants<Text>().ElementAt(j));
                                        while (k > 0)
                                        {
                                            p.Descendants<Text>().ElementAt(j + k).Parent
                                            .RemoveChild(p.Descendants<Text>().ElementAt(j + k));
                                            k--;
                                        }
                                        break;
                                    }
                                    else if (!Funcoes.removeAcentos(p.InnerText).ToLower().Contains(chave))
                                    {
                                        break;
                                    }
                                }
                                if (!Funcoes.removeAcentos(p.InnerText).ToLower().Contains(chave))
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Table pass: looks in top-level tables and in tables placed directly inside
                    // their cells.
                    if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                    {
                        foreach (Table tb in corpo.Elements<Table>())
                        {
                            foreach (TableRow tr in tb.Elements<TableRow>())
                            {
                                foreach (TableCell tc in tr.Elements<TableCell>())
                                {
                                    if (tc.Descendants<Table>().Any())
                                    {
                                        foreach (Table tbInside in tc.Elements<Table>())
                                        {
                                            foreach (TableRow trInside in tbInside.Elements<TableRow>())
                                            {
                                                foreach (TableCell tcInside in trInside.Elements<TableCell>())
                                                {

                                                    // A matching nested cell is emptied and given an
                                                    // automatic zero width before elemento is appended
                                                    // to it.
                                                    if (Funcoes.removeAcentos(tcInside.InnerText).ToLower().Contains(chave))
                                                    {
                                                        tcInside.RemoveAllChildren<Text>();//remove qualquer texto da célula
                                                        tcInside.RemoveAllChildren<Run>();
                                                        tcInside.RemoveAllChildren<Paragraph>();
                                                        tcInside.TableCellProperties = new TableCellProperties(new TableCellWidth() { Width = "0", Type = TableWidthUnitValues.Auto });

                                                        tcInside.Append(elemento);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    // A matching outer cell is emptied, and a deep copy of
                                    // elemento is appended to the row, not to the cell.
                                    if (Funcoes.removeAcentos(tc.InnerText).ToLower().Contains(chave))
                                    {
                                        tc.RemoveAllChildren<Text>();//remove qualquer texto da célula
                                        tc.RemoveAllChildren<Run>();
                                        tc.RemoveAllChildren<Paragraph>();

                                        tr.AppendChild(elemento.CloneNode(true));
                                    }
                                }
                            }
                        }
                    }
                    if (corpo.InnerText.ToLower().Contains(chave))//caso exista a chave completa
                    {
                        foreach (Paragraph p in corpo.Elements<Paragraph>())
                        {
                            // Last try: a top-level paragraph whose text equals the key exactly is
                            // replaced by elemento. Errors here are only written to the console.
                            if (p.InnerText == chave)
                            {
                                try
                                {
                                    p.Parent.ReplaceChild(elemento, p);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }
                    }
                    // Key text still present after every pass counts as failure. It is logged and
                    // rethrown by the catch below with its message only.
                    if (Funcoes.removeAcentos(corpo.InnerText).ToLower().Contains(chave))
                    {
                        throw new Exception("A chave \"" + chave + "\" não pode ser Encontrada!");
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// celulas is read row by row, numColumns cells per row, and tamanhoColunas needs at least
        /// numColumns entries. totalizadores, when given, is indexed by absolute cell position, so
        /// it must be as long as celulas.
        /// </summary>
        public static Table createTable(int numColumns, int[] tamanhoColunas, string[] celulas, bool titulosNegrito, string fonte, string fontSize, bool[] totalizadores = null, bool usarBorda = true)
        {
            // The cell count must fill whole rows: with 3 columns, 6 cells give 2 rows and 7 cells
            // throw. numColumns of 0 makes the modulo throw DivideByZeroException.
            if (celulas.Length % numColumns > 0)
            {
                throw new Exception("Número de células Errado!");
            }
            Table table = new Table();

            TableProperties tableProp = new TableProperties();

            TableStyle style = new TableStyle() { Val = "Tabelacomgrade" };
            TableWidth width = new TableWidth() { Width = "10000", Type = TableWidthUnitValues.Auto };
            TableLook tableIndent = new TableLook() { Val = "04A0" };
            // Borders are added to the table properties only when usarBorda is true; otherwise the
            // table style alone decides them.
            if (usarBorda)
            {
                TableBorders tableBorders = new TableBorders();
                TopBorder topBorder = new TopBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0, Space = 0 };
                LeftBorder leftBorder = new LeftBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0 };
                BottomBorder bottomBorder = new BottomBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0, Space = 0 };
                RightBorder rightBorder = new RightBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0, Space = 0 };
                InsideHorizontalBorder insideHBorder = new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0, Space = 0 };
                InsideVerticalBorder insideVBorder = new InsideVerticalBorder() { Val = BorderValues.Single, Color = "FFFFFF", Size = 0, Space = 0 };

                tableBorders.Append(topBorder, leftBorder, bottomBorder, rightBorder, insideHBorder, insideVBorder);
                tableProp.Append(tableBorders);
            }
            tableProp.TableStyle = style;
            tableProp.TableWidth = width;
            tableProp.Append(tableIndent);

            // Make a columns.
            TableGrid tableGrid = new TableGrid();
            // Grid columns are added without widths; the widths come from each cell's
            // TableCellWidth.
            for (int i = 0; i < numColumns; i++)
            {
                GridColumn gridColumn13 = new GridColumn();
                tableGrid.Append(gridColumn13);
            }
            table.Append(tableProp);
            table.Append(tableGrid);

            for (var i = 0; i < celulas.Length / numColumns; i++)
            {
                //cria uma row:
                TableRow tableRowTitulo = new TableRow() { RsidTableRowMarkRevision = "00062BC5", RsidTableRowAddition = "00D166CD", RsidTableRowProperties = "00062BC5" };

                TableRowProperties tableRowTituloProp = new TableRowProperties();
                TableJustification tableRowAlignmentTitulo = new TableJustification() { Val = TableRowAlignmentValues.Center };

                tableRowTituloProp.Append(tableRowAlignmentTitulo);
                tableRowTitulo.Append(tableRowTituloProp);

                int iFinalItera = i * numColumns + numColumns;
                int j = 0;
                for (int f = i * numColumns; f < iFinalItera; f++)//percorre todas as celulas dessa row
                {
                    var negrito = false;
                    // A cell is bold when it is in the first row and titulosNegrito is set, or
                    // when its totalizadores flag is true.
                    if ((titulosNegrito && i == 0) || (totalizadores != null && totalizadores[f]))
                    {
                        negrito = true;
                    }
                    // Column sizes are multiplied by 100 and passed as width in dxa (twentieths of
                    // a point), so a size of 20 gives 2000.
                    tableRowTitulo.Append(createCell(celulas[f], negrito, fonte, fontSize, (decimal)(tamanhoColunas[j] * 100)));//percorre todas as células do array de células
                    j++;
                }
                table.Append(tableRowTitulo);
            }

            return table;
        }
        /// <summary>
        /// Retorna Uma Célula para montar uma Tabela
        /// <para>Caso use o mesmo formato para varias células instancie um e mude o texto da célula, não crie células para uma mesma tabela se quer ela existir</para>
        /// </summary>
        public static TableCell createCell(string texto, bool negrito = false, string fonte = null, string fontSizeParagrafo = null, decimal width = 0, decimal heigth = 0)
        {
            if (string.IsNullOrEmpty(fonte))
            {
                fonte = "Arial";
            }
            if (string.IsNullOrEmpty(fontSizeParagrafo))
            {
                fontSizeParagrafo = "16";
            }
            TableCell cell1 = new TableCell();

            TableCellProperties tableCellProperties1 = new TableCellProperties();
            // width becomes the cell width in dxa; the default of 0 gives a zero-width cell entry.
            TableCellWidth tableCellWidth1 = new TableCellWidth() { Width = width.ToString(), Type = TableWidthUnitValues.Dxa };

            tableCellProperties1.Append(tableCellWidth1);

            Paragraph paragraph6 = new Paragraph() { RsidParagraphAddition = "00BF7569", RsidParagraphProperties = "00AA6DD0", RsidRunAdditionDefault = "00BF7569" };

            ParagraphProperties paragraphProperties6 = new ParagraphProperties();
            ParagraphStyleId paragraphStyleId6 = new ParagraphStyleId() { Val = "NormalWeb" };

            // heigth is written as the spacing before the paragraph, in twentieths of a point, and
            // spacing after is fixed at 0.
            SpacingBetweenLines spacingBetweenLines6 = new SpacingBetweenLines() { Before = heigth.ToString(), BeforeAutoSpacing = false, After = "0", AfterAutoSpacing = false };
            // Text that parses as a double under the current culture, such as "123", is centred;
            // other text such as "Total" is left-aligned.
            Justification justification6 = new Justification() { Val = double.TryParse(texto, out double _)?JustificationValues.Center: JustificationValues.Left };

            ParagraphMarkRunProperties paragraphMarkRunProperties6 = new ParagraphMarkRunProperties();
            FontCharSet fontCharSet7 = new FontCharSet();
            // The font and size are set on the paragraph mark and again on the run; the run's
            // settings decide how the text looks.
            RunFonts runFonts19 = new RunFonts() { Ascii = fonte, HighAnsi = fonte, ComplexScript = fonte };//representa a FONTE que vai aparecer
            FontSize fontSize6 = new FontSize() { Val = fontSizeParagrafo };
            FontSizeComplexScript fontSizeComplexScript6 = new FontSizeComplexScript() { Val = fontSizeParagrafo };

            paragraphMarkRunProperties6.Append(runFonts19);
            paragraphMarkRunProperties6.Append(fontSize6);
            paragraphMarkRunProperties6.Append(fontSizeComplexScript6);

            paragraphProperties6.Append(paragraphStyleId6);
            paragraphProperties6.Append(spacingBetweenLines6);
            paragraphProperties6.Append(justification6);
            paragraphProperties6.Append(paragraphMarkRunProperties6);

            Run run11 = new Run();
            RunProperties runProperties10 = new RunProperties();
            if (negrito)
            {
                // Bold is applied to the run only, not to the paragraph mark.
                runProperties10.Append(new Bold());
            }
            RunFonts runFonts20 = new RunFonts() { Ascii = fonte, HighAnsi = fonte, ComplexScript = fonte };
            FontSize fontSize7 = new FontSize() { Val = fontSizeParagrafo };//representa o tamanho da celula na tabela
            FontSizeComplexScript fontSizeComplexScript7 = new FontSizeComplexScript() { Val = fontSizeParagrafo };
            runProperties10.Append(runFonts20);
            runProperties10.Append(fontSize7);
            runProperties10.Append(fontSizeComplexScript7);

            Text text15 = new Text();
            text15.Text = texto;

            run11.Append(runProperties10);
            run11.Append(text15);

            paragraph6.Append(paragraphProperties6);
            paragraph6.Append(run11);

            cell1.Append(tableCellProperties1);
            cell1.Append(paragraph6);

            return cell1;
        }
        /// <summary>
        /// Each item is followed by "\n", so ["a", "b"] becomes "a\nb\n". Even one item takes
        /// ReplaceText's multi-line path, ending with a Break and an empty Text, while an empty
        /// list replaces the key with "".
        /// </summary>
        public static void ReplaceTabText(WordprocessingDocument doc, string chave, List<string> valor)
        {
            string aux = "";
            foreach (string item in valor)
            {
                aux += item + "\n";
            }
            ReplaceText(doc, chave, aux);
        }
    }
}
