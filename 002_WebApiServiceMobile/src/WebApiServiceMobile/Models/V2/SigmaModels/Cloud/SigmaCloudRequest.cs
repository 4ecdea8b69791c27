using RestSharp;

namespace WebApiServiceMobile.Models.V2.SigmaModels.Cloud
{
    /// <summary>
    /// Requests to the SIGMA Cloud API (SigmaCloud.URL + rota). The Authorization header is the
    /// client hash given in url, or, when url is empty, the token of the cloud connection of
    /// empresaSigma.
    /// </summary>
    public class SigmaCloudRequest
    {
        public static IRestResponse GETRequest(string rota, string url = "", int empresaSigma = 0)
        {
            return Executar(Method.GET, rota, null, url, empresaSigma);
        }

        public static IRestResponse POSTRequest(string rota, object body, string url = "", int empresaSigma = 0)
        {
            return Executar(Method.POST, rota, body, url, empresaSigma);
        }

        public static IRestResponse PUTRequest(string rota, object body, string url = "", int empresaSigma = 0)
        {
            return Executar(Method.PUT, rota, body, url, empresaSigma);
        }

        public static IRestResponse DELETEResquest(string rota, string url = "", int empresaSigma = 0)
        {
            return Executar(Method.DELETE, rota, null, url, empresaSigma);
        }

        private static IRestResponse Executar(Method metodo, string rota, object body, string url, int empresaSigma)
        {
            var client = new RestClient(SigmaCloud.URL + rota);
            var request = new RestRequest(metodo);
            request.AddHeader("Authorization", string.IsNullOrEmpty(url) ? SigmaCloud.ConexaoSigma(empresaSigma) : url);
            request.AddHeader("Content-Type", "application/json");
            if (body != null)
                request.AddJsonBody(body);
            return client.Execute(request);
        }
    }
}
