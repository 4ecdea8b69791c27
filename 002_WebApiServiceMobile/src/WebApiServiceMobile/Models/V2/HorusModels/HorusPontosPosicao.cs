/*
 * Loads people positions, service orders and salesperson activity from SQL Server through ADO.NET
 * and turns the rows into model objects for map and list views. Private builders return SQL text
 * that the public methods put on a SqlCommand; where a builder emits parameter names, the caller
 * must attach values under exactly those names. Each public method opens and disposes its own
 * connection, keeps nothing between calls, and logs any failure through LogHandler before
 * rethrowing. People come from the newest Geolocalização row per client, and technicians (type Z)
 * and salespeople (type V) are told apart by Clientes.Tipo.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WebApiServiceMobile.Constants;
using WebApiServiceMobile.Handlers;
using System.Reflection;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Exceptions;
using System.Data;
using System.Runtime.InteropServices;
using System.Linq;
using static MyApp.AppDefaults;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is kept from one call to the next; every
    /// result is rebuilt from the database and the helper classes each method calls.
    /// </summary>
    public class HorusPontosPosicao
    {
        private static string AdicionaParametrosLista(SqlCommand cmd, string prefixo, IList<string> valores)
        {
            var parametros = new List<string>();

            for (var index = 0; index < valores.Count; index++)
            {
                var nome = string.Format("@{0}{1}", prefixo, index);
                parametros.Add(nome);
                // A null entry is sent as an empty string, so it matches '' in the query rather
                // than NULL; every value goes in as a string whatever the column type, leaving any
                // conversion to the database.
                cmd.Parameters.AddWithValue(nome, valores[index] ?? string.Empty);
            }

            return string.Join(",", parametros);
        }

        /// <summary>
        /// Builds the position query used by listarPessoas. The package ID list sits only inside
        /// the LEFT JOIN condition on DispositivosMobile, so consultaVendedor changes which device
        /// rows can match, and with them UsuarioLogado, but not which people come back. With
        /// consultaVendedor true five package IDs are accepted, otherwise three. A non-empty
        /// unidades is inserted as-is into the unit IN list, so it must already be valid SQL text
        /// such as the names from AdicionaParametrosLista; only when it is empty is the plain
        /// unidade number written in.
        /// </summary>
        private static string ScriptConsulta(bool consultaVendedor, int unidade, string unidades)
        {
            // The trailing AND lets this text sit in placeholder {0} directly in front of the
            // remaining join conditions.
            var idPacoteVendaIn = consultaVendedor
                        ? string.Format("dm.IDPacote IN ('{0}', '{1}', '{2}', '{3}' , '{4}' ) AND",
                            Aplicacoes.ServiceProspectMobile.ID_PACOTE,
                            Aplicacoes.ServiceProspectMobile.ID_PACOTE_IOS,
                            Aplicacoes.ServiceOsSupervisor.ID_PACOTE,
                            Aplicacoes.ServiceOSMobile.ID_PACOTE,
                            Aplicacoes.ServiceOSMobile.ID_PACOTE_IOS)
                        : string.Format("dm.IDPacote IN ('{0}', '{1}' , '{2}' ) AND",
                            Aplicacoes.ServiceOsSupervisor.ID_PACOTE,
                            Aplicacoes.ServiceOSMobile.ID_PACOTE,
                            Aplicacoes.ServiceOSMobile.ID_PACOTE_IOS
                        );

            // Each person appears through the newest of today's Geolocalização rows: the subquery
            // keeps the highest CodInterno per CodCliente among rows whose DataEvento falls on the
            // current date, so anyone with no position today is left out. A technician's last
            // notification is the OSNotificações row with the highest CodInterno for that Técnico,
            // which also leads to the order through PlanílhaOS. Battery text comes from that
            // notification for type Z and from the position row otherwise. QtdAcaoVenda and
            // QtdOrcamento count today's actions and budgets for the person, and a missing device
            // row makes UsuarioLogado 1.
            var script = string.Format(@"SELECT DISTINCT geo.CodCliente,
                           c.nome,
                           c.Tipo,
                           ISNULL(c.Gecom, 0) Gerente,
                           geo.DataEvento,
                           geo.Latitude,
                           geo.Longitude,
                           geo.Atividade,  
                           ISNULL(c.AceitandoOS, 0) AS AceitandoOS,
                           osn.Data AS ultNotificaDt,
                           osn.TipoNotificação AS ultNotificaTipo,
                           CASE c.Tipo WHEN 'Z' THEN osn.InfoBateria
			                    ELSE geo.InfoBateria
	                       END AS InfoBateria,
                           o.Ordem AS ultNotificaOS,
                           o.Status AS StatusOS,
                           ISNULL((SELECT COUNT(CodAção) FROM ProspectsAçãoVendas WHERE Vendedor = geo.CodCliente AND CAST(Data AS DATE) = CAST(GETDATE() AS DATE)), 0) AS QtdAcaoVenda,
                           ISNULL((SELECT COUNT(CodInterno) FROM Orçamentos WHERE Vendedor = geo.CodCliente AND CAST(Emissão AS DATE) = CAST(GETDATE() AS DATE)),0) AS QtdOrcamento,
                           ISNULL(dm.UsuarioLogado, 1) AS UsuarioLogado
                    FROM Geolocalização geo
                    INNER JOIN Clientes c ON (c.CodCliente = geo.CodCliente)
                    LEFT JOIN OSNotificações osn ON (osn.Técnico = geo.CodCliente
                                                 AND osn.CodInterno = (SELECT MAX(CodInterno) 
										                               FROM OSNotificações
										                               WHERE Técnico = geo.CodCliente))
                    LEFT JOIN OSs o ON (o.Planílha = osn.PlanílhaOS)
                    LEFT JOIN Senhas s ON (s.Funcionário = c.CodCliente)
                    LEFT JOIN DispositivosMobile dm ON (
                                                                {0} 
                                                                dm.IDUsuário = s.IDUsuário 
                                                                AND dm.Habilitado = 1 
                                                                AND (dm.UsuarioLogado = 1 OR dm.UsuarioLogado IS NULL)
                                                            )
                    WHERE c.Tipo in ('V', 'Z') AND
                            ISNULL(Inativo, 0) = 0 AND
                            c.Unidade IN ( {1}  ) AND
                            geo.CodInterno IN (
                                                SELECT MAX(CodInterno) 
                                                    FROM Geolocalização 
                                                WHERE CAST(DataEvento As DATE) = CAST(GETDATE() As DATE)
                                                GROUP BY Geolocalização.CodCliente
                                            )",
                idPacoteVendaIn,
                string.IsNullOrEmpty(unidades) ? unidade.ToString() : unidades);

            return script;
        }

        /// <summary>
        /// Builds the map query for BuscarTecnicosMapa. Unlike ScriptConsulta, a latest position
        /// can be up to 30 days old, while the joined notification must be from today, so someone
        /// last seen on an earlier day comes back with null notification columns. tipo is placed
        /// between quotes and unidades is joined as plain numbers: for tipo "Z" and unidades [1, 4]
        /// the filter reads c.Tipo in ('Z') and c.Unidade IN (1,4). The manager name comes from a
        /// second read of Clientes keyed by ISNULL(c.Gecom, 0).
        /// </summary>
        private static string ScriptConsultaV2(List<int> unidades, string tipo)
        {
            string script = string.Format(@"SELECT DISTINCT
                        geo.CodCliente,
                        c.nome,
                        ISNULL(c.Fone1, c.Celular) Telefone,
                        s.Usuário AS NomeUsuario,
                        c.Unidade,
                        ISNULL(c.Gecom, 0) Gerente,
                        g.Nome NomeGerente,
                        geo.Latitude,
                        geo.Longitude,
                        geo.Atividade,  
                        ISNULL(c.AceitandoOS, 0) AS AceitandoOS,
                        geo.DataEvento AS ultNotificaDt,
                        osn.TipoNotificação AS ultNotificaTipo,
                        CASE c.Tipo WHEN 'Z' THEN osn.InfoBateria
			                ELSE geo.InfoBateria
	                    END AS InfoBateria,
                        o.Ordem AS ultNotificaOS
                    FROM Geolocalização geo
                    INNER JOIN Clientes c ON (c.CodCliente = geo.CodCliente)
                    LEFT JOIN (Select CC.CodCliente, CC.Nome From Clientes CC) g ON (g.CodCliente = ISNULL(c.Gecom, 0))
                    LEFT JOIN OSNotificações osn ON (osn.CodInterno = (
                        SELECT MAX(oosn.CodInterno) 
                        FROM OSNotificações oosn 
                        WHERE oosn.Técnico = geo.CodCliente AND CAST(Data AS DATE) = CAST(GETDATE() AS DATE))
                    )
                    LEFT JOIN OSs o ON (o.Planílha = osn.PlanílhaOS)
                    LEFT JOIN Senhas s ON (s.Funcionário = c.CodCliente)
                    LEFT JOIN DispositivosMobile dm ON (
                        dm.IDPacote IN ('{0}', '{1}' , '{2}' )
                        AND dm.IDUsuário = s.IDUsuário 
                        AND dm.Habilitado = 1 
                        AND (dm.UsuarioLogado = 1 OR dm.UsuarioLogado IS NULL)
                    )
                    WHERE 
                        c.Tipo in ('{3}') 
                        AND ISNULL(Inativo, 0) = 0 
                        AND c.Unidade IN ({4}) 
                        AND geo.CodInterno IN (
                            SELECT MAX(Geolocalização.CodInterno) 
                                FROM Geolocalização 
                            WHERE DataEvento >= DATEADD(DAY, -30, GETDATE())
                            GROUP BY Geolocalização.CodCliente
                        )",
                Aplicacoes.ServiceOsSupervisor.ID_PACOTE,
                Aplicacoes.ServiceOSMobile.ID_PACOTE,
                Aplicacoes.ServiceOSMobile.ID_PACOTE_IOS,
                tipo,
                string.Join(",", unidades));

            return script;

        }

        private static string ScriptConsultaVendedores(List<int> unidades)
        {
            var parametros = new List<string>();

            for (var index = 0; index < unidades.Count; index++)
            {
                parametros.Add(string.Format("@unidade{0}", index));
            }

            var parametrosString = string.Join(",", parametros);

            // Returns the same columns as ScriptConsultaV2, so rows are read with the same field
            // names; what differs is the fixed type 'V', the two device package IDs and the
            // same-day position window.
            string script = string.Format(@"SELECT DISTINCT
                        geo.CodCliente,
                        c.nome,
                        ISNULL(c.Fone1, c.Celular) Telefone,
                        s.Usuário AS NomeUsuario,
                        c.Unidade,
                        ISNULL(c.Gecom, 0) Gerente,
                        g.Nome NomeGerente,
                        geo.Latitude,
                        geo.Longitude,
                        geo.Atividade,  
                        ISNULL(c.AceitandoOS, 0) AS AceitandoOS,
                        geo.DataEvento AS ultNotificaDt,
                        osn.TipoNotificação AS ultNotificaTipo,
                        CASE c.Tipo WHEN 'Z' THEN osn.InfoBateria
			                ELSE geo.InfoBateria
	                    END AS InfoBateria,
                        o.Ordem AS ultNotificaOS
                    FROM Geolocalização geo
                    INNER JOIN Clientes c ON (c.CodCliente = geo.CodCliente)
                    LEFT JOIN (Select CC.CodCliente, CC.Nome From Clientes CC) g ON (g.CodCliente = ISNULL(c.Gecom, 0))
                    LEFT JOIN OSNotificações osn ON (osn.CodInterno = (
                        SELECT MAX(oosn.CodInterno) 
                        FROM OSNotificações oosn 
                        WHERE oosn.Técnico = geo.CodCliente AND CAST(Data AS DATE) = CAST(GETDATE() AS DATE))
                    )
                    LEFT JOIN OSs o ON (o.Planílha = osn.PlanílhaOS)
                    LEFT JOIN Senhas s ON (s.Funcionário = c.CodCliente)
                    LEFT JOIN DispositivosMobile dm ON (
                        dm.IDPacote IN ('{0}', '{1}')
                        AND dm.IDUsuário = s.IDUsuário 
                        AND dm.Habilitado = 1 
                        AND (dm.UsuarioLogado = 1 OR dm.UsuarioLogado IS NULL)
                    )
                    WHERE 
                        c.Tipo in ('V') 
                        AND ISNULL(Inativo, 0) = 0 
                        AND c.Unidade IN ({2}) 
                        AND geo.CodInterno IN (
                            SELECT MAX(Geolocalização.CodInterno) 
                                FROM Geolocalização 
                            WHERE CAST(DataEvento As DATE) = CAST(GETDATE() As DATE)
                            GROUP BY Geolocalização.CodCliente
                        )",
                Aplicacoes.ServiceProspectMobile.ID_PACOTE,
                Aplicacoes.ServiceProspectMobile.ID_PACOTE_IOS,
                parametrosString);

            return script;

        }

        /// <summary>
        /// Returns technicians and salespeople in the given units who have a position recorded
        /// today. Units come from unidades as a comma-separated list, or from unidade alone when
        /// unidades is empty, each piece becoming one parameter. listaVendedor only widens the
        /// device join in ScriptConsulta. The optional getec and tecnico filters apply to type Z,
        /// gecom and vendedor to type V, with 0 meaning no filter; they run in memory after all
        /// rows are read.
        /// </summary>
        public static List<Pessoa> listarPessoas(int unidade, bool listaVendedor, string unidades = "", int getec = 0, int gecom = 0, int tecnico = 0, int vendedor = 0)
        {

            try
            {
                List<Pessoa> listaPessoaAux = new List<Pessoa>();
                List<Pessoa> listaRetorno = new List<Pessoa>();

                // The active schedules are loaded once, before the connection opens, so each row
                // can find its schedule description in memory.
                var listaCompleta = Agenda.BuscarAgendamentosAtivos();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        // These three calls receive the command while it has no text or parameters
                        // yet; this query's parameters and text are attached only after they
                        // return.
                        AtualizaBancoScripts.AdicionaInformacaoBateria(cmd);
                        AtualizaBancoScripts.AdicionaInformacaoBateriaGeolocalizacao(cmd);
                        AtualizaBancoScripts.AdicionaCampoUsuario(cmd);

                        // Example: unidades "2,5" gives @unidade0 = "2" and @unidade1 = "5";
                        // unidades "" with unidade 3 gives only @unidade0 = "3". Split does not
                        // trim, so "2, 5" sends " 5" as the second value.
                        var parametrosUnidades = AdicionaParametrosLista(cmd, "unidade", string.IsNullOrEmpty(unidades) ? new[] { unidade.ToString() } : unidades.Split(','));

                        // Since the parameter list is never empty, the unit IN list in the script
                        // always holds parameter names.
                        cmd.CommandText = string.Format("{0}", ScriptConsulta(listaVendedor, unidade, parametrosUnidades));
                        // CommandTimeout is in seconds, so the query may run for up to four
                        // minutes before SqlClient stops waiting.
                        cmd.CommandTimeout = 240;

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // A row whose longitude reads as 0 is skipped; latitude is not
                                // checked here, whereas the map methods require both coordinates
                                // to be nonzero.
                                if (DefaultDouble(dr["Longitude"], 0) != 0)
                                {
                                    if (DefaultDouble(dr["Longitude"], 0) != 0)
                                    {
                                        // descricaoAgendamento takes the first active schedule
                                        // whose codVendedor equals this CodCliente and calls its
                                        // ToString; with no match Find returns null and the ?.
                                        // operator leaves the field null.
                                        Pessoa pessoa = new Pessoa
                                        {
                                            codigo = DefaultInt(dr["CodCliente"], 0),
                                            nome = DefaultString(dr["Nome"], ""),
                                            tipo = DefaultString(dr["Tipo"], ""),
                                            ultimoEvento = DefaultDateTime(dr["DataEvento"]),
                                            latitude = DefaultDouble(dr["Latitude"], 0),
                                            longitude = DefaultDouble(dr["Longitude"], 0),
                                            gerente = DefaultInt(dr["Gerente"], 0),
                                            informacaoBateria = DefaultString(dr["InfoBateria"], "Sem informações da bateria."),
                                            descricaoAgendamento = listaCompleta.Find(agendamento => agendamento.codVendedor == DefaultInt(dr["CodCliente"], 0))?.ToString()
                                        };

                                        // Status is chosen in priority order: a nonzero Atividade
                                        // gives "O" even when AceitandoOS is set, then AceitandoOS
                                        // gives "E", and anything else "F". Example: Atividade 0
                                        // with AceitandoOS 1 gives "E"; Atividade 42 with
                                        // AceitandoOS 1 gives "O".
                                        if (DefaultInt(dr["Atividade"], 0) != 0)
                                        {
                                            pessoa.status = "O";
                                        }
                                        else if (DefaultBoolean(dr["AceitandoOS"]))
                                        {
                                            pessoa.status = "E";
                                        }
                                        else
                                        {
                                            pessoa.status = "F";
                                        }

                                        //quando é tecnico busca os dados de ultima notificacão e status da OS
                                        if (pessoa.tipo == "Z")
                                        {
                                            // Only technicians take the notification and order
                                            // columns; for salespeople these fields keep their
                                            // defaults apart from ultNotificaTipo, set below.
                                            pessoa.ultNotificaDt = DefaultDateTime(dr["ultNotificaDt"]);
                                            pessoa.ultNotificaTipo = DefaultString(dr["ultNotificaTipo"], "");
                                            pessoa.ultNotificaOS = DefaultInt(dr["ultNotificaOS"], 0);
                                            pessoa.statusOs = DefaultString(dr["StatusOS"], "");

                                            // The raw notification codes "In" and "Out" are
                                            // rewritten as "Online" and "Offline"; any other type
                                            // is kept as read.
                                            if (pessoa.ultNotificaTipo == "In")
                                                pessoa.ultNotificaTipo = "Online";

                                            if (pessoa.ultNotificaTipo == "Out")
                                                pessoa.ultNotificaTipo = "Offline";
                                        }

                                        //quando é vendedor busca o último evento realizado
                                        if (pessoa.tipo == "V")
                                        {
                                            // One extra call per salesperson row; its result
                                            // stands in for the notification columns, which are
                                            // not read for type V.
                                            pessoa.ultNotificaTipo = Cliente.BuscaUltimoEventoVendedor(DefaultInt(dr["CodCliente"], 0));
                                        }

                                        listaPessoaAux.Add(pessoa);
                                    }
                                }
                            }
                        }
                    }
                }

                // Technicians are added first and salespeople second, so the result is grouped by
                // type in that order whatever the row order was. In this pass getec 0 accepts any
                // manager and otherwise must equal gerente, the value read from Gecom; then
                // tecnico 0 accepts everyone left and otherwise keeps only that code. Example:
                // getec 12 with tecnico 0 keeps every type Z person whose gerente is 12.
                listaRetorno.AddRange(listaPessoaAux.FindAll(x =>
                    {
                        if (x.tipo == "Z")
                        {
                            if ((getec > 0 ? x.gerente == getec : true))
                                if (tecnico == 0)
                                    return true;
                                else
                                    return x.codigo == tecnico;
                        }
                        return false;
                    }).ToList()
                );

                // Same rule for salespeople with gecom and vendedor. Since the query returns only
                // types V and Z, each row read ends up in at most one of the two passes.
                listaRetorno.AddRange(listaPessoaAux.FindAll(x =>
                    {
                        if (x.tipo == "V")
                        {
                            if ((gecom > 0 ? x.gerente == gecom : true))
                                if (vendedor == 0)
                                    return true;
                                else
                                    return x.codigo == vendedor;
                        }
                        return false;
                    }
                    ).ToList()
                );

                return listaRetorno;
            }
            catch (Exception exc)
            {
                // Logs the method and class names with the message, then rethrows so the caller
                // still sees the failure.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Returns technicians (type Z) in the given units whose latest position is at most 30 days
        /// old, each with a map status taken from today's last notification. unidades is joined
        /// into the SQL text as numbers, so it needs at least one entry for the IN list to be
        /// complete.
        /// </summary>
        public static List<TecnicoMapaV2> BuscarTecnicosMapa(List<int> unidades)
        {
            try
            {
                // Writes an alert log entry with method and class name on every call, before any
                // database work.
                LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);

                var listaRetorno = new List<TecnicoMapaV2>();


                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;

                        AtualizaBancoScripts.AdicionaInformacaoBateria(cmd);
                        AtualizaBancoScripts.AdicionaInformacaoBateriaGeolocalizacao(cmd);
                        AtualizaBancoScripts.AdicionaCampoUsuario(cmd);

                        // No parameters are attached here: ScriptConsultaV2 writes both the units
                        // and the type into the SQL text.
                        cmd.CommandText = string.Format("{0}", ScriptConsultaV2(unidades, "Z"));
                        cmd.CommandTimeout = 240;

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var latitude = DefaultDouble(dr["Latitude"]);
                                var longitude = DefaultDouble(dr["Longitude"]);
                                // Both coordinates must be nonzero; a row at latitude 0 or
                                // longitude 0 is treated as having no position and is left off the
                                // map.
                                if (latitude != 0 && longitude != 0)
                                {
                                    // dataUltimaNotificacao is filled from ultNotificaDt, which
                                    // this query takes from geo.DataEvento, so it holds the
                                    // position time as text rather than the notification time.
                                    // tipoUltimaNotificacao is read with "Offline" as its default
                                    // and trimmed, so trailing spaces cannot defeat the exact
                                    // matches in the switch below.
                                    var tecnicoMapa = new TecnicoMapaV2
                                    {
                                        codigoUnidade = DefaultInt(dr["Unidade"]),
                                        codigo = DefaultInt(dr["CodCliente"]),
                                        nome = DefaultString(dr["Nome"]),
                                        telefone = Funcoes.RemoveCaracteresCPFCNPJ(DefaultString(dr["Telefone"])),
                                        nomeUsuario = DefaultString(dr["NomeUsuario"], ""),
                                        codigoGerente = DefaultInt(dr["Gerente"]),
                                        nomeGerente = DefaultString(dr["NomeGerente"]),
                                        latitude = DefaultDouble(dr["Latitude"]),
                                        longitude = DefaultDouble(dr["Longitude"]),
                                        nivelBateria = DefaultString(dr["InfoBateria"], "Sem informações da bateria."),
                                        osUltimaNotificacao = DefaultInt(dr["ultNotificaOS"]),
                                        dataUltimaNotificacao = DefaultString(dr["ultNotificaDt"]),
                                        tipoUltimaNotificacao = DefaultString(dr["ultNotificaTipo"], "Offline").Trim()
                                    };

                                    // Maps the notification type to one of four map states.
                                    // Example: "Em Pausa" gives "emAtendimento", "In" gives
                                    // "disponivel", "Em Deslocamento" gives "emDeslocamento", and
                                    // both "Out" and "Offline" give "offline".
                                    switch (tecnicoMapa.tipoUltimaNotificacao)
                                    {
                                        case "Cancelamento":
                                        case "Cancelou Atendimento":
                                        case "Encerrada":
                                        case "Online":
                                        case "In":
                                        case "Encerrou Atendimento":
                                            tecnicoMapa.status = "disponivel";
                                            break;
                                        case "Em Deslocamento":
                                            tecnicoMapa.status = "emDeslocamento";
                                            break;
                                        case "No Local":
                                        case "Em Pausa":
                                            tecnicoMapa.status = "emAtendimento";
                                            break;
                                        case "Offline":
                                        case "Out":
                                            tecnicoMapa.status = "offline";
                                            break;
                                        // Any type not listed above, including an empty one, is
                                        // also shown as offline.
                                        default:
                                            tecnicoMapa.status = "offline";
                                            break;
                                    }
                                    listaRetorno.Add(tecnicoMapa);
                                }
                            }
                        }
                    }
                }

                return listaRetorno;
            }
            catch (Exception exc)
            {
                // The unit list is appended right after the message with no separator: a message
                // "Timeout expired." with units [1, 4] is logged as "Timeout expired.1,4".
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message + string.Join(",", unidades), MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Returns salespeople (type V) in the given units with a position today, each with a
        /// status from their last sales event and, when one exists, an active schedule description.
        /// Unlike BuscarTecnicosMapa, unit values travel as parameters, so the placeholders from
        /// ScriptConsultaVendedores and the loop below must agree on count and names.
        /// </summary>
        public static List<VendedorMapaV2> BuscarVendedoresMapa(List<int> unidades)
        {
            try
            {
                LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);

                var listaVendedorMapa = new List<VendedorMapaV2>();
                var listaCompleta = Agenda.BuscarAgendamentosAtivos();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        AtualizaBancoScripts.AdicionaInformacaoBateria(cmd);
                        AtualizaBancoScripts.AdicionaInformacaoBateriaGeolocalizacao(cmd);
                        AtualizaBancoScripts.AdicionaCampoUsuario(cmd);

                        // The script names @unidade0 to @unidade{n-1} for the n units passed; the
                        // loop below attaches exactly those names, each with its int value.
                        cmd.CommandText = string.Format("{0}", ScriptConsultaVendedores(unidades));

                        // Parameters are added after CommandText is assigned; SqlCommand only
                        // needs both in place before ExecuteReader.
                        for (var index = 0; index < unidades.Count; index++)
                        {
                            cmd.Parameters.AddWithValue(string.Format("@unidade{0}", index), unidades[index]);
                        }

                        cmd.CommandTimeout = 240;

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var latitude = DefaultDouble(dr["Latitude"]);
                                var longitude = DefaultDouble(dr["Longitude"]);
                                if (latitude != 0 && longitude != 0)
                                {
                                    var vendedor = new VendedorMapaV2
                                    {
                                        codigoUnidade = DefaultInt(dr["Unidade"]),
                                        codigo = DefaultInt(dr["CodCliente"]),
                                        nome = DefaultString(dr["Nome"]),
                                        nomeUsuario = DefaultString(dr["NomeUsuario"], ""),
                                        codigoGerente = DefaultInt(dr["Gerente"]),
                                        nomeGerente = DefaultString(dr["NomeGerente"]),
                                        latitude = DefaultDouble(dr["Latitude"]),
                                        longitude = DefaultDouble(dr["Longitude"]),
                                        nivelBateria = DefaultString(dr["InfoBateria"], "Sem informações da bateria."),
                                        osUltimaNotificacao = DefaultInt(dr["ultNotificaOS"]),
                                        dataUltimaNotificacao = DefaultString(dr["ultNotificaDt"]),
                                        tipoUltimaNotificacao = DefaultString(dr["ultNotificaTipo"], "Offline"),
                                        telefone = Funcoes.RemoveCaracteresCPFCNPJ(DefaultString(dr["Telefone"])),
                                        descricaoAgendamento = listaCompleta.Find(agendamento => agendamento.codVendedor == DefaultInt(dr["CodCliente"], 0))?.ToString()
                                    };

                                    // The value read from the query is overwritten here, so the
                                    // switch below depends only on BuscaUltimoEventoVendedor; the
                                    // call happens for every row with a position, including rows
                                    // later dropped as duplicates.
                                    vendedor.tipoUltimaNotificacao = Cliente.BuscaUltimoEventoVendedor(DefaultInt(dr["CodCliente"], 0));

                                    // Three event names mark the salesperson as busy with
                                    // "emAtendimento"; every other result, including null, falls
                                    // to the default and gives "disponivel".
                                    switch (vendedor.tipoUltimaNotificacao)
                                    {
                                        case "Ação de Venda":
                                            vendedor.status = "emAtendimento";
                                            break;
                                        case "Abertura de Orçamento":
                                            vendedor.status = "emAtendimento";
                                            break;
                                        case "Cadastro de Prospect":
                                            vendedor.status = "emAtendimento";
                                            break;
                                        default:
                                            vendedor.status = "disponivel";
                                            break;
                                    }
                                    // DISTINCT removes only identical rows, and the join to Senhas
                                    // can yield several rows per CodCliente that differ in
                                    // NomeUsuario; only the first row read for a code is kept.
                                    if (!listaVendedorMapa.Exists(vendedorResult => vendedorResult.codigo == vendedor.codigo))
                                    {
                                        listaVendedorMapa.Add(vendedor);
                                    }
                                }
                            }
                        }
                    }
                }

                return listaVendedorMapa;
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message + string.Join(",", unidades), MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Returns open and pending service orders (Status A or P) of active technicians in the
        /// given units, each with a status, when listaOS is true; when it is false no query runs
        /// and the list comes back empty. Optional filters are tipoOS as a comma list, one
        /// prioridade code, and gecom, getec and tecnico, where 0 means no filter. An order with
        /// several auxiliary technicians arrives as several rows and is merged into one entry.
        /// </summary>
        public static List<OSsTecnicos> listarOSs(int unidade, int tecnico, bool listaOS, int gecom, int getec, string tipoOS = "", string unidades = "", string prioridade = "")
        {

            try
            {

                List<OSsTecnicos> listaRetorno = new List<OSsTecnicos>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();

                        if (listaOS == true)
                        {
                            // The CTEs restrict technicians to active type Z clients in the units,
                            // take the newest notification date per order sheet, and list
                            // addresses with the client's main address as CodInterno 0 beside the
                            // extra ones, so ISNULL(OSs.CodEndereço, 0) picks the main address
                            // when an order has none. Coordinates come from the client record or
                            // from the order's extra address. Prazo is DataEntrega for unscheduled
                            // orders, otherwise DataAgenda combined with FimAgenda plus two days.
                            // The text ends with a space after the status filter, so the clauses
                            // appended below can start with AND.
                            string query = string.Format(@"
                                WITH 
                                cliente AS (
                                    SELECT CodCliente, Nome 
                                    FROM Clientes 
                                    WHERE 
                                        Tipo IN ('Z') 
                                        AND ISNULL(Inativo, 0) = 0 
                                        AND Unidade IN ({0}) 
                                ),
                                notificacoes AS (SELECT MAX(Data) AS Data, PlanílhaOS FROM OSNotificações GROUP BY PlanílhaOS),
                                enderecos as (
	                                Select 0 CodInterno, CodCliente, Bairro  From Clientes Union All
	                                Select CodInterno, CodCliente, Bairro From ClientesEndereços
                                )
                                SELECT 
                                    Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, 
                                    DataAbertura, DataEntrega, DataAgenda, FimAgenda, Agendada, 		
                                    OSs.codInterno, Agendada, cliente.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Fantasia,
                                    OSs.modalidade, OSs.prioridade, OSs.Tipo,
                                    Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Latitude Else ce.Latitude End as Latitude,
	                                Case Isnull(OSs.CodEndereço,0) When 0 Then cli.Longitude Else ce.Longitude End as Longitude,
                                    OSs.GeCom, OSs.Getec, ende.Bairro,
                                    CASE Agendada 
                                        WHEN 0 
                                            THEN DataEntrega 
                                        ELSE DataAgenda + FimAgenda + 2 
                                    END AS Prazo, 
                                    ISNULL(vs.StatusInstalação, '') AS StatusStartup,
                                    notificacoes.Data AS UltNotifica, OSs.Observações, ota.Técnico AS codTecnicoAux, tec.nome AS nomeTecnicoAux
                                FROM OSs
                                    INNER JOIN cliente ON cliente.CodCliente = OSs.Técnico
                                    INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                    INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                    LEFT JOIN notificacoes ON notificacoes.PlanílhaOS = OSs.Planílha
                                    LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
                                    LEFT JOIN OSsTécnicosAuxiliares ota ON ota.Planílha = OSs.Planílha
                                    LEFT JOIN Clientes tec ON tec.CodCliente = ota.Técnico
	                                LEFT JOIN ClientesEndereços ce ON ce.CodInterno = OSs.CodEndereço
                                WHERE OSs.Status IN ('A', 'P') ", AdicionaParametrosLista(cmd, "unidade", string.IsNullOrEmpty(unidades) ? new[] { unidade.ToString() } : unidades.Split(',')));

                            // For tipoOS "M,V" this appends AND OSs.Tipo IN (@tipoOS0,@tipoOS1,
                            // ''); the trailing '' is always in the list, so whenever this filter
                            // is on an order with an empty Tipo also matches.
                            if (!string.IsNullOrWhiteSpace(tipoOS))
                            {
                                query += "AND OSs.Tipo IN (";
                                query += AdicionaParametrosLista(cmd, "tipoOS", tipoOS.Split(',')) + ", ";
                                query += "'') ";
                            }

                            if (!string.IsNullOrWhiteSpace(prioridade))
                            {
                                // Only one priority code can be given; it is compared with
                                // OSs.prioridade as stored, so it must be the raw code and not the
                                // "Alta", "Normal" or "Baixa" text produced below.
                                query += " AND OSs.prioridade = @prioridade";
                                cmd.Parameters.AddWithValue("@prioridade", prioridade);
                            }

                            //adiciona o filtro sobre gerente comercial caso foi informado
                            if (gecom > 0)
                            {
                                // gecom, getec and tecnico are ints written into the text as
                                // literals, each as the single value of its IN list, and each only
                                // when greater than 0.
                                query += string.Format(" AND OSs.Gecom In ({0})", gecom);
                            }
                            if (getec > 0)
                            {
                                query += string.Format(" AND OSs.GeTec In ({0})", getec);
                            }

                            //adiciona o filtro sobre o técnico
                            if (tecnico > 0)
                            {
                                query += string.Format(" AND OSs.Técnico In ({0})", tecnico);
                            }

                            cmd.CommandText = query;

                            // Assigning the connection after the text is fine; the command only
                            // needs both before it executes.
                            cmd.Connection = conn;

                            using (var dt = new DataTable())
                            {
                                // DataTable.Load reads the whole result into memory before any row
                                // is processed.
                                dt.Load(cmd.ExecuteReader());

                                foreach (DataRow dr in dt.Rows)
                                {
                                    // Prazo is read once here and used only for the deadline
                                    // status below.
                                    DateTime dtPrazo = DefaultDateTime(dr["Prazo"]);

                                    OSsTecnicos os = new OSsTecnicos();

                                    os.codInterno = DefaultInt(dr["codInterno"], 0);
                                    os.numOS = DefaultInt(dr["Ordem"], 0);
                                    os.planilha = DefaultInt(dr["Planílha"], 0);
                                    os.codCliente = DefaultInt(dr["Cliente"], 0);
                                    os.cliente = DefaultString(dr["NomeCliente"]);
                                    os.bairro = DefaultString(dr["Bairro"]);
                                    os.codTecnico = DefaultInt(dr["Técnico"], 0);
                                    os.tecnico = DefaultString(dr["NomeTécnico"]);
                                    os.status = DefaultString(dr["StatusStartup"]);
                                    os.latitude = DefaultDouble(dr["Latitude"]);
                                    os.longitude = DefaultDouble(dr["Longitude"]);
                                    os.agendada = DefaultInt(dr["Agendada"], 0);
                                    os.codEmpresa = DefaultInt(dr["Empresa"], 0);
                                    os.abertura = DefaultDateTime(dr["DataAbertura"]);
                                    os.evento = DefaultDateTime(dr["UltNotifica"]);
                                    os.dataAgenda = DefaultDateTime(dr["DataAgenda"]);
                                    os.dataEntrega = DefaultDateTime(dr["DataEntrega"]);
                                    os.fimAgenda = DefaultDateTime(dr["FimAgenda"]);
                                    os.observacao = DefaultString(dr["Observações"]);
                                    os.modalidade = DefaultString(dr["modalidade"]);
                                    os.prioridade = DefaultString(dr["prioridade"]);
                                    // Priority codes become text: A gives "Alta", N gives
                                    // "Normal", and any other value, including an empty one, gives
                                    // "Baixa".
                                    os.prioridade = os.prioridade == "A" ? "Alta" : os.prioridade == "N" ? "Normal" : "Baixa";
                                    os.tecnicoAuxiliar = new List<TecnicoAuxiliar>();
                                    os.clienteFantasia = DefaultString(dr["Fantasia"]);
                                    os.tipo = DefaultString(dr["Tipo"]);

                                    // An empty StatusStartup means no installation status, so the
                                    // status is computed from the deadline. Scheduled orders
                                    // compare dates only: a deadline of today or later is
                                    // "os_prazo", an earlier date "os_fora_prazo". Unscheduled
                                    // orders compare the full time with now, so a deadline at
                                    // 08:00 today checked at 10:00 is already "os_fora_prazo",
                                    // while a scheduled order with that same deadline would still
                                    // be "os_prazo".
                                    if (os.status == "")
                                    {
                                        if (os.agendada != 0)
                                        {
                                            if (dtPrazo.Date == DateTime.Today)
                                            {
                                                os.status = "os_prazo";
                                            }
                                            else if (dtPrazo.Date < DateTime.Today)
                                            {
                                                os.status = "os_fora_prazo";
                                            }
                                            else
                                            {
                                                os.status = "os_prazo";
                                            }
                                        }
                                        else
                                        {
                                            if (dtPrazo >= DateTime.Now)
                                            {
                                                os.status = "os_prazo";
                                            }
                                            else
                                            {
                                                os.status = "os_fora_prazo";
                                            }
                                        }
                                    }
                                    else if (os.status == "X")
                                    {
                                        // StatusStartup codes X, D and N become readable text; any
                                        // other nonempty code becomes "Não confirmado".
                                        os.status = "Finalizou OS";
                                    }
                                    else if (os.status == "D")
                                    {
                                        os.status = "Em Deslocamento";
                                    }
                                    else if (os.status == "N")
                                    {
                                        os.status = "Chegou ao Local";
                                    }
                                    else
                                    {
                                        os.status = "Não confirmado";
                                    }

                                    // Each row carries at most one auxiliary technician from the
                                    // LEFT JOIN; a code of 0 means the row has none and nothing is
                                    // added.
                                    if (DefaultInt(dr["codTecnicoAux"], 0) != 0)
                                    {
                                        TecnicoAuxiliar tecnicoAuxiliar = new TecnicoAuxiliar
                                        {
                                            codTecnico = DefaultInt(dr["codTecnicoAux"], 0),
                                            nomeTecnico = DefaultString(dr["nomeTecnicoAux"])
                                        };
                                        os.tecnicoAuxiliar.Add(tecnicoAuxiliar);
                                    }

                                    // Orders whose resolved address lacks either coordinate are
                                    // skipped before the merge, so they never appear. After a
                                    // merge the entry sits at the end of the list and its
                                    // auxiliaries are in reverse row order: rows with auxiliaries
                                    // 5 and then 9 end as [9, 5].
                                    if (os.latitude != 0 && os.longitude != 0)
                                    {
                                        OSsTecnicos osTecnico = listaRetorno.Find(x => x.codInterno == os.codInterno);
                                        // OSsTecnicos is a struct, so when no earlier row has this
                                        // codInterno Find returns a default entry whose codInterno is
                                        // 0, and the order is added as new. When it matches, the
                                        // earlier row's auxiliary technicians are merged into this
                                        // one, so an order joined to several auxiliaries ends up as
                                        // one entry listing all of them.
                                        if (osTecnico.codInterno == 0)
                                        {
                                            listaRetorno.Add(os);
                                        }
                                        else
                                        {
                                            listaRetorno.Remove(osTecnico);
                                            os.tecnicoAuxiliar.AddRange(osTecnico.tecnicoAuxiliar);
                                            listaRetorno.Add(os);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return listaRetorno;
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Checks a BuscarOSsMapaParams and throws InvalidRuleException on the first bad value,
        /// changing nothing in the object. At least one unit is required; the type, priority and
        /// deadline-status lists may be null or empty.
        /// </summary>
        public static void BuscarOSsMapaValidation(BuscarOSsMapaParams buscarOSsMapa)
        {
            if (buscarOSsMapa.unidades.Count == 0)
            {
                throw new InvalidRuleException("É obrigatório que seja informada ao menos uma unidade para busca das OSs");
            }

            // With a null list, index < null compares against a null int? and is false, so the
            // loop does not run. Each entry is upper-cased only for the check, so "m" passes while
            // the list still holds "m". Accepted types are M, V, P, A, R and I.
            for (var index = 0; index < buscarOSsMapa.tiposOs?.Count; index++)
            {
                if (!new[] { "M", "V", "P", "A", "R", "I" }.Contains(buscarOSsMapa.tiposOs[index].ToString().ToUpper()))
                {
                    // The modality list is loaded only on failure, to show the accepted values as
                    // "TIPO - descricao" pairs in the message.
                    var modalidadesOs = Unidade.BuscarModalidadesOS().Select(modalidade => $"{modalidade.tipo.ToUpper()} - {modalidade.descricao}");
                    throw new InvalidRuleException($"Tipo de Os inválido deve ser informado os tipos {string.Join(", ", modalidadesOs)}");
                }
            }

            // Priorities must be A, N or B in any letter case; a null list is accepted as above.
            for (var index = 0; index < buscarOSsMapa.prioridadesOs?.Count; index++)
            {
                if (!new[] { "A", "N", "B" }.Contains(buscarOSsMapa.prioridadesOs[index].ToString().ToUpper()))
                {
                    throw new InvalidRuleException("Prioridade da Os inválida deve ser informada as prioridades 'A' - Alta, 'N' - Normal ou 'B' - Baixa");
                }
            }

            // Deadline statuses may be P, F, X, D, N or C; BuscarOSsMapa later compares these
            // values with each order's mapped statusPrazo.
            for (var index = 0; index < buscarOSsMapa.statusPrazo?.Count; index++)
            {
                if (!new[] { "P", "F", "X", "D", "N", "C" }.Contains(buscarOSsMapa.statusPrazo[index].ToString().ToUpper()))
                {
                    throw new InvalidRuleException("Status do Prazo da Os inválido deve ser informada as prioridades 'P' - No Prazo ou 'F' - Fora do Prazo");
                }
            }
        }

        /// <summary>
        /// Returns open and pending orders in the requested units, narrowed by optional types,
        /// priorities, technicians, companies, neighbourhoods, an opening date range and deadline
        /// statuses, as objects built by OrdemServicoBase.MapToModelBasic. Active routes are loaded
        /// once up front and handed to every row's mapping. All filters run in SQL except
        /// statusPrazo and the coordinate check, which run on the mapped objects. Each order codigo
        /// appears at most once in the result.
        /// </summary>
        public static List<OrdemServicoBase> BuscarOSsMapa(BuscarOSsMapaParams buscarOSsMapa)
        {
            try
            {
                var listaRetorno = new List<OrdemServicoBase>();
                var listaOssRoteirizadas = HorusRoteirizacao.BuscarRotasAtivas();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();

                        // Units, technicians and companies are joined into the text as numbers,
                        // while types, priorities and neighbourhoods become parameters with their
                        // own prefixes. Each optional filter fills one of {1} to {7}, starts with
                        // " And", and is empty when unused. The neighbourhood filter compares
                        // ISNULL(ende.Bairro, ''), so an empty or null entry in bairros matches
                        // addresses with no neighbourhood. The returned FimAgenda is the
                        // deadline's date in style 101 joined with FimAgenda's time in style 108
                        // and converted back to a datetime.
                        string query = string.Format(@"
                            WITH 
                            cliente AS (
                                SELECT CodCliente, Nome, ISNULL(Celular, Fone1) Celular
                                FROM Clientes 
                                WHERE 
                                    Tipo IN ('Z') 
                                    AND ISNULL(Inativo, 0) = 0
                                    AND Unidade IN ({0}) 
                            ),
                            notificacoes AS (SELECT TOP 1 Data, PlanílhaOS FROM OSNotificações ORDER BY Data DESC),
                            enderecos as (
	                            Select 0 CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From Clientes Union All
	                            Select CodInterno, CodCliente, Bairro, Latitude, Longitude, Endereço, NumCasa, Cidade, Estado, Cep From ClientesEndereços
                            )
                            SELECT 
                                Ordem, OSs.Planílha, OSs.Técnico, Cliente, OSs.Empresa, cli.Fantasia ClienteFantasia, OSs.MobileEncerrada,
                                DataAbertura, DataEntrega, DataAgenda, Convert(DateTime, Convert(varchar, CASE ISNULL(Agendada, 0)  
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END, 101) + ' ' + Convert(varchar, FimAgenda, 108)) FimAgenda, Agendada, OSs.DataFechamento,	
                                OSs.codInterno, Agendada, cliente.Nome As NomeTécnico, cli.Nome As NomeCliente, cli.Área, cli.SubÁrea,
                                OSs.modalidade, OSs.prioridade, OSs.Tipo, OSs.Observações, OSs.ObservaçõesFechamento,
                                OSs.GeCom, OSs.Getec, OSs.status, ISNULL(cli.Celular, cli.Fone1) FoneCliente, cliente.Celular FoneTecnico,
                                ende.Latitude, ende.Longitude,ende.Bairro, ende.Endereço, ende.NumCasa, ende.Cidade, ende.Estado, ende.Cep,                                
                                CASE ISNULL(Agendada, 0)  
                                    WHEN 0 
                                        THEN DataEntrega 
                                    ELSE DataAgenda + FimAgenda + 2 
                                END AS Prazo,
                                ISNULL(vs.StatusInstalação, '') AS StatusStartup,
                                notificacoes.Data AS UltNotifica, OSs.Observações
                            FROM OSs
                                INNER JOIN cliente ON cliente.CodCliente = OSs.Técnico
                                INNER JOIN Clientes cli ON cli.codCliente = OSs.Cliente
                                INNER JOIN enderecos ende ON (ende.codCliente = OSs.Cliente And ende.CodInterno = ISNULL(OSs.CodEndereço, 0))
                                LEFT JOIN notificacoes ON notificacoes.PlanílhaOS = OSs.Planílha
                                LEFT JOIN DorbevioStartup vs ON vs.PlanílhaOS = OSs.Planílha
                            WHERE
                                OSs.Status IN ('A', 'P')
                                {1}
                                {2}
                                {3}
                                {4}
                                {5}
                                {6}
                                {7}
                        ",
                            string.Join(",", buscarOSsMapa.unidades),
                            buscarOSsMapa.tiposOs?.Count > 0 ? " And OSs.Tipo IN (" + AdicionaParametrosLista(cmd, "tipoOs", buscarOSsMapa.tiposOs) + ")" : string.Empty,
                            buscarOSsMapa.prioridadesOs?.Count > 0 ? " And OSs.Prioridade IN (" + AdicionaParametrosLista(cmd, "prioridadeOs", buscarOSsMapa.prioridadesOs) + ")" : string.Empty,
                            buscarOSsMapa.tecnicos?.Count > 0 ? " And OSs.Técnico IN (" + string.Join(",", buscarOSsMapa.tecnicos) + ")" : string.Empty,
                            buscarOSsMapa.empresas?.Count > 0 ? " And OSs.Empresa IN (" + string.Join(",", buscarOSsMapa.empresas) + ")" : string.Empty,
                            buscarOSsMapa.bairros?.Count > 0 ? " And ISNULL(ende.Bairro, '') IN (" + AdicionaParametrosLista(cmd, "bairro", buscarOSsMapa.bairros) + ")" : string.Empty,
                            buscarOSsMapa.dataAbertura.inicio != DateTime.MinValue ? " And OSs.DataAbertura >= @DataAbertura" : string.Empty,
                            buscarOSsMapa.dataAbertura.final != DateTime.MinValue ? " And OSs.DataAbertura <= @DataAberturaFinal" : string.Empty
                        );

                        cmd.CommandText = query;

                        // Both date parameters are always attached; when a bound is
                        // DateTime.MinValue its clause is left out of the text and the parameter
                        // is simply not referenced. Values pass through Funcoes.truncarData, with
                        // true for the start and false for the end.
                        cmd.Parameters.AddWithValue("@DataAbertura", Funcoes.truncarData(buscarOSsMapa.dataAbertura.inicio, true));
                        cmd.Parameters.AddWithValue("@DataAberturaFinal", Funcoes.truncarData(buscarOSsMapa.dataAbertura.final, false));

                        cmd.Connection = conn;

                        using (var dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {
                                // Mapping happens before the filters below, so MapToModelBasic
                                // runs for every row read, including rows then skipped.
                                var os = OrdemServicoBase.MapToModelBasic(dr, listaOssRoteirizadas);

                                // A nonempty statusPrazo keeps only orders whose mapped
                                // statusPrazo is in the list, compared exactly as written; after
                                // that, an address with latitude or longitude 0 drops the order. A
                                // null endereco makes both coordinate comparisons false, so such
                                // an order is kept.
                                if (buscarOSsMapa.statusPrazo?.Count > 0 && !buscarOSsMapa.statusPrazo.Contains(os.statusPrazo))
                                {
                                    continue;
                                }
                                else if (os.endereco?.latitude == 0)
                                {
                                    continue;
                                }
                                else if (os.endereco?.longitude == 0)
                                {
                                    continue;
                                }
                                // With no earlier entry for this codigo, Find returns null, null
                                // == 0 is false and the else branch runs; Remove(null) removes
                                // nothing and the order is added. With an earlier entry it is
                                // removed and the new one added. Either way the last row read for
                                // a codigo is the one kept, at the end of the list.
                                var osTecnico = listaRetorno.Find(x => x.codigo == os.codigo);
                                if (osTecnico?.codigo == 0)
                                {
                                    listaRetorno.Add(os);
                                }
                                else
                                {
                                    listaRetorno.Remove(osTecnico);
                                    listaRetorno.Add(os);
                                }
                            }
                        }
                    }
                }
                return listaRetorno;
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Lists active technicians (type Z) of the units with code, name and GeCom, in the order
        /// the database returns them. Units follow the same rule as listarPessoas: unidades split
        /// on commas, or unidade alone when unidades is empty.
        /// </summary>
        public static List<Tecnicos> ListarTecnicos(int unidade, string unidades = "")
        {

            try
            {

                List<Tecnicos> listaRetorno = new List<Tecnicos>();

                using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();

                        // The unit parameters are added to cmd while the text is built, before the
                        // connection is assigned; both are in place before the reader runs.
                        cmd.CommandText = string.Format("SELECT codCliente, Nome, GeCom FROM Clientes where Tipo = 'Z' AND Unidade IN ({0}) AND Isnull(Inativo,0)=0 ", AdicionaParametrosLista(cmd, "unidade", string.IsNullOrEmpty(unidades) ? new[] { unidade.ToString() } : unidades.Split(',')));

                        cmd.Connection = conn;

                        using (var dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow dr in dt.Rows)
                            {
                                Tecnicos tecnico = new Tecnicos
                                {
                                    codCliente = DefaultInt(dr["codCliente"], 0),
                                    nomeCliente = DefaultString(dr["Nome"]),
                                    geCom = DefaultInt(dr["GeCom"], 0)
                                };
                                listaRetorno.Add(tecnico);
                            }
                        }
                    }
                }

                return listaRetorno;
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Returns a salesperson's sales actions and/or budgets from one day, 39 days before today.
        /// eventoVendedor picks the kind: "A" actions, "O" budgets, "T" both with actions first;
        /// any other value, including "" and null, returns an empty list. vendedor 0 drops the
        /// salesperson filter, and gecom greater than 0 adds a manager filter.
        /// </summary>
        public static List<TimelineProspect> listarDadosVendedor(int vendedor, string eventoVendedor, int gecom)
        {

            try
            {

                List<TimelineProspect> listaRetorno = new List<TimelineProspect>();

                if (eventoVendedor != "")
                {

                    if (eventoVendedor == "A" || eventoVendedor == "T")
                    {
                        try
                        {
                            using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                            {
                                conn.Open();

                                using (var cmd = new SqlCommand())
                                {
                                    // The WHERE clause is assembled from pieces: with vendedor 7
                                    // and gecom 0 it reads pav.vendedor = @codVendedor AND
                                    // CAST(pav.Data As DATE) = ... with no manager clause; with
                                    // vendedor 0 the date test follows WHERE directly. Only rows
                                    // dated on the day DATEADD(d,-39,GETDATE()) match.
                                    cmd.CommandText = "SELECT pav.CodAção, pav.Data, pav.Hora, pav.CodProspect, pav.Interesse, pav.Ação, pav.Contato, pc.Nome as nomeContato, pav.Duração, pav.probabilidade," +
                                                        " pav.latitude, pav.longitude, cli.nome as nomeVendedor" +
                                                        " FROM ProspectsAçãoVendas pav " +
                                                        " INNER JOIN ProspectsContatos pc on (pav.Contato = pc.CodContato)" +
                                                        " INNER JOIN Clientes cli ON (cli.codCliente = pav.Vendedor)" +
                                                        " WHERE " + (vendedor != 0 ? "pav.vendedor = @codVendedor AND" : "") + " CAST(pav.Data As DATE) = CAST(DATEADD(d,-39,GETDATE()) As DATE)" + (gecom > 0 ? " AND cli.GeCom = @gecom" : "");

                                    // Both parameters are always attached even when their clause
                                    // is absent; a declared parameter the text never references
                                    // has no effect on the query.
                                    cmd.Parameters.Add("@codVendedor", SqlDbType.Int).Value = vendedor;
                                    cmd.Parameters.Add("@gecom", SqlDbType.Int).Value = gecom;

                                    cmd.Connection = conn;
                                    using (var dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            TimelineProspect eventoVend = new TimelineProspect();
                                            eventoVend.codAcaoDeVenda = Convert.ToInt32(dr["CodAção"]);
                                            eventoVend.codProspect = Convert.ToInt32(dr["CodProspect"]);
                                            eventoVend.codInteresse = Convert.ToInt32(dr["Interesse"]);
                                            eventoVend.codDeAcao = Convert.ToInt32(dr["Ação"]);
                                            eventoVend.codContato = Convert.ToInt32(dr["Contato"]);
                                            eventoVend.nomeContato = Convert.ToString(dr["nomeContato"]);
                                            // Two Funcoes.Pesquisa calls per row read
                                            // DadosEntidades by CodInterno, one for the interest
                                            // text and one for the action code, both trimmed and
                                            // upper-cased.
                                            eventoVend.descreveInteresse = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodInterno=" + eventoVend.codInteresse, false)).Trim().ToUpper();
                                            eventoVend.descreveAcao = Convert.ToString(Funcoes.Pesquisa("Codigo", "DadosEntidades", "CodInterno=" + eventoVend.codDeAcao, false)).Trim().ToUpper();
                                            eventoVend.data = Convert.ToDateTime(dr["Data"]);
                                            eventoVend.hora = Convert.ToDateTime(dr["Hora"]);
                                            eventoVend.duracao = Convert.ToDateTime(Funcoes.DbNull(dr, "Duração"));
                                            eventoVend.latitude = Convert.ToDecimal(Funcoes.DbNull(dr, "latitude"));
                                            eventoVend.longitude = Convert.ToDecimal(Funcoes.DbNull(dr, "longitude"));
                                            eventoVend.descreveVendedor = Convert.ToString(Funcoes.DbNull(dr, "nomeVendedor"));
                                            eventoVend.tipo = "Ação de Venda";

                                            // Probability bands: 0 is "ruim", 1 to 50 "medio", 51
                                            // to 80 "medio-bom", above 80 "bom". Example: 65 gives
                                            // "medio-bom". A negative value matches no band and
                                            // leaves status unset.
                                            int probabilidade = Convert.ToInt32(dr["probabilidade"]);

                                            if (probabilidade == 0)
                                            {
                                                eventoVend.status = "ruim";
                                            }
                                            if (probabilidade > 0 && probabilidade <= 50)
                                            {
                                                eventoVend.status = "medio";
                                            }
                                            if (probabilidade > 50 && probabilidade <= 80)
                                            {
                                                eventoVend.status = "medio-bom";
                                            }
                                            if (probabilidade > 80)
                                            {
                                                eventoVend.status = "bom";
                                            }

                                            listaRetorno.Add(eventoVend);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failure in the action block is logged and not rethrown, so for "T"
                            // the budget block still runs and the method returns whatever was
                            // collected.
                            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                        }
                    }

                    if (eventoVendedor == "O" || eventoVendedor == "T")
                    {
                        try
                        {

                            using (var conn = new SqlConnection(Funcoes.ConnString(false)))
                            {
                                conn.Open();

                                using (var cmd = new SqlCommand())
                                {

                                    // The aceite CTE keeps the highest Ace_Codigo per budget, and
                                    // the join back to AceiteDigital brings only that record's
                                    // status. Geolocalização is joined where Atividade equals the
                                    // budget number, so a budget with several such positions
                                    // yields one row per position, and a budget with none has null
                                    // coordinates. totalRecorrentes sums the additional services
                                    // on the budget's Planílha. The salesperson and manager
                                    // clauses follow the same rules as the action query.
                                    cmd.CommandText = string.Format(@"WITH aceite AS (SELECT MAX(Ace_Codigo) AS Ace_Codigo, Orc_Codigo FROM AceiteDigital GROUP BY Orc_Codigo)
                                        SELECT o.CodInterno, NumOrçamento, Emissão, Status, TotalProdutos, TotalServiços, Planílha, o.Modalidade, Prospect, o.codContato, Titulo,
                                        pc.Nome as nomeContato, pc.Celular, pc.Fone1, pc.Fone2,  TipoServiço, FormaPagto, o.valorComodato, o.Gecom, CodTabela, PréOrçamento,
                                        (SELECT SUM(ValorServiço) FROM OrçamentosServiçosAdicionais WHERE Planílha = o.Planílha) as totalRecorrentes, ad.Ace_Codigo, ad.Ace_Status,
                                        geo.latitude, geo.longitude, cli.nome as nomeVendedor
                                        FROM Orçamentos o 
                                        INNER JOIN ProspectsContatos pc on (o.codContato = pc.CodContato)
                                        INNER JOIN Clientes cli ON (cli.codCliente = o.Vendedor)
										LEFT JOIN Geolocalização geo ON (geo.Atividade = o.numOrçamento)
                                        LEFT JOIN aceite uad on (uad.Orc_Codigo = o.codInterno)
	                                    LEFT JOIN AceiteDigital ad on (ad.Ace_Codigo = uad.Ace_Codigo)
                                        WHERE {0} CAST(o.Emissão As DATE) = CAST(DATEADD(d,-39,GETDATE()) As DATE)
                                        {1}", vendedor != 0 ? "o.vendedor = @codVendedor AND" : string.Empty, gecom > 0 ? " AND o.GeCom = @gecom" : string.Empty);

                                    cmd.Parameters.Add("@codVendedor", SqlDbType.Int).Value = vendedor;
                                    cmd.Parameters.Add("@gecom", SqlDbType.Int).Value = gecom;

                                    cmd.Connection = conn;
                                    using (var dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            TimelineProspect orcamento = new TimelineProspect();
                                            orcamento.codOrcamento = Convert.ToInt32(dr["CodInterno"]);
                                            orcamento.numOrcamento = Convert.ToInt32(dr["NumOrçamento"]);
                                            orcamento.codProspect = Convert.ToInt32(dr["Prospect"]);
                                            orcamento.codContato = Convert.ToInt32(dr["codContato"]);
                                            orcamento.planilha = Convert.ToInt32(dr["Planílha"]);
                                            orcamento.preOrcamento = Convert.ToInt32(Funcoes.DbNull(dr, "PréOrçamento"));
                                            orcamento.codTabelaPrecos = Convert.ToInt32(Funcoes.DbNull(dr, "CodTabela"));
                                            orcamento.gecom = Convert.ToInt32(Funcoes.DbNull(dr, "Gecom"));
                                            orcamento.tipoServico = Convert.ToInt32(Funcoes.DbNull(dr, "TipoServiço"));
                                            orcamento.formaPagamento = Convert.ToInt32(Funcoes.DbNull(dr, "FormaPagto"));
                                            orcamento.valorComodato = Convert.ToDecimal(Funcoes.DbNull(dr, "valorComodato"));
                                            orcamento.data = Convert.ToDateTime(dr["Emissão"]);
                                            orcamento.status = Convert.ToString(dr["Status"]);
                                            orcamento.titulo = Convert.ToString(Funcoes.DbNull(dr, "Titulo"));
                                            orcamento.nomeContato = Convert.ToString(dr["nomeContato"]);
                                            orcamento.modalidade = Convert.ToString(dr["Modalidade"]);
                                            orcamento.celular = Convert.ToString(dr["Celular"]);
                                            orcamento.fone1 = Convert.ToString(dr["Fone1"]);
                                            orcamento.fone2 = Convert.ToString(dr["Fone2"]);
                                            orcamento.totalProdutos = Convert.ToDecimal(Funcoes.DbNull(dr, "TotalProdutos"));
                                            orcamento.totalServicos = Convert.ToDecimal(Funcoes.DbNull(dr, "TotalServiços"));
                                            orcamento.totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(dr, "totalRecorrentes"));
                                            // The total covers products and services only;
                                            // recurring services stay separate in
                                            // totalRecorrentes.
                                            orcamento.totalOrcamentos = orcamento.totalServicos + orcamento.totalProdutos;
                                            orcamento.tipo = "Orçamento";
                                            orcamento.aceDigitalCodigo = Convert.ToInt32(Funcoes.DbNull(dr, "Ace_Codigo"));
                                            var dbAceDigitalStatus = Convert.ToString(Funcoes.DbNull(dr, "Ace_Status"));
                                            // Acceptance codes A, C, F and N become Aberto,
                                            // Cancelado, Fechado and Negado; anything else,
                                            // including a budget with no acceptance record,
                                            // becomes "Sem Aceite".
                                            orcamento.aceDigitalStatus = dbAceDigitalStatus == "A" ? "Aberto" : dbAceDigitalStatus == "C" ? "Cancelado" : dbAceDigitalStatus == "F" ? "Fechado" : dbAceDigitalStatus == "N" ? "Negado" : "Sem Aceite";
                                            orcamento.latitude = Convert.ToDecimal(Funcoes.DbNull(dr, "latitude"));
                                            orcamento.longitude = Convert.ToDecimal(Funcoes.DbNull(dr, "longitude"));
                                            orcamento.descreveVendedor = Convert.ToString(Funcoes.DbNull(dr, "nomeVendedor"));

                                            // V gives "Venda", L gives "Locação", and every other
                                            // code, including an empty one, becomes
                                            // "Rastreamento".
                                            if (orcamento.modalidade.Equals("V"))
                                            {
                                                orcamento.modalidade = "Venda";
                                            }
                                            else if (orcamento.modalidade.Equals("L"))
                                            {
                                                orcamento.modalidade = "Locação";
                                            }
                                            else
                                            {
                                                orcamento.modalidade = "Rastreamento";
                                            }

                                            // Budget status codes: A is "ativo", C "cancelado", E
                                            // or F "fechado", L or P "liberado", and any unknown
                                            // code is also "ativo".
                                            switch (orcamento.status)
                                            {
                                                case "A":
                                                    orcamento.status = "ativo";
                                                    break;
                                                case "C":
                                                    orcamento.status = "cancelado";
                                                    break;
                                                case "E":
                                                case "F":
                                                    orcamento.status = "fechado";
                                                    break;
                                                case "L":
                                                case "P":
                                                    orcamento.status = "liberado";
                                                    break;
                                                default:
                                                    orcamento.status = "ativo";
                                                    break;
                                            }

                                            listaRetorno.Add(orcamento);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Unlike the action block, a budget failure is rethrown, so the outer
                            // catch logs it a second time and one failure writes two log entries.
                            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                            throw exc;
                        }
                    }
                }

                return listaRetorno;
            }
            catch (Exception exc)
            {
                // Logs the method and class names with the message, then rethrows to the caller.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw exc;
            }
        }

        /// <summary>
        /// Gathers the vendedores, gerentesTecnicos and gerentesComerciais lists for a unit from
        /// Horus and HorusRoteirizacao. The three calls run one after another inside the object
        /// initializer, and the first failure stops the rest.
        /// </summary>
        public static ComboForm listarCombosForm(int unidade)
        {

            ComboForm retorno;

            try
            {
                retorno = new ComboForm
                {
                    vendedores = Horus.listaVendedoresHorus(unidade),
                    gerentesTecnicos = HorusRoteirizacao.ListaSupervisorTecnico(unidade),
                    gerentesComerciais = Horus.listaGerenteComercial(unidade)
                };
            }
            catch (Exception exc)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exc.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The new exception carries only the original message and Source joined by " - ",
                // without the original exception as its inner exception, so the original type and
                // stack trace are not passed on.
                throw new Exception(exc.Message + " - " + exc.Source);
            }

            return retorno;
        }
    }

}
