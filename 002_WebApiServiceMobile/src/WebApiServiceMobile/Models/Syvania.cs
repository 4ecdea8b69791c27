/*
 * Sends boleto second copies and related notices to a phone number through the BrariFen.Syvania
 * client, using per-unit messaging settings read from SQL Server. ProcessarSegundaViaBoleto and
 * ProcessarSegundaViaBoletoPdf both start with BuscaBoletos, which loads the open boletos for a
 * CPF/CNPJ. An empty list routes to RetornarBoletosNaoEncontrados; otherwise RetornaBoletosSyvania
 * sends each boleto as text or, once PDFs have been produced into the PDF folder, as text plus
 * media. Each send branches on SyvaniaVersion: 3 uses an API key directly, and 4 first fetches a
 * token, then sends free text or, when SyvaniaEnviaTemplate is set, a named template whose
 * variables come from the TemplateSyvania tables and are mapped to boleto, client or service-order
 * values. EnviarMensagemSyvania applies the same branching to a free-form service-order message,
 * and each query method here opens its own connection.
 */
using BrariFen.Commands.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Has no fields of its own; every method is static and works only from its arguments and the
    /// database.
    /// </summary>
    public class Syvania
    {
        /// <summary>
        /// Text variant: returns the result of the last boleto send that produced one, or the
        /// not-found notice when no boleto matches. The date filter goes straight to BuscaBoletos,
        /// so null means every open boleto regardless of due date.
        /// </summary>
        public static SyvaniaCommandResult ProcessarSegundaViaBoleto(string telefone, string documento, DateTime? data)
        {
            var boletos = BuscaBoletos(documento, data);

            if (!boletos.Any())
            {
                return RetornarBoletosNaoEncontrados(telefone, documento);
            }

            return RetornaBoletosSyvania(telefone, boletos);
        }

        /// <summary>
        /// PDF variant: for each boleto it first produces a file with
        /// Boleto.GerarBoletoBancarioComDados and stores its name in NomeArquivo. It then hands the
        /// list to RetornaBoletosSyvania with enviarPdf true, so each file is sent as media after
        /// the summary text. Boletos left with an empty NomeArquivo are skipped there, and the rest
        /// of the batch still goes out.
        /// </summary>
        public static SyvaniaCommandResult ProcessarSegundaViaBoletoPdf(string telefone, string documento, DateTime? data)
        {
            var boletos = BuscaBoletos(documento, data);

            if (boletos.Any())
            {
                foreach (BoletoSyvania boleto in boletos)
                {
                    // Convert.ToInt32 on Banco throws FormatException if the Bloqueto column holds
                    // anything but digits, because BuscaBoletos only guarantees that the column is
                    // non-empty. The two false flags are passed as they stand.
                    boleto.NomeArquivo = Boleto.GerarBoletoBancarioComDados(boleto.NossoNumero, boleto.CodigoCliente, Convert.ToInt32(boleto.Banco), false, false);

                    // For Banco "900" the generated value is not kept as the local name. It goes
                    // to Funcoes.DownloadFile together with the PDF folder and a fresh name, and
                    // NomeArquivo then becomes that fresh name when the call returns true, or
                    // empty otherwise, which makes the later send skip this boleto.
                    if (boleto.Banco.Equals("900") && !string.IsNullOrEmpty(boleto.NomeArquivo))
                    {
                        // The name is "Boleto" plus a 17-digit local timestamp (ddMMyyyy, HHmmss,
                        // fff) and ".pdf", so two boletos get different names only when they are
                        // handled in different milliseconds.
                        string nomeArquivo = string.Format("Boleto{0}.pdf", string.Format("{0:ddMMyyyyHHmmssfff}", DateTime.Now));
                        boleto.NomeArquivo = Funcoes.DownloadFile(boleto.NomeArquivo, Funcoes.RetornaPastaPDF(), nomeArquivo) ? nomeArquivo : "";
                    }
                }

                // Only reached with at least one boleto, so the not-found notice is never sent
                // together with PDFs.
                return RetornaBoletosSyvania(telefone, boletos, true);
            }

            return RetornarBoletosNaoEncontrados(telefone, documento);
        }

        /// <summary>
        /// One open receivable row from BuscaBoletos. It carries both the values shown to the
        /// customer and the messaging settings of its unit and company, so each boleto is sent with
        /// its own credentials.
        /// </summary>
        public class BoletoSyvania
        {
            public int CodigoDuplicata;
            /// <summary>
            /// Already formatted as dd/MM/yyyy text, so messages and template values do not depend
            /// on the culture's date format.
            /// </summary>
            public string DataVencimento;
            public string NumeroDuplicata;
            public string LetraDuplicata;
            public string NossoNumero;
            /// <summary>
            /// Dots and spaces are removed on load, leaving the code that is sent as its own
            /// message or as [linhadigitavel].
            /// </summary>
            public string LinhaDigitavel;
            /// <summary>
            /// Rounded to two places by Math.Round, which rounds halves to even, so 10.125 becomes
            /// 10.12. A value such as 10.5 keeps a single decimal when printed.
            /// </summary>
            public decimal Saldo;
            /// <summary>
            /// Raw Bloqueto value from FormasPagto; it is parsed to int only when the PDF is
            /// generated.
            /// </summary>
            public string Banco;
            /// <summary>
            /// Empty until ProcessarSegundaViaBoletoPdf sets it. In PDF mode an empty value means
            /// nothing is sent for this boleto.
            /// </summary>
            public string NomeArquivo;
            public int CodigoCliente;
            public string DocumentoCliente;
            public int CodigoEmpresa;
            public int CodigoUnidade;
            public string UnidadeSyvaniaApi;
            public string UnidadeSyvaniaApiKey;
            public string SyvaniaChannel;
            public string SyvaniaAgent;
            /// <summary>
            /// Selects the send path: 3 uses UnidadeSyvaniaApiKey, and 4 uses SyvaniaLogin and
            /// SyvaniaPass to get a token. Any other value sends nothing.
            /// </summary>
            public int SyvaniaVersion;
            public string SyvaniaLogin;
            /// <summary>
            /// Passed through Funcoes.DescriptografaSenha before it is used in GetToken.
            /// </summary>
            public string SyvaniaPass;
            /// <summary>
            /// Kept as decimal here, but each send converts it with Convert.ToInt32, which rounds
            /// halves to even, so 2.5 is sent as 2.
            /// </summary>
            public decimal SyvaniaCloseSession;
            /// <summary>
            /// When true, version 4 sends a named template instead of the free-text summary.
            /// </summary>
            public bool SyvaniaEnviaTemplate;
            public string NomeCliente;
            public string EmailCliente;
        }

        /// <summary>
        /// Loads every open receivable whose client document matches documento after both sides
        /// drop '.', '/' and '-', so 12.345.678/0001-90 and 12345678000190 find the same rows. A
        /// row needs a positive balance, a NossoNumero, a payment form with a Bloqueto value, and
        /// no Protesto, BoletoProtestado or Assessoria flag equal to 1. Returns an empty list,
        /// never null, when nothing matches.
        /// </summary>
        private static List<BoletoSyvania> BuscaBoletos(string documento, DateTime? data)
        {
            try
            {
                var lstBoleto = new List<BoletoSyvania>();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // ISNULL turns a NULL flag into '', which compares as 0 against the integer 1,
                    // so rows with unset Protesto, BoletoProtestado or Assessoria are kept. The
                    // SQL only normalises the stored document; the parameter is normalised in C#
                    // below.
                    string sql = @"SELECT cr.CodInterno, cr.Vencimento, 
                                          cr.Número, cr.Letra,
                                          cr.NossoNumero, cr.BoletoLinhaDigitavel, cr.Saldo,
                                          fp.Bloqueto,
                                          cr.Cliente, c.CGCCPF,
	                                      cr.Empresa, u.CodUnidade,
                                          u.SyvaniaAPI, u.SyvaniaApiKey,
                                          e.SyvaniaChannel,
		                                  e.SyvaniaAgent,
		                                  u.SyvaniaVersion,
		                                  u.SyvaniaLogin,
		                                  u.SyvaniaPass,
                                          u.SyvaniaCloseSession,
                                          u.SyvaniaEnviaTemplate,
                                          c.Nome AS NomeCliente,
                                          c.Email AS EmailCliente
                                   FROM ContasReceber cr
                                   INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
                                   INNER JOIN Empresas e on (cr.Empresa = e.CodEmpresa)
                                   INNER JOIN Unidades u on (e.Unidade = u.CodUnidade)
                                   INNER JOIN FormasPagto fp on (fp.CodFormaPagto = cr.FormaPagamento)
                                   WHERE cr.Saldo > 0.00 
                                     AND ISNULL(cr.NossoNumero,'') <> '' 
                                     AND ISNULL(fp.BLOQUETO, '') <> ''
                                     AND ISNULL(cr.Protesto, '') <> 1
                                     AND ISNULL(cr.BoletoProtestado, '') <> 1
                                     AND ISNULL(cr.Assessoria, '') <> 1
                                     AND REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '/', ''), '-', '') = @documento";

                    // With a date, only boletos due on or before it are returned. Without one, the
                    // due date does not filter at all.
                    if (data.HasValue)
                    {
                        sql += @" AND cr.Vencimento <= @data";
                    }

                    // Oldest due date first. This fixes the send order, and with it the boleto
                    // whose result RetornaBoletosSyvania ends up returning.
                    sql += @" ORDER BY cr.Vencimento ASC";

                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        // Strips the same characters as the SQL side. Other characters such as
                        // spaces are kept, so a document typed with spaces matches nothing.
                        cmd.Parameters.AddWithValue("@documento", documento.Replace(".", "").Replace("/", "").Replace("-", ""));

                        if (data.HasValue)
                        {
                            cmd.Parameters.AddWithValue("@data", SqlDbType.DateTime).Value = data;
                        }

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var boleto = new BoletoSyvania();

                                // Numeric columns pass through Funcoes.DbNull before conversion.
                                // The string columns rely on DBNull.ToString() giving an empty
                                // string.
                                boleto.CodigoDuplicata = Convert.ToInt32(Funcoes.DbNull(dr, "CodInterno"));
                                boleto.DataVencimento = Convert.ToDateTime(dr["Vencimento"]).ToString("dd/MM/yyyy");
                                boleto.NumeroDuplicata = dr["Número"].ToString().Trim();
                                boleto.LetraDuplicata = dr["Letra"].ToString().Trim();
                                boleto.NossoNumero = dr["NossoNumero"].ToString().Trim();
                                // Example: "23790.12345 60000" becomes "2379012345600000".
                                boleto.LinhaDigitavel = dr["BoletoLinhaDigitavel"].ToString().Replace(".", "").Replace(" ", "").Trim();
                                boleto.Saldo = Math.Round(Convert.ToDecimal(Funcoes.DbNull(dr, "Saldo")), 2);
                                boleto.Banco = dr["Bloqueto"].ToString().Trim();
                                boleto.CodigoCliente = Convert.ToInt32(Funcoes.DbNull(dr, "Cliente"));
                                boleto.DocumentoCliente = dr["CGCCPF"].ToString();
                                boleto.CodigoEmpresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                                boleto.SyvaniaChannel = dr["SyvaniaChannel"].ToString();
                                boleto.CodigoUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade"));
                                boleto.UnidadeSyvaniaApi = dr["SyvaniaAPI"].ToString();
                                boleto.UnidadeSyvaniaApiKey = dr["SyvaniaApiKey"].ToString();
                                boleto.SyvaniaAgent = dr["SyvaniaAgent"].ToString();
                                boleto.SyvaniaVersion = Convert.ToInt32(Funcoes.DbNull(dr, "SyvaniaVersion"));
                                boleto.SyvaniaLogin = dr["SyvaniaLogin"].ToString();
                                boleto.SyvaniaPass = dr["SyvaniaPass"].ToString();
                                boleto.SyvaniaCloseSession = Convert.ToDecimal(Funcoes.DbNull(dr, "SyvaniaCloseSession"));
                                // A NULL flag reads as false and never reaches Convert.ToBoolean.
                                boleto.SyvaniaEnviaTemplate = dr["SyvaniaEnviaTemplate"] != DBNull.Value && Convert.ToBoolean(dr["SyvaniaEnviaTemplate"]);
                                boleto.NomeCliente = dr["NomeCliente"].ToString().Trim();
                                boleto.EmailCliente = dr["EmailCliente"].ToString().Trim();

                                lstBoleto.Add(boleto);
                            }
                        }
                    }
                }

                return lstBoleto;
            }
            catch (Exception ex)
            {
                // Connection, SQL and conversion errors alike are rethrown as a plain Exception
                // whose message joins the original message and source. The original exception type
                // and stack trace are not carried along.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Sends a service-order message using the configuration of the given unit together with
        /// the order's company. Version 3 needs an API and key and sends textoMensagem on
        /// SyvaniaChannelReturn with an empty agent. Version 4 needs login and password, fetches a
        /// token, and then sends either the text on SyvaniaChannelReturn or the company's
        /// Deslocamento template on SyvaniaChannel. Returns null when credentials are missing, the
        /// version is neither 3 nor 4, or the token request fails.
        /// </summary>
        internal static SyvaniaCommandResult EnviarMensagemSyvania(string textoMensagem, string telefoneDestinatario, int unidade, OSOrdemServico.OSOrdemServicoVariaveis dadosOrdemServico)
        {
            // If no row matches the unit and company, this returns a default Unidade whose
            // SyvaniaVersion is 0, so the method falls through to null.
            Unidade configSyvaniaUnidade = RetornaConfigSyvaniaUnidade(unidade, dadosOrdemServico.empresa);
            if (configSyvaniaUnidade.SyvaniaVersion == 3)
            {
                if (!string.IsNullOrEmpty(configSyvaniaUnidade.SyvaniaApi) && !string.IsNullOrEmpty(configSyvaniaUnidade.SyvaniaApiKey))
                {
                    return BrariFen.Syvania.SendMessageV1(configSyvaniaUnidade.SyvaniaApi, configSyvaniaUnidade.SyvaniaApiKey, configSyvaniaUnidade.SyvaniaChannelReturn, "", telefoneDestinatario, textoMensagem, false);
                }
            }
            else if (configSyvaniaUnidade.SyvaniaVersion == 4)
            {
                // Version 4 is gated on login and password only; an empty SyvaniaApi still reaches
                // GetToken.
                if (!string.IsNullOrEmpty(configSyvaniaUnidade.SyvaniaLogin) && !string.IsNullOrEmpty(configSyvaniaUnidade.SyvaniaPass))
                {
                    SyvaniaCommandResult syvania = BrariFen.Syvania.GetToken(configSyvaniaUnidade.SyvaniaApi,
                                                                    configSyvaniaUnidade.SyvaniaLogin,
                                                                    Funcoes.DescriptografaSenha(configSyvaniaUnidade.SyvaniaPass));
                    // A failed token leads to a null return here, whereas RetornaBoletosSyvania
                    // returns the token result itself.
                    if (syvania.Success)
                    {
                        if (!configSyvaniaUnidade.SyvaniaEnviaTemplate)
                        {
                            return BrariFen.Syvania.SendMessageV4(configSyvaniaUnidade.SyvaniaApi, syvania.Token, configSyvaniaUnidade.SyvaniaChannelReturn, telefoneDestinatario, textoMensagem, Convert.ToInt32(configSyvaniaUnidade.SyvaniaCloseSession), configSyvaniaUnidade.SyvaniaAgent, syvania.AttendenceId);
                        }
                        else
                        {
                            // The template name and the variable map both come from the company's
                            // TemplateDeslocamento link. If there is no link, the name is empty
                            // and the map is empty, and both are still sent.
                            string nomeTemplate = RetornarNomeTemplateDeslocamento(dadosOrdemServico.empresa);
                            var variaveisPreenchidas = SubstituirVariaveisTemplate(RetornarVariaveisTemplateDeslocamento(dadosOrdemServico.empresa), dadosOrdemServico);
                            // Indented JSON object that maps each brace-stripped placeholder to
                            // its filled-in text, such as {"1": "..."}.
                            string variaveis = JsonConvert.SerializeObject(variaveisPreenchidas, Formatting.Indented);
                            // The recipient name, email and mobile come from the service-order
                            // data, not from the unit query.
                            return BrariFen.Syvania.SendMessageV4Plus(configSyvaniaUnidade.SyvaniaApi, syvania.Token, configSyvaniaUnidade.SyvaniaChannel, telefoneDestinatario, Convert.ToInt32(configSyvaniaUnidade.SyvaniaCloseSession), dadosOrdemServico.nomeCliente, dadosOrdemServico.emailCliente, dadosOrdemServico.celularCliente, variaveis, nomeTemplate, configSyvaniaUnidade.SyvaniaAgent, syvania.AttendenceId);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends each boleto in turn and returns the last non-null result, so earlier results,
        /// including failures, are overwritten. In text mode a boleto becomes a summary message
        /// followed by the linha digitável as a separate message. In PDF mode the summary is
        /// followed by the file from the PDF folder. The second send happens only if the first
        /// succeeded; otherwise the first result is kept. An empty list, or a list whose boletos
        /// are all skipped, returns null.
        /// </summary>
        private static SyvaniaCommandResult RetornaBoletosSyvania(string telefone, List<BoletoSyvania> boletos, bool enviarPdf = false)
        {
            // Read once before the loop; every file path is this folder joined with NomeArquivo.
            string diretorioPdf = Funcoes.RetornaPastaPDF();
            SyvaniaCommandResult response = null;

            foreach (BoletoSyvania boleto in boletos)
            {
                // Stays null when the version is neither 3 nor 4, or, in PDF mode, when the boleto
                // has no file. Such boletos leave response unchanged.
                SyvaniaCommandResult syvania = null;
                if (!enviarPdf)
                {
                    if (boleto.SyvaniaVersion == 3)
                    {
                        // The summary ends with the Linha Digitável heading but without the code,
                        // which follows as the next message. The verbatim string keeps its line
                        // breaks and leading indentation in the text that is sent.
                        var resultadoMensagem = BrariFen.Syvania.SendMessageV1(boleto.UnidadeSyvaniaApi, boleto.UnidadeSyvaniaApiKey, boleto.SyvaniaChannel, boleto.SyvaniaAgent, telefone, string.Format(@"*Duplicata:*
                            {0} - {1}
                            *Nosso Número:*
                            {2} 
                            *Data Vencimento:*
                            {3} 
                            *Valor:*
                            R$ {4}
                            *Linha Digitável:*", boleto.NumeroDuplicata, boleto.LetraDuplicata, boleto.NossoNumero, boleto.DataVencimento, boleto.Saldo), false);

                        if (resultadoMensagem.Success)
                        {
                            syvania = BrariFen.Syvania.SendMessageV1(boleto.UnidadeSyvaniaApi, boleto.UnidadeSyvaniaApiKey, boleto.SyvaniaChannel, boleto.SyvaniaAgent, telefone, boleto.LinhaDigitavel, false);
                        }
                        else
                        {
                            syvania = resultadoMensagem;
                        }
                    }
                    else if (boleto.SyvaniaVersion == 4)
                    {
                        // A new token is requested for every boleto, even when consecutive boletos
                        // share the same unit credentials.
                        SyvaniaCommandResult fortTokenResponse = BrariFen.Syvania.GetToken(boleto.UnidadeSyvaniaApi, boleto.SyvaniaLogin, Funcoes.DescriptografaSenha(boleto.SyvaniaPass));
                        if (fortTokenResponse.Success)
                        {
                            if (!boleto.SyvaniaEnviaTemplate)
                            {
                                // Same layout as version 3 but labelled Valor Original. Saldo
                                // prints with the current culture's decimal separator.
                                var resultadoMensagem = BrariFen.Syvania.SendMessageV4(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token,
                                                                                boleto.SyvaniaChannel, telefone, string.Format(@"*Duplicata:*
                                    {0} - {1}
                                    *Nosso Número:*
                                    {2} 
                                    *Data Vencimento:*
                                    {3} 
                                    *Valor Original:*
                                    R$ {4}
                                    *Linha Digitável:*", boleto.NumeroDuplicata, boleto.LetraDuplicata, boleto.NossoNumero, boleto.DataVencimento, boleto.Saldo), Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);

                                if (resultadoMensagem.Success)
                                {
                                    syvania = BrariFen.Syvania.SendMessageV4(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token,
                                                                            boleto.SyvaniaChannel, telefone, boleto.LinhaDigitavel, Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);
                                }
                                else
                                {
                                    syvania = resultadoMensagem;
                                }
                            }
                            else
                            {
                                // Template mode sends one message, which carries the linha
                                // digitável only if the template maps it. No follow-up send is
                                // made.
                                string nomeTemplate = RetonarNomeTemplateSegundaVia(boleto.CodigoEmpresa);
                                var valoresMapeados = MapearValoresAteVariavelSegundaVia(boleto, RetornarVariaveisTemplateSegundaVia(boleto.CodigoEmpresa));
                                // Serialised without indentation, unlike the service-order
                                // template.
                                string variaveis = JsonConvert.SerializeObject(valoresMapeados);
                                syvania = BrariFen.Syvania.SendMessageV4Plus(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token, boleto.SyvaniaChannel, telefone, Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.NomeCliente, boleto.EmailCliente, telefone, variaveis, nomeTemplate, boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);
                            }

                        }
                        else
                        {
                            // A failed token result becomes this boleto's result, so a token
                            // failure on the last boleto is what the caller sees.
                            syvania = fortTokenResponse;
                        }
                    }
                }
                else
                {
                    // A boleto whose PDF generation or download left NomeArquivo empty is skipped
                    // without any message.
                    if (!string.IsNullOrEmpty(boleto.NomeArquivo))
                    {
                        if (boleto.SyvaniaVersion == 3)
                        {
                            // The PDF summary has no Linha Digitável heading because the document
                            // itself follows as media.
                            var resultadoMensagem = BrariFen.Syvania.SendMessageV1(boleto.UnidadeSyvaniaApi, boleto.UnidadeSyvaniaApiKey, boleto.SyvaniaChannel, boleto.SyvaniaAgent, telefone, string.Format(@"*Duplicata:*
                                {0} - {1}
                                *Nosso Número:*
                                {2} 
                                *Data Vencimento:*
                                {3} 
                                *Valor:*
                                R$ {4}", boleto.NumeroDuplicata, boleto.LetraDuplicata, boleto.NossoNumero, boleto.DataVencimento, boleto.Saldo), false);
                            if (resultadoMensagem.Success)
                            {
                                // Full local path; the version 4 calls below also pass the bare
                                // file name as a separate argument.
                                syvania = BrariFen.Syvania.SendMediaV1(boleto.UnidadeSyvaniaApi, boleto.UnidadeSyvaniaApiKey, boleto.SyvaniaChannel, boleto.SyvaniaAgent, telefone, Path.Combine(diretorioPdf, boleto.NomeArquivo), false);
                            }
                            else
                            {
                                syvania = resultadoMensagem;
                            }
                        }
                        else if (boleto.SyvaniaVersion == 4)
                        {
                            SyvaniaCommandResult fortTokenResponse = BrariFen.Syvania.GetToken(boleto.UnidadeSyvaniaApi, boleto.SyvaniaLogin, Funcoes.DescriptografaSenha(boleto.SyvaniaPass));

                            if (fortTokenResponse.Success)
                            {
                                if (!boleto.SyvaniaEnviaTemplate)
                                {
                                    var resultadoMensagem = BrariFen.Syvania.SendMessageV4(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token, boleto.SyvaniaChannel, telefone, string.Format(@"*Duplicata:*
                                        {0} - {1}
                                        *Nosso Número:*
                                        {2} 
                                        *Data Vencimento:*
                                        {3} 
                                        *Valor Original:*
                                        R$ {4}", boleto.NumeroDuplicata, boleto.LetraDuplicata, boleto.NossoNumero, boleto.DataVencimento, boleto.Saldo), Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);
                                    if (resultadoMensagem.Success)
                                    {
                                        syvania = BrariFen.Syvania.SendMediaV4(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token, boleto.SyvaniaChannel, telefone, Path.Combine(diretorioPdf, boleto.NomeArquivo), boleto.NomeArquivo, Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);
                                    }
                                    else
                                    {
                                        syvania = resultadoMensagem;
                                    }
                                }
                                else
                                {
                                    string nomeTemplate = RetonarNomeTemplateSegundaVia(boleto.CodigoEmpresa);
                                    var valoresMapeados = MapearValoresAteVariavelSegundaVia(boleto, RetornarVariaveisTemplateSegundaVia(boleto.CodigoEmpresa));
                                    string variaveis = JsonConvert.SerializeObject(valoresMapeados);
                                    // In PDF template mode the template message goes first, and
                                    // the PDF is sent only if that message succeeded.
                                    var resultadoMensagem = BrariFen.Syvania.SendMessageV4Plus(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token, boleto.SyvaniaChannel, telefone, Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.NomeCliente, boleto.EmailCliente, telefone, variaveis, nomeTemplate, boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);
                                    if (resultadoMensagem.Success)
                                    {
                                        syvania = BrariFen.Syvania.SendMediaV4(boleto.UnidadeSyvaniaApi, fortTokenResponse.Token, boleto.SyvaniaChannel, telefone, Path.Combine(diretorioPdf, boleto.NomeArquivo), boleto.NomeArquivo, Convert.ToInt32(boleto.SyvaniaCloseSession), boleto.SyvaniaAgent, fortTokenResponse.AttendenceId);
                                    }
                                    else
                                    {
                                        syvania = resultadoMensagem;
                                    }
                                }

                            }
                            else
                            {
                                syvania = fortTokenResponse;
                            }
                        }
                    }
                }

                // Only non-null results replace response, so a skipped boleto never blanks out an
                // earlier result.
                if (syvania != null)
                {
                    response = syvania;
                }
            }

            return response;
        }

        /// <summary>
        /// Tells the customer that no boleto was found for documento, and echoes the document
        /// exactly as received, not normalised. Uses the unit settings of the first client found
        /// for the document. Returns null when there is no such client, the credentials for the
        /// version are missing, the version is neither 3 nor 4, or the token request fails.
        /// </summary>
        public static SyvaniaCommandResult RetornarBoletosNaoEncontrados(string telefone, string documento)
        {
            // If several clients share the document, the server's row order decides which one is
            // used.
            InformacoesClienteDto informacoesCliente = RetornarInformacoesClientePeloDocumento(documento);

            if (informacoesCliente == null)
            {
                return null;
            }

            if (informacoesCliente.InformacoesUnidade.SyvaniaVersion == 3)
            {
                if (!string.IsNullOrEmpty(informacoesCliente.InformacoesUnidade.SyvaniaApi) && !string.IsNullOrEmpty(informacoesCliente.InformacoesUnidade.SyvaniaApiKey))
                {
                    // Version 3 sends on SyvaniaChannelReturn with an empty agent, the same way
                    // EnviarMensagemSyvania does.
                    return BrariFen.Syvania.SendMessageV1(informacoesCliente.InformacoesUnidade.SyvaniaApi, informacoesCliente.InformacoesUnidade.SyvaniaApiKey, informacoesCliente.InformacoesUnidade.SyvaniaChannelReturn, "", telefone, string.Format("Não foram encontrados boletos para o Cpf/Cnpj {0}", documento), false);
                }
            }
            else if (informacoesCliente.InformacoesUnidade.SyvaniaVersion == 4)
            {
                if (!string.IsNullOrEmpty(informacoesCliente.InformacoesUnidade.SyvaniaLogin) && !string.IsNullOrEmpty(informacoesCliente.InformacoesUnidade.SyvaniaPass))
                {
                    SyvaniaCommandResult syvania = BrariFen.Syvania.GetToken(informacoesCliente.InformacoesUnidade.SyvaniaApi,
                                                                    informacoesCliente.InformacoesUnidade.SyvaniaLogin,
                                                                    Funcoes.DescriptografaSenha(informacoesCliente.InformacoesUnidade.SyvaniaPass));
                    if (syvania.Success)
                    {
                        if (!informacoesCliente.InformacoesUnidade.SyvaniaEnviaTemplate)
                        {
                            return BrariFen.Syvania.SendMessageV4(informacoesCliente.InformacoesUnidade.SyvaniaApi,
                                                                        syvania.Token, informacoesCliente.InformacoesUnidade.SyvaniaChannelReturn, telefone, string.Format("Não foram encontrados boletos para o Cpf/Cnpj {0}", documento),
                                                                        Convert.ToInt32(informacoesCliente.InformacoesUnidade.SyvaniaCloseSession), informacoesCliente.InformacoesUnidade.SyvaniaAgent, syvania.AttendenceId);
                        }
                        else
                        {
                            // The template name and variables come from the client company's
                            // TemplateBoletoNaoEncontrado link, so a company without one sends an
                            // empty name and an empty object.
                            string nomeTemplate = RetonarNomeTemplateBoletoNaoEncontrado(informacoesCliente.CodigoEmpresa);
                            var mapeamentoValores = RetornarVariaveisTemplateBoletoNaoEncontrado(informacoesCliente.CodigoEmpresa);
                            var valoresMapeados = MapearValoresAteVariavelBoletoNaoEncontrado(informacoesCliente, mapeamentoValores);
                            string variaveis = JsonConvert.SerializeObject(valoresMapeados);
                            // The phone number is passed twice, as the destination and as the
                            // contact's mobile.
                            return BrariFen.Syvania.SendMessageV4Plus(informacoesCliente.InformacoesUnidade.SyvaniaApi,
                                                                        syvania.Token, informacoesCliente.InformacoesUnidade.SyvaniaChannel, telefone, Convert.ToInt32(informacoesCliente.InformacoesUnidade.SyvaniaCloseSession),
                                                                        informacoesCliente.NomeCliente, informacoesCliente.EmailCliente, telefone, variaveis,
                                                                        nomeTemplate, informacoesCliente.InformacoesUnidade.SyvaniaAgent, syvania.AttendenceId);
                        }

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Syvania settings of one unit that has both an API address and a return
        /// channel. TOP 1 without ORDER BY leaves the choice of unit to the server. When no unit
        /// qualifies, it returns a default Unidade with null strings, version 0 and false flags.
        /// SyvaniaChannel is never filled here.
        /// </summary>
        private static Unidade RetornaPrimeiraUnidade()
        {
            try
            {
                var unidade = new Unidade();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    string sql = @"SELECT TOP 1 CodUnidade, SyvaniaApi,
                                          SyvaniaApiKey, SyvaniaChannelReturn,
                                          SyvaniaVersion, SyvaniaLogin,
                                          SyvaniaPass,
                                          SyvaniaCloseSession,
                                          SyvaniaEnviaTemplate
                                   FROM Unidades
                                   WHERE ISNULL(SyvaniaApi, '') <> ''
                                     AND ISNULL(SyvaniaChannelReturn, '') <> '' ";

                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        using (var dr = cmd.ExecuteReader())
                        {
                            // TOP 1 yields at most one row, so the loop body runs once or not at
                            // all.
                            while (dr.Read())
                            {
                                unidade = new Unidade();
                                unidade.CodigoUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade"));
                                unidade.SyvaniaApi = dr["SyvaniaApi"].ToString().Trim();
                                unidade.SyvaniaApiKey = dr["SyvaniaApiKey"].ToString().Trim();
                                unidade.SyvaniaChannelReturn = dr["SyvaniaChannelReturn"].ToString().Trim();
                                unidade.SyvaniaVersion = Convert.ToInt32(Funcoes.DbNull(dr, "SyvaniaVersion"));
                                unidade.SyvaniaLogin = dr["SyvaniaLogin"].ToString().Trim();
                                unidade.SyvaniaPass = dr["SyvaniaPass"].ToString().Trim();
                                unidade.SyvaniaCloseSession = Convert.ToDecimal(dr["SyvaniaCloseSession"]);
                                // The agent is looked up separately through Funcoes.Pesquisa: the
                                // first company of this unit with a non-empty SyvaniaAgent, with
                                // the unit code formatted into the condition.
                                unidade.SyvaniaAgent = Funcoes.Pesquisa("TOP 1 SyvaniaAgent", "Empresas", string.Format(" Unidade = {0} AND ISNULL(SyvaniaAgent, '') <> ''", unidade.CodigoUnidade), false).ToString();
                                unidade.SyvaniaEnviaTemplate = dr["SyvaniaEnviaTemplate"] != DBNull.Value && Convert.ToBoolean(dr["SyvaniaEnviaTemplate"]);
                            }
                        }
                    }
                }

                return unidade;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads the Syvania settings of a unit joined to a specific company and adds that
        /// company's SyvaniaChannel to the unit fields. With no matching pair, the default Unidade
        /// comes back with version 0, which EnviarMensagemSyvania treats as nothing to send. Errors
        /// are rewrapped in the same way as in BuscaBoletos.
        /// </summary>
        private static Unidade RetornaConfigSyvaniaUnidade(int codUnidade, int codEmpresa)
        {
            try
            {
                var unidade = new Unidade();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();

                    // ISNULL on SyvaniaEnviaTemplate lets the reader convert the value directly,
                    // without a DBNull check.
                    string sql = @"SELECT TOP 1 CodUnidade, SyvaniaApi,
                                          SyvaniaApiKey, Unidades.SyvaniaChannelReturn,
                                          SyvaniaVersion, SyvaniaLogin,
                                          SyvaniaPass,
                                          SyvaniaCloseSession,
                                          ISNULL(SyvaniaEnviaTemplate, 0) AS SyvaniaEnviaTemplate,
                                          E.SyvaniaChannel
                                   FROM Unidades
                                   INNER JOIN Empresas E ON E.Unidade = Unidades.CodUnidade
                                   WHERE codUnidade = @CodUnidade
                                   AND E.CodEmpresa = @CodEmpresa";

                    using (SqlCommand cmd = new SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);

                        using (var dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                unidade = new Unidade();
                                unidade.CodigoUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade"));
                                unidade.SyvaniaApi = dr["SyvaniaApi"].ToString().Trim();
                                unidade.SyvaniaApiKey = dr["SyvaniaApiKey"].ToString().Trim();
                                unidade.SyvaniaChannelReturn = dr["SyvaniaChannelReturn"].ToString().Trim();
                                unidade.SyvaniaVersion = Convert.ToInt32(Funcoes.DbNull(dr, "SyvaniaVersion"));
                                unidade.SyvaniaLogin = dr["SyvaniaLogin"].ToString().Trim();
                                unidade.SyvaniaPass = dr["SyvaniaPass"].ToString().Trim();
                                unidade.SyvaniaCloseSession = Convert.ToDecimal(Funcoes.DbNull(dr, "SyvaniaCloseSession"));
                                // SyvaniaAgent comes from any company of the unit that has an
                                // agent set, not necessarily codEmpresa. The agent and the channel
                                // can therefore belong to different companies.
                                unidade.SyvaniaAgent = Funcoes.Pesquisa("TOP 1 SyvaniaAgent", "Empresas", string.Format(" Unidade = {0} AND ISNULL(SyvaniaAgent, '') <> ''", unidade.CodigoUnidade), false).ToString();
                                unidade.SyvaniaEnviaTemplate = Convert.ToBoolean(dr["SyvaniaEnviaTemplate"]);
                                unidade.SyvaniaChannel = dr["SyvaniaChannel"].ToString().Trim();
                            }
                        }
                    }
                }

                return unidade;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Reads the first client whose normalised document matches, together with its company's
        /// agent and channel and its unit's settings. Returns null when nothing matches. Only the
        /// first row is read, so further clients with the same document are ignored.
        /// </summary>
        private static InformacoesClienteDto RetornarInformacoesClientePeloDocumento(string documento)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT 
	                                C.CodCliente AS CodigoCliente,
	                                C.Nome AS NomeCliente,
	                                C.CGCCPF AS DocumentoCliente,
	                                C.Empresa AS CodigoEmpresa,
	                                C.Email AS EmailCliente,
	                                U.SyvaniaApi,
	                                U.SyvaniaApiKey,
	                                U.SyvaniaChannelReturn,
	                                U.SyvaniaVersion,
	                                U.SyvaniaLogin,
	                                U.SyvaniaPass,
	                                U.SyvaniaCloseSession,
	                                U.SyvaniaEnviaTemplate,
	                                E.SyvaniaAgent,
	                                E.SyvaniaChannel
                                FROM Clientes C
                                INNER JOIN Empresas E ON E.CodEmpresa = C.Empresa
                                INNER JOIN Unidades U ON U.CodUnidade = E.Unidade
                                WHERE REPLACE(REPLACE(REPLACE(C.CGCCPF, '.', ''), '/', ''), '-', '') = @Documento", conn))
                {
                    cmd.Parameters.AddWithValue("@Documento", documento.Replace(".", "").Replace("/", "").Replace("-", ""));
                    // The parameters are added before Open; the connection only has to be open by
                    // the time ExecuteReader runs.
                    conn.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // SyvaniaCloseSession is converted to int at load time, with the same
                            // halves-to-even rounding the other paths apply at send time. A NULL
                            // SyvaniaEnviaTemplate reads as false.
                            return new InformacoesClienteDto
                            {
                                CodigoCliente = Convert.ToInt32(Funcoes.DbNull(reader, "CodigoCliente")),
                                NomeCliente = reader["NomeCliente"].ToString(),
                                DocumentoCliente = reader["DocumentoCliente"].ToString(),
                                CodigoEmpresa = Convert.ToInt32(Funcoes.DbNull(reader, "CodigoEmpresa")),
                                EmailCliente = reader["EmailCliente"].ToString(),
                                InformacoesUnidade = new InformacoesUnidadeDto
                                {
                                    SyvaniaApi = reader["SyvaniaApi"].ToString().Trim(),
                                    SyvaniaApiKey = reader["SyvaniaApiKey"].ToString().Trim(),
                                    SyvaniaLogin = reader["SyvaniaLogin"].ToString().Trim(),
                                    SyvaniaPass = reader["SyvaniaPass"].ToString().Trim(),
                                    SyvaniaCloseSession = Convert.ToInt32(Funcoes.DbNull(reader, "SyvaniaCloseSession")),
                                    SyvaniaVersion = Convert.ToInt32(Funcoes.DbNull(reader, "SyvaniaVersion")),
                                    SyvaniaChannelReturn = reader["SyvaniaChannelReturn"].ToString().Trim(),
                                    SyvaniaEnviaTemplate = reader["SyvaniaEnviaTemplate"] != DBNull.Value && Convert.ToBoolean(reader["SyvaniaEnviaTemplate"]),
                                    SyvaniaAgent = reader["SyvaniaAgent"].ToString().Trim(),
                                    SyvaniaChannel = reader["SyvaniaChannel"].ToString().Trim(),
                                }
                            };
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Name of the template linked through the company's TemplateDeslocamento, or an empty
        /// string when the company or the link is missing. The loop keeps the last row read, so if
        /// several rows came back, the last one would win.
        /// </summary>
        private static string RetornarNomeTemplateDeslocamento(int codEmpresa)
        {
            string nomeTemplate = string.Empty;
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT TF.NomeTemplate
                            FROM Empresas E
                            INNER JOIN TemplateSyvania TF ON TF.CodInterno = E.TemplateDeslocamento
                            WHERE E.CodEmpresa = @CodEmpresa";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            nomeTemplate = reader["NomeTemplate"].ToString();
                        }
                }
            }

            return nomeTemplate;
        }

        /// <summary>
        /// Same lookup through TemplateSegundaViaSyvania, but only the first row is read; an empty
        /// string means no template is linked.
        /// </summary>
        private static string RetonarNomeTemplateSegundaVia(int codEmpresa)
        {
            string nomeTemplate = string.Empty;
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT TF.NomeTemplate
                            FROM Empresas E
                            INNER JOIN TemplateSyvania TF ON TF.CodInterno = E.TemplateSegundaViaSyvania
                            WHERE E.CodEmpresa = @CodEmpresa";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        if (reader.Read())
                        {
                            nomeTemplate = reader["NomeTemplate"].ToString();
                        }
                }
            }

            return nomeTemplate;
        }

        /// <summary>
        /// Same lookup through TemplateBoletoNaoEncontrado, returning an empty string when no
        /// template is linked.
        /// </summary>
        private static string RetonarNomeTemplateBoletoNaoEncontrado(int codEmpresa)
        {
            string nomeTemplate = string.Empty;
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT TF.NomeTemplate
                            FROM Empresas E
                            INNER JOIN TemplateSyvania TF ON TF.CodInterno = E.TemplateBoletoNaoEncontrado
                            WHERE E.CodEmpresa = @CodEmpresa";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        if (reader.Read())
                        {
                            nomeTemplate = reader["NomeTemplate"].ToString();
                        }
                }
            }

            return nomeTemplate;
        }

        /// <summary>
        /// Maps each template placeholder (VariavelTemplate) to the service expression it is filled
        /// from (VariavelService), for the company's Deslocamento template. The map is empty when
        /// no template or no variables are linked.
        /// </summary>
        private static Dictionary<string, string> RetornarVariaveisTemplateDeslocamento(int codEmpresa)
        {
            Dictionary<string, string> retorno = new Dictionary<string, string>();
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT
                            TFV.VariavelService,
                            TFV.VariavelTemplate
                            FROM Empresas E
                            INNER JOIN TemplateSyvania TF ON TF.CodInterno = E.TemplateDeslocamento
                            INNER JOIN TemplateSyvaniaVariavel TFV on TFV.CodTemplate = TF.CodInterno
                            WHERE 1=1
                            AND E.CodEmpresa = @CodEmpresa";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            string variavelTemplate = reader["VariavelTemplate"].ToString();
                            string variavelService = reader["VariavelService"].ToString();
                            // Dictionary.Add throws ArgumentException when two rows share a
                            // VariavelTemplate, which aborts the whole send.
                            retorno.Add(variavelTemplate, variavelService);
                        }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Same map for the TemplateSegundaViaSyvania template. Only values that are keys in
        /// MapearValoresAteVariavelSegundaVia's table, such as [nossoNumero], reach the message.
        /// </summary>
        private static Dictionary<string, string> RetornarVariaveisTemplateSegundaVia(int codEmpresa)
        {
            Dictionary<string, string> retorno = new Dictionary<string, string>();
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT
                            TFV.VariavelService,
                            TFV.VariavelTemplate
                            FROM Empresas E
                            INNER JOIN TemplateSyvania TF ON TF.CodInterno = E.TemplateSegundaViaSyvania
                            INNER JOIN TemplateSyvaniaVariavel TFV on TFV.CodTemplate = TF.CodInterno
                            WHERE 1=1
                            AND E.CodEmpresa = @CodEmpresa";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            string variavelTemplate = reader["VariavelTemplate"].ToString();
                            string variavelService = reader["VariavelService"].ToString();
                            // A duplicate VariavelTemplate throws here as well.
                            retorno.Add(variavelTemplate, variavelService);
                        }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Same map for the TemplateBoletoNaoEncontrado template, which
        /// MapearValoresAteVariavelBoletoNaoEncontrado consumes.
        /// </summary>
        private static Dictionary<string, string> RetornarVariaveisTemplateBoletoNaoEncontrado(int codEmpresa)
        {
            Dictionary<string, string> retorno = new Dictionary<string, string>();
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                string sql = @"SELECT
                            TFV.VariavelService,
                            TFV.VariavelTemplate
                            FROM Empresas E
                            INNER JOIN TemplateSyvania TF ON TF.CodInterno = E.TemplateBoletoNaoEncontrado
                            INNER JOIN TemplateSyvaniaVariavel TFV on TFV.CodTemplate = TF.CodInterno
                            WHERE 1=1
                            AND E.CodEmpresa = @CodEmpresa";

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            string variavelTemplate = reader["VariavelTemplate"].ToString();
                            string variavelService = reader["VariavelService"].ToString();
                            // A duplicate VariavelTemplate throws here as well.
                            retorno.Add(variavelTemplate, variavelService);
                        }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds the template variable object for one boleto. Each placeholder whose service value
        /// is a known bracket key gets the matching boleto value, and placeholders with unknown
        /// keys are dropped rather than sent empty. Keys lose their leading and trailing braces, so
        /// {{1}} mapped to [nossoNumero] becomes "1" with the boleto's NossoNumero.
        /// </summary>
        private static Dictionary<string, object> MapearValoresAteVariavelSegundaVia(BoletoSyvania boleto, Dictionary<string, string> variaveis)
        {
            var dicionarioService = new Dictionary<string, object>{
                { "[numeroDuplicata]", boleto.NumeroDuplicata },
                { "[valorDuplicata]", boleto.Saldo },
                { "[datavencimento]", boleto.DataVencimento },
                { "[nossoNumero]", boleto.NossoNumero },
                { "[linhadigitavel]", boleto.LinhaDigitavel },
                { "[cgccpf]", boleto.DocumentoCliente}
            };

            // Keys match case-sensitively, so [NossoNumero] would be dropped. Two placeholders
            // that trim to the same name, such as {1} and {{1}}, make ToDictionary throw
            // ArgumentException. Saldo stays a decimal, so the JSON holds it as a number.
            return variaveis.Where(v => dicionarioService.ContainsKey(v.Value)).ToDictionary(v => v.Key.Trim(new char[] { '{', '}' }), v => dicionarioService[v.Value]);
        }

        /// <summary>
        /// Same mapping for the not-found notice, drawn from the client record. CodigoCliente and
        /// CodigoEmpresa are boxed ints and serialise as JSON numbers.
        /// </summary>
        private static Dictionary<string, object> MapearValoresAteVariavelBoletoNaoEncontrado(InformacoesClienteDto dto, Dictionary<string, string> variaveis)
        {
            var dicionarioService = new Dictionary<string, object>{
                { "[codCliente]", dto.CodigoCliente },
                { "[nomeCliente]", dto.NomeCliente },
                { "[cgccpf]", dto.DocumentoCliente },
                { "[codEmpresa]", dto.CodigoEmpresa },
                { "[emailCliente]", dto.EmailCliente }
            };

            return variaveis.Where(v => dicionarioService.ContainsKey(v.Value)).ToDictionary(v => v.Key.Trim(new char[] { '{', '}' }), v => dicionarioService[v.Value]);
        }

        /// <summary>
        /// Unlike the bracket mappers, this keeps every placeholder. Each service expression goes
        /// through V2.OSVariaveis.SubstituirVariaveis, built once from the service-order data, and
        /// its result becomes the value. Braces are removed anywhere in the key, not only at the
        /// ends, so {a}{b} becomes ab, and keys that collapse to the same text make Add throw.
        /// </summary>
        private static Dictionary<string, string> SubstituirVariaveisTemplate(Dictionary<string, string> variaveis, OSOrdemServico.OSOrdemServicoVariaveis dadosOrdemServico)
        {
            var retorno = new Dictionary<string, string>();

            var osVariaveis = new V2.OSVariaveis(dadosOrdemServico);
            foreach (var variavel in variaveis)
            {
                var valor = osVariaveis.SubstituirVariaveis(variavel.Value);
                retorno.Add(variavel.Key.Replace("{", string.Empty).Replace("}", string.Empty), valor);
            }
            return retorno;
        }

        /// <summary>
        /// Unit-level Syvania settings as read by RetornaPrimeiraUnidade and
        /// RetornaConfigSyvaniaUnidade. A fresh instance has version 0, which EnviarMensagemSyvania
        /// treats as nothing to send.
        /// </summary>
        public class Unidade
        {
            public int CodigoUnidade;
            public string SyvaniaApi;
            public string SyvaniaApiKey;
            /// <summary>
            /// Channel for free-text messages in EnviarMensagemSyvania; SyvaniaChannel below is the
            /// company channel used for templates.
            /// </summary>
            public string SyvaniaChannelReturn;
            public int SyvaniaVersion;
            public string SyvaniaLogin;
            public string SyvaniaPass;
            /// <summary>
            /// Decimal here; it is converted to int with halves-to-even rounding when sent.
            /// </summary>
            public decimal SyvaniaCloseSession;
            public string SyvaniaAgent;
            public bool SyvaniaEnviaTemplate;
            public string SyvaniaChannel;
        }

        /// <summary>
        /// Client record used only by the not-found notice. Its identity fields feed the template
        /// mapping, and InformacoesUnidade carries the send settings.
        /// </summary>
        public class InformacoesClienteDto
        {
            public int CodigoCliente { get; set; }
            public string NomeCliente { get; set; }
            public string DocumentoCliente { get; set; }
            public int CodigoEmpresa { get; set; }
            public string EmailCliente { get; set; }
            public InformacoesUnidadeDto InformacoesUnidade { get; set; }
        }

        /// <summary>
        /// Same settings as Unidade, except that SyvaniaCloseSession is already an int and
        /// SyvaniaAgent and SyvaniaChannel come from the client's own company.
        /// </summary>
        public class InformacoesUnidadeDto
        {
            public string SyvaniaApi { get; set; }
            public string SyvaniaApiKey { get; set; }
            public string SyvaniaChannelReturn { get; set; }
            public string SyvaniaChannel { get; set; }
            public string SyvaniaLogin { get; set; }
            public string SyvaniaPass { get; set; }
            public string SyvaniaAgent { get; set; }
            public int SyvaniaVersion { get; set; }
            public int SyvaniaCloseSession { get; set; }
            public bool SyvaniaEnviaTemplate { get; set; }
        }
    }
}
