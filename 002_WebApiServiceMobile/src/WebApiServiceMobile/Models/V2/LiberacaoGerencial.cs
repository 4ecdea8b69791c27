/*
 * Reads and settles managerial release requests kept in the Liberações table, one row per request.
 * BuscaSolicitacoes lists a unit's still-open requests made since the start of the current day and
 * maps each row to a LiberacaoGerencial. The caller then sets the deciding user, and for a denial
 * a justification, on one of them and passes it to AtualizaSolicitacao. Each method opens its own
 * connection and ReadCommitted transaction, commits on success, and on any error rolls back and
 * rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using MyApp;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One request row. The public fields are filled from the query or by the caller before an
    /// update, and status mirrors the Ok column: 0 while open, and set to 1 once decided.
    /// </summary>
    public class LiberacaoGerencial
    {
        public int codSolicitacao;
        public int unidade;
        public int nivel;
        public DateTime dataSolicitacao;
        public DateTime dataLiberacao;
        public string justificativaNegacao;
        public string mensagem;
        public string usuarioLiberacao;
        public string usuarioSolicitacao;
        public int status;

        public LiberacaoGerencial()
        { }

        /// <summary>
        /// Returns the open requests (Ok = 0) of the given unit dated today or later, or an empty
        /// list when there are none. Only the code, requester, date, message, level and status are
        /// read, and the other fields keep their defaults.
        /// </summary>
        public static List<LiberacaoGerencial> BuscaSolicitacoes(int unidade)
        {
            try
            {
                List<LiberacaoGerencial> solicitacoes = new List<LiberacaoGerencial>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();

                    // The command below must be given this transaction, because SqlClient rejects
                    // a command run on a connection that has an open transaction unless the
                    // command is enlisted in it.
                    SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                    try
                    {
                        using (var command = new SqlCommand("", connection, transaction))
                        {
                            command.CommandText = @"SELECT
	                                                CodInterno, Usuário, Data, Mensagem, Nível, Ok, MensagemL
                                                FROM Liberações
                                                WHERE Unidade = @codUnidade
                                                      AND OK = 0
	                                                  AND Data >= @dataLiberacao";

                            command.Parameters.Add("@codUnidade", SqlDbType.Int).Value = unidade;
                            // The cutoff is today's midnight in server local time, sent as a
                            // typed date parameter, so only requests made since the start
                            // of today are listed. A pending request from yesterday is never
                            // returned.
                            command.Parameters.Add("@dataLiberacao", SqlDbType.DateTime).Value = DateTime.Now.Date;

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    LiberacaoGerencial solicitacao = new LiberacaoGerencial();

                                    solicitacao.codSolicitacao = reader["CodInterno"].DefaultInt(0);
                                    solicitacao.usuarioSolicitacao = reader["Usuário"].DefaultString("");
                                    solicitacao.dataSolicitacao = reader["Data"].DefaultDateTime(DateTime.Now);
                                    solicitacao.mensagem = reader["Mensagem"].DefaultString("");
                                    solicitacao.nivel = reader["Nível"].DefaultInt(0);
                                    solicitacao.status = reader["Ok"].DefaultInt(0);
                                    // The unit is copied from the argument rather than read from
                                    // the row, since the WHERE clause already fixes it.
                                    solicitacao.unidade = unidade;

                                    solicitacoes.Add(solicitacao);
                                }
                            }
                        }

                        transaction.Commit();

                        return solicitacoes;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();

                        // Rethrows as a plain Exception holding only the original message and its
                        // Source joined by " - ". The inner exception and its stack trace are not
                        // carried over.
                        throw new Exception(ex.Message + " - " + ex.Source);
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch wraps again, so an error raised inside the transaction reaches
                // the caller with two " - " source suffixes.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Marks one request as decided. Ok becomes 1 either way, and whether the request was
        /// released or denied shows only in which of LiberadoPor or BloqueadoPor holds the user. It
        /// returns true on success, and failures throw, so false is never returned.
        /// </summary>
        public static bool AtualizaSolicitacao(LiberacaoGerencial liberacao)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();

                    SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                    try
                    {
                        using (var command = new SqlCommand("", connection, transaction))
                        {
                            command.CommandText  = @"UPDATE Liberações SET
	                                                Ok = 1,
	                                                LiberadoPor = @usuarioLiberacao,
	                                                MensagemL = @justificativaNegacao,
	                                                DataLiberação = @dataLiberacao,
	                                                BloqueadoPor = @usuarioBloqueio
                                                WHERE codInterno = @codSolicitacao";
                            command.Parameters.Add("@codSolicitacao", SqlDbType.Int).Value = liberacao.codSolicitacao;
                            // A null justification is sent as SQL NULL, while an empty string is
                            // stored as an empty string.
                            command.Parameters.Add("@justificativaNegacao", SqlDbType.NVarChar).Value = (object)liberacao.justificativaNegacao ?? DBNull.Value;
                            // DataLiberação gets the current server local time for both outcomes.
                            command.Parameters.Add("@dataLiberacao", SqlDbType.DateTime).Value = DateTime.Now;

                            // A non-empty justification means a denial. For example,
                            // justificativaNegacao "sem saldo" with usuarioLiberacao "u1" stores
                            // BloqueadoPor = "u1", LiberadoPor = NULL and MensagemL = "sem saldo".
                            // A null or "" justification takes the else branch and records a
                            // release.
                            if (!string.IsNullOrEmpty(liberacao.justificativaNegacao))
                            {
                                command.Parameters.AddWithValue("@usuarioBloqueio", liberacao.usuarioLiberacao);
                                command.Parameters.AddWithValue("@usuarioLiberacao", DBNull.Value);
                            }
                            else
                            {
                                command.Parameters.Add("@usuarioLiberacao", SqlDbType.NVarChar).Value = liberacao.usuarioLiberacao;
                                command.Parameters.AddWithValue("@usuarioBloqueio", DBNull.Value);
                            }

                            // The affected row count is not checked, so an unknown codSolicitacao
                            // updates nothing and the method still returns true.
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();

                        throw new Exception(ex.Message + " - " + ex.Source);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
