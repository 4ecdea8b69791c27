/*
 * Answers chat requests for second copies of boletos and invoices. It queries open receivables or
 * invoices for a customer document, builds the PDF files (optionally password-protected) and sends
 * them back to the phone as messages through the WhatsApp send calls, using the company settings
 * row whose ChaveConSecreJalralix equals the incoming channel. Each flow then takes one of two
 * delivery routes. In the direct route, messages go out through the company's Jalralix
 * credentials. In the other route, used when the unit's UsaServidorWhats flag is set, rows are
 * inserted into SMSControle and attachments are copied into per-row folders under the MessageHub
 * path. Each database helper opens its own connection per call, and the invoice flow generates and
 * sends its PDFs on a background task after the queries finish.
 */
using Inside.Service.RalteZo.Commands.Inputs;
using Mensagem = Inside.Service.RalteZo.Commands.Inputs.Mensagem;
using Inside.Service.RalteZo.Commands.Results;
using Inside.Service.RalteZo.Enums;
using QRCoder;
using MyApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Helpers;
using WebApiServiceMobile.Models.Inboleto;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Utils;
using System.Text;
using WebApiServiceMobile.Controllers;
using WhatsApp = Inside.Service.RalteZo.WhatsApp;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Holds only static members plus two nested data types that carry rows from the SQL queries to
    /// the message-building and sending steps.
    /// </summary>
    public class RalteZo
    {
        /// <summary>
        /// One open receivable row built by BuscarBoletos. ProcessarSegundaViaBoleto later rewrites
        /// NomeArquivo, and RetornarBoletos may overwrite PixUrl for bank "900".
        /// </summary>
        public class BoletoRalteZo
        {
            /// <summary>
            /// ContasReceber.CodInterno; RetornarBoletos passes it to BuscarDuplicataPix when the
            /// bank is "900".
            /// </summary>
            public int CodigoDuplicata;
            /// <summary>
            /// Stored as dd/MM/yyyy text rather than a date because it is only placed into message
            /// bodies.
            /// </summary>
            public string DataEmissao;
            public string DataVencimento;
            /// <summary>
            /// Trimmed Número; paired with LetraDuplicata in AddNumeroDuplicata to identify the
            /// duplicate in both messages of a boleto.
            /// </summary>
            public string NumeroDuplicata;
            public string LetraDuplicata;
            /// <summary>
            /// Used by boleto generation, as the QR image file prefix, and by CriarPastaArquivo,
            /// which searches message text for it to decide which PDF to copy.
            /// </summary>
            public string NossoNumero;
            /// <summary>
            /// Dots and spaces are removed when read, so the digits are sent as one unbroken run.
            /// </summary>
            public string LinhaDigitavel;
            /// <summary>
            /// Rounded to two decimals when read; shown as the amount only in non-secure messages.
            /// </summary>
            public decimal Saldo;
            /// <summary>
            /// Trimmed FormasPagto.Bloqueto. It is compared with "900" and "950" and converted with
            /// Convert.ToInt32 for generation, so it has to contain only digits.
            /// </summary>
            public string Banco;
            /// <summary>
            /// Starts as the generator's return value and ends as the file name combined with the
            /// PDF folder when the message is built.
            /// </summary>
            public string NomeArquivo;
            public string Referencia;
            /// <summary>
            /// PixURL, falling back to PixEmv, then to an empty string; an empty value means no QR
            /// image and a text-only payment message.
            /// </summary>
            public string PixUrl;
            /// <summary>
            /// Empresas.Logo of the receivable's company; when not null it is drawn into the centre
            /// of the QR code.
            /// </summary>
            public byte[] LogoEmpresa;
            /// <summary>
            /// Customer code used to look up the PDF password and written as
            /// SMSControle.CodCliente.
            /// </summary>
            public int CodigoCliente;
            public string DocumentoCliente;
        }

        /// <summary>
        /// Company settings row. BuscarEmpresaPorCanal fills every field, while
        /// RetornarPrimeiraEmpresa fills only Codigo, RazaoSocial and the two keys, leaving the
        /// rest at their defaults.
        /// </summary>
        public class Empresa
        {
            public int Codigo;
            public string RazaoSocial;
            /// <summary>
            /// An empty or null value makes the boleto and invoice flows treat the channel as
            /// having no configured company.
            /// </summary>
            public string ChaveBearerSecreJalralix;
            /// <summary>
            /// Channel key; the incoming canal string is matched against this column to choose the
            /// company.
            /// </summary>
            public string ChaveConSecreJalralix;
            /// <summary>
            /// When null or empty, the send helpers call the WhatsApp overloads that take no URL
            /// argument.
            /// </summary>
            public string UrlJalralix;
            /// <summary>
            /// Copied into Mensagem.IdFila, with null replaced by an empty string.
            /// </summary>
            public string FilaSecreJalralix;
            /// <summary>
            /// CodUnidade used to read Unidades.UsaServidorWhats, which decides between direct
            /// sending and MessageHub rows.
            /// </summary>
            public int Unidade;
            public bool UsaCanalSecreJalralix;
            /// <summary>
            /// Read with ISNULL to 0 and passed through unchanged to every WhatsApp send call.
            /// </summary>
            public int JalralixCloseSession;
        }

        /// <summary>
        /// Looks up the document's open boletos, generates a file for each, optionally protects it
        /// with a password and sends everything to the phone; when no boleto is found, a not-found
        /// message is sent instead. Because a download failure throws inside the loop, a failure on
        /// any boleto means no boleto messages are sent at all.
        /// </summary>
        public static void ProcessarSegundaViaBoleto(string telefone, string documento, string canal, bool boletoSeguro, bool buscaTodos, bool somenteEmpresaCanal, DateTime? dataIni, DateTime? dataFim)
        {
            LogHandler.WriteAlertLog(nameof(RalteZo), $"Método '{nameof(RalteZo.ProcessarSegundaViaBoleto)}' executado.");
            List<BoletoRalteZo> boletosCompleto = new List<BoletoRalteZo>();
            // With somenteEmpresaCanal the search is limited to companies sharing the channel key;
            // otherwise the list starts empty.
            var optEmpresa = somenteEmpresaCanal ? BuscaEmpresaConexao(canal) : new List<int>();
            
            // An empty list (flag off or no match) becomes a single 0, which the SQL treats as any
            // company. Example: if companies 2 and 5 share the channel, two queries run and their
            // results are concatenated in that order.
            if (!optEmpresa.Any())
            {
                optEmpresa.Add(0);            
            }

            foreach (int empresa in optEmpresa)
            {
                boletosCompleto.AddRange(BuscarBoletos(documento, buscaTodos, empresa, dataIni, dataFim));
            }

            if (boletosCompleto.Any())
            {
                foreach (var boleto in boletosCompleto)
                {
                    // For banks "900" and "950" the returned value is used as a download source;
                    // for other banks it is kept as the file name inside the PDF folder.
                    string nomeArquivoBoleto = Boleto.GerarBoletoBancarioComDados(boleto.NossoNumero, boleto.CodigoCliente, Convert.ToInt32(boleto.Banco), false, true);
                    boleto.NomeArquivo = nomeArquivoBoleto;

                    if (boletoSeguro)
                    {
                        if (boleto.Banco.Equals("900") || boleto.Banco.Equals("950"))
                        {
                            // Local name built from the current time down to milliseconds, so each
                            // download gets its own file in the PDF folder.
                            var nomeArquivoDir = $"Boleto{string.Format("{0:ddMMyyyyHHmmssfff}", DateTime.Now)}.pdf";

                            // A failed download throws and stops the whole loop, so no messages
                            // are sent for any of the boletos.
                            if (!Funcoes.DownloadFile(nomeArquivoBoleto, Funcoes.RetornaPastaPDF(), nomeArquivoDir))
                            {
                                var banco = boleto.Banco == "900" ? "na PJBank" : "no Banco Asaas";
                                throw new Exception($"Não foi possível baixar o arquivo de boleto {banco}!");
                            }

                            // Points the encryption step at the downloaded local copy instead of
                            // the generator's return value.
                            nomeArquivoBoleto = nomeArquivoDir;
                        }

                        SqlParameter[] parameters = {
                                new SqlParameter("@CodCliente", boleto.CodigoCliente)
                            };

                        // Password order: the customer's decrypted SenhaOnline first, and when
                        // that is blank, the first four characters of CGCCPF with only dots
                        // removed. Example: "12.345.678/0001-90" becomes "12345678/0001-90",
                        // giving "1234".
                        var senhaPdf = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaOnline", "Clientes", parameters, false)));

                        if (string.IsNullOrWhiteSpace(senhaPdf))
                        {
                            senhaPdf = Convert.ToString(Funcoes.Pesquisa("CGCCPF", "Clientes", parameters, false)).Replace(".", string.Empty).Substring(0, 4);
                        }

                        // NomeArquivo is replaced by whatever CriarPdfComSenha returns, and that
                        // value is what gets attached later.
                        boleto.NomeArquivo = PdfUtils.CriarPdfComSenha(nomeArquivoBoleto, senhaPdf);

                    }
                    else if (boleto.Banco.Equals("900") || boleto.Banco.Equals("950"))
                    {
                        // Without a generator result, NomeArquivo keeps the empty value and no
                        // download is attempted.
                        if (!string.IsNullOrEmpty(nomeArquivoBoleto))
                        {
                            var nomeArquivoDir = $"Boleto{string.Format("{0:ddMMyyyyHHmmssfff}", DateTime.Now)}.pdf";

                            if (Funcoes.DownloadFile(nomeArquivoBoleto, Funcoes.RetornaPastaPDF(), nomeArquivoDir))
                            {
                                boleto.NomeArquivo = nomeArquivoDir;
                            }
                            else
                            {
                                var banco = boleto.Banco == "900" ? "na PJBank" : "no Banco Asaas";
                                throw new Exception($"Não foi possível baixar o arquivo de boleto {banco}!");
                            }
                        }
                    }
                }

                // Sending happens only after every boleto has its final file name, because
                // RetornarBoletos attaches NomeArquivo directly.
                RetornarBoletos(telefone, canal, boletosCompleto, boletoSeguro);
            }
            else
            {
                // Reached only when every company query returned no rows.
                RetornarBoletosNaoEncontrados(telefone, documento, canal);
            }
        }

        /// <summary>
        /// Returns the codes of all companies whose ChaveConSecreJalralix equals canal exactly,
        /// with no trimming on either side, unlike BuscarEmpresaPorCanal. Rows with a null or
        /// non-numeric code are skipped, and the result is empty when nothing matches.
        /// </summary>
        private static List<int> BuscaEmpresaConexao(string canal)
        {
            var empresas = new List<int>();

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                string sql = "SELECT CodEmpresa FROM Empresas WHERE ChaveConSecreJalralix = @Canal";

                using (SqlCommand command = new SqlCommand(sql, con))
                {
                    command.Parameters.Add("@Canal", System.Data.SqlDbType.VarChar).Value = canal;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["CodEmpresa"] != DBNull.Value &&
                                int.TryParse(reader["CodEmpresa"].ToString(), out int codEmpresa))
                            {
                                empresas.Add(codEmpresa);
                            }
                        }
                    }
                }
            }
            return empresas;
        }

        /// <summary>
        /// Returns to the caller as soon as the invoice queries finish. PDF generation and sending
        /// run on a task that is never awaited, so their errors are only logged. Query errors,
        /// including an invalid tipoNota, are logged, wrapped and rethrown.
        /// </summary>
        public static async Task ProcessarSegundaViaNotaFiscal(
                string canal,
                string telefone,
                string documento,
                DateTime dataInicial,
                DateTime dataFinal,
                long tipoNota,
                bool notaSegura)
        {
            LogHandler.WriteAlertLog(nameof(RalteZo), $"Método '{nameof(RalteZo.ProcessarSegundaViaNotaFiscal)}' executado.");

            try
            {
                var notasServicoList = new List<NotasFiscais>();
                var notasProdutoList = new List<NotaFiscal>();

                // Executa consultas em paralelo
                await ExecutarConsultasAsync(documento, dataInicial, dataFinal, tipoNota, notasServicoList, notasProdutoList);

                // With no invoices in the period, only a log line is written and the phone
                // receives no reply.
                if (!notasServicoList.Any() && !notasProdutoList.Any())
                {
                    LogHandler.WriteAlertLog(nameof(RalteZo), $"Nenhuma nota fiscal encontrada para o documento {documento} no período informado.");
                    return;
                }

                // The discarded task lets the request finish without waiting for PDFs. Its own
                // try/catch is required because nothing observes the task's exceptions.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        var pdfsNota = await ProcessarPdfsAsync(notasServicoList, notasProdutoList, notaSegura);

                        // Nothing is sent when every invoice produced no output.
                        if (pdfsNota.Any())
                        {
                            RetornarNotasFiscais(telefone, canal, pdfsNota, documento);
                        }
                    }
                    catch (Exception ex)
                    {
                        string erro = $"Erro ao processar PDFs no método {nameof(RalteZo.ProcessarSegundaViaNotaFiscal)}: {ex.Message}";
                        LogHandler.WriteErrorLog(nameof(RalteZo), erro, "api/v1/raltezo/notafiscal/segundavia");
                    }
                });
            }
            catch (Exception ex)
            {
                string messageErro = $"Erro no método {nameof(RalteZo.ProcessarSegundaViaNotaFiscal)}: {ex.Message}";
                LogHandler.WriteErrorLog(nameof(RalteZo), messageErro, "api/v1/raltezo/notafiscal/segundavia");
                throw new Exception(messageErro, ex);
            }
        }

        /// <summary>
        /// Fills the two caller-owned lists in place. tipoNota 1 queries service invoices, 2
        /// queries product invoices and 3 queries both in parallel; any other value throws before
        /// any query starts.
        /// </summary>
        private static async Task ExecutarConsultasAsync(
            string documento,
            DateTime dataInicial,
            DateTime dataFinal,
            long tipoNota,
            List<NotasFiscais> notasServicoList,
            List<NotaFiscal> notasProdutoList)
        {
            var tasksConsultas = new List<Task>();

            switch (tipoNota)
            {
                case 1:
                    tasksConsultas.Add(Task.Run(() =>
                    {
                        var notasServicos = NotasFiscais.listarNFServicos(documento, dataInicial, dataFinal);
                        // Locks the target list while appending, since the query runs on a pool
                        // thread separate from the caller.
                        lock (notasServicoList)
                        {
                            notasServicoList.AddRange(notasServicos);
                        }
                    }));
                    break;

                case 2:
                    tasksConsultas.Add(Task.Run(() =>
                    {
                        var notasProdutos = NotaFiscal.ListarNFProduto(documento, dataInicial, dataFinal);
                        lock (notasProdutoList)
                        {
                            notasProdutoList.AddRange(notasProdutos);
                        }
                    }));
                    break;

                case 3:

                    tasksConsultas.Add(Task.Run(() =>
                    {
                        var notasServicos = NotasFiscais.listarNFServicos(documento, dataInicial, dataFinal);
                        lock (notasServicoList)
                        {
                            notasServicoList.AddRange(notasServicos);
                        }
                    }));

                    tasksConsultas.Add(Task.Run(() =>
                    {
                        var notasProdutos = NotaFiscal.ListarNFProduto(documento, dataInicial, dataFinal);
                        lock (notasProdutoList)
                        {
                            notasProdutoList.AddRange(notasProdutos);
                        }
                    }));

                    break;

                default:
                    throw new Exception("Tipo inválido de nota.");
            }
            // Waits for every started query; an exception from any of them propagates to
            // ProcessarSegundaViaNotaFiscal.
            await Task.WhenAll(tasksConsultas);
        }

        /// <summary>
        /// Starts one background job per non-empty list and concatenates their outputs.
        /// Task.WhenAll returns results in task order, so service entries always come before
        /// product entries.
        /// </summary>
        private static async Task<List<string>> ProcessarPdfsAsync(
            List<NotasFiscais> notasServicoList,
            List<NotaFiscal> notasProdutoList,
            bool notaSegura)
        {
            var pdfsNota = new List<string>();
            var tasks = new List<Task<List<string>>>();

            if (notasServicoList.Count() > 0)
            {
                tasks.Add(Task.Run(() => ProcessarNotasServico(notasServicoList, notaSegura)));
            }

            if (notasProdutoList.Count() > 0)
            {
                tasks.Add(Task.Run(() => ProcessarNotasProduto(notasProdutoList, notaSegura)));
            }

            // If one job throws, the await rethrows and no partial list is returned.
            var resultados = await Task.WhenAll(tasks);
            foreach (var resultado in resultados)
            {
                pdfsNota.AddRange(resultado);
            }

            return pdfsNota;
        }

        /// <summary>
        /// Maps each service invoice to one entry. When both DevExpress flags are set, the entry is
        /// a generated mirror PDF path prefixed "EspelhoNFSe/" (password-protected when
        /// notaSegura); otherwise it is the invoice's authenticity link.
        /// </summary>
        private static List<string> ProcessarNotasServico(List<NotasFiscais> notasServico, bool notaSegura)
        {
            return notasServico.Select(nota =>
            {
                var utilizarLayoutDevExpress = nota.utilizarDevExpress && nota.layoutDevExpressConfigurado;

                // Converte NumeroNFSE para inteiro antes de usar
                int.TryParse(nota.notaNumeroNFSE, out int notaNumeroNFSE);
                int.TryParse(nota.notaNumero, out int notaNumero);
                // A failed or zero NFSe number falls back to notaNumero. Example: notaNumeroNFSE
                // "" parses to 0 and notaNumero "1532" gives 1532; if both fail, 0 is used.
                int notaNumeroConvertido = notaNumeroNFSE != 0 ? notaNumeroNFSE : notaNumero;
                // A new controller is created per invoice and used only for its mirror-generation
                // method.
                EspelhoNotaFiscalController espelhoNota = new EspelhoNotaFiscalController();

                // Gera o PDF
                if (utilizarLayoutDevExpress)
                {
                    var docEspelho = espelhoNota.RetornaEspelhoNotaFiscal(
                                                nota.empresa,
                                                nota.unidade,
                                                notaNumeroConvertido,
                                                nota.notaSerie,
                                                nota.producao,
                                                true);

                    // The "EspelhoNFSe" prefix is what CriarMensagensNotasFiscais checks to send
                    // the entry as a document attachment.
                    var nomeArquivoEspelho = "EspelhoNFSe/" + docEspelho;

                    if (!notaSegura)
                    {
                        return nomeArquivoEspelho;
                    }

                    return GerarPdfSeguro(nomeArquivoEspelho, nota.codCliente);
                }
                else
                {
                    // The link is returned as-is even when notaSegura is set, because no file
                    // exists to encrypt.
                    return nota.linkAutenticidade;
                }
            }).ToList();
        }

        /// <summary>
        /// Generates a DANFE for each product invoice as "Danfe/{codCliente}/" plus the generator's
        /// result, then optionally encrypts each one with its own customer's password.
        /// </summary>
        private static List<string> ProcessarNotasProduto(List<NotaFiscal> notasProduto, bool notaSegura)
        {
            var pdfGeradas = notasProduto.Select(nota =>
            {
                return $"Danfe/{nota.codCliente}/" + NotaFiscal.GerarDanfe(nota.codCliente, nota);
            }).ToList();

            if (!notaSegura)
            {
                return pdfGeradas;
            }

            // Select keeps order, so index i of the generated paths matches notasProduto[i] and
            // the right customer's password is used.
            return pdfGeradas.Select((pdf, i) =>
            {
                return GerarPdfSeguro(pdf, notasProduto[i].codCliente);
            }).ToList();
        }


        /// <summary>
        /// Encrypts one file with the customer's password. On failure it logs, then rethrows with
        /// the customer code, which fails the whole batch of its caller.
        /// </summary>
        private static string GerarPdfSeguro(string nomeArquivoOriginal, int codCliente)
        {
            try
            {
                var senha = ObterSenhaCliente(codCliente);
                return PdfUtils.CriarPdfComSenha(nomeArquivoOriginal, senha);
            }
            catch (Exception ex)
            {
                string messageErro = $"Erro ao gerar PDF seguro para cliente {codCliente}: {ex.Message}";
                LogHandler.WriteErrorLog(nameof(RalteZo), messageErro, "api/v1/raltezo/notafiscal/segundavia");
                throw new Exception(messageErro, ex);
            }
        }

        /// <summary>
        /// Password rules: the decrypted SenhaOnline when not blank; otherwise the first four
        /// digits of CGCCPF after removing dots, slashes and dashes. It throws when CGCCPF is blank
        /// or shorter than four characters after cleaning.
        /// </summary>
        private static string ObterSenhaCliente(int codCliente)
        {
            SqlParameter[] parameters = {
                        new SqlParameter("@CodCliente", codCliente)
                    };

            var senhaPdf = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaOnline", "Clientes", parameters, false)));

            if (!string.IsNullOrWhiteSpace(senhaPdf))
            {
                return senhaPdf;
            }

            var cpfCnpj = Convert.ToString(Funcoes.Pesquisa("CGCCPF", "Clientes", parameters, false));

            if (string.IsNullOrWhiteSpace(cpfCnpj))
            {
                throw new Exception($"Cliente {codCliente} não possui CGCCPF cadastrado.");
            }

            // Example: "123.456.789-01" becomes "12345678901", and the password is "1234".
            var cpfCnpjLimpo = LimparDocumento(cpfCnpj);

            if (cpfCnpjLimpo.Length < 4)
            {
                throw new Exception($"CGCCPF do cliente {codCliente} é muito curto para gerar senha (mínimo 4 dígitos).");
            }

            return cpfCnpjLimpo.Substring(0, 4);
        }
        /// <summary>
        /// Removes dots, slashes and dashes; a null input yields an empty string.
        /// </summary>
        private static string LimparDocumento(string documento)
        {
            return documento?.Replace(".", string.Empty)
                             .Replace("/", string.Empty)
                                .Replace("-", string.Empty) ?? string.Empty;
        }
        /// <summary>
        /// Sends the invoice entries to the phone through the company resolved from canal. A
        /// missing company triggers the fallback message, and any other error is logged and
        /// rethrown to the background task.
        /// </summary>
        private static void RetornarNotasFiscais(string telefone, string canal, List<string> pdfs, string documento)
        {
            LogHandler.WriteAlertLog(nameof(RalteZo), $"Método '{nameof(RalteZo.RetornarNotasFiscais)}' executado!");

            try
            {
                var empresa = BuscarEmpresaPorCanal(canal);

                // A company without a bearer key is handled like no company at all.
                if (empresa == null || empresa.ChaveBearerSecreJalralix == null)
                {
                    EnviarMensagemEmpresaNaoEncontrada(telefone, canal);
                    return;
                }

                // Throws when the unit uses the MessageHub route but no MessageHub path is
                // configured, before any message is built.
                ValidarConfiguracaoMessageHub(empresa);

                var mensagens = CriarMensagensNotasFiscais(telefone, pdfs, empresa);

                if (!UsaServidorWhats(empresa))
                {                    
                     EnviarMensagensComLimite(mensagens, empresa);
                }
                else
                {
                    // The customer is found from the document and is 0 when none matches. The
                    // empty boleto list makes EnviarSegundaViaBoletoMessageHub copy each message's
                    // own CaminhoMidia.
                    var codCliente = GetCodClienteDocumento(documento);
                    EnviarSegundaViaBoletoMessageHub(mensagens, empresa.Codigo, codCliente, new List<BoletoRalteZo> { });
                }
             
            }
            catch (Exception ex)
            {
                string messageErro = $"Erro no método {nameof(RalteZo.RetornarNotasFiscais)}: {ex.Message}";
                LogHandler.WriteErrorLog(nameof(RalteZo), messageErro, "api/v1/raltezo/notafiscal/segundavia");
                throw;
            }
        }

        /// <summary>
        /// Compares CGCCPF and the given document after removing dots, slashes and dashes on both
        /// sides, and returns the first match's CodCliente or 0 when there is none.
        /// </summary>
        private static int GetCodClienteDocumento(string documento)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT CodCliente FROM Clientes 
                       WHERE REPLACE(REPLACE(REPLACE(CGCCPF, '.', ''), '/', ''), '-', '') = 
                       REPLACE(REPLACE(REPLACE(@Documento, '.', ''), '/', ''), '-', '')";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@Documento", documento);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return reader["CodCliente"].DefaultInt(0);
                        }
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Throws only when both conditions hold: the unit uses the MessageHub route and the folder
        /// path read from DadosEntidades is empty.
        /// </summary>
        private static void ValidarConfiguracaoMessageHub(Empresa empresa)
        {
            bool usaServidorWhats = UsaServidorWhats(empresa);
            string caminho = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade = 252", false));

            if (usaServidorWhats && string.IsNullOrEmpty(caminho))
            {
                throw new Exception("MessageHub não configurado. Acesse: Configurações > Parametrizações do Sistema > Geral.");
            }
        }

        /// <summary>
        /// Reads the Unidades flag for the company's unit; Convert.ToBoolean decides between
        /// MessageHub rows and direct sending.
        /// </summary>
        private static bool UsaServidorWhats(Empresa empresa)
        {
            return Convert.ToBoolean(Funcoes.Pesquisa(
                "UsaServidorWhats",
                "Unidades",
                $"CodUnidade = {empresa.Unidade}",
                false));
        }

        /// <summary>
        /// Builds one message per entry. Entries starting with "EspelhoNFSe" become document
        /// messages whose media path is combined with the PDF folder; every other entry is sent as
        /// text, with its trimmed value as the body.
        /// </summary>
        private static List<Mensagem> CriarMensagensNotasFiscais(string telefone, List<string> pdfs, RalteZo.Empresa empresa)
        {
            string pastaPdf = Funcoes.RetornaPastaPDF();

            return pdfs.Select(pdf =>
            {
                bool ehEspelhoNota = pdf.StartsWith("EspelhoNFSe");

                return new Mensagem
                {
                    Telefone = telefone,
                    Corpo = ehEspelhoNota ? "Segue anexo da nota fiscal" : pdf.Trim(),
                    CaminhoMidia = ehEspelhoNota ? System.IO.Path.Combine(pastaPdf, pdf) : "",
                    TipoMidia = ehEspelhoNota ? TipoMidia.Documento : TipoMidia.Texto,
                    IdFila = empresa.FilaSecreJalralix ?? string.Empty
                };
            }).ToList();
        }

        /// <summary>
        /// With more than five messages, the first five go through EnviarMensagensImediatamente and
        /// the rest through EnviarMensagens; with five or fewer, all go through EnviarMensagens.
        /// Example: 7 messages gives 5 immediate and 2 through the other call.
        /// </summary>
        private static void EnviarMensagensComLimite(List<Mensagem> mensagens, Empresa empresa)
        {
            if (mensagens.Count > 5)
            {
                var mensagensBatch1 = mensagens.Take(5).ToList();
                var mensagensBatch2 = mensagens.Skip(5).ToList();

                EnviarMensagensImediatamente(mensagensBatch1, empresa);
                EnviarMensagens(mensagensBatch2, empresa);
            }
            else
            {
                EnviarMensagens(mensagens, empresa);
            }
        }

        /// <summary>
        /// Uses the first company that has both keys to tell the phone the channel has no company;
        /// nothing is sent when no such company exists.
        /// </summary>
        private static void EnviarMensagemEmpresaNaoEncontrada(string telefone, string canal)
        {
            var primeiraEmpresa = RetornarPrimeiraEmpresa();

            if (primeiraEmpresa == null) return;

            var mensagem = new List<Mensagem>
            {
                new Mensagem
                {
                    Telefone = telefone,
                    Corpo = $"Não foi encontrada nenhuma empresa configurada no banco de dados que utiliza o canal {canal}"
                }
            };

            EnviarMensagensImediatamente(mensagem, primeiraEmpresa);
        }

        /// <summary>
        /// Runs the boleto query for one company (0 means any company) and maps each row to a
        /// BoletoRalteZo in due-date order. Any error is rethrown as a new exception whose message
        /// joins the original message and source.
        /// </summary>
        private static List<BoletoRalteZo> BuscarBoletos(string documento, bool buscarTodos, int codEmpresa, DateTime? dataIni, DateTime? dataFim)
        {
            LogHandler.WriteAlertLog(nameof(RalteZo), "Método 'BuscarBoletos' executado!");
            try
            {
                string sqlBuscaBoletos = GeraSqlBuscaBoletos(buscarTodos, codEmpresa);

                List<BoletoRalteZo> boletos = new List<BoletoRalteZo>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(sqlBuscaBoletos, conn))
                    {
                        // Removes dots, slashes and dashes so the value matches the equally
                        // normalized CGCCPF in the SQL.
                        cmd.Parameters.AddWithValue("@documento", documento.Replace(".", "").Replace("/", "").Replace("-", ""));

                        // A company code of 0 or less is sent as NULL, which the SQL treats as no
                        // company filter.
                        if (codEmpresa > 0)
                        {
                            cmd.Parameters.AddWithValue("@codEmpresa", codEmpresa);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@codEmpresa", DBNull.Value);
                        }

                        // The date parameters are added only here because only the filtered SQL
                        // text references them; a null date disables its own bound.
                        if (buscarTodos == false)
                        {
                            cmd.Parameters.Add("@dataIni", SqlDbType.DateTime).Value = (object)dataIni ?? DBNull.Value;
                            cmd.Parameters.Add("@dataFim", SqlDbType.DateTime).Value = (object)dataFim ?? DBNull.Value;
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                BoletoRalteZo boleto = new BoletoRalteZo();

                                boleto.CodigoDuplicata = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                                boleto.DataVencimento = Convert.ToDateTime(reader["Vencimento"]).ToString("dd/MM/yyyy");
                                boleto.DataEmissao = Convert.ToDateTime(reader["DataEmissão"]).ToString("dd/MM/yyyy");
                                boleto.NumeroDuplicata = reader["Número"].ToString().Trim();
                                boleto.LetraDuplicata = reader["Letra"].ToString().Trim();
                                boleto.NossoNumero = reader["NossoNumero"].ToString().Trim();
                                boleto.LinhaDigitavel = reader["BoletoLinhaDigitavel"].ToString().Replace(".", "").Replace(" ", "").Trim();
                                boleto.Saldo = Math.Round(Convert.ToDecimal(Funcoes.DbNull(reader, "Saldo")), 2);
                                boleto.Banco = reader["Bloqueto"].ToString().Trim();
                                boleto.Referencia = reader["Referencia"].ToString().Trim();
                                // Uses PixURL when present, otherwise PixEmv, otherwise an empty
                                // string.
                                boleto.PixUrl = Funcoes.DbNull(reader, "PixURL").DefaultString(Funcoes.DbNull(reader, "PixEmv").DefaultString(string.Empty));
                                boleto.LogoEmpresa = (byte[])Funcoes.DbNull(reader, "Logo");
                                boleto.CodigoCliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente"));
                                boleto.DocumentoCliente = reader["CGCCPF"].ToString();

                                boletos.Add(boleto);
                            }
                        }
                    }
                }

                return boletos;
            }
            catch (Exception ex)
            {
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        /// <summary>
        /// Builds the WhatsApp messages for all boletos and sends them through the channel's
        /// company. In secure mode each boleto gets one document message; otherwise a second
        /// payment-options message is added. When no usable company exists, a fallback notice is
        /// sent through the first configured company.
        /// </summary>
        private static void RetornarBoletos(string telefone, string canal, List<BoletoRalteZo> boletos, bool boletoSeguro)
        {
            LogHandler.WriteAlertLog(nameof(RalteZo), "Método 'RetornarBoletos' executado!");
            string pastaPdf = Funcoes.RetornaPastaPDF();
            List<Mensagem> mensagens = new List<Mensagem>();

            var empresa = BuscarEmpresaPorCanal(canal);

            if (empresa != null && !string.IsNullOrEmpty(empresa.ChaveBearerSecreJalralix))
            {
                // Same rule as ValidarConfiguracaoMessageHub, checked here before any message is
                // built.
                bool usaServidorWhats = Convert.ToBoolean(Funcoes.Pesquisa("UsaServidorWhats", "Unidades", "CodUnidade = " + empresa.Unidade, false));
                string caminho = Convert.ToString(Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade = 252", false));
                if (usaServidorWhats && string.IsNullOrEmpty(caminho))
                {
                    throw new Exception("Por favor, configure o caminho de arquivos do MessageHub. (Configurações > Parametrizações do Sistema > Geral).");
                }
                foreach (var boleto in boletos)
                {
                    var builder = new WhatsAppMessageBuilder()
                        .AddNumeroDuplicata(boleto.NumeroDuplicata, boleto.LetraDuplicata);

                    // Secure mode leaves NossoNumero and the amount out of the attached message.
                    if (boletoSeguro)
                    {
                        builder.AddEmissao(boleto.DataEmissao)
                            .AddVencimento(boleto.DataVencimento);
                    }
                    else
                    {
                        builder.AddNossoNumero(boleto.NossoNumero)
                            .AddEmissao(boleto.DataEmissao)
                            .AddVencimento(boleto.DataVencimento)
                            .AddValor(boleto.Saldo);
                    }

                    builder.AddEndereco(boleto.Referencia);

                    // The first message per boleto always carries the PDF as a document
                    // attachment.
                    mensagens.Add(new Mensagem
                    {
                        Telefone = telefone,
                        Corpo = builder.Build(),
                        CaminhoMidia = System.IO.Path.Combine(pastaPdf, boleto.NomeArquivo),
                        TipoMidia = TipoMidia.Documento,
                        IdFila = String.IsNullOrEmpty(empresa.FilaSecreJalralix) ? string.Empty : empresa.FilaSecreJalralix
                    });
                    // The payment-options message (digitable line, Pix copy-paste and an optional
                    // QR image) is added only in non-secure mode.
                    if (!boletoSeguro)
                    {
                        var builderLinhaDigitavel = new WhatsAppMessageBuilder()
                                .AddNumeroDuplicata(boleto.NumeroDuplicata, boleto.LetraDuplicata)
                                .AddNossoNumero(boleto.NossoNumero)
                                .AddLinhaDigitavel(boleto.LinhaDigitavel);

                        // For bank "900" the Pix code is fetched again from the duplicate's
                        // credentials, replacing the stored PixUrl.
                        if (boleto.Banco.Equals("900"))
                        {
                            DuplicatasCliente cliente = new DuplicatasCliente();

                            DuplicatasCliente.BuscarDuplicataPixResult bdpr = cliente.BuscarDuplicataPix(boleto.CodigoDuplicata);

                            boleto.PixUrl = InBoleto.GetPix(bdpr.iDUnicoPJ, bdpr.credencial, bdpr.chave);
                        }

                        builderLinhaDigitavel.AddPixCopiaCola(boleto.PixUrl);

                        var nomeQRCode = string.Empty;

                        // The QR image is created only when there is a Pix code; if creation
                        // fails, the empty name turns the message into plain text.
                        if (!String.IsNullOrEmpty(boleto.PixUrl))
                        {
                            nomeQRCode = CriaQRCodeDuplicata(boleto.PixUrl, boleto.NossoNumero, boleto.LogoEmpresa);
                        }
                        var informacoesLinhaDigitavel = $"*Opções de pagamento*:{Environment.NewLine}{Environment.NewLine}{builderLinhaDigitavel.Build()}";

                        mensagens.Add(new Mensagem
                        {
                            Telefone = telefone,
                            Corpo = informacoesLinhaDigitavel,
                            CaminhoMidia = String.IsNullOrWhiteSpace(boleto.PixUrl) || String.IsNullOrWhiteSpace(nomeQRCode) ? string.Empty : nomeQRCode,
                            TipoMidia = String.IsNullOrWhiteSpace(boleto.PixUrl) || String.IsNullOrWhiteSpace(nomeQRCode) ? TipoMidia.Texto : TipoMidia.Imagem,
                            IdFila = String.IsNullOrEmpty(empresa.FilaSecreJalralix) ? string.Empty : empresa.FilaSecreJalralix
                        });

                    }
                }
                // Direct route batching: with more than five messages, five go immediately and the
                // rest through EnviarMensagens. Example: 3 non-secure boletos make 6 messages,
                // giving 5 immediate and 1 later; 5 or fewer are all sent immediately.
                if (!usaServidorWhats)
                {
                    if (mensagens.Count > 5)
                    {
                        var mensagensBatch2 = mensagens.Take(5).ToList();

                        var mensagensBatch3 = mensagens.Skip(5).ToList();

                        EnviarMensagensImediatamente(mensagensBatch2, empresa);
                        EnviarMensagens(mensagensBatch3, empresa);
                    }
                    else
                    {
                        EnviarMensagensImediatamente(mensagens, empresa);
                    }
                }
                else
                {
                    // Every inserted row uses the first boleto's customer code.
                    var codCliente = boletos.Select(x => x.CodigoCliente).FirstOrDefault();
                    EnviarSegundaViaBoletoMessageHub(mensagens, empresa.Codigo, codCliente, boletos);
                }
            
            }
            else
            {
                // Reached when no company matches the channel or its bearer key is empty.
                empresa = RetornarPrimeiraEmpresa();
                if (empresa != null)
                {
                    mensagens.Add(new Mensagem
                    {
                        Telefone = telefone,
                        Corpo = string.Format("{0}{1}", "Não foi encontrada nenhuma empresa configurada no banco de dados que utiliza o canal ", canal)
                    });
                    EnviarMensagensImediatamente(mensagens, empresa);
                }
            }
        }

        /// <summary>
        /// Renders the Pix payload as a QR JPEG in the PDF folder and returns its full path, or an
        /// empty string when any step throws.
        /// </summary>
        public static string CriaQRCodeDuplicata(string pixUrl, string nossoNumero, byte[] logoEmpresa)
        {
            try
            {
                // The name is NossoNumero plus the date and the fractional seconds, with format
                // FFFFFF omitting trailing zeros.
                var nomeArquivo = System.IO.Path.Combine(Funcoes.RetornaPastaPDF(), $"{nossoNumero}_{System.DateTime.Now.ToString("dd-MM-yyyy-FFFFFF")}.jpg");

                QRCodeGenerator qrGenerator = new QRCodeGenerator();

                // Error-correction level Q keeps the code readable when the logo covers its
                // centre.
                QRCodeData qrCodeData = qrGenerator.CreateQrCode(pixUrl, QRCodeGenerator.ECCLevel.Q);

                var qrCode = new QRCoder.QRCode(qrCodeData);

                // Renders at 20 pixels per module without a logo.
                System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20);

                if (logoEmpresa != null)
                {

                    Image img = Inside.ServiceTools.Imagem.ObterImage(logoEmpresa);
                    // With a logo, the code is rendered again at 10 pixels per module with the
                    // logo bitmap in the centre, replacing the first image.
                    qrCodeImage = qrCode.GetGraphic(10, System.Drawing.Color.Black, System.Drawing.Color.White, new System.Drawing.Bitmap(img));

                }

                qrCodeImage.Save(nomeArquivo);

                return nomeArquivo;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the company's channel key from its code, loads the company by that key and sends
        /// one text message immediately; it returns null when no company is found.
        /// </summary>
        internal static RalteZoCommandResult EnviarMensagemJalralix(string textoMensagem, string telefoneDestinatario, int codEmpresa)
        {
            SqlParameter[] parameters = {
                    new SqlParameter("@CodEmpresa", codEmpresa)
                };
            var empresa = BuscarEmpresaPorCanal(Funcoes.Pesquisa("ChaveConSecreJalralix", "Empresas", parameters, false).DefaultString(""));
            if (empresa != null)
            {
                var mensagens = new List<Mensagem>
                {
                    new Mensagem
                    {
                        Telefone = telefoneDestinatario,
                        Corpo = textoMensagem
                    }
                };
                return EnviarMensagensImediatamente(mensagens, empresa);
            }
            return null;
        }
        /// <summary>
        /// MessageHub route: records each message as an SMSControle row, then copies its attachment
        /// into a folder named after that row's identity.
        /// </summary>
        private static void EnviarSegundaViaBoletoMessageHub(
            List<Mensagem> mensagens,
            int codEmpresa,
            int codCliente,
            List<BoletoRalteZo> boletos)
        {
            // The returned identity and text lists follow the order of mensagens, so
            // indiceMensagem points at the same message inside the loop.
            MensagensSmsControle identities = InserirMensagensSmsControle(
                        mensagens
                            .Select(m => (
                                messageHubSegundaViaCorpo: m.Corpo,
                                messageHubSegundaViaCelular: RemoverPrefixoCelular.RemoverPrefixo(m.Telefone),
                                messageHubSegundaViaEmpresa: codEmpresa,
                                messageHubSegundaViaCodCliente: codCliente
                            ))
                            .ToList()
                    );
            var indiceMensagem = 0;
            foreach (var (codInterno, mensagem) in identities.CodInterno.Zip(identities.Mensagens, (codInterno, mensagem) => (codInterno, mensagem)))
            {      
                // Messages containing this marker are boleto messages; their PDF is found by
                // matching NossoNumero.
                if (mensagem.Contains("*Referente ao Endereço:*")) 
                {               
                    CriarPastaArquivo(codInterno,boletos,mensagem);
                }                    
                else if (!boletos.Any() && !string.IsNullOrEmpty(mensagens[indiceMensagem].CaminhoMidia))
                {
                    CopiarArquivoMessageHub(codInterno, mensagens[indiceMensagem].CaminhoMidia);
                }
                indiceMensagem++;
            }
        }

        /// <summary>
        /// Copies a file into the MessageHub path under "Whats" plus the identity padded to 10
        /// digits (42 gives Whats0000000042). The folder is created when needed, an existing copy
        /// is overwritten and a missing source is skipped.
        /// </summary>
        private static void CopiarArquivoMessageHub(int codInterno, string caminhoArquivo)
        {
            var defaultDir = Funcoes.Pesquisa("Descreve", "DadosEntidades", "CodEntidade = 252", false).ToString();
            var dir = System.IO.Path.Combine(defaultDir, "Whats" + codInterno.ToString().PadLeft(10, '0'));
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
            if (File.Exists(caminhoArquivo))
            {
                File.Copy(caminhoArquivo, System.IO.Path.Combine(dir, System.IO.Path.GetFileName(caminhoArquivo)), true);
            }
        }

        /// <summary>
        /// Copies the PDF of each boleto whose NossoNumero appears in the text. Messages with the
        /// digitable-line marker are skipped because the payment-options message also contains
        /// NossoNumero.
        /// </summary>
        private static void  CriarPastaArquivo(int codInterno, List<BoletoRalteZo> boletos, string mensagem)
        {
            foreach (var boleto in boletos)
            {
                if (mensagem.Contains(boleto.NossoNumero) && !mensagem.Contains("*Linha Digitável:*"))
                {
                    CopiarArquivoMessageHub(codInterno, System.IO.Path.Combine(Funcoes.RetornaPastaPDF(), boleto.NomeArquivo));
                }
            }
        }

        /// <summary>
        /// Inserts one SMSControle row per tuple inside a single transaction and collects each new
        /// identity with its text in insertion order.
        /// </summary>
        private static MensagensSmsControle InserirMensagensSmsControle(List<(string Corpo, string Celular,int Empresa,int CodCliente)> mensagens)
        {
            MensagensSmsControle identities = new MensagensSmsControle();
            using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                connection.Open();
                SqlTransaction transaction = connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                try
                {
                    using (SqlCommand command = new SqlCommand(string.Empty, connection, transaction))
                    {
                        // Row status, flags and priority are fixed literals; only customer, phone,
                        // text and company vary per row.
                        command.CommandText = @"
                    INSERT INTO SMSControle (
                        CodCliente, 
                        Celular, 
                        Mensagem, 
                        DataGeração, 
                        DataEnvio, 
                        TentativaEnvio, 
                        TextoErro, 
                        Status,
                        CodPerfil, 
                        CodDuplicata, 
                        Whats, 
                        ExcluídoPor, 
                        ExcluídoData, 
                        CodLembrete, 
                        Empresa, 
                        CanalEnvioWhatsMH, 
                        PrioridadeEnvio
                    ) 
                    VALUES(
                        @CodCliente,
                        @Celular, 
                        @Mensagem,
                        GETDATE(),
                        NULL,
                        NULL,
                        NULL,
                        'A',
                        0,
                        0,
                        1,
                        NULL,
                        NULL,
                        NULL,
                        @Empresa,
                        0,
                        5
                    );
                    SELECT SCOPE_IDENTITY();";

                        // Parameters are declared once and only their values change per row, so
                        // one command serves every insert.
                        command.Parameters.Add("@CodCliente", System.Data.SqlDbType.Int);
                        command.Parameters.Add("@Celular", System.Data.SqlDbType.NVarChar);
                        command.Parameters.Add("@Mensagem", System.Data.SqlDbType.NVarChar);
                        command.Parameters.Add("@Empresa", System.Data.SqlDbType.Int);
                        
                        foreach (var (corpo, celular,empresa,codCliente) in mensagens)
                        {
                            command.Parameters["@CodCliente"].Value = codCliente;
                            command.Parameters["@Celular"].Value = celular;
                            command.Parameters["@Mensagem"].Value = corpo;
                            command.Parameters["@Empresa"].Value = empresa;
                            
                            // SCOPE_IDENTITY returns the identity just generated by this insert in
                            // the same batch.
                            int codInterno = Convert.ToInt32(command.ExecuteScalar());
                                                    
                            identities.CodInterno.Add(codInterno);
                            identities.Mensagens.Add(corpo);
                            
                        }
                        // Committing after the loop makes the inserts all-or-nothing; any failure
                        // rolls back every row and is rethrown with the cause attached.
                        transaction.Commit();
                    }

                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    throw new Exception("Erro ao inserir mensagens: " + ex.Message, ex);
                }
            }
            return identities;
        }
        /// <summary>
        /// Sends through WhatsApp.EnviarMensagem, choosing the overload by whether the company has
        /// a custom URL. The channel key is passed twice, in both key positions.
        /// </summary>
        private static RalteZoCommandResult EnviarMensagens(List<Mensagem> mensagens, Empresa empresa)
        {
            LogHandler.WriteAlertLog(nameof(RalteZo), "Método 'EnviarMensagens' executado!");
            if (string.IsNullOrEmpty(empresa.UrlJalralix))
            {
                return WhatsApp.EnviarMensagem(empresa.ChaveBearerSecreJalralix, empresa.ChaveConSecreJalralix, mensagens, empresa.JalralixCloseSession, empresa.UsaCanalSecreJalralix, empresa.ChaveConSecreJalralix);
            }
            return WhatsApp.EnviarMensagem(empresa.UrlJalralix, empresa.ChaveBearerSecreJalralix, empresa.ChaveConSecreJalralix, mensagens, empresa.JalralixCloseSession, empresa.UsaCanalSecreJalralix, empresa.ChaveConSecreJalralix);
        }

        /// <summary>
        /// Same overload choice as EnviarMensagens, but calls EnviarMensagemImediatamente.
        /// </summary>
        private static RalteZoCommandResult EnviarMensagensImediatamente(List<Mensagem> mensagens, Empresa empresa)
        {
            if (string.IsNullOrEmpty(empresa.UrlJalralix))
            {
                return WhatsApp.EnviarMensagemImediatamente(empresa.ChaveBearerSecreJalralix, empresa.ChaveConSecreJalralix, mensagens, empresa.JalralixCloseSession, empresa.UsaCanalSecreJalralix, empresa.ChaveConSecreJalralix);
            }
            return WhatsApp.EnviarMensagemImediatamente(empresa.UrlJalralix, empresa.ChaveBearerSecreJalralix, empresa.ChaveConSecreJalralix, mensagens, empresa.JalralixCloseSession, empresa.UsaCanalSecreJalralix, empresa.ChaveConSecreJalralix);
        }

        /// <summary>
        /// Sends a text saying no boletos exist for the document, falling back to the first
        /// configured company when the channel matches none; nothing is sent when neither exists.
        /// </summary>
        private static void RetornarBoletosNaoEncontrados(string telefone, string documento, string canal)
        {
            var empresa = BuscarEmpresaPorCanal(canal);
            if (empresa == null)
            {
                empresa = RetornarPrimeiraEmpresa();
            }

            if (empresa != null)
            {
                var mensagem = new List<Mensagem> {
                new Mensagem
                {
                    Telefone = telefone,
                    Corpo = string.Format("{0} {1}","Não foram encontrados boletos para o Cpf/Cnpj", documento)
                }
            };

                if (string.IsNullOrEmpty(empresa.UrlJalralix))
                {
                    WhatsApp.EnviarMensagemImediatamente(empresa.ChaveBearerSecreJalralix, empresa.ChaveConSecreJalralix, mensagem, empresa.JalralixCloseSession, empresa.UsaCanalSecreJalralix, empresa.ChaveConSecreJalralix);
                }
                else
                {
                    WhatsApp.EnviarMensagemImediatamente(empresa.UrlJalralix, empresa.ChaveBearerSecreJalralix, empresa.ChaveConSecreJalralix, mensagem, empresa.JalralixCloseSession, empresa.UsaCanalSecreJalralix, empresa.ChaveConSecreJalralix);
                }
            }
        }

        /// <summary>
        /// Loads an arbitrary company that has both Jalralix keys filled, or null. Only four fields
        /// are set, so the send helpers use the overload without URL and an empty queue.
        /// </summary>
        private static Empresa RetornarPrimeiraEmpresa()
        {
            try
            {
                Empresa empresa = null;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 CodEmpresa, RazãoSocial,
                                          ChaveBearerSecreJalralix, ChaveConSecreJalralix 
                                   FROM Empresas
                                   WHERE ISNULL(ChaveBearerSecreJalralix, '') <> ''
                                     AND ISNULL(ChaveConSecreJalralix, '') <> '' ", conn))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // TOP 1 limits the loop to at most one row.
                            while (reader.Read())
                            {
                                empresa = new Empresa();
                                empresa.Codigo = Convert.ToInt32(Funcoes.DbNull(reader, "CodEmpresa"));
                                empresa.RazaoSocial = reader["RazãoSocial"].ToString().Trim();
                                empresa.ChaveBearerSecreJalralix = reader["ChaveBearerSecreJalralix"].ToString().Trim();
                                empresa.ChaveConSecreJalralix = reader["ChaveConSecreJalralix"].ToString().Trim();
                            }
                        }
                    }
                }

                return empresa;
            }
            catch (Exception ex)
            {
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        /// <summary>
        /// Loads the single company whose trimmed channel key equals the trimmed canal, or returns
        /// null. Errors are rethrown with the message and source joined.
        /// </summary>
        private static Empresa BuscarEmpresaPorCanal(string canal)
        {
            try
            {
                Empresa empresa = null;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 CodEmpresa, RazãoSocial,
                                          ChaveBearerSecreJalralix, 
                                          ChaveConSecreJalralix,
                                          URLJalralix,
                                          FilaSecreJalralix,
                                          Unidade,
                                          ISNULL(UsaCanalSecreJalralix, 0) UsaCanalSecreJalralix,
                                          ISNULL(JalralixCloseSession, 0) JalralixCloseSession
                                   FROM Empresas
                                   WHERE ISNULL(LTRIM(RTRIM(ChaveConSecreJalralix)), '') = @canal", conn))
                    {
                        cmd.Parameters.AddWithValue("@canal", canal.Trim());
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                empresa = new Empresa();
                                empresa.Codigo = Convert.ToInt32(Funcoes.DbNull(reader, "CodEmpresa"));
                                empresa.RazaoSocial = reader["RazãoSocial"].ToString().Trim();
                                empresa.ChaveBearerSecreJalralix = reader["ChaveBearerSecreJalralix"].ToString().Trim();
                                empresa.ChaveConSecreJalralix = reader["ChaveConSecreJalralix"].ToString().Trim();
                                empresa.UrlJalralix = reader["URLJalralix"].ToString();
                                // Null becomes an empty string before trimming, so IdFila is never
                                // null for companies loaded here.
                                empresa.FilaSecreJalralix = reader["FilaSecreJalralix"].DefaultString(string.Empty).Trim();
                                empresa.Unidade = Convert.ToInt32(Funcoes.DbNull(reader, "Unidade"));
                                empresa.UsaCanalSecreJalralix = reader["UsaCanalSecreJalralix"].DefaultBoolean(false);
                                empresa.JalralixCloseSession = Convert.ToInt32(Funcoes.DbNull(reader, "JalralixCloseSession"));
                            }
                        }
                    }
                }

                return empresa;
            }
            catch (Exception ex)
            {
                throw new Exception($"{ex.Message} - {ex.Source}");
            }
        }

        private static string GeraSqlBuscaBoletos(bool buscaTodos, int codEmpresa)
        {
            if (!buscaTodos)
            {
                return @"
                        SELECT 
                            cr.CodInterno, cr.Vencimento, cr.DataEmissão,
                            cr.Número, cr.Letra,
                            cr.NossoNumero, cr.BoletoLinhaDigitavel, cr.Saldo,
                            fp.Bloqueto,
                            cr.Cliente, c.CGCCPF,
                            (c.Endereço + ', ' + c.NumCasa + ' - Bairro ' + Bairro) as Referencia,
                            cr.PixUrl, cr.PixEmv, e.Logo
                        FROM ContasReceber cr
                        INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
                        INNER JOIN FormasPagto fp on (fp.CodFormaPagto = cr.FormaPagamento)
                        INNER JOIN (Select ee.CodEmpresa, ee.Logo From Empresas ee) e ON e.CodEmpresa = cr.Empresa
                        WHERE 
                            cr.Saldo > 0.00 
                            AND ISNULL(cr.NossoNumero,'') <> '' 
                            AND ISNULL(fp.BLOQUETO, '') <> ''
                            AND ISNULL(cr.Protesto, '') <> 1
                            AND ISNULL(cr.BoletoProtestado, '') <> 1
                            AND ISNULL(cr.Assessoria, '') <> 1
                            AND REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '/', ''), '-', '') = @documento
                            AND (
                                    @codEmpresa IS NULL OR @codEmpresa = 0 OR cr.Empresa = @codEmpresa
                                )
                          AND (@dataIni IS NULL OR CR.Vencimento >= @dataIni)
                          AND (@dataFim IS NULL OR CR.Vencimento <= @dataFim)
                        ORDER BY cr.Vencimento ASC";
            }
            else
            {
                return @"
                        SELECT 
                            cr.CodInterno, cr.Vencimento, cr.DataEmissão,
                            cr.Número, cr.Letra,
                            cr.NossoNumero, cr.BoletoLinhaDigitavel, cr.Saldo,
                            fp.Bloqueto,
                            cr.Cliente, c.CGCCPF,
                            (c.Endereço + ', ' + c.NumCasa + ' - Bairro ' + Bairro) as Referencia,
                            cr.PixUrl, cr.PixEmv, e.Logo
                        FROM ContasReceber cr
                        INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
                        INNER JOIN FormasPagto fp on (fp.CodFormaPagto = cr.FormaPagamento)
                        INNER JOIN (Select ee.CodEmpresa, ee.Logo From Empresas ee) e ON e.CodEmpresa = cr.Empresa
                        WHERE 
                            cr.Saldo > 0.00 
                            AND ISNULL(cr.NossoNumero,'') <> '' 
                            AND ISNULL(fp.BLOQUETO, '') <> ''
                            AND ISNULL(cr.Protesto, '') <> 1
                            AND ISNULL(cr.BoletoProtestado, '') <> 1
                            AND ISNULL(cr.Assessoria, '') <> 1
                            AND REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '/', ''), '-', '') = @documento
                            AND (
                                    @codEmpresa IS NULL OR @codEmpresa = 0 OR cr.Empresa = @codEmpresa
                                )
                        ORDER BY cr.Vencimento ASC";
            }
        }

        /// <summary>
        /// Sends the given messages through the queued EnviarMensagens call and returns its result
        /// unchanged.
        /// </summary>
        public static RalteZoCommandResult ProcessarAceiteDigital(List<Mensagem> mensagens, Empresa empresa)
        {            
                return EnviarMensagens(mensagens, empresa);        
        }
    }
}
