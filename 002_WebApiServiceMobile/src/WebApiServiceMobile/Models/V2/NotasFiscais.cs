/*
 * Reads a client's issued service invoices (NFS-e) for a date range from SQL Server and returns
 * them as a list of NotasFiscais. Both overloads of listarNFServicos follow the same path. They
 * first confirm that the EnviosLoteRPS table exists, then run one query joining NotasFiscaisSaída,
 * RPS, EnviosLoteRPS, ParametrosNFSe and Empresas, then map each row. For each row the
 * verification link is the URL stored on the RPS or, when that is empty, the company's template
 * with its placeholders filled from the note's own values. The overloads differ only in how the
 * client is chosen: by code, or by a tax document with its punctuation stripped.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
using WebApiServiceMobile.Models;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Dapper;
using System.Web.UI.HtmlControls;
using System.CodeDom.Compiler;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Policy;
using Google.Apis.Auth.OAuth2;
using Microsoft.CSharp.RuntimeBinder;
using System.Dynamic;
using System.Net.Http;
using Image = System.Drawing.Image;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.Json;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One returned invoice. The static methods below create and fill one instance per row; the
    /// instances keep no link to the database afterwards.
    /// </summary>
    public class NotasFiscais
    {
        /// <summary>
        /// Filled only by the overload that searches by document. The overload that searches by
        /// client code leaves it at 0.
        /// </summary>
        public int codCliente;
        public int empresa;
        public int unidade;
        /// <summary>
        /// Municipal registration of the issuing company, trimmed. It is empty when the company has
        /// no value, because DBNull.ToString() gives an empty string.
        /// </summary>
        public string ccm;
        public string cnpj;
        public string prestadora;
        public string notaStatus;
        public string notaSerie;
        public string notaNumero;
        public string nfXmlNota;
        public string notaProcNFE;
        public string nfSerieNota;
        public string nfNumeroNota;
        public string notaNumeroNFSE;
        public string codigoVerificacao;
        /// <summary>
        /// Final verification link. It holds either the RPS URL as stored or the company template
        /// after placeholder substitution.
        /// </summary>
        public string linkAutenticidade;
        public string linkConsultaNotaPortal;
        public decimal notaValor;
        public DateTime dhEmi;
        public DateTime dhSaiEnt;
        /// <summary>
        /// Holds RPS.DataEmissaoNFSe, which the query aliases as DataEmissão. It is not the
        /// emission date of the outgoing note.
        /// </summary>
        public DateTime notaData;

        /// <summary>
        /// Comes from RPS.RPSProducao and is converted to bool for each row.
        /// </summary>
        public bool producao;
        /// <summary>
        /// Is false when the company has no ParametrosNFSe row, because the query wraps the value
        /// in ISNULL(..., 0).
        /// </summary>
        public bool utilizarDevExpress;
        /// <summary>
        /// Is true only when ParametrosNFSe.RelatorioDevExpressArray is not null. The query maps
        /// that test to 1 or 0 before it reaches this field.
        /// </summary>
        public bool layoutDevExpressConfigurado;

        /// <summary>
        /// Returns the NFS-e of one client code whose emission date falls within dataIni..dataFim,
        /// inclusive at both ends, newest note first. The result can be empty but is never null,
        /// and any failure is rethrown as a plain Exception.
        /// </summary>
        public static List<NotasFiscais> listarNFServicos(int codCliente, DateTime dataIni, DateTime dataFim)
        {
            try
            {
                List<NotasFiscais> listaNotasFiscais = new List<NotasFiscais>();

                // Queries EnviosLoteRPS only when the INFORMATION_SCHEMA lookup for that table
                // converts to a number above zero. Otherwise no connection is opened and the empty
                // list created above is returned.
                if (Convert.ToInt32(Funcoes.Pesquisa("top(1) 1", "INFORMATION_SCHEMA.COLUMNS C ", "TABLE_NAME = 'EnviosLoteRPS'", false)) > 0)
                {
                    // Each call opens and disposes its own connection, so separate calls share no
                    // state.
                    using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        Conn.Open();

                        using (var cmd = new SqlCommand("", Conn))
                        {
                            // Keeps only notes that meet all of these conditions: the batch
                            // status, right-trimmed, equals 'NFS-e Gerada'; the note status is
                            // 'A'; the note series matches the RPS series; and a non-zero NFS-e
                            // number is present. The scalar subqueries must each return at most
                            // one row per CodEmpresa, or SQL Server fails the whole query. Sorting
                            // uses the note's own DataEmissão column, not the aliased RPS date.
                            cmd.CommandText = @"SELECT 
                                                    EMP.Unidade,
                                                    RPS.CodEmpresa,
                                                    NFS.NúmeroNota,
                                                    NFS.valorNF,
                                                    NFS.Série, 
                                                    RPS.DataEmissaoNFSe as DataEmissão, 
                                                    RPS.NumeroNFSe,
                                                    RPS.CodigoVerificacao,
                                                    RPS.URLNFSe,
                                                    RPS.RPSProducao,
                                                    ISNULL(PARAM.UtilizarDevExpress, 0) AS UtilizarDevExpress,
                                                    IIF(PARAM.RelatorioDevExpressArray IS NOT NULL, 1, 0) AS LayoutDevExpressConfigurado,
                                                    (SELECT E.InscriçãoMunicipal FROM EMPRESAS E WHERE E.CodEmpresa=RPS.CodEmpresa) AS CCM,
                                                    (SELECT PN.Prestadora FROM ParametrosNFSE PN WHERE PN.CodEmpresa=RPS.CodEmpresa) AS Prestadora,
                                                    (SELECT PN.URLAutenticidade FROM ParametrosNFSE PN WHERE PN.CodEmpresa=RPS.CodEmpresa) AS LinkAutenticidade,
                                                    (SELECT E.CGC FROM EMPRESAS E WHERE E.CodEmpresa=RPS.CodEmpresa) AS CNPJ,
                                                    (SELECT E.LinkConsultaNotaPortal FROM EMPRESAS E WHERE E.CodEmpresa=RPS.CodEmpresa) AS LinkConsultaNotaPortal
                                                FROM NotasFiscaisSaída NFS
                                                INNER JOIN RPS ON (RPS.NumeroRPS=nfs.NúmeroNota AND RPS.CodEmpresa=NFS.Empresa)
                                                INNER JOIN EnviosLoteRPS ELRPS ON (ELRPS.NumeroLote=RPS.NumeroLote AND ELRPS.CodEmpresa=NFS.Empresa)
                                                LEFT JOIN ParametrosNFSe PARAM ON (PARAM.CodEmpresa=RPS.CodEmpresa)
                                                LEFT JOIN Empresas EMP ON (EMP.CodEmpresa=RPS.CodEmpresa)
                                                WHERE 
                                                    RTRIM(ELRPS.Status)='NFS-e Gerada' AND 
                                                    NFS.Status='A' AND 
                                                    NFS.Série=RPS.SerieRPS AND 
                                                    NFS.Cliente=@codCliente AND 
                                                    ISNULL(RPS.NumeroNFSe,0) <> 0 AND 
                                                    CAST(RPS.DataEmissaoNFSe as Date) >=@dataIni AND 
                                                    CAST(RPS.DataEmissaoNFSe as Date) <=@dataFim
                                                ORDER BY nfs.DataEmissão Desc";

                            cmd.Parameters.AddWithValue("@codCliente", codCliente);
                            // Sends both bounds as date-only strings, and the query also casts the
                            // RPS timestamp to a date. An NFS-e emitted late in the evening on the
                            // dataFim day still matches, and any time part of the inputs is
                            // dropped.
                            cmd.Parameters.AddWithValue("@dataIni", dataIni.ToString("yyyy-MM-dd"));
                            cmd.Parameters.AddWithValue("@dataFim", dataFim.ToString("yyyy-MM-dd"));

                            // Rows are read forward one at a time. Each row becomes a new object
                            // that is appended in query order, so the newest-first ordering
                            // carries into the list.
                            using (SqlDataReader oRsConsulta2 = cmd.ExecuteReader())
                            {
                                while (oRsConsulta2.Read())
                                {
                                    NotasFiscais nfs = new NotasFiscais();
                                    // Unidade comes through a LEFT JOIN. A company with no
                                    // Empresas row, or a null unit, yields DBNull here, and
                                    // unidade is left at 0.
                                    nfs.unidade = oRsConsulta2["Unidade"] == DBNull.Value ? 0 : Convert.ToInt32(oRsConsulta2["Unidade"].ToString());
                                    // CodEmpresa comes through the INNER JOIN on RPS. Its text is
                                    // parsed back to an int here.
                                    nfs.empresa = Convert.ToInt32(oRsConsulta2["CodEmpresa"].ToString());
                                    nfs.notaNumero = oRsConsulta2["NúmeroNota"].ToString();
                                    nfs.notaSerie = oRsConsulta2["Série"].ToString();
                                    // Round-trips the value through a string, so formatting and
                                    // parsing both use the current culture.
                                    nfs.notaValor = Convert.ToDecimal(oRsConsulta2["ValorNF"].ToString());
                                    nfs.notaNumeroNFSE = oRsConsulta2["NumeroNFSe"].ToString();
                                    nfs.codigoVerificacao = oRsConsulta2["CodigoVerificacao"].ToString();
                                    // ccm, Prestadora, CNPJ and LinkConsultaNotaPortal come from
                                    // scalar subqueries. A missing company row leaves them as
                                    // empty strings after Trim.
                                    nfs.ccm = oRsConsulta2["ccm"].ToString().Trim();
                                    nfs.prestadora = oRsConsulta2["Prestadora"].ToString().Trim();
                                    nfs.linkAutenticidade = oRsConsulta2["URLNFSe"].ToString().Trim();
                                    nfs.cnpj= oRsConsulta2["CNPJ"].ToString().Trim();
                                    nfs.linkConsultaNotaPortal = oRsConsulta2["LinkConsultaNotaPortal"].ToString().Trim();
                                    // These flags arrive as 0 or 1 from the query and become false
                                    // or true.
                                    nfs.utilizarDevExpress = Convert.ToBoolean(Funcoes.DbNull(oRsConsulta2, "UtilizarDevExpress"));
                                    nfs.layoutDevExpressConfigurado = Convert.ToBoolean(Funcoes.DbNull(oRsConsulta2, "LayoutDevExpressConfigurado"));
                                    nfs.producao = Convert.ToBoolean(Funcoes.DbNull(oRsConsulta2, "RPSProducao"));

                                    // The URL stored on the RPS takes priority. The company
                                    // template in ParametrosNFSE.URLAutenticidade is used only
                                    // when that URL is empty after trimming.
                                    if (nfs.linkAutenticidade == null || nfs.linkAutenticidade == String.Empty)
                                    {
                                        nfs.linkAutenticidade = oRsConsulta2["LinkAutenticidade"].ToString().Trim();
                                        // Each placeholder gets a value with slashes and hyphens
                                        // removed. For example, an NFS-e number "15-7" replaces
                                        // {NFS} with "157".
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{CCM}", nfs.ccm.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{NFS}", nfs.notaNumeroNFSE.Replace("/", "").Replace("-", ""));
                                        // Also covers templates that carry a bare NFS between "="
                                        // and "&" instead of braces. For example, "num=NFS&cv=CV"
                                        // with number "15-7" becomes "num=157&cv=CV".
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("=NFS&", "=" + nfs.notaNumeroNFSE.Replace("/", "").Replace("-", "") + "&");
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{NFSE}", nfs.notaNumeroNFSE.Replace("/", "").Replace("-", ""));

                                        // Piracicaba - Instrução na URL para transformar o número em Alfa
                                        //https://piracicaba.simplissweb.com.br/contrib/app/nfse/impressao.php?NFSE={NFSE}&SERIE={SERIE}&CV={CV}&IM={IM}
                                        if (nfs.linkAutenticidade.IndexOf("piracicaba.simplissweb.com.br/contrib/app/nfse") > -1)
                                        {
                                            // Must run before the generic {SERIE} substitution
                                            // below. That line would otherwise consume the
                                            // placeholder, and the fixed "E" would never be
                                            // applied for the host tested above.
                                            nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{SERIE}", "E");
                                        }

                                        // For every other template, {SERIE} takes the note series
                                        // with slashes and hyphens removed.
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{SERIE}", nfs.notaSerie.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{CV}", nfs.codigoVerificacao.Replace("/", "").Replace("-", ""));
                                        // The bare =CV form has only slashes stripped from the
                                        // verification code, so any hyphens stay. {CV}, by
                                        // contrast, loses both.
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("=CV", "=" + nfs.codigoVerificacao.Replace("/", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{IM}", nfs.ccm.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("=IM&", "=" + nfs.ccm.Replace("/", "").Replace("-", "") + "&");
                                        // Removes dots, slashes and hyphens from the company CNPJ.
                                        // For example, "12.345.678/0001-90" becomes
                                        // "12345678000190".
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{CNPJ}", nfs.cnpj.Replace("/", "").Replace("-", "").Replace(".", "").Replace(".", "").Replace(".", ""));
                                    }

                                    // The query always selects this column from
                                    // RPS.DataEmissaoNFSe. The WHERE clause has already excluded
                                    // rows where it falls outside the range.
                                    nfs.notaData = Convert.ToDateTime(Funcoes.DbNull(oRsConsulta2, "DataEmissão"));

                                    nfs.linkConsultaNotaPortal = oRsConsulta2["LinkConsultaNotaPortal"].ToString().Trim();
                                    
                                    // Rows are not deduplicated. A note that joins to several
                                    // batch rows with the same lote number is added once for each
                                    // joined row.
                                    listaNotasFiscais.Add(nfs);
                                }
                            }
                        }
                    }
                }

                // Also returned empty when the table check fails or no rows match.
                return listaNotasFiscais;
            }
            catch (Exception ex)
            {
                // Callers receive a new Exception whose message is the original message, a hyphen
                // and the original source. The original exception is not attached as
                // InnerException, so its type and stack trace are not carried.
                throw new Exception(ex.Message + '-' + ex.Source);
            }
        }

        /// <summary>
        /// Works like the overload above, but selects the client by tax document instead of by
        /// code. It also fills codCliente from each row, so the caller can tell the matching
        /// clients apart.
        /// </summary>
        public static List<NotasFiscais> listarNFServicos(string documento, DateTime dataIni, DateTime dataFim)
        {
            try
            {
                List<NotasFiscais> listaNotasFiscais = new List<NotasFiscais>();
                // The same table check as the overload above. When it fails, an empty list is
                // returned without touching NotasFiscaisSaída.
                if (Convert.ToInt32(Funcoes.Pesquisa("top(1) 1", "INFORMATION_SCHEMA.COLUMNS C ", "TABLE_NAME = 'EnviosLoteRPS'", false)) > 0)
                {
                    using (SqlConnection Conn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        Conn.Open();

                        using (var cmd = new SqlCommand("", Conn))
                        {
                            // The DocFormat CTE strips dots, slashes and hyphens from
                            // Clientes.CGCCPF, so a stored value like "123.456.789-09" matches
                            // only "12345678909". Because the WHERE clause filters on
                            // DF.DocFormatted, rows without a matching client drop out even though
                            // the join is LEFT. If several client codes share one formatted
                            // document, the notes of all of them are returned. BETWEEN keeps both
                            // bounds inclusive.
                            cmd.CommandText = @"
                                                WITH DocFormat AS (
                                                SELECT 
	                                                CodCliente,
	                                                REPLACE(REPLACE(REPLACE(Clientes.CGCCPF, '.', ''), '/', ''), '-', '') AS DocFormatted
                                                FROM
	                                                Clientes
                                                WHERE
	                                                CodCliente IN (SELECT DISTINCT Cliente FROM NotasFiscaisSaída)
                                                )                                                
                                                SELECT 
                                                    EMP.Unidade,
                                                    RPS.CodEmpresa,
                                                    NFS.NúmeroNota,
                                                    NFS.valorNF,
                                                    NFS.Série, 
                                                    NFS.Cliente,
                                                    RPS.DataEmissaoNFSe as DataEmissão, 
                                                    RPS.NumeroNFSe,
                                                    RPS.CodigoVerificacao,
                                                    RPS.URLNFSe,
                                                    RPS.RPSProducao,
                                                    ISNULL(PARAM.UtilizarDevExpress, 0) AS UtilizarDevExpress,
                                                    CASE WHEN PARAM.RelatorioDevExpressArray IS NOT NULL THEN 1 ELSE 0 END AS LayoutDevExpressConfigurado,
                                                    (SELECT E.InscriçãoMunicipal FROM EMPRESAS E WHERE E.CodEmpresa=RPS.CodEmpresa) AS CCM,
                                                    (SELECT PN.Prestadora FROM ParametrosNFSE PN WHERE PN.CodEmpresa=RPS.CodEmpresa) AS Prestadora,
                                                    (SELECT PN.URLAutenticidade FROM ParametrosNFSE PN WHERE PN.CodEmpresa=RPS.CodEmpresa) AS LinkAutenticidade,
                                                    (SELECT E.CGC FROM EMPRESAS E WHERE E.CodEmpresa=RPS.CodEmpresa) AS CNPJ,
                                                    (SELECT E.LinkConsultaNotaPortal FROM EMPRESAS E WHERE E.CodEmpresa=RPS.CodEmpresa) AS LinkConsultaNotaPortal
                                                FROM NotasFiscaisSaída NFS
                                                INNER JOIN RPS ON (RPS.NumeroRPS=nfs.NúmeroNota AND RPS.CodEmpresa=NFS.Empresa)
                                                INNER JOIN EnviosLoteRPS ELRPS ON (ELRPS.NumeroLote=RPS.NumeroLote AND ELRPS.CodEmpresa=NFS.Empresa)
                                                LEFT JOIN ParametrosNFSe PARAM ON (PARAM.CodEmpresa=RPS.CodEmpresa)
                                                LEFT JOIN Empresas EMP ON (EMP.CodEmpresa=RPS.CodEmpresa)
                                                LEFT JOIN DocFormat DF ON NFS.Cliente=DF.CodCliente
                                                WHERE 
                                                    RTRIM(ELRPS.Status)='NFS-e Gerada' AND 
                                                    NFS.Status='A' AND 
                                                    NFS.Série=RPS.SerieRPS AND 
                                                    DF.DocFormatted=@documento AND
                                                    ISNULL(RPS.NumeroNFSe,0) <> 0 AND 
                                                    CONVERT(DATE, RPS.DataEmissaoNFSe) BETWEEN @dataIni AND @dataFim
                                                ORDER BY nfs.DataEmissão Desc";

                            // The document is compared as given, so the caller must pass it
                            // already stripped of dots, slashes and hyphens. Other characters,
                            // such as spaces, are not removed on either side.
                            cmd.Parameters.AddWithValue("@documento", documento);
                            // The bounds are truncated to their Date part before formatting, which
                            // gives the same whole-day comparison as the overload above.
                            cmd.Parameters.AddWithValue("@dataIni", dataIni.Date.ToString("yyyy-MM-dd"));
                            cmd.Parameters.AddWithValue("@dataFim", dataFim.Date.ToString("yyyy-MM-dd"));

                            using (SqlDataReader oRsConsulta2 = cmd.ExecuteReader())
                            {
                                while (oRsConsulta2.Read())
                                {
                                    NotasFiscais nfs = new NotasFiscais();

                                    // Cliente is selected only in this overload's query, which is
                                    // why codCliente can be set here.
                                    nfs.codCliente = Convert.ToInt32(oRsConsulta2["Cliente"].ToString());
                                    nfs.unidade = oRsConsulta2["Unidade"] == DBNull.Value ? 0 : Convert.ToInt32(oRsConsulta2["Unidade"].ToString());
                                    nfs.empresa = Convert.ToInt32(oRsConsulta2["CodEmpresa"].ToString());
                                    nfs.notaNumero = oRsConsulta2["NúmeroNota"].ToString();
                                    nfs.notaSerie = oRsConsulta2["Série"].ToString();
                                    nfs.notaValor = Convert.ToDecimal(oRsConsulta2["ValorNF"].ToString());
                                    nfs.notaNumeroNFSE = oRsConsulta2["NumeroNFSe"].ToString();
                                    nfs.codigoVerificacao = oRsConsulta2["CodigoVerificacao"].ToString();
                                    nfs.ccm = oRsConsulta2["ccm"].ToString().Trim();
                                    nfs.prestadora = oRsConsulta2["Prestadora"].ToString().Trim();

                                    nfs.linkAutenticidade = oRsConsulta2["URLNFSe"].ToString().Trim();
                                    nfs.cnpj= oRsConsulta2["CNPJ"].ToString().Trim();
                                    
                                    nfs.linkConsultaNotaPortal = oRsConsulta2["LinkConsultaNotaPortal"].ToString().Trim();
                                    nfs.layoutDevExpressConfigurado = Convert.ToBoolean(Funcoes.DbNull(oRsConsulta2, "LayoutDevExpressConfigurado"));
                                    nfs.utilizarDevExpress = Convert.ToBoolean(Funcoes.DbNull(oRsConsulta2, "UtilizarDevExpress"));
                                    nfs.producao = Convert.ToBoolean(Funcoes.DbNull(oRsConsulta2, "RPSProducao"));

                                    // The template fallback follows the same rules, and the same
                                    // order of substitutions, as the overload above. A change to
                                    // one copy needs the same change in the other, or the two
                                    // overloads will build different links for the same note.
                                    if (nfs.linkAutenticidade == null || nfs.linkAutenticidade == String.Empty)
                                    {
                                        nfs.linkAutenticidade = oRsConsulta2["LinkAutenticidade"].ToString().Trim();
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{CCM}", nfs.ccm.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{NFS}", nfs.notaNumeroNFSE.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("=NFS&", "=" + nfs.notaNumeroNFSE.Replace("/", "").Replace("-", "") + "&");
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{NFSE}", nfs.notaNumeroNFSE.Replace("/", "").Replace("-", ""));

                                        // Piracicaba - Instrução na URL para transformar o número em Alfa
                                        //https://piracicaba.simplissweb.com.br/contrib/app/nfse/impressao.php?NFSE={NFSE}&SERIE={SERIE}&CV={CV}&IM={IM}
                                        if (nfs.linkAutenticidade.IndexOf("piracicaba.simplissweb.com.br/contrib/app/nfse") > -1)
                                        {
                                            // The fixed series must still be applied before the
                                            // generic {SERIE} replacement on the next statement.
                                            nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{SERIE}", "E");
                                        }

                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{SERIE}", nfs.notaSerie.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{CV}", nfs.codigoVerificacao.Replace("/", "").Replace("-", ""));
                                        // As in the first overload, only slashes are removed from
                                        // the verification code in the bare =CV form.
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("=CV", "=" + nfs.codigoVerificacao.Replace("/", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{IM}", nfs.ccm.Replace("/", "").Replace("-", ""));
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("=IM&", "=" + nfs.ccm.Replace("/", "").Replace("-", "") + "&");
                                        // The CNPJ placeholder uses the company document from
                                        // Empresas.CGC, not the client document that was searched.
                                        nfs.linkAutenticidade = nfs.linkAutenticidade.Replace("{CNPJ}", nfs.cnpj.Replace("/", "").Replace("-", "").Replace(".", "").Replace(".", "").Replace(".", ""));
                                    }

                                    // This date comes from the RPS emission timestamp that the
                                    // WHERE clause filtered on.
                                    nfs.notaData = Convert.ToDateTime(Funcoes.DbNull(oRsConsulta2, "DataEmissão"));

                                    nfs.linkConsultaNotaPortal = oRsConsulta2["LinkConsultaNotaPortal"].ToString().Trim();
                                    
                                    listaNotasFiscais.Add(nfs);
                                }
                            }
                        }
                    }
                }

                // Results keep the newest-first order of NotasFiscaisSaída.DataEmissão across
                // every client code that matched the document.
                return listaNotasFiscais;
            }
            catch (Exception ex)
            {
                // The exception is rewrapped the same way as in the other overload, so the caller
                // again sees only the message text and the source.
                throw new Exception(ex.Message + '-' + ex.Source);
            }
        }
    }
}
