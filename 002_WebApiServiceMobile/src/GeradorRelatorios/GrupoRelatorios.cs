/*
 * Remoting facade for report groups: save, list, fetch one and delete. Each method forwards to the
 * base class with the connection string from Funcoes.ConnString(). Failures are rethrown as a
 * plain Exception carrying only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;
using GeradorRelatoriosDLL;

namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class GrupoRelatorios : GeradorRelatoriosDLL.GrupoRelatorios
    {
        /// <summary>
        /// Returns the int from gravarGrupoRelatoriosDLL unchanged.
        /// </summary>
        public int gravarGrupoRelatorios(GeradorRelatoriosDLL.GrupoRelatorios objGrupoRelatorios)
        {
            try
            {
                return base.gravarGrupoRelatoriosDLL(Funcoes.ConnString(),objGrupoRelatorios);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public List<GeradorRelatoriosDLL.GrupoRelatorios> listarGrupoRelatorios(String filtro)
        {
            try
            {
                return base.listarGrupoRelatoriosDLL(Funcoes.ConnString(), filtro);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns a single group chosen by the filter text, where listarGrupoRelatorios returns a
        /// list for the same kind of argument.
        /// </summary>
        public GeradorRelatoriosDLL.GrupoRelatorios retornaGrupoRelatorios(String filtro)
        {
            try
            {
                return base.retornaGrupoRelatoriosDLL(Funcoes.ConnString(), filtro);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// The bool result comes from excluirGrupoRelatoriosDLL for the given group code.
        /// </summary>
        public bool excluirGrupoRelatorios(int gruRelCodigo)
        {
            try
            {
                return base.excluirGrupoRelatoriosDLL(Funcoes.ConnString(), gruRelCodigo);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        
    }
}
