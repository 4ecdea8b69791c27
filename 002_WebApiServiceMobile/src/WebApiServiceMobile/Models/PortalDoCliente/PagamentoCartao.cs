/*
 * Charges a customer bill to a credit card through an external payment gateway and records the
 * outcome. pagar works out the amount, reads the company's gateway key and credential from the
 * database, builds the JSON request through getRequest and getBody, and maps the reply to a status
 * with processaRetornoPagar. It then logs a masked copy of the request. On approval it can save
 * the card token, writes the transaction row and sends SMS and e-mail confirmations. Each helper
 * that touches the database opens its own connection, so calls share nothing but the database. Two
 * public queries report whether a unit accepts card payment and which of its companies have
 * gateway settings.
 */
using MyApp;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using WebApiServiceMobile.Controllers.PortalDoCliente;
using WebApiServiceMobile.Handlers;
using System.Linq;
using System.Text;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Enums;

namespace WebApiServiceMobile.Models.PortalDoCliente
{
    public class PagamentoCartao
    {
        /// <summary>
        /// Returns SUCESSO, CARTAOVENCIDO or ERRO. Any exception reaching the outer catch is logged
        /// and turned into ERRO, including one thrown while building or sending the confirmation
        /// messages after the gateway approved the charge.
        /// </summary>
        public static StatusPagamentoCartao pagar(CartaoCredito cartao, DuplicatasCliente duplicata)
        {
            try
            {
                decimal valorDuplicata = 0;

                if(!String.IsNullOrEmpty(duplicata.nossoNumero)){
                    // When the bill has a slip number, the slip is loaded and run through
                    // AtualizaBoletoVencido before bolValor is read. The amount charged is
                    // therefore the slip value after that call, not the stored valorAtualizado.
                    Boleto boleto = Boleto.ListaDadosBoleto(duplicata.nossoNumero, duplicata.cliente, duplicata.codBanco);
                    boleto.AtualizaBoletoVencido(duplicata.codBanco, false);

                    valorDuplicata = boleto.bolValor;
                } else
                {
                    valorDuplicata = duplicata.valorAtualizado;
                }

                // Both stay empty when the query finds no row for the company. When several rows
                // match, only the first one read is used.
                string credencial = "";
                string chave = "";

                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();

                    // Gateway settings are kept per company in BancosEmpresa. Only rows whose
                    // payment form has Bloqueto = 901 are considered, the same filter that
                    // possuiFormaPagamentoCartaoUnidade uses.
                    using (SqlCommand command = new SqlCommand(@"
                                SELECT be.Chave, be.Credencial, be.Empresa
                                FROM BancosEmpresa be
                                INNER JOIN FormasPagto fp ON (fp.CodFormaPagto = be.FormaPagamento)
                                WHERE Bloqueto = 901 AND be.Empresa = @empresa", conexao))
                    {
                        command.Parameters.AddWithValue("@empresa", duplicata.empresa);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                credencial = reader["Credencial"].ToString();
                                chave = reader["Chave"].ToString();
                            }
                        }
                    }
                }

                // The credential goes into the URL path, while the key travels separately as the
                // X-CHAVE header set in getRequest.
                string url = $"https://api.pjbank.com.br/recebimentos/{credencial}/transacoes";
                RestClient client = new RestClient(url);

                RestRequest request = getRequest(cartao, valorDuplicata, chave);

                // processaRetornoPagar looks only at an HTTP 201 reply. It adds a "status" entry
                // that the next line reads back.
                dynamic responseData = processaRetornoPagar(client.Execute(request));

                StatusPagamentoCartao status = responseData["status"];
                // The body already sent is read back from the request and parsed again as JSON, so
                // the card number and CVV can be masked for the log without touching the request.
                // For a token payment the body has no numero_cartao, so masking stops after the
                // CVV and logs an alert.
                dynamic body = JsonConvert.DeserializeObject(request.Body.Value.ToString());

                body = MascaraDadosCartao(body);

                // The key header is written as fixed text so the key itself never reaches the
                // event log.
                Funcoes.gravaEventoAPI("Portal", "PJBank", "POST", url, body.ToString(), "X-CHAVE: [omitindo chave de autenticação]", "", Convert.ToString(responseData["status"]), String.Join(Environment.NewLine, responseData));

                if (status == StatusPagamentoCartao.SUCESSO)
                {
                    try
                    {
                        // The token returned by the gateway is stored against the customer only
                        // when the card was marked to be saved.
                        if (cartao.salvar)
                        {
                            cartao.token = responseData["token_cartao"].ToString();
                            cartao.AddNew(duplicata.cliente);
                        }

                        // This writes the full row with the settlement columns. If it throws, or
                        // the card save above throws, the catch writes again with error set, which
                        // keeps only the base columns.
                        gravarDadosPagamento(responseData, duplicata.codInterno, duplicata.cliente, chave, credencial);
                    }
                    catch (Exception ex)
                    {
                        // If this retry also throws, the failure is logged and the approved status
                        // is still returned, since the gateway already charged the card.
                        try
                        {
                            gravarDadosPagamento(responseData, duplicata.codInterno, duplicata.cliente, chave, credencial, true);
                        }
                        catch (Exception exRetry)
                        {
                            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, exRetry.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                        }
                    }

                    // Message templates and SMS credentials are read only after approval, then
                    // filled with the values below.
                    EnvioMensagemPgtoCartao dadosMsgCartao = RetornaDadosMsgPgtoCartao(cartao, duplicata);
                    // N2 uses the current culture. For example, 1234.5 becomes "1,234.50" under an
                    // English culture and "1.234,50" under pt-BR.
                    dadosMsgCartao.valor = Convert.ToDecimal(valorDuplicata).ToString("N2");
                    dadosMsgCartao.nome = cartao.nome;
                    // A typed number gives its last four characters, for example "...1234" gives
                    // "1234". When the number is blank, as with a saved token, the gateway's
                    // cartao_truncado field is used.
                    dadosMsgCartao.finalCartao = String.IsNullOrEmpty(cartao.numero.Trim()) ? responseData["cartao_truncado"] : cartao.numero.Substring(cartao.numero.Length - 4);
                    
                    // SMS needs the provider account and password found by
                    // RetornaDadosMsgPgtoCartao plus a phone number. E-mail needs only an address.
                    if (dadosMsgCartao.usuario != "" && dadosMsgCartao.senha != "" && !String.IsNullOrEmpty(cartao.telefone))
                    {
                        enviaSMSPagamento(cartao.telefone, dadosMsgCartao);
                    }
                    
                    if (!String.IsNullOrEmpty(cartao.email))
                    {
                        enviaEmailPagamento(duplicata, cartao.email, dadosMsgCartao);
                    }                    
                }

                return status;
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return StatusPagamentoCartao.ERRO;
            }
        }

