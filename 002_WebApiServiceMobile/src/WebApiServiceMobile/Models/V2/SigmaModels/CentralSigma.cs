/*
 * Locks and unlocks an alarm central for maintenance, either through a remote HTTP API or directly
 * in a SQL database reached through Funcoes.connStringSigma. On the API path the account is looked
 * up by company, key and partition, and the service order's first activity is refreshed with an
 * arrival time and technician. A lock duration is then read from the unit's
 * TempoBloqueioCentralSigma and a start request is posted; unlocking pauses that activity. On the
 * SQL path dbCentral is flagged for maintenance with an expiry and a DBTECNICOMANUT row is
 * written, and unlocking clears both for a list of centrals. In both lock paths a stored duration
 * of 0 becomes 1.
 */
using Dapper;
using FluorineFx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Reflection;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2.SigmaModels;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    /// <summary>
    /// Instances only carry results back to callers; POSTRequest, used to start the activity, comes
    /// from the SigmaCloudRequest base class.
    /// </summary>
    public class CentralSigma : SigmaCloudRequest
    {
        /// <summary>
        /// On the API path this is the account id from the lookup; on the SQL path it is
        /// CD_Cliente, where 0 means not found or not locked.
        /// </summary>
        public int codCentral;
        /// <summary>
        /// Set only when the start request succeeded or the activity was already in maintenance, so
        /// the caller can later pass it to DesbloqueiaCentralCloud.
        /// </summary>
        public int idAtividade;

        /// <summary>
        /// Observation text, taken from placeObservation on the API path or from the OBSERVACAO
        /// column on the SQL path.
        /// </summary>
        public string obs;
        /// <summary>
        /// Only BloqueiaCentralCloud sets this; it stays true unless the already-in-maintenance
        /// branch clears it for a supervisor.
        /// </summary>
        public bool supervisorEditaCentral;

        /// <summary>
        /// Funcao responsavel por bloquear central cloud, bloqueando a central cloud utilizando a api do sigma cloud /activities/start
        /// </summary>
        /// <param name="supervisor"> indica se o supervisor pode editar a central (caso a central já esteja bloqueada em uma OS. </param>
        /// <param name="validaAtividade"> indica se deve ser feita validação da técnico que está executando outra OS. </param>
        public static CentralSigma BloqueiaCentralCloud(int codOS, int empresaSigma, string chave, string particao, bool supervisor = false, bool validaAtividade = true)
        {
            CentralSigma objCentral = new CentralSigma();
            // Defaults to true so that every path except the supervisor check in the
            // illegal-status branch reports that editing is allowed.
            objCentral.supervisorEditaCentral = true;
            try
            {
                string contaSigma_Authorization = SigmaCloud.ConexaoSigma(empresaSigma);
                if (string.IsNullOrEmpty(contaSigma_Authorization))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                // Throws when the account is not found; the result is dynamic, so a missing field
                // only fails when it is read below.
                dynamic objDados = RetornaDadosCentralCloud(empresaSigma, chave, particao);

                objCentral.obs = objDados.placeObservation;
                objCentral.codCentral = objDados.id;

				// The code reads activities[0], so an order with no activities throws here and is
				// logged by the outer catch.
				dynamic OSsigma = SigmaCloud.DetalhesOSSigma(contaSigma_Authorization, codOS, empresaSigma);

				int idAtividade = OSsigma.activities[0].id;
				int idTecnico = 0;
				// Reading technicianId into an int fails when the activity has no technician, and
				// this try turns that runtime failure into a readable message.
				try
				{
					idTecnico = OSsigma.activities[0].technicianId;
				}
				catch
				{
					throw new Exception("Não há técnico vinculado a essa Ordem de serviço/ Atividade no Sigma Cloud, é necessário selecionar um técnico para continuar.");
				}
				// Arrival time is UTC, written as year-month-day, T, hour:minute:second and a
				// literal Z.
				dynamic param = new
				{
					arrivalDate = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
					technicianId = idTecnico
				};
				// The refresh runs before the start request, so the activity already carries the
				// technician even if starting fails later.
				SigmaCloudActivity.RefreshActivity(param, contaSigma_Authorization, codOS, idAtividade);

				// Runs before TempoBloqueioCentralSigma is read from Unidades; BloqueiaCentralDesk
				// does the same.
				AtualizaBancoScripts.AdicionaTempoBloqueioCentralSigma();

				// The unit is found through the company of the local OSs row whose ordem equals
				// codOS, which is concatenated into the query as a number.
				int idUnidade = Convert.ToInt32(Funcoes.Pesquisa("SELECT e.Unidade " +
																 "FROM Empresas e INNER JOIN " +
																 "OSs os ON (os.Empresa = e.CodEmpresa AND ordem = " + codOS + ")"));
				int cloudTime = Convert.ToInt32(Funcoes.Pesquisa("TempoBloqueioCentralSigma", "Unidades", $"CodUnidade = {idUnidade}", false));
				// A stored 0 is raised to 1 so the activity is never started with a zero work
				// time.
				if (cloudTime == 0)
					cloudTime = 1;

				// timeToWork carries the unit's lock duration and timeTrackingMethod is always
				// sent as 0.
				var jsonArray = new
				{
					timeToWork = cloudTime,
					timeTrackingMethod = 0,
				};

                // Inicia a Atividade
                IRestResponse RSC2 = POSTRequest(string.Format("v1/serviceOrders/{0}/activities/{1}/start", codOS, idAtividade), jsonArray, "", empresaSigma);

                // Any status other than 200 is classified by the messageKey in the response body;
                // each case either returns, retries or ends in the exception below.
                if (RSC2.StatusCode != HttpStatusCode.OK)
                {
                    dynamic resposta = JsonConvert.DeserializeObject(RSC2.Content);

                    string mensagemExtra = "";

                    switch ((string)resposta.messageKey)
                    {
                        // The activity is already started, which is treated as success: the method
                        // returns normally with idAtividade set.
                        case "service_order_illegal_status_change":
                            mensagemExtra = "Estado da atividade inválido, já em manutenção.";
                            long chaveNumerica;
                            // Example: with supervisor true, codOS 500 and chave "0123", the key
                            // parses to 123, and a local OS whose Status is not "A" makes
                            // supervisorEditaCentral false.
                            if(supervisor == true && codOS > 0 && long.TryParse(chave, out chaveNumerica) && Convert.ToString(Funcoes.Pesquisa("Status", "OSs", $"OSSigma={codOS} AND CentralSigma={chaveNumerica}", false)) != "A")
                            {
                                objCentral.supervisorEditaCentral = false;
                            }
                            objCentral.idAtividade = idAtividade;
                            // This return skips the final assignment and the generic exception, so
                            // the caller gets the same shape of object as on a clean start.
                            return objCentral;
                        case "service_order_activity_technician_not_configured":
                            mensagemExtra = "Operação inválida, Técnico não cadastrado a atividade.";
                            break;
                        case "service_order_activity_technician_already_executing":
							// When validaAtividade is true and VerificarAtividade returns true,
							// the lock is retried once with validaAtividade false, so recursion
							// goes at most one level deep.
							if (validaAtividade && SigmaCloudActivity.VerificarAtividade(idTecnico, contaSigma_Authorization))
							{
								return BloqueiaCentralCloud(codOS, empresaSigma, chave, particao, supervisor, false);
							}
							else
							{
								mensagemExtra = "Operação inválida, Técnico já está executando outra Ordem de Serviço / Atividade";
							}
                            break;
                        default:
                            // Unknown keys pass the server's own message text through to the user.
                            mensagemExtra = (string)resposta.message;
                            break;
                    }

                    // The extra message is appended with no separator, so it follows the fixed
                    // text directly.
                    throw new Exception("Não foi possível iniciar a manutenção da Central do cliente. Verifique se a OS está aberta no Sigma Cloud." + mensagemExtra);
                }

                objCentral.idAtividade = idAtividade;
            }
            catch (Exception ex)
            {
                // The error is logged, then the same exception object is thrown on to the caller.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }

            return objCentral;
        }

        /// <summary>
        /// Funcao responsavel por desbloquear central no sigma cloud, desbloqueando pela atividade que esta em andamento no sigma cloud
        /// e colocando ela em "em pausa" utilizando da api do sigma cloud /activities/stop
        /// </summary>
        public static bool DesbloqueiaCentralCloud(int codOs, int idActivity, int empresaOs)
        {
            try
            {
                // A company of 0 means the caller did not know it, so it is read from the local
                // OSS row whose OsSigma equals codOs.
                if(empresaOs==0)
                {
                    empresaOs = Convert.ToInt32(Funcoes.Pesquisa("EmpresaSigma", "OSS", "OsSigma=" + codOs, false));
                }
                string contaSigma_Authorization = SigmaCloud.ConexaoSigma(empresaOs);
                if (string.IsNullOrEmpty(contaSigma_Authorization))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                // Pauses the activity with a fixed note; the method returns true whenever no
                // exception is raised.
                SigmaCloudActivity.PauseActivity(idActivity, "Finalizou Manutenção da Central - OS Mobile", codOs, contaSigma_Authorization);

                return true;
            }
            catch (Exception err)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, err.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Failures are logged and rethrown wrapped, with the original kept as the inner
                // exception.
                throw new Exception("Erro ao desbloquear a central", err);
            }
        }

        /// <summary>
        /// Returns the first account that matches the company, key and partition as a dynamic
        /// object; BloqueiaCentralCloud reads placeObservation and id from it.
        /// </summary>
        public static dynamic RetornaDadosCentralCloud(int empresa, string chave, string particao)
        {
            try
            {
                string contaSigma_Authorization = SigmaCloud.ConexaoSigma(empresa);
                if (string.IsNullOrEmpty(contaSigma_Authorization))
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");

                // The key is left-padded with zeros to four characters, so "12" becomes "0012"
                // while "12345" is sent unchanged.
                RestClient RC = new RestClient(SigmaCloud.URL + "v4/accounts?companyId=" + empresa + "&accountCode=" + chave.PadLeft(4, '0') + "&partition=" + particao);
                RestRequest RR = new RestRequest(Method.GET);
                RR.AddHeader("Authorization", contaSigma_Authorization);
                // Sets TLS 1.2 as the process-wide protocol before the request is executed.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                IRestResponse RSC = RC.Execute(RR);

                if (RSC.StatusCode != HttpStatusCode.OK)
                    throw new Exception("Não foi possível Obter a observação da central");

                // An empty JSON array means the query matched no account, which is reported as a
                // separate error.
                if (RSC.Content == "[]")
                    throw new Exception("Não foi possível Obter os dados do cliente no Sigma, se o problema persistir entre em contato com o Suporte.");

                // Only element 0 is returned; further matches are ignored.
                return JsonConvert.DeserializeObject<dynamic>(RSC.Content)[0];
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Rethrows a new exception holding only the message text, after logging it.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Calls the alarmPanels endpoint with the given hash as the Authorization header and
        /// returns nothing; only a non-200 status has an effect, by throwing.
        /// </summary>
        public static void ObterLocalizacao(string sigmaCloudClientHash)
        {
            try
            {
                RestClient RC = new RestClient($"{SigmaCloud.URL}v1/alarmPanels");
                RestRequest RR = new RestRequest(Method.GET);
                RR.AddHeader("Authorization", sigmaCloudClientHash);
                IRestResponse RSC = RC.Execute(RR);
                // The body is deserialized before the status check so that the error message can
                // include its status and messageKey fields.
                dynamic response = JsonConvert.DeserializeObject(RSC.Content);
                if (RSC.StatusCode != HttpStatusCode.OK)
                    throw new Exception($"O servidor SigmaCloud retornou o erro: {response.status} - {response.messageKey}");
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // The rethrown message adds the source of the caught exception after a dash.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }
        #region Desk
        /// <summary>
        /// Função para bloquear a Central na Desk utilizando o sql
        /// </summary>
        public static int BloqueiaCentralDesk(int unidade, string central, string particao, int empresaSigma, string usuario)
        {
            int empresa = empresaSigma;
            int idCentral = 0;
            string connStringSigma = Funcoes.connStringSigma(unidade, empresa);
            // An empty connection string skips all work and the method returns 0.
            if (!connStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(connStringSigma))
                    {
                        conn.Open();
                        using (SqlCommand command = new SqlCommand())
                        {
                            // The company id is concatenated into the query, while central and
                            // partition are parameters, with null sent as an empty string.
                            command.CommandText = "Select CD_Cliente From dbCentral Where ID_Empresa=" + empresa + " And ID_Central=@ID_Central And Particao=@Particao";
                            command.Parameters.Add("@ID_Central", SqlDbType.NVarChar).Value = central ?? string.Empty;
                            command.Parameters.Add("@Particao", SqlDbType.NVarChar).Value = particao ?? string.Empty;
                            command.Connection = conn;
                            using (SqlDataReader data = command.ExecuteReader())
                            {
                                // If several rows match, the last one read wins.
                                while (data.Read())
                                {
                                    idCentral = Convert.ToInt32(Funcoes.DbNull(data, "CD_Cliente"));
                                }
                            }
                            if (idCentral != 0)
                            {
                                AtualizaBancoScripts.AdicionaTempoBloqueioCentralSigma();

                                int cloudTime = Convert.ToInt32(Funcoes.Pesquisa("TempoBloqueioCentralSigma", "Unidades", $"CodUnidade = {unidade}", false));
                                if (cloudTime == 0)
                                    cloudTime = 1;

                                // Sets the maintenance flag and an expiry of cloudTime hours from
                                // the database server's clock; for example, a cloudTime of 3 puts
                                // DataManutencao three hours ahead.
                                command.CommandText = $"Update dbCentral Set Manutencao=1, DataManutencao=DateAdd(hh, {cloudTime}, GetDate()) Where Cd_Cliente = {idCentral}";
                                // No updated row makes the return value 0, although the steps
                                // below still run with that id.
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    idCentral = 0;
                                }

                                int idOperador = 0;
                                int idColaborador = 0;

                                // The technician's codes come from the main database through the
                                // login in usuario; a failure there is only logged, leaving both
                                // ids at 0.
                                try
                                {
                                    using (SqlConnection dadosTec = new SqlConnection(Funcoes.ConnString(false)))
                                    {
                                        dadosTec.Open();
                                        using (SqlCommand comandTec = new SqlCommand())
                                        {
                                            comandTec.Connection = dadosTec;
                                            comandTec.CommandText = @" SELECT CodigoSigma, IdColaboradorSigma FROM Clientes as cli
                                                            INNER JOIN SENHAS as sen ON(sen.funcionário = cli.codCliente)
                                                            WHERE sen.usuário = @tecnico";
                                            comandTec.Parameters.Add("@tecnico", SqlDbType.NVarChar).Value = usuario;

                                            using (SqlDataReader retorno = comandTec.ExecuteReader())
                                            {
                                                if (retorno.Read())
                                                {
                                                    // IdColaboradorSigma is stored as the operator and
                                                    // CodigoSigma as the collaborator.
                                                    idOperador = Convert.ToInt32(Funcoes.DbNull(retorno, "IdColaboradorSigma"));
                                                    //Sempre insere um código no Operador
                                                    idColaborador = Convert.ToInt32(Funcoes.DbNull(retorno, "CodigoSigma"));
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHandler.WriteAlertLog($"Mobile - BloqueiaCentralDesk({ex.Message})", "CentralSigma");
                                }
                                // An operator of 0, or one not found in USUARIO on the same
                                // connection, is replaced by 9999.
                                if (idOperador == 0 || !validaOperadorVinculado(idOperador, conn))
                                {
                                    idOperador = 9999;
                                }
                                // A collaborator missing from COLABORADOR becomes 0, which drops
                                // its column from the insert below.
                                if (!validaColaboradorVinculado(idColaborador, conn))
                                { idColaborador = 0; }
                                DateTime dataManutencao = DateTime.Now;
                                // Column and value lists are built with the same condition so they
                                // stay aligned; @CD_Colaborador is still added as a parameter even
                                // when the text does not use it.
                                command.CommandText = "Insert Into DBTECNICOMANUT (CD_Cliente, ID_Operador, "
                                    + (idColaborador == 0 ? "" : "CD_Colaborador, ")
                                    + "Feito, Para, Ativado, NU_TEMPO_MANUTENCAO) Values (@CD_Cliente, @ID_Operador, "
                                    + (idColaborador == 0 ? "" : "@CD_Colaborador, ")
                                    + "@Feito, @Para, @Ativado, @NU_TEMPO_MANUTENCAO)";
                                command.Parameters.Add("@CD_Cliente", SqlDbType.Int).Value = idCentral;
                                command.Parameters.Add("@ID_Operador", SqlDbType.Int).Value = idOperador;
                                command.Parameters.Add("@CD_Colaborador", SqlDbType.Int).Value = idColaborador;
                                command.Parameters.Add("@Feito", SqlDbType.DateTime).Value = dataManutencao;
                                // Para is Feito plus cloudTime hours on the application's local
                                // clock, whereas DataManutencao above uses the server clock.
                                dataManutencao = dataManutencao.AddHours(cloudTime);
                                command.Parameters.Add("@Para", SqlDbType.DateTime).Value = dataManutencao;
                                command.Parameters.Add("@Ativado", SqlDbType.Bit).Value = true;
                                // The duration is written as hours:00 with a leading zero below
                                // 10, so 3 gives "03:00" and 12 gives "12:00".
                                command.Parameters.Add("@NU_TEMPO_MANUTENCAO", SqlDbType.VarChar).Value = (cloudTime < 10 ? "0" : string.Empty) + Convert.ToString(cloudTime) + ":00";
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the block is logged as an alert and returns 0, even if the
                    // update above had already run.
                    LogHandler.WriteAlertLog($"Mobile - BloqueiaCentralDesk({ex.Message})", "CentralSigma");
                    return 0;
                }
            }
            return idCentral;
        }

        /// <summary>
        /// Returns true when a USUARIO row with this code is found, using the caller's already open
        /// connection.
        /// </summary>
        private static bool validaOperadorVinculado(int idOperador, SqlConnection conSigma)
        {
            object obj = Funcoes.Pesquisa("1", "USUARIO", $"CD_USUARIO={idOperador}", conSigma);

            return obj != null;
        }
        /// <summary>
        /// Returns true when a COLABORADOR row with this code is found, using the caller's already
        /// open connection.
        /// </summary>
        private static bool validaColaboradorVinculado(int cdColaborador, SqlConnection conSigma)
        {
            object obj = Funcoes.Pesquisa("1", "COLABORADOR", $"CD_COLABORADOR={cdColaborador}", conSigma);

            return obj != null;
        }
        /// <summary>
        /// Função para bloquear a Central na Desk utilizando o sql
        /// </summary>
        public static CentralSigma BloqueiaCentralObservacoesDesk(int unidade, string central, string particao, int empresaSigma, string usuario)
        {
            CentralSigma objCentral = new CentralSigma();
            // The central is locked first; a result of 0 leads to the "Central não encontrada"
            // exception below.
            objCentral.codCentral = BloqueiaCentralDesk(unidade, central, particao, empresaSigma, usuario);

            // The observation is read only when the lock succeeded and the connection string is
            // not empty.
            string connStringSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            if (objCentral.codCentral > 0)
            {
                if (!connStringSigma.Equals(""))
                {
                    try
                    {
                        using (SqlConnection conn = new SqlConnection(connStringSigma))
                        {
                            conn.Open();
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.CommandText = "Select OBSERVACAO From dbCentral Where ID_Empresa=" + empresaSigma + " And ID_Central=@ID_Central And Particao=@Particao";
                                command.Parameters.Add("@ID_Central", SqlDbType.NVarChar).Value = central ?? string.Empty;
                                command.Parameters.Add("@Particao", SqlDbType.NVarChar).Value = particao ?? string.Empty;
                                command.Connection = conn;
                                using (SqlDataReader data = command.ExecuteReader())
                                {
                                    while (data.Read())
                                    {
                                        // If several rows match, the last observation read is
                                        // kept.
                                        objCentral.obs = Convert.ToString(Funcoes.DbNull(data, "OBSERVACAO"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                        // A read failure is logged, and the object is returned with codCentral set
                        // but obs left null.
                        return objCentral;
                    }
                }
            }
            else
            {
                throw new Exception("Central não encontrada");
            }
            return objCentral;
        }
        /// <summary>
        /// Funcao para desbloquear central no sigma SQL
        /// </summary>
        public static bool DesBloqueiaCentralDesk(int unidade, List<ASObject> idCentral, int empresaSigma)
        {
            // Clears maintenance for every central in the list and returns true only when at least
            // one dbCentral row changed.
            string connStringSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            if (!connStringSigma.Equals(""))
            {
                try
                {
                    string codCentral = "";
                    // Builds a comma-separated list from each item's codCentral, so items 15 and
                    // 27 give "15,27"; an empty list leaves the IN clause without values, and the
                    // resulting error is turned into false by the catch.
                    for (int i = 0; i < idCentral.Count; i++)
                    {
                        ASObject ob = (ASObject)idCentral[i];
                        if (i == 0)
                        {
                            codCentral = Convert.ToInt32(ob["codCentral"]).ToString();
                        }
                        else
                        {
                            codCentral = codCentral + "," + Convert.ToInt32(ob["codCentral"]).ToString();
                        }
                    }
                    using (SqlConnection conn = new SqlConnection(connStringSigma))
                    {
                        conn.Open();
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.CommandText = "Update dbCentral Set Manutencao=0 Where Cd_Cliente IN ( " + codCentral + " )";
                            command.Connection = conn;
                            // The DBTECNICOMANUT rows are deactivated only after at least one
                            // dbCentral row was updated.
                            if (command.ExecuteNonQuery() != 0)
                            {
                                command.CommandText = "Update DBTECNICOMANUT Set Ativado=0 Where CD_Cliente IN( " + codCentral + " )";
                                command.ExecuteNonQuery();
                                return true;
                            }
                        }
                    }
                    // Reached when the update matched no central.
                    return false;
                }
                catch (Exception ex)
                {
                    // Errors are logged and reported as false instead of being thrown.
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
