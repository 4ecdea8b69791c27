using System.Diagnostics;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The running program (started by test.sh) and its stand-in database, as the tests reach them.</summary>
    public static class Api
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("BASE_URL") ?? "http://127.0.0.1:8080/";
        public static readonly string MainDb = Path.Combine(Root, ".run/www/App_Data/main.db");

        public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };

        public static async Task<(int Status, string Body)> Send(HttpMethod method, string path, string json = null, string token = null)
        {
            var req = new HttpRequestMessage(method, path);
            if (json != null) req.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            if (token != null) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var res = await Http.SendAsync(req);
            return ((int)res.StatusCode, await res.Content.ReadAsStringAsync());
        }

        public static Task<(int Status, string Body)> Get(string path, string token = null) => Send(HttpMethod.Get, path, null, token);

        public static Task<(int Status, string Body)> Post(string path, object body, string token = null) =>
            Send(HttpMethod.Post, path, Newtonsoft.Json.JsonConvert.SerializeObject(body), token);

        public static JToken Json(string body) => JToken.Parse(body);

        /// <summary>Runs SQL on a stand-in database file with the sqlite3 program; returns its output.</summary>
        public static string Sql(string sql, string db = null)
        {
            var p = Process.Start(new ProcessStartInfo("sqlite3", new[] { db ?? MainDb }) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            p.StandardInput.Write(sql);
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException(error);
            return output.Trim();
        }
    }
}