        /// <summary>
        /// Collects the portal's confirmation templates and the SMS account for the customer's
        /// company. Rows come from entity 104 of the customer's unit. The LIKE pre-filters codes
        /// that contain the company number padded to four digits, and the loop then keeps exact
        /// matches only.
        /// </summary>
        private static EnvioMensagemPgtoCartao RetornaDadosMsgPgtoCartao(CartaoCredito cartao, DuplicatasCliente duplicata)
        {
            EnvioMensagemPgtoCartao retorno = new EnvioMensagemPgtoCartao();

            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                string query = String.Format(@"SELECT de.Codigo, de.Descreve, c.Empresa,
                                        cp.ConPor_MensagemSMSConfirmacaoPgto, cp.ConPor_AssuntoEmailConfirmacaoPgto, cp.ConPor_MensagemEmailConfirmacaoPgto
                                        FROM DadosEntidades de
                                        INNER JOIN CLientes c ON (c.CodCliente = {0})
                                        LEFT JOIN ConfiguracoesPortal cp ON (c.Unidade = cp.Uni_Codigo)
                                        WHERE de.CodEntidade = 104
	                                        AND de.Unidade = c.Unidade
	                                        AND de.Codigo LIKE '%'+ REPLACE(STR(c.Empresa, 4), SPACE(1), '0') +'%'", duplicata.cliente);

                conexao.Open();

                using (SqlCommand command = new SqlCommand(query, conexao))
                {
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            // The template columns come from the same joined configuration row on
                            // every iteration, so overwriting them each time leaves the same
                            // values.
                            retorno.mensagemSms = MyApp.AppExtensions.DefaultString(reader["ConPor_MensagemSMSConfirmacaoPgto"], "");
                            retorno.assuntoEmail = AppExtensions.DefaultString(reader["ConPor_AssuntoEmailConfirmacaoPgto"], "");
                            retorno.mensagemEmail = AppExtensions.DefaultString(reader["ConPor_MensagemEmailConfirmacaoPgto"], ""); 

                            // The company code is padded to match the stored codes. For example,
                            // company 7 gives "0007", so the loop looks for "0007account" (account
                            // name) and "0007code" (password).
                            string codEmpresadespadronizado = AppExtensions.DefaultString(reader["Empresa"], "").PadLeft(4, '0');
                            
                            if(AppExtensions.DefaultString(reader["Codigo"], "").Equals($"{codEmpresadespadronizado}account"))
                            {
                                retorno.usuario = AppExtensions.DefaultString(reader["Descreve"], "");
                                
                            } else if (AppExtensions.DefaultString(reader["Codigo"], "").Equals($"{codEmpresadespadronizado}code"))
                            {
                                retorno.senha = AppExtensions.DefaultString(reader["Descreve"], "");
                            }
                        }
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds the POST for the gateway with a 100-second timeout and the body from getBody.
        /// </summary>
        private static RestRequest getRequest(CartaoCredito cartao, decimal valorBoleto, String chave)
        {
            RestRequest request = new RestRequest(Method.POST);

            request.AddHeader("X-CHAVE", chave);

            request.Timeout = 100000;

            request.AddHeader("content-type", "application/json");
            // This sets the protocol for the whole process through ServicePointManager, not just
            // for this request, and affects every later connection.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            request.RequestFormat = DataFormat.Json;

            request.AddBody(getBody(cartao, valorBoleto));

            return request;
        }

        /// <summary>
        /// Builds the charge as an ExpandoObject that RestSharp serialises to JSON. A single
        /// installment is always requested.
        /// </summary>
        private static dynamic getBody(CartaoCredito cartao, decimal valorBoleto)
        {
            dynamic body = new ExpandoObject();

            // When the card carries an encrypted number, the stored CVV is decrypted using the
            // expiration string. Otherwise the CVV is sent as typed.
            body.codigo_cvv = String.IsNullOrEmpty(cartao.numeroCript) ? cartao.ccv : CartaoCredito.decrypt(cartao.ccv, cartao.expiracao);
            // Invariant culture forces a dot separator with two decimals, so 150.5 is sent as
            // "150.50" whatever the server's culture.
            body.valor = valorBoleto.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            body.parcelas = 1;
            body.descricao_pagamento = "Pagamento Portal do Cliente";


            // A saved card is charged by token alone, plus the CVV and amount. A new card sends
            // its full details instead.
            if (String.IsNullOrEmpty(cartao.token))
            {
                body.numero_cartao = String.IsNullOrEmpty(cartao.numeroCript) ? cartao.numero : CartaoCredito.decrypt(cartao.numeroCript, cartao.expiracao);
                body.nome_cartao = cartao.nome;
                // The expiration is expected as two month digits, one separator, then the year.
                // For example, "07/29" yields month "07" and year "29", and a string shorter than
                // three characters throws.
                body.mes_vencimento = cartao.expiracao.Substring(0, 2);
                body.ano_vencimento = cartao.expiracao.Substring(3);
                // Only digits are kept, so "123.456.789-00" is sent as "12345678900". Missing
                // values are sent as empty strings.
                body.cpf_cartao = !String.IsNullOrEmpty(cartao.documento) ? Regex.Replace(cartao.documento, @"[^0-9]", "") : "";
                body.email_cartao = !String.IsNullOrEmpty(cartao.email) ? cartao.email : "";
                body.celular_cartao = !String.IsNullOrEmpty(cartao.telefone) ? Regex.Replace(cartao.telefone, @"[^0-9]", "") : "";
            }
            else
            {
                body.token_cartao = cartao.token;
            }

            return body;
        }

        /// <summary>
        /// Sends the SMS with Basic authentication built from "usuario:senha" encoded in Base64.
        /// The reply is not inspected and any exception is swallowed, so a failed SMS never changes
        /// the payment result.
        /// </summary>
        private static void enviaSMSPagamento(string telefone, EnvioMensagemPgtoCartao dadosMsgCartao)
        {
            try
            {
                RestClient client = new RestClient("https://api.sms.example/api/v1/single-sms");

                RestRequest request = new RestRequest(Method.POST);

                request.Timeout = 100000;

                request.AddHeader("content-type", "application/json");

                request.AddHeader("Authorization", $"Basic {Convert.ToBase64String(Encoding.Default.GetBytes($"{dadosMsgCartao.usuario}:{dadosMsgCartao.senha}"))}");

                request.RequestFormat = DataFormat.Json;

                dynamic body = new ExpandoObject();

                body.sendSmsRequest = new ExpandoObject();

                body.sendSmsRequest.from = "";
                // The phone number gets the 55 prefix, and the schedule is the server's local time
                // now, in ISO-like format without a zone.
                body.sendSmsRequest.to = $"55{telefone}";
                body.sendSmsRequest.schedule = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                body.sendSmsRequest.msg = retornaMensagemSms(dadosMsgCartao);

                request.AddBody(body);

                IRestResponse response = client.Execute(request);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A portal template replaces the placeholders [valor], [nome] and [finalCartao]. An empty
        /// template falls back to the fixed text.
        /// </summary>
        private static string retornaMensagemSms(EnvioMensagemPgtoCartao dadosMsgCartao)
        {
            if (dadosMsgCartao.mensagemSms != "")
            {
                return dadosMsgCartao.mensagemSms.Replace("[valor]", dadosMsgCartao.valor).
                    Replace("[nome]", dadosMsgCartao.nome).
                    Replace("[finalCartao]", dadosMsgCartao.finalCartao);
            } else
            {
                return $"Pagamento no valor de R$ {dadosMsgCartao.valor} aprovado para {dadosMsgCartao.nome} com cartão de crédito de final {dadosMsgCartao.finalCartao}";
            }            
        }

        /// <summary>
        /// Same placeholder scheme as the SMS text, but a null template also falls back to the
        /// default text.
        /// </summary>
        private static string retornaMensagemEmail(EnvioMensagemPgtoCartao dadosMsgCartao)
        {
            if (!String.IsNullOrEmpty(dadosMsgCartao.mensagemEmail))
            {
                return dadosMsgCartao.mensagemEmail.Replace("[valor]", dadosMsgCartao.valor).
                    Replace("[nome]", dadosMsgCartao.nome).
                    Replace("[finalCartao]", dadosMsgCartao.finalCartao);
            } else
            {
                return $"Recebemos o pagamento no valor de R$ {dadosMsgCartao.valor} para o cliente {dadosMsgCartao.nome}";
            }            
        }

        /// <summary>
        /// The sending unit is looked up from the bill's company. A blank subject is replaced by
        /// the default, and any failure is swallowed like the SMS one.
        /// </summary>
        private static void enviaEmailPagamento(DuplicatasCliente duplicata, string email, EnvioMensagemPgtoCartao msgCartao)
        {
            try
            {
                global::Email.EnviarEmailPortal(Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa =" + duplicata.empresa)),
                    email,
                    (msgCartao.assuntoEmail != "") ? msgCartao.assuntoEmail : "Pagamento Recebido Via Cartão de Crédito",
                    retornaMensagemEmail(msgCartao),
                    null, AlteraTipoEmailPortal.DEFAULT);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only HTTP 201 is parsed. Inside it, statuscartao "200" maps to SUCESSO, "501" to
        /// CARTAOVENCIDO and any other value to ERRO. Any other HTTP status yields an object
        /// carrying only an ERRO status.
        /// </summary>
        private static dynamic processaRetornoPagar(IRestResponse response)
        {
            dynamic result = new object();

            if (response.StatusCode == HttpStatusCode.Created)
            {
                RestSharp.Serialization.Json.JsonDeserializer desserializador = new RestSharp.Serialization.Json.JsonDeserializer();

                result = desserializador.Deserialize<dynamic>(response);

                if (result["statuscartao"] == "200")
                {
                    result["status"] = StatusPagamentoCartao.SUCESSO;
                }
                else if (result["statuscartao"] == "501")
                {
                    result["status"] = StatusPagamentoCartao.CARTAOVENCIDO;
                }
                else
                {
                    result["status"] = StatusPagamentoCartao.ERRO;
                }
            }
            else
            {
                result = new ExpandoObject();
                result.status = StatusPagamentoCartao.ERRO;
            }

            return result;
        }

        /// <summary>
        /// Inserts one PagamentoCartaoPortal row from the gateway reply. When error is true, both
        /// format slots get empty strings, so the column and value lists shrink to the nine base
        /// fields. Failures are logged and rethrown so pagar can retry or give up.
        /// </summary>
        private static void gravarDadosPagamento(dynamic response, int codDuplicata, int codCliente, String chave, String credencial, bool error = false)
        {
            try
            {
                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();

                    using (SqlCommand command = new SqlCommand(String.Format(@"INSERT INTO PagamentoCartaoPortal 
                        ( 
                            CodCliente, CodDuplicata, Chave, Credencial, TokenCartao, Tid, Valor, Tarifa, DataHoraTransacao
                            {0}
                        ) 
                        VALUES
                         ( @CodCliente, @CodDuplicata, @Chave, @Credencial, @TokenCartao, @Tid, @Valor, @Tarifa, @DataHoraTransacao
                            {1}
                        )", error ? "" : @", ValorLiquido, PrevisaoCredito, Autorizacao, Autorizada, TarifaAntecipacao, TarifaTransacao, Taxa, TidConciliacao",
                            error ? "" : @", @ValorLiquido ,@PrevisaoCredito, @Autorizacao, @Autorizada, @TarifaAntecipacao, @TarifaTransacao, @Taxa, @TidConciliacao"), conexao))
                    {
                        command.Parameters.AddWithValue("@CodCliente", codCliente);
                        command.Parameters.AddWithValue("@CodDuplicata", codDuplicata);
                        command.Parameters.AddWithValue("@Chave", chave);
                        command.Parameters.AddWithValue("@Credencial", credencial);
                        command.Parameters.AddWithValue("@TokenCartao", response["token_cartao"]);
                        command.Parameters.AddWithValue("@Tid", response["tid"]);
                        // Only the first installment is read, which matches the single installment
                        // requested in getBody.
                        command.Parameters.AddWithValue("@Valor", response["dados_parcela"][0]["valor"]);
                        command.Parameters.AddWithValue("@Tarifa", response["tarifa"]);
                        // The gateway's separate date and time fields are joined and parsed as
                        // "MM/dd/yyyy HH:mm:ss". Any other format throws and sends the caller down
                        // its retry path.
                        command.Parameters.AddWithValue("@DataHoraTransacao", DateTime.ParseExact($"{response["data_transacao"]} {response["hora_transacao"]}", "MM/dd/yyyy HH:mm:ss", null));

                        if (!error)
                        {
                            command.Parameters.AddWithValue("@ValorLiquido", response["dados_parcela"][0]["valor_liquido"]);
                            command.Parameters.AddWithValue("@PrevisaoCredito", response["previsao_credito"]);
                            command.Parameters.AddWithValue("@Autorizacao", response["autorizacao"]);
                            // Stored as true only when the reply carries the string "1".
                            command.Parameters.AddWithValue("@Autorizada", response["autorizada"] == "1");
                            command.Parameters.AddWithValue("@TarifaAntecipacao", response["tarifa_antecipacao"]);
                            command.Parameters.AddWithValue("@TarifaTransacao", response["tarifa_transacao"]);
                            command.Parameters.AddWithValue("@Taxa", response["taxa"]);
                            command.Parameters.AddWithValue("@TidConciliacao", response["tid_conciliacao"]);
                        }

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Reads the unit's card-payment flag from ConfiguracoesPortal and converts it to bool.
        /// </summary>
        public static bool permitePagamentoCartaoPortal(int unidade)
        {
            return Convert.ToBoolean(Funcoes.Pesquisa("ComPor_PagamentoCartaoAtivo", "ConfiguracoesPortal", $"Uni_Codigo = {unidade}"));
        }

        /// <summary>
        /// Lists the companies of a unit whose card-payment settings have both a non-empty key and
        /// a non-empty credential. The list is empty when none qualify.
        /// </summary>
        public static List<int> possuiFormaPagamentoCartaoUnidade(int unidade)
        {
            List<int> retorno = new List<int>();

            using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
            {
                conexao.Open();

                using (SqlCommand command = new SqlCommand(@"SELECT be.Empresa FROM BancosEmpresa be
                        INNER JOIN FormasPagto fp ON (fp.CodFormaPagto = be.FormaPagamento)
                        INNER JOIN Empresas emp ON (emp.CodEmpresa = be.Empresa)
                        WHERE Bloqueto = 901 AND emp.Unidade = @unidade AND ISNULL(Chave,'') <> '' AND ISNULL(Credencial,'') <> ''", conexao))
                {
                        command.Parameters.AddWithValue("@unidade", unidade);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while(reader.Read())
                            {
                                retorno.Add(Convert.ToInt32(reader["Empresa"]));
                            }
                        }

                    return retorno;
                }
            }
        }

        /// <summary>
        /// Works on the parsed JSON copy used for logging. Every non-whitespace character of the
        /// CVV becomes a bullet. On any error an alert is logged and the body is returned, possibly
        /// only partly masked.
        /// </summary>
        public static dynamic MascaraDadosCartao(dynamic body)
        {            
            try
            {
                body.codigo_cvv = Regex.Replace(body.codigo_cvv.Value, @"\S", "•");

                // The evaluator always inserts exactly six bullets between the kept leading group
                // and the last four characters.
                MatchEvaluator evaluator = m => m.Groups[1].Value + new string('•', 6) + m.Groups[2].Value;
                                
                // A 16-character number keeps its first 6 and last 4 characters; any other length
                // keeps the first 5 and last 4, with every character between them masked.
                if (body.numero_cartao.Value.Length == 16)
                {
                    // For example, "1234567890123456" becomes "123456••••••3456".
                    body.numero_cartao.Value = Regex.Replace(body.numero_cartao.Value, @"^(.{6}).{6}(.{4})$", evaluator);
                }
                else
                {
                    // For example, the 15-character "123456789012345" becomes "12345••••••2345". A
                    // number too short for the pattern is left unchanged.
                    body.numero_cartao.Value = Regex.Replace(body.numero_cartao.Value, @"^(.{5}).+(.{4})$", evaluator);
                }
            } catch (Exception e)
            {
                LogHandler.WriteAlertLog($"Erro ao ocultar dados do cartão ({e.Message})", MethodBase.GetCurrentMethod().Name);
            }

            return body;
        }

        /// <summary>
        /// Result of pagar. CARTAOVENCIDO comes only from a gateway statuscartao of "501".
        /// </summary>
        public enum StatusPagamentoCartao
        {
            SUCESSO, ERRO, CARTAOVENCIDO
        }

        /// <summary>
        /// Carries what the confirmation messages need. usuario and senha authenticate the SMS
        /// call, and valor, nome and finalCartao fill the template placeholders.
        /// </summary>
        public struct EnvioMensagemPgtoCartao
        {
            public string usuario;
            public string senha;
            public string mensagemSms;
            public string assuntoEmail;
            public string mensagemEmail;
            public string valor;
            public string nome;
            public string finalCartao;
        }
    }
}
