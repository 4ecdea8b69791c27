/*
 * Shortens a URL by POSTing it as a JSON body to a shortener endpoint and returning the response
 * text.
 */
using RestSharp;

namespace Inside.IntegraDocs.Services
{
    internal class RequestShortUrl
    {
        public static string ObterUrlCurta(string originalUrl)
        {
            var clientApiShortUrl = new RestClient(URL);

            var request = ObterRequest(originalUrl);

            var response = clientApiShortUrl.Execute(request);

            // Removes every double quote, so a JSON string response such as "abc" in quotes
            // becomes abc.
            return response.Content.Replace("\"", "");
        }

        private static IRestRequest ObterRequest(string originalUrl)
        {
            return new RestRequest(Method.POST)
                .AddHeader("Content-Type", "application/json")
                .AddJsonBody(new Request<string>(originalUrl));
        }

        private static readonly string URL = "https://shortlink.example/api/item";
    }
}
