/*
 * Remoting facade for custom reports: save, list, list for a grid, and switch a report on or off.
 * Every method passes Funcoes.ConnString() to the matching base-class method. Any exception is
 * rethrown as a plain Exception whose message is the source, " - " and the original message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;
using System.Data.SqlTypes;
using Dapper;
using Newtonsoft.Json;
using GeradorRelatoriosDLL;

namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class RelatoriosPersonalizados : GeradorRelatoriosDLL.RelatoriosPersonalizados
    {
        public int gravar(GeradorRelatoriosDLL.RelatoriosPersonalizados objRelatorio)
        {
            try
            {
                return base.gravarDLL(Funcoes.ConnString() ,objRelatorio);
            }
            catch(Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }
        /// <summary>
        /// Both listing methods take a filter string that reaches the library unchanged. They
        /// differ only in which base method they call, listarRelatoriosDLL or
        /// listaRelatoriosGridDLL.
        /// </summary>
        public List<GeradorRelatoriosDLL.RelatoriosPersonalizados> listarRelatorios(String filtro)                                                    
        {
            try
            {
                return base.listarRelatoriosDLL(Funcoes.ConnString(), filtro);
            }
            catch(Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }
        public List<GeradorRelatoriosDLL.RelatoriosPersonalizados> listaRelatoriosGrid(String filtro)                                                 
        {
            try
            {
                return base.listaRelatoriosGridDLL(Funcoes.ConnString(), filtro);
            }
            catch(Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }
        /// <summary>
        /// Passes the report object and the desired status to ativaDesativaRelatorioDLL and returns
        /// its bool unchanged.
        /// </summary>
        public bool ativaDesativaRelatorio(GeradorRelatoriosDLL.RelatoriosPersonalizados objRelatorio, bool status)
        {
            try
            {
                return base.ativaDesativaRelatorioDLL(Funcoes.ConnString(), objRelatorio, status);
            }
            catch(Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

    }
}
