/*
 * Reads, saves and deletes after-sale records in the PósVenda table for one client, and each call
 * opens its own SQL Server connection. Saving and deleting both end by calling listaPosVenda with
 * the record's codCliente, so a successful write returns that client's refreshed list, newest
 * first. The date travels as one DateTime. On write it is split into a Data column holding the day
 * and a Hora column holding the time on 1899-12-30, and on read the two are added back together.
 * Failures reach the caller as a plain Exception carrying the original message and source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using FluorineFx;

[RemotingService]
public class PosVenda
{
    /// <summary>
    /// Public fields form the shape exchanged with remoting callers. codInterno is the row key, and
    /// 0 marks a record not yet stored, which gravaPosVenda turns into an insert.
    /// </summary>
    public int codInterno;
    public int codCliente;
    /// <summary>
    /// Holds date and time together: it is read from the computed DataCompleta column and split
    /// back into Data and Hora on save.
    /// </summary>
    public DateTime data;
    public string titulo;
    public string descricao;
    public string usuario;
    public string contato;
    public int executor;

    public PosVenda()
    { }

    public List<PosVenda> listaPosVenda(int cliente)
    {
        List<PosVenda> posVenda = new List<PosVenda>();
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand comm = new SqlCommand())
                {
                    // In SQL Server datetime addition, Hora's day 1899-12-30 counts as -2 days. So
                    // Data + Hora lands two days early and +2 restores it: day D at 00:00 plus
                    // 14:30 on 1899-12-30 gives D-2 14:30, then D 14:30. CodInterno breaks ties
                    // between entries with the same date and time.
                    comm.CommandText = "Select *, Data+Hora+2 As DataCompleta From PósVenda Where CodCliente=@CodCliente Order By Data Desc, Hora Desc, CodInterno Desc";
                    comm.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = cliente;
                    comm.Connection = conn;
                    using (SqlDataReader dr = comm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            PosVenda pos = new PosVenda();
                            pos.codInterno = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                            pos.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                            pos.data = Convert.ToDateTime(Funcoes.DbNull(dr, "DataCompleta"));
                            pos.titulo = Convert.ToString(Funcoes.DbNull(dr, "Título")).Trim();
                            pos.descricao = Convert.ToString(Funcoes.DbNull(dr, "Descrição")).Trim();
                            pos.usuario = Convert.ToString(Funcoes.DbNull(dr, "Usuário")).Trim();
                            pos.contato = Convert.ToString(Funcoes.DbNull(dr, "Contato")).Trim();
                            pos.executor = Convert.ToInt32(Funcoes.DbNull(dr, "Executor"));

                            posVenda.Add(pos);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Rethrows as a bare Exception whose message is the original message plus its Source,
            // so callers cannot catch by the original exception type.
            throw new Exception(ex.Message + " - " + ex.Source);
        }
        return posVenda;
    }

    public List<PosVenda> gravaPosVenda(PosVenda pos)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand comm = new SqlCommand())
                {
                    comm.Connection = conn;
                    // A key of 0 inserts a new row; any other value updates the row with that key,
                    // and if no row matches, nothing changes.
                    if (pos.codInterno == 0)
                    {
                        comm.CommandText = "Insert Into PósVenda (CodCliente, Data, Hora, Título, Descrição, Usuário, Contato, Executor) " +
                                           "Values (@CodCliente, @Data, @Hora, @Titulo, @Descricao, @Usuario, @Contato, @Executor)";
                    }
                    else
                    {
                        comm.CommandText = "Update PósVenda Set CodCliente=@CodCliente, Data=@Data, Hora=@Hora, Título=@Titulo, " +
                                           "Descrição=@Descricao, Usuário=@Usuario, Contato=@Contato, Executor=@Executor Where CodInterno=@CodInterno";
                        // Only the update statement has a @CodInterno placeholder, so the key
                        // parameter is added in this branch alone.
                        comm.Parameters.AddWithValue("@CodInterno", pos.codInterno);
                    }
                    comm.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int).Value = pos.codCliente;
                    // Converts to local time first and keeps only the day at midnight, so a UTC
                    // value from the client is stored as the local calendar day.
                    comm.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = new DateTime(pos.data.ToLocalTime().Year, pos.data.ToLocalTime().Month, pos.data.ToLocalTime().Day, 0, 0, 0);
                    // Keeps the local time of day on the fixed date 1899-12-30, which
                    // listaPosVenda's Data+Hora+2 expects when it rebuilds the full timestamp.
                    comm.Parameters.Add("@Hora", System.Data.SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, pos.data.ToLocalTime().Hour, pos.data.ToLocalTime().Minute, pos.data.ToLocalTime().Second);
                    comm.Parameters.Add("@Titulo", System.Data.SqlDbType.VarChar).Value = pos.titulo;
                    comm.Parameters.Add("@Descricao", System.Data.SqlDbType.NText).Value = pos.descricao;
                    comm.Parameters.Add("@Usuario", System.Data.SqlDbType.VarChar).Value = pos.usuario;
                    comm.Parameters.Add("@Contato", System.Data.SqlDbType.VarChar).Value = pos.contato;
                    comm.Parameters.Add("@Executor", System.Data.SqlDbType.Int).Value = pos.executor;

                    comm.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
        // Runs on a fresh connection after the write's connection is disposed, so the returned
        // list includes the saved row.
        return listaPosVenda(pos.codCliente);
    }

    public List<PosVenda> excluiPosVenda(PosVenda pos)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand comm = new SqlCommand())
                {
                    comm.Connection = conn;
                    comm.CommandText = "Delete From PósVenda Where CodInterno=@CodInterno";
                    // Deletion uses only codInterno, while codCliente on the same object only
                    // picks which list is returned, so callers must fill both.
                    comm.Parameters.AddWithValue("@CodInterno", pos.codInterno);

                    comm.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }

        return listaPosVenda(pos.codCliente);
    }
}
