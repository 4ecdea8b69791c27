/*
 * Remoting entry point of the report generator. Each method forwards to the matching DLL-suffixed
 * method of the library base class. It adds the connection string from Funcoes.ConnString() and,
 * for methods handling report files, the folder from Funcoes.RetornaPastaPDF(). The public methods
 * cover listing tables and fields, building plain or grouped reports, CSV export, and saving,
 * recovering, importing, exporting or deleting stored definitions. Most wrappers catch any
 * exception and throw a new plain Exception whose message joins the original message or source
 * with a method tag; the original exception is not attached.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using WebApiServiceMobile.Handlers;
using static GeradorRelatoriosDLL.GeradorRelatorio;





namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class GeradorRelatorio : GeradorRelatoriosDLL.GeradorRelatorio
    {
        

        /// <summary>
        /// Static, so it can be called without an instance. It returns the library's table list for
        /// the configured database.
        /// </summary>
        public static List<GeradorRelatoriosDLL.Tabelas> listarTabelas()
        {
            try
            {
                return GeradorRelatoriosDLL.GeradorRelatorio.listarTabelasDLL(Funcoes.ConnString());
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Returns TabelasEntidadesFlex items from listarCamposDLL, a different element type from
        /// Campos.listarCampos.
        /// </summary>
        public static List<TabelasEntidadesFlex> listarCampos(string tabela)
        {
            try
            {
                return GeradorRelatoriosDLL.GeradorRelatorio.listarCamposDLL(Funcoes.ConnString(), tabela);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// filtroUsuario reaches listaRelatoriosDLL unchanged, so its format is set by the library.
        /// </summary>
        public List<GeradorRelatoriosDLL.GeradorRelatorio> listaRelatorios(String filtroUsuario)
        {
            try
            {
                return base.listaRelatoriosDLL(Funcoes.ConnString(), filtroUsuario);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Passes the PDF folder with the field list, main table, joined tables and report
        /// settings. The returned string comes unchanged from gerarRelatorioDLL.
        /// </summary>
        public string gerarRelatorio(List<GeradorRelatoriosDLL.Campos> listaCampos, String tabelaPrincipal,
                                     List<GeradorRelatoriosDLL.Tabelas> arrTabelas, GeradorRelatoriosDLL.GeradorRelatorio relatorio)
        {
            try
            {
                return base.gerarRelatorioDLL(Funcoes.ConnString(), Funcoes.RetornaPastaPDF(), listaCampos, tabelaPrincipal, arrTabelas, relatorio);
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message + "Método:GerarRelatorio()");
            }
        }

        /// <summary>
        /// Same as gerarRelatorio plus the grupos list. Its error message carries the same
        /// Método:GerarRelatorio() tag, so failures from the two read alike.
        /// </summary>
        public string gerarRelatorioAgrupado(List<GeradorRelatoriosDLL.Campos> listaCampos, String tabelaPrincipal,
                                     List<GeradorRelatoriosDLL.Tabelas> arrTabelas, GeradorRelatoriosDLL.GeradorRelatorio relatorio, List<GeradorRelatoriosDLL.Grupo> grupos)
        {
            try
            {
                return base.gerarRelatorioAgrupadoDLL(Funcoes.ConnString(), Funcoes.RetornaPastaPDF(), listaCampos, tabelaPrincipal, arrTabelas, relatorio, grupos);
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message + "Método:GerarRelatorio()");
            }
        }

        /// <summary>
        /// The cast is an upcast to the base type and cannot fail; index passes through untouched.
        /// </summary>
        public string formataTotalizador(GeradorRelatorio relatorio, int index)
        {
            return base.formataTotalizadorDLL((GeradorRelatoriosDLL.GeradorRelatorio)relatorio, index);
        }

        /// <summary>
        /// Works on the caller's SqlCommand with no try block, so exceptions reach the caller
        /// unwrapped.
        /// </summary>
        public String gerarParametro(SqlCommand cmd, GeradorRelatoriosDLL.Filtros filtro, List<GeradorRelatoriosDLL.Campos> arrCampos, int numeroParametro)
        {
            return base.gerarParametroDLL(cmd, filtro, arrCampos, numeroParametro);
        }


        /// <summary>
        /// The private pass-throughs here do no wrapping. The addDadosFormatados overloads are
        /// chosen by row source: a SqlDataReader with the report, or a DataRow without it.
        /// </summary>
        private String montaSql(GeradorRelatoriosDLL.GeradorRelatorio relatorio, List<GeradorRelatoriosDLL.Campos> listaCampos,
                                     String tabelaPrincipal, List<GeradorRelatoriosDLL.Tabelas> arrTabelas, SqlCommand cmd)
        {
            return base.montaSqlDLL(relatorio, listaCampos, tabelaPrincipal, arrTabelas, cmd);
        }

        private String[] addDadosFormatados(SqlDataReader dr, List<GeradorRelatoriosDLL.Campos> listaCampos, GeradorRelatoriosDLL.GeradorRelatorio relatorio)
        {
            return base.addDadosFormatadosDLL(dr, listaCampos, relatorio);
        }

        private String[] addDadosFormatados(DataRow dr, List<GeradorRelatoriosDLL.Campos> listaCampos)
        {
            return base.addDadosFormatadosDLL(dr, listaCampos);
        }

        private String addDadosFormatadosCSV(SqlDataReader dr, List<GeradorRelatoriosDLL.Campos> listaCampos, GeradorRelatoriosDLL.GeradorRelatorio relatorio)
        {
            return base.addDadosFormatadosCSVDLL(dr, listaCampos, relatorio);
        }

        /// <summary>
        /// Forwards the DataTable, groups, fields, report and open iText document. On failure, the
        /// class and function names are appended after a newline.
        /// </summary>
        private retornoCriaAgrupamento formaAgrupamento(DataTable dt, List<GeradorRelatoriosDLL.Grupo> grupos, List<GeradorRelatoriosDLL.Campos> listaCampos, GeradorRelatoriosDLL.GeradorRelatorio relatorio, iTextSharp.text.Document doc)
        {
            try
            {
                return base.formaAgrupamentoDLL(dt, grupos, listaCampos, relatorio, doc);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\nClass: GeradorRelatorio Function: formaAgrupamento");
            }
            
        }

        /// <summary>
        /// usuarioCriador.perCodigo is read inside the try, so a null user surfaces as the wrapped
        /// exception tagged Método:SalvarRelatorio.
        /// </summary>
        public int salvarRelatorio(List<GeradorRelatoriosDLL.Campos> listaCampos, String tabelaPrincipal,
                                      List<GeradorRelatoriosDLL.Tabelas> arrTabelas, GeradorRelatoriosDLL.GeradorRelatorio relatorio, Usuario usuarioCriador)
        {
            try
            {
                return base.salvarRelatorioDLL(Funcoes.ConnString(), Funcoes.RetornaPastaPDF(), listaCampos, tabelaPrincipal, arrTabelas, relatorio, usuarioCriador.perCodigo);
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message + "Método:SalvarRelatorio");
            }
        }

        /// <summary>
        /// Returns the library's serialisable form of the stored report with this code.
        /// </summary>
        public GeradorRelatoriosDLL.RelatorioSerialize recuperarRelatorio(int codigoRelatorio)
        {
            try
            {
                return base.recuperarRelatorioDLL(Funcoes.ConnString(), Funcoes.RetornaPastaPDF(), codigoRelatorio);
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message + "Método:RecuperarRelatorio");
            }
        }

        public int importarRelatorio(String fileName, String descricaoRelatorio, Usuario usuario, GeradorRelatoriosDLL.GrupoRelatorios grupoRelatorio)
        {
            try
            {
                // HttpContext.Current is null outside a web request, so this only works during
                // one. The physical path of ~/Arquivos/ is passed along with fileName.
                return base.importarRelatorioDLL(Funcoes.ConnString(), System.Web.HttpContext.Current.Server.MapPath("~/Arquivos/"), fileName, descricaoRelatorio, usuario.perCodigo, grupoRelatorio);
            }
            catch (Exception ex)
            {
                // Logs before rethrowing, using the method and declaring type names found by
                // reflection, here importarRelatorio and GeradorRelatorio.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Método:importarRelatorio()\nERRO:" + ex.Message);
            }
        }

        public string exportarRelatorio(int codigoRelatorio)
        {
            try
            {
                return base.exportarRelatorioDLL(Funcoes.ConnString(), Funcoes.RetornaPastaPDF(), codigoRelatorio);
            }
            catch (Exception ex)
            {
                // Same logging pattern, naming exportarRelatorio.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception("Método:exportarRelatorio()\nERRO:" + ex.Message);
            }
        }

        /// <summary>
        /// There is no try block here, so any failure in removerArquivoDLL reaches the caller as
        /// thrown.
        /// </summary>
        public void removerArquivo(String nomeArquivo)
        {
            base.removerArquivoDLL(Funcoes.RetornaPastaPDF(), nomeArquivo);
        }

        public bool excluir(int codigoRelatorio)
        {
            try
            {
                return base.excluirDLL(Funcoes.ConnString(), codigoRelatorio);
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message + "Método:excluir");
            }

        }

        /// <summary>
        /// Mirrors gerarRelatorioAgrupado but calls exportaCSVDLL. Its tag is appended to the
        /// message alone, without the source.
        /// </summary>
        public string exportaCSV(List<GeradorRelatoriosDLL.Campos> listaCampos, String tabelaPrincipal,
                                    List<GeradorRelatoriosDLL.Tabelas> arrTabelas, GeradorRelatoriosDLL.GeradorRelatorio relatorio, List<GeradorRelatoriosDLL.Grupo> grupos)
        {
            try
            {
                return base.exportaCSVDLL(Funcoes.ConnString(), Funcoes.RetornaPastaPDF(), listaCampos, tabelaPrincipal, arrTabelas, relatorio, grupos);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "Método: exportaCSV");
            }
        }

        /// <summary>
        /// Every exception is swallowed here. A false result may come from testarFormulaDLL itself
        /// or from any failure, including a connection error, and the cause is not reported.
        /// </summary>
        public bool testarFormula(String formula, List<GeradorRelatoriosDLL.Tabelas> arrTabelas)
        {
            try
            {
                return base.testarFormulaDLL(Funcoes.ConnString(), formula, arrTabelas);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Static wrapper over the inherited static retiraTabelaDaColunaDLL, adding the class and
        /// function names to any error.
        /// </summary>
        public static String retiraTabelaDaColuna(String coluna)
        {
            try
            {
                return retiraTabelaDaColunaDLL(coluna);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\nClass: GeradorRelatorio Function: retiraTabelaDaColuna");
            }
        }


    }

}
