/*
 * Reads, saves and deletes a prospect's sales actions in the ProspectsAçãoVendas table, and keeps
 * a linked agenda entry for each action's next contact. Each method opens its own connection, runs
 * parameterised SQL, and maps rows onto fresh AcaoDeVenda objects, filling descriptive text
 * through per-row Funcoes.Pesquisa lookups keyed by the stored codes. Saving first writes the
 * agenda entry when a next-contact date is set, puts the returned activity code back on the
 * action, and then inserts or updates the action row with it. Deleting removes the row and then
 * the linked agenda entry. Every method logs a failure and rethrows it as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// One sales action on a prospect, also used as the service object whose methods load, save and
    /// delete such actions.
    /// </summary>
    public class AcaoDeVenda
    {
        #region Atributos
        /// <summary>
        /// Key of the row (CodAção); 0 means not yet saved, which makes gravarAcoesVendas insert
        /// instead of update.
        /// </summary>
        public int codAcaoVendas;
        /// <summary>
        /// Code of the linked agenda activity; a value of 0 or less is written to the database as
        /// NULL.
        /// </summary>
        public int codAtividade;
        public int codProspect;
        public int codDEInteresse;
        public int codVendedor;
        public int codContatoProspect;
        public int probabilidadeFechamento;
        public int codDEAcao;
        /// <summary>
        /// After listarAcaoVendas this holds the row's date combined with its time; after
        /// listarAcaoVendasById it holds the stored Data column as is.
        /// </summary>
        public DateTime data;
        public DateTime hora;
        /// <summary>
        /// Only the time of day is stored, on the base date; a value not later than the base date
        /// at midnight is saved as that midnight.
        /// </summary>
        public DateTime duracaoAcao;
        /// <summary>
        /// A value later than the base date makes gravarAcoesVendas create or update the agenda
        /// entry before saving the row.
        /// </summary>
        public DateTime proximoContato;
        public DateTime proximoContatoHora;
        public string descreveInteresse;
        public string nomeVendedor;
        public string nomeContato;
        public string descricao;
        public string descreveAcao;
        /// <summary>
        /// Written only when a new row is inserted; updates leave the stored coordinates unchanged.
        /// </summary>
        public decimal latitude, longitude;
        /// <summary>
        /// Passed to the agenda calls only; it is not a column of the action table, so loaded
        /// actions leave it null.
        /// </summary>
        public string usuario;
        #endregion Atributos

        /// <summary>
        /// Returns at most 20 actions of one prospect, starting after the first paginacao rows in
        /// CodAção order, optionally kept to contacts whose name contains filtro. An empty list
        /// means no rows at or past that offset.
        /// </summary>
        public List<AcaoDeVenda> listarAcaoVendas(int codProspect, int paginacao, string filtro = "")
        {
            List<AcaoDeVenda> vendas = new List<AcaoDeVenda>();
            try
            {
                using (SqlConnection oConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    oConn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // ROW_NUMBER is taken inside the subquery after the WHERE (and the
                        // optional name filter) is applied, so paging counts only matching rows.
                        // The Data column joins the date part (style 120) and the time part (style
                        // 114) of the two columns into one datetime.
                        string query = @"
                            SELECT TOP 20 * 
                            FROM (
                                SELECT 
                                    c.Nome, 
                                    pav.CodAção, 
                                    CAST((CONVERT(VARCHAR(10), pav.Data, 120) + ' ' + CONVERT(VARCHAR(12), pav.Hora, 114)) AS datetime) as Data,
                                    pav.Hora, 
                                    pav.CodProspect, 
                                    pav.Interesse, 
                                    pav.Vendedor, 
                                    pav.Contato, 
                                    pav.Probabilidade, 
                                    pav.Duração, 
                                    pav.ProxContato, 
                                    pav.ProxContatoHora, 
                                    pav.Descrição, 
                                    pav.Ação, 
                                    pav.Latitude,
                                    pav.Longitude, 
                                    pav.codAtividade,
                                    ROW_NUMBER() OVER (ORDER BY CodAção ASC) AS r_n_n
                                FROM ProspectsAçãoVendas pav 
                                JOIN ProspectsContatos c on pav.Contato = c.codContato 
                                WHERE pav.CodProspect = @CodProspect ";

                        // The filter clause is added only when filtro is non-empty, and the
                        // matching parameter below is added under the same test; the two must stay
                        // in step or the query fails with an undeclared @filtro.
                        if (filtro != "" && filtro != null)
                        {
                            // The collation makes the match ignore both case and accents.
                            query += " AND c.Nome LIKE @filtro COLLATE Latin1_General_CI_AI ";
                        }

                        // Rows numbered from paginacao + 1 onward are kept, and TOP 20 cuts the
                        // page; with paginacao = 20 the page holds rows 21 to 40, and with
                        // paginacao = 0 rows 1 to 20.
                        query += @"
                            ) AS xx
                            WHERE r_n_n >= (@paginacao + 1)
                            ORDER BY r_n_n";

                        cmd.CommandText = query;
                        cmd.Connection = oConn;

                        cmd.Parameters.AddWithValue("@CodProspect", codProspect);
                        cmd.Parameters.AddWithValue("@paginacao", paginacao);

                        if (filtro != "" && filtro != null)
                        {
                            // The trimmed filter is wrapped in % on both sides, so "ana" matches
                            // any contact name containing "ana".
                            cmd.Parameters.Add("@filtro", SqlDbType.NVarChar).Value = "%" + filtro.Trim() + "%";
                        }

                        using (SqlDataReader oReader = cmd.ExecuteReader())
                        {
                            while (oReader.Read())
                            {
                                AcaoDeVenda acaoVenda = new AcaoDeVenda();

                                acaoVenda.codAcaoVendas = Convert.ToInt32(oReader["CodAção"]);
                                acaoVenda.data = Convert.ToDateTime(Funcoes.DbNull(oReader, "Data"));
                                acaoVenda.hora = Convert.ToDateTime(Funcoes.DbNull(oReader, "Hora"));
                                acaoVenda.codProspect = Convert.ToInt32(oReader["CodProspect"]);
                                acaoVenda.codDEInteresse = Convert.ToInt32(oReader["Interesse"]);
                                // Each row runs its own lookups for the interest text, seller
                                // name, contact name and action text, so a page of 20 rows makes
                                // up to 80 more queries.
                                acaoVenda.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + acaoVenda.codDEInteresse, false)).Trim().ToUpper();
                                acaoVenda.codVendedor = Convert.ToInt32(oReader["Vendedor"]);
                                // The seller name is looked up only for a non-zero seller code;
                                // otherwise nomeVendedor stays null.
                                if (acaoVenda.codVendedor != 0)
                                {
                                    acaoVenda.nomeVendedor = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + acaoVenda.codVendedor, false));
                                }
                                acaoVenda.codContatoProspect = Convert.ToInt32(oReader["Contato"]);
                                acaoVenda.nomeContato = Convert.ToString(Funcoes.Pesquisa("Nome", "ProspectsContatos", "CodContato=" + acaoVenda.codContatoProspect, false));
                                acaoVenda.probabilidadeFechamento = Convert.ToInt32(oReader["Probabilidade"]);
                                acaoVenda.duracaoAcao = Convert.ToDateTime(Funcoes.DbNull(oReader, "Duração"));
                                acaoVenda.proximoContato = Convert.ToDateTime(Funcoes.DbNull(oReader, "ProxContato"));
                                acaoVenda.proximoContatoHora = Convert.ToDateTime(Funcoes.DbNull(oReader, "ProxContatoHora"));
                                acaoVenda.descricao = oReader["Descrição"].ToString();
                                acaoVenda.codDEAcao = Convert.ToInt32(oReader["Ação"]);
                                // Unlike the interest text, which reads the Descreve column, the
                                // action text reads the Codigo column; both are trimmed and
                                // upper-cased.
                                acaoVenda.descreveAcao = Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodInterno=" + acaoVenda.codDEAcao, false)).Trim().ToUpper();
                                acaoVenda.latitude = Convert.ToDecimal(Funcoes.DbNull(oReader, "Latitude"));
                                acaoVenda.longitude = Convert.ToDecimal(Funcoes.DbNull(oReader, "Longitude"));
                                // codAtividade may be NULL in the table and is read through
                                // Funcoes.DbNull before conversion.
                                acaoVenda.codAtividade = Convert.ToInt32(Funcoes.DbNull(oReader, "codAtividade"));

                                vendas.Add(acaoVenda);
                            }
                        }
                    }
                }
                return vendas;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("listarAcaoVendas", string.Format("{0}", ex.Message), "AcaoDeVenda");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads one action by prospect and action code with the same field mapping as
        /// listarAcaoVendas. Data here is the stored Data column, not joined with Hora.
        /// </summary>
        public AcaoDeVenda listarAcaoVendasById(int codProspect, int codAcao)
        {
            // When no row matches, this object is returned unfilled, so codAcaoVendas is 0 and the
            // strings are null; callers can test that key to detect "not found".
            AcaoDeVenda acaoVenda = new AcaoDeVenda();

            try
            {
                using (SqlConnection oConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    oConn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        string query = @"SELECT c.Nome, pav.CodAção, pav.Data, pav.Hora, pav.CodProspect, pav.Interesse, pav.Vendedor, pav.Contato, pav.Probabilidade, pav.Duração, pav.ProxContato, pav.ProxContatoHora, pav.Descrição, pav.Ação, pav.Latitude, pav.Longitude, pav.codAtividade 
                                       FROM ProspectsAçãoVendas pav 
                                       JOIN ProspectsContatos c on pav.Contato = c.codContato 
                                       WHERE pav.CodProspect = @CodProspect AND pav.CodAção = @codAcao";

                        cmd.CommandText = query;
                        cmd.Connection = oConn;

                        cmd.Parameters.AddWithValue("@CodProspect", codProspect);
                        cmd.Parameters.AddWithValue("@codAcao", codAcao);

                        using (SqlDataReader oReader = cmd.ExecuteReader())
                        {
                            // If more than one row came back, the last row's values would remain.
                            while (oReader.Read())
                            {
                                acaoVenda.codAcaoVendas = Convert.ToInt32(oReader["CodAção"]);
                                acaoVenda.data = Convert.ToDateTime(Funcoes.DbNull(oReader, "Data"));
                                acaoVenda.hora = Convert.ToDateTime(Funcoes.DbNull(oReader, "Hora"));
                                acaoVenda.codProspect = Convert.ToInt32(oReader["CodProspect"]);
                                acaoVenda.codDEInteresse = Convert.ToInt32(oReader["Interesse"]);
                                acaoVenda.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + acaoVenda.codDEInteresse, false)).Trim().ToUpper();
                                acaoVenda.codVendedor = Convert.ToInt32(oReader["Vendedor"]);
                                if (acaoVenda.codVendedor != 0)
                                {
                                    acaoVenda.nomeVendedor = Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", "CodCliente=" + acaoVenda.codVendedor, false));
                                }
                                acaoVenda.codContatoProspect = Convert.ToInt32(oReader["Contato"]);
                                acaoVenda.nomeContato = Convert.ToString(Funcoes.Pesquisa("Nome", "ProspectsContatos", "CodContato=" + acaoVenda.codContatoProspect, false));
                                acaoVenda.probabilidadeFechamento = Convert.ToInt32(oReader["Probabilidade"]);
                                acaoVenda.duracaoAcao = Convert.ToDateTime(Funcoes.DbNull(oReader, "Duração"));
                                acaoVenda.proximoContato = Convert.ToDateTime(Funcoes.DbNull(oReader, "ProxContato"));
                                acaoVenda.proximoContatoHora = Convert.ToDateTime(Funcoes.DbNull(oReader, "ProxContatoHora"));
                                acaoVenda.descricao = oReader["Descrição"].ToString();
                                acaoVenda.codDEAcao = Convert.ToInt32(oReader["Ação"]);
                                acaoVenda.descreveAcao = Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodInterno=" + acaoVenda.codDEAcao, false)).Trim().ToUpper();
                                acaoVenda.latitude = Convert.ToDecimal(Funcoes.DbNull(oReader, "Latitude"));
                                acaoVenda.longitude = Convert.ToDecimal(Funcoes.DbNull(oReader, "Longitude"));
                                acaoVenda.codAtividade = Convert.ToInt32(Funcoes.DbNull(oReader, "codAtividade"));
                            }
                        }
                    }
                }
                return acaoVenda;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("listarAcaoVendasById", string.Format("{0}", ex.Message), "AcaoDeVenda");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Saves an action and returns its key: the given key on update, or the key found after
        /// insert. When a next-contact date is set, the agenda entry is written first and its
        /// activity code is put back on acaoVendas before the row is saved, so the caller's object
        /// is changed.
        /// </summary>
        public int gravarAcoesVendas(AcaoDeVenda acaoVendas)
        {
            try
            {
                int codAcao = 0;

                // The agenda entry is made only for a next-contact date later than the base date
                // at midnight; an unset date, which sits at or before it, skips this block.
                if (acaoVendas.proximoContato > new DateTime(1899, 12, 30))
                {
                    // The prospect's name, phone and full address fill the agenda entry's company,
                    // phone and place.
                    var prospects = new Prospect().ListarProspectsById(acaoVendas.codProspect);
                    List<Agenda> agendamentos = new List<Agenda>();
                    Agenda agendamento = new Agenda();

                    // Passing an existing activity code lets gravaAgendamento work on that entry;
                    // with 0 or less the code is left at its default.
                    if (acaoVendas.codAtividade > 0)
                    {
                        agendamento.codAtividade = acaoVendas.codAtividade;
                    }

                    agendamento.atividade = "A";
                    // The agenda date is the next-contact day at midnight, and its time is the
                    // next-contact time on the base date; for example a time of 14:30:00 on any
                    // day becomes 14:30:00 on the base date.
                    agendamento.data = new DateTime(acaoVendas.proximoContato.Year, acaoVendas.proximoContato.Month, acaoVendas.proximoContato.Day, 0, 0, 0);
                    agendamento.hora = new DateTime(1899, 12, 30, acaoVendas.proximoContatoHora.Hour, acaoVendas.proximoContatoHora.Minute, acaoVendas.proximoContatoHora.Second);
                    // The duration is fixed at half an hour, while fim below copies the start
                    // time, so start and end match.
                    agendamento.duracao = "00:30:00";
                    agendamento.usuario = acaoVendas.usuario;
                    agendamento.empresa = prospects.nome;
                    agendamento.contato = acaoVendas.nomeContato;
                    agendamento.telefone = prospects.fone;
                    agendamento.status = "A";
                    agendamento.detalhes = "Data de retorno da ação de venda";
                    agendamento.codContato = acaoVendas.codContatoProspect;
                    agendamento.fim = new DateTime(1899, 12, 30, agendamento.hora.Hour, agendamento.hora.Minute, agendamento.hora.Second);

                    agendamento.local = prospects.enderecoCompleto;

                    agendamentos = agendamento.gravaAgendamento(agendamento, acaoVendas.usuario, acaoVendas.codContatoProspect, true);

                    // Only the first returned agenda entry is read; its activity code is what the
                    // action row stores below.
                    acaoVendas.codAtividade = agendamentos[0].codAtividade;
                }

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        // A key of 0 means insert; any other key updates that row, and
                        // CodProspect, Latitude and Longitude are then not changed.
                        if (acaoVendas.codAcaoVendas == 0)
                        {
                            codAcao = 0;
                            command.CommandText = @"INSERT INTO ProspectsAçãoVendas 
                                                (Data, Hora, CodProspect, Interesse, Vendedor, Contato, Probabilidade, 
                                                Duração, ProxContato, ProxContatoHora, Descrição, Ação, Latitude, Longitude, codAtividade) 
                                                VALUES 
                                                (@Data, @Hora, @CodProspect, @CodDEInteresse, @CodVendedor, @CodContatoProspect, @ProbabilidadeFechamento, 
                                                @DuracaoAcao, @ProximoContato, @ProximoContatoHora, @Descricao, @CodDEAcao, @Latitude, @Longitude, @codAtividade)";
                        }
                        else
                        {
                            codAcao = acaoVendas.codAcaoVendas;
                            command.CommandText = @"UPDATE ProspectsAçãoVendas SET 
                                                Data=@Data, Hora=@Hora, Interesse=@CodDEInteresse, Vendedor=@CodVendedor, 
                                                Contato=@CodContatoProspect, Probabilidade=@ProbabilidadeFechamento, 
                                                Duração=@DuracaoAcao, ProxContato=@ProximoContato, ProxContatoHora=@ProximoContatoHora, Descrição=@Descricao, Ação=@CodDEAcao, codAtividade = @codAtividade 
                                                WHERE CodAção=@CodAcaoVendas";
                            command.Parameters.AddWithValue("@CodAcaoVendas", acaoVendas.codAcaoVendas);
                        }

                        command.Connection = connection;

                        command.Parameters.Add("@Data", SqlDbType.DateTime).Value = acaoVendas.data;
                        command.Parameters.Add("@Hora", SqlDbType.DateTime).Value = acaoVendas.hora;
                        // Here codAtividade already holds any code set by the agenda step above; 0
                        // or less is stored as NULL.
                        if (acaoVendas.codAtividade > 0)
                        {
                            command.Parameters.Add("@codAtividade", SqlDbType.Int).Value = acaoVendas.codAtividade;
                        }
                        else
                        {
                            command.Parameters.Add("@codAtividade", SqlDbType.Int).Value = DBNull.Value;
                        }
                        // These three parameters exist only in the INSERT text, so they are added
                        // only on insert.
                        if (acaoVendas.codAcaoVendas == 0)
                        {
                            command.Parameters.Add("@CodProspect", SqlDbType.Int).Value = acaoVendas.codProspect;
                            command.Parameters.Add("@Latitude", SqlDbType.Real).Value = acaoVendas.latitude;
                            command.Parameters.Add("@Longitude", SqlDbType.Real).Value = acaoVendas.longitude;
                        }
                        command.Parameters.Add("@CodDEInteresse", SqlDbType.Int).Value = acaoVendas.codDEInteresse;
                        command.Parameters.Add("@CodVendedor", SqlDbType.Int).Value = acaoVendas.codVendedor;
                        command.Parameters.Add("@CodContatoProspect", SqlDbType.Int).Value = acaoVendas.codContatoProspect;
                        command.Parameters.Add("@ProbabilidadeFechamento", SqlDbType.Int).Value = acaoVendas.probabilidadeFechamento;

                        // Only the time of day of the duration is kept, on the base date; for
                        // example a duration of 01:15:00 is saved as 01:15:00 on the base date.
                        // Anything not later than the base date at midnight is saved as that
                        // midnight.
                        if (acaoVendas.duracaoAcao > new DateTime(1899, 12, 30, 0, 0, 0))
                        {
                            DateTime bras_duracaoAcao = new DateTime(1899, 12, 30, acaoVendas.duracaoAcao.Hour, acaoVendas.duracaoAcao.Minute, acaoVendas.duracaoAcao.Second);
                            command.Parameters.Add("@DuracaoAcao", SqlDbType.DateTime).Value = bras_duracaoAcao;
                        }
                        else
                        {
                            command.Parameters.Add("@DuracaoAcao", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, 0, 0, 0);
                        }

                        // This cut-off is one the next-contact date must pass to be stored; values
                        // at or before it are stored as the base date at midnight.
                        if (acaoVendas.proximoContato > new DateTime(1900, 1, 1))
                        {
                            // The day is kept as given, as the agenda entry above keeps it, at
                            // 00:00:00.
                            DateTime bras_proximoContato = new DateTime(acaoVendas.proximoContato.Year, acaoVendas.proximoContato.Month, acaoVendas.proximoContato.Day, 0, 0, 0);
                            command.Parameters.Add("@ProximoContato", SqlDbType.DateTime).Value = bras_proximoContato;
                        }
                        else
                        {
                            command.Parameters.Add("@ProximoContato", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, 0, 0, 0);
                        }

                        // A time not later than midnight of the base date is stored as that
                        // midnight.
                        if (acaoVendas.proximoContatoHora > new DateTime(1899, 12, 30, 0, 0, 0))
                        {
                            // The next-contact time is kept as given, as the agenda entry's time,
                            // and its date is replaced with the base date.
                            DateTime bras_proximoHora = new DateTime(1899, 12, 30, acaoVendas.proximoContatoHora.Hour, acaoVendas.proximoContatoHora.Minute, acaoVendas.proximoContatoHora.Second);
                            command.Parameters.Add("@ProximoContatoHora", SqlDbType.DateTime).Value = bras_proximoHora;
                        }
                        else
                        {
                            command.Parameters.Add("@ProximoContatoHora", SqlDbType.DateTime).Value = new DateTime(1899, 12, 30, 0, 0, 0);
                        }

                        // A null description makes Trim throw, and the error goes to the catch
                        // below.
                        command.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = acaoVendas.descricao.Trim();
                        command.Parameters.Add("@CodDEAcao", SqlDbType.Int).Value = acaoVendas.codDEAcao;
                        command.ExecuteNonQuery();
                    }
                }
                // After an insert the new key is read back as the highest CodAção of this
                // prospect; for example, if the prospect's keys are 7 and 12 after the insert, 12
                // is returned.
                if (codAcao == 0)
                {
                    codAcao = Convert.ToInt32(Funcoes.Pesquisa("MAX(CodAção)", "ProspectsAçãoVendas", "CodProspect=" + acaoVendas.codProspect, false));
                }

                return codAcao;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("gravarAcoesVendas", string.Format("{0}", ex.Message), "AcaoDeVenda");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Deletes an action by its key, then the linked agenda entry if it has one. It returns
        /// true on success; failures throw, so false is never returned.
        /// </summary>
        public bool excluirAcaoVenda (AcaoDeVenda acaoDeVenda)
        {
            try
            {
                using (SqlConnection oConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    oConn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The delete is matched on CodAção alone, whatever codProspect the object
                        // holds.
                        cmd.CommandText = "DELETE FROM ProspectsAçãoVendas WHERE CodAção=@CodAcao";
                        cmd.Connection = oConn;
                        cmd.Parameters.AddWithValue("@CodAcao", acaoDeVenda.codAcaoVendas);
                        cmd.ExecuteNonQuery();
                    }
                }

                // The agenda entry is removed only for a positive activity code, and only after
                // the row is gone; the two deletions are separate, so a failure here leaves the
                // row already deleted.
                if (acaoDeVenda.codAtividade > 0)
                {
                    Agenda agenda = new Agenda();
                    agenda.codAtividade = acaoDeVenda.codAtividade;
                    // A null user is passed as an empty string; the prospect code goes along with
                    // the agenda object that carries the activity code.
                    new Agenda().excluiAgendamento(agenda, (acaoDeVenda.usuario == null)?"" : acaoDeVenda.usuario, acaoDeVenda.codProspect);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("excluirAcaoVenda", string.Format("{0}", ex.Message), "AcaoDeVenda");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
    }
}
