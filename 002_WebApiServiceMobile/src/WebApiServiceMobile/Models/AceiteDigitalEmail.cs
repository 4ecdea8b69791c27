/*
 * Sends digital-acceptance e-mails in one of two ways: straight over SMTP with MailKit, or by
 * queuing a pending row in EmailsControle. It also hands a fixed alert about the exhausted IP data
 * API quota to Email.EnviarEmailSemUsuarioService. SMTP settings come from the best-matching
 * RemetenteAceiteBravezaico row for the unit and company. Subject and body come from that row or
 * from the acceptance itself, get their placeholders replaced, and are wrapped in the HTML built
 * by CriarEmailLink. When a sender row asks for OAuth, RetornaTokenMicrosoft refreshes a Microsoft
 * token from SenhasEmailOAuth and stores the new tokens before SMTP authentication; PDFs from the
 * acceptance and its AceiteAnexos rows can be attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Ajax.Utilities;
using MimeKit;
using MimeKit.Text;
using MyApp;
using WebApiServiceMobile.ChatGptService;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;
using static System.Text.RegularExpressions.Regex;
using DateTime = System.DateTime;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Holds the subject and text chosen by the last EnviarEmailAceiteLink call in instance fields;
    /// every other method of the class is static and keeps its state in locals or in the database.
    /// </summary>
    public class AceiteDigitalEmail
    {
        /// <summary>
        /// Set by EnviarEmailAceiteLink to the type-specific or generic subject, then overwritten
        /// with its placeholder-replaced value before the message is built.
        /// </summary>
        public string emailAssunto;
        /// <summary>
        /// Filled like the subject: the type-specific text, else the generic TextoEmail column,
        /// with CRLF turned into &lt;br&gt; before placeholder replacement.
        /// </summary>
        public string textoEmail;
        /// <summary>
        /// Ports accepted when a sender row's SSL column is 1 (SSL on connect); any other port
        /// makes both SMTP senders throw MENSAGEM_ERRO_PORTA_SSL. Example: SSL 1 with port 587
        /// fails before connecting, while SSL 1 with port 465 connects with SslOnConnect.
        /// </summary>
        public static List<int> PORTAS_SMTP_SSL = new List<int> { 465 };
        public static String MENSAGEM_ERRO_PORTA_SSL = "A configuração de autenticação indica SSL porém a porta apresentada é do tipo SSL/TLS ou Nenhum, verifique.";

        /// <summary>
        /// Input for EnviarEmailRequisicaoIp: the acceptance whose unit, code, client name, e-mail
        /// and coordinates fill the alert, plus the exception text shown in it.
        /// </summary>
        public struct EmailIpDataCommand
        {
            public AceiteDigital Aceite { get; set; }
            public String Excecao { get; set; }
        }

        /// <summary>
        /// Static holder for the alert template and its fixed sender, recipients, subject and
        /// display name; GetMensagem fills the @-tokens of mensagem.
        /// </summary>
        private struct EmailIpData 
        {
            internal static String mensagem = @"ATENÇÃO<br/><br/>
            As 1500 requisições diárias grátis para a API IpData.co esgotaram. <br/> <br/>
            A API é utilizada no processo do Aceite Digital SollaNix, para identificar dados da rede do assinante. <br /> <br/>
            Para evitar problemas, monitore as requisições, junto a Equipe Full Stack Front/Mobile. <br/>
            Caso o problema seja recorrente, recomenda-se adquirir um plano pago, com uma quantidade maior de requisições. <br/> <br/>
            Mensagem automática enviada através do processo de Aceite Digital. <br/> <br/>
                Unidade: @Unidade <br/>
                Codigo: @Codigo <br/>
                Usuário: @Usuario <br/>
                E-mail:  @Email<br/>
                Horário: @Horario<br/>
                Localização: @Localizacao<br/>
                Exceção: @Excecao";

            // Destinatário específico na Administração
            internal static String destinatario = "desenvolvimento@sollanix.example; mobile@sollanix.example; suporte@sollanix.example";

            // Remetente - Aceite Digital
            internal static String remetente = "mobile@sollanix.example";
            internal static String assunto = "Equipe de Desenvolvimento SollaNix";
            internal static String nomeRemetente = "Expirada Requisições da Ipdata";
        }

        /// <summary>
        /// Enviar e-mail avisando que a API Ipdata expirou.
        /// </summary>
        /// <param name="aceiteCommand">dados</param>
        /// <returns>true se o e-mail for enviado e false se houver falhas</returns>
        public static Boolean EnviarEmailRequisicaoIp(AceiteDigitalEmail.EmailIpDataCommand aceiteCommand)
        {
            // The recipient string holds several semicolon-separated addresses and goes as a
            // single argument; the boolean result is whatever Email.EnviarEmailSemUsuarioService
            // returns.
            String destinatario = EmailIpData.destinatario;
            String remetente = EmailIpData.remetente;
            String nomeRemetente = EmailIpData.nomeRemetente;
            String mensagem = GetMensagem(aceiteCommand);
            return Email.EnviarEmailSemUsuarioService(destinatario, remetente,
                EmailIpData.assunto, mensagem, nomeRemetente);
        }

        private static String GetMensagem(AceiteDigitalEmail.EmailIpDataCommand aceiteCommand)
        {
            return EmailIpData.mensagem
                .Replace("@Unidade", aceiteCommand.Aceite.unidade.ToString())
                .Replace("@Codigo", aceiteCommand.Aceite.codigo.ToString())
                .Replace("@Usuario", aceiteCommand.Aceite.nomeCliente.ToString())
                .Replace("@Email", aceiteCommand.Aceite.email.ToString())
                .Replace("@Horario", DateTime.Now.ToString())
                .Replace("@Localizacao",
                    String.Format("{0} - {1}", aceiteCommand.Aceite.latitude, aceiteCommand.Aceite.longitude))
                .Replace("@Excecao", aceiteCommand.Excecao);
        }


        /// <summary>
        /// Sends the acceptance link to the client. It reads the best sender row inside the
        /// caller's transaction, picks subject and text, resolves the external base address and
        /// replaces placeholders. It then builds the HTML and either sends over SMTP (a server is
        /// configured and the unit does not use the acceptance mail server) or queues the message
        /// in EmailsControle. Returns true after a direct send. On the queue path it returns true
        /// only when the unit uses the mail server and the insert touched a row.
        /// </summary>
        public async Task<bool> EnviarEmailAceiteLink(AceiteDigital aceite, SqlConnection con, SqlTransaction trans, string textoCabecalho, string usuario, string diretorioPDF, bool textoNegrito)
        {
            string remetente = "";
            string emailSMTP = "";
            int emailSSL = 0;
            bool emailAutenticado = true, autenticaOAuth = false;
            string emailUsuario = "", emailSenha = "";
            int portaSMTP = 587;
            bool confirmaLeitura = false;
            string emailCopiaRemetenteAceite = System.String.Empty;
            string displayName = "", urlLogo = "";
            int unidade = 0;
            string displayNameDest = "";
            MailKit.Security.SecureSocketOptions autenticacaoEnvio = SecureSocketOptions.Auto;
            bool enviaCopiaRemetente = false;

            // ORs TLS 1.2 into the process-wide ServicePointManager protocols and keeps the flags
            // already set; the change reaches every System.Net client in the process, not only
            // this call.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

            try
            {
                // The command shares the caller's connection and transaction, so the sender row is
                // read with the caller's uncommitted changes visible; the transaction must still
                // be open when this method runs.
                using (SqlCommand cmd = new SqlCommand("", con, trans))
                {
                    // Runs first on the same command, so whatever it executes happens inside the
                    // caller's transaction before the select reads columns such as AssuntoDistrato
                    // and TextoEmailDistrato.
                    AtualizaBancoScripts.AdicionaColunasDistrato(cmd);

                    // The unit comes from the client's row, not from a parameter. The ordering
                    // picks one row: the exact company first, then a row with no company, then any
                    // other, and within each group the highest Codigo. Example: with @Empresa 5
                    // and rows (Empresa 5, Codigo 3) and (NULL, Codigo 9), the Codigo 3 row wins.
                    cmd.CommandText = @"SELECT TOP 1 * 
                          FROM RemetenteAceiteBravezaico
                          WHERE CodUnidade = (SELECT Unidade FROM Clientes WHERE CodCliente = @Cliente)
                          ORDER BY 
                                CASE 
                                    WHEN Empresa = @Empresa THEN 1
                                    WHEN Empresa IS NULL THEN 2
                                    ELSE 3
                                END,
                                Codigo DESC";

                    // cliCodigo drives both the unit subquery and the client-name lookups later
                    // on; empresaIntegracao only affects the row ordering.
                    cmd.Parameters.Add("@Cliente", SqlDbType.Int).Value = aceite.cliCodigo;
                    cmd.Parameters.Add("@Empresa", SqlDbType.Int).Value = aceite.empresaIntegracao;

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        // With no row, every setting keeps its initial value (empty server and
                        // sender, unit 0), and the empty server later sends control to the queue
                        // branch.
                        if (dr.Read())
                        {
                            remetente = dr["Email"].DefaultString();
                            emailSMTP = dr["Servidor"].DefaultString();
                            emailSSL = dr["SSL"].DefaultInt();
                            emailAutenticado = dr["Autentica"].DefaultBoolean();
                            autenticaOAuth = dr["AutenticaOAuth"].DefaultBoolean();
                            emailUsuario = dr["Usuario"].DefaultString();
                            emailSenha = dr["Senha"].DefaultString();
                            portaSMTP = dr["Porta"].DefaultInt();
                            confirmaLeitura = dr["ConfirmaLeitura"].DefaultBoolean();
                            displayName = dr["DisplayName"].DefaultString();
                            urlLogo = dr["URLLogo"].DefaultString();
                            emailCopiaRemetenteAceite = dr["EmailCopia"].DefaultString(System.String.Empty);
                            enviaCopiaRemetente = dr["EnviaCopiaRemetente"].DefaultBoolean();

                            // Type "U", compared case-insensitively here, reads the free text
                            // stored on the acceptance through a separate connection; every other
                            // type reads a type-specific column of the sender row.
                            if ("U".Equals(aceite.tipo.ToUpper()))
                            {
                                textoEmail = ObterTextoEmailOutros(aceite.codigo);
                            }
                            else
                            {
                                textoEmail = ObterTextoEmail(aceite.tipo, dr);
                            }

                            // An empty type-specific text falls back to the generic TextoEmail
                            // column. CRLF becomes <br> so line breaks survive in HTML.
                            // {vURLAceite} is removed, since the link reaches the reader through
                            // the button CriarEmailLink adds. Example: "Olá\r\n{vURLAceite}"
                            // becomes "Olá<br>".
                            textoEmail = (string.IsNullOrEmpty(textoEmail) ? dr["TextoEmail"].DefaultString() : textoEmail)
                                .Replace("\r\n", "<br>")
                                .Replace("{vURLAceite}", "")
                                .Trim();

                            // Same split as the text: "U" reads Ace_AssuntoOutros from the
                            // acceptance, and other types read a subject column of the sender row.
                            if ("U".Equals(aceite.tipo.ToUpper()))
                            {
                                emailAssunto = ObterAssuntoEmailOutros(aceite.codigo);
                            }
                            else
                            {
                                emailAssunto = ObterAssuntoEmail(aceite.tipo, dr);
                            }

                            // An empty type-specific subject falls back to the generic Assunto
                            // column; unlike the text, the subject keeps any line breaks as they
                            // are.
                            emailAssunto = string.IsNullOrEmpty(emailAssunto)
                                ? dr["Assunto"].DefaultString()
                                : emailAssunto;

                            // Taken from the chosen row; it drives the Unidades lookups below and
                            // stays 0 when no row was found.
                            unidade = dr["CodUnidade"].DefaultInt();
                        }
                    }
                }

                // A stored password prefixed with "$p$" is treated as encrypted: the three prefix
                // characters are dropped and the rest goes to Funcoes.DescriptografaSenha. For
                // example, "$p$XYZ" passes "XYZ". Any other value is used as stored.
                if (emailSenha.StartsWith("$p$", StringComparison.Ordinal))
                {
                    emailSenha = Funcoes.DescriptografaSenha(emailSenha.Substring(3));
                }

                // Pesquisa gets its filter from the interpolated unit number. A unit with
                // UsaServerEmailsAceite set has its mail queued in EmailsControle even when an
                // SMTP server is configured.
                bool usaServerEmailsAceite = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(UsaServerEmailsAceite,0)", "Unidades", $"CodUnidade = {unidade}", false));
                string endereçoExternoIntegra = Funcoes.Pesquisa("ISNULL(EndereçoExternoIntegra,'')", "Unidades", $"CodUnidade = {unidade}", false).ToString();
                
                // The unit's own external address wins. An empty one falls back to the Descreve
                // value of entity 308, and if that is empty too, the method throws before anything
                // is sent.
                if (string.IsNullOrEmpty(endereçoExternoIntegra))
                {
                    endereçoExternoIntegra = Funcoes.Pesquisa("ISNULL(Descreve,'')", "DadosEntidades", "CodEntidade = 308", false).ToString();
                }

                if (string.IsNullOrEmpty(endereçoExternoIntegra))
                {
                    throw new Exception( "URL externa da API do Integra Service não configurada.\n" +
                        "Por favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'." );
                }

                // Appends "/" only when the address does not already end with one, so the
                // concatenation below adds no slash of its own. Example: "base/api" becomes
                // "base/api/", while "base/api/" is kept.
                if (endereçoExternoIntegra.LastIndexOf("/", System.StringComparison.Ordinal) != endereçoExternoIntegra.Length - 1)
                {
                    endereçoExternoIntegra += "/";
                }

                // Built from the normalized base, the fixed route and aceite.link; base "base/"
                // and link "abc" give "base/AceiteDigital/#/aceite/abc".
                string endereçoExternoIntegraLink = $"{endereçoExternoIntegra}AceiteDigital/#/aceite/{aceite.link}";

                // The subject, text and header get the variable replacement before the body is
                // built, so both the direct and the queued message carry the replaced values.
                emailAssunto = ReplaceVariaveisTextoEmail(emailAssunto, aceite, con, trans);
                textoEmail = ReplaceVariaveisTextoEmail(textoEmail, aceite, con, trans);
                textoCabecalho = ReplaceVariaveisTextoEmail(textoCabecalho, aceite, con, trans);

                // Built once and used by both branches, so the SMTP message and the queued row
                // carry the same HTML. The signer type is always the client, which is also what
                // lets textoEmail appear as the custom paragraph.
                string corpoEmail = CriarEmailLink(endereçoExternoIntegraLink,
                                                urlLogo,
                                                textoEmail,
                                                textoCabecalho,
                                                Enums.TipoAssinanteAceiteDigital.CLIENTE,
                                                textoNegrito);

                // Both conditions must hold for a direct send; an empty server, or a unit set to
                // use the acceptance mail server, goes to the queue branch instead.
                if (!string.IsNullOrEmpty(emailSMTP) && !usaServerEmailsAceite)
                {

                    // The sender's display name and address come from the sender row, and the
                    // subject is already placeholder-replaced.
                    MimeMessage message = new MimeMessage();

                    message.From.Add(new MailboxAddress(displayName, remetente));
                    message.Subject = emailAssunto;

                    if (aceite.cliCodigo == 35)
                    {
                        displayName = Funcoes.Pesquisa("ISNULL(ClienteNome, '')", "Orçamentos", $"CodInterno = '{aceite.orcCodigo}'", false).ToString();
                    }
                    else
                    {
                        displayNameDest = Funcoes.Pesquisa("TOP 1 ISNULL(Fantasia, '')", "Clientes", $"CodCliente = '{aceite.cliCodigo}'", false).ToString();
                    }

                    string email = "";

                    // Splits aceite.email on ";" by hand. Each segment is trimmed and added when a
                    // separator is reached, and the last segment is added after the loop only when
                    // it is non-empty. Example: "x; y;" adds "x" and "y" and nothing for the
                    // trailing separator.
                    for (int x = 0; x < aceite.email.Length; x++)
                    {
                        if (aceite.email[x].ToString() == ";")
                        {
                            email = email.Trim();
                            message.To.Add(new MailboxAddress(displayNameDest, email));
                            email = "";
                        }
                        else
                            email += aceite.email[x];
                    }
                    email = email.Trim();
                    if (email != "")
                        message.To.Add(new MailboxAddress(displayNameDest, email));

                    // A mixed multipart holds the HTML body first and the PDFs after it, so the
                    // body is shown and the files are listed as attachments.
                    var multipart = new Multipart("mixed");
                    var textPart = new TextPart(TextFormat.Html)
                    {
                        Text = corpoEmail
                    };
                    multipart.Add(textPart);

                    // Attaches the file at diretorioPDF when one is given, plus every AceiteAnexos
                    // file of the acceptance, reading them through the caller's connection and
                    // transaction.
                    AnexaDocumentos(aceite.codigo, diretorioPDF, multipart, con, trans);

                    message.Body = multipart;

                    // Both read-receipt headers point at the sender address; whether a receipt
                    // comes back is up to the recipient's mail client.
                    if (confirmaLeitura)
                    {
                        message.Headers.Add("Disposition-Notification-To", remetente);
                        message.Headers.Add("Return-Receipt-To", remetente);
                    }

                    // Copies go out only when the row enables them: first to the sender itself,
                    // then to each entry of EmailCopia split on ";". Example: "a; ;b" copies "a"
                    // and "b", and the blank entry is skipped after trimming.
                    if (enviaCopiaRemetente)
                    {
                        message.Cc.Add(new MailboxAddress(displayName, remetente));

                        if (!string.IsNullOrEmpty(emailCopiaRemetenteAceite))
                        {
                            string[] emailsCopias = emailCopiaRemetenteAceite.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);

                            foreach (string emailCopia in emailsCopias)
                            {
                                string emailLimpo = emailCopia.Trim();

                                if (!string.IsNullOrWhiteSpace(emailLimpo))
                                {
                                    message.Cc.Add(new MailboxAddress(displayName, emailLimpo));
                                }
                            }
                        }
                    }

                    message.Priority = MessagePriority.Normal;

                    // SSL 0 connects in plain text. SSL 1 uses SSL from the start and requires a
                    // port in PORTAS_SMTP_SSL. SSL 2 upgrades with STARTTLS when the server offers
                    // it. Any other value leaves SecureSocketOptions.Auto and lets MailKit decide.
                    switch (emailSSL)
                    {
                        case 0:
                            autenticacaoEnvio = SecureSocketOptions.None;
                            break;

                        case 1:
                            if (!PORTAS_SMTP_SSL.Contains(portaSMTP))
                            {
                                throw new Exception(MENSAGEM_ERRO_PORTA_SSL);
                            }
                            autenticacaoEnvio = SecureSocketOptions.SslOnConnect;
                            break;

                        case 2:
                            autenticacaoEnvio = SecureSocketOptions.StartTlsWhenAvailable;
                            break;
                    }

                    // Certificate revocation checks are turned off, so connecting does not depend
                    // on reaching revocation servers.
                    MailKit.Net.Smtp.SmtpClient clientSmtp = new MailKit.Net.Smtp.SmtpClient();
                    clientSmtp.CheckCertificateRevocation = false;
                    await clientSmtp.ConnectAsync(emailSMTP, portaSMTP, autenticacaoEnvio);

                    // Authentication runs only when the row's Autentica flag is set; otherwise the
                    // message goes out on the open connection without logging in.
                    if (emailAutenticado)
                    {
                        if (autenticaOAuth)
                        {
                            string accessToken = null;

                            // With no calling user, the token is requested for "ADMIN".
                            // RetornaTokenMicrosoft refreshes from that user's row, or from the
                            // ADMIN row when the user has no refresh token.
                            if (usuario.IsNullOrWhiteSpace())
                            {
                                accessToken = await RetornaTokenMicrosoft("ADMIN", emailUsuario, false);
                            }
                            else
                            {
                                accessToken = await RetornaTokenMicrosoft(usuario, emailUsuario, false);
                            }

                            if (string.IsNullOrWhiteSpace(accessToken))
                            {
                                throw new Exception("EnviarEmailAceiteLink - Falha em Autenticar na Microsoft!");
                            }

                            // XOAUTH2 pairs the mailbox user from the sender row with the access
                            // token; the usuario argument only chose which stored refresh token
                            // was used.
                            var oauth2 = new SaslMechanismOAuth2(emailUsuario, accessToken);
                            await clientSmtp.AuthenticateAsync(oauth2);
                        }
                        else
                        {
                            await clientSmtp.AuthenticateAsync(emailUsuario, emailSenha);
                        }
                    }

                    // The send comes before the event is written, so a failed send leaves no
                    // event; an event write that fails after a successful send still makes the
                    // whole method throw.
                    await clientSmtp.SendAsync(message);

                    // Records the event through the caller's connection and transaction, so it
                    // persists only if the caller commits; the queue branch writes no such event.
                    GravarEventoEmail(aceite, con, trans);

                    // Passing true sends QUIT to the server before the connection is closed.
                    await clientSmtp.DisconnectAsync(true);
                }
                else
                {
                    // Reached when there is no server or the unit uses the acceptance mail server.
                    // With no server and the flag off, the result is false and nothing is queued.
                    // Otherwise the row is inserted on its own connection, outside the caller's
                    // transaction, and the result is true once a row was inserted.
                    return usaServerEmailsAceite && (await EnviarAceiteDigitalEmailControleAsync(aceite.email, emailAssunto, corpoEmail, aceite.cliCodigo, aceite.empresaIntegracao)) > 0;
                }

                return true;
            }
            catch (Exception erro)
            {
                // Every failure, including a missing external address and SMTP errors, is logged
                // with its message. It is then rethrown as ErroEmailAceiteException, whose text is
                // formatted from the error's source and message.
                LogHandler.WriteErrorLog($"EnviarEmailAceiteLink", erro.Message, $"EnviarEmailAceiteLink");

                throw new ErroEmailAceiteException(
                    await FormatarMensagemErroEmailService
                    .GerarMensagemFormatada(erro.Source, erro.Message));
            }
        }

        /// <summary>
        /// Refreshes using the refresh token on the row for usuario, or the ADMIN row when usuario
        /// has none. The new tokens are saved on the row whose refresh token was used. The email
        /// and forca arguments are not used.
        /// </summary>
        public static async Task<string> RetornaTokenMicrosoft(string usuario, string email, bool forca)
        {
            // Sets the same process-wide TLS 1.2 flag as the senders, so the token refresh does
            // not depend on a caller having set it first.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

            string refreshToken = "";
            Inside.Service.Commons.OAuth.OAuthResult retornoOAuth = null;

            // usuarioToken records whose row supplied the refresh token, so the new tokens are
            // written back to that same row.
            string usuarioToken = usuario;
            refreshToken = await ObterTokenAuthAsync(usuario);

            // A blank usuario gets an empty result from ObterTokenAuthAsync without a query, so it
            // always falls back to the ADMIN row; a user with no row, or with an empty
            // RefreshTokenUser, switches to "ADMIN" the same way.
            if (String.IsNullOrEmpty(refreshToken))
            {
                usuarioToken = "ADMIN";
                refreshToken = await ObterTokenAuthAsync(usuarioToken);
            }

            // The refresh happens only when some row had a token; with none, retornoOAuth stays
            // null and the next check throws.
            if (!String.IsNullOrEmpty(refreshToken))
            {
                retornoOAuth = await Inside.Service.Commons.OAuth.LoginOAuth.RefreshMicrosoftToken(refreshToken);
            }

            // A failed or empty refresh ends here with an exception, so on this path callers get
            // either a token or an exception.
            if (retornoOAuth == null || String.IsNullOrEmpty(retornoOAuth.AccessToken))
            {
                throw new Exception($"Não foi possível obter o Token para o e-mail configurado no Aceite Digital.");
            }

            if (!String.IsNullOrWhiteSpace(retornoOAuth.AccessToken))
            {
                using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    con.Open();

                    // The update and commit use a fresh connection of their own, independent of
                    // any caller transaction, so the stored tokens persist even if the caller
                    // later rolls back.
                    var trans = con.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                    try
                    {
                        // The returned refresh token replaces the stored one, since Microsoft may
                        // issue a new refresh token on each refresh; the column names,
                        // ExprireInUser included, must match the table as written.
                        string sql =
                            $@"UPDATE SenhasEmailOAuth 
                                        SET AccesTokenUser = @accessToken,
                                        TokenTypeUser = @tokenType,
                                        RefreshTokenUser = @refreshToken,
                                        ExprireInUser = @expireIn,
                                        DataAtualizacaoToken = @dataAtualizacaoToken
                                    WHERE Usuario = @usuario";

                        using (SqlCommand cmd = new SqlCommand(sql, con, trans))
                        {
                            cmd.Parameters.Add("@accessToken", SqlDbType.NVarChar).Value = retornoOAuth.AccessToken;
                            cmd.Parameters.Add("@tokenType", SqlDbType.NVarChar).Value = retornoOAuth.TokenType;
                            cmd.Parameters.Add("@refreshToken", SqlDbType.NVarChar).Value = retornoOAuth.RefreshToken;
                            cmd.Parameters.Add("@expireIn", SqlDbType.NVarChar).Value = retornoOAuth.ExpireIn;
                            cmd.Parameters.Add("@dataAtualizacaoToken", SqlDbType.DateTime).Value = DateTime.Now;
                            cmd.Parameters.Add("@usuario", SqlDbType.NVarChar).Value = usuarioToken;

                            cmd.ExecuteNonQuery();

                            // The commit comes before the return; any error in the update rolls
                            // back and is rethrown as a new exception holding only the source and
                            // message.
                            trans.Commit();

                            return retornoOAuth.AccessToken;
                        }
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw new Exception($"{ex.Source} - {ex.Message}");
                    }
                }
            }
            else
            {
                Funcoes.Excluir("SenhasEmailOAuth", "Usuario = '" + usuario?.Replace("'", "''") + "'");
                return "";
            }
        }

        /// <summary>
        /// Obtém o token de autenticação do usuário informado, ou vazio quando não houver.
        /// </summary>
        /// <returns>Token de autenticação.</returns>
        private static async Task<string> ObterTokenAuthAsync(string usuario)
        {
            // Blank users never reach the database, which is what makes RetornaTokenMicrosoft fall
            // back to ADMIN for them.
            if (String.IsNullOrWhiteSpace(usuario))
            {
                return String.Empty;
            }

            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
                {
                    await connection.OpenAsync();

                    // Uses its own connection rather than any caller transaction, so it reads only
                    // committed token rows under the default isolation.
                    using (SqlCommand command = new SqlCommand(
                                   @"SELECT TOP 1 RefreshTokenUser 
                                   FROM SenhasEmailOAuth 
                                   WHERE Usuario = @usuario", connection))
                    {
                        command.Parameters.Add("@usuario", SqlDbType.NVarChar).Value = usuario;
                        using (SqlDataReader reader = await command.ExecuteReaderAsync())
                        {
                            // Returns an empty string when the user has no row. DBNull becomes
                            // "" through ToString.
                            if (reader.HasRows)
                            {
                                await reader.ReadAsync();
                                return reader["RefreshTokenUser"]?.ToString() ?? String.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection and query errors are rethrown with a Portuguese prefix, and the
                // original error is kept as the inner exception.
                throw new Exception($"Erro ao obter o token de autenticação: {ex.Message}", ex);
            }

            return String.Empty;
        }

        /// <summary>
        /// Maps the acceptance type to a subject column of the current sender row: "C" reads
        /// AssuntoContrato, "O" reads AssuntoOrçamento, "D" reads AssuntoDistrato, and anything
        /// else reads AssuntoAditivo. Matching is case-sensitive, so "c" reads AssuntoAditivo. The
        /// reader must already be positioned on a row.
        /// </summary>
        private static string ObterAssuntoEmail(string tipo, SqlDataReader dr)
        {
            switch (tipo)
            {
                case "C":
                    return dr["AssuntoContrato"].DefaultString();
                case "O":
                    return dr["AssuntoOrçamento"].DefaultString();
                case "D":
                    return dr["AssuntoDistrato"].DefaultString();
                default:
                    return dr["AssuntoAditivo"].DefaultString();
            }
        }

        /// <summary>
        /// Obter texto do e-mail personalizado por tipo de aceite
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="dr"></param>
        /// <returns>string</returns>
        private static string ObterTextoEmail(string tipo, SqlDataReader dr)
        {
            // Same mapping as ObterAssuntoEmail, applied to the text columns;
            // EnviarEmailAceiteLink sends type "U" to ObterTextoEmailOutros instead.
            switch (tipo)
            {
                case "C":
                    return dr["TextoEmailContrato"].DefaultString();
                case "O":
                    return dr["TextoEmailOrçamento"].DefaultString();
                case "D":
                    return dr["TextoEmailDistrato"].DefaultString();
                default:
                    return dr["TextoEmailAditivo"].DefaultString();
            }
        }

        /// <summary>
        /// Reads the per-acceptance free text for type "U" on a new connection with NOLOCK, outside
        /// the caller's transaction. It returns "" when no row exists, and a DBNull value also
        /// becomes "" through ToString.
        /// </summary>
        private static string ObterTextoEmailOutros(int codAceite)
        {
            using (var conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (var command = new SqlCommand(
                           "SELECT Ace_TextoOutros " +
                           "FROM AceiteDigital WITH(NOLOCK) " +
                           "WHERE Ace_Codigo = @CodigoAceite",
                           conn))
                {
                    command.Parameters.AddWithValue("@CodigoAceite", codAceite);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return reader["Ace_TextoOutros"].ToString();
                        }
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Same lookup as ObterTextoEmailOutros, for the Ace_AssuntoOutros column; an empty result
        /// lets the caller fall back to the Assunto column.
        /// </summary>
        private static string ObterAssuntoEmailOutros(int codAceite)
        {
            using (var conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (var command = new SqlCommand(
                           "SELECT Ace_AssuntoOutros " +
                           "FROM AceiteDigital WITH(NOLOCK) " +
                           "WHERE Ace_Codigo = @CodigoAceite",
                           conn))
                {
                    command.Parameters.AddWithValue("@CodigoAceite", codAceite);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return reader["Ace_AssuntoOutros"].ToString();
                        }
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Substituir as variáveis do corpo do e-mail
        /// </summary>
        /// <param name="textoEmail"></param>
        /// <param name="aceite"></param>
        /// <param name="con"></param>
        /// <param name="trans"></param>
        /// <returns>string</returns>
        private static string ReplaceVariaveisTextoEmail(string textoEmail, AceiteDigital aceite, SqlConnection con, SqlTransaction trans)
        {
            // Null or empty text is returned unchanged, so an unset subject or header passes
            // through without any lookup.
            if (string.IsNullOrEmpty(textoEmail))
            {
                return textoEmail;
            }
            // [nomeCliente] is handled for every acceptance type, and the Clientes lookup runs
            // once per call even when the token is absent.
            textoEmail = textoEmail.Replace("[nomeCliente]", Convert.ToString(Funcoes.Pesquisa("Nome", "Clientes", $"CodCliente = {aceite.cliCodigo}", false)));

            // The budget tokens apply only to type "O" (exact case) and load the budget once
            // through the caller's transaction; other types return after the client name.
            if (aceite.tipo == "O")
            {
                Orcamentos orc = Orcamentos.GetOrcamentoById(aceite.orcCodigo, con, trans);

                if (textoEmail.Contains("[dataFechamentoOrcamento]"))
                {
                    // A closing date that prints as "01/01/0001 00:00:00" in the current culture,
                    // which is the DateTime default, becomes "Sem data de fechamento"; other dates
                    // use dd/MM/yyyy.
                    textoEmail = textoEmail.Replace("[dataFechamentoOrcamento]", orc.fechamento.ToString() == "01/01/0001 00:00:00" ? "Sem data de fechamento": orc.fechamento.ToString("dd/MM/yyyy"));
                }

                if (textoEmail.Contains("[dataEmissaoOrcamento]"))
                {
                    textoEmail = textoEmail.Replace("[dataEmissaoOrcamento]", orc.emissao.ToString("dd/MM/yyyy"));
                }

                if (textoEmail.Contains("[dataValidadeOrcamento]"))
                {
                    textoEmail = textoEmail.Replace("[dataValidadeOrcamento]", orc.validade.ToString("dd/MM/yyyy"));
                }
                if (textoEmail.Contains("[numOrcamento]"))
                {
                    // Budget numbers are left-padded with zeros to six digits: 42 becomes
                    // "000042", while 1234567 stays as it is.
                    textoEmail = textoEmail.Replace("[numOrcamento]", orc.numOrcamento.ToString().PadLeft(6, '0')); ;
                }
                return textoEmail;
            }
            else
            {
                return textoEmail;
            }


        }

        /// <summary>
        /// Sends a general acceptance e-mail over SMTP with the given message as HTML. Unlike
        /// EnviarEmailAceiteLink, it takes the unit directly and never queues. It returns false
        /// when the unit has no sender row or no server. Failures are rethrown as a plain exception
        /// whose message is the original source and message joined by " - ".
        /// </summary>
        public static async Task<bool> EnviarEmailAceite(string assunto, string mensagem, string email, int unidade, string tipoAceite, SqlConnection con, SqlTransaction trans, AceiteDigital aceite, bool anexarDocumentos = false)
        {
            string remetente = "";
            string emailSMTP = "";
            int emailSSL = 0;
            bool emailAutenticado = true, autenticaOAuth = false;
            string emailUsuario = "", emailSenha = "";
            int portaSMTP = 587;
            bool confirmaLeitura = false
                , copiaRemetente = true;
            string displayName = "";
            string emailAssunto = "";
            MailKit.Security.SecureSocketOptions autenticacaoEnvio = SecureSocketOptions.Auto;
            string emailCopia = String.Empty;
            try
            {
                // With no connection given, one is opened here and used by the sender query, the
                // placeholder replacement and AnexaDocumentos; trans is used as passed.
                if (con == null)
                {
                    con = new SqlConnection(Funcoes.ConnString(false));
                    con.Open();
                }
                using (SqlCommand cmd = new SqlCommand("", con, trans))
                {
                    // Unlike the link sender, this query has no TOP 1 and filters on the unit
                    // directly, but only the first row of the same ordering is read.
                    cmd.CommandText = @"SELECT *
                                         FROM RemetenteAceiteBravezaico
                                         WHERE CodUnidade = @unidade
                                         ORDER BY 
                                             CASE 
                                                WHEN empresa = @empresa THEN 1
                                                WHEN empresa IS NULL THEN 2
                                                ELSE 3
                                             END,
                                             Codigo DESC";

                    cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = unidade;
                    cmd.Parameters.Add("@empresa", SqlDbType.Int).Value = aceite.empresaIntegracao;

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            remetente = dr["Email"].DefaultString();
                            emailSMTP = dr["Servidor"].DefaultString();
                            emailSSL = dr["SSL"].DefaultInt();
                            emailAutenticado = dr["Autentica"].DefaultBoolean();
                            autenticaOAuth = dr["AutenticaOAuth"].DefaultBoolean();
                            emailUsuario = dr["Usuario"].DefaultString();
                            emailSenha = dr["Senha"].DefaultString();
                            portaSMTP = dr["Porta"].DefaultInt();
                            confirmaLeitura = dr["ConfirmaLeitura"].DefaultBoolean();
                            displayName = dr["DisplayName"].DefaultString();
                            // Picks the configured subject by acceptance type; here "U" reads the
                            // AssuntoOutros column of the sender row, with an empty default.
                            emailAssunto = tipoAceite == "C" ? dr["AssuntoContrato"].DefaultString() : tipoAceite == "O" ? dr["AssuntoOrçamento"].DefaultString() : tipoAceite == "D" ? dr["AssuntoDistrato"].DefaultString() : tipoAceite == "U" ? dr["AssuntoOutros"].DefaultString(string.Empty) : dr["AssuntoAditivo"].DefaultString();
                            emailCopia = dr["EmailCopia"].DefaultString();
                        }
                    }
                }

                // Same "$p$" password convention as in EnviarEmailAceiteLink.
                if (emailSenha.StartsWith("$p$", StringComparison.Ordinal))
                {
                    emailSenha = Funcoes.DescriptografaSenha(emailSenha.Substring(3));
                }

                // An empty server, which is also what a missing sender row leaves, ends the call
                // with false and nothing sent.
                if (emailSMTP != "")
                {

                    MimeMessage message = new MimeMessage();

                    message.From.Add(new MailboxAddress(displayName, remetente));
                    // A non-empty assunto is put in front of the configured subject with " - "
                    // between them, and both parts get their placeholders replaced. Example:
                    // "Lembrete" and "Contrato [nomeCliente]" give "Lembrete - Contrato " followed
                    // by the client name.
                    message.Subject = assunto != "" ? ReplaceVariaveisTextoEmail(assunto, aceite, con, trans) + " - " + ReplaceVariaveisTextoEmail(emailAssunto, aceite, con, trans) : ReplaceVariaveisTextoEmail(emailAssunto, aceite, con, trans);

                    string email1 = "";

                    // Same hand-written ";" split as in EnviarEmailAceiteLink, with the literal
                    // display name "Recipient Name" on every address.
                    for (int x = 0; x < email.Length; x++)
                    {
                        if (email[x].ToString() == ";")
                        {
                            email1 = email1.Trim();
                            message.To.Add(new MailboxAddress("Recipient Name", email1));
                            email1 = "";
                        }
                        else
                            email1 += email[x];
                    }
                    email1 = email1.Trim();
                    if (email1 != "")
                        message.To.Add(new MailboxAddress("Recipient Name", email1));

                   
                    var multipart = new Multipart("mixed");
                    var textPart = new TextPart(TextFormat.Html)
                    {
                        Text = mensagem
                    };
                    multipart.Add(textPart);

                    // Attachments are opt-in here: the file named by aceite.pdfBackup plus the
                    // AceiteAnexos rows of the acceptance.
                    if (anexarDocumentos)
                    {
                        AnexaDocumentos(aceite.codigo, aceite.pdfBackup, multipart, con, trans);
                    }

                    message.Body = multipart;

                    if (confirmaLeitura)
                    {
                        message.Headers.Add("Disposition-Notification-To", remetente);
                        message.Headers.Add("Return-Receipt-To", remetente);
                    }
                    // copiaRemetente starts true and nothing in this method changes it, so the
                    // sender is always copied, followed by each non-empty EmailCopia entry.
                    if (copiaRemetente)
                    {
                        message.Cc.Add(new MailboxAddress(displayName, remetente));

                        if (!string.IsNullOrWhiteSpace(emailCopia))
                        {
                            string[] emailsCopias = emailCopia.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string emailCopias in emailsCopias)
                            {
                                string emailLimpo = emailCopias.Trim();
                                if (!string.IsNullOrWhiteSpace(emailLimpo))
                                {
                                    message.Cc.Add(new MailboxAddress(displayName, emailLimpo));
                                }
                            }
                        }

                    }
                    message.Priority = MessagePriority.Normal;

                    // Same SSL mapping as the link sender, including the port check for value 1
                    // and Auto for any other value.
                    switch (emailSSL)
                    {
                        case 0:
                            autenticacaoEnvio = SecureSocketOptions.None;
                            break;

                        case 1:
                            if (!PORTAS_SMTP_SSL.Contains(portaSMTP))
                            {
                                throw new Exception(MENSAGEM_ERRO_PORTA_SSL);
                            }
                            autenticacaoEnvio = SecureSocketOptions.SslOnConnect;
                            break;

                        case 2:
                            autenticacaoEnvio = SecureSocketOptions.StartTlsWhenAvailable;
                            break;
                    }

                    var clientSmtp = new MailKit.Net.Smtp.SmtpClient();
                    clientSmtp.CheckCertificateRevocation = false;
                    await clientSmtp.ConnectAsync(emailSMTP, portaSMTP, autenticacaoEnvio);
                    if (emailAutenticado)
                    {
                        if (autenticaOAuth)
                        {
                            // The user whose token is used is looked up in Senhas with the sender
                            // address as the @Email parameter; how that parameter becomes a filter
                            // is up to Funcoes.Pesquisa. An empty result makes
                            // RetornaTokenMicrosoft use the ADMIN row.
                            SqlParameter[] parametros = new SqlParameter[]
                            {
                                new SqlParameter("@Email", remetente),
                            };

                            string result = Funcoes.Pesquisa("TOP 1 Usuário", "Senhas", parametros, false).DefaultString(string.Empty);

                            string usuarioAutenticar = result;

                            string accessToken = await RetornaTokenMicrosoft(usuarioAutenticar, emailUsuario, false);
                            if (string.IsNullOrWhiteSpace(accessToken))
                            {
                                throw new Exception("EnviarEmailAceiteLink - Falha em Autenticar na Microsoft!");
                            }

                            var oauth2 = new SaslMechanismOAuth2(emailUsuario, accessToken);
                            await clientSmtp.AuthenticateAsync(oauth2);
                        }
                        else
                        {
                            await clientSmtp.AuthenticateAsync(emailUsuario, emailSenha);
                        }
                    }
                    // No acceptance event is written after this send, unlike in
                    // EnviarEmailAceiteLink.
                    await clientSmtp.SendAsync(message);
                    await clientSmtp.DisconnectAsync(true);
                }
                else
                    return false;

                return true;
            }
            catch (Exception erro)
            {
                throw new Exception(erro.Source + " - " + erro.Message);
            }

        }

        /// <summary>
        /// Busca e Anexa os documentos do aceite (pdf e Contratos e anexos do contrato)
        /// </summary>
        /// <param name="codAceite">Código do Aceite</param>
        /// <param name="diretorioPDFBackup">pdf do backup de backup.</param>
        /// <param name="parteCorpoMensagem">Corpo da mensagem.</param>
        /// <param name="con"></param>
        /// <param name="trans"></param>
        public static void AnexaDocumentos(int codAceite, string diretorioPDFBackup, Multipart parteCorpoMensagem,
        SqlConnection con, SqlTransaction trans)
        {
            try
            {
                // The backup PDF is optional, and a null or blank path skips it. When present, the
                // file is read fully into memory and attached base64-encoded under its own file
                // name.
                if (!string.IsNullOrWhiteSpace(diretorioPDFBackup))
                {
                    // Anexa ao e-mail o PDF de backup do documento aceito
                    byte[] pdfBytes = System.IO.File.ReadAllBytes(diretorioPDFBackup);
                    var attachment = new MimePart("application", "pdf")
                    {
                        Content = new MimeContent(new MemoryStream(pdfBytes)),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = Path.GetFileName(diretorioPDFBackup)
                    };
                    parteCorpoMensagem.Add(attachment);

                }
                // As in EnviarEmailAceite, a new connection is opened here when none is given.
                if (con == null)
                {
                    con = new SqlConnection(Funcoes.ConnString(false));
                    con.Open();
                }

                // Buscando os documentos de anexo do contrato
                using (SqlCommand cmd = new SqlCommand("", con, trans))
                {
                    // Each AceiteAnexos row of the acceptance adds one attachment, and no rows add
                    // none. Example: a backup path and two rows give three attachments after the
                    // HTML part.
                    cmd.CommandText = @"
                        SELECT Anexo_ArquivoBackup
                        FROM AceiteAnexos
                        WHERE Ace_Codigo = @Ace_Codigo";

                    cmd.Parameters.Add("@Ace_Codigo", SqlDbType.Int).Value = codAceite;

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string anexoArquivo = dr["Anexo_ArquivoBackup"].DefaultString();

                            // Anexa o documento no e-mail
                            byte[] arquivoBytes = System.IO.File.ReadAllBytes(anexoArquivo);
                            // Each file is labeled application/pdf whatever its extension; a path
                            // that is empty or not found on disk makes ReadAllBytes throw, which
                            // stops the whole call.
                            var attachmentAnexo = new MimePart("application", "pdf")
                            {
                                Content = new MimeContent(new MemoryStream(arquivoBytes)),
                                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                                ContentTransferEncoding = ContentEncoding.Base64,
                                FileName = Path.GetFileName(anexoArquivo)
                            };
                            parteCorpoMensagem.Add(attachmentAnexo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any read or query error becomes one exception whose message holds the backup
                // path and the original error text.
                throw new Exception($"Erro ao tentar anexar arquivos no e-mail - {diretorioPDFBackup}\n\n" + e.Message);

            }
        }

        /// <summary>
        /// Envio de E-mail personalizado, incluindo a logo da empresa
        /// </summary>
        /// <param name="link">Link do envio</param>
        /// <param name="urlLogo">Url da Logo</param>
        /// <param name="textoCadastrado">Texto que vai ser exibido no e-mail dependendo de quando o usuário solicitar</param>
        /// <param name="textoCabecalho"></param>
        /// <param name="tipoAssinante"></param>
        /// <param name="textoNegrito"></param>
        /// <returns>string com a estrutura do e-mail</returns>
        private static string CriarEmailLink(string link, string urlLogo, string textoCadastrado = "", string textoCabecalho = "", Enums.TipoAssinanteAceiteDigital tipoAssinante = Enums.TipoAssinanteAceiteDigital.CLIENTE, bool textoNegrito = false)
        {
            if (urlLogo != "")
            {
                if (urlLogo.Substring(0, 4).ToLower() != "http")
                {
                    urlLogo = "http://" + urlLogo;
                }
            }

            const string TOTAL_WIDTH = @"
            width=""100%""";

            // With textoNegrito set, the header is wrapped in <h4>; otherwise it is inserted as
            // plain text.
            string tituloNegrito = textoNegrito ? @"<h4>" : "";
            string tituloNegritoFim = textoNegrito ? @"</h4>" : "";

            // The message is a centered table capped at 600 px, and the parts below are appended
            // in order: logo, header, dark card with greeting and button, custom text, warning,
            // footer and closing tags.
            string textoMensagem = @"<table " + TOTAL_WIDTH + @" border=""0"" cellpadding=""0"" cellspacing=""0"">
                        <tr>
                            <td align=""center"">
                                <table border=""0"" cellpadding=""0"" cellspacing=""0"" style=""max-width: 600px; "">
                                    <tr>
                                        <td>";
            // The logo cell is added only for a non-empty logo address and is drawn at a fixed
            // width of 180.
            if (urlLogo != "")
            {
                textoMensagem = textoMensagem + @"
						                <td colspan=""2"" align=""right""><img src=""" + urlLogo + @""" style=""margin-top: 10px; max-height: 100%;"" alt=""Logo Empresa"" width=""180""/></td>
						            </tr>";
            }
            // The header's CRLF line breaks become <br/>, and a null header prints nothing because
            // the interpolated null is empty.
            textoMensagem = textoMensagem + $@"
                                    <tr>
                                        <td colspan=""2"">
                                           {tituloNegrito} {textoCabecalho?.Replace("\r\n", "<br/>")} {tituloNegritoFim}
                                        </td>
                                    </tr>" +
                                    //Container
                        @"<tr>
                            <td colspan=""2"">
                                <table " + TOTAL_WIDTH + @" bgcolor=""#232121"" border=""0"" cellpadding=""0"" cellspacing=""0"" style=""text-align: center;border-radius: 10px;color:#f7f7f6;margin-top: 10px;padding: 30px 20px 20px;"">
                                    <tr>
                                        <td>
                                            <img width=""100px"" src=""https://www.sollanix.example/images/service/contract.png"" alt=""SollaNix""/>
                                        </td>
                                    </tr>";

            //Texto
            textoMensagem +=
                $@"<tr>
                        <td>
                            <h3>
                                Caro(a) {ObterDescricaoTipoAssinante(tipoAssinante)}, estamos enviando um documento para conferência e assinatura.
                            </h3>
                        </td>
                    </tr>" +
                    //Button
                    $@"<tr>
                        <td>
                            " +
                                $@"<a " +
                                    $@"href=""" + link + @""" " +
                                    $@"target=""_blank"" " +
                                    $@"style=""" +
                                        $@"display: inline-block;" +
                                        $@"text-decoration: none;" +
                                        $@"font-weight: 700;" +
                                        $@"outline: none;" +
                                        $@"letter-spacing: 1px;" +
                                        $@"cursor: pointer;" +
                                        $@"padding: 25px 80px;" +
                                        $@"text-transform: uppercase;" +
                                        $@"margin: 15px 30px;" +
                                        $@"color: #f7f7f6;" +
                                        $@"background: #e15929;" +
                                        $@"-webkit-transition: none;" +
                                        $@"-moz-transition: none;" +
                                        $@"transition: none;" +
                                        $@"border: 4px solid #e15929;" +
                                        $@"border-radius: 15px;" +
                                    $@""">" +
                                        $@"Conferir Documento" +
                                $@"</a>" +
                        $@"</td>" +
                    $@"</tr>" +
                $@"</table>" +
            $@"</td></tr>";

            // The custom paragraph is added only for non-empty text and is filled only for the
            // client type; for other signer types the row is added but left empty.
            if (textoCadastrado != "")
            {
                textoMensagem = textoMensagem + @"<tr>
			                        <td colspan=""2"" style=""padding-top:30px; font-size:1rem"">
				                        <p>
					                        " + (tipoAssinante.Equals(Enums.TipoAssinanteAceiteDigital.CLIENTE) ? textoCadastrado : string.Empty) + @"
				                        </p>
			                        </td>
		                        </tr>";
            }

            textoMensagem +=
                $@"<tr>
                        <td colspan=""2"" style=""padding-top:15px; font-size:0.85rem;color:#565759"">
                            <p>
                                <b>Atenção, Não compartilhe este e-mail.</b>
                                Este e-mail contém um link seguro para assinatura de um documento importante.
                            </p>
                        </td>
                    </tr>";

            textoMensagem +=
                $@"<tr>
                        <td colspan=""2"" align=""center"" style=""padding-top:30px;font-size:0.6rem;"">
                            Desenvolvido por 
		                    <a href=""https://www.sollanix.example"" target=""_blank"">SollaNix</a>
                        </td>
                    </tr>";

            //Logo service
            textoMensagem +=
                $@"<tr>
                        <td colspan=""2"" align=""center"">
		                    <img src=""https://www.sollanix.example/images/service/logoservice.png"" style=""margin-top: 10px;"" alt=""Sistema Service"" width=""180""/>
	                    </td>
	                </tr>";
            // Closes the inner table, its cell and row, and then the outer table, in that order,
            // to match the opening markup.
            textoMensagem +=
                $@" 
                  </table>
              </td>
          </tr>
       </table>";


            return textoMensagem;
        }

        /// <summary>
        /// Gives the greeting word for the signer type: both witness types share "testemunha", and
        /// any value not listed falls back to "cliente".
        /// </summary>
        private static string ObterDescricaoTipoAssinante(Enums.TipoAssinanteAceiteDigital tipoAssinante)
        {
            switch (tipoAssinante)
            {
                case Enums.TipoAssinanteAceiteDigital.CLIENTE:
                    return "cliente";
                case Enums.TipoAssinanteAceiteDigital.ASSINANTE_SECUNDARIO:
                    return "assinante secundário";
                case Enums.TipoAssinanteAceiteDigital.TESTEMUNHA_PRIMARIA:
                    return "testemunha";
                case Enums.TipoAssinanteAceiteDigital.TESTEMUNHA_SECUNDARIA:
                    return "testemunha";
                default:
                    return "cliente";
            }
        }

        /// <summary>
        /// Registra o e-mail em EmailsControle com status pendente ('P') para envio posterior.
        /// </summary>
        private static async Task<int> EnviarAceiteDigitalEmailControleAsync(string destinatario, string assunto, string mensagem , int codCliente, int codEmpresa)
        {
            // Queues the message instead of sending it: the row gets status "P", user
            // "MESSAGEHUB", CCO false and the current server time. It is inserted on a fresh
            // connection outside any caller transaction, so it stays even if the caller rolls
            // back.
            try
            {
                using (var con = new SqlConnection(Funcoes.ConnString(false)))
                {
                    await con.OpenAsync();

                    var sql =
                     @"INSERT INTO EmailsControle 
                            (Para, Assunto, Mensagem, CCO, DataGeração, Usuário, Status, Cliente, Empresa) 
                           VALUES
                            (@Para, @Assunto, @Mensagem, @CCO, @DataGeracao, @Usuario, @Status, @Cliente, @Empresa)";

                    using (var cmd = new SqlCommand(sql, con))
                    {
                        cmd.Parameters.AddWithValue("@Para", destinatario);
                        cmd.Parameters.AddWithValue("@Assunto", assunto);
                        cmd.Parameters.AddWithValue("@Mensagem", mensagem);
                        cmd.Parameters.AddWithValue("@CCO", false);
                        cmd.Parameters.AddWithValue("@DataGeracao", DateTime.Now);
                        cmd.Parameters.AddWithValue("@Usuario", "MESSAGEHUB");
                        cmd.Parameters.AddWithValue("@Status", "P");
                        cmd.Parameters.AddWithValue("@Cliente", codCliente);
                        cmd.Parameters.AddWithValue("@Empresa", codEmpresa);

                        // Returns the number of rows affected, 1 for a normal insert;
                        // EnviarEmailAceiteLink turns any value above 0 into true.
                        return await cmd.ExecuteNonQueryAsync();

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown with a fixed message, and the original error is kept as the
                // inner exception.
                throw new Exception("Erro ao tentar inserir o email no controle de emails.", ex);
            }
        }

        private static void GravarEventoEmail(AceiteDigital ac, SqlConnection con, SqlTransaction trans)
        {
            // Writes the event in the caller's transaction, with the full recipient string, all
            // semicolon-separated addresses included, in its text.
            AceiteDigital.GravarEvento(ac.codigo, "Efetuado envio do link de aceite digital para e-mail " + ac.email, con, trans);
        }

        /// <summary>
        /// Envio de email do aceite digital para a Testemunha
        /// </summary>
        /// <param name="testemunha">Informações da testemunha</param>
        /// <param name="unidade">Unidade</param>
        /// <param name="con">Conexão rodando</param>
        /// <param name="trans"> Transação rodando</param>
        /// <param name="assuntoEmail"></param>
        /// <param name="anexos"></param>
        /// <param name="textoCabecalho"></param>
        /// <param name="codigoAceite"> Codigo do Aceite</param>
        /// <param name="textoAceiteNegrito"> Negrito do Cabeçalho</param>
        public static async Task EnviarEmailTestemunha(AceiteDigitalTestemunha testemunha, int unidade, SqlConnection con, SqlTransaction trans, string assuntoEmail, List<string> anexos, string textoCabecalho, int codigoAceite, bool textoAceiteNegrito)
        {
            try
            {
                // The company is read from the acceptance, since this method only receives its
                // code, and it orders the sender rows as in the other senders.
                int empresa = Funcoes.Pesquisa("Ace_EmpresaIntegracao", "AceiteDigital", $"Ace_Codigo = {codigoAceite}", false).DefaultInt();
                // This value is not used. The link uses the address from the query join.
                string endereçoExternoIntegra = Funcoes.Pesquisa("ISNULL(EndereçoExternoIntegra,'')", "Unidades", $"CodUnidade = {unidade}", false).ToString();

                using (SqlCommand cmd = new SqlCommand("", con, trans))
                {
                    // Unlike the other senders, rows with an empty Email or Servidor are filtered
                    // out in SQL, and the unit's external address comes in through the join. With
                    // no matching row, nothing is sent and no error is raised.
                    cmd.CommandText =
                        @"SELECT
	                    RAE.*,
	                    ISNULL(U.EndereçoExternoIntegra, '') AS EndereçoExternoIntegra
                    FROM 
	                    RemetenteAceiteBravezaico AS RAE
                    INNER JOIN Unidades U ON U.CodUnidade = RAE.CodUnidade
                        WHERE
                            RAE.CodUnidade = @unidade
                            AND ISNULL(RAE.Email, '') <> ''
                            AND ISNULL(RAE.Servidor, '') <> ''
                            ORDER BY 
                                CASE 
                                    WHEN Empresa = @empresa THEN 1
                                    WHEN Empresa IS NULL THEN 2
                                    ELSE 3
                                    END,
                                Codigo DESC";

                    cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = unidade;
                    cmd.Parameters.Add("@empresa", SqlDbType.Int).Value = empresa;

                    using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        // Only the first row of the ordering is used, and the reader stays open on
                        // the caller's connection while the message is built and sent.
                        if (dr.Read())
                        {
                            string remetente = dr["Email"].DefaultString(),
                                emailSMTP = dr["Servidor"].DefaultString();

                            int emailSSL = dr["SSL"].DefaultInt();
                            bool emailAutenticado = dr["Autentica"].DefaultBoolean();

                            string emailUsuario = dr["Usuario"].DefaultString(),
                                emailSenha = dr["Senha"].DefaultString(),
                                emailServidorAutentica = "";

                            bool autenticaOAuth = dr["AutenticaOAuth"].DefaultBoolean(); ;

                            int portaSMTP = dr["Porta"].DefaultInt();

                            bool confirmaLeitura = dr["ConfirmaLeitura"].DefaultBoolean(); ;

                            string displayName = dr["DisplayName"].DefaultString();

                            // The SMTP settings are handed to EnvioEmail, whose EnviarEmail does
                            // the actual send; the server authentication address is passed as an
                            // empty string.
                            EnvioEmail envioEmail = new EnvioEmail(remetente, emailSMTP, emailSSL, emailAutenticado, emailUsuario, emailSenha, emailServidorAutentica, portaSMTP, confirmaLeitura, dr["ConfirmaLeitura"].DefaultBoolean(), displayName, autenticaOAuth, dr["TextoAceiteNegrito"].DefaultBoolean());

                            // An empty unit address falls back to entity 308. Trailing slashes
                            // are removed before "/AceiteDigital/..." is appended.
                            string enderecoTestemunha = dr["EndereçoExternoIntegra"].DefaultString();
                            if (string.IsNullOrEmpty(enderecoTestemunha))
                            {
                                enderecoTestemunha = Funcoes.Pesquisa("ISNULL(Descreve,'')", "DadosEntidades", "CodEntidade = 308", false).ToString();
                            }
                            if (string.IsNullOrEmpty(enderecoTestemunha))
                            {
                                throw new Exception("URL externa da API do Integra Service não configurada.\n" +
                                    "Por favor, verifique a configuração nas parametrizações do sistema, aba 'Geral'.");
                            }
                            // TrimEnd removes every trailing slash before the route, so "base//"
                            // and "base" both give "base/AceiteDigital/#/testemunha/" followed by
                            // the witness link.
                            string linkTestemunha = $"{enderecoTestemunha.TrimEnd('/')}" +
                                                     "/AceiteDigital/#/testemunha/" + testemunha.link;

                            // No custom text is passed, so the witness mail has no custom
                            // paragraph; the witness type picks the greeting, which is
                            // "testemunha" for both kinds of witness.
                            string mensagemEmailLink = CriarEmailLink(linkTestemunha,
                                                dr["URLLogo"].DefaultString(),
                                                "",
                                                textoCabecalho,
                                                testemunha.tipoTestemunha,
                                                textoAceiteNegrito);

                            // Same unit flag as in the link sender: when it is set, the witness
                            // e-mail is queued in EmailsControle instead of going out over SMTP.
                            bool usaServerEmailsAceite = Convert.ToBoolean(Funcoes.Pesquisa("ISNULL(UsaServerEmailsAceite,0)", "Unidades", $"CodUnidade = {unidade}", false));

                            if (!usaServerEmailsAceite)
                            {
                                // Envia pelo SMTP quando a unidade não usa o servidor de e-mails do aceite
                                await envioEmail.EnviarEmail(assuntoEmail, mensagemEmailLink, testemunha.email, anexos, codigoAceite);
                            }
                            else
                            {
                                // The witness code goes into the Cliente column of the queued row,
                                // alongside the acceptance's company.
                                await EnviarAceiteDigitalEmailControleAsync(testemunha.email, assuntoEmail, mensagemEmailLink, testemunha.codigo, empresa);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrows with the same message and keeps the original error as the inner
                // exception, so callers see the first error text unchanged.
                throw new Exception(e.Message, e);
            }

        }
    }
}
