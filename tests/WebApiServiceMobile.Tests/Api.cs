using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The running program (started by test.sh) and its stand-in database, as the tests reach them.</summary>
    public static class Api
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("BASE_URL") ?? "http://127.0.0.1:8080/";
        public static readonly string RunDir = Environment.GetEnvironmentVariable("RUN_DIR") ?? Path.Combine(Root, ".run");
        public static readonly string MainDb = Path.Combine(RunDir, "www/App_Data/main.db");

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

        /// <summary>Parses a JSON answer. Each property also answers under its name with the first letter's case turned:
        /// a portal sign-in (Portal.ValidarClientesPortal) switches the program's JSON to camelCase for the rest of its run,
        /// so "StatusConexao" and "statusConexao" both read the same value (as the apps' case-blind Newtonsoft reading).</summary>
        public static JToken Json(string body)
        {
            var json = JToken.Parse(body);
            foreach (var o in ((json as JContainer)?.DescendantsAndSelf() ?? []).OfType<JObject>().Reverse().ToList())
                foreach (var p in o.Properties().ToList())
                {
                    string outro = p.Name.Length == 0 ? p.Name : (char.IsUpper(p.Name[0]) ? char.ToLowerInvariant(p.Name[0]) : char.ToUpperInvariant(p.Name[0])) + p.Name.Substring(1);
                    if (o.Property(outro) == null) o[outro] = p.Value.DeepClone();
                }
            return json;
        }

        /// <summary>Posts a form (application/x-www-form-urlencoded).</summary>
        public static async Task<(int Status, string Body)> PostForm(string path, params (string Name, string Value)[] fields)
        {
            var res = await Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))));
            return ((int)res.StatusCode, await res.Content.ReadAsStringAsync());
        }

        /// <summary>Signs in through POST /token; client_id is the role asked for (Service, Portal, Horus, PortalAdmin).</summary>
        public static Task<(int Status, string Body)> SignIn(string clientId, string user, string password) =>
            PostForm("token", ("grant_type", "password"), ("username", user), ("password", password), ("client_id", clientId));

        /// <summary>The bearer token that POST /token issues after a successful sign-in (name, roles, valid for an hour), signed
        /// with the running program's key (appSetting chaveToken of the run's www/Web.config). For the actions whose sign-in stays
        /// behind the licence check (Portal: name = the customer code; Horus: name = the user).</summary>
        public static string Token(string name, params string[] roles)
        {
            string key = XDocument.Load(Path.Combine(RunDir, "www/Web.config")).Descendants("add")
                .First(e => (string)e.Attribute("key") == "chaveToken").Attribute("value").Value;
            static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var payload = new JObject { ["unique_name"] = name, ["role"] = new JArray(roles), ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds() };
            string data = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(payload.ToString(Newtonsoft.Json.Formatting.None)));
            return data + "." + B64(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data)));
        }

        /// <summary>Runs SQL on a stand-in database file with the sqlite3 program; returns its output.</summary>
        public static string Sql(string sql, string db = null)
        {
            var p = Process.Start(new ProcessStartInfo("sqlite3", new[] { db ?? MainDb }) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
            p.StandardInput.Write(".timeout 10000\n" + sql);   // waits while the program or another test writes
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException(error);
            return output.Trim();
        }
    }
}
