/*
 * Wraps the send and login endpoints of an HTTP messaging API across three generations of its
 * routes: GetToken and the v4 senders, the v1 senders, and the v3 senders. The v4 senders
 * authenticate with a bearer token, which GetToken returns in Token, and the v1 and v3 senders
 * pass an api_key query value instead. Each method follows the same steps. It builds a POST
 * request, forces TLS 1.2 process-wide, and executes it synchronously. It then reads the body as
 * dynamic JSON, decides Success by rules that differ per API generation, and copies the method,
 * URL, raw body, numeric status and a text dump of the request parameters into the result. The
 * only state the methods share is the static ServicePointManager protocol setting.
 */
using BrariFen.Commands.Results;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace BrariFen.Services
{
    /// <summary>
    /// Every method here builds a new RestClient per call, never throws to the caller, and always
    /// returns an SyvaniaCommandResult; failures come back as Success false with a Notification
    /// holding the reason.
    /// </summary>
    class SyvaniaService
    {
        /// <summary>
        /// Logs in and extracts the bearer token plus the first campaign entry of the user. Unlike
        /// the senders, success here depends only on the HTTP status and never on a success field
        /// in the body.
        /// </summary>
        public static SyvaniaCommandResult GetToken(string urlBase, string email, string senha)
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                // Email and password travel as query-string values, not in a JSON body.
                var request = new RestRequest("api/v4/auth/login", Method.POST);
                // SecurityProtocol is a static, process-wide setting. Assigning it replaces the
                // allowed protocol set for every later connection in the process, not only this
                // client, and it must run before Execute opens the connection.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;

                //Montando a query string
                request.AddQueryParameter("email", email);
                request.AddQueryParameter("password", senha);

                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                // Without a target type, DeserializeObject returns a JToken. Reading a missing
                // member of a JObject through dynamic yields null, which the null checks below
                // rely on. A body that is not valid JSON throws here and ends in the catch.
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // Only status 200 counts. For example, a 201 or 204 reply is reported as a failure
                // even if it carries a token.
                result.Success = response.StatusCode == System.Net.HttpStatusCode.OK;
                // When the body has no token member, Token stays null rather than empty.
                result.Token = resutadoJson.token != null ? resutadoJson.token : null;
                // Both levels are checked because a reply without user, or a user without
                // campaigns, must leave AttendenceId unset instead of throwing.
                if (resutadoJson.user != null && resutadoJson.user.campaigns != null)
                {
                    // The dynamic-to-JArray conversion throws if campaigns is an object or a
                    // scalar, which sends control to the catch.
                    JArray listaCampanas = resutadoJson.user.campaigns;
                    if (listaCampanas.Count > 0)
                    {
                        // Only the first element is kept. For campaigns [17, 23], AttendenceId
                        // becomes "17". If the element is an object, ToString yields its JSON text
                        // rather than a single id.
                        result.AttendenceId = listaCampanas[0].ToString();
                    }
                }
                result.Method = request.Method.ToString();
                result.Url = string.Format("{0}{1}", client.BaseUrl, request.Resource);
                result.Response = response.Content.ToString();
                // The enum converts to its numeric value, so NotFound becomes 404.
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Token gerado com sucesso";
                }

                // A separate if rather than an else; the outcome is the same because Success is
                // not touched in between.
                if (!result.Success)
                {
                    result.Message = "Não foi possível gerar o token";
                    // The notification takes the first non-null of response, result and error, and
                    // falls back to an empty string when the body has none of them.
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.response != null ? resutadoJson.response : resutadoJson.result != null ? resutadoJson.result : resutadoJson.error != null ? resutadoJson.error : ""
                    });
                }

                // Every parameter added to the request is listed, query values and headers
                // included, each formatted as "name : value " with a trailing space. Here that
                // means the email and password query values.
                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                // Only Success, Message and Notifications are set, so Method, Url, StatusCode,
                // Response and Parameters keep their defaults. The Notifications = { ... } form
                // adds to the list the constructor already created.
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível gerar o token",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

        /// <summary>
        /// Sends a text plus lead data as one JSON body to send_plus. The HSM, agent and attendance
        /// fields are always written, even when left at their empty defaults.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV4Plus(string urlBase, string token, string canal, string telefone, int fecharSessao, string nome, string email, string finalNumber, string jsonVariaveis, int isHsm = 0, string hsmTemplateName = "", string agent = "", string attendanceId = "")
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v4/message/send_plus", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;
                // The token is appended after "Bearer "; an empty token yields the header value
                // "Bearer ".
                request.AddHeader("Authorization", "Bearer " + token);


                //Montando o body
                Dictionary<string, object> variaveisObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(Regex.Replace(jsonVariaveis, @"(?<!\\)\'", "\""));

                // The anonymous property names are the wire field names. platform_id carries
                // telefone, while lead.phone carries finalNumber under a fixed area_code of "55",
                // and the parsed variables are re-serialized under lead.variables.
                string json = JsonConvert.SerializeObject(new
                {
                    platform_id = telefone,
                    type = "text",
                    agent = agent,
                    channel_key = canal,
                    close_session = fecharSessao,
                    hsm_template = hsmTemplateName,
                    attendance_id = attendanceId,
                    is_hsm = isHsm,
                    lead = new { name = nome, email = email, area_code = "55", phone = finalNumber, variables = variaveisObj }
                }, Formatting.Indented);

                // The already serialized, indented JSON string is handed to AddJsonBody as the
                // body.
                request.AddJsonBody(json);

                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // A success member in the body overrides the HTTP status. For example, a 200 reply
                // with "success": false is a failure, and the status check is used only when the
                // body has no success member.
                result.Success = resutadoJson.success != null ? resutadoJson.success : response.StatusCode == System.Net.HttpStatusCode.OK;
                result.Method = request.Method.ToString();
                result.Url = string.Format("{0}{1}", client.BaseUrl, request.Resource);
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Mensagem de texto enviada com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar a mensagem de texto";
                    // v4 replies are read only for an error member; any other shape gets the fixed
                    // fallback text.
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.error != null ? resutadoJson.error : "Estrutura de retorno não identificada"
                    });
                }

                // Because the Authorization header is a request parameter, the listed entries
                // include the bearer token line.
                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar a mensagem de texto",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

        /// <summary>
        /// Sends plain text to the v4 send resource as individual request parameters instead of a
        /// JSON body. The channel goes under channel_id here, not channel_key as in send_plus.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV4(string urlBase, string token, string canal, string telefone, string mensagem, int fecharSessao, string agent = "", string attendanceId = "")
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v4/message/send", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;
                request.AddHeader("Authorization", "Bearer " + token);

                //Body
                request.AddParameter("platform_id", telefone);
                request.AddParameter("channel_id", canal);
                request.AddParameter("message", mensagem);
                request.AddParameter("type", "text");
                request.AddParameter("close_session", fecharSessao);
                // Agent and attendance_id are left out entirely when null or empty, unlike
                // send_plus, which always sends them.
                if (!string.IsNullOrEmpty(agent))
                    request.AddParameter("agent", agent);

                if (!string.IsNullOrEmpty(attendanceId))
                    request.AddParameter("attendance_id", attendanceId);

                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // Same rule as send_plus: a body success member wins, and the status check runs
                // only when it is absent.
                result.Success = resutadoJson.success != null ? resutadoJson.success : response.StatusCode == System.Net.HttpStatusCode.OK;
                result.Method = request.Method.ToString();
                result.Url = string.Format("{0}{1}", client.BaseUrl, request.Resource);
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Mensagem de texto enviada com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar a mensagem de texto";
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.error != null ? resutadoJson.error : "Estrutura de retorno não identificada"
                    });
                }

                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar a mensagem de texto",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

        /// <summary>
        /// Posts to the same send resource as SendMessageV4 but with type "media", the file under
        /// "file" and the caption under "legend". agent and attendanceId have no defaults here, yet
        /// are still skipped when empty.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV4(string urlBase, string token, string canal, string telefone, string caminhoArquivo, string legenda, int fecharSessao, string agent, string attendanceId)
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v4/message/send", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;
                request.AddHeader("Authorization", "Bearer " + token);

                //Body
                request.AddParameter("platform_id", telefone);
                request.AddParameter("channel_id", canal);
                // The file is taken from a local path and attached as a multipart part named
                // "file".
                request.AddFile("file", caminhoArquivo); ;
                request.AddParameter("legend", legenda);
                request.AddParameter("type", "media");
                request.AddParameter("close_session", fecharSessao);
                if (!String.IsNullOrEmpty(agent))
                    request.AddParameter("agent", agent);

                if (!String.IsNullOrEmpty(attendanceId))
                    request.AddParameter("attendance_id", attendanceId);

                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                result.Success = resutadoJson.success != null ? resutadoJson.success : response.StatusCode == System.Net.HttpStatusCode.OK;
                result.Method = request.Method.ToString();
                result.Url = client.BaseUrl.ToString() + request.Resource.ToString();
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Arquivo enviado com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar o arquivo";
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.error != null ? resutadoJson.error : "Estrutura de retorno não identificada"
                    });
                }

                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar o arquivo",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

        /// <summary>
        /// Sends text through the v1 resource, authenticated by the api_key query value. The phone
        /// number goes under "number" and session state under "in_session".
        /// </summary>
        public static SyvaniaCommandResult SendMessageV1(string urlBase, string apiKey, string canal, string agente, string telefone, string mensagem, bool manterSessaoAberta)
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v1/message/send", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;

                //Montando a query string
                request.AddQueryParameter("api_key", apiKey);


                //Body
                request.AddParameter("number", telefone);
                request.AddParameter("message", mensagem);
                request.AddParameter("channel_key", canal);
                request.AddParameter("agent", agente);
                // Convert.ToInt32 turns true into 1 and false into 0.
                request.AddParameter("in_session", Convert.ToInt32(manterSessaoAberta));

                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // For v1 and v3, only the body decides success. A reply without a success member
                // counts as failure even at HTTP 200, though the status code is still recorded.
                result.Success = resutadoJson.success != null ? resutadoJson.success : false;
                result.Method = request.Method.ToString();
                result.Url = client.BaseUrl.ToString() + request.Resource.ToString();
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Mensagem de texto enviada com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar a mensagem de texto";
                    // v1 and v3 replies are searched for response and then result, with an empty
                    // string when neither exists.
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.response != null ? resutadoJson.response : resutadoJson.result != null ? resutadoJson.result : ""
                    });
                }

                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar a mensagem de texto",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

        /// <summary>
        /// Uploads a local file to the v1 media resource, sending the bare file name as a separate
        /// "filename" field alongside the file part "media".
        /// </summary>
        public static SyvaniaCommandResult SendMediaV1(string urlBase, string apiKey, string canal, string agente, string telefone, string caminhoArquivo, bool manterSessaoAberta)
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v1/message/media", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;

                //Montando a query string
                request.AddQueryParameter("api_key", apiKey);


                //Body
                request.AddParameter("number", telefone);
                // Path.GetFileName strips the folders, so "C:\tmp\foto.jpg" sends "foto.jpg",
                // while the full path still goes to AddFile.
                request.AddParameter("filename", Path.GetFileName(caminhoArquivo));
                request.AddFile("media", caminhoArquivo);
                request.AddParameter("channel_key", canal);
                request.AddParameter("agent", agente);
                request.AddParameter("in_session", Convert.ToInt32(manterSessaoAberta));

                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // Same body-only success rule as SendMessageV1.
                result.Success = resutadoJson.success != null ? resutadoJson.success : false;
                result.Method = request.Method.ToString();
                result.Url = client.BaseUrl.ToString() + request.Resource.ToString();
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Arquivo enviado com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar o arquivo";
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.response != null ? resutadoJson.response : resutadoJson.result != null ? resutadoJson.result : ""
                    });
                }

                // The api_key query value is among the listed parameters.
                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar o arquivo",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }


        /// <summary>
        /// Sends text through the v3 sendTextMessage resource. The phone number goes under
        /// "identificador", and platform_id is a fixed "1", whereas the v4 senders put the phone in
        /// platform_id.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV3(string urlBase, string apiKey, string canal, string agente, string telefone, string mensagem)
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v3/message/sendTextMessage", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;

                //Montando a query string
                request.AddQueryParameter("api_key", apiKey);

                //Body
                request.AddParameter("identificador", telefone);
                request.AddParameter("message", mensagem);
                request.AddParameter("channel_key", canal);
                request.AddParameter("agent", agente);
                // Always the literal "1", whatever the channel or number.
                request.AddParameter("platform_id", "1");


                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // Same body-only success rule as the v1 senders.
                result.Success = resutadoJson.success != null ? resutadoJson.success : false;
                result.Method = request.Method.ToString();
                result.Url = client.BaseUrl.ToString() + request.Resource.ToString();
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Mensagem de texto enviada com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar a mensagem de texto";
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.response != null ? resutadoJson.response : resutadoJson.result != null ? resutadoJson.result : ""
                    });
                }

                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar a mensagem de texto",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

        /// <summary>
        /// Uploads a file with the v3-style fields (identificador, fixed platform_id) but posts to
        /// the v1 sendMedia resource.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV3(string urlBase, string apiKey, string canal, string agente, string telefone, string caminhoArquivo)
        {
            try
            {
                //Montando o objeto para fazer a chamada, passando a url base 
                var client = new RestClient(urlBase);
                var request = new RestRequest("api/v1/message/sendMedia", Method.POST);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                request.RequestFormat = DataFormat.Json;

                //Montando a query string
                request.AddQueryParameter("api_key", apiKey);


                //Body
                request.AddParameter("identificador", telefone);
                // The file part "media" is added with a null content type argument.
                request.AddFile("media", caminhoArquivo, null);
                // type_midia is always "files", whatever the kind of file.
                request.AddParameter("type_midia", "files");
                request.AddParameter("channel_key", canal);
                request.AddParameter("agent", agente);
                request.AddParameter("platform_id", "1");


                //Executando, obtendo resposta e convertendo para dynamic
                var response = client.Execute(request);
                dynamic resutadoJson = JsonConvert.DeserializeObject(response.Content);

                //Retorno
                var result = new SyvaniaCommandResult();
                // Same body-only success rule as the other v1 and v3 senders.
                result.Success = resutadoJson.success != null ? resutadoJson.success : false;
                result.Method = request.Method.ToString();
                result.Url = client.BaseUrl.ToString() + request.Resource.ToString();
                result.Response = response.Content.ToString();
                result.StatusCode = Convert.ToInt32(response.StatusCode);

                if (result.Success)
                {
                    result.Message = "Arquivo enviado com sucesso";
                }

                if (!result.Success)
                {
                    result.Message = "Não foi possível enviar o arquivo";
                    result.Notifications.Add(new Notification()
                    {
                        Message = resutadoJson.response != null ? resutadoJson.response : resutadoJson.result != null ? resutadoJson.result : ""
                    });
                }

                foreach (var p in request.Parameters)
                {
                    result.Parameters.Add(string.Format("{0} : {1} ", p.Name, p.Value));
                }

                return result;
            }
            catch (Exception ex)
            {
                // As in the other catches, only the failure message and the exception text are
                // filled in.
                return new SyvaniaCommandResult()
                {
                    Success = false,
                    Message = "Não foi possível enviar o arquivo",
                    Notifications = { new Notification() { Message = ex.Message } }
                };
            }
        }

    }
}
