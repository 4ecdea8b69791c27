/*
 * Sends HTML e-mail through the Mailer.NET library from several entry points that differ in where
 * the sender comes from: a user's row in the Senhas table, a unit's portal configuration, or an
 * address passed in by the caller. Each path enables TLS 1.2, builds a Mailer.NET Email with a
 * From contact, turns a semicolon-separated recipient string into a contact list, may attach a
 * file, and returns the library's Success flag. The portal path picks its sender through
 * ObterRemetentePorTipoEmail, and the caller-supplied-sender path splits recipients with
 * obterDestinatario. Most paths turn failures into false, but EnviarEmailPortal logs and rethrows
 * them.
 */
using Mailer.NET.Mailer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Handlers;
using static WebApiServiceMobile.Models.Portal;

[FluorineFx.RemotingService()]
public class Email
{
    public string emailEndereco;
    public string emailSmtp;
    public string emailDestinatario;
    public int emailPorta;
    public string emailUsuarioSMTP;
    public string emailSenha;
    public bool emailSsl;

    public Email()
    {

    }

    /// <summary>
    /// Método que envia e-mail com arquivo em anexo
    /// </summary>
    /// <param name="usuario">Usuário que está enviando</param>
    /// <param name="destinatario">E-mail(s) de destino</param>
    /// <param name="assunto">Assunto</param>
    /// <param name="mensagem">Mensagem</param>
    /// <param name="arquivo">Anexo</param>
    public static bool enviarEmailMailer(string usuario, string destinatario, string assunto, string mensagem, string arquivo = "")
    {
        try
        {
            Email email = new Email();
            // Doubles single quotes so the user name can sit inside the quoted filter strings
            // below; a null usuario stays null and the filter ends in Usuário=''.
            string usuarioSql = usuario?.Replace("'", "''");
            string remetente = Convert.ToString(Funcoes.Pesquisa("Email", "Senhas", "Usuário='" + usuarioSql + "'"));
            // Convert.ToBoolean reads the CopiaEmail setting; when it is true, the sender is
            // appended to the recipients further down.
            bool ccremetente = Convert.ToBoolean(Funcoes.Pesquisa("CopiaEmail", "Senhas", "Usuário='" + usuarioSql + "'"));

            // The |= adds TLS 1.2 to the process-wide enabled protocols without dropping those
            // already set; each send method repeats it so none depends on another having run
            // first.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            string nomeRementente = usuario;

            var dados = new Mailer.NET.Mailer.Email(Mailer.NET.Mailer.EmailContentType.HTML)
            {
                From = new Mailer.NET.Mailer.Contact
                {
                    Name = nomeRementente.Trim(),
                    Email = remetente
                },
            };

            if (ccremetente)
            {
                destinatario = destinatario + " ;" + remetente;
            }

            // Split do destinatário - Email
            var destinatarios = new List<Mailer.NET.Mailer.Contact>();
            if (destinatario.Contains(";"))
            {
                destinatarios = destinatario.Split(';').ToList().Select(x => new Mailer.NET.Mailer.Contact
                {
                    Email = x
                }).ToList();
            }
            else
            {
                destinatarios.Add(new Mailer.NET.Mailer.Contact
                {
                    Email = destinatario
                });
            }
            dados.To = destinatarios;
            dados.Subject = assunto.Trim();
            dados.Message = mensagem.Trim();

            // An empty path, which is the default, sends the message without an attachment.
            if (arquivo != "")
            {
                var anexo = new Mailer.NET.Mailer.Attachment();
                anexo.File = arquivo;
                // Attachments is created on first use when the library leaves it null.
                if (dados.Attachments == null)
                    dados.Attachments = new List<Attachment>();
                dados.Attachments.Add(anexo);
            }

            // The result is the library's Success flag; any exception above, including Trim on a
            // null subject or message, is turned into false.
            return dados.Send().Success;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Picks the sender address for a portal e-mail: ABERTURA_OS uses emailOs, while CARTAO_CREDITO
    /// and every other value, DEFAULT included, use the general email.
    /// </summary>
    public static string ObterRemetentePorTipoEmail(ConfiguracoesPortal confgPortal, AlteraTipoEmailPortal tipoEmail)
    {
        switch (tipoEmail)
        {
            case AlteraTipoEmailPortal.CARTAO_CREDITO:
                return confgPortal.email;

            case AlteraTipoEmailPortal.ABERTURA_OS:
                return confgPortal.emailOs;

            default:
                return confgPortal.email;
        }
    }

    public static bool EnviarEmailPortal(int unidade, string destinatario, string assunto, string mensagem, string arquivo, AlteraTipoEmailPortal alteraTipoEmailPortal = AlteraTipoEmailPortal.DEFAULT)
    {
        // The configuration lookup and the sender choice run before the try block, so their
        // exceptions reach the caller without being logged.
        var confgPortal = BuscarConfiguracoesUnidade(unidade);
        var remetente = ObterRemetentePorTipoEmail(confgPortal, alteraTipoEmailPortal);
        var ccRemetente = confgPortal.copia;
        var nomeEmpresa = confgPortal.nome;

        try
        {
            // A null or empty sender for the chosen type means nothing is sent and false is
            // returned.
            if (!string.IsNullOrEmpty(remetente))
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var nomeRementente = nomeEmpresa;

                var dados = new Mailer.NET.Mailer.Email(Mailer.NET.Mailer.EmailContentType.HTML)
                {
                    From = new Mailer.NET.Mailer.Contact
                    {
                        Name = nomeRementente.Trim(),
                        Email = remetente
                    },
                };

                // copia decides whether the sender also receives the message, as CopiaEmail does
                // in enviarEmailMailer.
                if (ccRemetente)
                {
                    destinatario = destinatario + " ;" + remetente;
                }

                // Split do destinatário - Email
                var destinatarios = new List<Mailer.NET.Mailer.Contact>();
                if (destinatario.Contains(";"))
                {
                    destinatarios = destinatario.Split(';').ToList().Select(x => new Mailer.NET.Mailer.Contact
                    {
                        Email = x
                    }).ToList();
                }
                else
                {
                    destinatarios.Add(new Mailer.NET.Mailer.Contact
                    {
                        Email = destinatario
                    });
                }
                dados.To = destinatarios;
                dados.Subject = assunto.Trim();
                dados.Message = mensagem.Trim();

                if (!string.IsNullOrEmpty(arquivo))
                {
                    var anexo = new Mailer.NET.Mailer.Attachment();
                    anexo.File = arquivo;
                    if (dados.Attachments == null)
                        dados.Attachments = new List<Attachment>();
                    dados.Attachments.Add(anexo);
                }

                var emailMensagem = dados.Send();
                return emailMensagem.Success;
            }
            else
                return false;
        }
        catch (Exception ex)
        {
            // Logs the method and class names with the exception message before rethrowing, so
            // callers see the failure instead of false.
            LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }
    }

    /// <summary>
    /// Checks a portal configuration by sending a fixed test message from the configured general
    /// address to that same address; any exception yields false.
    /// </summary>
    public static bool testaEmailPortal(ConfiguracoesPortal confgPortal)
    {
        try
        {
            Email email = new Email();
            var remetente = confgPortal.email;
            var ccRemetente = confgPortal.copia;
            var destinatario = remetente;
            var nomeEmpresa = confgPortal.nome;
            // Only an exact empty string is rejected here; a null address goes on and fails inside
            // the try block, which also returns false.
            if (remetente != "")
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var nomeRementente = nomeEmpresa;

                var dados = new Mailer.NET.Mailer.Email(Mailer.NET.Mailer.EmailContentType.HTML)
                {
                    From = new Mailer.NET.Mailer.Contact
                    {
                        Name = nomeRementente.Trim(),
                        Email = remetente,
                    },
                };

                if (ccRemetente)
                {
                    destinatario = remetente;
                }

                // Split do destinatário - Email
                var destinatarios = new List<Mailer.NET.Mailer.Contact>();
                if (destinatario.Contains(";"))
                {
                    destinatarios = destinatario.Split(';').ToList().Select(x => new Mailer.NET.Mailer.Contact
                    {
                        Email = x
                    }).ToList();
                }
                else
                {
                    destinatarios.Add(new Mailer.NET.Mailer.Contact
                    {
                        Email = destinatario
                    });
                }
                dados.To = destinatarios;
                dados.Subject = "Teste de Envio de Email - Portal do Cliente";
                dados.Message = "Olá<br>Seu remetente de e-mail foi configurado com sucesso!<b><b>";

                var emailMensagem = dados.Send();
                return emailMensagem.Success;
            }
            else
                return false;
        }
        catch
        {
            return false;
        }
    }


