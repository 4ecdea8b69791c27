/*
 * Looks up a customer's open receivables by tax document, e-mails the matching bank slips, and
 * records what happened. listaContasCliente builds its queries from the filter helpers at the
 * bottom and fills DadosBoletoURA objects through preencheBoleto. enviarEmail takes that list,
 * once each item's caminho is set, and sends it using sender settings from the
 * remetenteUra/uraintegracao config section. gravarHistorico logs each request in UraHistorico,
 * and gravarSacErro leaves a note in SACPesquisas asking staff to send the slips by hand.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Net.Mail;
using System.Net;
using System.IO;
using System.Net.Mime;
using System.Net.Http;
using System.Net.Http.Headers;
using WebApiServiceMobile.Handlers;
using System.Runtime;
using WebApiServiceMobile.ConfigSection;
using Newtonsoft.Json;

namespace WebApiServiceMobile.Models
{
    public class URA
    {
        /// <summary>
        /// Carries one receivable from the query to the e-mail step. preencheBoleto fills the code,
        /// name, nossoNumero, bank code and e-mail. The caller must set caminho before enviarEmail:
        /// a readable file path for attachments, or a link when codBanco is 900.
        /// </summary>
        public class DadosBoletoURA
        {
            public string nossoNumero;
            public int codCliente;
            public string nomeCliente;
            public int codBanco;
            public DateTime vencimento;
            public string caminho { get; set; }
            /// <summary>
            /// May hold several addresses separated by semicolons; enviarEmail splits the first
            /// item's value into recipients.
            /// </summary>
            public string email;
        }

        /// <summary>
        /// Mirrors the row gravarHistorico inserts into UraHistorico, except for the timestamp the
        /// server sets.
        /// </summary>
        public class UraHistorico
        {
            public int cliente;
            public string documento;
            public string telefone;
            public string status;
            public string descricao;
            public string email;
            public int opcaoInformada;
        }

        /// <summary>
        /// Request input; statusBoleto 1 means overdue, 2 means due within the next month and 3
        /// means both, and the value is also stored as the history option.
        /// </summary>
        public struct ParameterPost
        {
            public string telefone;
            public string documento;
            public int statusBoleto;
        }

        public struct ResponseGET
        {
            public bool valido;
            public bool vencidos;
            public bool avencer;
        }

        /// <summary>
        /// Returns receivables with a non-blank nossoNumero and a payment form with a Bloqueto
        /// value, for customers whose CGCCPF equals documento once dots, slashes and dashes are
        /// removed, so documento must be digits only. For statusBoleto 3, overdue rows come first
        /// and upcoming rows after, each group ordered by due date. Any value other than 1, 2 or 3
        /// gives an empty list. Every failure is replaced by a generic exception.
        /// </summary>
        public static List<DadosBoletoURA> listaContasCliente(String documento, int statusBoleto)
        {
            try
            {
                List<DadosBoletoURA> listaDadosBoleto = new List<DadosBoletoURA>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        // The text ends with AND, so a filter from montaFiltroVencidas or
                        // montaFiltroVencer must be appended to complete the WHERE clause.
                        string query = @"SELECT cr.Cliente, cr.NossoNumero, fp.Bloqueto, ISNULL(c.Email,'') Email, c.Nome
                        FROM ContasReceber cr
                        INNER JOIN FormasPagto fp ON (cr.FormaPagamento = fp.CodFormaPagto)
                        INNER JOIN Clientes c ON (cr.Cliente = c.CodCliente)
                        WHERE ISNULL(cr.NossoNumero, '') <> '' AND ISNULL(fp.BLOQUETO, '') <> '' AND ";
                        string queryOrder = " ORDER BY cr.Vencimento";
                        // Added once and reused by both queries below, since only CommandText
                        // changes between them; null becomes an empty string.
                        cmd.Parameters.Add("@documento", System.Data.SqlDbType.NVarChar).Value = documento ?? "";
                        if (statusBoleto == 1 || statusBoleto == 3) //Opção 1. Somente Vencidos. Opção 2 - Somente a vencer. Opção 3 Vencidos e a vencer
                        {
                            // Uses the parameterized filter constant rather than retornaFiltro, so
                            // the document value stays in @documento.
                            cmd.CommandText = query + montaFiltroVencidas(filtroDocumentoParametro) + queryOrder;
                            // preencheBoleto disposes its reader before it returns, which lets the
                            // same connection run the second query when statusBoleto is 3.
                            listaDadosBoleto.AddRange(preencheBoleto(cmd));
                        }
                        if(statusBoleto == 2 || statusBoleto == 3) //Opção 1 Somente Vencidos. Opção 2 - Somente a vencer. Opção 3 Vencidos e a vencer
                        {
                            cmd.CommandText = query + montaFiltroVencer(filtroDocumentoParametro) + queryOrder;
                            listaDadosBoleto.AddRange(preencheBoleto(cmd));
                        }
                    }
                }
                return listaDadosBoleto;
            }
            catch { throw new Exception("Ocorreu um problema ao listar as contas do cliente."); }
        }

        /// <summary>
        /// Reads every row of cmd into a new DadosBoletoURA, so the column names must match the
        /// query in listaContasCliente. Bloqueto is converted through a string to int, so a
        /// non-numeric value throws; vencimento and caminho keep their defaults.
        /// </summary>
        private static List<DadosBoletoURA> preencheBoleto(SqlCommand cmd)
        {
            List<DadosBoletoURA> listaDadosBoleto = new List<DadosBoletoURA>();
            using (SqlDataReader sqlReader = cmd.ExecuteReader())
            {
                while (sqlReader.Read())
                {
                    DadosBoletoURA dados = new DadosBoletoURA();
                    dados.codCliente = Convert.ToInt32(sqlReader["Cliente"]);

                    dados.nomeCliente = sqlReader["Nome"].ToString();
                    dados.nossoNumero = sqlReader["NossoNumero"].ToString();
                    dados.codBanco = Convert.ToInt32(sqlReader["Bloqueto"].ToString());
                    dados.email = sqlReader["Email"].ToString();

                    listaDadosBoleto.Add(dados);
                }
            }
            return listaDadosBoleto;
        }

        /// <summary>
        /// Sends one message containing all given slips to the addresses of the first item. Returns
        /// a pair of code then text: 0 means sent, 1 means no SMTP server is configured, 2 means an
        /// exception was caught and logged. An empty list throws at arquivos[0] inside the try and
        /// so yields code 2.
        /// </summary>
        public static string[] enviarEmail(List<DadosBoletoURA> arquivos)
        {
            // The section and its values are read before the try, so errors here reach the caller
            // instead of becoming code 2.
            RemetenteUraSection remetente = (RemetenteUraSection)ConfigurationManager.GetSection("remetenteUra/uraintegracao");

            string email = remetente.Email;
            string servidor = remetente.Servidor;
            int tipoProtocolo = remetente.TipoProtocolo;
            bool autenticacao = (remetente.Autenticacao == 1 ? true : false);
            string usuario = remetente.Usuario;
            string senha = remetente.Senha;
            int porta = Convert.ToInt32(remetente.Porta);
            bool confirmaLeitura = remetente.ConfirmaLeitura == 1 ? true : false;
            bool copiaRemetente = remetente.CopiaRemetente == 1 ? true : false;
            string nomeExibicao = remetente.NomeExibicao;

            try
            {
                if (servidor != "")
                {
                    MailMessage mail = new MailMessage();
                    mail.From = new MailAddress(email);
                    mail.Subject = remetente.Assunto;
                    mail.IsBodyHtml = true;
                    if (confirmaLeitura)
                    {
                        mail.Headers.Add("Disposition-Notification-To", email);
                        mail.Headers.Add("Return-Receipt-To", email);
                        mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess | DeliveryNotificationOptions.OnFailure | DeliveryNotificationOptions.Delay;
                    }
                    if (copiaRemetente)
                    {
                        mail.CC.Add(email);
                    }
                    mail.Priority = MailPriority.Normal;

                    SmtpClient SMTPServer = new SmtpClient();
                    SMTPServer.Host = servidor;
                    SMTPServer.Port = porta;
                    // TipoProtocolo 0 sends without SSL, 1 or higher enables SSL, and 2 also turns
                    // off default credentials.
                    SMTPServer.EnableSsl = tipoProtocolo >= 1 ? true : false;
                    if (tipoProtocolo == 2)
                        SMTPServer.UseDefaultCredentials = false;
                    if (autenticacao)
                    {
                        // Both values are trimmed, so spaces around the configured user and
                        // password are ignored.
                        NetworkCredential Credentials = new NetworkCredential(usuario.Trim(), senha.Trim());
                        SMTPServer.Credentials = Credentials;
                    }

                    string str = "", textoEmail = "", auxAnexos = "";
                    // Recipients come only from the first item's e-mail field.
                    string emailsCliente = arquivos[0].email;
                    //adiciona e-mails da lista no arquivo
                    for (int t = 0; t < emailsCliente.Length; t++)
                    {
                        if (emailsCliente.Substring(t, 1) == ";")
                        {
                            str = str.Trim();
                            mail.To.Add(str);
                            str = "";
                        }
                        else
                        {
                            str += emailsCliente.Substring(t, 1);
                        }
                    }
                    // Adds the last piece, which has no semicolon after it; a trailing semicolon
                    // leaves this piece empty, so it is skipped.
                    str = str.Trim();
                    if (str != "")
                    {
                        mail.To.Add(str);
                    }

                    //SE FOR BOLETO FEBRABAN NÃO SE ANEXA O ARQUIVO, ENVIA O LINK NA MENSAGEM
                    foreach (var f in arquivos)
                    {
                        // Code 900 items get an HTML link to caminho with nossoNumero in its text.
                        // All others attach the file at caminho as a PDF and copy its file-system
                        // times into the content disposition.
                        if (f.codBanco == 900)
                        {
                            auxAnexos += String.Format("<a href=\"{0}\">Visualizar: Boleto{1}</a><br>", f.caminho, f.nossoNumero);
                        }
                        else
                        {
                            Attachment arquivo = new Attachment(f.caminho, MediaTypeNames.Application.Pdf); ;
                            ContentDisposition disposition = arquivo.ContentDisposition;
                            disposition.CreationDate = System.IO.File.GetCreationTime(f.caminho);
                            disposition.ModificationDate = System.IO.File.GetLastWriteTime(f.caminho);
                            disposition.ReadDate = System.IO.File.GetLastAccessTime(f.caminho);
                            mail.Attachments.Add(arquivo);
                        }
                    }

                    // Links follow the configured message after two line breaks.
                    mail.Body = remetente.Mensagem + "<br><br>" + auxAnexos;

                    SMTPServer.Send(mail);
                    mail.Dispose();
                    mail = null;
                    SMTPServer = null;
                }
                else
                {
                    return new string[] { "1", "Necessário cadastrar remetente de e-mail no arquivo UraIntegracao.config" };
                }

                // The count in this text includes link items as well as real attachments.
                return new string[] { "0", "E-mail enviado com sucesso para " + arquivos[0].email + " com " + arquivos.Count() + " arquivos em anexo." };
            }
            catch (Exception e)
            {
                // Logs with this method's and class's names, then turns the exception into code 2.
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                return new string[] { "2", "Um problema ocorreu durante o envio de email : " + e.Message };
            }

        }

        /// <summary>
        /// Inserts one UraHistorico row stamped with the server's current time and returns the same
        /// values as an object. Customer and e-mail come from bol; phone, document and option come
        /// from dados after Funcoes.RetiraParametrosNulos. Failures are logged and rethrown as a
        /// plain Exception carrying only the message.
        /// </summary>
        public static UraHistorico gravarHistorico(DadosBoletoURA bol, ParameterPost dados, string status, string descricao)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"INSERT INTO UraHistorico 
                            (Cliente, Telefone, Documento, Status, Descricao, DataHoraEvento, Email, Opcao) 
                                VALUES
                            (@cliente, @telefone, @documento, @status, @descricao, getDate(), @email, @opcao)", conn))
                    {
                        dados = (URA.ParameterPost)Funcoes.RetiraParametrosNulos(dados);
                        cmd.Parameters.Add("@cliente", System.Data.SqlDbType.Int).Value = bol.codCliente;
                        cmd.Parameters.Add("@telefone", System.Data.SqlDbType.NVarChar).Value = dados.telefone;
                        cmd.Parameters.Add("@documento", System.Data.SqlDbType.NVarChar).Value = dados.documento;
                        cmd.Parameters.Add("@status", System.Data.SqlDbType.NVarChar).Value = status;
                        cmd.Parameters.Add("@descricao", System.Data.SqlDbType.NVarChar).Value = descricao;
                        cmd.Parameters.Add("@email", System.Data.SqlDbType.NVarChar).Value = bol.email;
                        // statusBoleto is an int bound to an NVarChar parameter, so it is sent as
                        // its text form.
                        cmd.Parameters.Add("@opcao", System.Data.SqlDbType.NVarChar).Value = dados.statusBoleto;
                        cmd.ExecuteNonQuery();
                        return new UraHistorico
                        {
                            cliente = bol.codCliente,
                            telefone = dados.telefone,
                            documento = dados.documento,
                            status = status,
                            descricao = descricao,
                            email = bol.email,
                            opcaoInformada = dados.statusBoleto
                        };
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Writes a SACPesquisas entry of type 'S' under user and contact URA_INTEGRA, holding the
        /// error text and the chosen option. There is no try, so database errors reach the caller;
        /// otherwise the result is true.
        /// </summary>
        public static bool gravarSacErro(int cliente, string nome, string erro, int opcao)
        {
            string msgSql = "INSERT INTO SACPesquisas ";
            msgSql += "(CodCliente, Tipo, Data, Usuário, Contato, Sugestão, NãoOpinou)";
            msgSql += " VALUES (@cliente, 'S', getDate(), 'URA_INTEGRA', 'URA_INTEGRA', @sugestao, 'FALSE')";
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(msgSql, conn))
                {
                    cmd.Parameters.Add("@cliente", System.Data.SqlDbType.Int).Value = cliente;
                    // The option text maps 1 to vencidos, 2 to a vencer and any other value to
                    // both; Funcoes.PadLeft pads the client code to width 6 before the name.
                    cmd.Parameters.Add("@sugestao", System.Data.SqlDbType.NChar).Value = @"Não foi possível enviar os boletos para o cliente "+Funcoes.PadLeft(cliente, 6)+"-"+nome+" através da integração URA.\n"+ erro + "\n Envie os boletos manualmente. \nOpção selecionada : "+opcao+"- Boletos "+(opcao == 1 ? "vencidos" : (opcao == 2 ? "a vencer nos próximos 30 dias" : "vencidos e a vencer nos próximos 30 dias"));
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }

        private const string filtroDocumentoParametro = "REPLACE(REPLACE(REPLACE(CGCCPF, '.', ''),'/', ''),'-','') = @documento";

        /// <summary>
        /// Writes documento into the SQL as a literal, doubling single quotes and treating null as
        /// empty; for O'B it yields = 'O''B'.
        /// </summary>
        public static string retornaFiltro(string documento)
        {
            return "REPLACE(REPLACE(REPLACE(CGCCPF, '.', ''),'/', ''),'-','') = '"+(documento ?? "").Replace("'", "''")+"'";
        }

        public static string retornaFiltroVencidas(string documento)
        {
            return montaFiltroVencidas(retornaFiltro(documento));
        }

        /// <summary>
        /// Keeps rows with a positive Saldo whose due date is before today, comparing dates only,
        /// for customers matched by filtroCliente.
        /// </summary>
        private static string montaFiltroVencidas(string filtroCliente)
        {
            return @"Saldo > 0 AND CAST(Vencimento as DATE) < CAST(GETDATE() as DATE)
                     AND Cliente in (SELECT CodCliente FROM Clientes WHERE " + filtroCliente + ")";
        }

        public static string retornaFiltroVencer(string documento)
        {
            return montaFiltroVencer(retornaFiltro(documento));
        }

        /// <summary>
        /// Keeps positive-Saldo rows due from today up to, but not including, the same day next
        /// month; on the 10th that covers the 10th through the 9th of the next month.
        /// </summary>
        private static string montaFiltroVencer(string filtroCliente)
        {
            return @"Saldo > 0 AND
                    CAST(Vencimento as DATE) >= CAST(GETDATE() as DATE) AND CAST(Vencimento as DATE) < CAST(DATEADD(month, 1, GETDATE()) as DATE)
                    AND Cliente in (SELECT CodCliente FROM Clientes WHERE " + filtroCliente + ")";
        }

    }
}
