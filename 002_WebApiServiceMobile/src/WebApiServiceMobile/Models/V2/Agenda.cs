/*
 * Reads, saves and deletes agenda appointments in a SQL Server database through ADO.NET. Each
 * method opens its own connection from Funcoes.ConnString(false) and copies reader rows into new
 * Agenda instances. The read queries select rows by user, by prospect, by start time falling
 * within the next 30 minutes, or by being in progress right now. gravaAgendamento and
 * excluiAgendamento write first; unless the caller asks for the saved record back, they then call
 * listaAgendamentos to return the refreshed list for the same user or prospect. Errors are caught,
 * some are logged through LogHandler, and each is rethrown as a plain Exception whose text joins
 * the original message and source.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.Json.Serialization;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One Agenda row, also used as the entry point for the queries; the instance methods read
    /// nothing from the object they are called on except through their parameters.
    /// </summary>
    public class Agenda
    {
        public int codAtividade;
        public string atividade;
        public DateTime data;
        /// <summary>
        /// Start time of the appointment, read separately from the Data column; the SQL filters
        /// join the two into one timestamp.
        /// </summary>
        public DateTime hora;
        /// <summary>
        /// Duration as "HH:mm:ss" text; gravaAgendamento reads hours, minutes and seconds from
        /// fixed offsets 0, 3 and 6, so it needs at least eight characters in that exact shape.
        /// </summary>
        public string duracao;
        public string usuario;
        public string empresa;
        public string contato;
        public string telefone;
        public string status;
        public string detalhes;
        public int codContato;
        /// <summary>
        /// End of the appointment; when saving, the duration is added to whatever value the caller
        /// supplied here.
        /// </summary>
        public DateTime fim;
        public string local;
        /// <summary>
        /// idFcm, idPacote and idUsuario are filled only by listaAgendamentosVencidos, from its
        /// joins with Senhas and DispositivosMobile.
        /// </summary>
        public string idFcm;
        public string idPacote;
        public int idUsuario;
        /// <summary>
        /// Filled only by BuscarAgendamentosAtivos, with the employee code linked to the row's
        /// user.
        /// </summary>
        public int codVendedor;

        public Agenda() { }

        /// <summary>
        /// Returns every open appointment due within the next 30 minutes, one row per enabled
        /// device of its user, so an appointment appears once for each device registered to that
        /// user.
        /// </summary>
        public List<Agenda> listaAgendamentosVencidos()
        {
            try
            {
                List<Agenda> listaAgendas = new List<Agenda>();
                Agenda linha;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    // Builds one timestamp text from the date part (style 121, yyyy-mm-dd) and the
                    // time part (style 108, hh:mi:ss) and compares it with now plus 30 minutes;
                    // appointments already past also pass, since only the upper bound is checked.
                    // Only status 'A' rows, device rows with a non-zero user and habilitado = 1,
                    // and the four listed package identifiers are kept.
                    string sql = @"SELECT s.IDUsuário, dm.IDFcm, dm.IDPacote, a.* FROM Agenda a
                                   JOIN Senhas s ON (s.Usuário = a.Usuário)
                                   JOIN DispositivosMobile dm ON (dm.IDUsuário = s.IDUsuário)
                                   WHERE CONVERT(VARCHAR(10), DATA, 121) + ' ' + CONVERT(VARCHAR(10), Hora, 108) <= DateAdd(n, 30, GetDate())
                                   AND Status='A' AND dm.idUsuário != 0 AND dm.habilitado = 1
                                   AND (dm.IDPacote = 'air.com.inside.mobvendas'
                                        OR dm.IDPacote = 'com.inside.mobvendas'
                                        OR dm.IDPacote = 'br.com.inside.mobos'
                                        OR dm.IDPacote = 'air.com.inside.mobos')";

                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                linha = new Agenda();
                                // The Agenda columns come through a.*, so the reader names match
                                // the explicit list used in listaAgendamentos.
                                linha.codAtividade = Convert.ToInt32(Funcoes.DbNull(dr, "CodAtividade"));
                                linha.atividade = Convert.ToString(Funcoes.DbNull(dr, "Atividade"));
                                linha.data = Convert.ToDateTime(Funcoes.DbNull(dr, "Data"));
                                linha.hora = Convert.ToDateTime(Funcoes.DbNull(dr, "Hora"));
                                // Duração is read as a date and time value, and only its time of
                                // day is kept, as text.
                                linha.duracao = Convert.ToDateTime(Funcoes.DbNull(dr, "Duração")).ToString("HH:mm:ss");
                                linha.usuario = Convert.ToString(Funcoes.DbNull(dr, "Usuário"));
                                linha.empresa = Convert.ToString(Funcoes.DbNull(dr, "Empresa"));
                                linha.contato = Convert.ToString(Funcoes.DbNull(dr, "Contato"));
                                linha.telefone = Convert.ToString(Funcoes.DbNull(dr, "Telefone"));
                                linha.status = Convert.ToString(Funcoes.DbNull(dr, "Status"));
                                linha.detalhes = Convert.ToString(Funcoes.DbNull(dr, "Detalhes"));
                                linha.codContato = Convert.ToInt32(Funcoes.DbNull(dr, "CodContato"));
                                linha.fim = Convert.ToDateTime(Funcoes.DbNull(dr, "Fim"));
                                linha.local = Convert.ToString(Funcoes.DbNull(dr, "Local"));
                                linha.idUsuario = Convert.ToInt32(Funcoes.DbNull(dr, "IDUsuário"));
                                linha.idFcm = Convert.ToString(Funcoes.DbNull(dr, "IDFcm"));
                                linha.idPacote = Convert.ToString(Funcoes.DbNull(dr, "IDPacote"));

                                listaAgendas.Add(linha);
                            }
                        }
                    }
                }

                return listaAgendas;
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only the message and source text of the original
                // one.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Picks one of three filters: overdue rows for a user, the current view for a user, or all
        /// rows for a prospect's contacts.
        /// </summary>
        public List<Agenda> listaAgendamentos(string usuario, int codProspect, bool listaVencido)
        {
            try
            {
                List<Agenda> listaAgendas = new List<Agenda>();
                Agenda linha;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    string sql = "SELECT CodAtividade, Atividade, Data, Hora, Duração, Usuário, Empresa, Contato, Telefone, Status, Detalhes, CodContato, Fim, Local FROM Agenda ";
                    // listaVencido takes precedence; if it is false, usuario is empty and
                    // codProspect is 0, the prospect branch still runs, with 0 as its parameter.
                    if (listaVencido == true)
                    {
                        sql += @" WHERE Usuário = @usuario AND 
	                                                    CONVERT(VARCHAR(10), DATA, 121) + ' ' + CONVERT(VARCHAR(10), Hora, 108) <= DateAdd(n, 30, GetDate())
                                                        AND Status = 'A' ORDER BY CAST(Data AS DATE), CAST(Hora AS TIME)";
                    }
                    else if (usuario != null && usuario.Length > 0 && codProspect == 0)
                    {
                        // Keeps open ('A') or executed ('X') rows of any date, plus rows of any
                        // status from today on; style 101 followed by the cast cuts GetDate() down
                        // to midnight. Rows are sorted by time of day first and only then by date.
                        sql += " WHERE Usuário = @usuario AND(Status = 'A' OR Status = 'X' OR Data >= Cast(Convert(nvarchar(10), GetDate(), 101) AS DateTime)) ORDER BY CAST(Hora AS time), Data";
                    }
                    else
                    {
                        // Returns the appointments of every contact that belongs to the prospect,
                        // with no user or status filter and no ORDER BY.
                        sql += " WHERE CodContato IN (SELECT CodContato FROM ProspectsContatos WHERE CodProspect=@codProspect)";
                    }
                    
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        // Uses the same test as the WHERE selection above, so each SQL text gets
                        // exactly the parameter it names.
                        if (listaVencido == true || (usuario != null && usuario.Length > 0 && codProspect == 0))
                        {
                            cmd.Parameters.Add("@usuario", System.Data.SqlDbType.VarChar).Value = usuario ?? "";
                        }
                        else
                        {
                            cmd.Parameters.Add("@codProspect", System.Data.SqlDbType.Int).Value = codProspect;
                        }

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                linha = new Agenda();
                                linha.codAtividade = Convert.ToInt32(Funcoes.DbNull(dr, "CodAtividade"));
                                linha.atividade = Convert.ToString(Funcoes.DbNull(dr, "Atividade"));
                                linha.data = Convert.ToDateTime(Funcoes.DbNull(dr, "Data"));
                                linha.hora = Convert.ToDateTime(Funcoes.DbNull(dr, "Hora"));
                                linha.duracao = Convert.ToDateTime(Funcoes.DbNull(dr, "Duração")).ToString("HH:mm:ss");
                                linha.usuario = Convert.ToString(Funcoes.DbNull(dr, "Usuário"));
                                linha.empresa = Convert.ToString(Funcoes.DbNull(dr, "Empresa"));
                                linha.contato = Convert.ToString(Funcoes.DbNull(dr, "Contato"));
                                // Only this query reformats the phone; listaAgendamentosVencidos
                                // passes it through unchanged.
                                linha.telefone = validaFormatacaoTelefone(Convert.ToString(Funcoes.DbNull(dr, "Telefone")));
                                linha.status = Convert.ToString(Funcoes.DbNull(dr, "Status"));
                                linha.detalhes = Convert.ToString(Funcoes.DbNull(dr, "Detalhes"));
                                linha.codContato = Convert.ToInt32(Funcoes.DbNull(dr, "CodContato"));
                                linha.fim = Convert.ToDateTime(Funcoes.DbNull(dr, "Fim"));
                                linha.local = Convert.ToString(Funcoes.DbNull(dr, "Local"));

                                listaAgendas.Add(linha);
                            }
                        }
                    }
                }

                return listaAgendas;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("listaAgendamentos", $"{ex.Message}", "Agenda");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the appointments happening at this moment, for users linked to a non-zero
        /// employee code, with only the employee code, activity name and start and end times filled
        /// in.
        /// </summary>
        public static List<Agenda> BuscarAgendamentosAtivos()
        {
            try
            {
                List<Agenda> listaAgendas = new List<Agenda>();
                Agenda linha;
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // Keeps rows dated today whose current time lies between the start and end
                    // times, compared as times only. The GROUP BY merges rows that share user,
                    // activity code, date, start and end.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT 
		                    ISNULL((SELECT S.Funcionário FROM Senhas S WHERE S.Usuário = A.Usuário), 0) CodFuncionario,
		                    CASE A.Atividade
			                    WHEN 'A' THEN 'Atividade' 
			                    WHEN 'T' THEN 'Telefonema' 
			                    WHEN 'R' THEN 'Reunião' 
		                    END Atividade,
		                    CAST(A.hora AS TIME) DataHoraInicio,
		                    CAST(Fim AS TIME) DataHoraFinal
	                    FROM Agenda A
	                    WHERE 
		                    ISNULL((SELECT S.Funcionário FROM Senhas S WHERE S.Usuário = A.Usuário), 0) <> 0
		                    And CAST(GETDATE() As DATE) = CAST(A.data AS DATE)
		                    And CAST(GETDATE() AS TIME) BETWEEN CAST(A.hora AS TIME) AND CAST(A.Fim  AS TIME)
	                    GROUP BY
		                    A.Usuário, A.Atividade, A.data, A.hora, A.Fim
                    ", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                linha = new Agenda();
                                linha.codVendedor = Convert.ToInt32(Funcoes.DbNull(dr, "CodFuncionario"));
                                // Activity codes other than 'A', 'T' and 'R' give NULL from the
                                // CASE, which ToString turns into an empty string.
                                linha.atividade = dr["Atividade"].ToString().Trim();
                                // The column holds only a time, so parsing its text gives today's
                                // date at that time; data and fim therefore carry the start and
                                // end times of today.
                                linha.data = Convert.ToDateTime(dr["DataHoraInicio"].ToString());
                                linha.fim = Convert.ToDateTime(dr["DataHoraFinal"].ToString());

                                listaAgendas.Add(linha);
                            }
                        }

                    }
                }
                return listaAgendas;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Prefixes the first two digits in parentheses when the phone has at least 10 characters
        /// and no "(" yet; for example, "11987654321" becomes "(11) 987654321", while "(11) 98765"
        /// and "98765432" are returned unchanged.
        /// </summary>
        private string validaFormatacaoTelefone(string telefone)
        {
            if (telefone.Length >= 10 && !telefone.Contains("("))
            {
                telefone = $"({telefone.Substring(0, 2)}) {telefone.Substring(2)}";
            }

            return telefone;
        }

        /// <summary>
        /// Inserts when agenda.codAtividade is 0 and updates otherwise. It then returns either the
        /// saved agenda with its id, or the refreshed list for usuario and codProspect.
        /// </summary>
        public List<Agenda> gravaAgendamento(Agenda agenda, string usuario, int codProspect, bool retornaIdCadastro = false)
        {
            try
            {
                // On update the existing id is the result; on insert it is replaced by the
                // identity value the INSERT reads back.
                int idCadastro = agenda.codAtividade;
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        if (agenda.codAtividade == 0)
                        {
                            cmd.CommandText = "Insert Into Agenda (Atividade, Data, Hora, Duração, Usuário, Empresa, Contato, Telefone, Status, Detalhes, CodContato, Fim, Local) Values (@Atividade, @Data, @Hora, @Duracao, @Usuario, @Empresa, @Contato, @Telefone, @Status, @Detalhes, @CodContato, @Fim, @Local); SELECT CAST(SCOPE_IDENTITY() AS INT)";
                        }
                        else
                        {
                            cmd.CommandText = "Update Agenda Set Atividade=@Atividade, Data=@Data, Hora=@Hora, Duração=@Duracao, Usuário=@Usuario, Empresa=@Empresa, Contato=@Contato, Telefone=@Telefone, Status=@Status, Detalhes=@Detalhes, CodContato=@CodContato, Fim=@Fim, Local=@Local Where CodAtividade=@CodAtividade";
                            // Only the UPDATE text refers to this parameter; the INSERT lets the
                            // database assign the key.
                            cmd.Parameters.Add("CodAtividade", System.Data.SqlDbType.Int).Value = agenda.codAtividade;
                        }

                        cmd.Parameters.Add("@Atividade", System.Data.SqlDbType.NVarChar).Value = agenda.atividade;
                        cmd.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = agenda.data;
                        cmd.Parameters.Add("@Hora", System.Data.SqlDbType.DateTime).Value = agenda.hora;
                        // The duration text is sent joined to a fixed base date, so that the
                        // DateTime column receives a full date and time whose time part is the
                        // duration.
                        cmd.Parameters.Add("@Duracao", System.Data.SqlDbType.DateTime).Value = new DateTime(1899, 12, 30).ToString("yyyy/MM/dd") + " " + agenda.duracao;
                        // The duration's parts are added to the supplied end; for example, fim
                        // 10:00 with duracao "01:30:15" becomes 11:30:15. Text shorter than eight
                        // characters or not numeric throws here, and the save fails before the
                        // command runs.
                        agenda.fim = agenda.fim.AddHours((Convert.ToDouble(agenda.duracao.Substring(0, 2))));
                        agenda.fim = agenda.fim.AddMinutes((Convert.ToDouble(agenda.duracao.Substring(3, 2))));
                        agenda.fim = agenda.fim.AddSeconds((Convert.ToDouble(agenda.duracao.Substring(6, 2))));
                        cmd.Parameters.Add("@Fim", System.Data.SqlDbType.DateTime).Value = agenda.fim;
                        cmd.Parameters.Add("@Empresa", System.Data.SqlDbType.NVarChar).Value = agenda.empresa ?? "";
                        cmd.Parameters.Add("@Contato", System.Data.SqlDbType.NVarChar).Value = agenda.contato ?? "";
                        cmd.Parameters.Add("@Telefone", System.Data.SqlDbType.NVarChar).Value = agenda.telefone ?? "";
                        cmd.Parameters.Add("@Status", System.Data.SqlDbType.NVarChar).Value = agenda.status ?? "";
                        cmd.Parameters.Add("@Detalhes", System.Data.SqlDbType.NVarChar).Value = agenda.detalhes ?? "";
                        cmd.Parameters.Add("@CodContato", System.Data.SqlDbType.Int).Value = agenda.codContato;
                        cmd.Parameters.Add("@Usuario", System.Data.SqlDbType.NVarChar).Value = agenda.usuario;
                        // Null text fields become empty strings, except atividade and usuario,
                        // which are sent as they are.
                        cmd.Parameters.Add("@Local", System.Data.SqlDbType.NVarChar).Value = agenda.local == null ? "" : agenda.local;

                        // On insert this returns the SCOPE_IDENTITY value selected after the
                        // INSERT; the UPDATE returns no result set, so the value is not used.
                        object retornoId = cmd.ExecuteScalar();
                        if (agenda.codAtividade == 0)
                        {
                            idCadastro = Convert.ToInt32(retornoId);
                        }
                    }
                }

                #region CRIA AÇÃO DE VENDAS
                // Se atualizou um agendamento (que não for novo), e tiver o status como "Executada" (X)
                if (agenda.codAtividade > 0 && agenda.status == "X")
                {
                    // codAtividade stays 0 for a new row, so only updates marked as executed ('X')
                    // reach this block.
                    using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        conn.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = conn;

                            cmd.CommandText = "SELECT CodAção, Data, Hora, CodProspect, Interesse, Vendedor, Contato, Probabilidade, Duração, ProxContato,  ProxContatoHora, Descrição, Ação, Latitude, Longitude, codAtividade FROM ProspectsAçãoVendas WHERE codAtividade = @codAtividade";
                            cmd.Parameters.Add("CodAtividade", System.Data.SqlDbType.Int).Value = agenda.codAtividade;

                            // A single instance is reused for every linked row; each row
                            // overwrites the fields it reads before being saved.
                            AcaoDeVenda acao = new AcaoDeVenda();

                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    acao.codAcaoVendas = Convert.ToInt32(dr["CodAção"]);
                                    acao.data = Convert.ToDateTime(Funcoes.DbNull(dr, "Data"));
                                    acao.hora = Convert.ToDateTime(Funcoes.DbNull(dr, "Hora"));
                                    acao.codProspect = Convert.ToInt32(dr["CodProspect"]);
                                    acao.codDEInteresse = Convert.ToInt32(dr["Interesse"]);
                                    acao.codVendedor = Convert.ToInt32(dr["Vendedor"]);
                                    acao.codContatoProspect = Convert.ToInt32(dr["Contato"]);
                                    acao.probabilidadeFechamento = Convert.ToInt32(dr["Probabilidade"]);
                                    acao.duracaoAcao = Convert.ToDateTime(Funcoes.DbNull(dr, "Duração"));
                                    // Both next-contact fields are reset to the fixed base date
                                    // rather than copied from the ProxContato columns.
                                    acao.proximoContato = new DateTime(1899, 12, 30, 00, 00, 00);
                                    acao.proximoContatoHora = new DateTime(1899, 12, 30, 00, 00, 00);
                                    acao.descricao = dr["Descrição"].ToString();
                                    acao.codDEAcao = Convert.ToInt32(dr["Ação"]);
                                    acao.latitude = Convert.ToDecimal(Funcoes.DbNull(dr, "Latitude"));
                                    acao.longitude = Convert.ToDecimal(Funcoes.DbNull(dr, "Longitude"));
                                    acao.codAtividade = Convert.ToInt32(Funcoes.DbNull(dr, "codAtividade"));

                                    // Saves each linked sales action again through AcaoDeVenda,
                                    // while this reader is still open on the second connection.
                                    acao.gravarAcoesVendas(acao);
                                }
                            }
                        }
                    }
                }
                #endregion

                // With retornaIdCadastro, the caller gets a one-item list holding the saved
                // object, whose fim has already been moved forward by the duration.
                if (retornaIdCadastro)
                {
                    agenda.codAtividade = idCadastro;
                    return new List<Agenda> { agenda };
                }
                else
                {
                    // Passes false for listaVencido, so the result follows the user or prospect
                    // rules of listaAgendamentos.
                    return listaAgendamentos(usuario, codProspect, false);
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("gravaAgendamento", $"{ex.Message}", "Agenda");

                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Deletes the row by codAtividade alone; usuario and codProspect only choose which list is
        /// returned afterwards.
        /// </summary>
        public List<Agenda> excluiAgendamento(Agenda agenda, string usuario, int codProspect = 0)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "Delete From Agenda Where CodAtividade=@CodAtividade";
                        cmd.Parameters.Add("CodAtividade", System.Data.SqlDbType.Int).Value = agenda.codAtividade;
                        cmd.ExecuteNonQuery();
                    }
                }

                // If the DELETE matched no row, this still returns the current list without an
                // error.
                return listaAgendamentos(usuario, codProspect, false);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("excluiAgendamento", $"{ex.Message}", "Agenda");

                // A delete blocked by the codAtividade reference in ProspectsAçãoVendas is
                // detected by its message text and reported with a readable message instead; the
                // log entry above is written first in every case.
                if (ex.Message.Contains("table \"dbo.ProspectsAçãoVendas\", column 'codAtividade'"))
                {
                    throw new Exception("Agendamento vinculado a uma ação de venda, exclua a ação de venda para remover este agendamento!");
                }

                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Prints the activity with the times of data and fim, for example "Reunião - 14:00 até
        /// 15:00"; this matches the way BuscarAgendamentosAtivos fills those fields.
        /// </summary>
        public override string ToString()
        {
            return $"{atividade} - {data.ToString("HH:mm")} até {fim.ToString("HH:mm")}";
        }
    }
}
