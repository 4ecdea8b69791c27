/*
 * Sends an email on behalf of a system user through Mailer.NET. The sender address and the flag
 * for copying the sender come from the user's row in the Senhas table. Recipients are split on
 * ';', extra copies and an optional attachment are added, and the outcome is returned as a status
 * text. When ignorarException is true every caught failure becomes a message string; when it is
 * false, validation failures and exceptions are thrown instead.
 */
using Mailer.NET.Mailer;
using Mailer.NET.Mailer.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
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

		public static string EnviarEmailMailer(string usuario, string destinatario, string assunto, string mensagem, string arquivo, string emailCopias = "", bool ignorarException = true)
		{
			string str;
			try
			{
				// Single quotes are doubled because the name is placed inside a quoted literal in
				// the filter text passed to Funcoes.Pesquisa.
				string usuarioSql = usuario?.Replace("'", "''");
				string str1 = Convert.ToString(Funcoes.Pesquisa("Email", "Senhas", string.Concat("Usuário='", usuarioSql, "'"), false));
				// An empty sender address stops here before any mail object is built. The
				// ErroIntegraService thrown when ignorarException is false goes to its own catch
				// and is rethrown there without being logged.
				if (str1.Trim().Equals(string.Empty))
				{
					if (!ignorarException)
					{
						throw new ErroIntegraService("Remetente de e-mail inválido, verifique a informação na configuração de usuário do sistema Service e tente novamente!");
					}
					str = "Usuário sem e-mail cadastrado no Service, atualize os dados do usuário!";
				}
				else
				{
					bool flag = Convert.ToBoolean(Funcoes.Pesquisa("CopiaEmail", "Senhas", string.Concat("Usuário='", usuarioSql, "'"), false));
					var securityProtocol = System.Net.ServicePointManager.SecurityProtocol;
					// Adds TLS 1.2 to the protocols already enabled. ServicePointManager is
					// process-wide, so this affects every later connection in the application, not
					// only this send.
					System.Net.ServicePointManager.SecurityProtocol = securityProtocol | System.Net.SecurityProtocolType.Tls12;
					Mailer.NET.Mailer.Email email = new Mailer.NET.Mailer.Email(default(EmailContentType));
					Contact contact = new Contact()
					{
						Name = usuario.Trim(),
						Email = str1
					};
					email.From = contact;
					if (destinatario.Trim().Equals(string.Empty))
					{
						if (!ignorarException)
						{
							throw new Exception("Destinatário de e-mail inválido, verifique a informação e tente novamente!");
						}
						str = "Cliente sem e-mail cadastrado no Service, atualize os dados do cliente!";
					}
					else
					{
						// With the copy flag set, the sender's own address joins the recipients.
						// For example, 'a@x; b@y' with the flag and emailCopias 'c@z' becomes
						// 'a@x; b@y ;sender;c@z', which is split into four trimmed contacts.
						if (flag)
						{
							destinatario = string.Concat(destinatario, " ;", str1);
						}
						if (!string.IsNullOrEmpty(emailCopias))
						{
							destinatario = string.Concat(destinatario, string.Format(";{0}", emailCopias));
						}
						List<Contact> contacts = new List<Contact>();
						string[] array = (
							from x in destinatario.Trim().Split(new char[] { ';' }).AsEnumerable<string>()
							select x.Trim()).ToArray<string>();
						for (int i = 0; i < (int)array.Length; i++)
						{
							contacts.Add(new Contact()
							{
								Email = array[i].Trim()
							});
						}
						email.To = contacts;
						email.Subject = assunto.Trim();
						email.Message = mensagem.Trim();
						// An empty string means no attachment. A null arquivo throws here and is
						// handled by the general catch.
						if (!arquivo.Equals(string.Empty))
						{
							Attachment attachment = new Attachment()
							{
								File = arquivo
							};
							if (email.Attachments == null)
							{
								email.Attachments = new List<Attachment>();
							}
							email.Attachments.Add(attachment);
						}
						EmailResponse emailResponse = email.Send();
						// A failed send that Mailer.NET reports through the response comes back as
						// text even when ignorarException is false; only exceptions are rethrown.
						str = (emailResponse.Success ? "sucesso" : string.Format("Erro ao enviar e-mail! - ${0}", emailResponse.Message));
					}
				}
			}
			catch (ErroIntegraService erroIntegraService)
			{
				if (ignorarException)
				{
					str = "Ocorreu um erro ao enviar e-mail!";
				}
				else
				{
					throw erroIntegraService;
				}
			}
			catch (Exception exception)
			{
				LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exception.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
				if (ignorarException)
				{
					str = "Ocorreu um erro ao enviar e-mail!";
				}
				else
				{
					// Only the message is kept in the rethrown Exception; the log entry has
					// already been written above.
					throw new Exception(exception.Message);
				}
			}
			return str;
		}

		/// <summary>
		/// Maps an employee code to the user name stored in Senhas. The code is an int, so it is
		/// concatenated into the filter without quotes.
		/// </summary>
		public static string RetornaUsuario(int codUsuario)
		{
			return Convert.ToString(Funcoes.Pesquisa("Usuário", "Senhas", string.Concat("Funcionário=", codUsuario), false));
		}
	}
}
