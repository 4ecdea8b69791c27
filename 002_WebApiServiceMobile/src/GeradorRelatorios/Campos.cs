/*
 * Remoting facade over the report library's field lookups. Each static method passes in the
 * connection string from Funcoes.ConnString() and delegates to the library. Any failure is
 * rethrown as a plain Exception holding the original message, a hyphen and the source, with no
 * inner exception attached.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;



namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class Campos: GeradorRelatoriosDLL.Campos
    {
        public static List<GeradorRelatoriosDLL.Campos> listarCampos(string tabela)
        {
            try
            {
                return GeradorRelatoriosDLL.Campos.listarCamposDLL(Funcoes.ConnString(), tabela);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "-" + e.Source);
            }
        }
        public static List<GeradorRelatoriosDLL.Tabelas> listarTabelasCampos(List<GeradorRelatoriosDLL.Tabelas> arrTabelas)
        {
            try
            {
                return GeradorRelatoriosDLL.Campos.listarTabelasCamposDLL(Funcoes.ConnString(), arrTabelas);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "-" + e.Source);
            }
        }
    }
}
