/*
 * Exposes CRUD operations on the Agenda table to remote clients, with each Agenda instance
 * doubling as one row's data carrier. listaAgendamentos reads rows matching a caller-supplied SQL
 * condition, and gravaAgendamento and excluiAgendamento each change one row, then return the
 * refreshed list for that same condition. Times are stored as separate date and time-of-day
 * values, and the end time is always recomputed on save rather than taken from the client. Each
 * call opens and disposes its own connection, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;
using Microsoft.VisualBasic;

/// <summary>
/// Marks the class for FluorineFx remoting, so its public methods can be called by remote clients
/// and its public fields travel as the serialized object.
/// </summary>
[RemotingService]
public class Agenda
{
	/// <summary>
	/// Zero means the row has not been saved yet; gravaAgendamento inserts on zero and updates
	/// otherwise.
	/// </summary>
	public int codAtividade;
	public string atividade;
	public DateTime data;
	public DateTime hora;
	public DateTime duracao;
	public string usuario;
	public string empresa;
	public string contato;
	public string telefone;
	public string status;
	public string detalhes;
	public int codContato;
	/// <summary>
	/// Never read on save; gravaAgendamento derives the stored end time from hora plus duracao.
	/// </summary>
	public DateTime fim;
	public string local;
	/// <summary>
	/// Text copies of the four DateTime fields in MM/dd/yyyy HH:mm:ss form; a non-empty strData
	/// makes gravaAgendamento parse these instead of using the DateTime fields.
	/// </summary>
	public string strData;
	public string strHora;
	public string strDuracao;
	public string strFim;

  public Agenda()
	{
	}

  //--------------------------------------   Métodos comuns - Início  --------------------------------------------------

  public int agendamentosVencidos(string usuario)
	{
		// Counts the user's rows with status 'A' whose Data+Hora+2 falls at or before the moment
		// 30 minutes from now; single quotes in the user name are doubled so they stay inside the
		// SQL string literal.
		return (Convert.ToInt32(Funcoes.DCount("CodAtividade",
																							"Agenda",
																							"Usuário='" + (usuario ?? "").Replace("'", "''") + "' " +
																							"And (Data+Hora+2)<=DateAdd(n, 30, GetDate()) " +
																							"And Status='A'")));
	}

	public List<Agenda> listaAgendamentos(string strFiltro)
	{
		try
		{
			var listaAgendamento = new List<Agenda>();

			using (var connection = new SqlConnection(Funcoes.ConnString(false)))
			{
				connection.Open();

				using (SqlCommand command = new SqlCommand())
				{
					// strFiltro is pasted in verbatim as the whole Where condition, so it must be
					// a complete SQL condition; an empty string leaves "Where Order By" and the
					// query fails.
					command.CommandText = "Select CodAtividade, Atividade, Data, Hora, Duração, Usuário, Empresa, Contato, Telefone, Status, Detalhes, CodContato, Fim, Local " +
																"From Agenda " +
																"Where " + strFiltro + " " +
																"Order By Data, Hora";
					command.Connection = connection;

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							Agenda agendamento = new Agenda();
							// Each column goes through Funcoes.DbNull before conversion, so
							// database NULLs are handled there before the Convert calls.
							agendamento.codAtividade = Convert.ToInt32(Funcoes.DbNull(reader, "CodAtividade"));
							agendamento.atividade = Convert.ToString(Funcoes.DbNull(reader, "Atividade"));
							agendamento.data = Convert.ToDateTime(Funcoes.DbNull(reader, "Data"));
							agendamento.hora = Convert.ToDateTime(Funcoes.DbNull(reader, "Hora"));
							agendamento.duracao = Convert.ToDateTime(Funcoes.DbNull(reader, "Duração"));
							agendamento.usuario = Convert.ToString(Funcoes.DbNull(reader, "Usuário"));
							agendamento.empresa = Convert.ToString(Funcoes.DbNull(reader, "Empresa"));
							agendamento.contato = Convert.ToString(Funcoes.DbNull(reader, "Contato"));
							agendamento.telefone = Convert.ToString(Funcoes.DbNull(reader, "Telefone"));
							agendamento.status = Convert.ToString(Funcoes.DbNull(reader, "Status"));
							agendamento.detalhes = Convert.ToString(Funcoes.DbNull(reader, "Detalhes"));
							agendamento.codContato = Convert.ToInt32(Funcoes.DbNull(reader, "CodContato"));
							agendamento.fim = Convert.ToDateTime(Funcoes.DbNull(reader, "Fim"));
							agendamento.local = Convert.ToString(Funcoes.DbNull(reader, "Local"));
							// Month-first, 24-hour text lets clients send the values back
							// unchanged as strData/strHora/strDuracao for gravaAgendamento to
							// parse.
							agendamento.strData = agendamento.data.ToString("MM/dd/yyyy HH:mm:ss");
							agendamento.strHora = agendamento.hora.ToString("MM/dd/yyyy HH:mm:ss");
							agendamento.strDuracao = agendamento.duracao.ToString("MM/dd/yyyy HH:mm:ss");
							agendamento.strFim = agendamento.fim.ToString("MM/dd/yyyy HH:mm:ss");
							listaAgendamento.Add(agendamento);
						}
					}
				}
			}				

			return listaAgendamento;
		}
		catch (Exception e)
		{
			// Any failure is rethrown as a plain Exception whose message joins the original
			// message and its source.
			throw new Exception(e.Message + " - " + e.Source);
		}
	}

	public List<Agenda> gravaAgendamento(Agenda agenda, string strFiltro)
	{
		try
		{
			using (var connection = new SqlConnection(Funcoes.ConnString(false)))
			{
				connection.Open();

				using (SqlCommand command = new SqlCommand())
				{
					command.Connection = connection;

					// The insert lists no CodAtividade column, so the key value of a new row is
					// left to the database.
					if (agenda.codAtividade == 0)
						command.CommandText = "Insert Into Agenda (Atividade, Data, Hora, Duração, Usuário, Empresa, Contato, Telefone, Status, Detalhes, CodContato, Fim, Local) " +
																	"Values (@Atividade, @Data, @Hora, @Duracao, @Usuario, @Empresa, @Contato, @Telefone, @Status, @Detalhes, @CodContato, @Fim, @Local)";
					else
						command.CommandText = "Update Agenda Set Atividade=@Atividade, Data=@Data, Hora=@Hora, Duração=@Duracao, Usuário=@Usuario, Empresa=@Empresa, Contato=@Contato, Telefone=@Telefone, Status=@Status, Detalhes=@Detalhes, CodContato=@CodContato, Fim=@Fim, Local=@Local " +
																	"Where CodAtividade=@CodAtividade";

					if (agenda.codAtividade != 0)
						command.Parameters.Add("CodAtividade", System.Data.SqlDbType.Int).Value = agenda.codAtividade;

					command.Parameters.Add("@Atividade", System.Data.SqlDbType.NVarChar).Value = agenda.atividade;
					// Two input styles are accepted: the string fields parsed with DateTime.Parse,
					// or, when strData is empty, the DateTime fields converted to local time.
					if (agenda.strData != "")
					{
						DateTime dt = DateTime.Parse(agenda.strData);
						// Only the date part of Data is kept and the time of day is zeroed,
						// because time of day is stored separately in Hora.
						DateTime dtData = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
						command.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = dtData;

						dt = DateTime.Parse(agenda.strHora);
						// Hora and Duração keep only hours, minutes and seconds on a fixed date,
						// so just the time of day is stored.
						DateTime dtHora = new DateTime(1899, 12, 30, dt.Hour, dt.Minute, dt.Second);
						command.Parameters.Add("@Hora", System.Data.SqlDbType.DateTime).Value = dtHora;

						dt = DateTime.Parse(agenda.strDuracao);
						DateTime dtDuracao = new DateTime(1899, 12, 30, dt.Hour, dt.Minute, dt.Second);
						command.Parameters.Add("@Duracao", System.Data.SqlDbType.DateTime).Value = dtDuracao;

						// End time is Hora plus the duration in seconds: 14:30:00 with a duration
						// of 01:15:00 adds 4500 seconds, giving 15:45:00; 23:00 plus 02:00 rolls
						// over to 01:00 on the following day.
						DateTime dtFim = dtHora.AddSeconds((dtDuracao.Second) + (dtDuracao.Minute * 60) + (dtDuracao.Hour * 60 * 60));  
						command.Parameters.Add("@Fim", System.Data.SqlDbType.DateTime).Value = dtFim; 
					}
					else
					{
						// ToLocalTime treats Unspecified values as UTC and leaves Local values
						// unchanged, so the stored date depends on the Kind the client sent.
						DateTime dtData = new DateTime(agenda.data.ToLocalTime().Year, agenda.data.ToLocalTime().Month, agenda.data.ToLocalTime().Day, 0, 0, 0);
						command.Parameters.Add("@Data", System.Data.SqlDbType.DateTime).Value = dtData;

						DateTime dtHora = new DateTime(1899, 12, 30, agenda.hora.ToLocalTime().Hour, agenda.hora.ToLocalTime().Minute, agenda.hora.ToLocalTime().Second);
						command.Parameters.Add("@Hora", System.Data.SqlDbType.DateTime).Value = dtHora;

						DateTime dtDuracao = new DateTime(1899, 12, 30, agenda.duracao.ToLocalTime().Hour, agenda.duracao.ToLocalTime().Minute, agenda.duracao.ToLocalTime().Second);
						command.Parameters.Add("@Duracao", System.Data.SqlDbType.DateTime).Value = dtDuracao;

						DateTime dtFim = dtHora.AddSeconds((dtDuracao.Second) + (dtDuracao.Minute * 60) + (dtDuracao.Hour * 60 * 60));
						command.Parameters.Add("@Fim", System.Data.SqlDbType.DateTime).Value = dtFim;
					}
											
					// Null strings become DBNull.Value, so the matching columns are written as SQL
					// NULL.
					command.Parameters.Add("@Empresa", System.Data.SqlDbType.NVarChar).Value = (object)agenda.empresa ?? DBNull.Value;
					command.Parameters.Add("@Contato", System.Data.SqlDbType.NVarChar).Value = (object)agenda.contato ?? DBNull.Value;
					command.Parameters.Add("@Telefone", System.Data.SqlDbType.NVarChar).Value = (object)agenda.telefone ?? DBNull.Value;
					command.Parameters.Add("@Status", System.Data.SqlDbType.NVarChar).Value = (object)agenda.status ?? DBNull.Value;
					command.Parameters.Add("@Detalhes", System.Data.SqlDbType.NVarChar).Value = (object)agenda.detalhes ?? DBNull.Value;
					command.Parameters.Add("@CodContato", System.Data.SqlDbType.Int).Value = agenda.codContato;
					command.Parameters.Add("@Usuario", System.Data.SqlDbType.NVarChar).Value = (object)agenda.usuario ?? DBNull.Value;
					command.Parameters.Add("@Local", System.Data.SqlDbType.NVarChar).Value = (object)agenda.local ?? DBNull.Value;

					command.ExecuteNonQuery();
				}
			}

			// Re-runs the read with the caller's filter, so the client gets the list as it stands
			// after the write.
			return listaAgendamentos(strFiltro);
		}
		catch (Exception e)
		{
			throw new Exception(e.Message + " - " + e.Source);
		}
	}

	public List<Agenda> excluiAgendamento(Agenda agenda, string strFiltro)
	{
		try
		{
			using (var connection = new SqlConnection(Funcoes.ConnString(false)))
			{
				connection.Open();

				using (SqlCommand command = new SqlCommand())
				{
					command.Connection = connection;
					command.CommandText = "Delete From Agenda Where CodAtividade=@CodAtividade";

					command.Parameters.Add("CodAtividade", System.Data.SqlDbType.Int).Value = agenda.codAtividade;

					command.ExecuteNonQuery();
				}

			}

			// Like gravaAgendamento, returns the list re-read with the same filter once the delete
			// has run.
			return listaAgendamentos(strFiltro);
		}
		catch (Exception e)
		{
			// When the delete is refused because a ProspectsAçãoVendas row still references the
			// activity, the server's message contains this text and is replaced by a user-facing
			// Portuguese message.
			if (e.Message.Contains(@"table ""dbo.ProspectsAçãoVendas"", column 'codAtividade'"))
			{
				throw new Exception("Agendamento vinculado a uma ação de venda, exclua a ação de venda para remover este agendamento!");
			}
			else
			{
				throw new Exception(e.Message + " - " + e.Source);
			}
		}
	}
}
