// Replaces the outside mail library Mailer.NET (not served on NuGet): only the members that 002's
// Email classes call. Sends for real through SMTP with MailKit, using the server set in Web.config
// under system.net/mailSettings/smtp (host, port, userName, password, enableSsl).
using MailKit.Net.Smtp;
using MailKit.Security;
using Mailer.NET.Mailer.Response;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Configuration;

namespace Mailer.NET.Mailer
{
    public enum EmailContentType
    {
        HTML
    }

    public class Contact
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class Attachment
    {
        /// <summary>
        /// Path of the file to attach.
        /// </summary>
        public string File { get; set; }
    }

    public class Email
    {
        /// <summary>
        /// HTML is the only content type the callers use; the message goes as the HTML body.
        /// </summary>
        public Email(EmailContentType contentType)
        {
        }

        public Contact From { get; set; }
        public List<Contact> To { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public List<Attachment> Attachments { get; set; }

        public EmailResponse Send()
        {
            try
            {
                var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                if (smtp == null || string.IsNullOrWhiteSpace(smtp.Network.Host))
                {
                    return new EmailResponse { Success = false, Message = "Servidor SMTP não configurado (system.net/mailSettings/smtp)." };
                }

                var mensagem = new MimeMessage();
                mensagem.From.Add(new MailboxAddress(From?.Name ?? string.Empty, From?.Email?.Trim()));
                foreach (var contato in To ?? new List<Contact>())
                {
                    if (!string.IsNullOrWhiteSpace(contato?.Email))
                    {
                        mensagem.To.Add(new MailboxAddress(contato.Name ?? string.Empty, contato.Email.Trim()));
                    }
                }
                mensagem.Subject = Subject ?? string.Empty;

                var corpo = new BodyBuilder { HtmlBody = Message ?? string.Empty };
                foreach (var anexo in Attachments ?? new List<Attachment>())
                {
                    corpo.Attachments.Add(anexo.File);
                }
                mensagem.Body = corpo.ToMessageBody();

                using (var client = new SmtpClient())
                {
                    client.Connect(smtp.Network.Host, smtp.Network.Port, smtp.Network.EnableSsl ? SecureSocketOptions.Auto : SecureSocketOptions.None);
                    if (!string.IsNullOrEmpty(smtp.Network.UserName))
                    {
                        client.Authenticate(smtp.Network.UserName, smtp.Network.Password);
                    }
                    client.Send(mensagem);
                    client.Disconnect(true);
                }

                return new EmailResponse { Success = true, Message = "E-mail enviado." };
            }
            catch (Exception ex)
            {
                return new EmailResponse { Success = false, Message = ex.Message };
            }
        }
    }
}

namespace Mailer.NET.Mailer.Response
{
    public class EmailResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
