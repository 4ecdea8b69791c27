/*
 * Remoting facade for links between tables. Each method passes Funcoes.ConnString() and the table
 * names to the base class. Failures are rethrown as a plain Exception carrying only the original
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class VinculoFiltro : GeradorRelatoriosDLL.VinculoFiltro
    {
        /// <summary>
        /// Takes a child table and a parent table, in that order, and returns the links
        /// verificaVinculoDLL finds.
        /// </summary>
        public  List<GeradorRelatoriosDLL.VinculoFiltro> verificaVinculo(String tabelaFilha, String tabelaPai)
        {
            try
            {
                return base.verificaVinculoDLL(Funcoes.ConnString(), tabelaFilha, tabelaPai);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public List<GeradorRelatoriosDLL.VinculoFiltro> retornaVinculos(String tabela)
        {
            try
            {
                return base.retornaVinculosDLL(Funcoes.ConnString(), tabela);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns the list of string-keyed dictionaries built by retornaGrupoVinculosDLL for the
        /// given table names.
        /// </summary>
        public List<Dictionary<String, Object>> retornaGrupoVinculos(List<String> arrTabelas)
        {
            try
            {
                return base.retornaGrupoVinculosDLL(Funcoes.ConnString(), arrTabelas);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
