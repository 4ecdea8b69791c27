/*
 * Reads, saves and deletes the sales actions recorded against a prospect. It is exposed as a
 * FluorineFx remoting service, and its public fields are also the data carried to the client. Each
 * listed row is filled from ProspectsAçãoVendas and then given names and descriptions fetched one
 * at a time through Funcoes.Pesquisa. Saving either inserts or updates and reshapes the date and
 * time fields before writing them. When Google credentials are given, saving also removes any
 * calendar event tied to the action code and creates one for the next contact. The action code is
 * written as the event's content, and that content is the only link the delete step uses to find
 * the event again.
 */
using FluorineFx;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

[RemotingService]
public class ProspectsAcaoVendas
{
    /// <summary>
    /// Primary key of the row. On an object passed to gravarAcoesVendas, zero means the action is
    /// inserted, and any other value selects an update of that row.
    /// </summary>
    public int codAcaoVendas;
    public DateTime data;
    public DateTime hora;
    public int codProspect;
    /// <summary>
    /// DadosEntidades code, which the listing resolves into descreveInteresse through the Descreve
    /// column.
    /// </summary>
    public int codDEInteresse;
    public string descreveInteresse;
    public int codVendedor;
    public string nomeVendedor;
    public int codContatoProspect;
    public string nomeContato;
    public int probabilidadeFechamento;
    /// <summary>
    /// The duration is held as a time of day on the fixed base date used below, not as a span, and
    /// only its hour, minute and second are stored.
    /// </summary>
    public DateTime duracaoAcao;
    public DateTime proximoContato;
    /// <summary>
    /// Kept apart from proximoContato. gravarAcoesVendas takes the day from one and the time from
    /// the other to build the calendar event.
    /// </summary>
    public DateTime proximoContatoHora;
    public string descricao;
    /// <summary>
    /// DadosEntidades code, which the listing resolves into descreveAction from the Codigo column,
    /// not the Descreve column used for the interest.
    /// </summary>
    public int codDEAcao;
    public string descreveAcao;
    public decimal latitude;
    public decimal longitude;

    public ProspectsAcaoVendas() { }

