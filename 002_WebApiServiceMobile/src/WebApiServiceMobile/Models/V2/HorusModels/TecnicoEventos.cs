/*
 * Lists one technician's notifications within a date range, newest first. Notification types are
 * turned into readable phrases, and each row carries the order number and internal code of its OS
 * when the technician matches. A single query is loaded into a DataTable and mapped with fallback
 * values. An alert is logged on entry, and failures are logged and rethrown.
 */
namespace WebApiServiceMobile.Models.V2.HorusModels
{
    using MyApp;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using WebApiServiceMobile.Handlers;

    /// <summary>
    /// One line of a technician's activity history, with the formatted time, the phrase and the OS
    /// identifiers.
    /// </summary>
    public class TecnicoEventos
    {
        public string data;
        public string observacao;
        /// <summary>
        /// OSs.Ordem of the matching OS, or 0 when the join finds none.
        /// </summary>
        public int codOs;
        public int codInternoOs;
        /// <summary>
        /// Returns all notifications of codigoTecnico between dataInicial and the end of
        /// dataFinal's day.
        /// </summary>
        public static List<TecnicoEventos> BuscarNotificacoes(int codigoTecnico, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                LogHandler.WriteAlertLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().DeclaringType.Name);
                List<TecnicoEventos> eventos = new List<TecnicoEventos>();
                using (SqlConnection c = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand sqlProdAmbt = new SqlCommand())
                    {
                        c.Open();
                        // The LEFT JOIN matches an OS only when its Técnico equals the
                        // notification's technician, so notifications on another technician's OS
                        // still appear, with null codes. Here 'In' and 'Out' read as login and
                        // logout. Null or empty types are dropped.
                        string resultadoConsulta = @"
                        SELECT
	                        osn.[Data],
	                        CASE osn.TipoNotificação
	                            WHEN 'Em Deslocamento' THEN 'iniciou deslocamento para a OS'
	                            WHEN 'No Local' THEN 'chegou no local e iniciou o atendimento da OS'
	                            WHEN 'Encerrada' THEN 'encerrou a OS'
	                            WHEN 'Cancelamento' THEN 'cancelou o deslocamento para a OS'
	                            WHEN 'Cancelou Atendimento' THEN 'cancelou o atendimento da OS'
	                            WHEN 'In' THEN 'login'
	                            WHEN 'Out' THEN 'logout'
	                            WHEN 'Em Pausa' THEN 'pausou o atendimento da OS'
	                                ELSE TipoNotificação
                            END Evento,
                            OSs.Ordem CodigoOS,
                            OSs.CodInterno CodInterno
                        FROM OSNotificações osn
                            LEFT JOIN OSs ON OSs.Planílha = osn.PlanílhaOS and OSs.Técnico = osn.Técnico
                        WHERE 
                            osn.Técnico = @CodigoTecnico 
                            AND osn.[Data] BETWEEN @DataInicial AND @DataFinal
                            AND ISNULL(osn.TipoNotificação, '') <> ''
                        ORDER BY osn.[Data] DESC
                    ";
                        sqlProdAmbt.CommandText = resultadoConsulta;
                        sqlProdAmbt.Parameters.AddWithValue("@CodigoTecnico", codigoTecnico);
                        // dataInicial is bound exactly as given, including any time of day.
                        sqlProdAmbt.Parameters.AddWithValue("@DataInicial", dataInicial);
                        // dataFinal becomes 23:59:59 of its own day; for example, a value at 14:00
                        // is widened to the last second of that day.
                        sqlProdAmbt.Parameters.AddWithValue("@DataFinal", dataFinal.Date.AddDays(1).AddSeconds(-1));
                        sqlProdAmbt.Connection = c;
                        using (DataTable DataTable = new DataTable())
                        {
                            DataTable.Load(sqlProdAmbt.ExecuteReader());
                            foreach (DataRow row in DataTable.Rows)
                            {
                                // A null code from the unmatched LEFT JOIN falls back to 0 here.
                                int codigoOs = row["CodigoOS"].DefaultInt(0);
                                int codigoInternoOs = row["CodInterno"].DefaultInt(0);
                                string evento = row["Evento"].DefaultString("Não informado");
                                // Evento is trimmed, so padded notification types passed through
                                // by the ELSE branch lose their spaces.
                                TecnicoEventos tecEventos = new TecnicoEventos()
                                {
                                    data = row["Data"].DefaultDateTime(DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"),
                                    observacao = evento.Trim(),
                                    codOs = codigoOs,
                                    codInternoOs = codigoInternoOs
                                };

                                eventos.Add(tecEventos);
                            }
                        }
                    }
                }
                return eventos;
            }
            catch (Exception ex)
            {
                // The method and class names go to the error log before the exception is rethrown
                // to the caller.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }
    }
}
