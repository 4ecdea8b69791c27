/*
 * Remoting facade for report filters. It builds a selection SQL string through the base class and
 * runs a caller-supplied SQL text against the configured database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;


namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class Filtros : GeradorRelatoriosDLL.Filtros
    {
        public String gerarSqlSelecionaObjeto(GeradorRelatoriosDLL.Filtros filtro, string txtCodigo, Object vinculoValorCodigo,string vinculoCampoCodigo)
        {
            return base.gerarSqlSelecionaObjetoDLL(filtro, txtCodigo, vinculoValorCodigo, vinculoCampoCodigo);
        }

        /// <summary>
        /// The sql text goes to the library as given. Failures come back as a plain Exception
        /// carrying only the original message.
        /// </summary>
        public List<Object> pesquisaListaCodigoDescricao(string sql)
        {
            try
            {
                return base.pesquisaListaCodigoDescricaoDLL(Funcoes.ConnString(), sql);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}
