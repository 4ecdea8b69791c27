/*
 * Tokenizes credit cards with an external payment gateway over REST and can revalidate a stored
 * token. TokenizarCartao and ValidarCartao each build a RestRequest through a private builder
 * pair: the request with headers, then a dynamic JSON body. Each executes the request
 * synchronously and reads the reply into TokenizarCartaoResponse. Each records the call with
 * Funcoes.gravaEventoAPI, after passing the sent body through PagamentoCartao.MascaraDadosCartao.
 * Both body builders upper-case the name on the caller's CartaoCredito as a side effect.
 * ValidarDadosGravacao and ValidarCartaoCreditoPortal are standalone checks that do not touch the
 * gateway.
 */
using GeradorRelatorios;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Data.SqlTypes;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using System.Diagnostics;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.PortalDoCliente;
using WebApiServiceMobile.Exceptions;
using System.Text.RegularExpressions;
using System.Reflection;

namespace PortalProspectConfig
{
    public class PortalCartao
    {
        /// <summary>
        /// The credential is placed in every request route and in the tokenization body, and the
        /// key is sent as the X-CHAVE header and also as a body field when tokenizing.
        /// </summary>
        static string _credencialInside = "YOUR_PJBANK_CREDENTIAL";
        static string _chaveInside = "YOUR_PJBANK_KEY";
        static string _urlV1 = "https://api.pjbank.com.br";
        /// <summary>
        /// Used only to build the URLs written to the event log by TokenizarCartao; every request
        /// itself goes to _urlV1.
        /// </summary>
        static string _urlV2 = "https://pjbank.com.br/api/v2";        

