/*
 * Collects map points for technicians over a date range from two sources on one connection. GPS
 * positions come from GeoLocalização, and notification events that carry coordinates come from
 * OSNotificações. Which sources run depends on the evento filter: the first runs for an empty
 * filter or one containing "Posicionamento", the second whenever validarEventos accepts the
 * filter. Each source is thinned by verificaInclusao, which keeps a point only if it is far enough
 * in both time and distance from the previous kept point of the same pass. Both results go into
 * one list, sorted newest first.
 */
using System;
using System.Collections.Generic;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class HorusPontosEventos
    {

        /// <summary>
        /// Client code of the technician the point belongs to, which is also the key used to join
        /// Clientes for the name.
        /// </summary>
        public int codCliente;
        public DateTime dataHora;
        public double latitude;
        public double longitude;
        public decimal precisao;

        /// <summary>
        /// OS Planílha number; 0 means the point is not tied to an OS, and then no order lookup is
        /// made.
        /// </summary>
        public long atividade;
        public string observacao;
        public string evento;
        public string infoBateria;
        /// <summary>
        /// Order number parsed from the lookup result. Only the notification pass sets it, so
        /// position points keep 0.
        /// </summary>
        public int os;

        /// <summary>
        /// funcionario 0 means all technicians in the position pass only. The time and distance
        /// filters are in minutes and metres. evento is a comma-separated list of notification
        /// types, or empty for everything.
        /// </summary>
        public static List<HorusPontosEventos> listaPontosGeocodeFiltro(int funcionario, int tempoFiltro, int distanciaFiltro, DateTime data1, DateTime data2, string evento)
        {
            try
            {
                List<HorusPontosEventos> listaPontos = new List<HorusPontosEventos>();
                using (var cn = new System.Data.SqlClient.SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();
                    // These steps move data2 toward the end of its day. For a date at 00:00:00,
                    // they give 23:59:59 of the same day, so the BETWEEN covers the whole final
                    // day.
                    data2 = data2.AddHours(23 - data2.Hour);
                    data2 = data2.AddMinutes(59);
                    data2 = data2.AddSeconds(59);
                    // data1 is cut to midnight, so the range starts at the beginning of the first
                    // day.
                    data1 = new DateTime(data1.Year, data1.Month, data1.Day);

                    // Positions are fetched only for an empty filter or one that names
                    // "Posicionamento".
                    if (evento == "" || evento == null || evento.Contains("Posicionamento"))
                    {
                        using (var scm = new System.Data.SqlClient.SqlCommand())
                        {
                            scm.Connection = cn;
                            // For each technician and exact coordinate pair, only the latest
                            // reading is kept, so a device sitting still gives one point. Battery
                            // info comes from the technician's highest-CodInterno notification.
                            // Readings at 0,0 are excluded. The technician clause is spliced in
                            // only when funcionario is not 0.
                            scm.CommandText = $@"Select osn.InfoBateria, G.InfoBateria, G.CodCliente, G.DataEvento, ROUND(G.Latitude, 6) AS Latitude, ROUND(G.Longitude, 6) AS Longitude, G.Atividade, G.Precisão, Isnull(C.Nome,'') As NomeCliente
                                                From GeoLocalização As G
                                                Inner Join Clientes AS C On (C.CodCLiente = G.CodCliente)
                                                LEFT JOIN OSNotificações osn ON (osn.CodInterno = (
                                                    SELECT MAX(oosn.CodInterno) 
                                                    FROM OSNotificações oosn 
                                                    WHERE oosn.Técnico = G.CodCliente
                                                ))
                                            Where G.DataEvento = (SELECT MAX(GS.DataEvento)
                                                                    FROM GeoLocalização As GS
                                                    WHERE GS.CodCliente = G.CodCliente
                                                        AND GS.Latitude = G.Latitude
                                                    AND GS.Longitude = G.Longitude)
                                                And G.DataEvento BetWeen @Data1 And @Data2 {(!funcionario.Equals(0) ? " And G.CodCliente = @funcionario " : string.Empty)}  And (G.Latitude<>0 Or G.Longitude<>0)
                                                Order By G.DataEvento ASC";
                            scm.Parameters.Add("@Data1", System.Data.SqlDbType.DateTime).Value = data1;
                            scm.Parameters.Add("@Data2", System.Data.SqlDbType.DateTime).Value = data2;
                            // The @funcionario parameter is added only when the query text
                            // references it.
                            if (!funcionario.Equals(0))
                            {
                                scm.Parameters.Add("@funcionario", System.Data.SqlDbType.Int).Value = funcionario;
                            }

                            // i counts the kept points, so listaPontos[i - 1] is the last kept
                            // position while this pass is the only one filling the list.
                            int i = 0;
                            using (var dr = scm.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    HorusPontosEventos pontosEventos = new HorusPontosEventos();
                                    pontosEventos.codCliente = Convert.ToInt32(dr["CodCliente"]);
                                    pontosEventos.dataHora = Convert.ToDateTime(dr["DataEvento"]);
                                    pontosEventos.latitude = Convert.ToDouble(dr["Latitude"]);
                                    pontosEventos.longitude = Convert.ToDouble(dr["Longitude"]);
                                    pontosEventos.precisao = Convert.ToDecimal(dr["Precisão"]);
                                    pontosEventos.atividade = Convert.ToInt32(dr["Atividade"]);
                                    pontosEventos.infoBateria = Convert.ToString(dr["InfoBateria"]);
                                    pontosEventos.evento = "Posicionamento";
                                    pontosEventos.observacao = "Agente: " + Convert.ToString(dr["NomeCliente"]);
                                    if (pontosEventos.atividade != 0)
                                    {
                                        // Appends the result of Funcoes.Pesquisa for the OS whose
                                        // Planílha equals atividade to the label.
                                        pontosEventos.observacao = pontosEventos.observacao + "\nOS: " + Convert.ToString(Funcoes.Pesquisa("Ordem", "OSs", "Planílha=" + pontosEventos.atividade, false));
                                    }

                                    // A zero or negative filter falls back to 15 minutes and 20
                                    // metres, so positions are always thinned.
                                    if (pontosEventos.verificaInclusao(i, tempoFiltro > 0 ? tempoFiltro : 15, distanciaFiltro > 0 ? distanciaFiltro : 20, listaPontos))
                                    {
                                        i += 1;
                                        listaPontos.Add(pontosEventos);
                                    }
                                }
                            }
                        }
                    }

                    // Notifications are fetched when the filter is empty or contains any accepted
                    // name. A filter of just "Posicionamento" also passes, so this pass runs too,
                    // with an IN list of that single value.
                    if (validarEventos(evento))
                    {
                        using (var scm = new System.Data.SqlClient.SqlCommand())
                        {
                            scm.Connection = cn;
                            // The technician clause is always added here, so funcionario 0 matches
                            // only Técnico 0 in this pass.
                            string condicao = " And Técnico=" + funcionario;
                            if (evento != "" && evento != null)
                            {
                                // Builds one parameter per comma-separated item, without trimming.
                                // For example, "No Local,Em Pausa" gives IN(@tipoEvento0,
                                // @tipoEvento1, '' ), and the trailing '' absorbs the last ", ".
                                condicao += " And TipoNotificação IN(";
                                int indiceEvento = 0;
                                foreach (string tipoEvento in evento.Split(','))
                                {
                                    string nomeParametro = "@tipoEvento" + indiceEvento++;
                                    condicao += nomeParametro + ", ";
                                    scm.Parameters.Add(nomeParametro, System.Data.SqlDbType.NVarChar).Value = tipoEvento;
                                }
                                condicao += "'' )";
                            }

                            // Precision and battery come from the technician's highest-CodInterno
                            // GeoLocalização row, through the LEFT JOIN. Notifications at 0,0 are
                            // excluded, and the rows come oldest first so the thinning walks
                            // forward in time.
                            scm.CommandText = $@"Select gl.InfoBateria, gl.Precisão, *,
                                Isnull((Select Nome From Clientes Where CodCLiente=osn.Técnico),'') As NomeCliente From OSNotificações osn
                                LEFT JOIN GeoLocalização gl ON (gl.CodInterno = (
                                    SELECT MAX(gll.CodInterno)
                                    FROM GeoLocalização gll
                                    WHERE gll.CodCliente = osn.Técnico))
                                Where Data BetWeen @Data1 And @Data2  {condicao}  And (osn.Latitude<>0 Or osn.Longitude<>0) Order By Data ASC";
                            scm.Parameters.Add("@Data1", System.Data.SqlDbType.DateTime).Value = data1;
                            scm.Parameters.Add("@Data2", System.Data.SqlDbType.DateTime).Value = data2;

                            // This pass keeps its own counter and list, so each notification is
                            // compared only with the previous kept notification, never with a
                            // position.
                            int i = 0;
                            List<HorusPontosEventos> notificacoes = new List<HorusPontosEventos>();
                            using (var dr = scm.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    HorusPontosEventos pontosEventos = new HorusPontosEventos();
                                    pontosEventos.codCliente = Convert.ToInt32(dr["Técnico"]);
                                    pontosEventos.dataHora = Convert.ToDateTime(dr["Data"]);
                                    pontosEventos.latitude = Convert.ToDouble(dr["Latitude"]);
                                    pontosEventos.longitude = Convert.ToDouble(dr["Longitude"]);
                                    pontosEventos.atividade = Convert.ToInt32(dr["PlanílhaOS"]);
                                    pontosEventos.evento = Convert.ToString(dr["TipoNotificação"]);
                                    pontosEventos.infoBateria = Convert.ToString(dr["InfoBateria"]);
                                    // Precisão is null when no GeoLocalização row joins, and it is
                                    // stored as 0 in that case.
                                    pontosEventos.precisao = dr["Precisão"] == DBNull.Value ? 0m : Convert.ToDecimal(dr["Precisão"]);
                                    pontosEventos.observacao = "Agente: " + Convert.ToString(dr["NomeCliente"]);

                                    if (pontosEventos.atividade != 0)
                                    {
                                        string os = Convert.ToString(Funcoes.Pesquisa("Ordem", "OSs", "Planílha=" + pontosEventos.atividade, false));
                                        pontosEventos.observacao = pontosEventos.observacao + "\nOS: " + os;
                                        // Leaves os at 0 if the order number is not numeric or the
                                        // lookup finds nothing.
                                        int.TryParse(os, out pontosEventos.os);
                                    }

                                    // Here zero filters have no defaults. With both at 0, every
                                    // row is kept. With only the time filter at 0, a row still
                                    // needs a strictly later time and a distance above the metre
                                    // filter.
                                    if (pontosEventos.verificaInclusao(i, tempoFiltro, distanciaFiltro, notificacoes) || (tempoFiltro == 0 && distanciaFiltro == 0))
                                    {
                                        i += 1;
                                        notificacoes.Add(pontosEventos);
                                        listaPontos.Add(pontosEventos);
                                    }
                                }
                            }
                        }
                    }
                }

                // Both passes were appended in ascending order; this sort mixes them into one
                // newest-first list.
                listaPontos.Sort((HorusPontosEventos a, HorusPontosEventos b) => b.dataHora.CompareTo(a.dataHora));

                return listaPontos;
            }
            catch (System.Exception ex)
            {
                // Callers receive a plain Exception whose message is the original message, a
                // hyphen and the exception's Source.
                throw new System.Exception(ex.Message + "-" + ex.Source);
            }
        }

        /// <summary>
        /// Returns true for a null or empty filter. Otherwise it does case-sensitive substring
        /// checks, so any filter containing one of the names anywhere (including "In" or "Out")
        /// passes.
        /// </summary>
        private static bool validarEventos(string evento)
        {
            if (evento == null || evento == "")
            {
                return true;
            } 

            return (evento.Contains("Posicionamento") ||
                evento.Contains("Iniciou Deslocamento") ||
                evento.Contains("Em Deslocamento") ||
                evento.Contains("Cancelamento") ||
                evento.Contains("Cancelou Deslocamento") ||
                evento.Contains("No Local") ||
                evento.Contains("Cancelou Atendimento") ||
                evento.Contains("Encerrada") ||
                evento.Contains("Em Pausa") ||
                evento.Contains("Deslocamento") ||
                evento.Contains("Encerrou Atendimento") ||
                evento.Contains("In") ||
                evento.Contains("Out") ||
                evento.Contains("Em Atendimento"));
        }

        /// <summary>
        /// The first point of a pass (contador 0) is always kept. After that, a point needs both a
        /// time after the previous kept point plus the interval and a distance in metres above the
        /// filter. For example, with the previous point at 10:00 and a 15-minute interval, a point
        /// at 10:15 fails and one at 10:16 passes if it is more than the required metres away.
        /// </summary>
        private bool verificaInclusao(int contador, int intervaloMinutos, int distanciaFiltro, List<HorusPontosEventos> pontos)
        {
            if (contador.Equals(0))
                return true;

            // pontos[contador - 1] is the last kept point only while the list holds this pass
            // alone. The notification pass therefore passes its own list of kept notifications.
            if (pontos[contador - 1].dataHora.AddMinutes(intervaloMinutos) < this.dataHora && System.Convert.ToDouble(WebApiServiceMobile.Models.Util.GeolocalizacaoUtil.calcularDistancia(this.latitude, this.longitude, pontos[contador - 1].latitude, pontos[contador - 1].longitude, WebApiServiceMobile.Enums.UnidadeMedidaEnum.METRO)) > distanciaFiltro)
                return true;

            // Failing either the time check or the distance check drops the point.
            return false;
        }
    }
}
