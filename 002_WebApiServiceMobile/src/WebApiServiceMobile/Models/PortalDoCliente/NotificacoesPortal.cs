/*
 * Manages portal push notifications for customers. It stores device tokens and sent notifications
 * in two SQL Server tables, reads them back, and sends Firebase Cloud Messaging data messages to a
 * list of tokens. The Notification struct carries values between building (FormatarNotificacao),
 * sending, saving and listing. Each database method opens its own connection; when SQL Server
 * reports its table as missing, the method asks AtualizaBancoScripts to create it and calls itself
 * again with the same arguments. The Firebase app is created on the first send, using credentials
 * decrypted from web.config appSettings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Threading.Tasks;
using MyApp;
using WebApiServiceMobile.Models.Util;
using Google.Apis.Auth.OAuth2;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using System.Linq.Expressions;
using static WebApiServiceMobile.Controllers.PortalDoCliente.NotificacoesPortalController;
using System.Web.Configuration;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models.PortalDoCliente
{
    public class NotificacoesPortal
    {

        /// <summary>
        /// Value type shared by every step. Only title, body and screen are stored in the database.
        /// Image and url are filled only when built by FormatarNotificacao, and codInterno and
        /// dataEnvio only when read back by BuscarNotificacoesCliente.
        /// </summary>
        public struct Notification
        {
            /// <summary>
            /// The table's CodInterno value, set only when read back; DeletarNotificacaoCliente
            /// takes this same number to remove a row.
            /// </summary>
            public int codInterno;
            public string title;
            public string body;
            public string image;
            public string url;
            public string screen;
            /// <summary>
            /// Send time as text, produced by DefaultDateTime().ToString(), so its format follows
            /// the current culture of the server thread.
            /// </summary>
            public string dataEnvio;
        }

        /// <summary>
        /// Builds the service-account credential that EnviarNotificacaoClienteTokens hands to
        /// GoogleCredential.FromJsonParameters. Five values are read from appSettings and each is
        /// passed through Funcoes.DescriptografarUtilitarios, while the type, token endpoint and
        /// universe domain are fixed in code.
        /// </summary>
        public static JsonCredentialParameters BuscarCredenciaisFirebaseJson()
        {
            try
            {
                // The configuration is opened again on every call, including the recursive call
                // made after the missing tags are added.
                var configuration = WebConfigurationManager.OpenWebConfiguration(System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath);

                return new JsonCredentialParameters
                {
                    Type = "service_account",
                    ProjectId = Funcoes.DescriptografarUtilitarios(configuration.AppSettings.Settings["firebasePortalProjectId"].Value),
                    PrivateKeyId = Funcoes.DescriptografarUtilitarios(configuration.AppSettings.Settings["firebasePortalPrivateKeyId"].Value),
                    PrivateKey = Funcoes.DescriptografarUtilitarios(configuration.AppSettings.Settings["firebasePortalPrivateKey"].Value),
                    ClientEmail = Funcoes.DescriptografarUtilitarios(configuration.AppSettings.Settings["firebasePortalClientEmail"].Value),
                    ClientId = Funcoes.DescriptografarUtilitarios(configuration.AppSettings.Settings["firebasePortalClientId"].Value),
                    TokenUri = "https://oauth2.googleapis.com/token",
                    UniverseDomain = "googleapis.com",
                };
            }
            catch (Exception e)
            {
                // When one of the firebasePortal keys is missing from appSettings, Settings[key]
                // is null and reading .Value throws a null reference. The tags are then added to
                // the web.config and the lookup runs again, so any other failure is rethrown
                // unchanged.
                if (e is NullReferenceException)
                {
                    Funcoes.AdicionarAppSettingsFirebaseTags();
                    return BuscarCredenciaisFirebaseJson();
                }
                throw e;
            }
        }

        public static Notification FormatarNotificacao(EnviarNotificacaoParams @params)
        {
            int codUnidade = Unidade.BuscarUnidadePorCliente(@params.codigoCliente).CodUnidade;

            PortalConfig.ConfiguracoesTemaV2 portalConfigs = PortalConfig.BuscarConfiguracoesTema(codUnidade);

            var enderecoExterno = Unidade.BuscarEnderecoExterno(codUnidade);

            // An empty or whitespace address stops the method with an exception, so no
            // notification is ever built without a host part.
            if (string.IsNullOrWhiteSpace(enderecoExterno))
            {
                throw new Exception("Não é possível enviar notificações sem URL externa no Service");
            }

            // Example: external address A with imageLogo "logo.png" gives
            // "A/portalservice/static/media/logo.png". With no logo configured, the image falls
            // back to "A/portalservice/favicon-32.png".
            string imageLogo = string.Format("{0}/portalservice/{1}", enderecoExterno, !string.IsNullOrWhiteSpace(portalConfigs.imageLogo) ? $"static/media/{portalConfigs.imageLogo}" : "favicon-32.png");

            // The screen name becomes the last path segment: tela "home" yields
            // "A/portalservice/home". The same unchanged value is also kept in screen.
            string url = string.Format("{0}/portalservice/{1}", enderecoExterno, @params.tela);

            return new Notification
            {
                title = @params.titulo,
                body = @params.descricao,
                image = imageLogo,
                url = url,
                screen = @params.tela
            };
        }

        /// <summary>
        /// Inserts one device token row for the customer, marked active and stamped with the local
        /// server time. Every call inserts a new row and nothing here looks for an existing one, so
        /// registering the same token twice leaves two rows.
        /// </summary>
        public static void SalvarTokenNotificacaoCliente(AdicionarTokenClienteParams @params)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = @"
                            INSERT INTO ClienteTokenNotificacaoPortal (
                                TokenDispositivo, CodCliente, RecebeNotificacao, DataCadastro
                            ) VALUES (
                                @TokenDispositivo, @CodCliente, @RecebeNotificacao, @DataCadastro
                            )
                        ";

                        // The token is trimmed before it is stored. A null tokenDispositivo fails
                        // here with a null reference, which the catch below logs and rethrows.
                        cmd.Parameters.Add("@TokenDispositivo", SqlDbType.NVarChar).Value = @params.tokenDispositivo.Trim();
                        cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = @params.codigoCliente;
                        // 1 marks the token as active. BuscarTokensNotificacaoCliente returns only
                        // rows with this value, and TrocarStatusNotificacoesToken switches it
                        // between 0 and 1.
                        cmd.Parameters.Add("@RecebeNotificacao", SqlDbType.Int).Value = 1;
                        cmd.Parameters.Add("@DataCadastro", SqlDbType.DateTime).Value = DateTime.Now;

                        cmd.ExecuteNonQuery();
                    }
                };
            }
            catch (Exception e)
            {
                // The exact text SQL Server uses for an unknown table is compared. A different
                // message, even for the same cause, goes to the logging path instead.
                if (e.Message == "Invalid object name 'ClienteTokenNotificacaoPortal'.")
                {
                    // The creation script reports success as a bool. On true, the insert is
                    // repeated with the same parameters; on false, a fixed error replaces the
                    // original exception.
                    if (AtualizaBancoScripts.AdicionarTabelaTokensNotificacao())
                    {
                        SalvarTokenNotificacaoCliente(@params);
                        return;
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteTokenNotificacaoPortal");
                }
                // Any other failure is logged with the method and class names taken by reflection,
                // then rethrown.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Returns the tokens of one customer that are switched on. Isnull maps a NULL
        /// RecebeNotificacao to 0, so only rows explicitly holding 1 come back. A customer with no
        /// such rows gets an empty list, which EnviarNotificacaoClienteTokens turns into a "no
        /// tokens" error.
        /// </summary>
        public static List<string> BuscarTokensNotificacaoCliente(int codigo)
        {
            try
            {
                var lstTokens = new List<string>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        connection.Open();

                        cmd.CommandText = @"
                            SELECT
                                TokenDispositivo
                            FROM ClienteTokenNotificacaoPortal
                            WHERE 
                                CodCliente = @CodCliente
                                AND Isnull(RecebeNotificacao, 0) = 1
                        ";
                        cmd.Parameters.AddWithValue("@CodCliente", codigo);
                        cmd.Connection = connection;

                        using (DataTable dt = new DataTable())
                        {
                            // The reader is fully loaded into the DataTable before the rows are
                            // walked, and DefaultString converts each cell to a string.
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                lstTokens.Add(dr["TokenDispositivo"].DefaultString());
                            }
                        }
                    }
                }
                return lstTokens;
            }
            catch (Exception e)
            {
                if (e.Message == "Invalid object name 'ClienteTokenNotificacaoPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaTokensNotificacao())
                    {
                        return BuscarTokensNotificacaoCliente(codigo);
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteTokenNotificacaoPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Same query as BuscarTokensNotificacaoCliente but without the RecebeNotificacao filter,
        /// so tokens that were switched off are returned too.
        /// </summary>
        public static List<string> BuscarTodosTokensCliente(int codigo)
        {
            try
            {
                var lstTokens = new List<string>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        connection.Open();

                        cmd.CommandText = @"
                            SELECT
                                TokenDispositivo
                            FROM ClienteTokenNotificacaoPortal
                            WHERE 
                                CodCliente = @CodCliente
                        ";
                        cmd.Parameters.AddWithValue("@CodCliente", codigo);
                        cmd.Connection = connection;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                lstTokens.Add(dr["TokenDispositivo"].DefaultString());
                            }
                        }
                    }
                }
                return lstTokens;
            }
            catch (Exception e)
            {
                if (e.Message == "Invalid object name 'ClienteTokenNotificacaoPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaTokensNotificacao())
                    {
                        return BuscarTodosTokensCliente(codigo);
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteTokenNotificacaoPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Records a sent notification in the customer's history with the current server time.
        /// Image and url are not kept. Title, body and screen are trimmed, so each must be
        /// non-null; a null one throws a null reference that is logged and rethrown.
        /// </summary>
        public static void SalvarNotificacaoCliente(int codigoCliente, Notification notification)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = @"
                            INSERT INTO ClienteNotificacoesPortal (
                                Title, Body, Screen, CodCliente, DataEnvio
                            ) VALUES (
                                @Title, @Body, @Screen, @CodCliente, @DataEnvio
                            )
                        ";

                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar).Value = notification.title.Trim();
                        cmd.Parameters.Add("@Body", SqlDbType.NVarChar).Value = notification.body.Trim();
                        cmd.Parameters.Add("@Screen", SqlDbType.NVarChar).Value = notification.screen.Trim();
                        cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codigoCliente;
                        cmd.Parameters.Add("@DataEnvio", SqlDbType.DateTime).Value = DateTime.Now;

                        cmd.ExecuteNonQuery();
                    }
                };
            }
            catch (Exception e)
            {
                // Same recovery as for the token table, but the notifications table is created
                // through AdicionarTabelaNotificacao.
                if (e.Message == "Invalid object name 'ClienteNotificacoesPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaNotificacao())
                    {
                        SalvarNotificacaoCliente(codigoCliente, notification);
                        return;
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteNotificacoesPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Returns the customer's stored notifications ordered by CodInterno descending. Image and
        /// url stay null in every returned struct, since the table does not hold them.
        /// </summary>
        public static List<Notification> BuscarNotificacoesCliente(int codigoCliente)
        {
            try
            {
                var lstNotificacoes = new List<Notification>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        connection.Open();

                        cmd.CommandText = @"
                            SELECT
                                CodInterno,
                                Title,
                                Body,
                                Screen,
                                DataEnvio
                            FROM ClienteNotificacoesPortal
                            WHERE 
                                CodCliente = @CodCliente
                            ORDER BY CodInterno DESC
                        ";
                        cmd.Parameters.AddWithValue("@CodCliente", codigoCliente);
                        cmd.Connection = connection;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            foreach (DataRow dr in dt.Rows)
                            {
                                // Screen is the only column read with an explicit default, "home",
                                // passed to DefaultString. The date is converted and then turned
                                // into text for dataEnvio.
                                Notification newNotification = new Notification()
                                {
                                    codInterno = dr["CodInterno"].DefaultInt(),
                                    title = dr["Title"].DefaultString(),
                                    body = dr["Body"].DefaultString(),
                                    screen = dr["Screen"].DefaultString("home"),
                                    dataEnvio = dr["DataEnvio"].DefaultDateTime().ToString(),
                                };
                                lstNotificacoes.Add(newNotification);
                            }
                        }
                    }
                }
                return lstNotificacoes;
            }
            catch (Exception e)
            {
                if (e.Message == "Invalid object name 'ClienteNotificacoesPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaNotificacao())
                    {
                        return BuscarNotificacoesCliente(codigoCliente);
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteNotificacoesPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Deletes one stored notification through Funcoes.Excluir, which takes the table name and
        /// the condition as text. Because codigo is an int, the condition always has the form
        /// "CodInterno = 42".
        /// </summary>
        public static void DeletarNotificacaoCliente(int codigo)
        {
            try
            {
                Funcoes.Excluir("ClienteNotificacoesPortal", $"CodInterno = {codigo}");
            }
            catch (Exception e)
            {
                if (e.Message == "Invalid object name 'ClienteNotificacoesPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaNotificacao())
                    {
                        DeletarNotificacaoCliente(codigo);
                        return;
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteTokenNotificacaoPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Sends one data-only FCM message per token. The five fields travel as string pairs in the
        /// Data map, and no notification section is set. SendEachAsync sends the messages one by
        /// one and returns a BatchResponse, which is discarded here. A failure for a single token
        /// therefore raises no exception; only failures of the call as a whole reach the catch
        /// block.
        /// </summary>
        public static async Task EnviarNotificacaoClienteTokens(List<string> clientTokens, Notification notification)
        {
            var lstMessages = new List<FirebaseAdmin.Messaging.Message>();

            // One message per token, each with the same payload. An empty list leaves the batch
            // empty, which leads to the library error handled below.
            foreach (var token in clientTokens)
            {
                var message = new FirebaseAdmin.Messaging.Message()
                {
                    Token = token,
                    Data = new Dictionary<string, string>()
                    {
                        {"title", notification.title},
                        {"body", notification.body},
                        {"image", notification.image},
                        {"url", notification.url},
                        {"screen", notification.screen}
                    }
                };

                lstMessages.Add(message);
            }

            try
            {
                await FirebaseMessaging.DefaultInstance.SendEachAsync(lstMessages);
            }
            catch (Exception e)
            {
                // The default FirebaseApp is created lazily. While none exists, DefaultInstance is
                // null and the send fails with a null reference.
                // This branch then builds the app from the decrypted credentials and sends the
                // whole batch again.
                if (e is NullReferenceException)
                {
                    var options = new AppOptions
                    {
                        Credential = GoogleCredential.FromJsonParameters(BuscarCredenciaisFirebaseJson())
                    };
                    // An app created without a name becomes the default app, which DefaultInstance
                    // returns from then on, so later sends in this process skip this branch.
                    FirebaseApp.Create(options);
                    await EnviarNotificacaoClienteTokens(clientTokens, notification);
                    return;
                }
                // The library rejects an empty batch with this text. The error is logged and
                // replaced by a message asking the caller to check whether any tokens exist or are
                // active.
                if (e.Message == "At least one message is required.")
                {
                    LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                    throw new Exception("Por favor, verifique se há tokens existentes ou se há tokens ativos.");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Reads one token's RecebeNotificacao flag and converts it with DefaultBoolean. The result
        /// is false when the token is not in the table. If several rows share the token, only the
        /// first row returned counts.
        /// </summary>
        public static bool BuscarTokenRecebeNotificacao(string tokenDispositivo)
        {
            try
            {
                var recebeNotificacao = false;

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        connection.Open();

                        cmd.CommandText = @"
                            SELECT
                                RecebeNotificacao
                            FROM ClienteTokenNotificacaoPortal
                            WHERE 
                                TokenDispositivo = @TokenDispositivo
                        ";
                        cmd.Parameters.AddWithValue("@TokenDispositivo", tokenDispositivo);
                        cmd.Connection = connection;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());
                            if (dt.Rows.Count > 0)
                            {
                                // Only the first row is read; with duplicate registrations the
                                // rows normally agree, because TrocarStatusNotificacoesToken
                                // updates all of them at once.
                                recebeNotificacao = dt.Rows[0]["RecebeNotificacao"].DefaultBoolean();
                            }

                        }
                    }
                }
                return recebeNotificacao;
            }
            catch (Exception e)
            {
                if (e.Message == "Invalid object name 'ClienteTokenNotificacaoPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaTokensNotificacao())
                    {
                        return BuscarTokenRecebeNotificacao(tokenDispositivo);
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteTokenNotificacaoPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }

        /// <summary>
        /// Writes the opposite of the status the caller passes in: true writes 0 and false writes
        /// 1. It is therefore meant to follow BuscarTokenRecebeNotificacao. Every row holding the
        /// token is updated. An unknown token updates nothing, and no error is raised.
        /// </summary>
        public static void TrocarStatusNotificacoesToken(string tokenDispositivo, bool statusRecebeNotificacaoAtual)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.Connection = conn;

                        cmd.CommandText = @"
                            UPDATE ClienteTokenNotificacaoPortal
                            SET RecebeNotificacao = @RecebeNotificacao
                            WHERE 
                                TokenDispositivo = @TokenDispositivo
                        ";

                        cmd.Parameters.AddWithValue("@TokenDispositivo", tokenDispositivo);
                        cmd.Parameters.AddWithValue("@RecebeNotificacao", statusRecebeNotificacaoAtual ? 0 : 1);

                        cmd.ExecuteNonQuery();
                    }
                };
            }
            catch (Exception e)
            {
                if (e.Message == "Invalid object name 'ClienteTokenNotificacaoPortal'.")
                {
                    if (AtualizaBancoScripts.AdicionarTabelaTokensNotificacao())
                    {
                        TrocarStatusNotificacoesToken(tokenDispositivo, statusRecebeNotificacaoAtual);
                        return;
                    }
                    throw new Exception("Não foi possível criar a tabela ClienteTokenNotificacaoPortal");
                }
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw e;
            }
        }
    }


}
