/*
 * Reads and maintains the records of the PósVenda table for a customer, plus a list of titles from
 * DadosEntidades. Saving and deleting both finish by reloading the customer's full list through
 * listaPosVenda, so the caller gets the current rows back. A record's moment is stored split into
 * a Data column holding the day and a Hora column holding the time. It is read back as one
 * DataCompleta value computed in SQL. Every method logs failures through LogHandler with its own
 * method and type names, then rethrows a plain Exception built from message and source.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class PosVenda
    {
        public int codInterno;
        public int codCliente;
        public int codVeiculo;
        /// <summary>
        /// Client code of whoever carries out the record; listaPosVenda looks it up in Clientes to
        /// fill clienteNome.
        /// </summary>
        public int executor;
        /// <summary>
        /// Written as separate day and time columns and read back as one value; see gravaPosVenda.
        /// </summary>
        public DateTime data;
        public string titulo;
        public string descricao;
        public string usuario;
        public string contato;
        public string clienteNome;
        public string veiculoModelo;

        public PosVenda()
        {

        }

        /// <summary>
        /// Returns all records of one customer, newest first by Data then Hora, with CodInterno
        /// breaking ties. The instance it is called on isn't used. The LEFT JOINs keep records
        /// whose vehicle or executor has no matching row, and the names read from those joins then
        /// come back NULL.
        /// </summary>
        public List<PosVenda> listaPosVenda(int cliente)
        {
            List<PosVenda> lst = new List<PosVenda>();

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The server computes DataCompleta from the separate Data and Hora
                        // columns. clienteNome comes from the Clientes row matched on Executor,
                        // not on CodCliente.
                        cmd.CommandText = "SELECT pv.CodInterno, " +
                                                "pv.CodCliente, " +
                                                "pv.Título, " +
                                                "pv.Descrição, " +
                                                "pv.Usuário, " +
                                                "pv.Contato, " +
                                                "pv.Executor, " +
                                                "pv.codVeículo, " +
                                                "v.Veículo AS veiculoNome, " +
                                                "c.nome AS clienteNome, " +
                                                "Data+Hora+2 As DataCompleta " +
                                        "FROM PósVenda pv " +
                                        "LEFT JOIN Veículos v ON pv.codVeículo = v.CodVeículo " +
                                        "LEFT JOIN Clientes c ON pv.executor = c.CodCliente " +
                                        "WHERE pv.CodCliente = @codCliente " +
                                        "ORDER BY Data Desc, Hora Desc, CodInterno Desc";

                        cmd.Parameters.Add("@codCliente", System.Data.SqlDbType.Int).Value = cliente;

                        cmd.Connection = conn;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                PosVenda pos = new PosVenda();
                                pos.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                pos.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                                pos.codVeiculo = Convert.ToInt32(Funcoes.DbNull(dr, "codVeículo"));
                                pos.data = Convert.ToDateTime(Funcoes.DbNull(dr, "DataCompleta"));
                                pos.titulo = Convert.ToString(Funcoes.DbNull(dr, "Título")).Trim();
                                pos.descricao = Convert.ToString(Funcoes.DbNull(dr, "Descrição")).Trim();
                                pos.usuario = Convert.ToString(Funcoes.DbNull(dr, "Usuário")).Trim();
                                pos.contato = Convert.ToString(Funcoes.DbNull(dr, "Contato")).Trim();
                                pos.veiculoModelo = Convert.ToString(Funcoes.DbNull(dr, "veiculoNome")).Trim();
                                pos.clienteNome = Convert.ToString(Funcoes.DbNull(dr, "clienteNome")).Trim();
                                pos.executor = Convert.ToInt32(Funcoes.DbNull(dr, "Executor"));
                                lst.Add(pos);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                                        (string)ex.Message,
                                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return lst;
        }

        /// <summary>
        /// Inserts when codInterno is 0 and otherwise updates the row with that key, then returns
        /// the customer's refreshed list. An update whose key matches no row changes nothing and
        /// raises no error. The insert doesn't report the new key, so callers find the new record
        /// in the returned list.
        /// </summary>
        public List<PosVenda> gravaPosVenda(PosVenda pos)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        if (pos.codInterno == 0)
                        {
                            cmd.CommandText = "Insert Into PósVenda (CodCliente, Data, Hora, Título, Descrição, Usuário, Contato, Executor, codVeículo) " +
                                              "Values (@CodCliente, @Data, @Hora, @Titulo, @Descricao, @Usuario, @Contato, @Executor, @codVeiculo)";
                        }
                        else
                        {
                            cmd.CommandText = "Update PósVenda Set CodCliente=@CodCliente, " +
                                              "Data=@Data, Hora=@Hora, Título=@Titulo, Descrição=@Descricao, " +
                                              "Usuário=@Usuario, Contato=@Contato, Executor=@Executor, codVeículo = @codVeiculo " +
                                              "Where CodInterno=@CodInterno";

                            cmd.Parameters.AddWithValue("@CodInterno", pos.codInterno);
                        }

                        cmd.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = pos.codCliente;
                        // data is converted to local time first: a Utc value shifts by the
                        // server's offset, a Local value stays as it is, and an Unspecified value
                        // is treated as UTC. Data keeps only the day, at midnight. For example,
                        // 13:45:10 UTC on a server three hours behind UTC gives 10:45:10 for Hora.
                        cmd.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = new DateTime(pos.data.ToLocalTime().Year, pos.data.ToLocalTime().Month, pos.data.ToLocalTime().Day, 0, 0, 0);
                        // Hora carries the time of day on a fixed base day, so only its time part
                        // matters.
                        cmd.Parameters.Add("@Hora", System.Data.SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, pos.data.ToLocalTime().Hour, pos.data.ToLocalTime().Minute, pos.data.ToLocalTime().Second);
                        cmd.Parameters.Add("@Titulo", System.Data.SqlDbType.VarChar).Value = pos.titulo;
                        cmd.Parameters.Add("@Descricao", System.Data.SqlDbType.NText).Value = pos.descricao;
                        cmd.Parameters.Add("@Usuario", System.Data.SqlDbType.VarChar).Value = pos.usuario;
                        cmd.Parameters.Add("@Contato", System.Data.SqlDbType.VarChar).Value = pos.contato;
                        cmd.Parameters.Add("@Executor", System.Data.SqlDbType.Int).Value = pos.executor;
                        cmd.Parameters.Add("@codVeiculo", System.Data.SqlDbType.Int).Value = pos.codVeiculo;


                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                                        (string)ex.Message,
                                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            // Reloads from the database rather than returning pos, so the result also includes the
            // customer's other records.
            return listaPosVenda(pos.codCliente);
        }

        /// <summary>
        /// Deletes by codInterno only. codCliente is used only to reload that customer's list
        /// afterwards, so it must be set for the returned list to be the right one. A key with no
        /// matching row deletes nothing.
        /// </summary>
        public List<PosVenda> excluiPosVenda(PosVenda pos)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "Delete From PósVenda Where CodInterno=@CodInterno";

                        cmd.Parameters.AddWithValue("@CodInterno", pos.codInterno);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                                        (string)ex.Message,
                                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return listaPosVenda(pos.codCliente);
        }

        /// <summary>
        /// Returns the DadosEntidades rows for the fixed entity code in the query, sorted by
        /// Descreve. codigo is trimmed, and descreve is trimmed and upper-cased.
        /// </summary>
        public List<PosVenda.Entidade> listaTitulos()
        {
            try
            {
                List<PosVenda.Entidade> lst = new List<Entidade>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = " SELECT * FROM DadosEntidades WHERE CodEntidade= 189 ORDER BY Descreve";
                        cmd.Connection = conn;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Entidade e = new Entidade();
                                e.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                e.codigo = dr["Codigo"].ToString().Trim();
                                // ToUpper follows the current culture's casing rules, and accented
                                // letters stay accented.
                                e.descreve = dr["Descreve"].ToString().Trim().ToUpper();
                                lst.Add(e);
                            }
                        }
                    }
                }

                return lst;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name,
                                        (string)ex.Message,
                                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + "-" + ex.Source);
            }
        }

        /// <summary>
        /// A value type, so items read from the list are copies, and changing a copy doesn't change
        /// the list.
        /// </summary>
        public struct Entidade
        {
            public int codInterno;
            public string codigo;
            public string descreve;
        }
    }
}
