/*
 * Loads the current day's active agenda entries for one user from the Agenda table and turns each
 * row into a CalendarioAllManager. ObterEventos opens its own connection from
 * Funcoes.ConnString(false). It filters by the web server's current date, by user and by Status
 * 'A', and sorts by Hora. Each single-letter activity code is replaced by its description through
 * ObterDescricaoTipoAtividade. Any failure is logged under the method and class name and then
 * rethrown to the caller.
 */
using WebApiServiceMobile.Handlers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace WebApiServiceMobile.Models.All_Manager
{
    /// <summary>
    /// One agenda entry as sent to the mobile client: DataHora is parsed into a DateTime, while
    /// Duracao and DataFim stay as hh:mi:ss text.
    /// </summary>
    public class CalendarioAllManager
    {
        public int CodAtividade { get; set; }
        public string Atividade { get; set; }
        public DateTime DataHora { get; set; }
        public string Duracao { get; set; }

        public string Empresa { get; set; }
        public string Contato { get; set; }
        public string Status { get; set; }
        public string Detalhes { get; set; }
        public int CodContato { get; set; }
        public string DataFim { get; set; }
        public string Local { get; set; }
        public string Usuario { get; set; }
        public string Telefone { get; set; }


        /// <summary>
        /// Returns an empty list when the user has no active entries for the day. The day comes
        /// from DateTime.Now on the web server, not from the database clock.
        /// </summary>
        public static List<CalendarioAllManager> ObterEventos(string usuario)
        {
            try
            {
                var _result = new List<CalendarioAllManager>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // Style 23 gives yyyy-mm-dd and style 114 gives hh:mi:ss:mmm, so VARCHAR(8)
                    // keeps hh:mi:ss. DataHora therefore arrives as "yyyy-mm-dd hh:mi:ss" text,
                    // which Convert.ToDateTime parses below. The WHERE compares Data in the same
                    // style 23 text against @Data.
                    using (var cmd = new SqlCommand(@"SELECT
	                                                            CodAtividade,
	                                                            Atividade,
	                                                            (CONVERT(VARCHAR(10), Data, 23) + ' ' + CONVERT(VARCHAR(8), Hora, 114)) AS DataHora,
	                                                            CONVERT(VARCHAR(8), Duração, 114) AS Duracao,
	                                                            Usuário,
	                                                            Empresa,
	                                                            Contato,
	                                                            Telefone,
	                                                            Status,
	                                                            Detalhes,
	                                                            CodContato,
	                                                            CONVERT(VARCHAR(8), Fim, 114) AS Fim,
	                                                            CodCancelamento,
	                                                            Local,
	                                                            UsuárioCadastro,
                                                                Telefone
                                                            FROM Agenda
	                                                            WHERE CONVERT(VARCHAR(10), Data, 23) = @Data AND
	                                                            Usuário = @Usuario AND
	                                                            Status = 'A'
                                                            ORDER BY Hora ASC", conn))
                    {
                        // The date string is sent as text and then compared against the
                        // varchar conversion of Data.
                        cmd.Parameters.Add("@Data", System.Data.SqlDbType.VarChar).Value = DateTime.Now.ToString("yyyy-MM-dd");
                        cmd.Parameters.Add("@Usuario", System.Data.SqlDbType.VarChar).Value = usuario;

                        using (var rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                // Columns are read by name, so renaming an alias in the SELECT
                                // (DataHora, Duracao, Fim) needs the same change here. Usuario
                                // comes from the accented Usuário column.
                                _result.Add(new CalendarioAllManager
                                {
                                    CodAtividade = Convert.ToInt32(Funcoes.DbNull(rd, "CodAtividade")),
                                    Atividade = ObterDescricaoTipoAtividade( Convert.ToString(Funcoes.DbNull(rd, "Atividade"))),
                                    DataHora = Convert.ToDateTime(Funcoes.DbNull(rd, "DataHora")),
                                    Duracao = Convert.ToString(Funcoes.DbNull(rd, "Duracao")),
                                    Empresa = Convert.ToString(Funcoes.DbNull(rd, "Empresa")),
                                    Contato = Convert.ToString(Funcoes.DbNull(rd, "Contato")),
                                    Status = Convert.ToString(Funcoes.DbNull(rd, "Status")),
                                    Detalhes = Convert.ToString(Funcoes.DbNull(rd, "Detalhes")),
                                    CodContato = Convert.ToInt32(Funcoes.DbNull(rd, "CodContato")),
                                    DataFim = Convert.ToString(Funcoes.DbNull(rd, "Fim")),
                                    Local = Convert.ToString(Funcoes.DbNull(rd, "Local")),
                                    Usuario = Convert.ToString(Funcoes.DbNull(rd, "Usuário")),
                                    Telefone = Convert.ToString(Funcoes.DbNull(rd, "Telefone")),
                                });
                            }
                        }
                    }
                }

                return _result;
            }
            catch (Exception e)
            {
                // The error is logged with the current method name and declaring type name before
                // it propagates, so callers still see the failure.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Maps A to "Atividade", T to "Telefonema" and R to "Reunião". Any other code, including
        /// null, falls to the default and yields an empty string.
        /// </summary>
        private static string ObterDescricaoTipoAtividade(string tipo)
        {
            switch (tipo)
            {
                case "A":
                    return "Atividade";
                case "T":
                    return "Telefonema";
                case "R":
                    return "Reunião";
                default:
                    return string.Empty;
            }
        }
    }
}
