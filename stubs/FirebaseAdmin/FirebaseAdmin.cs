// Stand-in for the FirebaseAdmin SDK (Firebase Cloud Messaging), which is not served: only the members
// the code calls. Each message is posted to the local stand-in of the push service, whose address is
// the appSetting "firebaseMessagingUrl" (default http://127.0.0.1:8089/):
//   POST {url}v1/projects/{projectId}/messages:send   body {"message":{"token":"...","data":{...}}}
//   answer 2xx {"name":"projects/{projectId}/messages/{id}"}; any other answer fails that message.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseAdmin
{
    public sealed class AppOptions
    {
        public GoogleCredential Credential { get; set; }

        public string ProjectId { get; set; }
    }

    public sealed class FirebaseApp
    {
        private static FirebaseApp padrao;

        private FirebaseApp(AppOptions options)
        {
            Options = options;
        }

        public AppOptions Options { get; private set; }

        public static FirebaseApp DefaultInstance
        {
            get { return padrao; }
        }

        public static FirebaseApp Create(AppOptions options)
        {
            // A second call silently replaces the default app in this stub, unlike FirebaseAdmin,
            // which throws because the default app already exists.
            padrao = new FirebaseApp(options);
            return padrao;
        }

        internal string ProjetoId()
        {
            return Options.ProjectId ?? (Options.Credential?.UnderlyingCredential as ServiceAccountCredential)?.ProjectId;
        }
    }
}

namespace FirebaseAdmin.Messaging
{
    public sealed class Message
    {
        public string Token { get; set; }

        public IReadOnlyDictionary<string, string> Data { get; set; }
    }

    public sealed class SendResponse
    {
        public string MessageId { get; internal set; }

        /// <summary>
        /// In this stub this holds a plain Exception carrying the error response body, or the
        /// HttpRequestException. FirebaseAdmin gives a FirebaseMessagingException instead.
        /// </summary>
        public Exception Exception { get; internal set; }

        public bool IsSuccess
        {
            get { return MessageId != null; }
        }
    }

    public sealed class BatchResponse
    {
        internal BatchResponse(IReadOnlyList<SendResponse> responses)
        {
            Responses = responses;
        }

        public IReadOnlyList<SendResponse> Responses { get; private set; }

        public int SuccessCount
        {
            get { return Responses.Count(r => r.IsSuccess); }
        }

        public int FailureCount
        {
            get { return Responses.Count - SuccessCount; }
        }
    }

    public sealed class FirebaseMessaging
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly FirebaseApp app;

        private FirebaseMessaging(FirebaseApp app)
        {
            this.app = app;
        }

        /// <summary>The messaging of the default app; null while no default app was created.</summary>
        public static FirebaseMessaging DefaultInstance
        {
            get { return FirebaseApp.DefaultInstance == null ? null : new FirebaseMessaging(FirebaseApp.DefaultInstance); }
        }

        public async Task<BatchResponse> SendEachAsync(IEnumerable<Message> messages)
        {
            var lista = messages.ToList();
            // Only an empty list is rejected in this stub. FirebaseAdmin also refuses more than
            // 500 messages and checks each message's target.
            if (lista.Count == 0)
            {
                throw new ArgumentException("At least one message is required.");
            }

            string url = (ConfigurationManager.AppSettings["firebaseMessagingUrl"] ?? "http://127.0.0.1:8089/").TrimEnd('/')
                + "/v1/projects/" + app.ProjetoId() + "/messages:send";

            var respostas = new List<SendResponse>();
            foreach (var message in lista)
            {
                var corpo = JsonConvert.SerializeObject(new { message = new { token = message.Token, data = message.Data } });
                var resposta = new SendResponse();
                try
                {
                    using (var retorno = await http.PostAsync(url, new StringContent(corpo, Encoding.UTF8, "application/json")))
                    {
                        string texto = await retorno.Content.ReadAsStringAsync();
                        if (retorno.IsSuccessStatusCode)
                        {
                            resposta.MessageId = (string)JObject.Parse(texto)["name"];
                        }
                        else
                        {
                            resposta.Exception = new Exception(texto);
                        }
                    }
                }
                catch (HttpRequestException e)
                {
                    resposta.Exception = e;
                }
                respostas.Add(resposta);
            }
            return new BatchResponse(respostas);
        }
    }
}
