using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Reflection;
using System.Web;
using WebApiServiceMobile.Models.V2.SigmaModels.Cloud;
using WebApiServiceMobile.Models.V2.SigmaModels.Request;

namespace WebApiServiceMobile.Models.V2.SigmaModels
{
    public partial class DadosInstalacao : SigmaCloudRequest
    {

        #region [ Métodos - API CLOUD ]
        /// <summary>
        /// Returns the service's account JSON as an untyped Newtonsoft object; any failure,
        /// including an unconfigured company, surfaces only as a generic JsonException.
        /// </summary>
        public static object ConsultaDadosInstalacaoCloud(int accountId, int empresaSigma)
        {
            string strAuth = "";

            try
            {
                strAuth = Cloud.SigmaCloud.ConexaoSigma(empresaSigma);
                // An empty credential means the company has no cloud client configured; failing
                // here avoids an unauthenticated call.
                if (string.IsNullOrEmpty(strAuth)) throw new Exception($"Cliente Sigma Cloud não configurado no Service.");

                var client = new RestClient(SigmaCloud.URL + "v4/accounts/" + accountId);

                var request = new RestRequest(Method.GET);
                request.AddHeader("Authorization", strAuth);

                var response = client.Execute(request);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Error bodies are read dynamically for status and messageKey; a non-JSON body
                    // throws here and still ends in the catch below.
                    dynamic erroJson = JsonConvert.DeserializeObject(response.Content);
                    throw new Exception($"O servidor SigmaCloud retornou o erro: " + erroJson.status + " - " + erroJson.messageKey);
                }

                return JsonConvert.DeserializeObject(response.Content);

            }
            catch (Exception ex)
            {
                // The detailed message is logged here because the rethrown exception carries only
                // generic text.
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new JsonException("Erro ao Consultar dados da Instalação no Sigma Cloud");
            }
        }
        #endregion
    }

}
