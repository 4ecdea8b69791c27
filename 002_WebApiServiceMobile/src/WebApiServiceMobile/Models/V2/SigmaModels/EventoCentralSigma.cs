/*
 * Lists recent alarm panel events from one of two sources, each giving the same EventoCentralSigma
 * shape, newest first. The desk path queries the SIGMA SQL database of a unit and company for
 * today's events of several panels, joining six history tables with UNION ALL. The cloud path
 * finds the company of a SIGMA Cloud order in OSS, reads the order's details to choose a start
 * date, and asks the cloud API for the account's events from then to today. Either path logs a
 * failure and rethrows it with only its message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using FluorineFx;
using Newtonsoft.Json;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    /// <summary>
    /// Event received from a panel, listed to the technician while the panel is in maintenance.
    /// </summary>
    public class EventoCentralSigma : SigmaCloudRequest
    {
        public int codCentral;
        public string evento;
        public string aux;
        public string descricao;
        public DateTime dataEvento;
        public string observacao;

        /// <summary>
        /// Today's events of the given panels (CD_CLIENTE in codCentral) from the SIGMA desk
        /// history, newest first.
        /// </summary>
        public static List<EventoCentralSigma> listaEventosCentralDesk(int unidade, List<ASObject> idCentral, int empresaSigma)
        {
            var lista = new List<EventoCentralSigma>();
            string connStringSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            // A missing connection string or an empty panel list returns an empty list before any
            // connection is opened; the guard also keeps the IN list below from being empty.
            if (connStringSigma.Equals("") || idCentral == null || idCentral.Count == 0)
                return lista;

            try
            {
                using (SqlConnection conn = new SqlConnection(connStringSigma))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = conn;
                        var nomes = new List<string>();
                        // One named parameter per panel: three panels give
                        // @Central0,@Central1,@Central2, each holding that panel's codCentral as
                        // an int.
                        for (int i = 0; i < idCentral.Count; i++)
                        {
                            nomes.Add("@Central" + i);
                            command.Parameters.Add("@Central" + i, SqlDbType.Int).Value = Convert.ToInt32(idCentral[i]["codCentral"]);
                        }
                        // Midnight of the server's current local date, so only events received
                        // today are read.
                        command.Parameters.Add("@dtInicial", SqlDbType.DateTime).Value = DateTime.Now.Date;

                        // The same filter text goes into each of the six SELECTs; the parameters
                        // are declared once on the command and shared by all of them.
                        string filtro = "CD_CLIENTE IN (" + string.Join(",", nomes) + ") AND DT_RECEBIDO >= @dtInicial";
                        var tabelas = new[] { "HISTORICO_ALARME", "HISTORICO_ARME", "HISTORICO_DESARME", "HISTORICO_RONDA", "HISTORICO_SEM_CONTROLE", "HISTORICO_TESTE_AUTOMATICO" };
                        // The ORDER BY after the last SELECT sorts the whole union, so events from
                        // all six tables are interleaved by receipt time.
                        command.CommandText = string.Join(" UNION ALL ", tabelas.Select(t =>
                            $@"SELECT H.CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO
                               FROM {t} AS H INNER JOIN HISTORICO_FRASE_EVENTO AS HSE ON HSE.CD_FRASE_EVENTO = H.CD_FRASE_EVENTO
                               WHERE {filtro}")) + " ORDER BY DT_RECEBIDO DESC";

                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                lista.Add(new EventoCentralSigma
                                {
                                    codCentral = Convert.ToInt32(Funcoes.DbNull(dr, "CD_CLIENTE")),
                                    evento = Funcoes.DbNull(dr, "CD_EVENTO")?.ToString(),
                                    aux = Funcoes.DbNull(dr, "NU_AUXILIAR")?.ToString(),
                                    descricao = Funcoes.DbNull(dr, "NM_FRASE_EVENTO")?.ToString(),
                                    dataEvento = Convert.ToDateTime(Funcoes.DbNull(dr, "DT_RECEBIDO")),
                                    observacao = Funcoes.DbNull(dr, "TX_OBSERVACAO_FECHAMENTO")?.ToString()
                                });
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Events of the account of a SIGMA Cloud order since the arrival of the given activity
        /// (today when it has none), newest first.
        /// </summary>
        public static List<EventoCentralSigma> ListaEventosCentralCloud(int codOs, int idActivity)
        {
            try
            {
                // The SIGMA company is taken from the OSS row whose OsSigma matches the order
                // number.
                int empresaOs = Convert.ToInt32(Funcoes.Pesquisa("EmpresaSigma", "OSS", "OsSigma=" + codOs, false));
                string token = SigmaCloud.ConexaoSigma(empresaOs);
                if (string.IsNullOrEmpty(token))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                dynamic os = SigmaCloud.DetalhesOSSigma(token, codOs, empresaOs);
                DateTime inicio = DateTime.Now.Date;
                // inicio starts at today's date and is replaced by the arrival date of the
                // activity whose id equals idActivity; when no activity matches, or it has no
                // arrival date, today stays.
                foreach (dynamic atividade in os.activities)
                {
                    if ((int)atividade.id == idActivity && atividade.arrivalDate != null)
                        inicio = Convert.ToDateTime(atividade.arrivalDate);
                }

                // Only the date part of inicio is sent, so the arrival time is dropped from the
                // query. The token goes in the url argument, which SigmaCloudRequest puts in the
                // Authorization header.
                var response = GETRequest(string.Format("v1/events?startDate={0}&endDate={1}&accountId={2}", inicio.ToString("yyyy-MM-dd"), DateTime.Now.ToString("yyyy-MM-dd"), os.accountId), token);
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception("O servidor SigmaCloud retornou o erro: " + response.StatusCode);

                var lista = new List<EventoCentralSigma>();
                // The body is read as a JSON array of events; cuc, auxiliary and description fill
                // evento, aux and descricao, and observacao is left empty.
                foreach (dynamic item in JsonConvert.DeserializeObject<dynamic>(response.Content))
                {
                    lista.Add(new EventoCentralSigma
                    {
                        codCentral = Convert.ToInt32(item["accountId"]),
                        evento = item["cuc"],
                        aux = item["auxiliary"],
                        descricao = item["description"],
                        dataEvento = Convert.ToDateTime(item["startDate"]),
                        observacao = ""
                    });
                }
                // Sorted here, newest first, to match the order of the desk query.
                return lista.OrderByDescending(x => x.dataEvento).ToList();
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }
    }
}
