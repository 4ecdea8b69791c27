/*
 * Builds supervisor dashboards from the SQL database. It lists field technicians, which are client
 * rows of type 'Z', and for a supervisor's technicians it counts service orders that were
 * attended, closed and open, split by whether they met the due date. The SQL fragments at the top
 * are pasted into both the counting query in listaAtividadesTecnicos and the detail query in
 * listaOSs, so counts and lists share the same conditions and the same date parameters.
 * listaAtividadesTecnicos first works out the period from the D/S/M code, then runs one aggregated
 * query, then calls listaOSs six times for each technician row. Each of the four methods logs a
 * failure and rethrows it as a plain Exception.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebApiServiceMobile.Models.V2
{
    public class Supervisor
    {
        public static string filtroAtendimento = " osa.TipoAtendimento IS NULL AND osa.Data BETWEEN @dataInicial AND @dataFinal";
        /// <summary>
        /// An order counts as closed when its closing date is in the period and either its status
        /// is B or F, or MobileEncerrada is 1 whatever the status.
        /// </summary>
        public static string filtroFechadas = " os.DataFechamento BETWEEN @dataInicial AND @dataFinal AND (os.status IN ('B','F') OR os.MobileEncerrada =1)";
        /// <summary>
        /// On time means closed strictly before DataEntrega. An order closed exactly at DataEntrega
        /// matches neither this filter nor the late one, so the two can add up to less than the
        /// closed count.
        /// </summary>
        public static string filtroFechadasDentro = " os.DataFechamento < os.DataEntrega AND os.DataFechamento BETWEEN @dataInicial AND @dataFinal AND (os.status IN ('B','F') OR os.MobileEncerrada =1)";
        public static string filtroFechadasFora = " os.DataFechamento > os.DataEntrega AND os.DataFechamento BETWEEN @dataInicial AND @dataFinal AND (os.status IN ('B','F') OR os.MobileEncerrada =1)";
        /// <summary>
        /// Open orders are those with status A and MobileEncerrada not equal to 1, where a null
        /// flag counts as 0. These filters compare with the server clock through GetDate() and
        /// ignore the period, so they reflect the moment of the query. A due date equal to that
        /// moment falls in neither open filter.
        /// </summary>
        public static string filtroAbertasDentro = " os.DataEntrega > GetDate() AND os.Status = 'A' AND ISNULL(os.MobileEncerrada,0) <>1";
        public static string filtroAbertasFora = " os.DataEntrega < GetDate() AND os.Status = 'A' AND ISNULL(os.MobileEncerrada,0) <>1";
        /// <summary>
        /// Category codes passed as tipo to listaOSs to pick which fragment filters the order list.
        /// The values only need to stay distinct and match the switch cases.
        /// </summary>
        public const int OSS_ATENDIDAS = 1;
        public const int OSS_FECHADAS_DENTRO = 3;
        public const int OSS_FECHADAS = 2;
        public const int OSS_FECHADAS_FORA = 4;
        public const int OSS_ABERTAS_DENTRO = 5;
        public const int OSS_ABERTAS_FORA = 6;
        /// <summary>
        /// Period codes for listaAtividadesTecnicos: D is today and S is the current week. Any
        /// other value, not just M, falls through to the current month.
        /// </summary>
        public struct Filtros
        {
            public static string DIARIO = "D";
            public static string SEMANAL = "S";
            public static string MENSAL = "M";
        }

        /// <summary>
        /// One technician's row in the dashboard. Each counter pairs the count from the aggregated
        /// query with the orders that listaOSs returns for the same category.
        /// </summary>
        public struct AtividadesTecnicos
        {
            public int codTecnico;
            public String nomeTecnico;
            public ContadorOSs numOSsAtendidas;
            public ContadorOSs numOSsFechadas;
            public ContadorOSs numOSsFechadasDentroPrazo;
            public ContadorOSs numOSsFechadasForaPrazo;
            public ContadorOSs numOSsAbertasDentroPrazo;
            public ContadorOSs numOSsAbertasForaPrazo;
            
        }
        /// <summary>
        /// Identifies one order by its Ordem number and its Planílha, as read by listaOSs.
        /// </summary>
        public struct OSs
        {
            public int numOS;
            public int planilha;
        }

        /// <summary>
        /// quantidade comes from a SQL COUNT, while oss comes from a separate DISTINCT query, so
        /// nothing forces the two to agree. For example, attended orders are counted by distinct
        /// Planílha but listed by distinct Ordem and Planílha pairs.
        /// </summary>
        public struct ContadorOSs
        {
            public int quantidade;
            public List<OSs> oss;
        }

        /// <summary>
        /// Carries the period that was actually used, so the caller can show which range the counts
        /// cover.
        /// </summary>
        public struct StatusTecnicos
        {
            public List<AtividadesTecnicos> atividadesTecnicos;
            public DateTime dataInicial;
            public DateTime dataFinal;
        }

        public struct OSsSupervisor
        {
            public List<OsOrdemServico> ordemServicos;
            public List<Tecnico> tecnicos;
        }

        /// <summary>
        /// Searches active technicians (Tipo 'Z', Inativo 0). A trailing '*' asks for an exact code
        /// match on the text before it: "123*" binds "123" and compares it with CodCliente cast to
        /// text. Without the star the value is matched as a substring of the code or the name, so
        /// "12" finds code 4123 or any name containing 12. Null or empty input adds no condition
        /// and returns every active technician.
        /// </summary>
        public static List<Tecnico> ListaTecnicos(string filterValue)
        {
            string strFilter = string.Empty;
            string filterParam = null;
            if (!string.IsNullOrEmpty(filterValue))
            {
                if (filterValue[filterValue.Length - 1].Equals('*'))
                {
                    // Casting to VARCHAR(30) lets the text parameter be compared with the numeric
                    // code.
                    strFilter = " AND (Cast(CodCliente AS VARCHAR(30)) = @Filtro)";
                    filterParam = filterValue.Substring(0, filterValue.Length - 1);
                }
                else
                {
                    strFilter = @" AND ((Cast(CodCliente AS VARCHAR(30)) LIKE '%' + @Filtro + '%') OR (Nome LIKE '%' + @Filtro + '%'))";
                    filterParam = filterValue;
                }
            }

            List<Tecnico> lstTecnicos = new List<Tecnico>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Only the fixed fragment is formatted into the text. The user's value
                        // reaches the database as the @Filtro parameter, which is added only when
                        // a fragment uses it.
                        cmd.CommandText = string.Format(@"SELECT CodCliente, Nome FROM Clientes WHERE Tipo = 'Z' AND Inativo = 0 {0}", strFilter);
                        if (filterParam != null)
                        {
                            cmd.Parameters.AddWithValue("@Filtro", filterParam);
                        }
                        cmd.Connection = conn;
                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                Tecnico tecnico = new Tecnico();

                                tecnico.codCliente = Convert.ToInt32(Funcoes.DbNull(rd, "CodCliente"));
                                tecnico.nome = Convert.ToString(Funcoes.DbNull(rd, "Nome"));

                                lstTecnicos.Add(tecnico);
                            }
                        }
                    }
                }
                return lstTecnicos;
            }
            catch (Exception ex)
            {
                // The original exception is logged with the method and class names, then replaced
                // by a new Exception carrying its message and source. The caller therefore does
                // not get the original exception type or stack trace.
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        /// <summary>
        /// Lists technicians whose Gecom is the supervisor, or is any code linked to the supervisor
        /// in TécnicosVinculados; only direct links are followed. Unlike ListaTecnicos it does not
        /// filter on Inativo. It also reads CodigoSigma into idTecnicoMonitoramento, and the
        /// results are ordered by name.
        /// </summary>
        public static List<Tecnico> ListaTecnicosPorGetec(int codSupervisor)
        {
            List<Tecnico> lista = new List<Tecnico>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"SELECT DISTINCT 
                                                               CodigoSigma, 
                                                               CodCliente, 
                                                               Nome 
                                                             FROM Clientes 
                                                             WHERE Tipo = 'Z' 
                                                             AND (Gecom = @Supervisor OR Gecom IN (SELECT Vinculado FROM TécnicosVinculados WHERE Técnico = @Supervisor))
                                                             ORDER BY Nome", conn))
                    {
                        cmd.Parameters.AddWithValue("@Supervisor", codSupervisor);
                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                var tecnico = new Tecnico();

                                tecnico.codCliente = Convert.ToInt32(Funcoes.DbNull(rd, "CodCliente"));
                                tecnico.nome = Convert.ToString(Funcoes.DbNull(rd, "Nome"));
                                tecnico.idTecnicoMonitoramento = Convert.ToInt32(Funcoes.DbNull(rd, "CodigoSigma"));

                                lista.Add(tecnico);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Builds the dashboard for one supervisor and unit. It picks the period from filtro, then
        /// counts six order categories for each technician under that supervisor and unit,
        /// optionally limited to the codes in tecnicos. For each returned row it fetches the
        /// matching orders through listaOSs. An empty tecnicos list means no limit; a null list
        /// throws when Count is read and goes through the catch.
        /// </summary>
        public static Supervisor.StatusTecnicos listaAtividadesTecnicos(int codSupervisor, int unidade, string filtro, List<int> tecnicos)
        {
            Supervisor.StatusTecnicos statusTecnicos = new StatusTecnicos();
            List<AtividadesTecnicos> atividadesTecnicos = new List<AtividadesTecnicos>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The six subqueries are correlated on the technician and receive the
                        // shared fragments by position {0} to {5}. @Filtro here is not a bound
                        // parameter but a marker that is later replaced with the technician list.
                        string strSql = string.Format(@"SELECT c.CodCliente, c.Nome, 
					                                            (SELECT COUNT(DISTINCT  osa.Planílha)
					                                            FROM OSAtendimentos osa  WHERE osa.Técnico = c.codCliente  AND {0})  AS OSsAtendidadas,

					                                            (SELECT COUNT(os.CodInterno) FROM OSS os WHERE os.Técnico = c.codCliente
						                                            AND {1})  AS OSsFechadas,

					                                            (SELECT COUNT(os.CodInterno) FROM OSS os  WHERE os.Técnico = c.codCliente
							                                            AND {2}) AS OSsFechadasDentroPrazo,

					                                            (SELECT COUNT(os.CodInterno) FROM OSS os  WHERE os.Técnico = c.codCliente
							                                            AND {3}) AS OSsFechadasForaPrazo,

					                                            (SELECT COUNT(os.Ordem) FROM OSS os WHERE os.Técnico = c.codCliente
							                                            AND {4})  AS OSsAbertasDentroPrazo,

					                                            (SELECT COUNT(os.Ordem) FROM OSS os WHERE os.Técnico = c.codCliente
							                                           AND {5})  AS OSsAbertasForaPrazo
				                                            FROM Clientes c
				                                            WHERE c.Tipo = 'Z' AND c.Gecom=@Supervisor
					                                            AND c.Unidade= @Unidade @Filtro
				                                            GROUP BY c.CodCliente, c.Nome", filtroAtendimento, filtroFechadas, filtroFechadasDentro, filtroFechadasFora, filtroAbertasDentro, filtroAbertasFora);
                        cmd.Connection = conn;

                        DateTime dataInicial = default(DateTime);
                        DateTime dataFinal = default(DateTime);

                        // The current culture's first day of the week drives the weekly start
                        // date, so the same request can give different weeks on servers with
                        // different regional settings.
                        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;

                        var dataAtual = DateTime.Now;

                        var primeiroDiaMes = new DateTime(dataAtual.Year, dataAtual.Month, 1);
                        DateTime ultimoDiaMes;

                        // Week start is today minus the weekday number plus the culture's
                        // FirstDayOfWeek, taken modulo 7. For a Wednesday under a Monday-first culture that is
                        // today - 3 + 1, the Monday before. Under a Sunday-first culture it is
                        // today - 3 + 0, the Sunday before. On a Sunday under a Monday-first
                        // culture it gives the Monday six days before.
                        dataInicial = filtro == Filtros.DIARIO ? DateTime.Today : filtro == Filtros.SEMANAL ? dataAtual.AddDays(-(((int)DateTime.Today.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7)).Date : primeiroDiaMes;

                        // The end of the period is the last instant of the chosen span. Daily is
                        // tomorrow minus one tick. Monthly is the first of next month minus one
                        // second, for example 31 January 23:59:59. Weekly always treats Sunday as
                        // day 0: on a Wednesday, today - 3 + 6 is Saturday, and adding one day
                        // then subtracting one tick gives Saturday 23:59:59.9999999, whatever
                        // culture was used for the start.
                        ultimoDiaMes = filtro == Filtros.DIARIO ? DateTime.Today.AddDays(1).AddTicks(-1) : filtro == Filtros.SEMANAL ? DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek + 6).AddDays(1).AddTicks(-1) : primeiroDiaMes.AddMonths(1).AddSeconds(-1);

                        dataFinal = ultimoDiaMes;

                        // The technician codes are ints, so they are written straight into the SQL
                        // text: [5, 8] becomes " AND c.CodCliente IN(5 , 8)". An empty list leaves
                        // the string empty, so the marker is replaced by nothing.
                        string filtroTecnicos = "";
                        if (tecnicos.Count > 0)
                        {
                            filtroTecnicos += " AND c.CodCliente IN(";

                            int posicao = 0;
                            foreach (int tecnico in tecnicos)
                            {
                                filtroTecnicos += tecnico;

                                // The position in the loop decides whether this item closes the
                                // list, so duplicated codes are simply repeated inside it.
                                var index = ++posicao;

                                if (index == tecnicos.Count)
                                {
                                    filtroTecnicos += ")";
                                }
                                else
                                {
                                    filtroTecnicos += " , ";
                                }
                            }
                        }

                        // This must run after strSql is complete and before CommandText is set;
                        // otherwise the text @Filtro would stay in the SQL with no value bound for
                        // it.
                        strSql = strSql.Replace("@Filtro", filtroTecnicos);

                        cmd.CommandText = strSql;
                        cmd.Parameters.AddWithValue("@Supervisor", codSupervisor);
                        cmd.Parameters.AddWithValue("@DataInicial", dataInicial);
                        cmd.Parameters.AddWithValue("@DataFinal", dataFinal);
                        cmd.Parameters.AddWithValue("@Unidade", unidade);
                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                AtividadesTecnicos atividadesTecnico = new AtividadesTecnicos();

                                atividadesTecnico.codTecnico = Convert.ToInt32(Funcoes.DbNull(rd, "CodCliente"));
                                atividadesTecnico.nomeTecnico = Convert.ToString(Funcoes.DbNull(rd, "Nome"));

                                // Each listaOSs call opens its own connection, so it can run while
                                // this reader still holds the outer one. That means six extra
                                // queries per technician row, all with the same period.
                                atividadesTecnico.numOSsAtendidas = new ContadorOSs
                                {
                                    quantidade = Convert.ToInt32(Funcoes.DbNull(rd, "OSsAtendidadas")),
                                    oss = listaOSs(dataInicial, dataFinal, atividadesTecnico.codTecnico, OSS_ATENDIDAS)
                                };
                                atividadesTecnico.numOSsFechadas = new ContadorOSs
                                {
                                    quantidade = Convert.ToInt32(Funcoes.DbNull(rd, "OSsFechadas")),
                                    oss = listaOSs(dataInicial, dataFinal, atividadesTecnico.codTecnico, OSS_FECHADAS)
                                };
                                atividadesTecnico.numOSsFechadasDentroPrazo = new ContadorOSs
                                {
                                    quantidade = Convert.ToInt32(Funcoes.DbNull(rd, "OSsFechadasDentroPrazo")),
                                    oss = listaOSs(dataInicial, dataFinal, atividadesTecnico.codTecnico, OSS_FECHADAS_DENTRO)
                                };
                                atividadesTecnico.numOSsFechadasForaPrazo = new ContadorOSs
                                {
                                    quantidade = Convert.ToInt32(Funcoes.DbNull(rd, "OSsFechadasForaPrazo")),
                                    oss = listaOSs(dataInicial, dataFinal, atividadesTecnico.codTecnico, OSS_FECHADAS_FORA)
                                };
                                atividadesTecnico.numOSsAbertasDentroPrazo = new ContadorOSs
                                {
                                    quantidade = Convert.ToInt32(Funcoes.DbNull(rd, "OSsAbertasDentroPrazo")),
                                    oss = listaOSs(dataInicial, dataFinal, atividadesTecnico.codTecnico, OSS_ABERTAS_DENTRO)
                                };
                                atividadesTecnico.numOSsAbertasForaPrazo = new ContadorOSs
                                {
                                    quantidade = Convert.ToInt32(Funcoes.DbNull(rd, "OSsAbertasForaPrazo")),
                                    oss = listaOSs(dataInicial, dataFinal, atividadesTecnico.codTecnico, OSS_ABERTAS_FORA)
                                };
                                atividadesTecnicos.Add(atividadesTecnico);
                            }
                        }
                        // The period is stored even when no technician matched; in that case
                        // atividadesTecnicos is an empty list.
                        statusTecnicos.atividadesTecnicos = atividadesTecnicos;
                        statusTecnicos.dataInicial = dataInicial;
                        statusTecnicos.dataFinal = dataFinal;
                    }
                }
                return statusTecnicos;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }

        }

        /// <summary>
        /// Returns the distinct (Ordem, Planílha) pairs of one technician for the category given by
        /// tipo, reusing the same fragments as the counting query. For OSS_ATENDIDAS the period is
        /// applied through a join to OSAtendimentos on sheet and technician; the other categories
        /// append their fragment after the technician condition. The open-order categories ignore
        /// the dates even though the dates are bound.
        /// </summary>
        public static List<OSs> listaOSs(DateTime dataInicial, DateTime dataFinal, int codtecnico, int tipo)
        {
            List<OSs> lista = new List<OSs>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        string strSql = "SELECT DISTINCT os.Ordem, os.Planílha FROM OSs os";

                        string filtroPadrao = " WHERE os.Técnico = @Tecnico";

                        // A tipo that matches no case adds nothing, so the query has no WHERE
                        // clause and returns the orders of every technician.
                        switch (tipo)
                        {
                            case OSS_ATENDIDAS:
                                // The join must come before the WHERE, so filtroPadrao is placed
                                // last here.
                                strSql += string.Format(" INNER JOIN OSAtendimentos osa ON(osa.Planílha = os.Planílha  AND osa.Técnico = os.Técnico AND {0})  {1} ", filtroAtendimento, filtroPadrao);

                                break;
                            case OSS_FECHADAS:
                                strSql += string.Format(@"{0} AND {1}", filtroPadrao, filtroFechadas);
                                break;
                            case OSS_FECHADAS_DENTRO:
                                strSql += string.Format(@"{0} AND {1}", filtroPadrao, filtroFechadasDentro);
                                break;
                            case OSS_FECHADAS_FORA:
                                strSql += string.Format(@"{0} AND {1}", filtroPadrao, filtroFechadasFora);
                                break;
                            case OSS_ABERTAS_DENTRO:
                                strSql += string.Format(@"{0} AND {1}", filtroPadrao, filtroAbertasDentro);
                                break;
                            case OSS_ABERTAS_FORA:
                                strSql += string.Format(@"{0} AND {1}", filtroPadrao, filtroAbertasFora);
                                break;
                        }

                        cmd.Connection = conn;
                        cmd.CommandText = strSql;
                        cmd.Parameters.AddWithValue("@Tecnico", codtecnico);
                        cmd.Parameters.AddWithValue("@DataInicial", dataInicial);
                        cmd.Parameters.AddWithValue("@DataFinal", dataFinal);
                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                OSs os = new OSs();

                                os.numOS = Convert.ToInt32(Funcoes.DbNull(rd, "Ordem"));
                                os.planilha = Convert.ToInt32(Funcoes.DbNull(rd, "Planílha"));

                                lista.Add(os);
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

    }
}