        /// <summary>
        /// Returns false at the first blank required field instead of propagating. The
        /// ArgumentNullException only moves control to the catch, and its message is discarded. A
        /// null card also ends in the catch and returns false.
        /// </summary>
        public static bool ValidarDadosGravacao(CartaoCredito cartao)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cartao.nome))
                    throw new ArgumentNullException("Nome no cartão");

                if (string.IsNullOrWhiteSpace(cartao.numero))
                    throw new ArgumentNullException("Número do cartão");

                if (string.IsNullOrWhiteSpace(cartao.expiracao))
                    throw new ArgumentNullException("Vencimento");

                if (string.IsNullOrWhiteSpace(cartao.ccv))
                    throw new ArgumentNullException("CVC");

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the gateway token only when both the HTTP status and the status inside the JSON
        /// body are 200 or 201. For example, HTTP 200 with a body status of 400 is a failure whose
        /// message comes from Msg. Failures throw CartaoInvalidoException after logging.
        /// </summary>
        public static string TokenizarCartao(CartaoCredito cartao)
        {
            try
            {
                var route = string.Format("/recebimentos/{0}/tokens", _credencialInside);
                IRestClient client = new RestClient(string.Format("{0}{1}", _urlV1, route));
                var request = CriarRequisicaoTokenizacao(cartao);
                var responseTask = client.Execute(request);
                // Json.NET returns null for empty content, so reading Status then throws, and that
                // exception reaches the general catch below.
                TokenizarCartaoResponse response = JsonConvert.DeserializeObject<TokenizarCartaoResponse>(responseTask.Content);
                // Re-reads the JSON actually sent so the log entry is built from the request body
                // after it passes through MascaraDadosCartao, not from the card object.
                dynamic cartaoEnviado = JsonConvert.DeserializeObject(request.Body.Value.ToString());
                cartaoEnviado = PagamentoCartao.MascaraDadosCartao(cartaoEnviado);

                if ((responseTask.StatusCode != HttpStatusCode.Created && responseTask.StatusCode != HttpStatusCode.OK)
                    || (response.Status != HttpStatusCode.Created && response.Status != HttpStatusCode.OK))
                {
                    // The transport ErrorMessage is preferred only when the HTTP status is neither
                    // 200 nor 201 and that message is non-blank; otherwise the gateway's own Msg
                    // is used.
                    var mensagemErro = responseTask.StatusCode != HttpStatusCode.OK && responseTask.StatusCode != HttpStatusCode.Created
                        && !string.IsNullOrWhiteSpace(responseTask.ErrorMessage) ? responseTask.ErrorMessage : response.Msg;

                    Trace.WriteLine(mensagemErro);
                    // The logged status is the HTTP status unless that is exactly 200, in which
                    // case the body status is logged. HTTP 201 with a body status of 400 logs
                    // "Created".
                    Funcoes.gravaEventoAPI("Portal", "PJBank", "POST", string.Format("{0}{1}", _urlV2, route), cartaoEnviado.ToString(), "", mensagemErro, responseTask.StatusCode != HttpStatusCode.OK ? responseTask.StatusCode.ToString() : response.Status.ToString(), responseTask.Content);
                    throw new CartaoInvalidoException(mensagemErro);
                }

                Funcoes.gravaEventoAPI("Portal", "PJBank", "POST", string.Format("{0}{1}", _urlV2, route), cartaoEnviado.ToString(), "", response.Status.ToString(), Convert.ToString(response.Status), responseTask.Content);
                return response.TokenCartao;
            }
            catch(CartaoInvalidoException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Network, deserialization and other unexpected errors are written to the error
                // log with method and class names, recorded as an API event, then rethrown.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                Funcoes.gravaEventoAPI("Portal", "PJBank", "POST", string.Format("{0}/tokenizar", _urlV2), "", "", ex.Message, "", ex.Message);
                throw ex;
            }
        }

        private static RestRequest CriarRequisicaoTokenizacao(CartaoCredito cartao)
        {
            RestRequest request = new RestRequest(Method.POST);
            // RestSharp timeouts are in milliseconds, so this is 100 seconds.
            request.Timeout = 100000;
            request.AddHeader("content-type", "application/json");
            request.AddHeader("X-CHAVE", _chaveInside);
            // This assigns the process-wide ServicePointManager setting, replacing any other
            // enabled protocols for every later connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            request.RequestFormat = DataFormat.Json;

            var body = CriarDadosTokenizacao(cartao);

            request.AddJsonBody(body);

            return request;
        }

        private static object CriarDadosTokenizacao(CartaoCredito cartao)
        {
            dynamic body = new System.Dynamic.ExpandoObject();
            body.credencial = _credencialInside;
            body.chave = _chaveInside;
            body.nome_cartao = cartao.nome.ToString().ToUpper();

            cartao.nome = !string.IsNullOrWhiteSpace(cartao.nome) ? cartao.nome.ToString().ToUpper() : string.Empty;

            // When numeroCript is present, both the number and the CVV are decrypted with
            // expiracao as the second argument. The CVV branch also depends on numeroCript, not on
            // ccv.
            body.numero_cartao = string.IsNullOrWhiteSpace(cartao.numeroCript) ? cartao.numero : CartaoCredito.decrypt(cartao.numeroCript, cartao.expiracao);
            // Expects the month in the first two characters and the year after a one-character
            // separator: "08/2027" gives "08" and "2027". Fewer than three characters throws.
            body.mes_vencimento = cartao.expiracao.Substring(0, 2);
            body.ano_vencimento = cartao.expiracao.Substring(3);
            body.codigo_cvv = string.IsNullOrWhiteSpace(cartao.numeroCript) ? cartao.ccv : CartaoCredito.decrypt(cartao.ccv, cartao.expiracao);
            // Keeps digits only: "123.456.789-09" becomes "12345678909".
            body.cpf_cartao = !string.IsNullOrWhiteSpace(cartao.documento) ? Regex.Replace(cartao.documento, @"[^0-9]", "") : string.Empty;
            body.email_cartao = !string.IsNullOrWhiteSpace(cartao.email) ? cartao.email : string.Empty;

            return body;
        }

        /// <summary>
        /// Sends a PUT to the existing token's route. Only HTTP 200 together with a body status of
        /// 200 returns true; 201 counts as failure here. Unexpected exceptions are logged and
        /// rethrown rather than returned as false.
        /// </summary>
        public static bool ValidarCartao(CartaoCredito cartao, string token)
        {
            try
            {
                var route = string.Format("/recebimentos/{0}/tokens/{1}", _credencialInside, token);
                IRestClient client = new RestClient(string.Format("{0}{1}", _urlV1, route));
                var request = CriarRequisicaoValidacaoTokenizacao(cartao);
                var responseTask = client.Execute(request);
                TokenizarCartaoResponse response = JsonConvert.DeserializeObject<TokenizarCartaoResponse>(responseTask.Content);
                dynamic cartaoEnviado = JsonConvert.DeserializeObject(request.Body.Value.ToString());
                cartaoEnviado = PagamentoCartao.MascaraDadosCartao(cartaoEnviado);

                if (responseTask.StatusCode != HttpStatusCode.OK || response.Status != HttpStatusCode.OK)
                {
                    // Unlike tokenization, the transport ErrorMessage is used whenever the HTTP
                    // status is not 200, even if it is blank.
                    var mensagemErro = responseTask.StatusCode != HttpStatusCode.OK ? responseTask.ErrorMessage : response.Msg;
                    Trace.WriteLine(mensagemErro);
                    // The key header is logged as asterisks so the log never holds its value.
                    Funcoes.gravaEventoAPI("Portal", "PJBank", "PUT", string.Format("{0}{1}", _urlV1, route), cartaoEnviado.ToString(), "X-CHAVE: ***", mensagemErro, responseTask.StatusCode != HttpStatusCode.OK ? responseTask.StatusCode.ToString() : response.Status.ToString(), responseTask.Content);
                    return false;
                }

                Funcoes.gravaEventoAPI("Portal", "PJBank", "PUT", string.Format("{0}{1}", _urlV1, route), cartaoEnviado.ToString(), "X-CHAVE: ***", response.Status.ToString(), Convert.ToString(response.Status), responseTask.Content);
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                Funcoes.gravaEventoAPI("Portal", "PJBank", "PUT", string.Format("{0}/recebimentos/{1}/tokens/{2}", _urlV1, _credencialInside, token), "", "X-CHAVE: ***", ex.Message, "", ex.Message);
                throw ex;
            }
        }

        private static RestRequest CriarRequisicaoValidacaoTokenizacao(CartaoCredito cartao)
        {
            RestRequest request = new RestRequest(Method.PUT);
            request.Timeout = 100000;
            request.AddHeader("content-type", "application/json");
            request.AddHeader("X-CHAVE", _chaveInside);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            request.RequestFormat = DataFormat.Json;

            var body = CriarDadosValidacaoTokenizacao(cartao);

            request.AddJsonBody(body);

            return request;
        }

        /// <summary>
        /// Same card fields as tokenization, but without credencial or chave, plus validar_cartao
        /// set to 1.
        /// </summary>
        private static object CriarDadosValidacaoTokenizacao(CartaoCredito cartao)
        {
            dynamic body = new System.Dynamic.ExpandoObject();
            cartao.nome = cartao.nome.ToString().ToUpper();
            body.nome_cartao = cartao.nome;
            body.numero_cartao = string.IsNullOrWhiteSpace(cartao.numeroCript) ? cartao.numero : CartaoCredito.decrypt(cartao.numeroCript, cartao.expiracao);
            body.mes_vencimento = cartao.expiracao.Substring(0, 2);
            body.ano_vencimento = cartao.expiracao.Substring(3);
            body.codigo_cvv = string.IsNullOrWhiteSpace(cartao.numeroCript) ? cartao.ccv : CartaoCredito.decrypt(cartao.ccv, cartao.expiracao);
            body.cpf_cartao = !string.IsNullOrWhiteSpace(cartao.documento) ? Regex.Replace(cartao.documento, @"[^0-9]", "") : string.Empty;
            body.email_cartao = !string.IsNullOrWhiteSpace(cartao.email) ? cartao.email : string.Empty;
            body.validar_cartao = 1;
            return body;
        }

        /// <summary>
        /// codUnidade is concatenated into the filter, and whatever Funcoes.Pesquisa returns goes
        /// through Convert.ToBoolean, so the stored value must be convertible to a boolean.
        /// </summary>
        public static bool ValidarCartaoCreditoPortal(int codUnidade)
        {
            return Convert.ToBoolean(Funcoes.Pesquisa("ConfigPortalValidaCartaoCredito", "ConfiguracoesPortal", "uni_codigo = " + codUnidade, false));
        }

        /// <summary>
        /// token_cartao is mapped explicitly. Status and Msg rely on Json.NET's case-insensitive
        /// name matching, and a numeric status converts straight into HttpStatusCode.
        /// </summary>
        private class TokenizarCartaoResponse
        {
            [JsonProperty("token_cartao")]
            public string TokenCartao { get; set; }
            public HttpStatusCode Status { get; set; }
            public string Msg { get; set; }
        }
    }
}
