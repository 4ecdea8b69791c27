/*
 * Reads the SAC service types stored as DadosEntidades rows with CodEntidade 117 and returns each
 * one's code and description, both trimmed. The list is empty when no row matches, and exceptions
 * reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.All_Manager
{
    public class TiposAtendimentoSAC
    {
        protected TiposAtendimentoSAC()
        {
        }

        /// <summary>
        /// Kept as trimmed text; it is not converted to a number.
        /// </summary>
        public string Codigo { get; private set; }
        public string Descricao { get; private set; }

        public static List<TiposAtendimentoSAC> GetTiposAtendimentos()
        {
            try
            {
                var _result = new List<TiposAtendimentoSAC>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand("SELECT Codigo, Descreve FROM DadosEntidades WHERE CodEntidade = 117", conn))
                    {
                        using (var rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                _result.Add(new TiposAtendimentoSAC
                                {
                                    Codigo = Funcoes.DbNull(rd, "Codigo").ToString().Trim(),
                                    Descricao = Funcoes.DbNull(rd, "Descreve").ToString().Trim(),
                                });
                            }
                        }
                    }
                }

                return _result;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
