/*
 * Reads and saves the installation data of a client's alarm panel through one of two stores: a SQL
 * Server database picked by unit and company, or a cloud REST API reached at SigmaCloud.URL with a
 * token from SigmaCloud.ConexaoSigma. The public fields are the shared state: the list methods
 * fill them, and the update methods send whatever they hold at call time. The SQL update writes
 * DBCentral, then the panel location, then an optional notice email. The cloud update first
 * re-reads the account through ConsultaDadosInstalacaoCloud, merges the edited fields into
 * AccountData and sends it with PUTRequest, then sends the monitoring email.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using RestSharp;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    public class DadosInstalacao : SigmaCloudRequest
    {
        /// <summary>
        /// Kept as text: the SQL read converts CD_CLIENTE to string, the SQL update binds it as
        /// NVarChar in the WHERE clause, and the cloud path maps it to clientId.
        /// </summary>
        public string cdCliente;
        public string fone1;
        public string fone2;
        public string fonePainel;
        public string pergunta;
        public string resposta;
        public string senhaCoacao;
        public string referencia;
        /// <summary>
        /// Zero stands for no model: the cloud read maps a null alarmPanelId to 0, the cloud update
        /// maps 0 back to a null alarmPanelId, and only a positive value triggers the name lookup
        /// in listaPaineis.
        /// </summary>
        public int codigoModeloCentral;
        public string modeloCentral;
        public string razao;
        /// <summary>
        /// Filled only by ListaDadosInstalacaoCloud from the panel list endpoint; the SQL read
        /// leaves it null.
        /// </summary>
        public List<ModeloCentral> listaPaineis;
        /// <summary>
        /// The SQL read takes it from the Clientes lookup only when clienteService is nonzero; the
        /// cloud read takes alarmPanelLocation.
        /// </summary>
        public string localizacaoPainel;
        /// <summary>
        /// senhaMaster, senhaPainel and senhaPC are read by the SQL path from the dbacesso rows
        /// whose NOME is MASTER, PAINEL or PC; neither update method writes them back.
        /// </summary>
        public string senhaMaster;
        public string senhaPainel;
        public string senhaPC;
        /// <summary>
        /// Set only by the cloud read and sent as alarm by the cloud update; the SQL methods ignore
        /// it.
        /// </summary>
        public bool alarmeAtivo;
        
        /// <summary>
        /// Returns a new object even when nothing is found. An empty connection string skips all
        /// queries. A missing DBCentral row leaves the row fields null and codigoModeloCentral 0,
        /// but the three password lookups still run.
        /// </summary>
        public static DadosInstalacao ListaDadosInstalacao(int cdCliente, int unidade, int empresaSigma, int clienteService = 0)
        {
            try
            {
                DadosInstalacao dados = new DadosInstalacao();
                // An empty string means no database is configured for this unit and company, so
                // the blank object is returned instead of failing.
                string strSigma = Funcoes.connStringSigma(unidade, empresaSigma);
                if (!strSigma.Equals(""))
                {
                    //Buscar telefones da central
                    using (var cn = new System.Data.SqlClient.SqlConnection(strSigma))
                    {
                        cn.Open();

                        using (var cm = new System.Data.SqlClient.SqlCommand())
                        {
                            cm.Connection = cn;
                            // The INNER JOIN drops a client whose ID_MODELO has no MODELO_CENTRAL
                            // row, so such a client reads as not found. When several rows match,
                            // only the first one read is used.
                            cm.CommandText = @"
                                SELECT 
                                    CD_CLIENTE, 
                                    RAZAO, 
                                    FONE1, 
                                    FONE2, 
                                    PERGUNTA, 
                                    RESPOSTA, 
                                    NM_SENHA_COACAO, 
                                    REFERENCIA, 
                                    FONEPAINEL, 
                                    MC.NM_MODELO_CENTRAL, 
                                    MC.CD_MODELO_CENTRAL
                                FROM DBCentral DBC
                                INNER JOIN MODELO_CENTRAL MC ON(MC.CD_MODELO_CENTRAL = DBC.ID_MODELO)
                                WHERE CD_CLIENTE = @CdCliente 
                                    AND ID_EMPRESA = @IdEmpresa";
                            // Both filters are typed parameters, and the company filter keeps the
                            // same client code under another company from being read.
                            cm.Parameters.Add("@CdCliente", System.Data.SqlDbType.Int).Value = cdCliente;
                            cm.Parameters.Add("@IdEmpresa", System.Data.SqlDbType.Int).Value = empresaSigma;

                            using (var dr = cm.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    dados.cdCliente = Convert.ToString(Funcoes.DbNull(dr, "CD_CLIENTE"));
                                    dados.razao = Convert.ToString(Funcoes.DbNull(dr, "RAZAO"));
                                    // Text columns are trimmed so that padding in the columns does
                                    // not reach the app; CD_CLIENTE and RAZAO are taken untrimmed.
                                    dados.fone1 = Convert.ToString(Funcoes.DbNull(dr, "FONE1")).Trim();
                                    dados.fone2 = Convert.ToString(Funcoes.DbNull(dr, "FONE2")).Trim();
                                    dados.fonePainel = Convert.ToString(Funcoes.DbNull(dr, "FONEPAINEL")).Trim();
                                    dados.pergunta = Convert.ToString(Funcoes.DbNull(dr, "PERGUNTA")).Trim();
                                    dados.resposta = Convert.ToString(Funcoes.DbNull(dr, "RESPOSTA")).Trim();
                                    dados.senhaCoacao = Convert.ToString(Funcoes.DbNull(dr, "NM_SENHA_COACAO")).Trim();
                                    dados.referencia = Convert.ToString(Funcoes.DbNull(dr, "REFERENCIA")).Trim();
                                    dados.modeloCentral = Convert.ToString(Funcoes.DbNull(dr, "NM_MODELO_CENTRAL")).Trim();
                                    dados.codigoModeloCentral = Convert.ToInt32(Funcoes.DbNull(dr, "CD_MODELO_CENTRAL"));
                                    // With the default clienteService of 0 this lookup is skipped
                                    // and localizacaoPainel stays null. Otherwise it reads
                                    // SigmaLocalizaPainel from the Clientes row with that
                                    // CodCliente.
                                    if (!clienteService.Equals(0))
                                    {
                                        dados.localizacaoPainel = Convert.ToString(Funcoes.Pesquisa("SigmaLocalizaPainel", "Clientes", String.Format("CodCliente = {0}", clienteService), false));
                                    }
                                }
                            }

                            // These lookups receive the same connection cn and sit after the
                            // reader's using block, because an open SqlDataReader blocks other
                            // commands on its SqlConnection unless multiple active result sets are
                            // enabled. Each lookup selects SENHA from the dbacesso row with the
                            // given NOME for this client.
                            dados.senhaMaster = Convert.ToString(Funcoes.Pesquisa("SENHA", "dbacesso", String.Format(" NOME = 'MASTER' AND CD_CLIENTE= {0}", cdCliente), cn));
                            dados.senhaPainel = Convert.ToString(Funcoes.Pesquisa("SENHA", "dbacesso", String.Format(" NOME = 'PAINEL' AND CD_CLIENTE= {0}", cdCliente), cn));
                            dados.senhaPC = Convert.ToString(Funcoes.Pesquisa("SENHA", "dbacesso", String.Format(" NOME = 'PC' AND CD_CLIENTE= {0}", cdCliente), cn));
                        }
                    }
                }
                return dados;
            }
            catch (Exception ex)
            {
                // Logs the method and class names with the message, then throws a plain Exception
                // carrying only that message, so callers see neither the original exception type
                // nor its stack.
                Handlers.LogHandler.WriteErrorLog((System.Reflection.MethodBase.GetCurrentMethod()).Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes this instance's fields over the DBCentral row, so the fields must be filled
        /// before the call. Returns false when no database is configured, when no row matches
        /// cdCliente, or when any step throws; exceptions are logged, not rethrown.
        /// </summary>
        public bool AtualizaDadosInstalacao(int unidade, int empresaSigma, String usuario, String chave, String particao, String usuarioService, int clienteService = 0)
        {
            String strSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            if (!strSigma.Equals(""))
            {
                try
                {
                    using (var cn = new System.Data.SqlClient.SqlConnection(strSigma))
                    {
                        cn.Open();

                        using (var cm = new System.Data.SqlClient.SqlCommand())
                        {
                            cm.Connection = cn;
                            // Writes nine columns, including TX_LOCALIZACAO_PAINEL, which the read
                            // query does not select; the read takes the location from Clientes
                            // instead.
                            cm.CommandText = @"
                                UPDATE DBCentral SET 
                                    FONE1 = @Fone1, 
                                    FONE2 = @Fone2,
                                    PERGUNTA= @Pergunta, 
                                    RESPOSTA = @Resposta, 
                                    NM_SENHA_COACAO = @SenhaCoacao, 
                                    REFERENCIA = @Referencia, 
                                    FONEPAINEL = @FonePainel,
                                    ID_MODELO = @CodigoModeloCentral,
                                    TX_LOCALIZACAO_PAINEL = @localizacaoPainel
                                WHERE CD_CLIENTE = @CdCliente";
                            // Every space is removed from the phone values, e.g. "11 9999 0000" is
                            // stored as "1199990000". A null phone field throws here, and the
                            // catch turns that into false.
                            cm.Parameters.Add("@Fone1", System.Data.SqlDbType.NVarChar).Value = this.fone1.Replace(" ", string.Empty);
                            cm.Parameters.Add("@Fone2", System.Data.SqlDbType.NVarChar).Value = this.fone2.Replace(" ", string.Empty);
                            // These values are bound as given. In ADO.NET a parameter whose Value
                            // is null, as opposed to DBNull.Value, counts as not supplied, so the
                            // command fails and the method returns false.
                            cm.Parameters.Add("@Pergunta", System.Data.SqlDbType.NVarChar).Value = this.pergunta;
                            cm.Parameters.Add("@Resposta", System.Data.SqlDbType.NVarChar).Value = this.resposta;
                            cm.Parameters.Add("@SenhaCoacao", System.Data.SqlDbType.NVarChar).Value = this.senhaCoacao;
                            cm.Parameters.Add("@Referencia", System.Data.SqlDbType.NVarChar).Value = this.referencia;
                            cm.Parameters.Add("@FonePainel", System.Data.SqlDbType.NVarChar).Value = this.fonePainel.Replace(" ", string.Empty);
                            cm.Parameters.Add("@CdCliente", System.Data.SqlDbType.NVarChar).Value = this.cdCliente;
                            cm.Parameters.Add("@localizacaoPainel", System.Data.SqlDbType.NVarChar).Value = this.localizacaoPainel;
                            cm.Parameters.Add("@CodigoModeloCentral", System.Data.SqlDbType.Int).Value = this.codigoModeloCentral;

                            // Zero affected rows means no DBCentral row has this cdCliente, and
                            // the method returns before the location update and the email.
                            if (cm.ExecuteNonQuery() == 0)
                                return false;
                        }
                    }

                    // Runs only after the UPDATE succeeded and the connection is closed. If this
                    // call or the email step throws, the method returns false even though the row
                    // was already written.
                    Cliente.atualizarLocalizacaoPainel(this.localizacaoPainel, clienteService);

                    //Envia email para o operador sobre a troca
                    String emailOperador = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade, false));
                    if (emailOperador != "")
                    {
                        // For example, chave "1234", particao "01" and empresaSigma 3 give a
                        // subject ending in "Central 1234-01/3".
                        String  strAssuntoEmail = "Alteração nos dados da instalação da Central " + chave + "-" + particao + "/" + empresaSigma;
                        String  strEmailMensagem = @"O Técnico " + HttpUtility.HtmlEncode(usuarioService) + " realizou as seguintes alterações no Cliente/Chave:  " + HttpUtility.HtmlEncode(chave) + "-" + HttpUtility.HtmlEncode(particao) + 
                                                   "<br> Instalação: " + HttpUtility.HtmlEncode(cdCliente) + " - " + HttpUtility.HtmlEncode(razao) + 
                                                   "<br> Telefone: " + HttpUtility.HtmlEncode(fone1) +
                                                   "<br> Telefone 2: " + HttpUtility.HtmlEncode(fone2) +
                                                   "<br> Modelo: " + HttpUtility.HtmlEncode(modeloCentral);
                        // The technician name goes in as the first argument. The returned string
                        // is not checked, so the method's true result reflects only the database
                        // steps.
                        String bRetEmail = Email.EnviarEmailMailer(usuarioService, emailOperador, strAssuntoEmail, strEmailMensagem, "", "", true);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Handlers.LogHandler.WriteErrorLog((System.Reflection.MethodBase.GetCurrentMethod()).Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs a configured token. When the account request yields null, it returns a blank
        /// object with listaPaineis null. Otherwise it fills the fields and the full panel-model
        /// list.
        /// </summary>
        public static DadosInstalacao ListaDadosInstalacaoCloud(int accountId, int empresaSigma)
        {
            var objReturn = new DadosInstalacao();
            try
            {
                // This token is used for the panel list request; ConsultaDadosInstalacaoCloud
                // fetches its own token for the account request.
                string token = SigmaCloud.ConexaoSigma(empresaSigma);

                if (String.IsNullOrEmpty(token))
                {
                    throw new Exception("Cliente Sigma Cloud não configurado no Service.");
                }

                // Any failure inside arrives as a JsonException with a fixed message, which the
                // catch below passes on with its Source appended.
                dynamic dadosInstalacao = ConsultaDadosInstalacaoCloud(accountId, empresaSigma);

                if (dadosInstalacao != null)
                {
                    objReturn.cdCliente = dadosInstalacao.clientId;
                    // A null alarmPanelId becomes 0, the value that means no model. A present id
                    // is converted from the JSON value to int through dynamic binding.
                    objReturn.codigoModeloCentral = dadosInstalacao.alarmPanelId != null ? dadosInstalacao.alarmPanelId : 0;
                    objReturn.fone1 = dadosInstalacao.phone01;
                    objReturn.fone2 = dadosInstalacao.phone02;
                    objReturn.fonePainel = dadosInstalacao.nextel;
                    objReturn.pergunta = dadosInstalacao.question;
                    objReturn.referencia = dadosInstalacao.placesReferences;
                    objReturn.resposta = dadosInstalacao.answer;
                    objReturn.senhaCoacao = dadosInstalacao.answerCoercion;
                    objReturn.localizacaoPainel = dadosInstalacao.alarmPanelLocation;
                    objReturn.razao = dadosInstalacao.corporateName;
                    objReturn.alarmeAtivo = dadosInstalacao.alarm;

                    // The model list comes from the v1 endpoint while the account comes from v4.
                    // Both requests send the raw token as the Authorization header value.
                    var client = new RestClient(SigmaCloud.URL + "v1/alarmPanels");
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Authorization", token);
                    IRestResponse response = client.Execute(request);

                    // A non-OK reply is expected to carry JSON with status and messageKey, which
                    // form the thrown message. If the body is not JSON, the deserialize call
                    // throws instead.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        dynamic obj = JsonConvert.DeserializeObject<dynamic>(response.Content);
                        throw new Exception("O servidor SigmaCloud retornou o erro: " + (obj.status) + " - " + (obj.messageKey));
                    }

                    dynamic retorno3 = JsonConvert.DeserializeObject<dynamic>(response.Content);

                    objReturn.listaPaineis = new List<ModeloCentral>();

                    // Each array element must have id and name; e.g. an element {"id": 7, "name":
                    // "X"} becomes a ModeloCentral with code 7 and name X.
                    foreach (dynamic item in retorno3)
                    {
                        var model = new ModeloCentral();
                        model.modeloCentral = item.name;
                        model.codigoModeloCentral = item.id;
                        objReturn.listaPaineis.Add(model);
                    }

                    // The name comes from the first list entry whose code equals the account's
                    // alarmPanelId; with code 0 modeloCentral stays null.
                    if (objReturn.codigoModeloCentral > 0)
                    {
                        objReturn.modeloCentral = objReturn.listaPaineis.Where(x => x.codigoModeloCentral == objReturn.codigoModeloCentral).ToList()[0].modeloCentral;
                    }
                }

                // Gets the same token and runs whether or not the account request returned data.
                SigmaModels.CentralSigma.ObterLocalizacao(token);

                return objReturn;
            }
            catch (Exception ex)
            {
                // Logs, then throws a new Exception whose message is the original message followed
                // by " - " and that exception's Source.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        #region [ Métodos - API CLOUD ]
        /// <summary>
        /// Performs the GET for one account and returns the parsed JSON as an untyped object, which
        /// callers read through dynamic. It is the read step for both the cloud list and the cloud
        /// update.
        /// </summary>
        public static object ConsultaDadosInstalacaoCloud(int accountId, int empresaSigma)
        {
            string strAuth = "";

            try
            {
                strAuth = SigmaCloud.ConexaoSigma(empresaSigma);
                // The token is checked before any HTTP call. This exception is also replaced by
                // the catch below, so callers only see the fixed message.
                if (string.IsNullOrEmpty(strAuth)) throw new Exception($"Cliente Sigma Cloud não configurado no Service.");

                // The account id is appended to the path as is, e.g. accountId 42 requests
                // v4/accounts/42 under SigmaCloud.URL.
                var client = new RestClient(SigmaCloud.URL + "v4/accounts/" + accountId);

                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", strAuth);

                var response = client.Execute(request);

                // On a non-OK status the server's status and messageKey go into the exception
                // message, which reaches only the log because the catch replaces it.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    dynamic erroJson = JsonConvert.DeserializeObject(response.Content);
                    throw new Exception($"O servidor SigmaCloud retornou o erro: " + erroJson.status + " - " + erroJson.messageKey);
                }

                // Without a target type Json.NET returns a JToken, so an object body comes back as
                // a JObject whose properties the dynamic callers access by name.
                return JsonConvert.DeserializeObject(response.Content);

            }
            catch (Exception ex)
            {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Every failure, including the missing token and HTTP errors, becomes a
                // JsonException with this fixed message, and the details survive only in the error
                // log.
                throw new JsonException("Erro ao Consultar dados da Instalação no Sigma Cloud");
            }
        }
        #endregion

        /// <summary>
        /// Reads the current account, builds a full AccountData from it, overwrites the fields the
        /// app edits with values from dadosInstalacao, and sends the result with PUTRequest. On
        /// success it sends the monitoring email and returns true. Every failure is logged and
        /// rethrown as JsonException, so false is never returned.
        /// </summary>
        public static bool AtualizaDadosInstalacaoCloud(DadosInstalacao dadosInstalacao, Int32 accountId, int empresaSigma, int unidade, string tecnico)
        {
            try
            {
                // The GET result supplies every field the app does not edit, so the PUT body
                // carries the account's current values for them.
                dynamic AccountAtual = ConsultaDadosInstalacaoCloud(accountId, empresaSigma);
                var address = new AddressCloud();
                var accountData = new AccountData();

                // Each address part is copied unchanged from the current account; dadosInstalacao
                // has no address fields.
                address.countryId = AccountAtual.address.countryId != null ? AccountAtual.address.countryId : null;
                address.countryDescription = AccountAtual.address.countryDescription;
                address.stateId = AccountAtual.address.stateId != null ? AccountAtual.address.stateId : null;
                address.stateDescription = AccountAtual.address.stateDescription;
                address.cityId = AccountAtual.address.cityId != null ? AccountAtual.address.cityId : null;
                address.cityDescription = AccountAtual.address.cityDescription;
                address.districtId = AccountAtual.address.districtId != null ? AccountAtual.address.districtId : null;
                address.districtDescription = AccountAtual.address.districtDescription;
                address.street = AccountAtual.address.street;
                address.zipCode = AccountAtual.address.zipCode;
                address.number = AccountAtual.address.number;
                address.additionalAddressInformation = AccountAtual.address.additionalAddressInformation;
                address.seccional = AccountAtual.address.seccional != null ? AccountAtual.address.seccional : null;
                address.regionId = AccountAtual.address.regionId != null ? AccountAtual.address.regionId : null;
                address.regionDescription = AccountAtual.address.regionDescription;

                accountData.address = address;
                accountData.accountCode = AccountAtual.accountCode != null ? AccountAtual.accountCode : null;
                accountData.activityBranchId = AccountAtual.activityBranchId != null ? AccountAtual.activityBranchId : null;
                accountData.alarmPanelLocation = AccountAtual.alarmPanelLocation != null ? AccountAtual.alarmPanelLocation : null;
                accountData.clientGroupId = AccountAtual.clientGroupId != null ? AccountAtual.clientGroupId : null;
                accountData.companyId = AccountAtual.companyId != null ? AccountAtual.companyId : null;
                accountData.contract = AccountAtual.contract != null ? AccountAtual.contract : null;
                accountData.customDataEnabled = AccountAtual.customDataEnabled;
                accountData.email = AccountAtual.email != null ? AccountAtual.email : null;
                accountData.enabled = AccountAtual.enabled;
                // alarm is the only field in this block taken from the edited object, so the app's
                // alarmeAtivo replaces the account's value.
                accountData.alarm = dadosInstalacao.alarmeAtivo;
                accountData.federalRegistration = AccountAtual.federalRegistration != null ? AccountAtual.federalRegistration : null;
                accountData.id = AccountAtual.id != null ? AccountAtual.id : null;
                accountData.installerId = AccountAtual.installerId != null ? AccountAtual.installerId : null;
                accountData.lastEmmitedX1Date = AccountAtual.lastEmmitedX1Date != null ? AccountAtual.lastEmmitedX1Date : null;
                accountData.lastEventReceptionDate = AccountAtual.lastEventReceptionDate != null ? AccountAtual.lastEventReceptionDate : null;
                accountData.localObservations = AccountAtual.localObservations != null ? AccountAtual.localObservations : null;
                // nextel is copied here and later overwritten with fonePainel, so the edited value
                // wins; alarmPanelLocation above is overwritten the same way.
                accountData.nextel = AccountAtual.nextel != null ? AccountAtual.nextel : null;
                accountData.onDemand = AccountAtual.onDemand;

                // Partitions are copied field by field. Both branches assign a new list, so
                // partitions is never null in the body, and an account with no partitions sends an
                // empty list.
                if (AccountAtual.partitions.Count > 0)
                {
                    accountData.partitions = new List<PartitionCloud>();
                    foreach (var partition in AccountAtual.partitions)
                    {
                        PartitionCloud partCloud = new PartitionCloud();
                        partCloud.id = partition.id;
                        partCloud.description = partition.description;
                        partCloud.enabled = partition.enabled;
                        partCloud.number = partition.number;

                        accountData.partitions.Add(partCloud);
                    }
                }
                else
                {
                    accountData.partitions = new List<PartitionCloud>();
                }

                accountData.personType = AccountAtual.personType != null ? AccountAtual.personType : null;
                accountData.placeObservation = AccountAtual.placeObservation != null ? AccountAtual.placeObservation : null;
                // A null senhaCoacao keeps the account's current answerCoercion, and any other
                // value, including an empty string, replaces it. The edited fields below have no
                // such fallback and are sent even when null.
                accountData.answerCoercion = dadosInstalacao.senhaCoacao != null ? dadosInstalacao.senhaCoacao : AccountAtual.answerCoercion;
                accountData.responsible = AccountAtual.responsible != null ? AccountAtual.responsible : null;
                accountData.responsibleEmail = AccountAtual.responsibleEmail != null ? AccountAtual.responsibleEmail : null;
                accountData.route2Id = AccountAtual.route2Id != null ? AccountAtual.route2Id : null;
                accountData.routeId = AccountAtual.routeId != null ? AccountAtual.routeId : null;
                accountData.sellerId = AccountAtual.sellerId != null ? AccountAtual.sellerId : null;
                accountData.tradeName = AccountAtual.tradeName != null ? AccountAtual.tradeName : null;
                accountData.website = AccountAtual.website != null ? AccountAtual.website : null;

                accountData.clientId = dadosInstalacao.cdCliente;
                // A codigoModeloCentral of 0 is sent as a null alarmPanelId, meaning no model; 12
                // would be sent as "12".
                accountData.alarmPanelId = dadosInstalacao.codigoModeloCentral.Equals(0) ? null : Convert.ToString(dadosInstalacao.codigoModeloCentral);
                accountData.nextel = dadosInstalacao.fonePainel;
                accountData.phone01 = dadosInstalacao.fone1;
                accountData.phone02 = dadosInstalacao.fone2;
                accountData.question = dadosInstalacao.pergunta;
                accountData.placesReferences = dadosInstalacao.referencia;
                accountData.answer = dadosInstalacao.resposta;
                accountData.corporateName = dadosInstalacao.razao;
                accountData.alarmPanelLocation = dadosInstalacao.localizacaoPainel;

                // The PUT targets the same path the GET read from, e.g. v4/accounts/42, and takes
                // the company so the request can be authorized for it.
                var response = PUTRequest(string.Format("v4/accounts/{0}", accountId), accountData, "", empresaSigma);
                // A rejected update reads the message property of the error body, while the GET
                // paths read status and messageKey.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    dynamic err = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    throw new Exception("Não foi possível Atualizar os dados da Instalação da central. " + err.message);
                }
                else
                {
                    // The email goes out only after an OK reply, with operation UPDATE, the edited
                    // object, the account id, the company and the technician.
                    new WebApiServiceMobile.Models.V2.EnvioEmailMonitoramento(unidade).enviaEmailDadosInstalacaoSigma(dadosInstalacao, accountId, empresaSigma, tecnico, EnvioEmailMonitoramento.Operacao.UPDATE);
                }

                return true;
            }
            catch (Exception err)
            {
                // Exceptions from the account read arrive with the fixed query message. All
                // failures are logged and rethrown as JsonException with their Source appended.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new JsonException(err.Message + " - " + err.Source);
            }
        }

        /// <summary>
        /// Leaves every field at its default: strings and listaPaineis null, codigoModeloCentral 0
        /// and alarmeAtivo false. This is the state the list methods return when nothing is found.
        /// </summary>
        public DadosInstalacao()
        {

        }
        /// <summary>
        /// Body of the cloud account update: most values are copied from the current account, and
        /// only the edited ones are replaced.
        /// </summary>
        public struct AccountData
        {
            public string accountCode;
            public string activityBranchId;
            /// <summary>
            /// AddressCloud is a struct, so assigning it copies the value. That is why every
            /// address part is filled before accountData.address is set: later changes to the local
            /// would not reach accountData.
            /// </summary>
            public AddressCloud address;
            public bool alarm;
            /// <summary>
            /// Text form of codigoModeloCentral, or null when that code is 0.
            /// </summary>
            public string alarmPanelId;
            public string alarmPanelLocation;
            public string answer;
            public string answerCoercion;
            public string clientGroupId;
            public string clientId;
            public string companyId;
            public string contract;
            public string corporateName;
            public bool customDataEnabled;
            public string email;
            public bool enabled;
            public string federalRegistration;
            public string id;
            public string installerId;
            public string lastEmmitedX1Date;
            public string lastEventReceptionDate;
            public string localObservations;
            public string nextel;
            public bool onDemand;
            /// <summary>
            /// Set to a new list on every update, and left empty when the account has no
            /// partitions.
            /// </summary>
            public List<PartitionCloud> partitions;
            public string personType;
            public string phone01;
            public string phone02;
            public string placeObservation;
            public string placesReferences;
            public string question;
            /// <summary>
            /// Not assigned by AtualizaDadosInstalacaoCloud, so it keeps its default null.
            /// </summary>
            public string registerDate;
            public string responsible;
            public string responsibleEmail;
            public string route2Id;
            public string routeId;
            public string sellerId;
            public string tradeName;
            public string website;
        }
        /// <summary>
        /// Account address, copied part by part from the GET result, with every value kept as text.
        /// </summary>
        public struct AddressCloud
        {
            public string additionalAddressInformation;
            public string cityDescription;
            public string cityId;
            public string countryDescription;
            public string countryId;
            public string districtDescription;
            public string districtId;
            public string number;
            public string regionDescription;
            public string regionId;
            public string seccional;
            public string stateDescription;
            public string stateId;
            public string street;
            public string zipCode;
        }
        /// <summary>
        /// One partition of the account; the update copies id, description, enabled and number from
        /// each partition of the current account.
        /// </summary>
        public struct PartitionCloud
        {
            public string description;
            public string id;
            public string number;
            public bool enabled;
        }
    }
}