    /// <summary>
    /// Returns every action of the given prospect in whatever order the database yields, since the
    /// query has no ORDER BY. A prospect with no actions gives an empty list.
    /// </summary>
    public List<ProspectsAcaoVendas> listarProspectsAcaoVendas(int codProspect)
    {
        List<ProspectsAcaoVendas> acoes = new List<ProspectsAcaoVendas>();

        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "SELECT * FROM ProspectsAçãoVendas WHERE CodProspect=@CodProspect";
                    cmd.Connection = conn;
                    cmd.Parameters.AddWithValue("@CodProspect", codProspect);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProspectsAcaoVendas acaovendas = new ProspectsAcaoVendas();
                            acaovendas.codAcaoVendas = Convert.ToInt32(reader["CodAção"]);
                            acaovendas.data = Convert.ToDateTime(Funcoes.DbNull(reader, "Data"));
                            acaovendas.hora = Convert.ToDateTime(Funcoes.DbNull(reader, "Hora"));
                            acaovendas.codProspect = Convert.ToInt32(reader["CodProspect"]);
                            acaovendas.codDEInteresse = Convert.ToInt32(reader["Interesse"]);
                            // Each row costs separate lookups for the interest, vendor, contact
                            // and action descriptions. The two DadosEntidades values are trimmed
                            // and upper-cased, while the names are kept as returned.
                            acaovendas.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + acaovendas.codDEInteresse)).Trim().ToUpper();
                            acaovendas.codVendedor = Convert.ToInt32(reader["Vendedor"]);

                            // A vendor code of zero skips the lookup, so nomeVendedor stays null
                            // in the returned object.
                            if (acaovendas.codVendedor != 0)
                            {
                                acaovendas.nomeVendedor = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + acaovendas.codVendedor));
                            }

                            acaovendas.codContatoProspect = Convert.ToInt32(reader["Contato"]);
                            acaovendas.nomeContato = Convert.ToString(Funcoes.Pesquisa("Nome", "ProspectsContatos", "CodContato=" + acaovendas.codContatoProspect));
                            acaovendas.probabilidadeFechamento = Convert.ToInt32(reader["Probabilidade"]);
                            acaovendas.duracaoAcao = Convert.ToDateTime(Funcoes.DbNull(reader, "Duração"));
                            acaovendas.proximoContato = Convert.ToDateTime(Funcoes.DbNull(reader, "ProxContato"));
                            acaovendas.proximoContatoHora = Convert.ToDateTime(Funcoes.DbNull(reader, "ProxContatoHora"));
                            acaovendas.descricao = reader["Descrição"].ToString();
                            acaovendas.codDEAcao = Convert.ToInt32(reader["Ação"]);
                            acaovendas.descreveAcao = Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodInterno=" + acaovendas.codDEAcao)).Trim().ToUpper();
                            acaovendas.latitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Latitude"));
                            acaovendas.longitude = Convert.ToDecimal(Funcoes.DbNull(reader, "Longitude"));
                            acoes.Add(acaovendas);

                        }
                    }
                }
            }

            return acoes;
        }
        catch (Exception ex)
        {
            // Any failure, including a failed lookup, reaches the caller as a plain Exception
            // whose message is the original message followed by its source. The original exception
            // type and stack trace are not kept.
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Inserts when codAcaoVendas is zero and updates otherwise, returning the action's code in
    /// both cases. After that it syncs Google Calendar when both credential strings are non-empty.
    /// The results of the calendar calls are not checked, so a calendar failure still returns the
    /// code.
    /// </summary>
    public int gravarAcoesVendas(ProspectsAcaoVendas acaoVendas, String usuarioGoogle, String senhaGoogle, int tempoAviso)
    {
        try
        {
            int codAcaoVendas = 0;

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    if (acaoVendas.codAcaoVendas == 0)
                    {
                        codAcaoVendas = 0;
                        cmd.CommandText = "INSERT INTO ProspectsAçãoVendas " +
                        "(Data, Hora, CodProspect, Interesse, Vendedor, Contato, Probabilidade, Duração, ProxContato, ProxContatoHora, Descrição, Ação, Latitude, Longitude) VALUES " +
                        "(@Data, @Hora, @CodProspect, @CodDEInteresse, @CodVendedor, @CodContatoProspect, @ProbabilidadeFechamento, @DuracaoAcao, @ProximoContato, @ProximoContatoHora, @Descricao, @CodDEAcao, @Latitude, @Longitude)";
                    }
                    else
                    {
                        codAcaoVendas = acaoVendas.codAcaoVendas;
                        // The update leaves CodProspect, Latitude and Longitude as they are, which
                        // is why those three parameters are added only on insert below.
                        cmd.CommandText = "UPDATE ProspectsAçãoVendas SET Data=@Data, Hora=@Hora, Interesse=@CodDEInteresse, Vendedor=@CodVendedor, Contato=@CodContatoProspect, Probabilidade=@ProbabilidadeFechamento, Duração=@DuracaoAcao, ProxContato=@ProximoContato, ProxContatoHora=@ProximoContatoHora, Descrição=@Descricao, Ação=@CodDEAcao WHERE CodAção=@CodAcaoVendas";
                        cmd.Parameters.AddWithValue("@CodAcaoVendas", acaoVendas.codAcaoVendas);
                    }

                    cmd.Connection = conn;
                    // Incoming values are converted to server local time before storing.
                    // DateTime.ToLocalTime treats a value of unspecified kind as UTC.
                    cmd.Parameters.Add("@Data", SqlDbType.DateTime).Value = acaoVendas.data.ToLocalTime();
                    cmd.Parameters.Add("@Hora", SqlDbType.DateTime).Value = acaoVendas.hora.ToLocalTime();

                    if (acaoVendas.codAcaoVendas == 0)
                    {
                        cmd.Parameters.Add("@CodProspect", SqlDbType.Int).Value = acaoVendas.codProspect;
                        cmd.Parameters.Add("@Latitude", SqlDbType.Real).Value = acaoVendas.latitude;
                        cmd.Parameters.Add("@Longitude", SqlDbType.Real).Value = acaoVendas.longitude;
                    }

                    cmd.Parameters.Add("@CodDEInteresse", SqlDbType.Int).Value = acaoVendas.codDEInteresse;
                    cmd.Parameters.Add("@CodVendedor", SqlDbType.Int).Value = acaoVendas.codVendedor;
                    cmd.Parameters.Add("@CodContatoProspect", SqlDbType.Int).Value = acaoVendas.codContatoProspect;
                    cmd.Parameters.Add("@ProbabilidadeFechamento", SqlDbType.Int).Value = acaoVendas.probabilidadeFechamento;

                    // Keeps only the local time of day and pins it to the base date. A duration
                    // whose local time is 01:30:00 is stored as 01:30:00 on that date. A value not
                    // after the base date is stored as the base date itself.
                    if (acaoVendas.duracaoAcao > new DateTime(1899, 12, 30, 0, 0, 0))
                    {
                        DateTime duracaoAcao = new DateTime(1899, 12, 30, acaoVendas.duracaoAcao.ToLocalTime().Hour, acaoVendas.duracaoAcao.ToLocalTime().Minute, acaoVendas.duracaoAcao.ToLocalTime().Second);
                        cmd.Parameters.Add("@DuracaoAcao", SqlDbType.DateTime).Value = duracaoAcao;
                    }
                    else
                        cmd.Parameters.Add("@DuracaoAcao", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, 0, 0, 0);

                    // The next contact keeps only its local calendar day, with the time set to
                    // midnight. A value on or before the cutoff is stored as the base date, and
                    // the calendar check below also treats such a value as having no next contact.
                    if (acaoVendas.proximoContato > new DateTime(1900, 1, 1))
                    {
                        DateTime proximoContato = new DateTime(acaoVendas.proximoContato.ToLocalTime().Year, acaoVendas.proximoContato.ToLocalTime().Month, acaoVendas.proximoContato.ToLocalTime().Day, 0, 0, 0);
                        cmd.Parameters.Add("@ProximoContato", SqlDbType.DateTime).Value = proximoContato;
                    }
                    else
                        cmd.Parameters.Add("@ProximoContato", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, 0, 0, 0);

                    // Same time-of-day handling as the duration: a local time of 14:45:10 becomes
                    // 14:45:10 on the base date.
                    if (acaoVendas.proximoContatoHora > new DateTime(1899, 12, 30, 0, 0, 0))
                    {
                        DateTime proximoContatoHora = new DateTime(1899, 12, 30, acaoVendas.proximoContatoHora.ToLocalTime().Hour, acaoVendas.proximoContatoHora.ToLocalTime().Minute, acaoVendas.proximoContatoHora.ToLocalTime().Second);
                        cmd.Parameters.Add("@ProximoContatoHora", SqlDbType.DateTime).Value = proximoContatoHora;
                    }
                    else
                        cmd.Parameters.Add("@ProximoContatoHora", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, 0, 0, 0);

                    // descricao must not be null here, because Trim on a null string throws and
                    // the error is then rewrapped below.
                    cmd.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = acaoVendas.descricao.Trim();
                    cmd.Parameters.Add("@CodDEAcao", SqlDbType.Int).Value = acaoVendas.codDEAcao;
                    cmd.ExecuteNonQuery();
                }
            }

            // After an insert, the new key is taken as the highest CodAção for this prospect. This
            // relies on the insert having produced the largest code for that prospect.
            if (codAcaoVendas == 0)
            {
                codAcaoVendas = Convert.ToInt32(Funcoes.Pesquisa("MAX(CodAção)", "ProspectsAçãoVendas", "CodProspect=" + acaoVendas.codProspect));
            }

            if (usuarioGoogle != "" && senhaGoogle != "")
            {
                // Deleting the old event first means an edited action replaces its calendar entry
                // instead of adding a second one. For a new action, the search simply finds
                // nothing to delete.
                excluiEventoGoogle(usuarioGoogle, senhaGoogle, codAcaoVendas.ToString());
            }

            //Verifica se está sendo cadastrado próximo contato, se está gera agenda para Google Calendar caso os campos não estejam em branco
            if (acaoVendas.proximoContato > new DateTime(1900, 1, 1) && acaoVendas.proximoContatoHora > new DateTime(1899, 12, 30, 0, 0, 0) && (usuarioGoogle != "" && senhaGoogle != ""))
            {
                // The event title is the prospect's name, and its location is the address followed
                // by a comma and the house number.
                String titulo = Funcoes.Pesquisa("Nome", "Prospects", "CodProspect=" + acaoVendas.codProspect).ToString();
                String local = Funcoes.Pesquisa("Endereço", "Prospects", "CodProspect=" + acaoVendas.codProspect).ToString();
                local += ", " + Funcoes.Pesquisa("NumCasa", "Prospects", "CodProspect=" + acaoVendas.codProspect).ToString();
                // The event start joins the local day of proximoContato with the local time of
                // proximoContatoHora, so a next-contact time of 09:30:00 starts the event at
                // 09:30:00 on that day.
                DateTime data = new DateTime(acaoVendas.proximoContato.ToLocalTime().Year, acaoVendas.proximoContato.ToLocalTime().Month, acaoVendas.proximoContato.ToLocalTime().Day, acaoVendas.proximoContatoHora.ToLocalTime().Hour, acaoVendas.proximoContatoHora.ToLocalTime().Minute, acaoVendas.proximoContatoHora.ToLocalTime().Second);
                gravaEventoGoogle(usuarioGoogle, senhaGoogle, codAcaoVendas.ToString(), titulo, local, data, tempoAviso);
            }

            return codAcaoVendas;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Deletes the row by code and returns true whether or not a row matched. The calendar event is
    /// removed only afterwards, so a database error stops the method before the calendar is
    /// touched.
    /// </summary>
    public Boolean excluirAcaoVenda(int codAcao, String usuarioGoogle, String senhaGoogle)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "DELETE FROM ProspectsAçãoVendas WHERE CodAção=@CodAcao";
                    cmd.Connection = conn;
                    cmd.Parameters.AddWithValue("@CodAcao", codAcao);
                    cmd.ExecuteNonQuery();
                }
            }

            //Exclui o evento do Google Calendar caso usuário cadastrado
            if (usuarioGoogle != "" && senhaGoogle != "")
            {
                excluiEventoGoogle(usuarioGoogle, senhaGoogle, codAcao.ToString());
            }

            return true;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Creates one event lasting one hour from data, with a single alert reminder set tempoAviso
    /// minutes ahead. The action code goes in the event content so that excluiEventoGoogle can find
    /// the event later. Any exception, including a failed sign-in, returns false instead of
    /// propagating.
    /// </summary>
    public bool gravaEventoGoogle(string usuario, string senha, string codAcao, string titulo, string local, DateTime data, int tempoAviso)
    {
        try
        {
            Service service = new Service("cl", "companyName-appName-1");
            service.setUserCredentials(usuario, senha);

            EventEntry entry = new EventEntry();

            //Define o titulo do evento           
            entry.Title.Text = titulo;

            //Define a descrição do evento
            entry.Content.Content = codAcao;

            //Define a localidade do evento
            Where eventLocation = new Where();
            eventLocation.ValueString = local;
            entry.Locations.Add(eventLocation);

            //Define o horário do evento   
            When eventTime = new When(data, data.AddHours(1));
            entry.Times.Add(eventTime);

            //URI do Google
            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/private/full");

            //Administra os alertas dos eventos
            Reminder reminder = new Reminder();
            reminder.Minutes = tempoAviso;
            reminder.Method = Reminder.ReminderMethod.alert;
            entry.Reminders.Add(reminder);

            //Insere o evento a URI
            service.Insert(postUri, entry);

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Scans the entries returned by one query of the default private feed and deletes the first
    /// whose content equals the action code, then stops. It returns true even when nothing matches,
    /// and returns false on any exception.
    /// </summary>
    public bool excluiEventoGoogle(string usuario, string senha, string codAcao)
    {
        try
        {
            Service service = new Service("cl", "companyName-appName-1");
            service.setUserCredentials(usuario, senha);

            Uri postUri = new Uri("https://www.google.com/calendar/feeds/default/private/full");

            FeedQuery query = new FeedQuery();
            query.Uri = postUri;

            foreach (AtomEntry entry in service.Query(query).Entries)
            {
                if (codAcao.Equals(entry.Content.Content))
                {
                    entry.Delete();
                    break;
                }
            }
            return true;

        }
        catch (Exception ex)
        {
            return false;
        }
    }
}
