/*
 * Loads issued product invoices from NotasFiscaisSaída, renders DANFE PDFs from their stored
 * processed XML, exports batches of XML as a zip and lists rental receipts. The ListarNFProduto
 * overloads that take a code, a client or a CPF/CNPJ each open a connection and build a
 * parameterized SELECT. They hand that command to the SqlCommand overload, which maps rows to
 * NotaFiscal objects and throws when none match. GerarDanfe chains private helpers for the output
 * folder, a timestamped file name, a temporary logo file and the XML pair list, then deletes the
 * logo file in a finally block. All output files go beneath the folder returned by
 * Funcoes.RetornaPastaPDF.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Xml;
using WebApiServiceMobile.Models.V2.IntegraDocs.Commands;


/// <summary>
/// Summary description for NotaFiscal
/// </summary>
[RemotingService]
public class NotaFiscal
{
    public string notaNumeroNFSE { get; set; }
    public string codigoVerificacao { get; set; }
    public string ccm { get; set; }
    public string prestadora { get; set; }
    public string linkAutenticidade { get; set; }
    public int codCliente { get; set; }
    public string notaNumero { get; set; }
    public string notaSerie { get; set; }
    public decimal notaValor { get; set; }
    public DateTime notaData { get; set; }
    public String notaStatus { get; set; }
    /// <summary>
    /// Holds the ProcNFE column text, the XML that PrepararXmlParaDanfe and GerarDanfeComXML parse.
    /// A blank value makes GerarDanfe fail with ArgumentException.
    /// </summary>
    public String notaProcNFE { get; set; }
    public Boolean selecionado { get; set; }

    public string nfXmlNota { get; set; }
    public string nfSerieNota { get; set; }
    /// <summary>
    /// listarRecibos fills this with CodInterno. GerarNomeArquivoDanfe puts it, followed by
    /// nfSerieNota, into the DANFE file name.
    /// </summary>
    public string nfNumeroNota { get; set; }

    public string cnpj { get; set; }

    public string linkConsultaNotaPortal { get; set; }

    public System.DateTime dhEmi { get; set; }
    public System.DateTime dhSaiEnt { get; set; }


    public struct NotasFiscaisServicosContratados
    {
        public Int32 cliSerContCodigo { get; set; }
        public Int32 serCodigo { get; set; }
        public Decimal notFisSerContValor { get; set; }
        public String cliSerContDescricao { get; set; }
        public String serDescricao { get; set; }
    }

    /// <summary>
    /// Groups invoice lists and two display flags into one value. Being a struct, it is copied on
    /// assignment, though the lists inside remain shared references.
    /// </summary>
    public struct ObjNotasPortal
    {
        public List<NotaFiscal> arrNF { get; set; }
        public List<WebApiServiceMobile.Models.V2.NotasFiscais> arrNFS { get; set; }

        public List<NotaFiscal> arrRecibos { get; set; }
        public Boolean ocultaLink { get; set; }
        public Boolean ocultaInfos { get; set; }
    }

    /// <summary>
    /// Carries the same two inputs that ExportaXML takes: the XML strings and the client code.
    /// </summary>
    public struct ExportaXMLPortal
    {
        public List<string> arrXml { get; set; }
        public int cliente { get; set; }
    }

    public NotaFiscal()
    {
    }

    /// <summary>
    /// Listar Nota Fiscal de Produto pelo codigo da NFe
    /// </summary>
    /// <param name="codInterno"></param>
    /// <returns></returns>
    public static NotaFiscal ListarNFProduto(int codInterno)
    {
        using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
        {
            con.Open();
            using (SqlCommand cmd = new SqlCommand(@"SELECT
                                                        *
                                                    FROM
                                                        NotasFiscaisSaída
                                                    WHERE
                                                        CodInterno = @CodInterno AND
                                                        Status = 'A' AND
                                                        ProcNFE IS NOT NULL", con))
            {
                cmd.Parameters.Add("@CodInterno", SqlDbType.Int).Value = codInterno;

                // Indexing [0] is reached only when at least one row exists, because the
                // SqlCommand overload throws when nothing matches. That exception is not caught
                // here, unlike in the date-range overloads.
                return ListarNFProduto(cmd)[0];
            }
        }
    }

    /// <summary>
    /// Listar Notas Fiscais de Produto pelo codigo do cliente
    /// </summary>
    /// <param name="codCliente"></param>
    /// <returns></returns>
    public static List<NotaFiscal> ListarNFProduto(int codCliente, DateTime dataIni, DateTime dataFim)
    {
        try
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // Only active notes with processed XML and no rental receipt number are returned,
                // highest note number first.
                using (SqlCommand cmd = new SqlCommand(@"SELECT
                                                            *
                                                        FROM
                                                            NotasFiscaisSaída
                                                        WHERE
                                                            Cliente = @CodCliente AND
                                                            NúmeroReciboLocação IS NULL AND
                                                            ProcNFE IS NOT NULL AND
                                                            Status = 'A' AND
                                                            DataEmissão BETWEEN @DataInicial AND @DataFinal
                                                        ORDER BY NúmeroNota Desc", con))
                {
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;
                    // The dates are sent as yyyy-MM-dd text into DateTime parameters, so any time
                    // of day is dropped and both BETWEEN bounds fall at midnight.
                    cmd.Parameters.Add("@DataInicial", SqlDbType.DateTime).Value = dataIni.ToString("yyyy-MM-dd");
                    cmd.Parameters.Add("@DataFinal", SqlDbType.DateTime).Value = dataFim.ToString("yyyy-MM-dd");

                    return ListarNFProduto(cmd);
                }
            }
        }
        catch (Exception erro)
        {
            // Any error is only traced and becomes an empty list, including the no-rows exception
            // from the SqlCommand overload. Callers therefore cannot tell "no notes" from a failed
            // query.
            Trace.WriteLine(erro.Message);
            return new List<NotaFiscal>();
        }
    }

    /// <summary>
    /// Listar nota fiscal de produto pelo CPF/CNPJ
    /// </summary>
    /// <param name="documento"></param> CPF/CNPJ do cliente
    /// <param name="dataIni"></param>
    /// <param name="dataFim"></param>
    /// <returns></returns>
    public static List<NotaFiscal> ListarNFProduto(string documento, DateTime dataIni, DateTime dataFim)
    {
        try
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                // The document is compared after stripping dots, slashes and hyphens on both
                // sides, so 1.23/4-5 and 12345 match. Unlike the client overload, a ProcNFE
                // holding an empty string is also excluded.
                using (SqlCommand cmd = new SqlCommand(@"SELECT
                                                            *
                                                        FROM
                                                            NotasFiscaisSaída
                                                        WHERE
                                                            REPLACE(REPLACE(REPLACE(CGCCPF, '.', ''), '/', ''), '-', '') = REPLACE(REPLACE(REPLACE(@documento, '.', ''), '/', ''), '-', '') AND
                                                            NúmeroReciboLocação IS NULL AND
                                                            NULLIF(CAST(ProcNFE AS NVARCHAR(MAX)), '') IS NOT NULL AND
                                                            Status = 'A' AND
                                                            DataEmissão BETWEEN @DataInicial AND @DataFinal
                                                        ORDER BY NúmeroNota Desc", con))
                {
                    cmd.Parameters.AddWithValue("@documento", documento);
                    cmd.Parameters.Add("@DataInicial", SqlDbType.DateTime).Value = dataIni.ToString("yyyy-MM-dd");
                    cmd.Parameters.Add("@DataFinal", SqlDbType.DateTime).Value = dataFim.ToString("yyyy-MM-dd");

                    return ListarNFProduto(cmd);
                }
            }
        }
        catch (Exception erro)
        {
            Trace.WriteLine(erro.Message);
            return new List<NotaFiscal>();
        }
    }

    /// <summary>
    /// Sqlcommand
    /// </summary>
    /// <param name="cmd"></param>
    /// <returns></returns>
    public static List<NotaFiscal> ListarNFProduto(SqlCommand cmd)
    {
        try
        {
            List<NotaFiscal> arrNF = new List<NotaFiscal>();
            // The caller owns the command and its open connection; only the reader is disposed
            // here. Each caller's query must return Cliente, NúmeroNota, Série, ValorNota, Status,
            // DataEmissão, ProcNFE and DataSaída.
            using (SqlDataReader dr = cmd.ExecuteReader())
            {

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        NotaFiscal nF = new NotaFiscal();
                        nF.codCliente = Convert.ToInt32(dr["Cliente"]);
                        nF.notaNumero = dr["NúmeroNota"].ToString();
                        nF.notaSerie = dr["Série"].ToString();
                        // ValorNota goes through ToString before Convert.ToDecimal, so parsing
                        // follows the current culture's number format.
                        nF.notaValor = Convert.ToDecimal(dr["ValorNota"].ToString());
                        nF.notaStatus = dr["Status"].ToString();
                        nF.notaData = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão"));
                        nF.notaProcNFE = dr["ProcNFE"].ToString();
                        nF.dhEmi = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão"));
                        // DataSaída may be null. Funcoes.Nz receives a fixed literal as the
                        // alternative before the value is converted.
                        nF.dhSaiEnt = Convert.ToDateTime(Funcoes.Nz(Funcoes.DbNull(dr, "DataSaída"), "1900-01-01"));

                        arrNF.Add(nF);
                    }
                }
                else
                {
                    // An empty result is treated as an error. The date-range overloads turn it
                    // into an empty list, while the code overload lets it propagate.
                    throw new Exception("Não existe nota fiscal com os parametros informados. Verifique se foi gerado o XML.");
                }
            }

            return arrNF;
        }
        catch (Exception err)
        {
            throw err;
        }
    }

    /// <summary>
    /// Gerar Danfe para a nota fiscal de produto
    /// </summary>
    /// <param name="codCliente"></param>
    /// <param name="notaFiscal"></param>
    /// <returns></returns>
    public static string GerarDanfe(int codCliente, NotaFiscal notaFiscal)
    {

        try
        {
            // Limpa strings que possam ter caracteres nulos do C#
            notaFiscal = (NotaFiscal)Funcoes.RetiraParametrosNulos(notaFiscal);
            // Verifica se existe estrutura de pastas
            ValidaEstruturaPastaDanfe(codCliente);


            // Caminho onde o PDF será salvo
            string caminhoPasta = Path.Combine(Funcoes.RetornaPastaPDF(), "Danfe", codCliente.ToString()) + Path.DirectorySeparatorChar;
            // Only this file name is returned; the PDF itself is written to the Danfe folder for
            // the client under the PDF root, which ValidaEstruturaPastaDanfe has just ensured.
            string nomeArquivo = GerarNomeArquivoDanfe(notaFiscal, codCliente);
            // Null when the company has no logo. Otherwise it is a temporary file path that the
            // finally block deletes whether or not generation succeeds.
            string caminhoLogo = ObterLogoEmpresa(codCliente);

            try
            {
                // The library's boolean result is not inspected here; GerarDanfeComXML is the
                // method that branches on it.
                NFeInside.Util.InsideNFe.GerarDanfe(PrepararXmlParaDanfe(notaFiscal), caminhoPasta, nomeArquivo, caminhoLogo, false);

                return nomeArquivo;
            }
            finally
            {
                // Remove arquivo temporário se foi criado
                LimparArquivoTemporario(caminhoLogo);
            }
        }
        catch (ArgumentException)
        {
            // ArgumentException, raised by PrepararXmlParaDanfe for blank XML, is rethrown
            // unchanged. Every other error is wrapped, with the original kept as InnerException.
            throw;
        }
        catch (Exception erro)
        {
            throw new Exception($"Erro ao gerar DANFE: {erro.Message}", erro);
        }
    }

    /// <summary>
    /// Writes the note's XML and its DANFE side by side in pastaDestino under one timestamped base
    /// name, IntegraDocs-Danfe plus ddMMyyyyHHmmss with .pdf and .xml. A missing note throws from
    /// ListarNFProduto(int). A false result from the generator yields an empty
    /// DocumentoCommandResult, but the XML file has already been saved by then.
    /// </summary>
    public static DocumentoCommandResult GerarDanfeComXML(int codigoInterno, string pastaDestino)
    {
        string arquivoPDF = $"IntegraDocs-Danfe{DateTime.Now.ToString("ddMMyyyyHHmmss")}.pdf";
        XmlDocument xmlNota = new XmlDocument();

        xmlNota.InnerXml = ListarNFProduto(codigoInterno).notaProcNFE;
        // Replace swaps the extension. The base name contains no other lowercase "pdf", so only
        // the extension changes.
        xmlNota.Save($@"{pastaDestino}\{arquivoPDF.Replace("pdf", "xml")}");

        List<Tuple<XmlDocument, XmlDocument>> xmlList = new List<Tuple<XmlDocument, XmlDocument>>()
        {
            new Tuple<XmlDocument, XmlDocument>(xmlNota, xmlNota)
        };

        // An empty logo path is passed here, whereas GerarDanfe looks one up per client.
        if (NFeInside.Util.InsideNFe.GerarDanfe(xmlList, pastaDestino, arquivoPDF, string.Empty, false))
        {
            return new DocumentoCommandResult()
            {
                Link = arquivoPDF,
                XML = arquivoPDF.Replace("pdf", "xml")
            };
        }
        else
        {
            return new DocumentoCommandResult();
        }
    }

    /// <summary>
    /// Verifica se já existe a estrutura de pastas de PDF para ser salvo
    /// </summary>
    /// <param name="codCliente"></param>
    private static void ValidaEstruturaPastaDanfe(int codCliente)
    {
        // Creates the client's Danfe folder on first use; CreateDirectory also builds a missing
        // Danfe parent.
        if (!Directory.Exists(Funcoes.RetornaPastaPDF() + "\\Danfe\\" + codCliente))
        {
            Directory.CreateDirectory(Funcoes.RetornaPastaPDF() + "\\Danfe\\" + codCliente);
        }
    }

    /// <summary>
    /// Exporta Xml da lista de Xmls passada por parametro
    /// &param codCliente
    /// </summary>
    public static string ExportaXML(List<string> xml, int codCliente)
    {
        try
        {
            // An empty list returns an empty string without touching any folder. A null list
            // throws and is rewrapped below.
            if (xml.Count == 0)
            {
                return "";
            }

            // Clears the client's XML folder first, so the zip built below contains only this
            // call's files.
            ValidaEstruturaPastaXML(codCliente);
            string strNum = "";
            String PastaXML = "";


            foreach (string item in xml)
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(item.ToString());


                XmlNodeList xmlFNotasFiscal = xmldoc.GetElementsByTagName("nfeProc");


                if (xmlFNotasFiscal.Count > 0)
                {
                    // A processed NFe is named after infNFe's Id attribute, and Path.GetFileName
                    // keeps only the last path segment of that value. Two items with the same Id
                    // overwrite each other.
                    strNum = Path.GetFileName(xmlFNotasFiscal.Item(0)["NFe"]["infNFe"].GetAttribute("Id")) + ".xml";
                }
                else
                {
                    // Every item without nfeProc gets the same name, NF42.xml for client 42, so
                    // only the last such item survives.
                    strNum = "NF" + codCliente + ".xml";
                }

                // The zip name depends only on the client, for example 42XMLNotas.zip, so every
                // export for that client targets the same path.
                PastaXML = codCliente + "XMLNotas.zip";
                System.IO.File.WriteAllText(Funcoes.RetornaPastaPDF() + "\\XML\\" + codCliente + "\\" + strNum, item.ToString());

            }
            ICSharpCode.SharpZipLib.Zip.FastZip zip = new ICSharpCode.SharpZipLib.Zip.FastZip();
            zip.CreateEmptyDirectories = true;
            // Zips the client's XML folder recursively with an empty file filter. The archive is
            // written outside that folder, directly in the PDF root.
            zip.CreateZip(Funcoes.RetornaPastaPDF() + "\\" + PastaXML, Funcoes.RetornaPastaPDF() + "\\" + "XML\\" + codCliente + "\\", true, "");

            // An empty return tells the caller that no archive exists.
            if (!System.IO.File.Exists(Funcoes.RetornaPastaPDF() + "\\" + PastaXML))
            {
                PastaXML = "";
            }

            return PastaXML;
        }
        catch (Exception err)
        {
            // Only the message and source survive; the original exception type and stack are
            // dropped.
            throw new Exception(err.Message + "-" + err.Source);
        }
    }

    /// <summary>
    /// Verifica se já existe a estrutura de pastas dos XMLs para ser criada também
    /// </summary>
    private static void ValidaEstruturaPastaXML(int codCliente)
    {
        if (!Directory.Exists(Funcoes.RetornaPastaPDF() + "\\XML"))
        {
            Directory.CreateDirectory(Funcoes.RetornaPastaPDF() + "\\XML");
        }

        // Unlike the DANFE folder check, this deletes an existing client folder with all its
        // contents and recreates it empty.
        if (Directory.Exists(Funcoes.RetornaPastaPDF() + "\\XML\\" + codCliente))
        {
            Directory.Delete(Funcoes.RetornaPastaPDF() + "\\XML\\" + codCliente, true);
        }

        Directory.CreateDirectory(Funcoes.RetornaPastaPDF() + "\\XML\\" + codCliente);
    }

    /// <summary>
    /// com parametros codCliente dateIni e dateFim
    /// </summary>
    public List<NotaFiscal> listarRecibos(int codCliente, DateTime dataIni, DateTime dataFim)
    {
        try
        {
            List<NotaFiscal> arrNotasRecibo = new List<NotaFiscal>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    // The client is an int and the dates are fixed yyyy-MM-dd text, so the range
                    // runs from midnight of dataIni to midnight of dataFim. Only active notes with
                    // a positive Locação are listed, newest emission first.
                    cmd.CommandText = string.Format(@"SELECT NFS.NúmeroNota, CodInterno, NFS.Locação,NFS.Série,nfs.DataEmissão, NFS.NúmeroReciboLocação,
                                        E.LocaçãoUsaContador
                                        FROM NotasFiscaisSaída NFS 
                                        LEFT JOIN Empresas E ON (E.CodEmpresa = NFS.Empresa)
                                        WHERE NFS.Status='A'  
                                            AND NFS.Cliente={0}
                                            AND Locação > 0 
                                            AND nfs.DataEmissão >= '{1}' 
                                            AND nfs.DataEmissão<='{2}' 
                                        ORDER BY nfs.DataEmissão Desc", codCliente, dataIni.ToString("yyyy-MM-dd"), dataFim.ToString("yyyy-MM-dd"));

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            NotaFiscal nf = new NotaFiscal();
                            // Here nfNumeroNota carries the internal code, not a note number.
                            nf.nfNumeroNota = Convert.ToInt32(dr["CodInterno"]).ToString();

                            // When the company's counter flag is 1, the receipt number and the
                            // composed number are both passed to Funcoes.Nz; otherwise the
                            // composed number is used directly. The composed number is the
                            // four-digit emission year followed by NúmeroNota padded to ten
                            // digits, so note 123 ends in 0000000123.
                            if (Convert.ToInt32(dr["LocaçãoUsaContador"]) == 1)
                            {
                                nf.notaNumero = Convert.ToString(Funcoes.Nz(dr["NúmeroReciboLocação"].ToString(), Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão")).Year + dr["NúmeroNota"].ToString().PadLeft(10, '0')));
                            }
                            else
                            {
                                nf.notaNumero = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão")).Year + dr["NúmeroNota"].ToString().PadLeft(10, '0');
                            }

                            nf.notaSerie = dr["Série"].ToString();
                            // notaValor holds the rental amount from Locação, not a note total.
                            nf.notaValor = Convert.ToDecimal(dr["Locação"].ToString());
                            nf.notaData = Convert.ToDateTime(Funcoes.DbNull(dr, "DataEmissão"));
                            arrNotasRecibo.Add(nf);
                        }
                    }
                }
            }
            return arrNotasRecibo;
        }
        catch (Exception err)
        {
            throw new Exception(err.Message + "-" + err.Source);
        }
    }

    /// <summary>
    /// Builds Danfe plus a ddMMyyyyHHmmss stamp, then _NFe with number and series, then _User- with
    /// the client and .pdf. For example, number 123, series 1 and client 42 end in
    /// _NFe1231_User-42.pdf. Path.GetFileName drops any directory part of number and series. The
    /// stamp has one-second resolution, so two calls in the same second for the same note produce
    /// the same name.
    /// </summary>
    private static string GerarNomeArquivoDanfe(NotaFiscal notaFiscal, int codCliente)
    {
        string dataHora = DateTime.Now.ToString("ddMMyyyyHHmmss");
        return $"Danfe{dataHora}_NFe{Path.GetFileName(notaFiscal.nfNumeroNota)}{Path.GetFileName(notaFiscal.nfSerieNota)}_User-{codCliente}.pdf";
    }

    private static string ObterLogoEmpresa(int codCliente)
    {
        // Two lookups through Funcoes.Pesquisa: first the client's company, then that company's
        // logo bytes from ParametrosNFSe.
        int codEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "Clientes", $"CodCliente = {codCliente}", false));
        byte[] logoBytes = (byte[])Funcoes.Pesquisa("LogoEmpresa", "ParametrosNFSe", $"CodEmpresa = {codEmpresa}", false);

        if (logoBytes == null || logoBytes.Length == 0)
            return null;

        // The GUID gives each call its own temporary file. The caller must delete it, as
        // GerarDanfe does through LimparArquivoTemporario.
        string caminhoTemporario = Path.Combine(Path.GetTempPath(), $"logo_danfe_{Guid.NewGuid()}.png");
        File.WriteAllBytes(caminhoTemporario, logoBytes);
        return caminhoTemporario;
    }

    private static List<Tuple<XmlDocument, XmlDocument>> PrepararXmlParaDanfe(NotaFiscal notaFiscal)
    {
        // Blank or whitespace XML raises ArgumentException, which GerarDanfe passes on unwrapped.
        // Malformed XML raises XmlException from the InnerXml setter, which GerarDanfe wraps
        // instead.
        if (string.IsNullOrWhiteSpace(notaFiscal.notaProcNFE))
            throw new ArgumentException("XML da nota fiscal não pode estar vazio");

        XmlDocument xmlNota = new XmlDocument { InnerXml = notaFiscal.notaProcNFE };

        // The generator takes a list of document pairs, and here the same parsed document fills
        // both positions.
        return new List<Tuple<XmlDocument, XmlDocument>>
        {
            new Tuple<XmlDocument, XmlDocument>(xmlNota, xmlNota)
        };
    }

    private static void LimparArquivoTemporario(string caminhoArquivo)
    {
        // A null path, which occurs for a client without a logo, is skipped.
        if (!string.IsNullOrEmpty(caminhoArquivo) && File.Exists(caminhoArquivo))
        {
            try
            {
                File.Delete(caminhoArquivo);
            }
            catch
            {
                // Falha ao deletar arquivo temporário não deve afetar o funcionamento
            }
        }
    }
}
