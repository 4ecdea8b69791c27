using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Envio de um e-mail do aceite digital pelo SMTP de um remetente configurado (usuário e senha,
    /// ou OAuth da Microsoft com o token do usuário ADMIN).
    /// </summary>
    public class EnvioEmail
    {
        private readonly string remetente;
        private readonly string servidorSmtp;
        private readonly int ssl;
        private readonly bool autentica;
        private readonly string usuario;
        private readonly string senha;
        private readonly string servidorAutentica;
        private readonly int porta;
        private readonly bool confirmaLeitura;
        private readonly bool copiaRemetente;
        private readonly string displayName;
        private readonly bool autenticaOAuth;
        private readonly bool textoAceiteNegrito;

        public EnvioEmail(string remetente, string servidorSmtp, int ssl, bool autentica, string usuario, string senha, string servidorAutentica,
            int porta, bool confirmaLeitura, bool copiaRemetente, string displayName, bool autenticaOAuth, bool textoAceiteNegrito)
        {
            this.remetente = remetente;
            this.servidorSmtp = servidorSmtp;
            this.ssl = ssl;
            this.autentica = autentica;
            this.usuario = usuario;
            this.senha = senha;
            this.servidorAutentica = servidorAutentica;
            this.porta = porta;
            this.confirmaLeitura = confirmaLeitura;
            this.copiaRemetente = copiaRemetente;
            this.displayName = displayName;
            this.autenticaOAuth = autenticaOAuth;
            this.textoAceiteNegrito = textoAceiteNegrito;
        }

        /// <summary>
        /// Envia a mensagem (HTML) aos destinatários separados por ";", com os arquivos anexos.
        /// SSL 0 = sem criptografia, 1 = SSL (só nas portas SSL), 2 = STARTTLS.
        /// </summary>
        public async Task EnviarEmail(string assunto, string mensagem, string destinatario, List<string> anexos, int codigoAceite)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress(displayName, remetente));
            message.Subject = assunto;

            foreach (string email in (destinatario ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(email))
                    message.To.Add(new MailboxAddress("", email.Trim()));
            }

            var multipart = new Multipart("mixed");
            multipart.Add(new TextPart(TextFormat.Html) { Text = mensagem });

            foreach (string arquivo in anexos ?? new List<string>())
            {
                multipart.Add(new MimePart("application", "octet-stream")
                {
                    Content = new MimeContent(new MemoryStream(File.ReadAllBytes(arquivo))),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = Path.GetFileName(arquivo)
                });
            }

            message.Body = multipart;

            if (confirmaLeitura)
            {
                message.Headers.Add("Disposition-Notification-To", remetente);
                message.Headers.Add("Return-Receipt-To", remetente);
            }

            if (copiaRemetente)
                message.Cc.Add(new MailboxAddress(displayName, remetente));

            SecureSocketOptions autenticacaoEnvio = SecureSocketOptions.Auto;
            switch (ssl)
            {
                case 0:
                    autenticacaoEnvio = SecureSocketOptions.None;
                    break;

                case 1:
                    if (!AceiteDigitalEmail.PORTAS_SMTP_SSL.Contains(porta))
                        throw new Exception(AceiteDigitalEmail.MENSAGEM_ERRO_PORTA_SSL);
                    autenticacaoEnvio = SecureSocketOptions.SslOnConnect;
                    break;

                case 2:
                    autenticacaoEnvio = SecureSocketOptions.StartTlsWhenAvailable;
                    break;
            }

            try
            {
                using (MailKit.Net.Smtp.SmtpClient clientSmtp = new MailKit.Net.Smtp.SmtpClient())
                {
                    clientSmtp.CheckCertificateRevocation = false;
                    await clientSmtp.ConnectAsync(servidorSmtp, porta, autenticacaoEnvio);

                    if (autentica)
                    {
                        if (autenticaOAuth)
                        {
                            string accessToken = await AceiteDigitalEmail.RetornaTokenMicrosoft("ADMIN", usuario, false);
                            await clientSmtp.AuthenticateAsync(new SaslMechanismOAuth2(usuario, accessToken));
                        }
                        else
                        {
                            await clientSmtp.AuthenticateAsync(usuario, senha);
                        }
                    }

                    await clientSmtp.SendAsync(message);
                    await clientSmtp.DisconnectAsync(true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Aceite {codigoAceite}: não foi possível enviar o e-mail para {destinatario} - {ex.Message}", ex);
            }
        }
    }
}
