/*
 * Reads and writes the OS routing data: lookup lists for the routing screen, the filtered list of
 * open OSs for one technician, and routes in RoteirizacaoOS with their OS links in OSsRotas. Every
 * method that touches the database opens its own SqlConnection from Funcoes.ConnString(false), so
 * calls share nothing but the database. Route creation runs GravarNovaRoteirizacaoOS and then
 * GravarOSRota, and deletes the new route if linking fails. CancelarRota and EncerrarRota first
 * unlink pending OSs through RemoveVinculoOSsRota. Linking an OS, or dropping it through those
 * paths or a route status change, appends a timestamped line to its EventosOS text.
 */
using dto = WebApiServiceMobile.Models.V2.HorusModels;

using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using MyApp;

using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2.HorusModels;
using WebApiServiceMobile.Models.V2;
using System.Web.Http;
using System.Net;
using System.Net.Http;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Holds no fields, so no state survives between calls; every result comes from the arguments
    /// and the database.
    /// </summary>
    public class HorusRoteirizacao
    {
        /// <summary>
        /// Lists the supervisors of a unit. A Clientes row counts as a supervisor when another
        /// Clientes row names its code in gecom, and the GROUP BY folds a supervisor with several
        /// technicians into one row. Only the supervisor side is filtered (active, same unit). The
        /// technician side has no Tipo or Inativo test, so any client pointing at it is enough.
        /// </summary>
        public static List<SupervisorTecnico> ListaSupervisorTecnico(int codUnidade)
        {
            try
            {
                List<SupervisorTecnico> listaSupervisores = new List<SupervisorTecnico>();

                // One connection per call, disposed at the end of the using block even when the
                // query throws.
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.CommandText = @"
                            SELECT 
                                sup.CodCliente, sup.Nome, sup.unidade 
                            FROM Clientes tec 
                            INNER JOIN Clientes sup ON (sup.codCliente = tec.gecom)
                            WHERE 
                                Isnull(sup.Inativo,0)=0 
                                AND sup.Unidade= @CodUnidade 
                            GROUP BY sup.codCliente, sup.Nome, sup.unidade                                             
                            ORDER BY sup.Nome";

                        // The unit code is bound as a typed Int parameter, not written into the
                        // text. A unit with no active supervisors gives an empty list, not an
                        // error.
                        cmd.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = codUnidade;

                        // Rows are read straight from the open reader. The AppExtensions helpers
                        // turn each column into an int or a string, and the name falls back to an
                        // empty string.
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var sup = new SupervisorTecnico();
                                sup.codCliente = AppExtensions.DefaultInt(dr["CodCliente"]);
                                sup.codUnidade = AppExtensions.DefaultInt(dr["unidade"]);
                                sup.nome = AppExtensions.DefaultString(dr["Nome"], "");
                                listaSupervisores.Add(sup);
                            }
                        }
                    }
                }

                return listaSupervisores;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message is the original message, a dash
                // and its Source. The original exception is not attached as InnerException, so its
                // type and stack trace are not passed on. The same pattern recurs in most listing
                // methods below.
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        /// <summary>
        /// Lists the active clients of type 'Z' in the unit as technicians, ordered by name. Each
        /// one carries its supervisor code (gecom, the column ListaSupervisorTecnico joins on), an
        /// address and coordinates.
        /// </summary>
        public static List<Tecnico> ListaTecnicos(int codUnidade)
        {
            try
            {
                List<Tecnico> listaTecnicos = new List<Tecnico>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The address is built with SQL '+'. Under SQL Server's default null
                        // handling, one NULL part such as NumCasa makes the whole endereco NULL
                        // rather than a partial text. Latitude and longitude are read as strings,
                        // not numbers.
                        cmd.CommandText = @"SELECT gecom, CodCliente, Nome, (Endereço + ', ' + NumCasa+', '+ Cidade + ' - '+ Estado) as endereco, latitude, longitude FROM Clientes
                                            where Isnull(Inativo,0)=0 AND Unidade= @CodUnidade AND Tipo = 'Z' ORDER BY Nome";

                        cmd.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = codUnidade;

                        // The connection is set after the text and parameters; it only has to be
                        // in place before ExecuteReader.
                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            // DataTable.Load reads every row and closes the reader, so all rows
                            // are in memory before mapping starts.
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                var cliente = new Tecnico();
                                cliente.codCliente = AppExtensions.DefaultInt(dr["CodCliente"]);
                                cliente.codSupervisor = AppExtensions.DefaultInt(dr["gecom"]);
                                cliente.nome = AppExtensions.DefaultString(dr["Nome"], "");
                                cliente.endereco = AppExtensions.DefaultString(dr["endereco"], "");
                                cliente.latitude = AppExtensions.DefaultString(dr["latitude"], "");
                                cliente.longitude = AppExtensions.DefaultString(dr["longitude"], "");

                                listaTecnicos.Add(cliente);
                            }
                        }
                    }
                }

                return listaTecnicos;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Lists OS modalities: the trimmed rows of DadosEntidades with CodEntidade 52, ordered by
        /// trimmed description. The trimmed Codigo goes into tipo, which is the value
        /// AdicionaFiltros later compares against OSs.Tipo. No unit filter applies here.
        /// </summary>
        public static List<ModalidadeOs> ListaModalidadeOs()
        {
            try
            {
                List<ModalidadeOs> listaModalidade = new List<ModalidadeOs>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "SELECT RTRIM(Codigo) AS Codigo, RTRIM(Descreve) AS Descreve FROM DadosEntidades WHERE (CodEntidade = 52) ORDER BY RTRIM(Descreve)";

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                var modalidade = new ModalidadeOs();
                                // RTRIM in the query already removed trailing spaces, so a padded
                                // code comes back in the same form as the modality values sent
                                // back in a filter.
                                modalidade.tipo = AppExtensions.DefaultString(dr["Codigo"], "");
                                modalidade.descricao = AppExtensions.DefaultString(dr["Descreve"], "");

                                listaModalidade.Add(modalidade);
                            }
                        }
                    }
                }

                return listaModalidade;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        /// <summary>
        /// Lists the defects of a unit from EntidadesSigma rows with Entidade 'D'. DISTINCT works
        /// on the pair of code and description, so one code with two descriptions yields two
        /// entries. codSigma is what AdicionaFiltros matches against OSs.IDDefeitoSigma.
        /// </summary>
        public static List<DefeitoOS> ListaDefeitosOS(int codUnidade)
        {
            try
            {
                List<DefeitoOS> listaDefeitosOs = new List<DefeitoOS>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "Select Distinct CodSigma, DescricaoSigma From EntidadesSigma Where Entidade = 'D' And Unidade = @CodUnidade Order By DescricaoSigma";

                        cmd.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = codUnidade;

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                var defeitoOs = new DefeitoOS();
                                defeitoOs.codSigma = AppExtensions.DefaultInt(dr["CodSigma"]);
                                defeitoOs.descricao = AppExtensions.DefaultString(dr["DescricaoSigma"], "");

                                listaDefeitosOs.Add(defeitoOs);
                            }
                        }
                    }
                }

                return listaDefeitosOs;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the open OSs of one technician that match the filter. It first loads the
        /// technicians in service today and the OS codes already linked to any open route. It then
        /// runs the OS query built by AdicionaFiltros and sets osEmAtendimento,
        /// possuiRotasAnteriores and osComCoordsInvalida on each OS. filtroOSs.tecnicoSelecionado
        /// and defeitosOs must be set, and the modalidade, cidades, bairros, empresasAberturas and
        /// atividades lists must be non-null, because each is read without a null check.
        /// </summary>
        public static List<OSs> ListaOSsFiltro(FiltroOSs filtroOSs)
        {
            try
            {
                List<OSs> listaOSs = new List<OSs>();
                // Holds only the codes of OSs linked to open routes; in each entry, codInterno is
                // the only field filled.
                List<OSs> listaOssRotas = new List<OSs>();
                // Loaded on its own connection before this one opens. It holds only technicians
                // with a location recorded today; see ListaTecnicosAtendimento.
                List<Pessoa> tecnicosAtendimeto = ListaTecnicosAtendimento();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Only links of routes with status 'A' count. Closed, cancelled or removed
                        // routes do not make an OS count as already routed.
                        cmd.CommandText = @"SELECT os.CodOS FROM  OSsRotas os
                                            INNER JOIN RoteirizacaoOS rota on(os.codRota = rota.codRota)
                                            WHERE rota.status = 'A'";

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                var os = new OSs();
                                os.codInterno = AppExtensions.DefaultInt(dr["CodOS"]);
                                listaOssRotas.Add(os);
                            }
                        }

                        // The base query. When OSs.CodEndereço is set, every address part and both
                        // coordinates come from the linked ClientesEndereços row; otherwise they
                        // come from the client. DataAgenda adds the date and the time in SQL
                        // datetime arithmetic, where the added integer 2 counts as days. An OS is
                        // kept when it is open or pending, not closed on mobile, and the first
                        // DorbevioStartup row for its sheet, if any, is not 'C' or 'T'. With no
                        // such row, ISNULL gives '' and the OS stays. TOP 1 has no ORDER BY, so
                        // with several rows any one may be used.
                        string sql =
                            @"SELECT(Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Endereço Else ce.Endereço End + ', ' +
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.NumCasa Else ce.NumCasa End +', '+
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Cidade Else ce.Cidade End + ' - '+
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Estado Else ce.Estado End) as endereco,
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Longitude Else ce.Longitude End as Longitude,
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Latitude Else ce.Latitude End as Latitude,
                                    cli.Contato1, cli.Nome,
                                    OSs.CodInterno, OSs.Ordem, OSs.Técnico, OSs.dataAbertura, OSs.dataEntrega, (OSs.DataAgenda + OSs.HoraAgenda) + 2 AS DataAgenda, OSs.Tipo, OSs.Prioridade, OSs.IDDefeitoSigma, OSs.Observações,  OSs.Status, OSs.MobileEncerrada
                                    FROM OSs 
                                    INNER JOIN Clientes cli ON (OSs.Cliente = cli.CodCLiente)
                                    LEFT JOIN ClientesEndereços ce ON (ce.CodInterno = OSs.CodEndereço)
                                    WHERE (OSs.Status='A' OR OSs.Status='P') AND ISNULL(OSs.MobileEncerrada,0)=0 AND ISNULL((SELECT Top 1 Status FROM DorbevioStartup WHERE PlanílhaOS=OSs.Planílha),'') NOT IN ('C','T')
                                    AND OSs.Técnico = @tecnico ";

                        // The base text ends in a space, so each AND clause appended by
                        // AdicionaFiltros joins cleanly after the technician condition.
                        cmd.CommandText = AdicionaFiltros(filtroOSs, sql);

                        // Every fixed parameter is added whether or not AdicionaFiltros put it in
                        // the text. SQL Server accepts parameters the statement never references,
                        // so the text and this list need not match one to one.
                        cmd.Parameters.Add("@tecnico", SqlDbType.Int).Value = filtroOSs.tecnicoSelecionado.codCliente;
                        cmd.Parameters.Add("@prioridade", SqlDbType.NVarChar).Value = filtroOSs.prioridade;
                        cmd.Parameters.Add("@defeitoSigma", SqlDbType.Int).Value = filtroOSs.defeitosOs.codSigma;
                        // An empty date string gets 1999-01-01 only so the parameter has a value.
                        // That date is never compared, because AdicionaFiltros adds a range only
                        // when both ends are filled. A non-empty string is parsed with the current
                        // culture, and one that cannot be parsed throws FormatException, which
                        // reaches the catch below.
                        cmd.Parameters.Add("@dataAbertura", SqlDbType.DateTime).Value = filtroOSs.dataAberturaInicio != "" ? Convert.ToDateTime(filtroOSs.dataAberturaInicio) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@dataAberturaFim", SqlDbType.DateTime).Value = filtroOSs.dataAberturaFim != "" ? Convert.ToDateTime(filtroOSs.dataAberturaFim) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@dataFechamento", SqlDbType.DateTime).Value = filtroOSs.dataFechamentoInicio != "" ? Convert.ToDateTime(filtroOSs.dataFechamentoInicio) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@dataFechamentoFim", SqlDbType.DateTime).Value = filtroOSs.dataFechamentoFim != "" ? Convert.ToDateTime(filtroOSs.dataFechamentoFim) : new DateTime(1999, 01, 01);

                        // Adds one parameter per list item, named @modalidade0, @modalidade1 and
                        // so on, which are the names ListaParametros writes into the IN list. The
                        // count here must equal the count used there. Null items become empty
                        // strings.
                        for (int i = 0; i < filtroOSs.modalidade.Count; i++)
                        {
                            cmd.Parameters.Add("@modalidade" + i, SqlDbType.NVarChar).Value = filtroOSs.modalidade[i] ?? string.Empty;
                        }

                        for (int i = 0; i < filtroOSs.cidades.Count; i++)
                        {
                            cmd.Parameters.Add("@cidade" + i, SqlDbType.NVarChar).Value = filtroOSs.cidades[i] ?? string.Empty;
                        }

                        for (int i = 0; i < filtroOSs.bairros.Count; i++)
                        {
                            cmd.Parameters.Add("@bairro" + i, SqlDbType.NVarChar).Value = filtroOSs.bairros[i] ?? string.Empty;
                        }

                        cmd.Connection = conn;
                        // DataTable.Load closed the first reader, so the same command and
                        // connection can run the filtered query.
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                OSs os = new OSs();
                                os.tecnico = new Tecnico();
                                os.codInterno = AppExtensions.DefaultInt(dr["CodInterno"]);
                                os.numOs = AppExtensions.DefaultInt(dr["Ordem"]);
                                os.tecnico.codCliente = AppExtensions.DefaultInt(dr["Técnico"]);
                                os.nomeCliente = AppExtensions.DefaultString(dr["Nome"], "");
                                os.dataAbertura = AppExtensions.DefaultDateTime(dr["dataAbertura"]);
                                os.previsaoFechamento = AppExtensions.DefaultDateTime(dr["dataEntrega"]);
                                os.dataAgendamento = AppExtensions.DefaultDateTime(dr["DataAgenda"]);
                                os.operacao = AppExtensions.DefaultString(dr["Tipo"], "");
                                os.prioridade = AppExtensions.DefaultString(dr["Prioridade"], "");
                                // Maps the stored code to a label: 'A' gives Alta, 'N' gives
                                // Normal, and any other value, including empty, gives Baixa.
                                os.prioridade = os.prioridade == "A" ? "Alta" : os.prioridade == "N" ? "Normal" : "Baixa";
                                os.defeito = AppExtensions.DefaultString(dr["IDDefeitoSigma"], "");
                                os.observacao = AppExtensions.DefaultString(dr["Observações"], "");
                                os.endereco = AppExtensions.DefaultString(dr["endereco"], "");
                                os.contato = AppExtensions.DefaultString(dr["Contato1"], "");
                                // A NULL coordinate takes the fallback "0", which the
                                // invalid-coordinate test below looks for.
                                os.latitude = AppExtensions.DefaultString(dr["Latitude"], "0");
                                os.longitude = AppExtensions.DefaultString(dr["Longitude"], "0");
                                // The OS is in service when some technician's latest notification
                                // points at this OS number (Ordem, not CodInterno) and its type is
                                // not a cancellation or Encerrada. The technician list is searched
                                // linearly for each OS.
                                os.osEmAtendimento = tecnicosAtendimeto.FindIndex(x => x.ultNotificaOS == os.numOs && x.ultNotificaTipo != "Cancelamento" && x.ultNotificaTipo != "Cancelou Atendimento" && !x.ultNotificaTipo.Equals("Encerrada")) > -1;

                                // Marks OSs already linked to an open route, using the codes
                                // collected by the first query.
                                if (listaOssRotas.FindIndex(x => x.codInterno == os.codInterno) > -1)
                                {
                                    os.possuiRotasAnteriores = true;
                                }

                                // Coordinates count as invalid when both are "0" or when either
                                // one lacks a comma. For example "-23,55" passes, while "-23.55"
                                // or "0" is flagged, so a value with a dot decimal is treated as
                                // invalid.
                                if ((os.latitude == "0" && os.longitude == "0") ||
                                    (!os.latitude.Any(x => x == ',') || !os.longitude.Any(x => x == ',')))
                                {
                                    os.osComCoordsInvalida = true;
                                }

                                listaOSs.Add(os);
                            }
                        }
                    }
                }

                return listaOSs;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Doubles every single quote, so d'agua becomes d''agua for use inside a SQL string
        /// literal. A null input returns null through the ?. operator.
        /// </summary>
        private static string EscapaTextoSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        private static string ListaParametros(string prefixo, int quantidade)
        {
            return string.Join(", ", Enumerable.Range(0, quantidade).Select(i => $"@{prefixo}{i}"));
        }

        /// <summary>
        /// Appends the optional conditions to the OS query and returns the new text. It only edits
        /// the text and adds no parameters. Each clause starts with AND, so the base text must
        /// already end in a WHERE condition.
        /// </summary>
        private static string AdicionaFiltros(FiltroOSs filtroOSs, string sql)
        {
            // An empty prioridade means any priority. The comparison uses the raw stored code, not
            // the Alta/Normal/Baixa label.
            if (filtroOSs.prioridade != "")
            {
                sql += @"AND  OSs.Prioridade = @prioridade ";
            }

            // A defect code of 0 means no defect filter.
            if (filtroOSs.defeitosOs.codSigma != 0)
            {
                sql += @"AND  OSs.IDDefeitoSigma = @defeitoSigma ";
            }

            // With filtraDataAgendamento set, the opening date pair is reused as the range for
            // OSs.DataAgenda, and the closing date pair is ignored.
            if (filtroOSs.filtraDataAgendamento)
            {
                // A range is added only when both ends are non-blank; a single filled end adds
                // nothing. BETWEEN is inclusive, and a date parsed without a time means midnight,
                // so an end date matches only records at exactly midnight on that day.
                if (!filtroOSs.dataAberturaInicio.Trim().Equals(string.Empty) && !filtroOSs.dataAberturaFim.Trim().Equals(string.Empty))
                {
                    sql += @"AND ( OSs.DataAgenda between @dataAbertura and @dataAberturaFim) ";
                }
            }
            else
            {
                if (!filtroOSs.dataAberturaInicio.Trim().Equals(string.Empty) && !filtroOSs.dataAberturaFim.Trim().Equals(string.Empty))
                {
                    sql += @"AND ( OSs.DataAbertura between @dataAbertura and @dataAberturaFim) ";
                }

                // The closing range is checked against dataEntrega, the column ListaOSsFiltro maps
                // to previsaoFechamento.
                if (!filtroOSs.dataFechamentoInicio.Trim().Equals(string.Empty) && !filtroOSs.dataFechamentoFim.Trim().Equals(string.Empty))
                {
                    sql += @"AND ( OSs.dataEntrega between @dataFechamento and @dataFechamentoFim) ";
                }
            }

            // Skipped when the first modality is empty, even if later items are filled; the
            // parameters are still bound by the caller.
            if (filtroOSs.modalidade.Count > 0 && filtroOSs.modalidade[0] != "")
            {
                sql += string.Format(@" AND  OSs.Tipo IN ( {0} )", ListaParametros("modalidade", filtroOSs.modalidade.Count));
            }

            if (filtroOSs.empresasAberturas.Count > 0)
            {
                // Company and activity codes are written into the IN list as text joined with
                // commas, not bound as parameters. An empty list adds no clause.
                sql += string.Format(@" AND OSs.Empresa IN ( {0} )", string.Join(",", filtroOSs.empresasAberturas.Select(x => x.codEmpresa)));
            }

            if (filtroOSs.atividades.Count > 0)
            {
                // Activity codes are compared with cli.CodOcupação; these are the codes
                // ListaAtividades returns as codAtividade.
                sql += string.Format(@" AND cli.CodOcupação IN ( {0} )", string.Join(",", filtroOSs.atividades.Select(x => x.codAtividade)));
            }

            // Cities and neighbourhoods are compared with the same address choice the SELECT uses,
            // so an OS with an alternate address is matched on that address, not the client's.
            if (filtroOSs.cidades.Count > 0)
            {
                sql += string.Format(@" AND (Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Cidade Else ce.Cidade End) IN ({0} )", ListaParametros("cidade", filtroOSs.cidades.Count));
            }

            if (filtroOSs.bairros.Count > 0)
            {
                sql += string.Format(@" AND (Case Isnull(OSs.CodEndereço,0) When 0 Then  cli.Bairro Else ce.Bairro End) IN ( {0} )", ListaParametros("bairro", filtroOSs.bairros.Count));
            }

            return sql;
        }

        private static string ObterWhereListagemRotas(FiltroRota filtroRota)
        {
            var criterio = new List<string>();

            // "T" and an empty status both mean every status except 'D', the removed-route status
            // that RemoveRoteirizacaoOs writes.
            if (!string.IsNullOrEmpty(filtroRota.statusRota) && filtroRota.statusRota != "T")
            {
                criterio.Add(" Status = @status ");
            }
            else
            {
                criterio.Add(" Status <> 'D' ");
            }

            // Both ends must be given. The range applies to DataInicio and reuses the
            // @dataAbertura names that the callers bind.
            if (!string.IsNullOrEmpty(filtroRota.dataInicio) && filtroRota.dataFim != "")
            {
                criterio.Add(@"AND (DataInicio between @dataAbertura and @dataAberturaFim) ");
            }

            if (filtroRota.tecnicoSelecionado.codCliente != 0)
            {
                criterio.Add(@"AND CodTecnico = @codTecnico ");
            }

            if (filtroRota.unidade != 0)
            {
                // Routes with no unit stored match any unit filter.
                criterio.Add(@" AND (RoteirizacaoOS.unidade IS NULL OR RoteirizacaoOS.unidade = @unidade) ");
            }

            if (!criterio.Any()) return string.Empty;

            return $"WHERE {string.Join(" ", criterio)}";
        }

        /// <summary>
        /// Counts the routes that match the filter, for paging alongside ListaRotasFiltro. All five
        /// parameters are bound even when the WHERE clause leaves out their terms, and empty dates
        /// get a placeholder value that is never compared.
        /// </summary>
        public static int QuantidadeRotas(FiltroRota filtroRota)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        var query = $@"SELECT 
                                           COUNT(1) AS QuantidadeRota
                                        FROM RoteirizacaoOS 
                                        INNER JOIN Clientes tec ON (tec.codCliente = codTecnico)
                                        {ObterWhereListagemRotas(filtroRota)}";

                        cmd.CommandText = query;

                        cmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = filtroRota.statusRota;
                        cmd.Parameters.Add("@dataAbertura", SqlDbType.DateTime).Value = filtroRota.dataInicio != "" ? Convert.ToDateTime(filtroRota.dataInicio) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@dataAberturaFim", SqlDbType.DateTime).Value = filtroRota.dataFim != "" ? Convert.ToDateTime(filtroRota.dataFim) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@codTecnico", SqlDbType.Int).Value = filtroRota.tecnicoSelecionado.codCliente;
                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = filtroRota.unidade;

                        cmd.Connection = conn;

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // COUNT returns one row even when nothing matches, so that case yields
                            // 0. The return 0 below covers a reader with no row.
                            if(dr.Read())
                                return Convert.ToInt32(Funcoes.DbNull(dr, "QuantidadeRota"));

                            return 0;

                        }
                    }

                }
            }
            catch (Exception ex) 
            {
                // Logs the method and class name with the message, then rethrows the same
                // exception object to the caller.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the routes that match the filter, each with its linked OSs. With numeroPagina -1
        /// the whole result is returned. Otherwise the query is wrapped to return quantidadeItems
        /// rows starting after row numeroPagina, so numeroPagina works as a row offset. For
        /// example, 20 with quantidadeItems 10 returns rows 21 to 30 of the ROW_NUMBER order. A
        /// quantidadeItems of 0 with paging returns nothing.
        /// </summary>
        public static List<Rota> ListaRotasFiltro(FiltroRota filtroRota, int quantidadeItems = 0, int numeroPagina = -1)
        {
            try
            {
                List<Rota> listaRotas = new List<Rota>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // ROW_NUMBER is ordered by STATUS, then CodRota, so the order within one
                        // status is fixed between calls.
                        var query =
                            $@"{(!numeroPagina.Equals(-1) ? $"SELECT TOP {quantidadeItems} * FROM (" : string.Empty)}
                                       SELECT 
                                           CodRota, 
                                           CodTecnico,
	                                       tec.nome,
                                           Descricao,
                                           DataInicio, 
                                           Status,
                                           MontarRota,
                                           CoordsInicio,
                                           CoordsFim,
                                           EnderecoInicio,
                                           EnderecoFim,
                                           ISNULL(RoteirizacaoOS.unidade, 0) as unidade,
	                                    ROW_NUMBER() OVER (ORDER BY STATUS, CodRota) AS r_n_n
                                        FROM RoteirizacaoOS 
                                        INNER JOIN Clientes tec ON (tec.codCliente = codTecnico)
                                        {ObterWhereListagemRotas(filtroRota)} 
                                        {(!numeroPagina.Equals(-1) ? ") AS xx WHERE r_n_n >= (@numeroPagina + 1) ORDER BY r_n_n" : string.Empty)}";

                        // Without paging, the inner SELECT has no ORDER BY, so rows come back in
                        // no guaranteed order; only the paged form orders by r_n_n.
                        cmd.CommandText = query;

                        // These names match those ObterWhereListagemRotas writes; parameters the
                        // text does not reference are accepted.
                        cmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = filtroRota.statusRota;
                        cmd.Parameters.Add("@dataAbertura", SqlDbType.DateTime).Value = filtroRota.dataInicio != "" ? Convert.ToDateTime(filtroRota.dataInicio) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@dataAberturaFim", SqlDbType.DateTime).Value = filtroRota.dataFim != "" ? Convert.ToDateTime(filtroRota.dataFim) : new DateTime(1999, 01, 01);
                        cmd.Parameters.Add("@codTecnico", SqlDbType.Int).Value = filtroRota.tecnicoSelecionado.codCliente;
                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = filtroRota.unidade;

                        // @numeroPagina is bound only when the paging wrapper, which references
                        // it, is in the text.
                        if (!numeroPagina.Equals(-1))
                        {
                            cmd.Parameters.Add("@numeroPagina", SqlDbType.Int).Value = numeroPagina;
                        }

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                var rota = new Rota();
                                rota.codRota = AppExtensions.DefaultInt(dr["CodRota"]);
                                // The technician name is stored both in tecnico.nome and in
                                // nomeTecnico.
                                rota.tecnico = new Tecnico() { codCliente = AppExtensions.DefaultInt(dr["CodTecnico"]), nome = AppExtensions.DefaultString(dr["nome"], "") };
                                rota.nomeTecnico = AppExtensions.DefaultString(dr["nome"], "");
                                rota.descricao = AppExtensions.DefaultString(dr["Descricao"], "");
                                rota.inicioRota = AppExtensions.DefaultDateTime(dr["DataInicio"]);
                                // Status codes map to labels: A is Aberta, F is Encerrada, M is
                                // Encerrada Mobile, and every other value, including 'C', 'D' or
                                // empty, is Cancelada. Callers such as RemoveRoteirizacaoOs
                                // compare against these labels.
                                rota.status = AppExtensions.DefaultString(dr["Status"], "") == "A" ? "Aberta" :
                                              AppExtensions.DefaultString(dr["Status"], "") == "F" ? "Encerrada" : 
                                              AppExtensions.DefaultString(dr["Status"], "") == "M" ? "Encerrada Mobile":
                                              "Cancelada";

                                rota.rotaAPartir = AppExtensions.DefaultString(dr["MontarRota"], "");
                                rota.coordsInicio = AppExtensions.DefaultString(dr["CoordsInicio"], "");
                                rota.coordsFim = AppExtensions.DefaultString(dr["CoordsFim"], "");
                                rota.enderecoInicialDesc = AppExtensions.DefaultString(dr["EnderecoInicio"], "");
                                rota.enderecoFinalDesc = AppExtensions.DefaultString(dr["EnderecoFim"], "");
                                // Starts empty and is filled by the per-route query below.
                                rota.ossRota = new List<OSs>();

                                listaRotas.Add(rota);
                            }

                            // Runs one extra query per route on the same command and connection.
                            // This works because the DataTable already closed the first reader.
                            // Parameters.Clear drops the filter parameters before @codRota is
                            // bound.
                            listaRotas.ForEach(rota =>
                            {
                                // The LEFT JOIN to OSAtendimentos keeps attendances on the OS's
                                // sheet dated on or after the route's start day. An OS with
                                // several such attendances comes back once per attendance, so it
                                // can appear more than once in ossRota.
                                cmd.CommandText = @"SELECT OSs.Ordem, OSAtendimentos.codInterno AS atendimento, OSsRotas.codOS, ISNULL(OSsRotas.status, '') AS status
                                                    FROM OSsRotas 
                                                    INNER JOIN OSs ON (OSsRotas.codOS = OSs.codInterno)  
                                                    INNER JOIN RoteirizacaoOS ON (RoteirizacaoOS.CodRota = OSsRotas.CodRota)
                                                    LEFT JOIN OSAtendimentos ON (OSAtendimentos.Planílha = OSs.planílha AND CAST(OSAtendimentos.Data As DATE) >= CAST(RoteirizacaoOS.DataInicio AS DATE))  
                                                    WHERE OSsRotas.CodRota = @codRota";

                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@codRota", rota.codRota);

                                using (SqlDataReader dr = cmd.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        OSs os = new OSs();
                                        os.codInterno = AppExtensions.DefaultInt(dr["codOS"]);
                                        os.status = AppExtensions.DefaultString(dr["status"], "");
                                        os.numOs = AppExtensions.DefaultInt(dr["Ordem"]);
                                        // In service here means an attendance row was joined (code
                                        // above 0) and the link status is not empty.
                                        os.osEmAtendimento = AppExtensions.DefaultInt(dr["atendimento"]) > 0 && !os.status.Equals(string.Empty);

                                        rota.ossRota.Add(os);
                                    }
                                }
                            });
                        }
                    }
                }

                return listaRotas;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads one route with its counts, technician, OSs, and start and end points. Routes with
        /// status 'D' are treated as absent and raise NotFoundException. The technician and OSs
        /// come from Horus.BuscarTecnico and the HorusModels OrdemServico.BuscarOSsRota, called
        /// while this connection is still open. On an invalid-column error naming CaminhoRota,
        /// DataCadastro or Ordenacao, it runs the routing migrations and calls itself again.
        /// </summary>
        public static RotaV2 BuscarRota(long codigoInterno)
        {
            try
            {
                RotaV2 rota = new RotaV2();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // TotalOSsNaRota counts the links whose OS still exists, through the inner
                        // join to OSs. TotalOSsAtendidas counts links with status 'A' and has no
                        // such join. Both skip routes with status 'D', and a route with no links
                        // gets 0 through ISNULL.
                        string query = @"
                            WITH
                            TotalOSsNaRota As (
                                SELECT Rota.CodRota, Count(1) Total
                                FROM RoteirizacaoOS Rota
                                    INNER JOIN OSsRotas OSR On OSR.CodRota = Rota.CodRota
                                    INNER JOIN OSs On OSs.CodInterno = OSR.CodOS
                                WHERE Rota.Status <> 'D'
                                GROUP BY Rota.CodRota
                            ),
                            TotalOSsAtendidas As (
                                SELECT Rota.CodRota, Count(1) Total
                                FROM RoteirizacaoOS Rota
                                    INNER JOIN OSsRotas OSR On OSR.CodRota = Rota.CodRota
                                WHERE
	                                Rota.Status <> 'D'
	                                AND ISNULL(OSR.Status, '') = 'A'
                                GROUP BY Rota.CodRota
                            )
                            SELECT 
                                RoteirizacaoOS.CodRota, 
                                CodTecnico,
                                CaminhoRota,
	                            tec.nome NomeTecnico,
                                Descricao,
                                DataInicio,
                                MontarRota,
                                EnderecoInicio,
                                CoordsInicio,
                                EnderecoFim,
                                CoordsFim,
                                Status,
                                ISNULL(RoteirizacaoOS.unidade, 0) as Unidade,
                                ISNULL(TotalNaRota.Total, 0) TotalOSs,
                                ISNULL(TotalAtendida.Total, 0) TotalOSsRealizadas
                            FROM RoteirizacaoOS 
                                INNER JOIN Clientes tec ON (tec.codCliente = codTecnico)
                                LEFT JOIN TotalOSsNaRota TotalNaRota ON (TotalNaRota.codRota = RoteirizacaoOS.CodRota)
                                LEFT JOIN TotalOSsAtendidas TotalAtendida On (TotalAtendida.codRota = RoteirizacaoOS.CodRota)
                            WHERE
                                RoteirizacaoOS.CodRota = @CodigoInterno
                                And RoteirizacaoOS.Status <> 'D'
                            ";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@CodigoInterno", codigoInterno);

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            // No row means either an unknown code or a route in status 'D'.
                            if (dt.Rows.Count == 0)
                            {
                                throw new NotFoundException("Nenhuma rota foi encontrada com o código informado");
                            }

                            // One row is expected; if several came back, each would overwrite the
                            // fields and the last one would win.
                            foreach (DataRow dr in dt.Rows)
                            {
                                rota.codigo = AppExtensions.DefaultInt(dr["CodRota"]);
                                rota.codigoTecnico = AppExtensions.DefaultInt(dr["CodTecnico"]);
                                rota.codigoUnidade = AppExtensions.DefaultInt(dr["Unidade"]);
                                rota.nomeTecnico = AppExtensions.DefaultString(dr["NomeTecnico"], string.Empty);
                                rota.descricao = AppExtensions.DefaultString(dr["Descricao"], string.Empty);
                                // A NULL MontarRota defaults to "M".
                                rota.tipoMontagem = AppExtensions.DefaultString(dr["MontarRota"], "M");
                                var status = AppExtensions.DefaultString(dr["Status"], string.Empty);
                                rota.status = status == "A" ? "Aberta" :
                                              status == "F" ? "Encerrada" :
                                              status == "M" ? "Encerrada Mobile" :
                                              "Cancelada";
                                var dataCriacao = AppExtensions.DefaultDateTime(dr["DataInicio"]);
                                // Formatted as dd/MM/yyyy here, while BuscarRotas uses yyyy/MM/dd
                                // and BuscarRotaBasica keeps DefaultString's text, so these three
                                // methods return different date shapes.
                                rota.dataCriacao = dataCriacao.ToString("dd/MM/yyyy");
                                rota.totalOSsRota = AppExtensions.DefaultInt(dr["TotalOSs"]);
                                rota.totalOSsRealizadas = AppExtensions.DefaultInt(dr["TotalOSsRealizadas"]);
                                // Each of these two calls runs its own lookups, so loading one
                                // route costs more than this query alone.
                                rota.tecnico = Horus.BuscarTecnico(rota.codigoTecnico);
                                rota.oss = dto.OrdemServico.BuscarOSsRota(rota.codigo, rota.codigoTecnico);
                                rota.overviewPolyline = AppExtensions.DefaultString(dr["CaminhoRota"]);

                                // Coordinates are stored as "lat, lng" with dot decimals, as
                                // GravarNovaRoteirizacaoOS writes them. The text is split at the
                                // comma, and each part has its dot swapped for a comma before
                                // DefaultDouble parses it: "-23.55, -46.63" gives "-23,55" and "
                                // -46,63". NULL becomes "0,0", giving 0 and 0. A value without a
                                // comma has no second part, so index 1 throws and the error
                                // reaches the catch.
                                rota.pontoInicial = new PontoRota
                                {
                                    endereco = AppExtensions.DefaultString(dr["EnderecoInicio"], "Não informado").ToUpper(),
                                    latitude = AppExtensions.DefaultDouble(AppExtensions.DefaultString(dr["CoordsInicio"], "0,0").Split(',')[0].Replace('.', ','), 0),
                                    longitude = AppExtensions.DefaultDouble(AppExtensions.DefaultString(dr["CoordsInicio"], "0,0").Split(',')[1].Replace('.', ','), 0)
                                };
                                rota.pontoFinal = new PontoRota
                                {
                                    endereco = AppExtensions.DefaultString(dr["EnderecoFim"], "Não informado").ToUpper(),
                                    latitude = AppExtensions.DefaultDouble(AppExtensions.DefaultString(dr["CoordsFim"], "0,0").Split(',')[0].Replace('.', ','), 0),
                                    longitude = AppExtensions.DefaultDouble(AppExtensions.DefaultString(dr["CoordsFim"], "0,0").Split(',')[1].Replace('.', ','), 0)
                                };
                            }
                        }
                    }
                }

                return rota;
            }
            catch (Exception erro)
            {
                // Only an "Invalid column name" error that also names one of these columns
                // triggers the migration and a retry. Every other error, including
                // NotFoundException, is rethrown.
                string[] colunasOpcionais = new[] { "CaminhoRota", "DataCadastro", "Ordenacao" };
                if (erro.Message.Contains("Invalid column name") && colunasOpcionais.Any(coluna => erro.Message.Contains(coluna)))
                {
                    AtualizaBancoScripts.MigrationsRoteirizacaoOSHorus();
                    // The retry calls this method again from the start, with a fresh connection.
                    return BuscarRota(codigoInterno);
                }

                throw erro;
            }
        }

        /// <summary>
        /// Lists routes for a period and a set of units, newest code first. Counts are computed as
        /// in BuscarRota, and the cancellation reason is included. A blank status means every
        /// status except 'D', and a codigoTecnico of 0 or less means any technician. Routes whose
        /// unidade is NULL never match the IN test, unlike in ObterWhereListagemRotas.
        /// </summary>
        public static List<RotaBasicaV2> BuscarRotas(BuscarRotasParams @params)
        {
            try
            {
                var listaRotas = new List<RotaBasicaV2>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        string query = $@"
                            WITH
                            TotalOSsNaRota As (
                                SELECT Rota.CodRota, Count(1) Total
                                FROM RoteirizacaoOS Rota
                                    INNER JOIN OSsRotas OSR On OSR.CodRota = Rota.CodRota
                                    INNER JOIN OSs On OSs.CodInterno = OSR.CodOS
                                WHERE Rota.Status <> 'D'
                                GROUP BY Rota.CodRota
                            ),
                            TotalOSsAtendidas As (
                                SELECT Rota.CodRota, Count(1) Total
                                FROM RoteirizacaoOS Rota
                                    INNER JOIN OSsRotas OSR On OSR.CodRota = Rota.CodRota
                                WHERE
	                                Rota.Status <> 'D'
	                                AND ISNULL(OSR.Status, '') = 'A'
                                GROUP BY Rota.CodRota
                            )
                            SELECT 
                                RoteirizacaoOS.CodRota, 
                                CodTecnico,
	                            tec.nome NomeTecnico,
                                Descricao,
                                DataInicio, 
                                RoteirizacaoOS.Status,
                                RoteirizacaoOS.MotivoCancelamento,
                                ISNULL(RoteirizacaoOS.unidade, 0) as Unidade,
                                ISNULL(TotalNaRota.Total, 0) TotalOSs,
                                ISNULL(TotalAtendida.Total, 0) TotalOSsRealizadas
                            FROM RoteirizacaoOS 
                                INNER JOIN Clientes tec ON (tec.codCliente = codTecnico)
                                LEFT JOIN TotalOSsNaRota TotalNaRota ON (TotalNaRota.codRota = RoteirizacaoOS.CodRota)
                                LEFT JOIN TotalOSsAtendidas TotalAtendida On (TotalAtendida.codRota = RoteirizacaoOS.CodRota)
                            WHERE
                                Status {(string.IsNullOrWhiteSpace(@params.status) ? "<> 'D'" : $"= @Status")}
                                AND DataInicio BETWEEN @DataInicio AND @DataFinal
                                {(@params.codigoTecnico > 0 ? $" AND CodTecnico In (@CodigoTecnico)" : string.Empty)}
                                AND RoteirizacaoOS.unidade In ({string.Join(", ", @params.unidades)})
                            Order By RoteirizacaoOS.CodRota Desc";

                        // Unit codes are joined into the IN list as text. An empty unidades list
                        // produces IN (), which SQL Server rejects as a syntax error.
                        cmd.CommandText = query;

                        if(!string.IsNullOrWhiteSpace(@params.status))
                            cmd.Parameters.AddWithValue("@Status", @params.status);

                        // Funcoes.truncarData is called with true for the start and false for the
                        // end, giving the two bounds of the BETWEEN.
                        cmd.Parameters.AddWithValue("@DataInicio", Funcoes.truncarData(@params.dataInicial, true));
                        cmd.Parameters.AddWithValue("@DataFinal", Funcoes.truncarData(@params.dataFinal, false));
                        // Always bound, although the text references it only when codigoTecnico is
                        // above 0.
                        cmd.Parameters.AddWithValue("@CodigoTecnico", @params.codigoTecnico);

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {
                                var rota = new RotaBasicaV2();
                                rota.codigo = AppExtensions.DefaultInt(dr["CodRota"]);
                                rota.codigoTecnico = AppExtensions.DefaultInt(dr["CodTecnico"]);
                                rota.codigoUnidade = AppExtensions.DefaultInt(dr["Unidade"]);
                                rota.nomeTecnico = AppExtensions.DefaultString(dr["NomeTecnico"], string.Empty);
                                rota.descricao = AppExtensions.DefaultString(dr["Descricao"], string.Empty);
                                rota.status = AppExtensions.DefaultString(dr["Status"], string.Empty) == "A" ? "Aberta" :
                                              AppExtensions.DefaultString(dr["Status"], string.Empty) == "F" ? "Encerrada" : 
                                              AppExtensions.DefaultString(dr["Status"], string.Empty) == "M" ? "Encerrada Mobile" : "Cancelada";
                                // Formatted as yyyy/MM/dd, so the text sorts in date order.
                                rota.dataCriacao = AppExtensions.DefaultDateTime(dr["DataInicio"]).ToString("yyyy/MM/dd");
                                rota.totalOSsRota = AppExtensions.DefaultInt(dr["TotalOSs"]);
                                rota.totalOSsRealizadas = AppExtensions.DefaultInt(dr["TotalOSsRealizadas"]);
                                rota.motivoCancelamento = AppExtensions.DefaultString(dr["MotivoCancelamento"], string.Empty);

                                listaRotas.Add(rota);
                            }
                        }
                    }
                }

                return listaRotas;
            }
            catch (Exception ex) 
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Rethrows the caught exception with its original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Returns one row per pair of open route and pending OS link (link status NULL or empty).
        /// Each row carries its route's totals: the linked OSs that are not cancelled, and of
        /// those, the ones whose link status is 'A'. The GROUP BY folds duplicate links of the same
        /// OS in one route into one row.
        /// </summary>
        public static List<OsRotaAtiva> BuscarRotasAtivas()
        {
            try
            {
                List<OsRotaAtiva> rotasAtivas = new List<OsRotaAtiva>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // The totals count OSs by code through IN, so an OS linked twice to one
                        // route counts once, whereas the CTEs in BuscarRota count link rows.
                        string query = @"
                            SELECT 
   	                            rota.codRota,
	                            ossrotas.CodOS,
                                (Select Count(1) From OSs 
                                Where 
                                    OSs.Status Not In ('C')
                                    And OSs.CodInterno In (Select OSR.CodOs From OSsRotas OSR Where OSR.CodRota = rota.CodRota)
                                ) TotalOSs,
                                (Select Count(1) From OSs 
                                Where 
                                    (OSs.Status Not In ('C'))
                                    And OSs.CodInterno In (Select OSR.CodOs From OSsRotas OSR Where OSR.CodRota = rota.CodRota And ISNULL(OSR.Status, '') = 'A')
                                ) TotalRealizadas
                            FROM RoteirizacaoOS rota
                            INNER JOIN OSsRotas ossrotas On ossrotas.CodRota = rota.CodRota And ISNULL(ossrotas.Status, '') = ''
                            WHERE
                                rota.Status = 'A'
                                Group By rota.codRota, ossrotas.CodOS 
                            ";

                        cmd.CommandText = query;

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {
                                OsRotaAtiva rotaAtiva = new OsRotaAtiva();

                                rotaAtiva.codigoOs = AppExtensions.DefaultInt(dr["CodOS"]);
                                rotaAtiva.codigoRota = AppExtensions.DefaultInt(dr["codRota"]);
                                rotaAtiva.totalOSsRota = AppExtensions.DefaultInt(dr["TotalOSs"]);
                                rotaAtiva.totalOSsRealizadas = AppExtensions.DefaultInt(dr["TotalRealizadas"]);

                                rotasAtivas.Add(rotaAtiva);
                            }
                        }
                    }
                }

                return rotasAtivas;
            }
            catch (Exception erro)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, erro.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw;
            }
        }
        
        /// <summary>
        /// Loads a route's basic data. An unknown code returns a RotaBasicaV2 with default fields
        /// instead of an error, and routes in status 'D' are returned too. TotalOSsRealizadas here
        /// counts linked OSs whose own status is neither 'A' nor 'C'; it does not count links
        /// marked attended, as BuscarRota does.
        /// </summary>
        public static RotaBasicaV2 BuscarRotaBasica(int codigoRota)
        {
            try
            {
                RotaBasicaV2 rota = new RotaBasicaV2();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        string query = @"
                            SELECT 
                                CodRota, 
                                CodTecnico,
	                            tec.nome NomeTecnico,
                                Descricao,
                                DataInicio, 
                                RoteirizacaoOS.DataCadastro, 
                                Status,
                                ISNULL(RoteirizacaoOS.unidade, 0) as Unidade,
                                (Select Count(1) From OSs 
                                Where 
     	                            Status Not In ('C')
     	                            And OSs.CodInterno In (Select OSR.CodOs From OSsRotas OSR Where OSR.CodRota = RoteirizacaoOS.CodRota)) TotalOSs,
                                (Select Count(1) From OSs 
                                Where 
     	                            Status Not In ('A', 'C')
     	                            And OSs.CodInterno In (Select OSR.CodOs From OSsRotas OSR Where OSR.CodRota = RoteirizacaoOS.CodRota)) TotalOSsRealizadas
                            FROM RoteirizacaoOS 
                            INNER JOIN Clientes tec ON (tec.codCliente = codTecnico)
                            WHERE
                                RoteirizacaoOS.CodRota = @CodigoRota
                            ";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@CodigoRota", codigoRota);

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {
                                rota.codigo = AppExtensions.DefaultInt(dr["CodRota"]);
                                rota.codigoTecnico = AppExtensions.DefaultInt(dr["CodTecnico"]);
                                rota.codigoUnidade = AppExtensions.DefaultInt(dr["Unidade"]);
                                rota.nomeTecnico = AppExtensions.DefaultString(dr["NomeTecnico"], string.Empty);
                                rota.descricao = AppExtensions.DefaultString(dr["Descricao"], string.Empty);
                                rota.status = AppExtensions.DefaultString(dr["Status"], string.Empty) == "A" ? "Aberta" :
                                              AppExtensions.DefaultString(dr["Status"], string.Empty) == "F" ? "Encerrada" :
                                              AppExtensions.DefaultString(dr["Status"], "") == "M" ?  "Encerrada Mobile" : "Cancelada";
                                // DataInicio is turned straight into text through DefaultString,
                                // not through a format string as in BuscarRota and BuscarRotas.
                                rota.dataCriacao = AppExtensions.DefaultString(dr["DataInicio"]);
                                rota.dataCadastro = AppExtensions.DefaultString(dr["DataCadastro"], string.Empty);
                                rota.totalOSsRota = AppExtensions.DefaultInt(dr["TotalOSs"]);
                                rota.totalOSsRealizadas = AppExtensions.DefaultInt(dr["TotalOSsRealizadas"]);
                            }
                        }
                    }
                }

                return rota;
            }
            catch (Exception ex) 
            {
                // The query selects DataCadastro, so a missing column surfaces here as an error
                // naming it; the migrations then run and the method retries. Any other error is
                // logged and rethrown.
                if(ex.Message.Contains("CaminhoRota") || ex.Message.Contains("DataCadastro"))
                {
                    AtualizaBancoScripts.MigrationsRoteirizacaoOSHorus();
                    return BuscarRotaBasica(codigoRota);
                }

                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Turns a distance in kilometres into text. The value is first rounded to three decimals.
        /// Below 0.100 it is shown in whole metres, otherwise in kilometres with two decimals, both
        /// in the current culture's number format. Examples: 0.0456 rounds to 0.046 and gives "46
        /// m"; 1.23456 rounds to 1.235 and then, with the default round-half-to-even, to 1.24 km.
        /// 0.0995 rounds to 0.100, so it shows as 0.10 km, not in metres. Negative values fall in
        /// the metre branch.
        /// </summary>
        public static string FormataValorDistancia(decimal distancia)
        {
            decimal distanciaArredondada = Math.Round(distancia, 3);

            if (distanciaArredondada < 0.100M)
            {
                return $"{Math.Round(distanciaArredondada * 1000, 0)} m";
            }
            else
            {
                return $"{Math.Round(distanciaArredondada, 2)} km";
            }
        }

        /// <summary>
        /// Loads one route with its OSs for the older Rota model. Status maps only 'A' to Aberta;
        /// every other code becomes Encerrada. An unknown code leaves the route's fields at their
        /// defaults with an empty tecnico, but the OS list is still fetched for that code.
        /// </summary>
        public static Rota BuscaRotaCompleta(int codigoRota)
        {
            try
            {
                Rota rota = new Rota();
                rota.tecnico = new Tecnico();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        var query = @"
                            SELECT 
                                CodRota, 
                                CodTecnico,
	                            tec.nome,
                                Descricao,
                                DataInicio, 
                                Status,
                                MontarRota,
                                CoordsInicio,
                                CoordsFim,
                                EnderecoInicio,
                                EnderecoFim
                            FROM RoteirizacaoOS 
                            INNER JOIN Clientes tec ON (tec.codCliente = codTecnico)
                            WHERE CodRota = @CodRota";

                        cmd.CommandText = query;
                        cmd.Parameters.Add("@CodRota", SqlDbType.Int).Value = codigoRota;

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                rota.codRota = AppExtensions.DefaultInt(dr["CodRota"]);
                                rota.tecnico.codCliente = AppExtensions.DefaultInt(dr["CodTecnico"]);
                                rota.tecnico.nome = AppExtensions.DefaultString(dr["nome"], "");
                                rota.descricao = AppExtensions.DefaultString(dr["Descricao"], "");
                                rota.inicioRota = AppExtensions.DefaultDateTime(dr["DataInicio"]);
                                rota.status = AppExtensions.DefaultString(dr["Status"], "") == "A" ? "Aberta" : "Encerrada";
                                rota.rotaAPartir = AppExtensions.DefaultString(dr["MontarRota"], "");
                                rota.coordsInicio = AppExtensions.DefaultString(dr["CoordsInicio"], "");
                                rota.coordsFim = AppExtensions.DefaultString(dr["CoordsFim"], "");
                                rota.enderecoInicialDesc = AppExtensions.DefaultString(dr["EnderecoInicio"], "");
                                rota.enderecoFinalDesc = AppExtensions.DefaultString(dr["EnderecoFim"], "");
                            }
                        }

                        // Runs after the route query with codigoRota as passed in, not the code
                        // read back; the OS list comes from OrdemServico.BuscaOSsRota.
                        rota.ossRota = OrdemServico.BuscaOSsRota(codigoRota);
                    }
                }

                return rota;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the active type 'Z' technicians that have a location today, one row each, with
        /// that location and their newest OS notification. The newest location is the row with the
        /// highest CodInterno among the client's Geolocalização rows for today, and rows are
        /// ordered by event time. There is no try/catch, so database errors reach the caller
        /// unwrapped. ListaOSsFiltro, AtualizaStatusRoteirizacaoOs and RemoveRoteirizacaoOs use it
        /// to find OSs in service.
        /// </summary>
        public static List<Pessoa> ListaTecnicosAtendimento()
        {
            List<Pessoa> listaTecnicos = new List<Pessoa>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // The CTE takes the newest notification of each technician. Technicians with
                    // no notification get "" and 0.
                    cmd.CommandText = @"WITH notificacao AS (SELECT * FROM (Select *, ROW_NUMBER() OVER (PARTITION BY Técnico ORDER BY Data DESC) AS rn_not From OSNotificações) n WHERE n.rn_not = 1)
                                            SELECT geo.CodCliente, Clientes.Nome, Clientes.Tipo, geo.DataEvento, geo.Latitude, geo.Longitude, geo.Atividade, ISNULL(Clientes.AceitandoOS,0) AS AceitandoOS,
                                            osnot.Data AS ultNotificaDt, osnot.TipoNotificação AS ultNotificaTipo, ISNULL(OSs.Ordem,0) AS ultNotificaOS
                                            FROM Geolocalização geo
                                                INNER JOIN Clientes ON (Clientes.CodCliente = geo.CodCliente)
	                                            LEFT JOIN notificacao osnot ON (osnot.Técnico = geo.CodCliente)
	                                            LEFT JOIN OSs ON (OSs.Planílha = osnot.PlanílhaOS)
                                            WHERE Clientes.Tipo = 'Z' AND Isnull(Inativo, 0) = 0
                                                AND geo.CodInterno IN (
                                                    SELECT MAX(CodInterno) 
	                                            FROM Geolocalização 
                                                    WHERE CAST(DataEvento As DATE) = CAST(GetDate() As DATE) 
	                                            GROUP BY Geolocalização.CodCliente)
                                            ORDER BY DataEvento";

                    cmd.Connection = conn;
                    using (DataTable dt = new DataTable())
                    {
                        dt.Load(cmd.ExecuteReader());
                        foreach (DataRow dr in dt.Rows)
                        {
                            var tecnico = new Pessoa();
                            tecnico.codigo = AppExtensions.DefaultInt(dr["CodCliente"]);
                            tecnico.nome = AppExtensions.DefaultString(dr["Nome"], "");
                            tecnico.tipo = AppExtensions.DefaultString(dr["Tipo"], "");
                            tecnico.ultimoEvento = AppExtensions.DefaultDateTime(dr["DataEvento"], default(DateTime));
                            tecnico.latitude = AppExtensions.DefaultDouble(dr["Latitude"], 0);
                            tecnico.longitude = AppExtensions.DefaultDouble(dr["Longitude"], 0);
                            tecnico.ultNotificaDt = AppExtensions.DefaultDateTime(dr["ultNotificaDt"], default(DateTime));
                            tecnico.ultNotificaTipo = AppExtensions.DefaultString(dr["ultNotificaTipo"], "");
                            // ultNotificaOS is the Ordem of the notified OS, or 0 when there is
                            // none. Callers compare it with OS numbers, not CodInterno.
                            tecnico.ultNotificaOS = AppExtensions.DefaultInt(dr["ultNotificaOS"]);

                            listaTecnicos.Add(tecnico);
                        }
                    }
                }
            }

            return listaTecnicos;
        }

        /// <summary>
        /// Older route creation from a Rota object. The route row, its OS links and the history
        /// lines are written through one transaction on one command. The new code is read back as
        /// the highest CodRota for that technician. After the commit, a notification is sent when
        /// the route starts today.
        /// </summary>
        public static Rota SalvaRoteirizacaoOs(Rota objRota, string usuario)
        {
            SqlTransaction transaction = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // ReadUncommitted isolation; every command below runs inside this transaction
                    // through cmd.
                    transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
                    using (SqlCommand cmd = new SqlCommand("", conn, transaction))
                    {
                        cmd.Connection = conn;
                        // AdicionaKmRoteirizacaoOS receives the command, which already carries
                        // this connection and transaction, before the insert text is set. The
                        // command text is replaced right after.
                        AtualizaBancoScripts.AdicionaKmRoteirizacaoOS(cmd);
                        cmd.CommandText = @"INSERT INTO RoteirizacaoOS (
                                                CodTecnico, 
                                                Descricao, 
                                                DataInicio, 
                                                Status, 
                                                MontarRota, 
                                                CoordsInicio,
                                                CoordsFim,
                                                EnderecoInicio,
                                                EnderecoFim,
                                                unidade)
                                            VALUES (
                                                @CodTecnico, 
                                                @Descricao, 
                                                @DataInicio, 
                                                @Status, 
                                                @MontarRota, 
                                                @CoordsInicio,
                                                @CoordsFim,
                                                @EnderecoInicio,
                                                @EnderecoFim,
                                                @Unidade
                                            )";
                        cmd.Parameters.Add("@CodTecnico", SqlDbType.Int).Value = objRota.tecnico.codCliente;
                        cmd.Parameters.Add("@Descricao", SqlDbType.NVarChar).Value = objRota.descricao;
                        cmd.Parameters.Add("@DataInicio", SqlDbType.DateTime).Value = objRota.inicioRota;
                        // Status is bound from the char 'A', the open-route status that other
                        // queries filter on.
                        cmd.Parameters.Add("@Status", SqlDbType.VarChar).Value = 'A';
                        cmd.Parameters.Add("@MontarRota", SqlDbType.NVarChar).Value = objRota.rotaAPartir;
                        cmd.Parameters.Add("@CoordsInicio", SqlDbType.NVarChar).Value = objRota.coordsInicio;
                        cmd.Parameters.Add("@CoordsFim", SqlDbType.NVarChar).Value = objRota.coordsFim;
                        cmd.Parameters.Add("@EnderecoInicio", SqlDbType.NVarChar).Value = objRota.enderecoInicialDesc;
                        cmd.Parameters.Add("@EnderecoFim", SqlDbType.NVarChar).Value = objRota.enderecoFinalDesc;
                        cmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = objRota.unidade;

                        cmd.ExecuteNonQuery();

                        // Funcoes.Pesquisa is passed the connection and the transaction, in the
                        // same scope as the insert just made.
                        objRota.codRota = (Convert.ToInt32(Funcoes.Pesquisa("MAX(CodRota)", "RoteirizacaoOS", "CodTecnico=" + objRota.tecnico.codCliente, conn, transaction)));

                        // For each OS, the parameters are cleared, the link is inserted, and then
                        // a line is appended to the OS's EventosOS. All of this reuses the same
                        // command.
                        objRota.ossRota.ForEach(delegate (OSs element)
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandText = @"Insert Into OSsRotas (
                                                CodRota, 
                                                CodOS, 
                                                Priorizada,
                                                KmRota)
                                            Values (
                                                @CodRota, 
                                                @CodOS, 
                                                @Priorizada,
                                                @KmRota
                                            )";
                            cmd.Parameters.Add("@CodRota", SqlDbType.Int).Value = objRota.codRota;
                            cmd.Parameters.Add("@CodOS", SqlDbType.Int).Value = element.codInterno;
                            cmd.Parameters.Add("@Priorizada", SqlDbType.VarChar).Value = element.reordenada;
                            // A zero distance is stored as 0.001 instead of 0.
                            cmd.Parameters.AddWithValue("@KmRota", element.distancia.distanciaNum == 0.0M ? 0.001M : element.distancia.distanciaNum);
                            cmd.ExecuteNonQuery();

                            // The current history is read, a line break is added when it is not
                            // empty, and the new line is appended in the form <USER dd/MM/yyyy
                            // HH:mm:ss> [Roteirização] text, with the user uppercased and the
                            // local time.
                            var eventosOS = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "CodInterno=" + element.codInterno, false));
                            if (eventosOS != "")
                            {
                                eventosOS = eventosOS + "\r\n";
                            }
                            eventosOS = eventosOS + "<" + usuario.ToUpper() + " " + String.Format("{0:dd/MM/yyyy HH:mm:ss}", System.DateTime.Now) + "> [Roteirização] OS vínculada a Rota " + objRota.descricao;
                            // CodInterno is an int written into the text; the history itself is
                            // bound as NText.
                            cmd.CommandText = $"Update OSs Set EventosOS=@EventosOS Where CodInterno={element.codInterno}";
                            cmd.Parameters.Add("@EventosOS", SqlDbType.NText).Value = eventosOS;
                            cmd.ExecuteNonQuery();
                        });
                    }

                    // The commit happens only after every OS is linked. An exception before it
                    // leaves the transaction uncommitted, and disposing the connection rolls it
                    // back.
                    transaction.Commit();
                }

                // Dates are compared as short date strings in the current culture, so only the day
                // counts. The notification's result is ignored.
                if (objRota.inicioRota.ToShortDateString().Equals(System.DateTime.Now.ToShortDateString()))
                {
                    EnviaNotificacaoNovaRota(objRota.tecnico.codCliente);
                }

                return objRota;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Logs, then throws a plain Exception carrying the message and Source.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }


        /// <summary>
        /// Closes a route. It loads the route's OSs and refuses if any is the OS of a technician's
        /// latest notification of type Em Deslocamento or No Local. It then sets status 'F' or 'M'
        /// and appends a history line to each OS not in status F, B or C; links are not removed.
        /// There is no transaction: the status change is saved before the history lines, so a
        /// failure while writing them leaves the route closed.
        /// </summary>
        public static Rota AtualizaStatusRoteirizacaoOs(Rota objRota, string usuario, bool isEncerradaHorus)
        {
            try
            {
                var tecnicosAtendimeto = ListaTecnicosAtendimento();
                objRota.ossRota = new List<OSs>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = @"SELECT OSs.codInterno, OSs.ordem, OSs.status FROM OSsRotas osRota
                                            INNER JOIN RoteirizacaoOS rota ON (rota.codRota = osRota.codRota)
                                            INNER JOIN OSs ON (OSs.codInterno = osRota.codOS)
                                            WHERE rota.codRota = @codRota";

                        cmd.Parameters.Add("@codRota", SqlDbType.Int).Value = objRota.codRota;

                        var osAtendimento = false;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                OSs os = new OSs();

                                // Only sets the flag; the exception comes after the loop, once
                                // every row has been read.
                                if (tecnicosAtendimeto.FindIndex(x => x.ultNotificaOS == AppExtensions.DefaultInt(dr["ordem"]) && (x.ultNotificaTipo == "Em Deslocamento" || x.ultNotificaTipo == "No Local")) > -1)
                                {
                                    osAtendimento = true;
                                }

                                os.codInterno = AppExtensions.DefaultInt(dr["codInterno"]);
                                os.numOs = AppExtensions.DefaultInt(dr["ordem"]);
                                os.status = AppExtensions.DefaultString(dr["status"], "");

                                objRota.ossRota.Add(os);
                            }
                        }

                        if (osAtendimento)
                        {
                            // Thrown inside the try, so the catch logs it and rethrows a new
                            // Exception with the same message.
                            throw new Exception("Rota possui OS em atendimento, por isso não pode ser finalizada!");
                        }

                        cmd.Parameters.Clear();
                        if (isEncerradaHorus)
                        {
                            // isEncerradaHorus selects 'F', otherwise 'M'; the listings show these
                            // as Encerrada and Encerrada Mobile.
                            cmd.CommandText = "UPDATE RoteirizacaoOS SET Status = 'F' WHERE codRota = @codRota";
                        }
                        else
                        {
                            cmd.CommandText = "UPDATE RoteirizacaoOS SET Status = 'M' WHERE codRota = @codRota";
                        }
                        cmd.Parameters.Add("@codRota", SqlDbType.Int).Value = objRota.codRota;

                        cmd.ExecuteNonQuery();

                        objRota.ossRota.ForEach(delegate (OSs element)
                        {
                            // OSs in status F, B or C get no history line. The rest are told they
                            // left the route because it was concluded.
                            if (element.status != "F" && element.status != "B" && element.status != "C")
                            {
                                var eventosOS = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "CodInterno=" + element.codInterno, false));
                                if (eventosOS != "")
                                {
                                    eventosOS = eventosOS + "\r\n";
                                }
                                eventosOS = eventosOS + "<" + usuario.ToUpper() + " " + String.Format("{0:dd/MM/yyyy HH:mm:ss}", System.DateTime.Now) + "> [Roteirização] OS não vinculada mais a Rota " + objRota.descricao + " devido a mesma ter sido marcada como concluída!";
                                cmd.Parameters.Clear();
                                cmd.CommandText = "Update OSs Set EventosOS=@EventosOS Where CodInterno=" + element.codInterno;
                                cmd.Parameters.Add("@EventosOS", SqlDbType.NText).Value = eventosOS;
                                cmd.ExecuteNonQuery();
                            }
                        });
                    }
                }

                return objRota;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Marks one OS link of a route as attended (status 'A'), the value BuscarRota and
        /// BuscarOSsRota read as attended. If no link exists, nothing is updated and the method
        /// still returns true. If several rows match, only the last CodOSRota read is updated.
        /// </summary>
        public static bool AtualizaStatusRotaOs(int codRota, int codOS)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        int codOsRota = 0;
                        cmd.Connection = conn;

                        cmd.CommandText = @"SELECT CodOSRota FROM OSsRotas where CodRota = @codRota AND CodOS = @codOS";
                        cmd.Parameters.Add("@codRota", SqlDbType.Int).Value = codRota;
                        cmd.Parameters.Add("@codOS", SqlDbType.Int).Value = codOS;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                codOsRota = AppExtensions.DefaultInt(dr["CodOSRota"]);
                            }
                        }

                        if (codOsRota > 0)
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandText = "UPDATE OSsRotas SET Status = 'A' WHERE CodOSRota = @codOSRota";
                            cmd.Parameters.Add("@codOSRota", SqlDbType.Int).Value = codOsRota;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Cancels (status 'C') or removes (status 'D') a route and records the motive, then
        /// appends a history line to each of its OSs not in F, B or C. For a route whose status
        /// label is Encerrada or Encerrada Mobile, the OSs are not loaded, so no check runs and no
        /// history is written. The in-service check counts any latest notification type other than
        /// the two cancellation types, including Encerrada, which differs from ListaOSsFiltro.
        /// </summary>
        public static Rota RemoveRoteirizacaoOs(Rota objRota, string usuario, bool cancelaRota, String motivoCancelamento)
        {
            try
            {
                var tecnicosAtendimeto = ListaTecnicosAtendimento();
                objRota.ossRota = new List<OSs>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        bool osAtendimento = false;

                        // objRota.status holds the display label produced by the listing methods,
                        // not the stored code, so the comparison is against labels.
                        if (objRota.status != "Encerrada" && objRota.status != "Encerrada Mobile")
                        {
                            cmd.CommandText = @"SELECT OSs.codInterno, OSs.ordem, OSs.status FROM OSsRotas osRota
                                            INNER JOIN RoteirizacaoOS rota ON (rota.codRota = osRota.codRota)
                                            INNER JOIN OSs ON (OSs.codInterno = osRota.codOS)
                                            WHERE rota.codRota = @codRota";
                            cmd.Parameters.Add("@codRota", SqlDbType.Int).Value = objRota.codRota;
                            using (DataTable dt = new DataTable())
                            {
                                dt.Load(cmd.ExecuteReader());
                                foreach (DataRow dr in dt.Rows)
                                {
                                    OSs os = new OSs();

                                    if (tecnicosAtendimeto.FindIndex(x => x.ultNotificaOS == AppExtensions.DefaultInt(dr["ordem"]) && (x.ultNotificaTipo != "Cancelamento" && x.ultNotificaTipo != "Cancelou Atendimento")) > -1)
                                    {
                                        osAtendimento = true;
                                    }

                                    os.codInterno = AppExtensions.DefaultInt(dr["codInterno"]);
                                    os.numOs = AppExtensions.DefaultInt(dr["ordem"]);
                                    os.status = AppExtensions.DefaultString(dr["status"], "");

                                    objRota.ossRota.Add(os);
                                }
                            }
                        }
                        if (osAtendimento)
                        {
                            throw new Exception("Rota possui OS em atendimento, por isso não pode ser removida!");
                        }

                        cmd.Parameters.Clear();
                        cmd.CommandText = "UPDATE RoteirizacaoOS SET Status = @status, motivoCancelamento = @motivo WHERE codRota = @codRota";
                        cmd.Parameters.Add("@codRota", SqlDbType.Int).Value = objRota.codRota;
                        // 'D' hides the route from every listing that filters Status <> 'D'; 'C'
                        // keeps it visible as Cancelada.
                        cmd.Parameters.Add("@status", SqlDbType.NVarChar).Value = cancelaRota ? 'C' : 'D';
                        // A null motive is stored as an empty string.
                        cmd.Parameters.Add("@motivo", SqlDbType.NVarChar).Value = (motivoCancelamento != null ? motivoCancelamento : "");
                        cmd.ExecuteNonQuery();

                        objRota.ossRota.ForEach(delegate (OSs element) {

                            if (element.status != "F" && element.status != "B" && element.status != "C")
                            {
                                var eventosOS = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "CodInterno=" + element.codInterno, false));
                                if (eventosOS != "")
                                {
                                    eventosOS = eventosOS + "\r\n";
                                }
                                eventosOS = eventosOS + "<" + usuario.ToUpper() + " " + String.Format("{0:dd/MM/yyyy HH:mm:ss}", System.DateTime.Now) + "> [Roteirização] OS não vinculada mais a Rota " + objRota.descricao + " devido a mesma ter sido marcada como excluida!";
                                cmd.Parameters.Clear();
                                cmd.CommandText = "Update OSs Set EventosOS=@EventosOS Where CodInterno=" + element.codInterno;
                                cmd.Parameters.Add("@EventosOS", SqlDbType.NText).Value = eventosOS;
                                cmd.ExecuteNonQuery();
                            }
                        });
                    }
                }

                return objRota;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Unlinks the route's OSs that are still open (status "A") and not yet attended in the
        /// route, and logs registro on each one. BuscarOSsRota reports mobile-closed OSs as "B", so
        /// those stay linked. Each removal and each log runs on its own connection without a
        /// transaction, so a failure partway leaves the earlier OSs already unlinked.
        /// </summary>
        public static void RemoveVinculoOSsRota(long codigoRota, string usuario, string registro)
        {
            try
            {
                var listaOSs = BuscarOSsRota(codigoRota);

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        foreach (var os in listaOSs)
                        {
                            if (!os.atendidaRoteirizacao && os.status.Equals("A"))
                            {
                                // Deletes first, then logs; if the log fails, the link is already
                                // gone.
                                RemoveOSRota(codigoRota, os.codInterno);
                                GravaLogVinculoOSRota(os.codInterno, usuario, registro);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw ex;
            }
        }

        /// <summary>
        /// Unlinks exactly the given OS codes with no status check, and logs a fixed message saying
        /// the route was altered, naming its description. Each code is handled on separate
        /// connections, in list order.
        /// </summary>
        public static void RemoveVinculoOSsRota(long codigoRota, string descricaoRota, string usuario, IEnumerable<int> codigosOSs)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        foreach (var codigoOs in codigosOSs)
                        {
                            RemoveOSRota(codigoRota, codigoOs);
                            GravaLogVinculoOSRota(codigoOs, usuario, $"OS não vinculada mais a Rota {descricaoRota} devido a mesma ter sido alterada!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw ex;
            }
        }

        /// <summary>
        /// Deletes every link of that OS in that route, so duplicate links go together. A pair with
        /// no link deletes nothing and raises no error.
        /// </summary>
        public static void RemoveOSRota(long codigoRota, int codOs)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        var query = @"Delete OSsRotas Where codOS = @codOs And codRota=@codRota";
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@codRota", codigoRota);
                        cmd.Parameters.AddWithValue("@codOs", codOs);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw ex;
            }
        }

        /// <summary>
        /// Appends one history line to an OS's EventosOS. The current text is read and gets a line
        /// break unless it is blank. Then &lt;USER dd/MM/yyyy HH:mm:ss&gt; [Roteirização] and
        /// registro are added, with the user uppercased and the local time. A null usuario throws
        /// at ToUpper.
        /// </summary>
        public static void GravaLogVinculoOSRota(int codigoOs, string usuario, string registro)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        var eventosOS = Convert.ToString(Funcoes.Pesquisa("EventosOS", "OSs", "CodInterno=" + codigoOs, false));
                        // Whitespace-only history counts as blank here and gets no line break; the
                        // other writers in this class test only for the empty string.
                        if (!string.IsNullOrWhiteSpace(eventosOS))
                        {
                            eventosOS += "\r\n";
                        }
                        eventosOS = eventosOS + "<" + usuario.ToUpper() + " " + String.Format("{0:dd/MM/yyyy HH:mm:ss}", System.DateTime.Now) + "> [Roteirização] " + registro;
                        cmd.CommandText = $"Update OSs Set EventosOS=@EventosOS Where CodInterno=@codInterno";
                        cmd.Parameters.Add("@EventosOS", SqlDbType.NText).Value = eventosOS;
                        cmd.Parameters.AddWithValue("@codInterno", codigoOs);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw ex;
            }
        }

        /// <summary>
        /// Lists the OSs linked to a route together with their link state. status is "B" when the
        /// OS is closed on mobile, otherwise the OS status, or "C" when that is NULL.
        /// atendidaRoteirizacao is true when the link status is 'A'. An unknown route gives an
        /// empty list.
        /// </summary>
        public static List<OSs> BuscarOSsRota(long codigoRota)
        {
            try
            {
                List<OSs> listaOSs = new List<OSs>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        var query = @"
                            SELECT 
                                OSs.codInterno,
                                OSs.ordem,
                                OSs.status,
                                OSs.planílha,
                                ISNULL(OSs.mobileEncerrada, 0) mobileEncerrada,
                                ISNULL(osRota.Status, '') StatusRota
                            FROM OSsRotas osRota
                            INNER JOIN RoteirizacaoOS rota ON (rota.codRota = osRota.codRota)
                            INNER JOIN OSs ON (OSs.codInterno = osRota.codOS)
                            WHERE rota.codRota = @CodigoRota";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@CodigoRota", codigoRota);

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {
                                // ISNULL makes a NULL mobileEncerrada 0, so only a stored 1 counts
                                // as closed on mobile.
                                var mobileEncerrada = AppExtensions.DefaultInt(dr["mobileEncerrada"]) == 1;

                                OSs os = new OSs()
                                {
                                    codInterno = AppExtensions.DefaultInt(dr["codInterno"]),
                                    numOs = AppExtensions.DefaultInt(dr["ordem"]),
                                    status = mobileEncerrada ? "B" : AppExtensions.DefaultString(dr["status"], "C"),
                                    planilha = AppExtensions.DefaultInt(dr["planílha"]),
                                    atendidaRoteirizacao = AppExtensions.DefaultString(dr["StatusRota"], string.Empty).Equals("A")
                                };

                                listaOSs.Add(os);
                            }
                        }
                    }
                }

                return listaOSs;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
        
        /// <summary>
        /// Unlinks the route's pending OSs first, then sets status 'C' with the motive, and returns
        /// whether a route row was updated. The two steps are not in one transaction. If unlinking
        /// throws, the status is unchanged; an unknown code finds no OSs to unlink and returns
        /// false.
        /// </summary>
        public static bool CancelarRota(RotaBasicaV2 rota, string motivoCancelamento, string usuario)
        {
            try
            {
                RemoveVinculoOSsRota(rota.codigo, usuario, $"OS não vinculada mais a Rota {rota.descricao} devido a mesma ter sido cancelada!");
                bool cancelada = false;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        var query = @"UPDATE RoteirizacaoOS SET Status = @Status, motivoCancelamento = @Motivo WHERE codRota = @CodigoRota";
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@CodigoRota", rota.codigo);
                        cmd.Parameters.AddWithValue("@Status", "C");
                        cmd.Parameters.AddWithValue("@Motivo", motivoCancelamento);
                        cancelada = cmd.ExecuteNonQuery() > 0;
                    }
                }

                return cancelada;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same order as CancelarRota, with status 'F': pending OSs are unlinked and
        /// logged as concluded, then the route is closed. Returns false when no route has that
        /// code.
        /// </summary>
        public static bool EncerrarRota(int codigoRota, string descricaoRota, string usuario)
        {
            try
            {
                RemoveVinculoOSsRota(codigoRota, usuario, $"OS não vinculada mais a Rota {descricaoRota} devido a mesma ter sido concluída!");

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        cmd.Parameters.Clear();
                        cmd.CommandText = "UPDATE RoteirizacaoOS SET Status = 'F' WHERE codRota = @codRota";
                        cmd.Parameters.Add("@codRota", SqlDbType.Int).Value = codigoRota;

                        return cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gathers everything the route-building screen needs into one object: the lookup lists
        /// from the methods above, each on its own connection in turn, plus the company's address,
        /// its coordinates and default route values. There is no try/catch, so any lookup error
        /// reaches the caller.
        /// </summary>
        public static DadosRoteirizacao ListaDadosRoteirizacao(int codUnidade, string codEmpresa)
        {
            DadosRoteirizacao dadosRoteirizacao = new DadosRoteirizacao();
            dadosRoteirizacao.tecnicos = ListaTecnicos(codUnidade);
            dadosRoteirizacao.supervisores = ListaSupervisorTecnico(codUnidade);
            dadosRoteirizacao.modalidadeOs = ListaModalidadeOs();
            dadosRoteirizacao.defeitosOs = ListaDefeitosOS(codUnidade);
            dadosRoteirizacao.atividades = ListaAtividades(codUnidade);
            dadosRoteirizacao.cidades = ListaCidades();
            dadosRoteirizacao.bairros = ListaBairros();

            // The geocoding input falls back to the CEP when the company has no street address;
            // otherwise street, municipality and state are joined. @CodEmpresa gets an empty
            // string when the code is null. The text goes to Endereco.buscaEnderecoCEP, whose
            // geoLatitude and geoLongitude become the company coordinates.
            var enderecoEmpresa = Convert.ToString(Funcoes.Pesquisa(@"CASE WHEN ISNULL(Endereço, '') = '' THEN CEP ELSE (Endereço + ',' + Município + '-' + Uf) END", "Empresas", new SqlParameter[] { new SqlParameter("@CodEmpresa", codEmpresa ?? string.Empty) }, false));
            Endereco endereco = new Endereco().buscaEnderecoCEP(enderecoEmpresa, true, true, null);

            // A second lookup builds the address shown to the user, with spaces around the
            // separators and no CEP fallback. With SQL '+', a NULL part makes the whole text NULL.
            var enderecoEmpRazao = Convert.ToString(Funcoes.Pesquisa(@"(Endereço + ', ' + Município + ' - '+ uf) ", "Empresas", new SqlParameter[] { new SqlParameter("@CodEmpresa", codEmpresa ?? string.Empty) }, false));
            dadosRoteirizacao.objRota.enderecoEmpresa = enderecoEmpRazao;
            dadosRoteirizacao.objRota.latitudeEmpresa = endereco.geoLatitude;
            dadosRoteirizacao.objRota.longitudeEmpresa = endereco.geoLongitude;
            // The default start is tomorrow at 04:00 local time, whatever the time of the call.
            dadosRoteirizacao.objRota.inicioRota = DateTime.Today.AddDays(1).AddHours(4);
            dadosRoteirizacao.objRota.tecnico = new Tecnico();
            return dadosRoteirizacao;
        }

        /// <summary>
        /// Returns the distinct (neighbourhood, city) pairs of clients with an open or pending OS,
        /// as stored, with no normalising or sorting. Only the client's address is used, not an OS
        /// alternate address.
        /// </summary>
        public static List<Bairro> ListaBairros()
        {
            List<Bairro> listaBairros = new List<Bairro>();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                                                            SELECT Distinct Bairro, Cidade FROM Clientes
                                                                INNER JOIN OSs ON OSs.Cliente = Clientes.CodCliente
                                                            WHERE OSs.Status IN ('A','P')", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var bairro = new Bairro();
                                bairro.descricao = AppExtensions.DefaultString(dr["Bairro"], "");
                                bairro.cidade = AppExtensions.DefaultString(dr["Cidade"], "");
                                listaBairros.Add(bairro);
                            }
                        }
                    }
                }

                return listaBairros;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the neighbourhood names of clients with any non-cancelled OS. Each name goes
        /// through Funcoes.RemoveDiacriticsAndSpecialChars and is uppercased, and blanks are
        /// dropped. Duplicates are removed after this, so spellings that differ only in accents or
        /// case merge, and the result is sorted.
        /// </summary>
        public static List<string> BuscarBairrosComOS()
        {
            try
            {
                var bairros = new List<string>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT Distinct Bairro 
                        FROM Clientes
                            INNER JOIN OSs ON OSs.Cliente = Clientes.CodCliente
                        WHERE OSs.Status <> 'C'", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                string bairro = AppExtensions.DefaultString(dr["Bairro"], string.Empty);
                                bairro = Funcoes.RemoveDiacriticsAndSpecialChars(bairro);
                                if (!string.IsNullOrWhiteSpace(bairro))
                                {
                                    bairros.Add(bairro.ToUpper());
                                }
                            }
                        }
                    }
                }

                return bairros.Distinct().OrderBy(bairro => bairro).ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the city names of clients with a non-cancelled OS, passed through
        /// Funcoes.RemoveDiacriticsAndSpecialChars. Names are not uppercased or sorted, and blanks
        /// are kept. Distinct is case-sensitive, so names that differ only in case stay separate.
        /// BuscarCidadesComOS is the uppercased, sorted variant.
        /// </summary>
        public static List<string> ListaCidades()
        {
            try
            {
                List<string> listaCidades = new List<string>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT Distinct Cidade FROM Clientes
                            INNER JOIN OSs ON OSs.Cliente = Clientes.CodCliente
                        WHERE OSs.Status <> 'C'", conn))
                    {
                        using(SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                string cidade = AppExtensions.DefaultString(dr["Cidade"], string.Empty);
                                cidade = Funcoes.RemoveDiacriticsAndSpecialChars(cidade);
                                listaCidades.Add(cidade);
                            }
                        }
                    }
                }

                return listaCidades.Distinct().ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Uses the same source as ListaCidades, but blanks are dropped and names uppercased before
        /// Distinct, and the result is sorted.
        /// </summary>
        public static List<string> BuscarCidadesComOS()
        {
            try
            {
                List<string> listaCidades = new List<string>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT Distinct Cidade FROM Clientes
                            INNER JOIN OSs ON OSs.Cliente = Clientes.CodCliente
                        WHERE OSs.Status <> 'C'", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                string cidade = AppExtensions.DefaultString(dr["Cidade"], string.Empty);
                                cidade = Funcoes.RemoveDiacriticsAndSpecialChars(cidade);
                                if (!string.IsNullOrWhiteSpace(cidade))
                                {
                                    listaCidades.Add(cidade.ToUpper());
                                }
                            }
                        }
                    }
                }

                return listaCidades.Distinct().OrderBy(cidade => cidade).ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Builds one Area per client that has an area, then applies Distinct and sorts by
        /// description. Distinct uses Area's default equality, so rows collapse only if Area
        /// defines value equality.
        /// </summary>
        public static List<Area> BuscarAreas()
        {
            List<Area> listaAreas = new List<Area>();

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT c.Área, a.DescrÁrea
                            FROM Clientes C  
                            INNER JOIN Áreas a on (c.Área = a.CodÁrea)  
                            WHERE c.Área is not null
                            ", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var area = new Area()
                                {
                                    codigo = AppExtensions.DefaultInt(dr["Área"]),
                                    descricao = dr["DescrÁrea"].ToString()
                                };

                                listaAreas.Add(area);
                            }
                        }
                    }
                }

                return listaAreas.Distinct().OrderBy(area => area.descricao).ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Builds one SubArea per client whose SubÁrea matches a SubÁreas row. The WHERE tests the
        /// client's Área, and clients without a matching SubÁrea drop out through the inner join.
        /// codArea comes from the SubÁreas table, and Distinct behaves as in BuscarAreas.
        /// </summary>
        public static List<SubArea> BuscarSubAreas()
        {
            List<SubArea> listaSubAreas = new List<SubArea>();

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT c.SubÁrea, sa.DescrSub, sa.Área
                            FROM Clientes C  
                            INNER JOIN SubÁreas sa on (c.SubÁrea = sa.CodSubÁrea)  
                            WHERE c.Área is not null
                            ", conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var subArea = new SubArea()
                                {
                                    codigo = AppExtensions.DefaultInt(dr["SubÁrea"]),
                                    descricao = dr["DescrSub"].ToString(),
                                    codArea = AppExtensions.DefaultInt(dr["Área"])
                                };

                                listaSubAreas.Add(subArea);
                            }
                        }
                    }
                }

                return listaSubAreas.Distinct().OrderBy(sub => sub.descricao).ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Lists client activities: DadosEntidades rows with CodEntidade 6 whose unit is NULL, 0 or
        /// the given unit, so shared entries appear for every unit. codAtividade is CodInterno,
        /// which AdicionaFiltros matches against cli.CodOcupação.
        /// </summary>
        public static List<AtividadesCliente> ListaAtividades(int codUnidade)
        {
            try
            {
                List<AtividadesCliente> listaAtividades = new List<AtividadesCliente>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT CodInterno, Descreve 
                                                FROM DadosEntidades 
                                                WHERE CodEntidade = 6 AND ISNULL(Unidade,0) IN (0,@Unidade) Order By Descreve";

                        cmd.Parameters.Add("@Unidade", SqlDbType.Int).Value = codUnidade;

                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                listaAtividades.Add(
                                    new AtividadesCliente()
                                    {
                                        codAtividade = AppExtensions.DefaultInt(dr["CodInterno"]),
                                        descricao = AppExtensions.DefaultString(dr["Descreve"], "")
                                    });
                            }
                        }
                    }
                }

                return listaAtividades;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Sends a new-route push notification to the employee's device. The employee's user ID
        /// comes from Senhas, then the device ID from DispositivosMobile. A JSON body with
        /// Portuguese headings, the NOVA_ROTA tag and the collapse_id ROTA is then posted. A
        /// WebException from the request is swallowed and the method still returns true. Any other
        /// exception, such as a missing Senhas row making ToString fail, is logged and gives false.
        /// </summary>
        public static bool EnviaNotificacaoNovaRota(int codFuncionario)
        {
            try
            {
                var codUsuario = Convert.ToInt32(Funcoes.Pesquisa("IDUsuário", "Senhas", "Funcionário=" + codFuncionario, false).ToString());
                // A missing device row gives null, which the concatenation below writes as an
                // empty ID in include_player_ids.
                var idFcm = Funcoes.Pesquisa("idFcm", "DispositivosMobile", "IdUsuário=" + codUsuario, false)?.ToString();

                System.Net.HttpWebRequest request = System.Net.WebRequest.Create("https://onesignal.com/api/v1/notifications") as System.Net.HttpWebRequest;
                request.KeepAlive = true;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("authorization", "Basic <ONESIGNAL_REST_API_KEY>");

                string appId = "<ONESIGNAL_APP_ID>";
                // The JSON is built by concatenation, with idFcm placed between quotes as it is.
                byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes("{\"app_id\": \"" + appId + "\"," +
                                                    "\"headings\": {\"en\": \"Nova Rota Disponível\",\"pt\": \"Nova Rota Disponível\"}," +
                                                    "\"contents\": {\"en\": \"Você possui uma nova rota disponível, atualize a lista de OSs\",\"pt\": \"Você possui uma nova rota disponível, atualize a lista de OSs\"}," +
                                                    "\"include_player_ids\": [\"" + idFcm + "\"]," +
                                                    "\"data\": {\"TAG\":\"NOVA_ROTA\"}," +
                                                    "\"collapse_id\": \"ROTA\"}");

                try
                {
                    using (var writer = request.GetRequestStream())
                    {
                        writer.Write(sendBytes, 0, sendBytes.Length);
                    }

                    using (System.Net.HttpWebResponse response = request.GetResponse() as System.Net.HttpWebResponse)
                    {
                        using (System.IO.StreamReader responseReader = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            // The response body is read and discarded; only whether the call threw
                            // matters.
                            responseReader.ReadToEnd();
                        }
                    }
                }
                catch (WebException) { }

                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return false;
            }
        }

        /// <summary>
        /// Returns a route's technician code; Convert.ToInt32 turns a null result into 0.
        /// </summary>
        internal static int BuscaTecnicoRota(int codRota)
        {
            return Convert.ToInt32(Funcoes.Pesquisa("CodTecnico", "RoteirizacaoOS", $"CodRota={codRota}", false));
        }

        /// <summary>
        /// Reverse-geocodes a point through Endereco.BuscaEndereco and returns the street plus the
        /// number. ToString uses the current culture, so a comma decimal separator is swapped for a
        /// dot: -23,55 becomes "-23.55". Street "Rua A" and number "10" give "Rua A, 10", and an
        /// empty number leaves "Rua A, ". The += also writes the result back into the returned
        /// object's endereco field.
        /// </summary>
        public static string BuscarEndereco(double latitude, double longitude)
        {
            var latitudeStr = latitude.ToString().Replace(',', '.');
            var longitudeStr = longitude.ToString().Replace(',', '.');
            var endereco = new Endereco().BuscaEndereco(latitudeStr, longitudeStr, "");
            return endereco.endereco += $", {endereco.numero}";
        }

        /// <summary>
        /// Creates a route from CriarRotaParams and returns its new code. Missing addresses are
        /// filled by reverse geocoding, then the route row is inserted and committed, and
        /// GravarOSRota links the OSs on its own connection. If the route starts today, a
        /// notification is sent. On an error naming CaminhoRota or DataCadastro, the migrations run
        /// and the method calls itself again. The addresses filled on the first pass stay in the
        /// parameters, so the retry does not geocode again.
        /// </summary>
        public static int GravarNovaRoteirizacaoOS(CriarRotaParams criarRotaParams)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(criarRotaParams.pontoInicial.endereco))
                {
                    criarRotaParams.pontoInicial.endereco = BuscarEndereco(criarRotaParams.pontoInicial.latitude, criarRotaParams.pontoInicial.longitude);
                }

                if (string.IsNullOrWhiteSpace(criarRotaParams.pontoFinal.endereco))
                {
                    criarRotaParams.pontoFinal.endereco = BuscarEndereco(criarRotaParams.pontoFinal.latitude, criarRotaParams.pontoFinal.longitude);
                }

                int codigoNovaRota = 0;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    // The transaction covers only the route insert and whatever
                    // AdicionaKmRoteirizacaoOS runs through the command. The OS links are written
                    // later, inside GravarOSRota's own transaction.
                    var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.Transaction = transaction;

                        AtualizaBancoScripts.AdicionaKmRoteirizacaoOS(cmd);

                        // OUTPUT INSERTED.CodRota into a table variable captures the code
                        // generated by this insert, and the final SELECT hands it to
                        // ExecuteScalar.
                        cmd.CommandText = @"
                                            DECLARE @InsertedRota TABLE (CodRota INT);

                                            INSERT INTO RoteirizacaoOS (
                                                CodTecnico, 
                                                Descricao, 
                                                DataInicio, 
                                                DataCadastro, 
                                                Status, 
                                                MontarRota, 
                                                CoordsInicio,
                                                CoordsFim,
                                                EnderecoInicio,
                                                EnderecoFim,
                                                Unidade,
                                                CaminhoRota
                                            )
                                            OUTPUT INSERTED.CodRota INTO @InsertedRota
                                            VALUES (
                                                @CodTecnico, 
                                                @Descricao, 
                                                @DataInicio,
                                                @DataCadastro,  
                                                @Status, 
                                                @MontarRota, 
                                                @CoordsInicio,
                                                @CoordsFim,
                                                @EnderecoInicio,
                                                @EnderecoFim,
                                                @Unidade,
                                                @CaminhoRota
                                            );

                                            SELECT CodRota FROM @InsertedRota;";


                        // DataCadastro records the local time of creation, separately from the
                        // route's DataInicio.
                        cmd.Parameters.AddWithValue("@DataCadastro", System.DateTime.Now);
                        cmd.Parameters.AddWithValue("@DataInicio", criarRotaParams.dataInicial);
                        cmd.Parameters.AddWithValue("@CodTecnico", criarRotaParams.codigoTecnico);
                        cmd.Parameters.AddWithValue("@Descricao", criarRotaParams.descricaoRota);
                        cmd.Parameters.AddWithValue("@Status", "A");
                        // Every route created here gets "Z" as its MontarRota value.
                        cmd.Parameters.AddWithValue("@MontarRota", "Z");
                        // Coordinates are stored as "lat, lng" with dots whatever the culture:
                        // -23,55 and -46,63 under a comma culture become "-23.55, -46.63".
                        // BuscarRota splits this text back apart at the comma.
                        cmd.Parameters.AddWithValue("@CoordsInicio", $"{criarRotaParams.pontoInicial.latitude.ToString().Replace(',', '.')}, {criarRotaParams.pontoInicial.longitude.ToString().Replace(',', '.')}");
                        cmd.Parameters.AddWithValue("@CoordsFim", $"{criarRotaParams.pontoFinal.latitude.ToString().Replace(',', '.')}, {criarRotaParams.pontoFinal.longitude.ToString().Replace(',', '.')}");
                        cmd.Parameters.AddWithValue("@EnderecoInicio", criarRotaParams.pontoInicial.endereco);
                        cmd.Parameters.AddWithValue("@EnderecoFim", criarRotaParams.pontoFinal.endereco);
                        cmd.Parameters.AddWithValue("@CaminhoRota", criarRotaParams.overviewPolyline);
                        cmd.Parameters.AddWithValue("@Unidade", criarRotaParams.codigoUnidade);

                        // ExecuteScalar returns the single CodRota selected above, and the cast
                        // expects an int.
                        codigoNovaRota = (int)cmd.ExecuteScalar();
                    }

                    // The OSs are linked after commit on a separate connection. If linking fails,
                    // the route just inserted is deleted before the error is passed on.
                    transaction.Commit();
                    try
                    {
                        GravarOSRota(codigoNovaRota, criarRotaParams.descricaoRota, criarRotaParams.usuario, criarRotaParams.oss);
                    }
                    catch
                    {
                        // Runs on the same connection after the commit, outside any transaction,
                        // so the route row is removed. throw; then passes the original error up to
                        // the outer catch.
                        using (SqlCommand cmdRemove = new SqlCommand("DELETE FROM RoteirizacaoOS WHERE CodRota = @CodRota", conn))
                        {
                            cmdRemove.Parameters.AddWithValue("@CodRota", codigoNovaRota);
                            cmdRemove.ExecuteNonQuery();
                        }
                        throw;
                    }
                }


                // Compared as short date strings in the current culture; the notification's result
                // is ignored.
                if (criarRotaParams.dataInicial.ToShortDateString().Equals(System.DateTime.Now.ToShortDateString()))
                {
                    EnviaNotificacaoNovaRota(criarRotaParams.codigoTecnico);
                }

                return codigoNovaRota;
            }
            catch (Exception ex)
            {
                if(ex.Message.Contains("CaminhoRota") || ex.Message.Contains("DataCadastro"))
                {
                    AtualizaBancoScripts.MigrationsRoteirizacaoOSHorus();
                    return GravarNovaRoteirizacaoOS(criarRotaParams);
                }

                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Links a list of OSs to a route in one transaction: one multi-row INSERT into OSsRotas,
        /// then a history line per OS. Priorizada is 0 on every row, and the values are written
        /// into the INSERT text. An exception before Commit leaves the transaction uncommitted, and
        /// disposing the connection rolls it back.
        /// </summary>
        public static void GravarOSRota(long codigoRota, string descricaoRota, string usuarioGravacao, List<OsRotaDto> osList)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.Transaction = transaction;

                        var sqlVinculoRotaOsStringBuilder = new StringBuilder("INSERT INTO OSsRotas (CodRota, CodOS, Priorizada, KmRota, Ordenacao) VALUES ");
                        for (int i = 0; i < osList.Count; i++)
                        {
                            var osRota = osList[i];
                            // Each OS adds a tuple followed by a comma. A kmRota of 0 is written
                            // as 0.001, and the decimal text has its comma replaced by a dot so
                            // SQL can read it. Route 12, OS 345, km 0 and order 1 give (12, 345,
                            // 0, 0.001, 1), and km 1,5 under a comma culture gives 1.5. SQL Server
                            // accepts at most 1000 rows in one VALUES list.
                            sqlVinculoRotaOsStringBuilder.Append($"({codigoRota}, {osRota.codigoOs}, 0, {(osRota.kmRota == 0.0M ? 0.001M : osRota.kmRota).ToString().Replace(",", ".")}, {osRota.ordenacao}),");
                        }
                        // Drops the last character, the trailing comma. With an empty osList it
                        // removes the space after VALUES instead, leaving an INSERT with no rows,
                        // which SQL Server rejects.
                        sqlVinculoRotaOsStringBuilder.Length--;

                        cmd.CommandText = sqlVinculoRotaOsStringBuilder.ToString();
                        cmd.ExecuteNonQuery();

                        foreach (var osRota in osList)
                        {
                            var parametros = new SqlParameter[] { new SqlParameter("@CodInterno", osRota.codigoOs)};

                            // Funcoes.Pesquisa is given a @CodInterno parameter, and string.Empty
                            // is the fallback passed to DefaultString.
                            var eventosOS = AppExtensions.DefaultString(Funcoes.Pesquisa("EventosOS", "OSs", parametros, false), string.Empty);
                            if (eventosOS != "")
                            {
                                eventosOS = eventosOS + "\r\n";
                            }
                            // Uses the same line format as GravaLogVinculoOSRota, with the user
                            // uppercased and the local time.
                            eventosOS = eventosOS + "<" + usuarioGravacao.ToUpper() + " " + string.Format("{0:dd/MM/yyyy HH:mm:ss}", System.DateTime.Now) + "> [Roteirização] OS vínculada a Rota " + descricaoRota;
                            cmd.Parameters.Clear();
                            cmd.CommandText = "UPDATE OSs SET EventosOS=@EventosOS WHERE CodInterno=@CodigoInterno";
                            cmd.Parameters.AddWithValue("@CodigoInterno", osRota.codigoOs);
                            cmd.Parameters.AddWithValue("@EventosOS", eventosOS);
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Updates a route's header: the end point, the optional start point and the route path.
        /// Missing addresses are filled by reverse geocoding first. AlterarRotaValidation requires
        /// codigoRota, usuario and pontoFinal. pontoInicial may be null, and then the stored start
        /// is kept. The OS links are not touched here.
        /// </summary>
        public static void AtualizaRota(AlterarOsRotaParams alterarOsRotaDto)
        {
            try
            {
                if (alterarOsRotaDto.pontoInicial != null && string.IsNullOrWhiteSpace(alterarOsRotaDto.pontoInicial.endereco))
                {
                    alterarOsRotaDto.pontoInicial.endereco = BuscarEndereco(alterarOsRotaDto.pontoInicial.latitude, alterarOsRotaDto.pontoInicial.longitude);
                }

                if (string.IsNullOrWhiteSpace(alterarOsRotaDto.pontoFinal.endereco))
                {
                    alterarOsRotaDto.pontoFinal.endereco = BuscarEndereco(alterarOsRotaDto.pontoFinal.latitude, alterarOsRotaDto.pontoFinal.longitude);
                }

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.Connection = conn;
                        // Runs the routing migrations before each update; this is the same call
                        // the readers make when CaminhoRota is reported missing.
                        AtualizaBancoScripts.MigrationsRoteirizacaoOSHorus();

                        // Each optional start line ends with a comma, so the fixed CoordsFim line
                        // can follow whether or not those lines are present.
                        var query = $@"
                            UPDATE RoteirizacaoOS 
                            SET 
                                {(alterarOsRotaDto?.pontoInicial != null ? "CoordsInicio = @CoordsInicio," : string.Empty)}
                                {(alterarOsRotaDto?.pontoInicial != null ? "EnderecoInicio = @EnderecoInicio," : string.Empty)}
                                CoordsFim = @CoordsFim,
                                EnderecoFim = @EnderecoFim,
                                CaminhoRota = @CaminhoRota
                            WHERE 
                                CodRota = @CodigoRota";

                        cmd.CommandText = query;
                        cmd.Transaction = transaction;

                        // A null or blank polyline is stored as an empty string.
                        var caminho = string.IsNullOrWhiteSpace(alterarOsRotaDto.overviewPolyline) ? "" : alterarOsRotaDto.overviewPolyline;

                        cmd.Parameters.AddWithValue("@CodigoRota", alterarOsRotaDto.codigoRota);
                        cmd.Parameters.AddWithValue("@CaminhoRota", caminho);
                        cmd.Parameters.AddWithValue("@CoordsFim", $"{alterarOsRotaDto.pontoFinal.latitude.ToString().Replace(',', '.')}, {alterarOsRotaDto.pontoFinal.longitude.ToString().Replace(',', '.')}");
                        cmd.Parameters.AddWithValue("@EnderecoFim", alterarOsRotaDto.pontoFinal.endereco);

                        if (alterarOsRotaDto?.pontoInicial != null)
                        {
                            cmd.Parameters.AddWithValue("@CoordsInicio", $"{alterarOsRotaDto.pontoInicial.latitude.ToString().Replace(',', '.')}, {alterarOsRotaDto.pontoInicial.longitude.ToString().Replace(',', '.')}");
                            cmd.Parameters.AddWithValue("@EnderecoInicio", alterarOsRotaDto.pontoInicial.endereco);
                        }

                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
            catch (Exception erro)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, erro.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw erro;
            }
        }

        /// <summary>
        /// Checks, in order, that the parameters and route code are present, then the user, then
        /// the end point. It throws InvalidRuleException with the first failing message, and a null
        /// object fails the first check.
        /// </summary>
        public static void AlterarRotaValidation(AlterarOsRotaParams alterarOsRotaParams)
        {
            if (alterarOsRotaParams == null || alterarOsRotaParams?.codigoRota == 0)
            {
                throw new InvalidRuleException("Deve ser informado o código da rota");
            }

            if (string.IsNullOrWhiteSpace(alterarOsRotaParams.usuario))
            {
                throw new InvalidRuleException("Deve ser informado o usuário da edição");
            }

            if (alterarOsRotaParams?.pontoFinal == null)
            {
                throw new InvalidRuleException("Deve ser informado um ponto final para rota");
            }
        }

        /// <summary>
        /// Checks the creation parameters in order and throws InvalidRuleException at the first
        /// failure. Unit and technician must be above 0, user and description non-blank, and the
        /// start date not DateTime.MinValue. For the points, only the start latitude and the end
        /// longitude are tested, with a value of 0 counting as missing.
        /// </summary>
        public static void CriarRotaValidation(CriarRotaParams criarRotaParams)
        {
            if (criarRotaParams.codigoUnidade <= 0)
            {
                throw new InvalidRuleException("É obrigatório informar a unidade da rota");
            }

            if (criarRotaParams.codigoTecnico <= 0)
            {
                throw new InvalidRuleException("É obrigatório informar o código do técnico da rota");
            }

            if (string.IsNullOrWhiteSpace(criarRotaParams.usuario))
            {
                throw new InvalidRuleException("É obrigatório informar o usuário de gravação da rota");
            }

            if (string.IsNullOrWhiteSpace(criarRotaParams.descricaoRota))
            {
                throw new InvalidRuleException("É obrigatório informar a descrição da rota");
            }

            if (criarRotaParams.dataInicial == DateTime.MinValue)
            {
                throw new InvalidRuleException("É obrigatório informar a data incial da rota");
            }

            if (criarRotaParams.pontoInicial.latitude == 0)
            {
                throw new InvalidRuleException("É obrigatório informar o Ponto incial da rota");
            }

            if (criarRotaParams.pontoFinal.longitude == 0)
            {
                throw new InvalidRuleException("É obrigatório informar o Ponto final da rota");
            }
        }

        /// <summary>
        /// Rejects an OS edit that would disturb OSs already started. An OS counts as started when
        /// its status is not "A" or its link is attended. For each started OS, the edit fails if
        /// the new list marks it as reordered or leaves it out. Example: the route holds OS 10
        /// (status F) and OS 11 (open); a list with only 11 fails on 10, and so does a list marking
        /// 10 as reordered. An empty or missing list fails with Parâmetros inválidos.
        /// </summary>
        public static void AlterarRotaOSsValidation(AlterarOsRotaParams alterarOsRotaParams, RotaV2 rotaAtual)
        {
            if (alterarOsRotaParams?.oss == null || !alterarOsRotaParams.oss.Any())
            {
                throw new InvalidRuleException("Parâmetros inválidos");
            }

            // These LINQ queries are lazy and are evaluated again on each Contains in the loop
            // below.
            var codigosOSsAlteracao = alterarOsRotaParams.oss.Select(osRoute => osRoute.codigoOs);

            // OSs already started or attended.
            IEnumerable<int> codigosOSsAtendidas = rotaAtual.oss
                .Where(osRoute => !osRoute.os.status.Equals("A") || osRoute.atendida)
                .Select(osRoute => osRoute.os.codigo);

            IEnumerable<int> codigosOsReordenada = alterarOsRotaParams.oss
                .Where(osRoute => osRoute.reordenada)
                .Select(osRoute => osRoute.codigoOs);


            foreach (var codigoOsAtendida in codigosOSsAtendidas)
            {
                if (codigosOsReordenada.Contains(codigoOsAtendida))
                {
                    // Find returns a match here because the code came from rotaAtual.oss. The
                    // message shows the OS number, not the code.
                    OSRota osRota = rotaAtual.oss.Find(os => os.os.codigo.Equals(codigoOsAtendida));
                    throw new InvalidRuleException($"A OS {osRota.os.numero} iniciou atendimento, o trajeto deve ser calculado novamente!");
                }

                if (!codigosOSsAlteracao.Contains(codigoOsAtendida))
                {
                    OSRota osRota = rotaAtual.oss.Find(os => os.os.codigo.Equals(codigoOsAtendida));
                    throw new InvalidRuleException($"A OS {osRota.os.numero} iniciou atendimento e não pode ser removida, o trajeto deve ser calculado novamente!");
                }
            }
        }

        /// <summary>
        /// Rewrites KmRota and Ordenacao for each given link, matched by CodOsRota within the
        /// route, in one transaction. A link code that is not in that route updates nothing and
        /// raises no error. Unlike the inserts, a kmRota of 0 is stored as 0.
        /// </summary>
        public static void AlterarOrdemOsRota(long codigoRota, List<OsRotaDto> ossRota)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    var transaction = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    using (SqlCommand cmd = new SqlCommand("", conn, transaction))
                    {
                        cmd.Connection = conn;
                        // Runs the routing migrations first; this is the same call BuscarRota
                        // makes when Ordenacao is reported missing.
                        AtualizaBancoScripts.MigrationsRoteirizacaoOSHorus();

                        foreach(var os in ossRota)
                        {
                            cmd.CommandText = @"
                                UPDATE OSsRotas 
                                SET 
                                    KmRota = @KmRota, 
                                    Ordenacao = @Ordenacao
                                WHERE 
                                    CodRota = @CodigoRota
                                    AND CodOsRota = @CodigoOsRota";

                            cmd.Parameters.AddWithValue("@KmRota", os.kmRota);
                            cmd.Parameters.AddWithValue("@Ordenacao", os.ordenacao);
                            cmd.Parameters.AddWithValue("@CodigoRota", codigoRota);
                            cmd.Parameters.AddWithValue("@CodigoOsRota", os.codigo);

                            cmd.ExecuteNonQuery();
                            // Clearing after each run lets the next iteration add the same
                            // parameter names again.
                            cmd.Parameters.Clear();
                        }
                        
                        // Commits only after every link is updated. An exception before this
                        // leaves the transaction uncommitted, and it is rolled back when the
                        // connection is disposed.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception erro)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, erro.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw erro;
            }
        }
    }
}