    /// <summary>
    /// Sends from a sender given by the caller instead of a stored configuration and appends two
    /// line breaks to the HTML body; errors are written to the trace with a timestamp and turned
    /// into false.
    /// </summary>
    public static bool EnviarEmailSemUsuarioService(string destinatario, string remetente, string assunto, string mensagem, string nomeRemetente)
    {
        try
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            Mailer.NET.Mailer.Email dadosEmail = new Mailer.NET.Mailer.Email(EmailContentType.HTML)
            {
                From = new Mailer.NET.Mailer.Contact
                {
                    Name = nomeRemetente,
                    Email = remetente,
                },
                Subject = assunto,
                Message = $"{mensagem}<br/><br/>",
                To = obterDestinatario(destinatario)
            };

            return dadosEmail.Send().Success;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"{DateTime.Now} - Envio de email - {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Splits recipients the same way as the other methods: "a;b" becomes two contacts, while a
    /// string without ';' becomes a one-item list. A null string throws, and the caller catches it.
    /// </summary>
    private static List<Mailer.NET.Mailer.Contact> obterDestinatario(string destinatario)
    {
        if (destinatario.Contains(";"))
            return destinatario.Split(';').ToList().Select(x => new Mailer.NET.Mailer.Contact { Email = x }).ToList();

        // Enumerable.Repeat with a count of 1 builds the single-contact list.
        return Enumerable.Repeat(new Mailer.NET.Mailer.Contact { Email = destinatario }, 1).ToList();
    }

}
