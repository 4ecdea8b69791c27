/*
 * Loads a customer's alarm event history from one of three sources and can render an event list as
 * a PDF report. It also keeps a list of event codes in the EventosSigmaOcultaPortal table. Both
 * listarEventosSigma overloads resolve the company's unit code, then take one of three paths: a
 * REST history service when that code is 890, a cloud API through obterEventosSigmaCloud, or a
 * direct SQL Server query over the HISTORICO_* tables. Each path maps its records into
 * EventosSigma instances. The filtered SQL path reads the stored code list through
 * retornaEventosOcultos and restricts CD_EVENTO to those codes and their paired forms, where the
 * first characters E and 1, and R and 3, are swapped. imprimirEventosSigma turns such a list into
 * one table row per event; the remaining static methods read, add, delete or truncate the stored
 * codes and compare them against the dbEVENTCTID catalogue.
 */
using FluorineFx;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using iTextSharp.text.pdf;
using iTextSharp.text;
using WebApiServiceMobile.Models.V2.SigmaModels;
using System.Data.SqlClient;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;
using WebApiServiceMobile.Constants;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models
{

    /// <summary>
    /// The FluorineFx RemotingService attribute exposes the public methods of this class to Flash
    /// remoting clients. The same class is also the event record, so instances serve both as the
    /// service and as the rows it returns.
    /// </summary>
    [RemotingService]
    public class EventosSigma : SigmaCloudRequest
    {
        /// <summary>
        /// Event code: CD_EVENTO on the SQL path, codigo from the REST service, or cuc from the
        /// cloud API.
        /// </summary>
        public string evento;
        /// <summary>
        /// Auxiliary value: NU_AUXILIAR, userZone or auxiliary, depending on which source filled
        /// the record.
        /// </summary>
        public string aux;
        public string descricao;
        /// <summary>
        /// Company id of the event. The REST path never sets it, so those records keep the default
        /// 0.
        /// </summary>
        public int empresaSigma;
        /// <summary>
        /// SQL rows assign a DateTime here, which converts implicitly to a DateTimeOffset. Cloud
        /// rows are shifted by the account's hour offset before being stored.
        /// </summary>
        public DateTimeOffset dataEvento;
        /// <summary>
        /// Closing note. Only the SQL path reads it; cloud records get an empty string and REST
        /// records leave it null.
        /// </summary>
        public string observacao;

        /// <summary>
        /// Returns one customer's events between two dates, from the source that fits the company's
        /// unit code. For SQL-backed units, filtro selects which history tables are read. A
        /// TimeoutException reaching the outer handler becomes a message asking for a shorter date
        /// range. Every other failure is rethrown as a plain Exception carrying only the message.
        /// </summary>
        public List<EventosSigma> listarEventosSigma(int empresa,
                                                     int codCliente,
                                                     DateTime dtInicial,
                                                     DateTime dtFinal,
                                                     string filtro,
                                                     int idSigma)
        {
            // Every path that does not throw returns this list. It stays empty when the customer
            // has no keys, the source answers with nothing, or no connection string is found.
            List<EventosSigma> listaEventosSigma = new List<EventosSigma>();
            try
            {
                String chavesClientes = "";
                // The company id is placed inside the filter text given to Funcoes.Pesquisa.
                // Convert.ToInt32 turns a null lookup result into 0.
                int codSigma = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa = " + empresa));

                // Unit code 890 bypasses both the cloud API and SQL and uses the REST history
                // service instead. On that path the stored event-code filter is not applied.
                if (codSigma == 890)
                {
                    List<Chaves> chaves = Chaves.listarChaves(codCliente);
                    // Without at least one key there is nothing to query, and chaves[0] below
                    // would fail.
                    if (chaves.Count == 0) return listaEventosSigma;

                    // Moves the start back one day before the request. For example, a start at
                    // 08:00 on some day becomes 08:00 on the previous day, while the end stays
                    // unchanged.
                    dtInicial = dtInicial.AddDays(-1);

                    // Only the first key's chave is sent. Both dates travel as path segments in
                    // yyyy-MM-dd HH:mm:ss form, which includes a space.
                    var client = new RestClient(string.Format("http://historico.example:8084/ApiSentinela/historicos/eventos/{0}/{1}/{2}", chaves[0].chave, dtInicial.ToString("yyyy-MM-dd HH:mm:ss"), dtFinal.ToString("yyyy-MM-dd HH:mm:ss")));
                    var request = new RestRequest(Method.GET);

                    IRestResponse response = client.Execute(request);
                    // A non-200 HTTP status, or a body whose own code field is not 200, produces
                    // an empty list rather than an error.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
                        if (result.code == 200)
                        {
                            foreach (var arrayEventos in result.eventos)
                            {
                                // The JSON values are dynamic, so the runtime binder converts
                                // data, codigo, userZone and descricao to the field types. A value
                                // that cannot be converted throws and reaches the generic catch
                                // below.
                                listaEventosSigma.Add(new EventosSigma
                                {
                                    dataEvento = arrayEventos.data,
                                    evento = arrayEventos.codigo,
                                    aux = arrayEventos.userZone,
                                    descricao = arrayEventos.descricao
                                });
                            }
                        }
                    }

                    // Returns here so that REST results never fall through to the SQL query
                    // further down.
                    return listaEventosSigma;
                }

                // Units that use the cloud API skip the SQL connection lookup entirely. A timeout
                // raised in the account lookup reaches the TimeoutException handler at the end of
                // this method.
                if (Funcoes.usaSigmacloud(codSigma))
                {
                    listaEventosSigma = obterEventosSigmaCloud(codCliente, dtInicial, dtFinal);
                    return listaEventosSigma;
                }

                // An idSigma above 0 selects a specific connection of the unit. Otherwise the
                // unit's default connection is used.
                string vBanco = string.Empty;
                if (idSigma > 0)
                {
                    vBanco = Funcoes.connStringSigma(codSigma, idSigma);
                }
                else
                {
                    vBanco = Funcoes.connStringSigma(codSigma);
                }
                // An empty connection string skips the query, and the method returns the empty
                // list.
                if (!vBanco.Equals(""))
                {
                    List<Chaves> chaves = Chaves.listarChaves(codCliente);
                    if (chaves.Count == 0) return listaEventosSigma;

                    List<KeyValuePair<string, object>> parametros = new List<KeyValuePair<string, object>>();
                    int indice = 0;
                    // Each key adds one parenthesised condition with three numbered parameters.
                    // With two keys the text becomes "(ID_CENTRAL = @chave0 AND PARTICAO =
                    // @particao0 AND ID_EMPRESA = @empresaSigma0) OR (ID_CENTRAL = @chave1 ...
                    // @empresaSigma1) OR ".
                    foreach (var item in chaves)
                    {
                        chavesClientes += "(ID_CENTRAL = @chave" + indice + " AND PARTICAO = @particao" + indice + " AND ID_EMPRESA = @empresaSigma" + indice + ") OR ";
                        // Null key or partition values are sent as empty strings, so a NULL never
                        // reaches the parameter collection.
                        parametros.Add(new KeyValuePair<string, object>("@chave" + indice, item.chave ?? ""));
                        parametros.Add(new KeyValuePair<string, object>("@particao" + indice, item.particao ?? ""));
                        parametros.Add(new KeyValuePair<string, object>("@empresaSigma" + indice, (object)item.empresaSigma ?? DBNull.Value));
                        indice++;
                    }

                    // Cuts the trailing " OR " (four characters) left by the loop. The early
                    // return on zero keys guarantees at least one condition, so the string is
                    // always longer than four characters here.
                    chavesClientes = chavesClientes.Remove(chavesClientes.Length - 4, 4);
                    List<TiposEventos> ocultos = retornaEventosOcultos();
                    string filtroEventosOcultar = "";
                    // Each stored code yields two parameters: the code itself and its paired form.
                    // Together they build a comma-separated list of parameter names.
                    ocultos.ForEach((io) =>
                    {
                        if (filtroEventosOcultar != "")
                            filtroEventosOcultar += ",";

                        // Names are based on the current parameter count, so they cannot collide
                        // with the key parameters. With two keys (six parameters), the first code
                        // becomes @oculto6 and its pair @oculto7, and the next code becomes
                        // @oculto8 and @oculto9.
                        string nomeCodigo = "@oculto" + parametros.Count;
                        parametros.Add(new KeyValuePair<string, object>(nomeCodigo, io.codigo));
                        string nomeCodigoInvertido = "@oculto" + parametros.Count;
                        // The pair swaps only the first character: E and 1 trade places, and so do
                        // R and 3. For example, "E130" pairs with "1130" and "3401" with "R401";
                        // any other first character pairs the code with itself. An empty code
                        // makes Substring throw.
                        parametros.Add(new KeyValuePair<string, object>(nomeCodigoInvertido, (io.codigo.Substring(0, 1) == "E" ? "1" :
                            io.codigo.Substring(0, 1) == "1" ? "E" :
                            io.codigo.Substring(0, 1) == "R" ? "3" :
                            io.codigo.Substring(0, 1) == "3" ? "R" :
                            io.codigo.Substring(0, 1)) + io.codigo.Substring(1)));

                        filtroEventosOcultar += nomeCodigo + "," + nomeCodigoInvertido;
                    });

                    // With codes stored, the query keeps only rows whose CD_EVENTO is one of the
                    // listed codes or their pairs. With no codes stored, no extra clause is added
                    // and all event codes pass.
                    if (filtroEventosOcultar != "")
                        filtroEventosOcultar = " AND CD_EVENTO IN (" + filtroEventosOcultar + ")";

                    string comandoSQL = "";

                    // filtro names which history table(s) are read. An unrecognised value leaves
                    // comandoSQL empty, so the command becomes just the ORDER BY clause, which the
                    // server rejects. That error then surfaces through the catch blocks.
                    switch (filtro)
                    {
                        case "rbTodos":
                            // Unions six history tables. Placeholders {0}, {1}, {3}, {4} and {5}
                            // all receive the same key clause, and {2} receives the event-code
                            // filter, so every branch shares the same parameters and date window.
                            // EMPRESASIGMA comes from a correlated lookup in dbCENTRAL.
                            comandoSQL = string.Format(@"select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HA.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_ALARME AS HA 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HA.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {2}

                                UNION ALL

                                select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HAR.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_ARME AS HAR 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HAR.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {1}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {2}

                                UNION ALL

                                select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HD.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_DESARME AS HD 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HD.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0})
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {2}

                                UNION ALL 

                                select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HR.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_RONDA AS HR 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HR.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {3})
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {2}

                                UNION ALL 

                                select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HSC.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_SEM_CONTROLE AS HSC 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HSC.CD_FRASE_EVENTO
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {4}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {2}

                                UNION ALL

                                select CD_EVENTO, NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HSC.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_TESTE_AUTOMATICO AS HSC
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HSC.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {5}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {2}", chavesClientes, chavesClientes, filtroEventosOcultar, chavesClientes, chavesClientes, chavesClientes);
                            break;
                        case "rbAlarme":
                            // The single-table cases repeat one branch of the union, with {0} as
                            // the key clause and {1} as the event-code filter.
                            comandoSQL = string.Format(@"select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HA.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_ALARME AS HA 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HA.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal{1}", chavesClientes, filtroEventosOcultar);
                            break;
                        case "rbTstAuto":
                            comandoSQL = string.Format(@"select CD_EVENTO, NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HSC.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_TESTE_AUTOMATICO AS HSC
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HSC.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal{1}", chavesClientes, filtroEventosOcultar);
                            break;
                        case "rbArmado":
                            comandoSQL = string.Format(@"select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HAR.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_ARME AS HAR 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HAR.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal{1}", chavesClientes, filtroEventosOcultar);
                            break;
                        case "rbDesarmado":
                            comandoSQL = string.Format(@"select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HD.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_DESARME AS HD
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HD.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal{1}", chavesClientes, filtroEventosOcultar);
                            break;
                        case "rbSControle":
                            comandoSQL = string.Format(@"select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HSC.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_SEM_CONTROLE AS HSC 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HSC.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal{1}", chavesClientes, filtroEventosOcultar);
                            break;
                        case "rbRonda":
                            comandoSQL = string.Format(@"select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
                                (SELECT ID_EMPRESA FROM dbCENTRAL WHERE dbCENTRAL.CD_CLIENTE = HR.CD_CLIENTE) AS EMPRESASIGMA
                                from HISTORICO_RONDA AS HR 
                                inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HR.CD_FRASE_EVENTO 
                                where CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0}) 
                                and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal {1}", chavesClientes, filtroEventosOcultar);
                            break;
                    }

                    // Added after the switch so that it sorts the whole UNION ALL result, not just
                    // its last branch. Events come out oldest first, with ties ordered by company.
                    comandoSQL += " ORDER BY DT_RECEBIDO, EMPRESASIGMA";

                    try
                    {
                        using (SqlConnection conn = new SqlConnection(vBanco))
                        {
                            conn.Open();
                            using (SqlCommand comando = new SqlCommand(comandoSQL, conn))
                            {
                                // Both bounds are typed DateTime and pass through
                                // Funcoes.truncarData. The flag is true for the start and false
                                // for the end.
                                comando.Parameters.Add("@dtInicial", System.Data.SqlDbType.DateTime).Value = Funcoes.truncarData(dtInicial, true);
                                comando.Parameters.Add("@dtFinal", System.Data.SqlDbType.DateTime).Value = Funcoes.truncarData(dtFinal, false);

                                // Adds every key and code parameter collected above. AddWithValue
                                // infers each SQL type from the boxed value.
                                foreach (var parametro in parametros)
                                {
                                    comando.Parameters.AddWithValue(parametro.Key, parametro.Value);
                                }

                                using (SqlDataReader dr = comando.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        EventosSigma eventoSigma = new EventosSigma();

                                        // The null-conditional keeps the field null when
                                        // Funcoes.DbNull yields null, instead of throwing on
                                        // ToString.
                                        eventoSigma.evento = Funcoes.DbNull(dr, "CD_EVENTO")?.ToString();
                                        eventoSigma.aux = Funcoes.DbNull(dr, "NU_AUXILIAR")?.ToString();
                                        eventoSigma.descricao = Funcoes.DbNull(dr, "NM_FRASE_EVENTO")?.ToString();
                                        // Convert.ToDateTime of null gives DateTime.MinValue, and
                                        // Convert.ToInt32 of null below gives 0.
                                        eventoSigma.dataEvento = Convert.ToDateTime(Funcoes.DbNull(dr, "DT_RECEBIDO"));
                                        eventoSigma.observacao = Funcoes.DbNull(dr, "TX_OBSERVACAO_FECHAMENTO")?.ToString();
                                        eventoSigma.empresaSigma = Convert.ToInt32(Funcoes.DbNull(dr, "EMPRESASIGMA"));

                                        listaEventosSigma.Add(eventoSigma);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Rewraps any query failure as a plain Exception. As a result, a timeout
                        // raised inside this block no longer matches the TimeoutException handler
                        // below.
                        throw new Exception(Ex.Message + " - " + Ex.Source);
                    }
                }
            }
            catch (TimeoutException)
            {
                // Reached only by a TimeoutException thrown outside the inner query block, such as
                // one thrown by obterEventosSigmaCloud's account lookup.
                throw new Exception("O intervalo de dias é muito grande, por favor, dimunia o intervalo de dias para listar os eventos.");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return listaEventosSigma;
        }

        /// <summary>
        /// Fetches events from the cloud API for the customer's first key. It first resolves the
        /// account and its partitions, then requests events for each id and merges them newest
        /// first. A timeout or bad request during the account lookup propagates to the caller. A
        /// failure while fetching events is logged, and whatever was gathered so far is returned
        /// unsorted.
        /// </summary>
        private static List<EventosSigma> obterEventosSigmaCloud(int codCliente, DateTime dtInicial, DateTime dtFinal)
        {
            var lista = new List<EventosSigma>();
            var chave = Chaves.buscarPrimeiraChave(codCliente);
            var idsParticao = new List<int>();
            // Looks up the account by company id, account code and partition taken from the key.
            // The company id also goes to GETRequest, which performs the call.
            var response = GETRequest(string.Format(@"v4/accounts?companyId={0}&accountCode={1}&partition={2}", chave.empresaSigma, chave.chave, chave.particao), "", chave.empresaSigma);
            // A body containing "Time-out", or an HTTP 400, is treated as a timeout. This check
            // sits outside the try block below, so the exception reaches the caller.
            if (response.Content.Contains("Time-out") || response.StatusCode.Equals(HttpStatusCode.BadRequest))
            {
                throw new TimeoutException();
            }
            
            // The JSON array is matched onto the private structs. An empty array makes
            // accountList[0] throw, and a missing partitions list makes the ForEach below throw.
            var accountList = JsonConvert.DeserializeObject<List<ContaCloudCommand>>(response.Content);
            var account = accountList[0];
            // The account id goes first, then each partition id. An account with id 10 and
            // partitions 11 and 12 therefore causes three event requests.
            idsParticao.Add(account.id);
            account.partitions.ForEach(particao =>
            {
                idsParticao.Add(particao.id);
            });
              
            try
            {
                // An exception thrown inside the lambda propagates out of ForEach, which stops the
                // remaining ids. The catch below then handles it.
                idsParticao.ForEach(id =>
                {
                    string url = string.Empty;
                    // Only the date parts of the bounds are sent, so any time of day on dtInicial
                    // or dtFinal is ignored.
                    url = string.Format(@"v1/events?startDate={0}&endDate={1}&accountId={2}", dtInicial.ToString("yyyy-MM-dd"), dtFinal.ToString("yyyy-MM-dd"), id);
                    response = GETRequest(url, "", chave.empresaSigma);
                    // Unlike the account lookup, a timeout here is caught below and only logged.
                    if (response.Content.Contains("Time-out") || response.StatusCode.Equals(HttpStatusCode.BadRequest))
                    {
                        throw new TimeoutException();
                    }

                    var result = JsonConvert.DeserializeObject<dynamic>(response.Content);

                    foreach (var arrayEventos in result)
                    {
                        // startDate is formatted and parsed again with the invariant culture, then
                        // accountOffset hours are added. For example, a start of 10:00 with offset
                        // -3 is stored as 07:00. The companyId value is converted to an int.
                        lista.Add(new EventosSigma
                        {
                            evento = arrayEventos["cuc"],
                            aux = arrayEventos["auxiliary"],
                            descricao = arrayEventos["description"],
                            dataEvento = DateTimeOffset.Parse(arrayEventos["startDate"]?.ToString("yyyy-MM-dd HH:mm:ss"), System.Globalization.CultureInfo.InvariantCulture).AddHours(arrayEventos["accountOffset"].Value),
                            observacao = "",
                            empresaSigma = Convert.ToInt32(arrayEventos["companyId"])
                        });
                    }
                });
            }
            catch (Exception e)
            {
                // Logs the customer code and message, then returns the events collected so far
                // without sorting them.
                LogHandler.WriteAlertLog(string.Format("obterEventosSigmaCloud({0})-{1}", codCliente, e.Message), nameof(EventosSigma));
                return lista;
            }
            // Newest first, which is the reverse of the ascending order used by the SQL queries.
            return lista.OrderByDescending(x => x.dataEvento).ToList();
        }

        /// <summary>
        /// Receives one element of the account lookup response. Json.NET fills id and partitions by
        /// name.
        /// </summary>
        private struct ContaCloudCommand
        {
            public int id;
            public List<ParticaoSigmaCloudCommand> partitions;
        }
        
        private struct ParticaoSigmaCloudCommand
        {
            public int id;
        }
        
        /// <summary>
        /// Writes the events to a new A4 PDF in the folder from Funcoes.RetornaPastaPDF and returns
        /// only the file name. The title and columns depend on tipoConexao: MONI gets three
        /// columns, and every other type gets five. Any failure is rethrown as a plain Exception
        /// with the message.
        /// </summary>
        public static string imprimirEventosSigma(List<EventosSigma> listaEventos, int tipoConexao = Aplicacoes.TipoMonitoramento.SIGMA)
        {
            try
            {
                // The name embeds the current time as day, month, year, hour, minute and second.
                var Arquivo = "EventoAlarme" + string.Format("{0:ddMMyyyyhhmmss}", DateTime.Now) + ".pdf";
                var ArquivoCompleto = Funcoes.RetornaPastaPDF() + Arquivo;
                var doc = new Document(PageSize.A4, 10, 10, 10, 10);
                // FileMode.Create overwrites an existing file of the same name. The folder path
                // and file name are joined by simple concatenation.
                var writer = PdfWriter.GetInstance(doc, new System.IO.FileStream(ArquivoCompleto, System.IO.FileMode.Create));
                // The document must be opened before anything is added to it.
                doc.Open();

                doc.Add(Relatorio.gerarCabecalho(string.Format("Eventos Alarmes do {0}", retornaMonitoramento(tipoConexao)), Relatorio.fonteTitulo, Relatorio.fonteCabecalhoN));

                EstruturaRelatorio estrutura = gerarEstrutura(tipoConexao);

                // The header row uses the column titles from gerarEstrutura, a bold font and the
                // arguments 12 and 2, while data rows use 3 and 0.
                doc.Add(Relatorio.gerarTabela(estrutura.dadosTabela, estrutura.tamTabela, estrutura.alinhamento, 1, 5, 12, 2, Relatorio.fonteNegrito));
                // The shading value alternates between 255 and 230 and is passed three times for
                // each row, so neighbouring rows differ. The first data row gets 255, the second
                // 230, the third 255 again.
                int contador = 255;
                foreach (var item in listaEventos)
                {
                    // Overwrites the titles in the local struct copy with this event's cells. The
                    // widths and alignments stay as built.
                    estrutura.dadosTabela = gerarLinhaTabela(tipoConexao, item);
                    doc.Add(Relatorio.gerarTabela(estrutura.dadosTabela, estrutura.tamTabela, estrutura.alinhamento, 1, 5, 3, 0, Relatorio.fontePadrao, contador, contador, contador));
                    contador = contador == 255 ? 230 : 255;
                }

                // Closing the document completes the file. Callers receive the bare name, not
                // ArquivoCompleto.
                doc.Close();
                return Arquivo;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Supplies the name used in the report title. SIGMA and SIGMA_CLOUD share "Sigma", and an
        /// unknown type gives an empty string.
        /// </summary>
        private static string retornaMonitoramento(int tipoConexao)
        {
            switch (tipoConexao)
            {
                case Aplicacoes.TipoMonitoramento.SIGMA:
                    return "Sigma";
                case Aplicacoes.TipoMonitoramento.MONI:
                    return "Moni";
                case Aplicacoes.TipoMonitoramento.SIGMA_CLOUD:
                    return "Sigma";
                case Aplicacoes.TipoMonitoramento.REMOTY:
                    return "Remoty";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Holds three parallel arrays: column texts, relative widths and alignment codes. They
        /// must have the same length, one entry per column.
        /// </summary>
        private struct EstruturaRelatorio
        {
            public string[] dadosTabela;
            public float[] tamTabela;
            public int[] alinhamento;

            public EstruturaRelatorio(string[] dadosTabela, float[] tamTabela, int[] alinhamento)
            {
                this.dadosTabela = dadosTabela;
                this.tamTabela = tamTabela;
                this.alinhamento = alinhamento;
            }
        }

        /// <summary>
        /// Cell order must match the column titles from gerarEstrutura. MONI omits the company and
        /// AUX cells, and the company id is padded to six places by Funcoes.PadLeft.
        /// </summary>
        private static string[] gerarLinhaTabela(int tipoMonitoramento, EventosSigma item)
        {
            if (tipoMonitoramento.Equals(Aplicacoes.TipoMonitoramento.MONI))
                return new string[] { item.evento, item.dataEvento.ToString("dd/MM/yyyy HH:mm"), item.descricao };
            else
                return new string[] { item.evento, Funcoes.PadLeft(item.empresaSigma, 6), item.aux, item.dataEvento.ToString("dd/MM/yyyy HH:mm"), item.descricao };

        }

        /// <summary>
        /// The widths add up to 100 in both layouts: 10+20+70 and 8+8+6+15+63. Alignment code 1 is
        /// used for the short columns and 0 for the description.
        /// </summary>
        private static EstruturaRelatorio gerarEstrutura(int tipoMonitoramento)
        {
            if (tipoMonitoramento.Equals(Aplicacoes.TipoMonitoramento.MONI))
                return new EstruturaRelatorio(new string[] { "Evento", "Data/Hora", "Descrição" }, new float[] { 10, 20, 70 }, new int[] { 1, 1, 0 });
            else
                return new EstruturaRelatorio(new string[] { "Evento", "Empresa", "AUX", "Data/Hora", "Descrição" }, new float[] { 8, 8, 6, 15, 63 }, new int[] { 1, 1, 1, 1, 0 });
        }

        /// <summary>
        /// Returns the full event catalogue from dbEVENTCTID together with the stored code list.
        /// Catalogue entries whose code appears in the stored list are removed, so the two lists do
        /// not overlap. An empty connection string returns both lists empty.
        /// </summary>
        public static ReturnOcultaEventos listarTiposEventosSigma()
        {
            ReturnOcultaEventos returno = new ReturnOcultaEventos();
            returno.listaTipos = new List<TiposEventos>();
            returno.listaOcultos = new List<TiposEventos>();

            try
            {
                // Uses the connection Funcoes.connStringSigma returns for 0, not one tied to a
                // particular unit.
                string vBanco = Funcoes.connStringSigma(0);
                if (!vBanco.Equals(""))
                {
                    string comandoStr = @"SELECT ID_EVENTO, DESCRICAO FROM dbEVENTCTID";

                    using (SqlConnection conn = new SqlConnection(vBanco))
                    {
                        conn.Open();
                        using (SqlCommand comando = new SqlCommand(comandoStr, conn))
                        {
                            using (SqlDataReader dr = comando.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    TiposEventos tipo = new TiposEventos()
                                    {
                                        codigo = Funcoes.DbNull(dr, "ID_EVENTO").ToString()
                                    };

                                    // The display text shows the code and its pair, so "E130"
                                    // becomes "E130 / 1130" and "A12" becomes "A12 / A12". An
                                    // empty code makes Substring throw, which aborts the whole
                                    // read.
                                    tipo.codigoExibicao = tipo.codigo + " / " + (tipo.codigo.Substring(0, 1) == "E" ? "1" :
                                                                                             tipo.codigo.Substring(0, 1) == "1" ? "E" :
                                                                                             tipo.codigo.Substring(0, 1) == "R" ? "3" :
                                                                                             tipo.codigo.Substring(0, 1) == "3" ? "R" :
                                                                                             tipo.codigo.Substring(0, 1)) + tipo.codigo.Substring(1);

                                    tipo.descricao = Funcoes.DbNull(dr, "DESCRICAO").ToString();

                                    returno.listaTipos.Add(tipo);
                                }
                            }
                        }
                    }

                    returno.listaOcultos = retornaEventosOcultos();

                    // Each stored code removes only the first catalogue entry with the same code.
                    // A code that appears twice in the catalogue keeps its second copy.
                    returno.listaOcultos.ForEach((te) =>
                    {
                        if (returno.listaTipos.FindIndex((x) => x.codigo == te.codigo) >= 0)
                            returno.listaTipos.RemoveAt(returno.listaTipos.FindIndex((x) => x.codigo == te.codigo));
                    });
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return returno;
        }

        /// <summary>
        /// Works like listarTiposEventosSigma, except that the connection comes from
        /// Funcoes.BuscarConexaoSigma for codInterno and the comparison list comes from
        /// RetornaEventosExibidos. That method reads the same EventosSigmaOcultaPortal table as
        /// retornaEventosOcultos.
        /// </summary>
        public static RetornoEventosExibidos ListarEventosSigma(int codInterno)
        {
            RetornoEventosExibidos returno = new RetornoEventosExibidos();
            returno.listaTipos = new List<TiposEventos>();
            returno.listaExibidos = new List<TiposEventos>();

            try
            {
                string vBanco = Funcoes.BuscarConexaoSigma(codInterno);
                if (!vBanco.Equals(""))
                {
                    string comandoStr = @"SELECT ID_EVENTO, DESCRICAO FROM dbEVENTCTID";

                    using (SqlConnection conn = new SqlConnection(vBanco))
                    {
                        conn.Open();
                        using (SqlCommand comando = new SqlCommand(comandoStr, conn))
                        {
                            using (SqlDataReader dr = comando.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    TiposEventos tipo = new TiposEventos()
                                    {
                                        codigo = Funcoes.DbNull(dr, "ID_EVENTO").ToString()
                                    };

                                    tipo.codigoExibicao = tipo.codigo + " / " + (tipo.codigo.Substring(0, 1) == "E" ? "1" :
                                                                                 tipo.codigo.Substring(0, 1) == "1" ? "E" :
                                                                                 tipo.codigo.Substring(0, 1) == "R" ? "3" :
                                                                                 tipo.codigo.Substring(0, 1) == "3" ? "R" :
                                                                                 tipo.codigo.Substring(0, 1)) + tipo.codigo.Substring(1);

                                    tipo.descricao = Funcoes.DbNull(dr, "DESCRICAO").ToString();

                                    returno.listaTipos.Add(tipo);
                                }
                            }
                        }
                    }

                    returno.listaExibidos = RetornaEventosExibidos();

                    returno.listaExibidos.ForEach((te) =>
                    {
                        if (returno.listaTipos.FindIndex((x) => x.codigo == te.codigo) >= 0)
                            returno.listaTipos.RemoveAt(returno.listaTipos.FindIndex((x) => x.codigo == te.codigo));
                    });
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return returno;
        }

        /// <summary>
        /// Pairs the catalogue that remains after removal (listaTipos) with the stored codes
        /// (listaOcultos).
        /// </summary>
        public struct ReturnOcultaEventos
        {
            public List<TiposEventos> listaTipos;
            public List<TiposEventos> listaOcultos;
        }

        public struct RetornoEventosExibidos
        {
            public List<TiposEventos> listaTipos;
            public List<TiposEventos> listaExibidos;
        }

        public struct ConexaoSigmaDesk
        {
            public int codigo;
            public string banco;
            public int idSigma;
        }

        public struct ConexaoSigmaWeb
        {
            public int conSigCodigo;
            public string conSigUrlWebService;
            public int uniCodigo;
            public bool conSigPesquisaNovaChaveCompleta;
            public int conSigEmpresaPadrao;
            public string vRazaoSocialEmpSigma;
            public List<ConexaoSigmaEmpresasWeb> listaEmpresasSigma;
        }

        public struct ConexaoSigmaEmpresasWeb
        {
            public int conSigEmpCodigo;
            public int conSigCodigo;
            public int conSigEmpIDSigma;
            public bool conSigEmpAceitaNovosCadastros;
            public string conSigEmpChaveInicial;
            public string vRazaoSocialEmpresaSigma;
        }

        /// <summary>
        /// One event type. codigoExibicao holds the code followed by its paired form, for example
        /// "E130 / 1130".
        /// </summary>
        public struct TiposEventos
        {
            public string codigo;
            public string descricao;
            public string codigoExibicao;
        }

        /// <summary>
        /// Deletes every stored code at once. Afterwards both readers return empty lists, and the
        /// filtered SQL path in listarEventosSigma stops restricting CD_EVENTO.
        /// </summary>
        public static void EliminarEventosExibidos()
        {
            try
            {
                // Uses the connection from Funcoes.ConnString(false), where
                // EventosSigmaOcultaPortal lives, rather than a unit's event database.
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comandos = new SqlCommand())
                    {
                        comandos.CommandText = @"TRUNCATE TABLE EventosSigmaOcultaPortal";
                        comandos.Connection = conn;
                        comandos.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads every stored code and builds the same display text as the catalogue readers, so
        /// entries can be compared by codigo. listarEventosSigma and listarTiposEventosSigma both
        /// depend on it.
        /// </summary>
        public static List<TiposEventos> retornaEventosOcultos()
        {
            List<TiposEventos> listaEventos = new List<TiposEventos>();

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comandos = new SqlCommand(@"SELECT ID_EVENTO, DESCRICAO FROM EventosSigmaOcultaPortal", conn))
                    {
                        using (SqlDataReader dr = comandos.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                TiposEventos tipo = new TiposEventos()
                                {
                                    codigo = Funcoes.DbNull(dr, "ID_EVENTO").ToString()
                                };

                                tipo.codigoExibicao = tipo.codigo + " / " + (tipo.codigo.Substring(0, 1) == "E" ? "1" :
                                                                                         tipo.codigo.Substring(0, 1) == "1" ? "E" :
                                                                                         tipo.codigo.Substring(0, 1) == "R" ? "3" :
                                                                                         tipo.codigo.Substring(0, 1) == "3" ? "R" :
                                                                                         tipo.codigo.Substring(0, 1)) + tipo.codigo.Substring(1);

                                tipo.descricao = Funcoes.DbNull(dr, "DESCRICAO").ToString();

                                listaEventos.Add(tipo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return listaEventos;
        }

        /// <summary>
        /// Reads the same table and builds the same fields as retornaEventosOcultos, so the two
        /// return equal lists.
        /// </summary>
        public static List<TiposEventos> RetornaEventosExibidos()
        {
            List<TiposEventos> listaEventos = new List<TiposEventos>();

            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand comandos = new SqlCommand(@"SELECT ID_EVENTO, DESCRICAO FROM EventosSigmaOcultaPortal", conn))
                    {
                        using (SqlDataReader dr = comandos.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                TiposEventos tipo = new TiposEventos()
                                {
                                    codigo = Funcoes.DbNull(dr, "ID_EVENTO").ToString()
                                };

                                tipo.codigoExibicao = tipo.codigo + " / " + (tipo.codigo.Substring(0, 1) == "E" ? "1" :
                                                                            tipo.codigo.Substring(0, 1) == "1" ? "E" :
                                                                            tipo.codigo.Substring(0, 1) == "R" ? "3" :
                                                                            tipo.codigo.Substring(0, 1) == "3" ? "R" :
                                                                            tipo.codigo.Substring(0, 1)) + tipo.codigo.Substring(1);

                                tipo.descricao = Funcoes.DbNull(dr, "DESCRICAO").ToString();

                                listaEventos.Add(tipo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return listaEventos;
        }

        /// <summary>
        /// Adds or removes one code in EventosSigmaOcultaPortal and returns true when the command
        /// runs. Any failure is rethrown with its source.
        /// </summary>
        public static bool gravaOculta(TiposEventos tipoEvento, bool adiciona)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    string comandoStr = "";

                    if (adiciona)
                    {
                        // The existence check keeps the same ID_EVENTO from being inserted twice,
                        // so repeated calls with adiciona true leave a single row.
                        comandoStr = @"
                        IF NOT EXISTS(
                            SELECT 1 FROM EventosSigmaOcultaPortal WHERE ID_EVENTO = @ID
                        )
                        BEGIN
                            INSERT INTO EventosSigmaOcultaPortal (ID_EVENTO, DESCRICAO) VALUES (@ID, @DESCRICAO)
                        END";
                    }
                    else
                    {
                        // Removes every row with this code. Deleting a code that is not stored
                        // affects nothing and still returns true.
                        comandoStr = @"DELETE FROM EventosSigmaOcultaPortal WHERE ID_EVENTO = @ID";
                    }

                    using (SqlCommand comando = new SqlCommand(comandoStr, conn))
                    {
                        comando.Parameters.Add("@ID", System.Data.SqlDbType.NVarChar).Value = tipoEvento.codigo;
                        // @DESCRICAO is supplied on both branches. The DELETE text does not
                        // reference it, and the extra parameter has no effect there.
                        comando.Parameters.Add("@DESCRICAO", System.Data.SqlDbType.NVarChar).Value = tipoEvento.descricao;
                        comando.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return true;
        }

        /// <summary>
        /// Runs the same statements against the same table as gravaOculta, with the same return
        /// value and error handling.
        /// </summary>
        public static bool GravaEventoExibido(TiposEventos tipoEvento, bool adiciona)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    string comandoStr = "";

                    if (adiciona)
                    {
                        comandoStr = @"
                        IF NOT EXISTS(
                            SELECT 1 FROM EventosSigmaOcultaPortal WHERE ID_EVENTO = @ID
                        )
                        BEGIN
                            INSERT INTO EventosSigmaOcultaPortal (ID_EVENTO, DESCRICAO) VALUES (@ID, @DESCRICAO)
                        END";
                    }
                    else
                    {
                        comandoStr = @"DELETE FROM EventosSigmaOcultaPortal WHERE ID_EVENTO = @ID";
                    }

                    using (SqlCommand comando = new SqlCommand(comandoStr, conn))
                    {
                        comando.Parameters.Add("@ID", System.Data.SqlDbType.NVarChar).Value = tipoEvento.codigo;
                        comando.Parameters.Add("@DESCRICAO", System.Data.SqlDbType.NVarChar).Value = tipoEvento.descricao;
                        comando.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }

            return true;
        }

        /// <summary>
        /// Returns one page of up to ten events for a single key and partition. It reads seven
        /// history tables, including HISTORICO, without any filtro or stored-code restriction. REST
        /// unit 890 is handled first; otherwise a non-empty connection string leads to SQL and an
        /// empty one to the cloud API. Any query failure is logged before it is rethrown.
        /// </summary>
        public List<EventosSigma> listarEventosSigma(int empresa,
                                                 int codCliente,
                                                 int empresaSigma,
                                                 string chave,
                                                 string particao,
                                                 DateTime dtInicial,
                                                 DateTime dtFinal,
                                                 int pagina)
        {
            List<EventosSigma> listaEventosSigma = new List<EventosSigma>();
            String chavesClientes = "";
            int codSigma = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa = " + empresa));

            // The connection string is resolved before the 890 check, even though the REST branch
            // does not use it.
            string banco = Funcoes.connStringSigma(codSigma, empresaSigma);

            if (codSigma == 890)
            {
                var chaves = Chaves.listarChaves(codCliente);

                if (chaves.Count == 0)
                    return listaEventosSigma;

                // Like the other overload, the REST request starts one day earlier than requested.
                dtInicial = dtInicial.AddDays(-1);

                var client = new RestClient(string.Format("http://historico.example:8084/ApiSentinela/historicos/eventos/{0}/{1}/{2}", chaves[0].chave, dtInicial.ToString("yyyy-MM-dd HH:mm:ss"), dtFinal.ToString("yyyy-MM-dd HH:mm:ss")));
                var request = new RestRequest(Method.GET);

                IRestResponse response = client.Execute(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content);
                    if (result.code == 200)
                    {
                        foreach (var arrayEventos in result.eventos)
                        {
                            listaEventosSigma.Add(new EventosSigma
                            {
                                dataEvento = arrayEventos.data,
                                evento = arrayEventos.codigo,
                                aux = arrayEventos.userZone,
                                descricao = arrayEventos.descricao
                            });
                        }
                    }
                }

                return listaEventosSigma;
            }

            // Here an empty connection string, rather than Funcoes.usaSigmacloud, decides whether
            // the cloud API is used.
            if (!banco.Equals(""))
            {
                // A single fixed-name condition is used, so all seven union branches share @chave,
                // @particao and @empresaSigma.
                chavesClientes = chavesClientes + "(ID_CENTRAL = @chave AND PARTICAO = @particao AND ID_EMPRESA = @empresaSigma) ";
                string comandoSQL = "";

                // ROW_NUMBER numbers the merged rows by DT_RECEBIDO, and the outer WHERE keeps
                // rows (page-1)*10+1 through page*10. Page 3, for example, returns rows 21 to 30.
                // Page 0 or below matches nothing and returns an empty list.
                comandoSQL = string.Format(@"SELECT
	                    TOP 10 *
                    FROM (
	                    SELECT
		                    ROW_NUMBER() OVER (ORDER BY DT_RECEBIDO) AS r_n_n,
		                    * FROM (

		                    select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
		                    C.ID_EMPRESA AS EMPRESASIGMA
		                    from HISTORICO_ALARME AS HA 
		                    inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HA.CD_FRASE_EVENTO 
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HA.CD_CLIENTE
		                    where HA.CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {0} ) 
		                    and
		                    DT_RECEBIDO BETWEEN @dtInicial and @dtFinal

		                    UNION ALL

		                    select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
		                    C.ID_EMPRESA AS EMPRESASIGMA
		                    from HISTORICO_ARME AS HAR 
		                    inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HAR.CD_FRASE_EVENTO 
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HAR.CD_CLIENTE

		                    where HAR.CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {1} ) 
		                    and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal

		                    UNION ALL

		                    select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
		                    C.ID_EMPRESA AS EMPRESASIGMA
		                    from HISTORICO_DESARME AS HD 
		                    inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HD.CD_FRASE_EVENTO 
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HD.CD_CLIENTE

		                    where HD.CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {2} )
		                    and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal 

		                    UNION ALL 

		                    select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
		                    C.ID_EMPRESA AS EMPRESASIGMA
		                    from HISTORICO_RONDA AS HR 
		                    inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HR.CD_FRASE_EVENTO 
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HR.CD_CLIENTE
		                    where HR.CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {3} )
		                    and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal

		                    UNION ALL 

		                    select CD_EVENTO,NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO, 
		                    C.ID_EMPRESA  AS EMPRESASIGMA
		                    from HISTORICO_SEM_CONTROLE AS HSC 
		                    inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HSC.CD_FRASE_EVENTO
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HSC.CD_CLIENTE
		                    where HSC.CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {4} ) 
		                    and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal 

		                    UNION ALL

		                    select CD_EVENTO, NU_AUXILIAR, NM_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO,
		                    C.ID_EMPRESA AS EMPRESASIGMA
		                    from HISTORICO_TESTE_AUTOMATICO AS HSC
		                    inner join HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO=HSC.CD_FRASE_EVENTO 
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HSC.CD_CLIENTE

		                    where HSC.CD_CLIENTE in (select CD_CLIENTE FROM dbCENTRAL WHERE {5} ) 
		                    and DT_RECEBIDO BETWEEN @dtInicial and @dtFinal 

		                    UNION ALL

		                    SELECT
			                    CD_EVENTO,NU_AUXILIAR,
			                    NM_FRASE_EVENTO, 
			                    DT_RECEBIDO,
			                    TX_OBSERVACAO_FECHAMENTO,
			                    C.ID_EMPRESA AS EMPRESASIGMA
		                    FROM HISTORICO HT
			                    INNER JOIN HISTORICO_FRASE_EVENTO AS HSE on HSE.CD_FRASE_EVENTO = HT.CD_FRASE_EVENTO 
			                    LEFT JOIN dbCENTRAL AS C ON C.CD_CLIENTE = HT.CD_CLIENTE
		                    WHERE HT.CD_CLIENTE IN (SELECT CD_CLIENTE FROM dbCENTRAL WHERE {6} ) 
		                    AND DT_RECEBIDO BETWEEN @dtInicial AND @dtFinal 
	                    ) AS yy
                    ) AS xx
                    WHERE r_n_n <= (@PageNumber * 10) AND r_n_n > ((@PageNumber-1) * 10)
                        ORDER BY  DT_RECEBIDO, EMPRESASIGMA", chavesClientes, chavesClientes, chavesClientes, chavesClientes, chavesClientes, chavesClientes, chavesClientes);

                try
                {
                    using (SqlConnection conn = new SqlConnection(banco))
                    {
                        conn.Open();
                        using (SqlCommand comando = new SqlCommand(comandoSQL, conn))
                        {
                            comando.Parameters.Add("@dtInicial", System.Data.SqlDbType.DateTime).Value = Funcoes.truncarData(dtInicial, true);
                            // The end bound is moved forward 23:59:59 before truncation, so an end
                            // date at midnight covers that whole day.
                            comando.Parameters.Add("@dtFinal", System.Data.SqlDbType.DateTime).Value = Funcoes.truncarData(dtFinal.AddHours(23).AddMinutes(59).AddSeconds(59));
                            // pagina feeds @PageNumber, which sets the row window of the paging
                            // query.
                            comando.Parameters.Add("@PageNumber", System.Data.SqlDbType.Int).Value = pagina;
                            comando.Parameters.AddWithValue("@chave", chave ?? "");
                            comando.Parameters.AddWithValue("@particao", particao ?? "");
                            comando.Parameters.AddWithValue("@empresaSigma", empresaSigma);

                            using (SqlDataReader dr = comando.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    EventosSigma eventoSigma = new EventosSigma();

                                    eventoSigma.evento = Funcoes.DbNull(dr, "CD_EVENTO")?.ToString();
                                    eventoSigma.aux = Funcoes.DbNull(dr, "NU_AUXILIAR")?.ToString();
                                    eventoSigma.descricao = Funcoes.DbNull(dr, "NM_FRASE_EVENTO")?.ToString();
                                    eventoSigma.dataEvento = Convert.ToDateTime(Funcoes.DbNull(dr, "DT_RECEBIDO"));
                                    eventoSigma.observacao = Funcoes.DbNull(dr, "TX_OBSERVACAO_FECHAMENTO")?.ToString();
                                    eventoSigma.empresaSigma = Convert.ToInt32(Funcoes.DbNull(dr, "EMPRESASIGMA"));

                                    listaEventosSigma.Add(eventoSigma);
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Logs the method and type name with the message before rewrapping, so the
                    // original failure is recorded even though the rethrown exception only carries
                    // Message and Source.
                    WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, Ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception(Ex.Message + " - " + Ex.Source);
                }
                return listaEventosSigma;
            }
            else
            {
                // Not inside a try block, so a TimeoutException from the cloud account lookup
                // reaches this method's caller unchanged.
                return obterEventosSigmaCloud(codCliente, dtInicial, dtFinal);
            }

        }
    }
}
