/*
 * Sends one SMS through an HTTP gateway in two calls. It first authenticates with email and
 * password to get a bearer token. Then it posts the message with that token. ProcessarEnvioSms is
 * the entry point and stops early with BadRequest when no token is obtained. Known HTTP statuses
 * from the send call are mapped to fixed Portuguese messages. Exceptions in either call are logged
 * and rethrown with the class and method name prefixed.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Reflection;
using System.Net;
using WebApiServiceMobile.Controllers.Sms.Commands;
using WebApiServiceMobile.Controllers.Sms.Dto;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Controllers.Sms.Services
{
    public class SmsInsideService
    {
        /// <summary>
        /// Both requests build their client from this single base address.
        /// </summary>
        private static string GetUrl()
        {
            return "https://gateway.notifica.example";
        }

        public static EnviarSmsCommandResult ProcessarEnvioSms(string email, string senha, string telefone, string mensagem)
        {
            // A fresh token is requested for every message. No token is cached between calls.
            var token = GerarToken(email, senha);

            // GerarToken returns empty on a non-200 reply and may return null when the reply lacks
            // access_token. Both cases stop here before any send is attempted.
            if (string.IsNullOrWhiteSpace(token))
            {
                return new EnviarSmsCommandResult
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Result = "Não foi possível gerar o token, verifique os dados de acesso"
                };
            }

            var retorno = EnviarSms(token, telefone, mensagem);

            return retorno;
        }

        /// <summary>
        /// Método responsável por obter o token junto a API de sms
        /// </summary>
        /// <param name="email">E-mail de acesso à API de sms</param>
        /// <param name="senha">Senha de acesso à API de sms</param>
        /// <returns>
        /// Token de acesso gerado/resgatado
        /// </returns>
        private static string GerarToken(string email, string senha)
        {
            try
            {
                // The email and password go as plain parameters under a form-urlencoded header,
                // not as a JSON body, even though RequestFormat is Json.
                var restClient = new RestClient(new Uri(GetUrl()));
                var restRequest = new RestRequest("v1/auth/authenticate", Method.POST);
                // This sets the process-wide ServicePointManager protocol to TLS 1.2 before the
                // call. The setting then applies to every later outgoing connection in the
                // process.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                restRequest.RequestFormat = DataFormat.Json;
                restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                restRequest.AddParameter("email", email);
                restRequest.AddParameter("password", senha);

                var response = restClient.Execute(restRequest);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The body is read dynamically, and access_token becomes the returned string.
                    // A reply without that field yields null.
                    return JsonConvert.DeserializeObject<dynamic>(response.Content).access_token;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                // The rethrown exception carries only the prefixed message. Nothing in this class
                // or SmsHandler catches it, so it reaches the caller of SmsHandler.EnviarSms.
                throw new Exception($"Classe: {nameof(SmsInsideService)} / Método: {nameof(GerarToken)} {ex.Message}");
            }
        }

        private static EnviarSmsCommandResult EnviarSms(string token, string telefone, string mensagem)
        {
            try
            {
                // Result stays null unless one of the four handled statuses matches. The final
                // fallback relies on this.
                EnviarSmsCommandResult result = null;
                var restClient = new RestClient(new Uri(GetUrl()));
                var restRequest = new RestRequest("api/v1/single-sms", Method.POST);
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                restRequest.RequestFormat = DataFormat.Json;
                restRequest.AddHeader("Content-Type", "application/json");
                restRequest.AddHeader("Authorization", $"Bearer {token}");
                // The phone loses parentheses and hyphens but keeps spaces: "(11) 98765-4321"
                // becomes "11 987654321". The sender name is fixed, and a null phone throws into
                // the catch.
                restRequest.AddJsonBody(new
                {
                    sendSmsRequest = new SendSmsRequest
                    {
                        From = "Notifica",
                        To = telefone.Replace("(", "").Replace(")", "").Replace("-", ""),
                        Msg = mensagem
                    }
                });
                var response = restClient.Execute(restRequest);

                // The status checks are separate ifs, but the codes are distinct, so at most one
                // of them assigns result.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // On 200 the detail description becomes the result text. A 200 body without
                    // sendSmsResponse throws here and is rethrown by the catch.
                    var resultSms = JsonConvert.DeserializeObject<SendSingleSmsResponse>(response.Content);
                    result = new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.OK,
                        Result = resultSms.SendSmsResponse.DetailDescription
                    };
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    result = new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.Forbidden,
                        Result = "Acesso proibido"
                    };
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    result = new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.Unauthorized,
                        Result = "Acesso não autorizado"
                    };
                }

                if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    result = new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = "Ocorreu uma falha ao enviar o sms"
                    };
                }

                // Any status not handled above, such as 500, is passed through unchanged with a
                // generic failure message.
                return result ?? new EnviarSmsCommandResult
                {
                    StatusCode = response.StatusCode,
                    Result = "Ocorreu uma falha ao enviar o sms"
                };
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($"Classe: {nameof(SmsInsideService)} / Método: {nameof(EnviarSms)} {ex.Message}");
            }
        }
    }
}
