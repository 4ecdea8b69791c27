/*
 * Builds the timeline of one service order (OS) from two sources. BuscarNotificacoes turns OS
 * bookkeeping dates and technician notifications into events. BuscarAtendimentos turns recorded
 * service visits into events. BuscarTimelineOS merges both lists and sorts them newest first. Each
 * query opens its own connection, loads all rows into a DataTable, maps them with fallback values,
 * logs an alert on entry, and logs any error before rethrowing it. The data field is always
 * written as "yyyy/MM/dd HH:mm:ss" so that the merge step can parse it back with the invariant
 * culture.
 */
namespace WebApiServiceMobile.Models.V2.HorusModels
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using MyApp;
    using System.Reflection;
    using WebApiServiceMobile.Handlers;

    /// <summary>
    /// One timeline entry, filled from two query shapes that set different subsets of the fields.
    /// </summary>
    public class EventosOs
    {
        /// <summary>
        /// Holds 0 for the OS-level rows (open, close, reopen, bill), because the query hard-codes
        /// 0 for them.
        /// </summary>
        public int codigoTecnico;

        public string nomeTecnico;
        public string usuario;
        public string data;
        public string horaInicio;
        public string horaFinal;

        /// <summary>
        /// Only BuscarAtendimentos sets this field. Notification entries keep the default 0.
        /// </summary>
        public int minutosAtendimento;
        public string observacao;

        /// <summary>
        /// Holds "registro" for OS-level rows, "evento" for technician notifications and
        /// "atendimento" for visits, as the queries set them; "evento" is also the fallback when
        /// the column is null.
        /// </summary>
        public string tipo;

        /// <summary>
        /// Concatenates the notification events and the visit events, then sorts the combined list
        /// by the parsed data field, newest first. The SQL ordering of each source does not survive
        /// the merge, which is why the list is sorted again here.
        /// </summary>
        public static List<EventosOs> BuscarTimelineOS(int planilhaOs)
        {
            try
            {
                List<EventosOs> eventos = new List<EventosOs>();
                eventos.AddRange(EventosOs.BuscarNotificacoes(planilhaOs));
                eventos.AddRange(EventosOs.BuscarAtendimentos(planilhaOs));

                // OrderByDescending is a stable sort, so entries with the same second keep their
                // insertion order: notifications stay ahead of visits.
                return eventos.OrderByDescending(o => DateTime.Parse(o.data, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every notification-type event for the OS. The CTE unions four OS-level records
        /// with all rows of OSNotificações, and only then filters them by PlanílhaOS.
        /// </summary>
        public static List<EventosOs> BuscarNotificacoes(int planilhaOs)
        {
            try
            {
                LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);
                List<EventosOs> eventos = new List<EventosOs>();
                using (SqlConnection c = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand sqlProdAmbt = new SqlCommand())
                    {
                        // The connection is opened before the command is attached; the command
                        // only runs after that, at ExecuteReader.
                        c.Open();
                      
                        // Closing time is built from DataFechamento's date part (style 101) and
                        // HoraFechamento's time part (style 108). Close, reopen and bill rows
                        // appear only when their date is not null. Notification types outside the
                        // CASE pass through unchanged. The LEFT JOIN keeps rows with no matching
                        // Clientes record; their NomeTecnico is null.
                        string resultadoConsulta = @"
                        WITH Notificacoes As (
                            SELECT
                                0 CodTecnico, 
                                DataAbertura Data,
                                'abriu a OS' Evento,
                                Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs
                            UNION ALL
                            SELECT
                                0 CodTecnico, 
                                CONVERT(datetime, CONVERT(varchar, DataFechamento, 101) + ' ' + CONVERT(varchar, HoraFechamento, 108)) as Data,
                                'fechou a OS' Evento,
                                UsuárioFechamento Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs 
                            WHERE DataFechamento IS NOT NULL 
                            UNION ALL
                            SELECT
                                0 CodTecnico, 
                                DataReabertura as Data,
                                'reabriu a OS' Evento,
                                UsuárioReabertura Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs
                            WHERE DataReabertura IS NOT NULL
                            UNION ALL
                            SELECT
                                0 CodTecnico, 
                                DataFaturamento as Data,
                                'faturou a OS' Evento,
                                '' Usuário,
                                Planílha PlanílhaOS,
                                'registro' Tipo
                            FROM OSs
                            WHERE DataFaturamento IS NOT NULL
                            UNION ALL
                            SELECT 
  		                        Técnico CodTecnico,
  		                        Data,
                                CASE TipoNotificação
                                    WHEN 'Em Deslocamento' THEN 'iniciou deslocamento'
                                    WHEN 'No Local' THEN 'chegou no local e iniciou o atendimento'
                                    WHEN 'Encerrada' THEN 'encerrou a OS'
	                                WHEN 'Cancelamento' THEN 'cancelou o deslocamento'
	                                WHEN 'Cancelou Atendimento' THEN 'cancelou o atendimento'
	                                WHEN 'In' THEN 'chegou no local do atendimento'
	                                WHEN 'Out' THEN 'saiu do local do atendimento'
	                                WHEN 'Em Pausa' THEN 'pausou o atendimento'
                                    ELSE TipoNotificação
                                END as Evento,
  		                        '' Usuário,
                                PlanílhaOS,
                                'evento' Tipo
	                        FROM OSNotificações 
                        )
                        SELECT n.*, c.Nome AS NomeTecnico
                        FROM Notificacoes n
                        LEFT JOIN Clientes c ON n.CodTecnico = c.CodCliente
                        WHERE PlanílhaOS = @PlanilhaOS
                        ORDER BY Data DESC
                    ";

                        sqlProdAmbt.CommandText = resultadoConsulta;
                        // The OS number is bound as a parameter and matched against the PlanílhaOS
                        // alias of the CTE.
                        sqlProdAmbt.Parameters.AddWithValue("@PlanilhaOS", planilhaOs);
                        sqlProdAmbt.Connection = c;
                        using (DataTable DataTable = new DataTable())
                        {
                            // Load consumes the whole reader, so every row is in memory before the
                            // loop starts.
                            DataTable.Load(sqlProdAmbt.ExecuteReader());
                            foreach (DataRow row in DataTable.Rows)
                            {
                                // A notification is a single instant, so horaInicio and horaFinal
                                // both take the event's own time. The argument of each Default
                                // call is the fallback value; a row without a Data would show the
                                // current time.
                                EventosOs evento = new EventosOs()
                                {
                                    tipo = row["Tipo"].DefaultString("evento"),
                                    codigoTecnico = row["CodTecnico"].DefaultInt(0),
                                    usuario = row["Usuário"].DefaultString(),
                                    nomeTecnico = row["NomeTecnico"].DefaultString(),
                                    data = row["Data"].DefaultDateTime(DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"),
                                    horaInicio = row["Data"].DefaultDateTime(DateTime.Now).ToString("HH:mm:ss"),
                                    horaFinal = row["Data"].DefaultDateTime(DateTime.Now).ToString("HH:mm:ss"),
                                    observacao = row["Evento"].DefaultString("Não informado")
                                };

                                eventos.Add(evento);
                            }
                        }
                    }
                }
                return eventos;
            }
            catch (Exception ex)
            {
                // The error is logged with the method and class names, and the exception then goes
                // up to BuscarTimelineOS.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the recorded visits of the OS. Visits whose TipoAtendimento is 'D' are left out;
        /// a null type counts as 'A', so those visits are kept.
        /// </summary>
        public static List<EventosOs> BuscarAtendimentos(int planilhaOs)
        {
            try
            {
                LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);
                List<EventosOs> eventos = new List<EventosOs>();
                using (SqlConnection c = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand sqlProdAmbt = new SqlCommand())
                    {
                        c.Open();
                   
                        // Data joins the visit date with HoraFinal, so a visit sits on the
                        // timeline at its end time. MinutosAtendimento is the DATEDIFF in minutes;
                        // for example, 08:00 to 09:30 gives 90. Technician names come from
                        // Clientes through the LEFT JOIN.
                        string resultadoConsulta = @"
                           SELECT
                                c.Nome AS NomeTecnico,
		                        os.Técnico CodTecnico,
		                        Convert(DATETIME, Convert(varchar, os.Data, 101) + ' ' + Convert(varchar, os.HoraFinal, 108)) as Data,
		                        os.HoraInicial,
		                        os.HoraFinal,
		                        DATEDIFF(MINUTE, os.HoraInicial, os.HoraFinal) MinutosAtendimento,
		                        os.Observações,
                                'atendimento' Tipo
	                        FROM OSAtendimentos os
                            LEFT JOIN Clientes c ON os.Técnico = c.CodCliente
                            WHERE os.Planílha = @PlanilhaOS And ISNULL(os.TipoAtendimento, 'A') <> 'D'
                            ORDER BY Data + HoraInicial DESC
                        ";
                        sqlProdAmbt.CommandText = resultadoConsulta;
                        sqlProdAmbt.Parameters.AddWithValue("@PlanilhaOS", planilhaOs);
                        sqlProdAmbt.Connection = c;
                        using (DataTable DataTable = new DataTable())
                        {
                            DataTable.Load(sqlProdAmbt.ExecuteReader());
                            foreach (DataRow row in DataTable.Rows)
                            {
                                // Unlike notifications, visits take their start and end times from
                                // their own columns, and the text fallback is "Não informada".
                                EventosOs evento = new EventosOs()
                                {
                                    tipo = row["Tipo"].DefaultString("evento"),
                                    codigoTecnico = row["CodTecnico"].DefaultInt(0),
                                    nomeTecnico = row["NomeTecnico"].DefaultString(),
                                    data = row["Data"].DefaultDateTime(DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"),
                                    horaInicio = row["HoraInicial"].DefaultDateTime(DateTime.Now).ToString("HH:mm:ss"),
                                    horaFinal = row["HoraFinal"].DefaultDateTime(DateTime.Now).ToString("HH:mm:ss"),
                                    minutosAtendimento = row["MinutosAtendimento"].DefaultInt(0),
                                    observacao = row["Observações"].DefaultString("Não informada")
                                };

                                eventos.Add(evento);
                            }
                        }
                    }
                }
                return eventos;
            }
            catch (Exception ex)
            {
                // Same logging as the notification query, so a failure in either source is
                // recorded before it propagates.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
    }
}
