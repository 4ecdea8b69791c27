/*
 * Drives the field-service web API end to end. Each test seeds its own rows with Api.Sql under its
 * own key block, calls one endpoint through Api.Post, Api.Get or Api.Send, and checks three
 * things: the HTTP answer, the rows the server wrote, and what the local stub server recorded.
 * Base, Os, Produtos and UnidadeOs build a unit, company, technician, customer and supervisor at
 * fixed offsets from one key, so Base must run before Os for the same key. Outbox and Estado read
 * the stubs, and Esperar polls them because pushes and portal notices land after the response.
 * ContaSms and ContaFirebase set configuration that the notification tests share.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The technician's and the supervisor's mobile apps: positions, customer coordinates, trips and
    /// the customer's notice, the technician's OS list and agenda, attendances and closing, services, products (used, to take
    /// back, traceability), problems, reports, checklists, deliveries, vehicles, photos, internal notes, the seller's notices,
    /// routes, the supervisor's queue, OS creation and scheduling, and the technicians' status. The actions are called with the
    /// token that /token issues to a Service user. Keys 3000-3999, one block of 50 per test.</summary>
    public class CampoTests
    {
        /// <summary>
        /// Fetched once, when the class is first used, and shared by every test. The visits list at
        /// the portal asks for its own Portal token, and checkFileDirectory is called with no token
        /// at all.
        /// </summary>
        static readonly string Tecnico = Api.Token("tecnico", "Service");
        /// <summary>
        /// The second database that the ConexãoSigma rows with TipoConexão 0 point at
        /// ('App_Data/sigma.db' under the site). Passing it as Api.Sql's second argument runs the
        /// statement there instead of on the main database.
        /// </summary>
        static readonly string SigmaDb = Path.Combine(Api.RunDir, "www/App_Data/sigma.db");

        static string Erro(string body) => (string)Api.Json(body)["ExceptionMessage"];

        // A JSON value as JSON writes it (numbers in invariant form).
        static string J(JToken t) => t.ToString(Newtonsoft.Json.Formatting.None).Trim('"');

        /// <summary>
        /// Returns everything the stub has received for one service. The list is not cleared
        /// between tests, so callers pick the last message that matches their own phone, token or
        /// device.
        /// </summary>
        static async Task<JArray> Outbox(string servico) =>
            JArray.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico));

        /// <summary>
        /// The stub's stored state for a service, parsed as any JToken. For sigmacloud it holds a
        /// "coordinates" array, and a POST to estado/sigmacloud/accounts (as the coordinates test
        /// does) seeds the accounts it answers with.
        /// </summary>
        static async Task<JToken> Estado(string servico) =>
            JToken.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/" + servico));

        /// <summary>
        /// Polls up to 40 times, 250 ms apart, so about ten seconds, and returns the first non-null
        /// result. Callers map "not there yet" to null: an empty SQL answer, a missing outbox
        /// message, or a status other than 200. The class constraint lets null mean "keep waiting".
        /// </summary>
        static async Task<T> Esperar<T>(Func<Task<T>> busca) where T : class
        {
            for (int i = 0; i < 40; i++)
            {
                var r = await busca();
                if (r != null) return r;
                await Task.Delay(250);
            }
            // After the last try the caller gets null, so an Assert.NotNull or Assert.Equal after
            // the call reports the timeout instead of this method throwing.
            return null;
        }

        // Unit u with its company u, technician u+1 (Tipo 'Z', supervisor u+3), customer u+2 (address, mobile phone) and
        // supervisor u+3.
        static void Base(int u)
        {
            // The customer's mobile ends with the unit key. For u = 3100 it is "(14) 99876-3100",
            // which the SMS stub sees as 5514998763100, and which the unit's own WhatsApp queue
            // stores as 14998763160 for u = 3160. The technician's Gecom points at the supervisor
            // u+3, which is how the supervisor queries find him. The supervisor's own Gecom is
            // NULL.
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES ({u}, 'Unidade {u}');
                       INSERT INTO Empresas (CodEmpresa, Unidade, Conciliadora) VALUES ({u}, {u}, {u});
                       INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo, Gecom) VALUES ({u + 1}, 'Técnico {u}', {u}, 'Z', {u + 3}), ({u + 3}, 'Supervisor {u}', {u}, 'Z', NULL);
                       INSERT INTO Clientes (CodCliente, Nome, Unidade, ""Endereço"", NumCasa, Bairro, Cidade, Estado, Celular, Modalidade)
                       VALUES ({u + 2}, 'Cliente {u}', {u}, 'Rua das Flores', '100', 'Centro', 'Lins', 'SP', '(14) 99876-{u}', 'L');");
        }

        // An open OS of unit u (planilha = number = p) for technician u+1 and customer u+2.
        static void Os(int p, int u, string colunas = "", string valores = "") =>
            Api.Sql($@"INSERT INTO OSs (""Planílha"", Ordem, Empresa, Cliente, ""Técnico"", Getec, Status, Tipo, DataAbertura, DataEntrega{colunas})
                       VALUES ({p}, {p}, {u}, {u + 2}, {u + 1}, {u + 3}, 'A', 'M', '2025-03-01 08:00:00.000', '2030-03-20 00:00:00.000'{valores});");

        /// <summary>
        /// Returns the database-generated internal key of the OS, which differs from the planilha.
        /// It comes back as text, so it can go straight into SQL or be read with int.Parse for JSON
        /// bodies.
        /// </summary>
        static string CodInterno(int planilha) => Api.Sql($@"SELECT CodInterno FROM OSs WHERE ""Planílha"" = {planilha}");

        // The SMS gateway's account (entity 104, provider 6 = the SMS gateway of SmsInsideService), whatever rows of it were there.
        static void ContaSms() =>
            Api.Sql(@"DELETE FROM DadosEntidades WHERE CodEntidade = 104 AND Codigo IN ('0001account', '0001code', '0001empresa');
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (104, '0001account', 'sms@campo.example'), (104, '0001code', 'segredo'), (104, '0001empresa', '6');");

        // The portal's Firebase service account (appSettings firebasePortal*, as Funcoes.DescriptografarUtilitarios reads them),
        // with a key made here; the program reads them from its Web.config at each push.
        static async Task ContaFirebase()
        {
            // Edits the site's configuration file in place. The existing comment on the delay says
            // the program starts again after such a change.
            string arquivo = Path.Combine(Api.RunDir, "www/Web.config");
            var doc = XDocument.Load(arquivo);
            var app = doc.Root.Element("appSettings");
            XElement chave(string k) => app.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == k);
            // The early return keeps the file untouched once the email is present in its encoded
            // form, so later calls cause no restart.
            if (chave("firebasePortalClientEmail")?.Attribute("value").Value == B64("push@campo-teste.example")) return;
            // A fresh 2048-bit key, exported as PKCS#8 PEM, is made only when the values are
            // written. Nothing in the tests reads it back.
            using var rsa = RSA.Create(2048);
            var valores = new Dictionary<string, string>
            {
                ["firebasePortalProjectId"] = "campo-teste", ["firebasePortalPrivateKeyId"] = "k1",
                ["firebasePortalPrivateKey"] = rsa.ExportPkcs8PrivateKeyPem(),
                ["firebasePortalClientEmail"] = "push@campo-teste.example", ["firebasePortalClientId"] = "1"
            };
            // Each key's old add element is removed before the new one is appended, so the section
            // never holds two entries with the same key. Every value is stored base64-encoded
            // through B64.
            foreach (var (k, v) in valores)
            {
                chave(k)?.Remove();
                app.Add(new XElement("add", new XAttribute("key", k), new XAttribute("value", B64(v))));
            }
            doc.Save(arquivo);
            await Task.Delay(2000);   // the program starts again after a change of its Web.config
            // The lambda returns a non-null empty string once TesteConexao answers 200. The result
            // of Esperar is ignored, so if the site never comes back the test goes on and fails at
            // its own asserts.
            await Esperar(async () => (await Api.Get("api/TesteConexao")).Status == 200 ? "" : null);
        }

        // The last push that OneSignal got for a device.
        static async Task<JToken> OneSignal(string jogador) =>
            (await Outbox("onesignal")).Last(m => (m["notificacao"]?["include_player_ids"] as JArray)?.FirstOrDefault()?.ToString() == jogador);

        /// <summary>
        /// Uses ASCII encoding, under which any non-ASCII character becomes '?'. The values passed
        /// here (emails, ids, the PEM text) are plain ASCII.
        /// </summary>
        static string B64(string s) => Convert.ToBase64String(Encoding.ASCII.GetBytes(s));

        // ------------------------------------------------------------------ positions of the field staff

        [Fact]
        public async Task PositionsAreRecordedWithTheirNumbersEventRouteAndBatteryAndTheDistanceLogIsWritten()
        {
            // The single position of the sales app (numbers), the technician's position with event, route and battery (query, in the
            // pt-BR form the other callers of registraGeocoder pass), and the distance log (free body).
            var (status, body) = await Api.Post("api/Geolocation", new { codCliente = 3001, latitude = -23.5, longitude = -46.625, precisao = 5, atividade = 7, dataEvento = "2025-03-10 08:30:00" }, Tecnico);
            // The Assert.True carries the body, so a failing status shows the server's error text.
            Assert.True(status == 200, body);
            Assert.Equal("1", body);
            // The queued positions of the background tracking: each one with its own date.
            (status, body) = await Api.Post("api/Geolocation?fromBackgroundGeolocation=true", new[] { 5, 10 }.Select(m =>
                new { codCliente = 3004, latitude = -23.5, longitude = -46.6, precisao = 5, atividade = 1, dataEvento = $"2025-03-10 09:{m:00}:00" }), Tecnico);
            // Both queued positions are kept with their own dataEvento. The format {m:00} pads 5
            // to "05", so the two rows sort by minute.
            Assert.Equal("2025-03-10 09:05:00.000\n2025-03-10 09:10:00.000", Api.Sql(@"SELECT DataEvento FROM ""GeoLocalização"" WHERE CodCliente = 3004 ORDER BY DataEvento;"));
            (status, body) = await Api.Send(HttpMethod.Put, "api/Geolocation?codFuncionario=3002&latitude=-22,9&longitude=-43,25&atividade=0&precisao=12&evento=E&codRota=3003&informacaoBateria=81%25", "", Tecnico);
            Assert.Equal("true", body);
            // The pt-BR decimals come out as -22.9 and -43.25. typeof 'real' shows the coordinates
            // were stored as numbers, not text, and the precision reads back as 5.0 and 12.0.
            Assert.Equal("3001|2025-03-10 08:30:00.000|-23.5|-46.625|real|7|5.0\n3002|-22.9|-43.25|real|0|12.0|E|3003|81%",
                Api.Sql(@"SELECT CodCliente, DataEvento, Latitude, Longitude, typeof(Latitude), Atividade, ""Precisão"" FROM ""GeoLocalização"" WHERE CodCliente = 3001;
                          SELECT CodCliente, Latitude, Longitude, typeof(Longitude), Atividade, ""Precisão"", Evento, CodRota, InfoBateria FROM ""GeoLocalização"" WHERE CodCliente = 3002;"));

            (status, body) = await Api.Send(HttpMethod.Put, "api/Geolocation", "{\"latitudeCli\":-21.1,\"longitudeCli\":-49.1,\"usuario\":\"tec3000\",\"unidade\":3000,\"latitude\":-21.2,\"longitude\":-49.2,\"precisao\":9,\"distancia\":1234}", Tecnico);
            // A free-form body with the user, the unit, both coordinate pairs and a distance
            // answers "true". Its effect is checked only in the log file.
            Assert.Equal("true", body);
            // Contains is used because the log may hold lines from other calls.
            string log = File.ReadAllText(Path.Combine(Api.RunDir, "www/geolocationlog.txt"));
            // The numbers as the server writes them (pt-BR).
            Assert.Contains("User: tec3000 Unidade: 3000 lat: -21,2 lon: -49,2 precisão: 9 Distância calculada: 1234", log);
        }

        // ------------------------------------------------------------------ customer coordinates from an OS

        [Fact]
        public async Task TheCustomersCoordinatesAreUpdatedFromTheOsAndSentToSigmaCloud()
        {
            Base(3050);
            // EmpresaSigma on the OS ties it to company 3050, the IDSigma of the ConexãoSigma row
            // inserted next.
            Os(3050, 3050, ", EmpresaSigma", ", 3050");
            // TipoConexão 2 with a TokenSigmaCloud makes this unit work through the cloud. Chaves
            // maps customer 3052 to account '3052', partition '01', which the stub account seeded
            // below answers for.
            Api.Sql(@"INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", ""ConexãoPadrão"", TokenSigmaCloud) VALUES (3050, 3050, 2, 1, 'token-3050');
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (3052, 3050, '3052', '01');");
            // Seeds the stub so that account 3052, partition 01 of company 3050 resolves to
            // clientId 93052. Finding the coordinates under that id later shows the server looked
            // the account up before sending.
            await Api.Http.PostAsync("http://127.0.0.1:8089/_stubs/estado/sigmacloud/accounts",
                new StringContent("{\"companyId\":3050,\"accountCode\":\"3052\",\"partition\":\"01\",\"clientId\":93052}", Encoding.UTF8, "application/json"));

            var (status, body) = await Api.Send(HttpMethod.Put, "api/Geolocation?latitude=-23.5505&longitude=-46.6333&ordemOS=3050&unidade=3050&atualizaSigma=true", "", Tecnico);
            Assert.True(status == 200, body);
            // An empty mensagem with atualizado true is the full-success answer. Compare the
            // warning returned for a cloud unit without a token further down.
            Assert.Equal("{\"atualizado\":true,\"mensagem\":\"\"}", body);
            Assert.Equal("-23.5505|-46.6333", Api.Sql("SELECT Latitude, Longitude FROM Clientes WHERE CodCliente = 3052"));
            // Single fails if the cloud update was sent twice or not at all for this client.
            var coordenadas = (await Estado("sigmacloud"))["coordinates"].Single(c => (string)c["_pais"]["clients"] == "93052");
            Assert.Equal("-23.5505", (string)coordenadas["Latitude"]);
            Assert.Equal("-46.6333", (string)coordenadas["Longitude"]);
        }

        [Fact]
        public async Task AnOsAddressGetsTheCoordinatesTheSigmaDatabaseGetsThemAsNumbersAndAnUnsetCloudOnlyWarns()
        {
            // Unit 3800: the Sigma database (TipoConexão 0) of company 3800; the coordinates come as the app sends them (dots).
            Base(3800);
            Os(3800, 3800, ", EmpresaSigma", ", 3800");
            // TipoConexão 0 sends the update to the SigmaDb file. The ClientesEndereços row with
            // CodInterno 3801 is the second address that OS 3801 points at later.
            Api.Sql(@"INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""ConexãoPadrão"") VALUES (3800, 3800, 0, 'App_Data/sigma.db', 'sigma', 1);
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (3802, 3800, '3802', '01');
                      INSERT INTO ""ClientesEndereços"" (CodInterno, CodCliente, ""Endereço"") VALUES (3801, 3802, 'Rua de Cima');");
            // The central row matches the Chaves entry by customer, central id, partition and
            // company.
            Api.Sql("INSERT INTO dbCENTRAL (CD_CLIENTE, ID_CENTRAL, PARTICAO, ID_EMPRESA) VALUES (3802, '3802', '01', 3800);", SigmaDb);
            var (status, body) = await Api.Send(HttpMethod.Put, "api/Geolocation?latitude=-23.55&longitude=-46.63&ordemOS=3800&unidade=3800&atualizaSigma=true", "", Tecnico);
            Assert.Equal("", (string)Api.Json(body)["mensagem"]);
            Assert.Equal("-23.55|-46.63", Api.Sql("SELECT Latitude, Longitude FROM Clientes WHERE CodCliente = 3802"));
            // The values are parsed with the invariant culture and compared to four decimal
            // places, since SigmaDb holds them as floating point.
            var sigma = Api.Sql("SELECT NU_LATITUDE, NU_LONGITUDE FROM dbCENTRAL WHERE CD_CLIENTE = 3802", SigmaDb).Split('|').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(-23.55, sigma[0], 4);
            Assert.Equal(-46.63, sigma[1], 4);

            // An OS at another address of the customer: that address gets the coordinates, the customer keeps his.
            Os(3801, 3800, @", ""CodEndereço""", ", 3801");
            (status, body) = await Api.Send(HttpMethod.Put, "api/Geolocation?latitude=-22.1&longitude=-49.9&ordemOS=3801&unidade=3800&atualizaSigma=true", "", Tecnico);
            Assert.True(status == 200, body);
            Assert.Equal("-22.1|-49.9", Api.Sql(@"SELECT Latitude, Longitude FROM ""ClientesEndereços"" WHERE CodInterno = 3801"));
            // The main record still holds the coordinates from the first call, so only the address
            // row moved.
            Assert.Equal("-23.55|-46.63", Api.Sql("SELECT Latitude, Longitude FROM Clientes WHERE CodCliente = 3802"));

            // Unit 3810 works with Sigma Cloud but has no token: the local update stays and the answer warns.
            Base(3810);
            Os(3810, 3810, ", EmpresaSigma", ", 3810");
            // No TokenSigmaCloud here, unlike unit 3050.
            Api.Sql(@"INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", ""ConexãoPadrão"") VALUES (3810, 3810, 2, 1);");
            (status, body) = await Api.Send(HttpMethod.Put, "api/Geolocation?latitude=-20.5&longitude=-48.5&ordemOS=3810&unidade=3810&atualizaSigma=true", "", Tecnico);
            Assert.Equal("Coordenadas atualizadas com sucesso! Não foi possível atualizar as coordenadas no Sigma Cloud!", (string)Api.Json(body)["mensagem"]);
            // Customer 3812 is Base's u+2 for unit 3810. The local write went through even though
            // the answer warns about the cloud.
            Assert.Equal("-20.5|-48.5", Api.Sql("SELECT Latitude, Longitude FROM Clientes WHERE CodCliente = 3812"));
        }

        // ------------------------------------------------------------------ trips and the customer's notice

        [Fact]
        public async Task StartingATripRecordsItPushesTheCustomersDevicesAndTheNoticeGoesBySms()
        {
            // Runs first because it may restart the program, which must be up before the trip is
            // posted.
            await ContaFirebase();
            ContaSms();
            Base(3100);
            Os(3100, 3100);
            // The external address is the prefix of the push url, and the SMS text uses the
            // placeholders [nomecliente], [nometecnico] and [ordem]. The token row registers
            // device fcm-3102 for customer 3102 with notices on.
            Api.Sql(@"UPDATE Unidades SET EnviaSMSDeslocamentoOS = 1, ""EndereçoExternoIntegra"" = 'https://portal3100.example',
                             TextoSMSDeslocamento = 'Olá [nomecliente], o técnico [nometecnico] está a caminho da sua ordem de serviço [ordem].' WHERE CodUnidade = 3100;
                      INSERT INTO ClienteTokenNotificacaoPortal (TokenDispositivo, CodCliente, RecebeNotificacao) VALUES ('fcm-3102', 3102, 1);");

            // codigo 7 is the app's own id and codigoService 0 marks a new trip. The answer
            // carries the server's key back in codigoService.
            var (status, body) = await Api.Post("api/Deslocamento", new { codigo = 7, codigoService = 0, codTecnico = 3101, planilhaOs = 3100, dataInicio = "2025-03-10T10:00:00" }, Tecnico);
            Assert.True(status == 200, body);
            int viagem = (int)Api.Json(body)["codigoService"];
            // The trailing empty column is DataFinal, still unset at the start of the trip.
            Assert.Equal("3100|3101|2025-03-10 10:00:00.000|", Api.Sql($"SELECT PlanilhaOs, CodTecnico, DataInicio, DataFinal FROM Deslocamento WHERE Codigo = {viagem}"));

            // The push is sent after the response, so the outbox is polled for this device's
            // token.
            var push = await Esperar(async () => (await Outbox("fcm")).LastOrDefault(m => (string)m["message"]["token"] == "fcm-3102"));
            Assert.NotNull(push);
            Assert.Equal("Técnico a caminho!", (string)push["message"]["data"]["title"]);
            Assert.Equal("https://portal3100.example/portalservice/ordens-servico", (string)push["message"]["data"]["url"]);
            // Esperar turns the empty SQL answer into null until the portal notice is written.
            Assert.Equal("Técnico a caminho!|ordens-servico", await Esperar(async () => { string r = Api.Sql("SELECT Title, Screen FROM ClienteNotificacoesPortal WHERE CodCliente = 3102"); return r == "" ? null : r; }));

            (status, body) = await Api.Send(HttpMethod.Put, "api/Deslocamento?planilhaOS=3100&unidade=3100&nomeTecnico=Joao", "", Tecnico);
            Assert.True(status == 200, body);
            var sms = (await Outbox("sms-notifica")).Last(m => (string)m["para"] == "5514998763100");
            // [nomecliente] became 'Cliente 3100' and [nometecnico] became 'Técnico 3100', both
            // from Base, while [ordem] became 3100. The number is the Base phone with the 55
            // prefix.
            Assert.Equal("Olá Cliente 3100, o técnico Técnico 3100 está a caminho da sua ordem de serviço 3100.", (string)sms["mensagem"]);
            Assert.Contains("Joao", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3100"));
            Assert.Contains("Enviado mensagem sobre deslocamento iniciado, para o número 5514998763100.", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3100"));

            // The end of the trip is kept once, and it tells the customer nothing more (the start and the notice pushed once each).
            string avisos() => Api.Sql("SELECT COUNT(*) FROM ClienteNotificacoesPortal WHERE CodCliente = 3102");
            // Two notices are expected: one from the start of the trip and one from the PUT above.
            Assert.Equal("2", await Esperar(async () => avisos() == "2" ? "2" : null));
            // Two posts give the same trip an end. The check below shows the first end is kept and
            // the second is ignored.
            await Api.Post("api/Deslocamento", new { codigoService = viagem, codTecnico = 3101, planilhaOs = 3100, dataFinal = "2025-03-10T10:40:00" }, Tecnico);
            await Api.Post("api/Deslocamento", new { codigoService = viagem, codTecnico = 3101, planilhaOs = 3100, dataFinal = "2025-03-10T11:00:00" }, Tecnico);
            Assert.Equal("2025-03-10 10:40:00.000", Api.Sql($"SELECT DataFinal FROM Deslocamento WHERE Codigo = {viagem}"));
            // Gives any late push time to land, so the count below shows none was added.
            await Task.Delay(2000);
            Assert.Equal("2", avisos());
        }

        [Fact]
        public async Task TheNoticeFallsBackToSmsGoesByWhatsAppQueuesForTheUnitsServerAndFailsWithoutAPhone()
        {
            // Every message in this test needs the SMS account, including the fallback case.
            ContaSms();
            // TipoEnvioWhats 0 (WhatsApp by Syvania) without Syvania set up: the SMS goes instead.
            Base(3150);
            Os(3150, 3150);
            // SyvaniaVersion 0 leaves WhatsApp without a working setup, so the expected path is
            // the SMS fallback.
            Api.Sql(@"UPDATE Unidades SET TipoEnvioWhats = 0, SyvaniaVersion = 0, SyvaniaCloseSession = 0, TextoSMSDeslocamento = 'Técnico a caminho da OS [ordem]' WHERE CodUnidade = 3150;
                      UPDATE Empresas SET SyvaniaAgent = 'agente3150' WHERE CodEmpresa = 3150;");
            var (status, body) = await Api.Send(HttpMethod.Put, "api/Deslocamento?planilhaOS=3150&unidade=3150&nomeTecnico=Joao", "", Tecnico);
            Assert.True(status == 200, body);
            // Last picks this unit's message among the others in the shared outbox.
            Assert.Equal("Técnico a caminho da OS 3150", (string)(await Outbox("sms-notifica")).Last(m => (string)m["para"] == "5514998763150")["mensagem"]);

            // With Syvania set up (version 3) the notice goes by WhatsApp, and no SMS.
            Base(3190);
            Os(3190, 3190);
            Api.Sql(@"UPDATE Unidades SET TipoEnvioWhats = 0, SyvaniaVersion = 3, SyvaniaApi = 'http://127.0.0.1:8089/syvania/', SyvaniaApiKey = 'chave-3190',
                             SyvaniaChannelReturn = 'canal-3190', SyvaniaCloseSession = 0, TextoSMSDeslocamento = 'Técnico a caminho da OS [ordem]' WHERE CodUnidade = 3190;
                      UPDATE Empresas SET SyvaniaAgent = 'agente3190' WHERE CodEmpresa = 3190;");
            (status, body) = await Api.Send(HttpMethod.Put, "api/Deslocamento?planilhaOS=3190&unidade=3190&nomeTecnico=Joao", "", Tecnico);
            Assert.True(status == 200, body);
            // The null-conditional on campos skips outbox messages of another shape.
            var whats = (await Outbox("whatsapp-syvania")).Last(m => (string)m["campos"]?["number"] == "5514998763190");
            Assert.Equal("Técnico a caminho da OS 3190|canal-3190", $"{whats["campos"]["message"]}|{whats["campos"]["channel_key"]}");
            // The WhatsApp path replaces the SMS, so no SMS went to this number.
            Assert.DoesNotContain(await Outbox("sms-notifica"), m => (string)m["para"] == "5514998763190");

            // TipoEnvioWhats 2 with the unit's own WhatsApp server: the message is queued in SMSControle (without the 55).
            Base(3160);
            Os(3160, 3160);
            // TipoEnvioWhats 2 with UsaServidorWhats 1 makes the server queue a row for the unit's
            // own sender instead of calling a stub.
            Api.Sql("UPDATE Unidades SET TipoEnvioWhats = 2, UsaServidorWhats = 1, TextoSMSDeslocamento = 'Chegando: OS [ordem]' WHERE CodUnidade = 3160;");
            (status, body) = await Api.Send(HttpMethod.Put, "api/Deslocamento?planilhaOS=3160&unidade=3160&nomeTecnico=Joao", "", Tecnico);
            Assert.True(status == 200, body);
            // The queued row holds the mobile without the 55, the message, Status 'A', Whats 1,
            // priority 5, and the company of the OS.
            Assert.Equal("14998763160|Chegando: OS 3160|A|1|5|3160", Api.Sql("SELECT Celular, Mensagem, Status, Whats, PrioridadeEnvio, Empresa FROM SMSControle WHERE CodCliente = 3162"));

            // A customer without a phone: the error, and the failure in the OS log.
            Base(3170);
            Os(3170, 3170);
            // Removing the mobile makes the notice impossible.
            Api.Sql("UPDATE Clientes SET Celular = NULL WHERE CodCliente = 3172;");
            (status, body) = await Api.Send(HttpMethod.Put, "api/Deslocamento?planilhaOS=3170&unidade=3170&nomeTecnico=Joao", "", Tecnico);
            // The error comes as status 500, with the body a bare JSON string naming the method
            // and the cause.
            Assert.Equal(500, status);
            Assert.Equal("DeslocamentoMobile: EnviaSmsDeslocamentoOS() ->OS com Cliente sem telefone cadastrado", (string)Api.Json(body));
            // The failure is still written to the OS notes, although the call failed.
            Assert.Contains("Falha no envio de mensagem sobre deslocamento iniciado.", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3170"));
        }

        /// <summary>
        /// Trips and their events come in one batch, keyed by the app's own codes.
        /// </summary>
        [Fact]
        public async Task TheOfflineSyncSavesTripsFirstAndLinksTheirEventsAndTheTechniciansEventsMoveTheOs()
        {
            Base(3180);
            Os(3180, 3180);
            // The events point at trip 41 only by the app's code (codigoDeslocamentoService 0).
            // The server must save the trip first and then give its new key to those events.
            var (status, body) = await Api.Post("api/SincronizaDadosDeslocamento", new
            {
                deslocamentos = new[] { new { codigo = 41, codigoService = 0, codTecnico = 3181, planilhaOs = 3180, dataInicio = "2025-03-10T11:00:00" } },
                eventos = new object[]
                {
                    new { codigo = 51, codigoService = 0, codigoDeslocamento = 41, codigoDeslocamentoService = 0, latitude = -23.51, longitude = -46.61, precisao = 8, dataMobile = "2025-03-10T11:10:00", checkin = true },
                    new { codigo = 52, codigoService = 77, codigoDeslocamento = 41, codigoDeslocamentoService = 0 },
                    // An event of a trip that is not in this sync waits, unsaved, for a later one.
                    new { codigo = 53, codigoService = 0, codigoDeslocamento = 42, codigoDeslocamentoService = 0, latitude = -23.52, longitude = -46.62, precisao = 8, dataMobile = "2025-03-10T11:20:00", checkin = false }
                }
            }, Tecnico);
            Assert.True(status == 200, body);
            var r = Api.Json(body);
            int viagem = (int)r["deslocamentos"][0]["codigoService"];
            // The first event was linked to the trip key the server just created.
            Assert.Equal(viagem, (int)r["eventos"][0]["codigoDeslocamentoService"]);
            // An event that already has a server key (77) comes back with it unchanged.
            Assert.Equal(77, (int)r["eventos"][1]["codigoService"]);
            // Event 53 names trip 42, which is absent from this batch, so both of its keys stay 0.
            Assert.Equal("0|0", $"{r["eventos"][2]["codigoService"]}|{r["eventos"][2]["codigoDeslocamentoService"]}");
            // The count of one shows only event 51 was written for this trip. Checkin true is
            // stored as 1 and the app's date is kept.
            Assert.Equal($"1|2025-03-10 11:10:00.000|1", Api.Sql($"SELECT COUNT(*), MAX(DataMobile), MAX(Checkin) FROM EventoDeslocamento WHERE CodigoDeslocamento = {viagem}"));

            // The technician's events of the OS: "In" makes him available, "Em Deslocamento" moves the start-up and
            // makes him busy.
            Api.Sql("INSERT INTO DorbevioStartup (\"PlanílhaOS\", LogProcesso) VALUES (3180, 'Venda');");
            // Order matters: "In" then "Em Deslocamento". The final AceitandoOS 0 and
            // StatusInstalação 'D' reflect the last event.
            foreach (var evento in new[] { "In", "Em Deslocamento" })
            {
                (status, body) = await Api.Post("api/OsEventoTecnico", new { tecnico = 3181, evento, planilhaOS = 3180, latitude = -23.5, longitude = -46.6, informacaoBateria = "70%" }, Tecnico);
                Assert.Equal("true", body);
            }
            // Each event is logged with its type and the battery text sent, in the order posted.
            Assert.Equal("In|70%\nEm Deslocamento|70%", Api.Sql(@"SELECT ""TipoNotificação"", InfoBateria FROM ""OSNotificações"" WHERE ""Técnico"" = 3181 ORDER BY CodInterno"));
            Assert.Equal("D|0", Api.Sql(@"SELECT ""StatusInstalação"", (SELECT AceitandoOS FROM Clientes WHERE CodCliente = 3181) FROM DorbevioStartup WHERE ""PlanílhaOS"" = 3180"));
            Assert.Contains("Técnico Técnico 3180 indo ao local", Api.Sql(@"SELECT LogProcesso FROM DorbevioStartup WHERE ""PlanílhaOS"" = 3180"));
        }

        // ------------------------------------------------------------------ the technician's OS list, count and agenda

        [Fact]
        public async Task TheTechnicianSeesHisAndHisLinkedTechniciansOpenOssWithEverythingAndHisAgenda()
        {
            Base(3200);
            // The agenda day and the time are separate columns, the time resting on a fixed base
            // day. The API joins them into dataAgenda, and Observações comes back as executar.
            Os(3200, 3200, ", Agendada, DataAgenda, HoraAgenda, \"Observações\"", ", 1, '2030-03-18 00:00:00.000', '1899-12-30 14:30:00.000', 'Trocar bateria'");
            // Planilha 3201 is left out of the list because MobileEncerrada is 1.
            Os(3201, 3200, ", MobileEncerrada", ", 1");             // closed by the mobile: out
            Os(3202, 3200);
            // The 'B' status drops 3202. The link row makes technician 3205's OSs visible to 3201.
            Api.Sql(@"UPDATE OSs SET Status = 'B' WHERE ""Planílha"" = 3202;     -- closed: out
                      INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (3205, 'Técnico vinculado 3205', 3200, 'Z');
                      INSERT INTO ""TécnicosVinculados"" (""Técnico"", Vinculado) VALUES (3201, 3205);");
            // OS 3203 belongs to the linked technician 3205 but is expected in 3201's list.
            Os(3203, 3200);
            Api.Sql(@"UPDATE OSs SET ""Técnico"" = 3205 WHERE ""Planílha"" = 3203;
                      INSERT INTO ""Serviços"" (""CodServiço"", ""Descrição"", ""Unitário"", Unidade) VALUES (3200, 'Visita 3200', 100, 3200);
                      INSERT INTO ""OSServiços"" (""Planílha"", ""CodServiço"", ""Descrição"", Quantidade, ""Unitário"", Total, CobraCliente) VALUES (3200, 3200, 'Visita 3200', 1, 100, 100, 1);
                      INSERT INTO OSProdutos (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", CobraCliente) VALUES (3200, 3200, 'Bateria 3200', 2, 90, 1);
                      INSERT INTO OSAtendimentos (""Planílha"", Data, HoraInicial, HoraFinal, ""Técnico"", ""Observações"") VALUES (3200, '2025-03-09 00:00:00.000', '1899-12-30 08:00:00.000', '1899-12-30 09:00:00.000', 3201, 'Primeira visita');
                      INSERT INTO ""GRVeículos"" (CodInterno, Cliente, Placa, ID, Modelo, Ativo) VALUES (3200, 3202, 'CMP3200', 'V3200', 'Uno', 1);");

            // The full OS carries its services, products, visits and the customer's installed
            // vehicles.
            var (status, body) = await Api.Get("api/OS?codTecnico=3201", Tecnico);
            Assert.True(status == 200, body);
            var oss = (JArray)Api.Json(body);
            // The ids are sorted because the order of the list is not checked.
            Assert.Equal(new[] { 3200, 3203 }, oss.Select(o => (int)o["planilha"]).OrderBy(p => p));
            var os = oss.Single(o => (int)o["planilha"] == 3200);
            Assert.Equal("Cliente 3200", (string)os["cliente"]);
            // The address is built from the Base customer's street, number, district, city and
            // state.
            Assert.Equal("Rua das Flores, 100 - Centro - Lins/SP", (string)os["endereco"]);
            Assert.Equal("2030-03-18T14:30:00", J(os["dataAgenda"]));
            Assert.Equal("Trocar bateria", (string)os["executar"]);
            Assert.Equal("Visita 3200", (string)os["listaOsServicos"][0]["descricao"]);
            Assert.Equal("Bateria 3200", (string)os["listaProdutos"][0]["descricao"]);
            Assert.Equal("Primeira visita", (string)os["listaAtendimentos"][0]["observacoes"]);
            Assert.Equal("CMP3200", (string)os["veiculosInstaladosCliente"][0]["placa"]);
            // The count endpoint agrees with the two OSs listed.
            Assert.Equal("2", (await Api.Get("api/Os/Quantidade?codTecnico=3201", Tecnico)).Body);

            (status, body) = await Api.Get("api/AgendaTecnica?codTecnico=3201", Tecnico);
            var agenda = (JArray)Api.Json(body);
            // Only the scheduled OS appears in the agenda. 3203 has no schedule.
            Assert.Equal(3200, (int)agenda.Single()["codOs"]);
            Assert.Equal("2030-03-18T14:30:00", J(agenda.Single()["dataCompleta"]));
            // The agenda writes the same address in a different layout from the OS list.
            Assert.Equal("Rua das Flores,100, Centro - Lins-SP", (string)agenda.Single()["endereco"]);
        }

        // ------------------------------------------------------------------ attendances and closing

        [Fact]
        public async Task TheTechnicianRecordsAVisitAndClosesTheOsWithCauseSolutionAndLog()
        {
            Base(3250);
            Os(3250, 3250);
            // Type 'C' visit with its own day, start and end times.
            var (status, body) = await Api.Post("api/OsAtendimentos", new { planilha = 3250, codTecnico = 3251, data = "2025-03-10T00:00:00", hrInicio = "2025-03-10T14:30:00", hrFim = "2025-03-10T15:45:00", observacoes = "Troca de bateria", responsavel = "Sr. João", tipoAtendimento = "C" }, Tecnico);
            Assert.Equal("true", body);

            (status, body) = await Api.Post("api/OS?encerrarOS=true&encerraSemAtendimento=false", new { planilha = 3250, codTecnico = 3251, tecnico = "Técnico 3250", data = "2025-03-11T00:00:00", hrInicio = "2025-03-11T16:00:00", hrFim = "2025-03-11T16:30:00", observacoes = "Concluído", codCausa = 7, codSolucao = 8 }, Tecnico);
            Assert.True(status == 200, body);
            // The parsed body is itself a quoted string, so the expected text keeps its inner
            // quotes.
            Assert.Equal("\"OS gravada com sucesso\"", (string)Api.Json(body));
            Assert.Equal("1|Concluído|7|8", Api.Sql(@"SELECT MobileEncerrada, ""ObservaçõesFechamento"", CodCausa, ""CodSolução"" FROM OSs WHERE ""Planílha"" = 3250"));
            // The closing leaves a "[Mobile]" line in the internal notes.
            Assert.Contains("> [Mobile] OS encerrada pelo técnico.", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3250"));

            // The portal's list of the visits (by the OS's CodInterno): the day joined with each time.
            (status, body) = await Api.Get("api/OsAtendimentos?codigoOs=" + CodInterno(3250), Api.Token("3250", "Portal"));
            var visitas = (JArray)Api.Json(body);
            // Each start and end is the visit's day joined with its time, and the visits come in
            // the order recorded.
            Assert.Equal(new[] { "2025-03-10T14:30:00|2025-03-10T15:45:00|Troca de bateria", "2025-03-11T16:00:00|2025-03-11T16:30:00|Concluído" },
                visitas.Select(v => $"{J(v["dataInicio"])}|{J(v["dataTermino"])}|{v["observacoes"]}"));
        }

        [Fact]
        public async Task ClosingWithoutAttendanceWritesNoVisitAndTheBatchSavesTripsWithoutClosing()
        {
            Base(3820);
            Os(3820, 3820);
            // No day or times are sent, and encerraSemAtendimento=true closes the OS anyway.
            var (status, body) = await Api.Post("api/OS?encerrarOS=true&encerraSemAtendimento=true", new { planilha = 3820, codTecnico = 3821, usuario = "tec3820", observacoes = "Cliente cancelou", codCausa = 3 }, Tecnico);
            Assert.Equal("\"OS gravada com sucesso\"", (string)Api.Json(body));
            // The zero count shows no visit was written while the closing note was.
            Assert.Equal("1|Cliente cancelou|0", Api.Sql(@"SELECT MobileEncerrada, ""ObservaçõesFechamento"", (SELECT COUNT(*) FROM OSAtendimentos WHERE ""Planílha"" = 3820) FROM OSs WHERE ""Planílha"" = 3820"));
            // The notes entry opens with "<" and the user, as in the other internal notes.
            Assert.Contains("<tec3820 ", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3820"));

            // The offline batch: a trip ('D') is saved as it is, a visit goes through the OS recording; neither closes the OS.
            Os(3821, 3820);
            (status, body) = await Api.Post("api/OsAtendimentos/GravarTodos", new object[]
            {
                new { planilha = 3821, codTecnico = 3821, tipoAtendimento = "D", data = "2025-03-12T00:00:00", hrInicio = "2025-03-12T08:00:00", hrFim = "2025-03-12T08:20:00" },
                new { planilha = 3821, codTecnico = 3821, tipoAtendimento = "C", data = "2025-03-12T00:00:00", hrInicio = "2025-03-12T08:20:00", hrFim = "2025-03-12T09:00:00", observacoes = "Visita" }
            }, Tecnico);
            // The answer lists the planilha of each item in order, so one OS appears twice.
            Assert.Equal("[3821,3821]", body);
            // Both items became visit rows, trip first, ordered by their keys.
            Assert.Equal("D\nC", Api.Sql(@"SELECT TipoAtendimento FROM OSAtendimentos WHERE ""Planílha"" = 3821 ORDER BY CodInterno"));
            // Neither item closed the OS.
            Assert.Equal("0", Api.Sql(@"SELECT MobileEncerrada FROM OSs WHERE ""Planílha"" = 3821"));
        }

        // ------------------------------------------------------------------ OS services

        [Fact]
        public async Task ServicesAreAddedByPriceAndByKmTotalledLoggedAndRemoved()
        {
            Base(3300);
            Os(3300, 3300);
            // Service 3300 costs 120 and 3301 costs 2.5 per km, both for unit 3300.
            Api.Sql(@"INSERT INTO ""Serviços"" (""CodServiço"", ""Descrição"", ""Unitário"", Custo, Unidade, CobraLocado) VALUES (3300, 'Visita técnica', 120, 40, 3300, 1), (3301, 'Deslocamento por km', 2.5, 1, 3300, 1);");
            // Returns the unit price of the service.
            Assert.Equal("120.0", (await Api.Get("api/OsServicos?codigo=3300", Tecnico)).Body);

            // Two visits at 120, so the line total is 240.
            var (status, body) = await Api.Post("api/OsServicos", new { planilha = 3300, codServico = 3300, descricao = "Visita técnica", quantidade = 2, unitario = 120, bruto = 120, totalBruto = 240, cobraCliente = true, custo = 40, custoTotal = 80, usuario = "tec3300" }, Tecnico);
            Assert.True(status == 200, body);
            (status, body) = await Api.Post("api/OSServicos/GravarServicoKm?codServico=3301&unidade=3300&planilha=3300&quantidade=35", null, Tecnico);
            Assert.True(status == 200, body);
            var servicos = JArray.Parse((string)Api.Json(body));
            // The lines come in the order they were added, with quantities and totals as decimals.
            Assert.Equal(new[] { "Visita técnica|2.0|240.0", "Deslocamento por km|35.0|87.5" }, servicos.Select(s => $"{s["descricao"]}|{J(s["quantidade"])}|{J(s["total"])}"));
            // 240 + 87.5 = 327.5 on the OS.
            Assert.Equal("327.5", Api.Sql(@"SELECT ""TotalServiços"" FROM OSs WHERE ""Planílha"" = 3300"));

            (status, body) = await Api.Send(HttpMethod.Delete, "api/OsServicos", Newtonsoft.Json.JsonConvert.SerializeObject(new { codInterno = (int)servicos[1]["codInterno"], planilha = 3300, quantidade = 35, usuario = "tec3300" }), Tecnico);
            Assert.True(status == 200, body);
            Assert.Equal("3300", Api.Sql(@"SELECT group_concat(""CodServiço"") FROM ""OSServiços"" WHERE ""Planílha"" = 3300"));
            // The OS total drops back to the remaining 240.
            Assert.Equal("240.0", Api.Sql(@"SELECT ""TotalServiços"" FROM OSs WHERE ""Planílha"" = 3300"));
            // The inclusion stays in the event log after the line is removed. The double space
            // before "incluído" is part of the stored text.
            Assert.Contains("[Mobile] Serviço 3301-Deslocamento por km  incluído com quantidade de 35 itens", Api.Sql(@"SELECT EventosOS FROM OSs WHERE ""Planílha"" = 3300"));

            // With a 10 % discount the line is saved again with the price it came back with, then with another service.
            Api.Sql(@"UPDATE OSs SET ""PDescontoServiços"" = 10 WHERE ""Planílha"" = 3300");
            // The first save sends the price 120. The second sends 108, which is 120 less 10 %.
            // The third changes the service to 3301 on the same codInterno.
            foreach (var (codServico, unitario) in new[] { (3300, 120), (3300, 108), (3301, 108) })
            {
                (status, body) = await Api.Post("api/OsServicos", new { codInterno = (int)servicos[0]["codInterno"], planilha = 3300, codServico, descricao = "Visita técnica", quantidade = 2, unitario, bruto = 120, totalBruto = 240, cobraCliente = true, custo = 40, custoTotal = 80, usuario = "tec3300" }, Tecnico);
                Assert.True(status == 200, body);
            }
            // A single row with 2 × 108 = 216 shows all three posts updated the same line instead
            // of adding new ones.
            Assert.Equal("3301|108.0|216.0", Api.Sql(@"SELECT ""CodServiço"", ""Unitário"", Total FROM ""OSServiços"" WHERE ""Planílha"" = 3300"));
        }

        // ------------------------------------------------------------------ OS products used and the product search

        static void Produtos(int u)
        {
            // Product u keeps traceability on and u+1 has it off. Both have stock type 1 at
            // company u, priced 89.9 and 150.
            Api.Sql($@"INSERT INTO Produtos (CodProduto, ""Descriçao"", CodFabricante, CodUnidade, ControlaRastreabilidade) VALUES ({u}, 'Bateria 12V {u}', 'BAT-{u}', {u}, 1), ({u + 1}, 'Sensor IVP {u}', 'IVP-{u}', {u}, 0);
                       INSERT INTO LocalizaProdutos (CodProduto, CodEmpresa, TipoEstoque, Estoque, ""Preço"", Custo, CustoGerencial) VALUES ({u}, {u}, 1, 10, 89.9, 40, 41), ({u + 1}, {u}, 1, 5, 150, 70, 71);");
        }

        [Fact]
        public async Task TheTechnicianFindsAProductAddsItTotalledAndRemovesIt()
        {
            Base(3330);
            Os(3330, 3330);
            Produtos(3330);
            // The lowercase filter still finds 'Bateria 12V', and the sensor does not match.
            var (status, body) = await Api.Get("api/ProdutosOS?filtro=bateria&empresa=3330&codigoUnidade=3330&tabelaPreco=0&codTecnico=3331", Tecnico);
            Assert.True(status == 200, body);
            var achado = ((JArray)Api.Json(body)).Single();
            // quantidade is the stock at the company, 10.
            Assert.Equal("3330|Bateria 12V 3330|BAT-3330|89.9|10.0", $"{achado["codProduto"]}|{achado["descricao"]}|{achado["codFabricante"]}|{J(achado["preco"])}|{J(achado["quantidade"])}");
            // Product 3331 is Produtos' u+1, priced 150 at company 3330.
            Assert.Equal("150.0", (await Api.Get("api/OsProdutos?codigo=3331&empresaConciliadora=3330", Tecnico)).Body);

            (status, body) = await Api.Post("api/OsProdutos", new { planilha = 3330, codProduto = 3330, descricao = "Bateria 12V 3330", quantidade = 2, unitario = 89.9, total = 179.8, custo = 40, cobraCliente = true, motivo = "", usuario = "tec3330" }, Tecnico);
            Assert.True(status == 200, body);
            // 2 × 89.9 = 179.8 on the line and on the OS, with no discount.
            Assert.Equal("179.8|179.8|0.0", Api.Sql(@"SELECT TotalLiquido, (SELECT TotalProdutos FROM OSs WHERE ""Planílha"" = 3330), (SELECT Desconto FROM OSs WHERE ""Planílha"" = 3330) FROM OSProdutos WHERE ""Planílha"" = 3330"));
            (status, body) = await Api.Get("api/OsProdutos?planilha=3330&codTecnico=3331&empresa=3330", Tecnico);
            var produto = ((JArray)Api.Json(body)).Single();
            // The traceability flag comes from the product record.
            Assert.Equal("3330|2.0|true", $"{produto["codProduto"]}|{J(produto["quantidade"])}|{J(produto["controlaRastreabilidade"])}");

            (status, body) = await Api.Send(HttpMethod.Delete, "api/OsProdutos", Newtonsoft.Json.JsonConvert.SerializeObject(new { codInterno = (int)produto["codInterno"], planilha = 3330, codProduto = 3330, quantidade = 2, usuario = "tec3330" }), Tecnico);
            Assert.True(status == 200, body);
            // Removing the only line leaves no rows and a zero product total.
            Assert.Equal("0|0.0", Api.Sql(@"SELECT (SELECT COUNT(*) FROM OSProdutos WHERE ""Planílha"" = 3330), TotalProdutos FROM OSs WHERE ""Planílha"" = 3330"));
        }

        [Fact]
        public async Task TheUnitsRulesRefuseASaleOnTheOsAndARentalProductWithoutCharge()
        {
            // Unit 3840 does not sell on the OS (entity 131 on, 214 off): a charged product is refused.
            Base(3840);
            Os(3840, 3840);
            Produtos(3840);
            // Entity 131 with code '-1' and 214 with '0' for the unit are the settings that refuse
            // sales on the OS. CobraLocado marks 3841 as charged on rentals.
            Api.Sql("INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (131, '-1', 3840), (214, '0', 3840); UPDATE Produtos SET CobraLocado = 1 WHERE CodProduto = 3841;");
            var (status, body) = await Api.Post("api/OsProdutos", new { planilha = 3840, codProduto = 3840, descricao = "Bateria", quantidade = 1, unitario = 89.9, total = 89.9, cobraCliente = true, motivo = "", usuario = "t" }, Tecnico);
            Assert.Equal(500, status);
            // StartsWith leaves room for text after the message.
            Assert.StartsWith("Não é possível incluir o produto diretamente na OS para venda!", (string)Api.Json(body));
            // A product that must be charged on rentals, sent as rental without charge, is refused too.
            (status, body) = await Api.Post("api/OsProdutos", new { planilha = 3840, codProduto = 3841, descricao = "Sensor", quantidade = 1, unitario = 150, total = 150, cobraCliente = false, motivo = "Locado", usuario = "t" }, Tecnico);
            Assert.StartsWith("Este produto tem a cobrança obrigatória na locação!", (string)Api.Json(body));
            // Without charge as guarantee it goes in, with no value.
            (status, body) = await Api.Post("api/OsProdutos", new { planilha = 3840, codProduto = 3840, descricao = "Bateria", quantidade = 1, unitario = 89.9, total = 89.9, cobraCliente = false, motivo = "Garantia", usuario = "t" }, Tecnico);
            Assert.True(status == 200, body);
            // A guarantee product is stored with zero values although 89.9 was sent.
            Assert.Equal("Garantia|0.0|0.0", Api.Sql(@"SELECT Motivo, Liquido, TotalLiquido FROM OSProdutos WHERE ""Planílha"" = 3840"));
        }

        // ------------------------------------------------------------------ products to take back and traceability

        [Fact]
        public async Task ProductsToTakeBackAreSavedTogetherUpdatedRemovedAndTheirTraceCodesKept()
        {
            Base(3380);
            Os(3380, 3380);
            Produtos(3380);
            // Both lines are saved in one PUT. The answer is the OS's list, as a JSON string, in
            // the order sent.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/OsProdutosRetirar/gravaTodos", Newtonsoft.Json.JsonConvert.SerializeObject(new object[]
            {
                new { planilha = 3380, codProduto = 3381, descricao = "Sensor IVP 3380", quantidade = 1, unitario = 150, motivo = "Troca" },
                new { planilha = 3380, codProduto = 3380, descricao = "Bateria 12V 3380", quantidade = 2, unitario = 89.9, motivo = "Troca" }
            }), Tecnico);
            Assert.True(status == 200, body);
            var lista = JArray.Parse((string)Api.Json(body));
            // The battery's total is 2 × 89.9 = 179.8.
            Assert.Equal(new[] { "3381|1.0|150.0", "3380|2.0|179.8" }, lista.Select(p => $"{p["codProduto"]}|{J(p["quantidade"])}|{J(p["total"])}"));

            // The key is read as long to match the type of the JSON value.
            long primeiro = (long)lista[0]["codInterno"];
            (status, body) = await Api.Send(HttpMethod.Put, "api/OsProdutosRetirar", $"{{\"codInterno\":{primeiro},\"planilha\":3380,\"quantidade\":1,\"entregue\":1,\"motivo\":\"Retirado\"}}", Tecnico);
            Assert.True(status == 200, body);
            Assert.Equal("1.0|Retirado", Api.Sql($"SELECT Entregue, Motivo FROM OSProdutosRetirar WHERE CodInterno = {primeiro}"));
            (status, body) = await Api.Send(HttpMethod.Delete, "api/OsProdutosRetirar", $"{{\"codInterno\":{(long)lista[1]["codInterno"]},\"planilha\":3380}}", Tecnico);
            // The answer to the delete is the list left, now one line.
            Assert.Single(JArray.Parse((string)Api.Json(body)));

            // Trace codes: the ones given are kept (an empty one is skipped); a known code finds its product.
            string os = CodInterno(3380);
            (status, body) = await Api.Post("api/ProdutosOS", new object[]
            {
                new { codProduto = 3381, codOrdem = int.Parse(os), codRastreabilidade = "SN-3381-A", produtoARetirar = true },
                new { codProduto = 3380, codOrdem = int.Parse(os), codRastreabilidade = "" }
            }, Tecnico);
            Assert.Equal(201, status);
            Assert.Equal("SN-3381-A|3381|1", Api.Sql($"SELECT CodRastreio, CodProduto, ProdutoARetirar FROM ProdutosRastreioMobile WHERE CodOrdem = {os}"));
            // Registers trace code 33810 as product 3381, so the lookup below can find it.
            Api.Sql("INSERT INTO ProdutosRastreio (CodRastreio, CodProduto) VALUES (33810, 3381);");
            (status, body) = await Api.Get("api/ProdutosOSRastreabilidade?codRastreio=33810&empresa=3380&codigoUnidade=3380&tabelaPreco=0", Tecnico);
            Assert.Equal("Sensor IVP 3380", (string)((JArray)Api.Json(body)).Single()["descricao"]);
        }

        // ------------------------------------------------------------------ OS problems

        [Fact]
        public async Task AProblemIsRecordedWithItsDescriptionListedAndRemoved()
        {
            Base(3400);
            Os(3400, 3400);
            // Problem description row of entity 50, keyed by CodInterno 3400, with trailing
            // spaces.
            Api.Sql("INSERT INTO DadosEntidades (CodInterno, CodEntidade, Codigo, Descreve, Unidade) VALUES (3400, 50, '01', 'Sirene sem som   ', 3400);");
            // problema = 3400 refers to that DadosEntidades row by its CodInterno.
            var (status, body) = await Api.Post("api/OsProblemas", new { planilha = 3400, dataInicial = "2025-03-10T15:20:00", problema = 3400, pendencia = "Trocar sirene", origem = "Técnico", usuario = "tec3400" }, Tecnico);
            Assert.True(status == 200, body);
            var problema = JArray.Parse((string)Api.Json(body)).Single();
            // The description comes back trimmed, the start date is cut to its day, and an absent
            // end date is DateTime.MinValue.
            Assert.Equal("Sirene sem som|Trocar sirene|2025-03-10T00:00:00|0001-01-01T00:00:00", $"{problema["strProblema"]}|{problema["pendencia"]}|{J(problema["dataInicial"])}|{J(problema["dataFinal"])}");
            // The sending user is kept on the problem.
            Assert.Equal("tec3400", Api.Sql(@"SELECT ""Usuário"" FROM ""OSProblemas"" WHERE ""PlanílhaOS"" = 3400"));

            (status, body) = await Api.Send(HttpMethod.Delete, "api/OsProblemas", $"{{\"codInterno\":{(int)problema["codInterno"]},\"planilha\":3400}}", Tecnico);
            Assert.True(status == 200, body);
            // After the removal the OS has no problems and the list is an empty JSON array.
            Assert.Equal("[]", (await Api.Get("api/OsProblemas?planilha=3400", Tecnico)).Body);
            // The pending note and the origin are optional.
            (status, body) = await Api.Post("api/OsProblemas", new { planilha = 3400, dataInicial = "2025-03-10T15:20:00", problema = 3400, usuario = "tec3400" }, Tecnico);
            Assert.True(status == 200, body);
        }

        // ------------------------------------------------------------------ technical reports

        [Fact]
        public async Task AReportIsDatedTodayListedWithItsProductAndRemoved()
        {
            Base(3420);
            Os(3420, 3420);
            Produtos(3420);
            // The date sent is ignored. The report is stored with today's date.
            var (status, body) = await Api.Post("api/OsLaudos", new { planilha = 3420, dataLaudo = "2020-01-01T00:00:00", usuarioLaudo = "tec3420", laudo = "Bateria sem carga", codProduto = 3420, quantidade = 1, motivo = "Garantia" }, Tecnico);
            Assert.True(status == 200, body);
            var laudo = JArray.Parse((string)Api.Json(body)).Single();
            // produto is resolved to the product's description from Produtos.
            Assert.Equal($"Bateria sem carga|Bateria 12V 3420|Garantia|{DateTime.Today:yyyy-MM-ddTHH:mm:ss}", $"{laudo["laudo"]}|{laudo["produto"]}|{laudo["motivo"]}|{J(laudo["dataLaudo"])}");

            (status, body) = await Api.Send(HttpMethod.Delete, "api/OsLaudos", $"{{\"codInterno\":{(int)laudo["codInterno"]},\"planilha\":3420}}", Tecnico);
            Assert.True(status == 200, body);
            Assert.Equal("[]", (await Api.Get("api/OsLaudos?planilha=3420", Tecnico)).Body);
        }

        [Fact]
        public async Task ADirectSaleAddsToTheSameProductLineAndIsRefusedForAProductAlreadySold()
        {
            Base(3850);
            Os(3850, 3850);
            Produtos(3850);
            // Motivo "DIRETA" makes the report a direct sale instead of a technical report.
            object direta(int produto, int quantidade) => new { planilha = 3850, usuarioLaudo = "tec3850", laudo = "venda", codProduto = produto, produto = "Produto " + produto, quantidade, motivo = "DIRETA" };
            await Api.Post("api/OsLaudos", direta(3851, 1), Tecnico);
            await Api.Post("api/OsLaudos", direta(3851, 2), Tecnico);
            // The two sales of 3851 merge into one line: 1 + 2 = 3 at 150 makes 450. CobraCliente
            // is 0 and the reason is stored as 'Direta'.
            Assert.Equal("3.0|150.0|450.0|0|Direta", Api.Sql(@"SELECT Quantidade, ""Unitário"", Total, CobraCliente, Motivo FROM OSProdutos WHERE ""Planílha"" = 3850"));
            // A direct sale writes no report row.
            Assert.Equal("0", Api.Sql(@"SELECT COUNT(*) FROM OSLaudos WHERE ""Planílha"" = 3850"));

            // A line with an empty reason counts as a sale of 3850, which blocks a direct sale of
            // it.
            Api.Sql(@"INSERT INTO OSProdutos (""Planílha"", CodProduto, ""Descrição"", Quantidade, Motivo) VALUES (3850, 3850, 'Bateria', 1, '');");
            var (status, body) = await Api.Post("api/OsLaudos", direta(3850, 1), Tecnico);
            Assert.Equal(500, status);
            Assert.StartsWith("O produto já consta como venda na OS, não aceitará venda direta!", (string)Api.Json(body));
        }

        // ------------------------------------------------------------------ checklists

        [Fact]
        public async Task TheOsChecklistComesWithItsQuestionsAndTheAnswersGiven()
        {
            Base(3450);
            // CodCheckList ties the OS to checklist 3450.
            Os(3450, 3450, ", CodCheckList", ", 3450");
            Api.Sql(@"INSERT INTO OSCheckLists (CodInterno, Unidade, ""Operação"", ""Título"", Ativo) VALUES (3450, 3450, 'M', 'Manutenção 3450', 1);
                      INSERT INTO OSCheckListsPerguntas (CodInterno, CodCheckList, Pergunta, ExigeFoto) VALUES (3450, 3450, 'Sirene testada?', 1), (3451, 3450, 'Bateria trocada?', 0);");
            // One answer per question, posted as a batch.
            var (status, body) = await Api.Post("api/OsCheckList", new object[]
            {
                new { planilha = 3450, codPergunta = 3450, resposta = true, detalhes = "ok", usuario = "tec3450" },
                new { planilha = 3450, codPergunta = 3451, resposta = false, detalhes = "sem bateria", usuario = "tec3450" }
            }, Tecnico);
            Assert.Equal("true", body);
            (status, body) = await Api.Get("api/OsCheckList?NumeroOS=3450&Unidade=3450", Tecnico);
            var checklist = Api.Json(body);
            Assert.Equal("Manutenção 3450", (string)checklist["titulo"]);
            Assert.Equal(new[] { "Sirene testada?|true|true|ok", "Bateria trocada?|false|false|sem bateria" },
                checklist["perguntas"].Select(p => $"{p["pergunta"]}|{J(p["exigeFoto"])}|{J(p["oSCheckListsRespostas"]["resposta"])}|{p["oSCheckListsRespostas"]["detalhes"]}"));
            // The expected 2 matches the two questions seeded for this unit.
            Assert.Equal("2", (await Api.Get("api/GetQuantidadeCheckList?unidade=3450", Tecnico)).Body);
        }

        [Fact]
        public async Task TheSupervisorsAnswersReplaceOnlyHisAndTheTechniciansReplaceAll()
        {
            Base(3860);
            Os(3860, 3860);
            // Checklist 3860 is the technician's and 3861 the supervisor's, told apart by
            // OSSupervisor.
            Api.Sql(@"INSERT INTO OSCheckLists (CodInterno, Unidade, ""Título"", Ativo, OSSupervisor) VALUES (3860, 3860, 'Técnico', 1, 0), (3861, 3860, 'Supervisor', 1, 1);
                      INSERT INTO OSCheckListsPerguntas (CodInterno, CodCheckList, Pergunta) VALUES (3860, 3860, 'Testado?'), (3861, 3861, 'Conferido?');");
            object resposta(int pergunta, string detalhes) => new { planilha = 3860, codPergunta = pergunta, resposta = true, detalhes, usuario = "u" };
            // The technician answers first, then the supervisor answers twice.
            await Api.Post("api/OsCheckList", new[] { resposta(3860, "tec") }, Tecnico);
            await Api.Post("api/OsCheckList?supervisor=true", new[] { resposta(3861, "sup 1") }, Tecnico);
            await Api.Post("api/OsCheckList?supervisor=true", new[] { resposta(3861, "sup 2") }, Tecnico);
            // The supervisor's second save replaced only his own answer and left the technician's
            // in place.
            Assert.Equal("3860|tec\n3861|sup 2", Api.Sql(@"SELECT CodPergunta, Detalhes FROM OSCheckListsRespostas WHERE ""Planílha"" = 3860 ORDER BY CodPergunta"));
            // A technician save after that leaves only its own row, removing the supervisor's
            // answer too.
            await Api.Post("api/OsCheckList", new[] { resposta(3860, "tec 2") }, Tecnico);
            Assert.Equal("3860|tec 2", Api.Sql(@"SELECT CodPergunta, Detalhes FROM OSCheckListsRespostas WHERE ""Planílha"" = 3860"));
            // The supervisor's checklists, apart from the technician's.
            var (status, body) = await Api.Get("api/OsCheckList?unidade=3860&supervisor=true", Tecnico);
            Assert.Equal("Supervisor", (string)((JArray)Api.Json(body)).Single()["titulo"]);
        }

        // ------------------------------------------------------------------ deliveries

        [Fact]
        public async Task TheTechnicianSeesTheDeliveryToSignAndRefusesItWithAReason()
        {
            Base(3480);
            Os(3480, 3480);
            // One delivery to sign on the mobile (AssinaMobile 1) for OS 3480 and delivery sheet
            // 3499.
            Api.Sql(@"INSERT INTO OSEntregas (""PlanílhaOS"", ""PlanílhaEntrega"", Tipo, CodProduto, DescreveProduto, Entregando, DataEntrega, AssinaMobile)
                      VALUES (3480, 3499, 'E', 3480, 'Bateria 12V', 2, '2025-03-10 09:00:00.000', 1);");
            // Deliveries are grouped under their OS with the product and quantity.
            var (status, body) = await Api.Get("api/OssEntregas?codTecnico=3481", Tecnico);
            var os = ((JArray)Api.Json(body)).Single();
            Assert.Equal(3480, (int)os["numOS"]);
            Assert.Equal("Bateria 12V|2.0|true", $"{os["osEntregas"][0]["descreveProduto"]}|{J(os["osEntregas"][0]["entregando"])}|{J(os["osEntregas"][0]["assinaMobile"])}");
            string codInterno = CodInterno(3480);
            (status, body) = await Api.Get($"api/OsEntregas?codInternoOs={codInterno}&planilhaEntrega=3499", Tecnico);
            Assert.Equal(3499, (int)Api.Json(body)["osEntregas"][0]["planilhaEntrega"]);

            (status, body) = await Api.Post("api/OsEntregasAutorizacao", new { planilhaOs = 3480, codInternoOs = int.Parse(codInterno), planilhaEntrega = 3499, usuario = "tec3480", autorizadoApp = false, motivoNaoAutoriza = "Produto errado" }, Tecnico);
            Assert.Equal("true", body);
            // The refusal clears AssinaMobile and stores the reason.
            Assert.Equal("0|0|Produto errado", Api.Sql(@"SELECT AutorizadoApp, AssinaMobile, ""MotivoNãoAutoriza"" FROM OSEntregas WHERE ""PlanílhaOS"" = 3480"));
            Assert.Contains("<tec3480 ", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3480"));
            Assert.Contains("> [Mobile] Processo de almoxarifado recusado. Motivo: Produto errado!", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3480"));
            // A refusal without a reason is stored too.
            (status, body) = await Api.Post("api/OsEntregasAutorizacao", new { planilhaOs = 3480, codInternoOs = int.Parse(codInterno), planilhaEntrega = 3499, usuario = "tec3480", autorizadoApp = false }, Tecnico);
            Assert.Equal("true", body);
            // The reason column comes back empty after the second refusal.
            Assert.Equal("0|0|", Api.Sql(@"SELECT AutorizadoApp, AssinaMobile, ""MotivoNãoAutoriza"" FROM OSEntregas WHERE ""PlanílhaOS"" = 3480"));
        }

        // ------------------------------------------------------------------ vehicles, chips and trackers

        [Fact]
        public async Task TheVehicleOfTheOsGetsItsDataChipsTrackerAndQuestionnaireAndTheTrackerShowsItsChip()
        {
            Base(3500);
            Os(3500, 3500);
            // Chip 3500's Operadora refers to the DadosEntidades row 3500 of entity 188, whose
            // description is shown as operadora. Chip 3501 sits in vehicle 3500 through
            // GRVeículosChip.
            Api.Sql(@"INSERT INTO DadosEntidades (CodInterno, CodEntidade, Codigo, Descreve) VALUES (3500, 188, '01', 'Vivo 3500');
                      INSERT INTO GRChip (CodInterno, Serial, DDD, Linha, Operadora, Unidade) VALUES (3500, 'X89553500', 14, '988883500', 3500, 3500), (3501, 'X89553501', 14, '988883501', 3500, 3500);
                      INSERT INTO GRRastreador (CodInterno, IdChip, Modelo, CodChip, Unidade) VALUES (3500, 'TRK3500', 'GT06', 3500, 3500);
                      INSERT INTO ""GRVeículos"" (CodInterno, Cliente, Placa, ID, Modelo, Ativo) VALUES (3500, 3502, 'CMP3500', 'V3500', 'Gol', 1);
                      INSERT INTO ""GRVeículosChip"" (""CodVeículo"", CodChip) VALUES (3500, 3501);
                      INSERT INTO ""OSVeículos"" (CodInterno, CodVei, ""Planílha"", Placa, Modelo) VALUES (3500, 3500, 3500, 'CMP3500', 'Gol');
                      INSERT INTO OsCheckListsVeiculosPerguntas (CodPergunta, Descricao) VALUES (3500, 'Faróis funcionando?');");

            // The unit's free chips (the one in a vehicle is in use) and trackers.
            var (status, body) = await Api.Get("api/OSVeiculo?unidade=3500&chip=true", Tecnico);
            // Only chip 3500 is free. The serial comes back without the leading letter that is
            // stored, while get-chip-rastreador below returns it as stored.
            Assert.Equal("3500|89553500|Vivo 3500", string.Join(",", ((JArray)Api.Json(body)).Select(c => $"{c["codChip"]}|{c["serial"]}|{c["operadora"]}")));
            (status, body) = await Api.Get("api/OSVeiculo?unidade=3500", Tecnico);
            // The unit's trackers come without chip=true.
            Assert.Equal("TRK3500", (string)((JArray)Api.Json(body)).Single()["id"]);

            (status, body) = await Api.Post("api/OSVeiculo?osManutencao=false", new
            {
                codInterno = 3500, codVeiculo = 3500, planilha = 3500, placa = "CMP3500", modelo = "Gol G5", combustivel = "Flex", ano = "2012", cor = "Prata",
                chassis = "9BW3500", renavam = "3500", localModulo = "Painel", bloqueio = 1, panico = 1, localSirene = "Motor", localBotao = "Volante", voltagem = "12V",
                observacao = "ok", grChips = new[] { new { codChip = 3500 } }, rastreadores = new[] { new { codRastreador = 3500 } }
            }, Tecnico);
            Assert.Equal("true", body);
            Assert.Equal("Gol G5|Flex|2012|Prata|9BW3500|Painel|1|1|ok", Api.Sql(@"SELECT Modelo, ""Combustível"", Ano, Cor, Chassis, ""LocalizaçãoMódulo"", Bloqueio, Panico, ""ObsVeículo"" FROM ""OSVeículos"" WHERE CodInterno = 3500"));
            // The chip and the tracker were linked to the OS vehicle.
            Assert.Equal("3500|3500", Api.Sql(@"SELECT (SELECT CodChip FROM ""OsVeículosChip"" WHERE ""CodVeículo"" = 3500), (SELECT CodRastreador FROM ""OsVeículosRastreador"" WHERE ""CodVeículo"" = 3500)"));

            (status, body) = await Api.Post("api/OSVeiculo?codOs=3500&usuario=tec3500", new[] { new { codPergunta = 3500, codTecnico = 3501, codVeiculo = 3500, antesInstalacao = "N", depoisInstalacao = "O" } }, Tecnico);
            Assert.Equal("true", body);
            // The stored answers read 0 for the "N" before and 1 for the "O" after, with NaoTem 1
            // and the user kept.
            Assert.Equal("0|1|1|tec3500", Api.Sql("SELECT AntesInstalacao, DepoisInstalacao, NaoTem, \"Usuário\" FROM OsCheckListsVeiculosRespostas WHERE CodOS = 3500"));

            // The tracker with its chip.
            (status, body) = await Api.Get("api/OS/get-chip-rastreador?codRastreador=3500", Tecnico);
            Assert.Equal("TRK3500|GT06|X89553500|14|988883500", $"{Api.Json(body)["IdRastreador"]}|{Api.Json(body)["ModeloRastreador"]}|{Api.Json(body)["Serial"]}|{Api.Json(body)["Ddd"]}|{Api.Json(body)["Linha"]}");

            // The customer's installed vehicles, and the ones the OS takes the equipment from.
            (status, body) = await Api.Get("api/OSVeiculo?codCliente=3502", Tecnico);
            Assert.Equal("CMP3500", (string)((JArray)Api.Json(body)).Single()["placa"]);
            (status, body) = await Api.Post("api/OSVeiculo?planilha=3500", new[] { new { codVeiculo = 3500 } }, Tecnico);
            Assert.Equal("3500", Api.Sql(@"SELECT ""CodVeículo"" FROM ""OSVeículosRetirar"" WHERE ""Planílha"" = 3500"));
        }

        // ------------------------------------------------------------------ photos and files of the OS

        static async Task<int> Enviar(int unidade, int planilha, string nome, byte[] conteudo)
        {
            // The relative uri is resolved against Api.Http's base address. The headers name the
            // unit, the OS and the kind of upload.
            var req = new HttpRequestMessage(HttpMethod.Post, "uploadFile");
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Tecnico);
            req.Headers.Add("Unidade", unidade.ToString());
            req.Headers.Add("Planilha", planilha.ToString());
            req.Headers.Add("Tipo", "OS");
            var form = new MultipartFormDataContent();
            // The server reads the multipart field "file", with the file name given.
            form.Add(new ByteArrayContent(conteudo), "file", nome);
            req.Content = form;
            // Only the status code is returned. The tests check the file on disk or in the bucket.
            return (int)(await Api.Http.SendAsync(req)).StatusCode;
        }

        // A 2x2 PNG.
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEUlEQVR4nGP4z8AARGDiPwMAHfAD/aAzCYkAAAAASUVORK5CYII=");

        [Fact]
        public async Task APhotoOfTheOsIsUploadedToTheUnitsFolderListedAndDeleted()
        {
            Base(3550);
            Os(3550, 3550);
            // The trailing slash matters: the stored name is appended straight to this folder.
            string pasta = Path.Combine(Api.RunDir, "arquivos-3550") + "/";
            Directory.CreateDirectory(pasta);
            // Entity 87, code '1', gives the unit's file folder.
            Api.Sql($"INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (87, '1', '{pasta}', 3550);");
            // Called without a token, it returns the folder just configured.
            Assert.Equal(pasta, (string)Api.Json((await Api.Get("api/checkFileDirectory?unidade=3550")).Body));

            Assert.Equal(200, await Enviar(3550, 3550, "foto1.png", Png));
            // The stored name is "OS", the planilha padded to ten digits, a dash and the original
            // name, so 3550 becomes OS0000003550-foto1.png.
            Assert.True(File.Exists(pasta + "OS0000003550-foto1.png"));
            // imagem is the name prefix of the OS's files.
            var (status, body) = await Api.Get("api/FilesMobile?imagem=OS0000003550&showAllFiles=true", Tecnico);
            Assert.True(status == 200, body);
            var arquivo = ((JArray)Api.Json(body)).Single();
            Assert.Equal("OS0000003550-foto1.png|imagem|image/png", $"{arquivo["url"]}|{arquivo["tipoArquivo"]}|{arquivo["mimeType"]}");
            // The thumbnail is served from TempFiles/Thumb under the same name.
            Assert.Equal(200, (int)(await Api.Http.GetAsync("TempFiles/Thumb/OS0000003550-foto1.png")).StatusCode);     // its thumbnail

            (status, body) = await Api.Send(HttpMethod.Delete, "api/FilesMobile?imagem=OS0000003550-foto1.png&unidade=3550", "", Tecnico);
            Assert.Equal("true", body);
            Assert.False(File.Exists(pasta + "OS0000003550-foto1.png"));
        }

        [Fact]
        public async Task OnS3ThePhotoGoesToTheBucketAndIsListedBackAndDeleted()
        {
            Base(3870);
            Os(3870, 3870);
            // The unit's folder still receives the upload before it goes to the bucket.
            string pasta = Path.Combine(Api.RunDir, "arquivos-3870") + "/";
            Directory.CreateDirectory(pasta);
            // S3Ativo with the local S3 stub's address and keys makes this unit store its files in
            // the bucket.
            Api.Sql($@"UPDATE Unidades SET S3Ativo = 1, UrlAmbienteS3 = 'http://127.0.0.1:4568/arquivos', ChaveAcessoS3 = 'S3RVER', ChaveSecretS3 = 'S3RVER' WHERE CodUnidade = 3870;
                       INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (87, '1', '{pasta}', 3870);");
            Assert.Equal(200, await Enviar(3870, 3870, "foto2.png", Png));
            // The bucket is listed by key prefix, so only this OS's files show.
            string bucket = await Api.Http.GetStringAsync("http://127.0.0.1:4568/arquivos?prefix=IntegraService/ArquivosMobile/OS0000003870");
            Assert.Contains("foto2.png</Key>", bucket);

            var (status, body) = await Api.Get("api/FilesMobile?imagem=OS0000003870", Tecnico);
            Assert.True(status == 200, body);
            var arquivo = ((JArray)Api.Json(body)).Single();
            Assert.Equal("imagem|.png", $"{arquivo["tipoArquivo"]}|{arquivo["extensaoArquivo"]}");
            // The url is the whole key, ending in the original file name.
            Assert.EndsWith("foto2.png", (string)arquivo["url"]);

            (status, body) = await Api.Send(HttpMethod.Delete, $"api/FilesMobile?imagem={arquivo["url"]}&unidade=3870", "", Tecnico);
            Assert.Equal("true", body);
            // An empty listing has no Key element.
            Assert.DoesNotContain("<Key>", await Api.Http.GetStringAsync("http://127.0.0.1:4568/arquivos?prefix=IntegraService/ArquivosMobile/OS0000003870"));
        }

        // ------------------------------------------------------------------ internal notes and canned texts

        [Fact]
        public async Task TheNotesOfSeveralOssAreSavedEachToItsOsAndTheUnitsTextsAreListed()
        {
            Base(3600);
            Os(3600, 3600);
            Os(3601, 3600);
            // Three notes, two for OS 3600 and one for 3601.
            var (status, body) = await Api.Post("api/Os/ObservacaoInternaOS", new object[]
            {
                new { planilha = 3600, usuario = "tec3600", dataHora = "10/03/2025 10:00:00", descricao = "Cliente ausente" },
                new { planilha = 3600, usuario = "tec3600", dataHora = "10/03/2025 11:00:00", descricao = "Retornar amanhã" },
                new { planilha = 3601, usuario = "sup3600", dataHora = "10/03/2025 12:00:00", descricao = "Ok" }
            }, Tecnico);
            // The answer holds each distinct planilha once, in order.
            Assert.Equal("[3600,3601]", body);
            // Each note becomes "<user date-time> text" on its own line, in the order sent. CRLF
            // is normalised before comparing.
            Assert.Equal("<tec3600 10/03/2025 10:00:00> Cliente ausente\n<tec3600 10/03/2025 11:00:00> Retornar amanhã",
                Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3600").Replace("\r\n", "\n"));
            Assert.Equal("<sup3600 10/03/2025 12:00:00> Ok", Api.Sql(@"SELECT ObservacoesInternas FROM OSs WHERE ""Planílha"" = 3601"));

            // Only texts identified 'OS' count. The 'ORC' one is left out.
            Api.Sql(@"INSERT INTO Texto (Unidade, Identifica, ""Título"", Texto) VALUES (3600, 'OS', 'Bateria', 'Bateria substituída.'), (3600, 'ORC', 'Outro', 'x'), (3600, 'OS', 'Alarme', 'Alarme testado.');");
            (status, body) = await Api.Get("api/OS?unidade=3600", Tecnico);
            // The texts are sorted by title, so Alarme comes before Bateria although it was
            // inserted after.
            Assert.Equal("[{\"titulo\":\"Alarme\",\"texto\":\"Alarme testado.\"},{\"titulo\":\"Bateria\",\"texto\":\"Bateria substituída.\"}]", body);
        }

        // ------------------------------------------------------------------ the seller's notices and the customer's last OSs

        [Fact]
        public async Task ASupervisionVisitNotifiesTheSellerWhoListsItAndTheCustomersLastOssShowTheirVisits()
        {
            Base(3620);
            Os(3620, 3620);
            // The seller's user and device link him to player id player-3625.
            Api.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (3625, 'Vendedor 3620', 3620, 'V');
                      INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""Funcionário"") VALUES (3625, 'vend3625', 3625);
                      INSERT INTO DispositivosMobile (""IDUsuário"", IDFcm, Habilitado) VALUES (3625, 'player-3625', 1);");
            // notificaVendedor=true sends a push to codVendedor's devices.
            var (status, body) = await Api.Post("api/OsAtendimentos?notificaVendedor=true", new { planilha = 3620, numOS = 3620, codTecnico = 3621, tecnico = "Técnico 3620", codVendedor = 3625, data = "2025-03-11T00:00:00", hrInicio = "2025-03-11T09:00:00", hrFim = "2025-03-11T09:30:00", observacoes = "Supervisão feita", responsavel = "Sra. Ana", tipoAtendimento = "A" }, Tecnico);
            Assert.Equal("true", body);
            // The OneSignal helper takes the last message sent to this device.
            var push = await OneSignal("player-3625");
            Assert.Equal("O técnico Técnico 3620 registrou um atendimento de supervisão na OS número 3620.", (string)push["notificacao"]["contents"]["pt"]);
            // The push data carries the visit's key, used to fetch it below.
            int atendimento = (int)push["notificacao"]["data"]["codInternoAtendimento"];

            (status, body) = await Api.Get("api/OS?codVendedor=3625&filtro=P&paginacao=0", Tecnico);
            var aviso = ((JArray)Api.Json(body)).Single();
            // Type 'A' is shown as 'Avaliação', and the open OS's status as 'Aberta'.
            Assert.Equal("3620|Avaliação|Sra. Ana|Técnico 3620|Supervisão feita|Aberta", $"{aviso["ordem"]}|{aviso["tipoAtendimento"]}|{aviso["responsavel"]}|{aviso["tecnico"]}|{aviso["observacao"]}|{aviso["statusOS"]}");
            Assert.Equal("[]", (await Api.Get("api/OS?codVendedor=3625&filtro=F&paginacao=0", Tecnico)).Body);
            Assert.Equal("Sra. Ana", (string)Api.Json((await Api.Get($"api/OS?codInterno={atendimento}", Tecnico)).Body)["responsavel"]);

            (status, body) = await Api.Get("api/OS?codCliente=3622", Tecnico);
            var ultima = ((JArray)Api.Json(body)).Single();
            Assert.Equal("Supervisão feita", (string)ultima["listaAtendimentos"][0]["observacoes"]);
        }

        // ------------------------------------------------------------------ the technician's route

        [Fact]
        public async Task TheRouteListsItsOpenOssAndTheTechnicianMarksThemAttended()
        {
            Base(3650);
            Os(3650, 3650);
            Os(3651, 3650);
            Os(3652, 3650);   // not in the route
            string os1 = CodInterno(3650), os2 = CodInterno(3651);
            // Route 3650 of technician 3651 holds two OSs, ordered 1 and 2. OS 3652 is not in it.
            Api.Sql($@"INSERT INTO RoteirizacaoOS (CodRota, CodTecnico, Status) VALUES (3650, 3651, 'A');
                       INSERT INTO OSsRotas (CodRota, CodOS, Status, Ordenacao) VALUES (3650, {os1}, 'P', 1), (3650, {os2}, 'P', 2);");
            var (status, body) = await Api.Get("api/OSRoteirizacao?codRota=3650", Tecnico);
            // Only the route's OSs are listed.
            Assert.Equal(new[] { 3650, 3651 }, ((JArray)Api.Json(body)).Select(o => (int)o["planilha"]).OrderBy(p => p));

            (status, body) = await Api.Post("api/OSRoteirizacao/GravarTodos", new object[] { new { codRota = 3650, codOs = int.Parse(os1) }, new { codRota = 3650, codOs = 999999 } }, Tecnico);
            Assert.Equal($"[{os1},999999]", body);
            // Only the first OS became 'A'.
            Assert.Equal("A\nP", Api.Sql("SELECT Status FROM OSsRotas WHERE CodRota = 3650 ORDER BY Ordenacao"));
            (status, body) = await Api.Post($"api/OSRoteirizacao?codRota=3650&codOS={os2}", null, Tecnico);
            Assert.Equal("true", body);
            // Both route entries are now 'A'.
            Assert.Equal("A\nA", Api.Sql("SELECT Status FROM OSsRotas WHERE CodRota = 3650 ORDER BY Ordenacao"));
        }

        [Fact]
        public async Task TheRoutesByFilterListTheirOssWithContactAndReopening()
        {
            Base(3900);
            // The OS carries a reopening date, user and reason.
            Os(3900, 3900, @", DataReabertura, ""UsuárioReabertura"", MotivoReabertura", ", '2025-03-05 10:00:00.000', 'sup3900', 'Alarme disparou de novo'");
            Os(3901, 3900);     // never reopened: ISNULL(DataReabertura, '') is 1900-01-01, as SQL Server gives it
            Api.Sql($@"UPDATE Clientes SET Contato1 = 'Dona Rita' WHERE CodCliente = 3902;
                       INSERT INTO RoteirizacaoOS (CodRota, CodTecnico, Status, Unidade, DataInicio) VALUES (3900, 3901, 'A', 3900, '2025-03-06 08:00:00.000');
                       INSERT INTO OSsRotas (CodRota, CodOS, Status, Ordenacao) VALUES (3900, {CodInterno(3900)}, 'P', 1), (3900, {CodInterno(3901)}, 'P', 2);");

            // The filter has status 'A', empty dates, the technician and the unit.
            var (status, body) = await Api.Post("api/OSRoteirizacao", new { statusRota = "A", dataInicio = "", dataFim = "", tecnicoSelecionado = new { codCliente = 3901 }, unidade = 3900 }, Tecnico);
            Assert.True(status == 200, body);
            var oss = ((JArray)Api.Json(body)).Single()["ossRota"];
            // The contact comes from the customer's Contato1, along with the reopening fields.
            Assert.Equal("3900|Dona Rita|sup3900|Alarme disparou de novo", $"{oss[0]["numOs"]}|{oss[0]["contato"]}|{oss[0]["usuarioReabertura"]}|{oss[0]["motivoReabertura"]}");
            Assert.Equal(new DateTime(2025, 3, 5, 10, 0, 0), (DateTime)oss[0]["dataReabertura"]);
            // A never-reopened OS comes back with the fixed default day from the comment on its
            // insert.
            Assert.Equal(new DateTime(1900, 1, 1), (DateTime)oss[1]["dataReabertura"]);
        }

        // ------------------------------------------------------------------ the supervisor's queue

        static readonly object SemFiltros = new { statusOs = new string[0], tecnicos = new int[0], tipoOs = new string[0] };

        [Fact]
        public async Task TheSupervisorSeesHisPendingOssDistributesThemListsThemAndRecordsAVisitWithASurvey()
        {
            Base(3680);
            // OSSupervisorOSM on the unit makes its supervisors see these OSs.
            Api.Sql("UPDATE Unidades SET OSSupervisorOSM = 1 WHERE CodUnidade = 3680;");
            Os(3680, 3680);
            Os(3681, 3680);
            // Both OSs are left with the supervisor, and 3681 gets type 'V'.
            Api.Sql(@"UPDATE OSs SET ""Técnico"" = 3683 WHERE ""Planílha"" IN (3680, 3681); UPDATE OSs SET Tipo = 'V' WHERE ""Planílha"" = 3681;");

            // Pending: still the supervisor's own, of the types the unit lets him see.
            var (status, body) = await Api.Post("api/SupervisorOs/ListaOrdensGetec?codGetec=3683&ordenacao=O", SemFiltros, Tecnico);
            Assert.True(status == 200, body);
            Assert.Equal("3680", string.Join(",", Api.Json(body)["ordemServicos"].Select(o => (string)o["planilha"])));

            (status, body) = await Api.Post("api/SupervisorOs?codGetec=3683&usuario=sup3680", new[] { new { planilha = 3680, codTecnico = 3681 } }, Tecnico);
            Assert.Equal("true", body);
            Assert.Equal("3681", Api.Sql(@"SELECT ""Técnico"" FROM OSs WHERE ""Planílha"" = 3680"));
            // The user appears uppercased in the event log.
            Assert.Contains("<SUP3680 ", Api.Sql(@"SELECT EventosOS FROM OSs WHERE ""Planílha"" = 3680"));
            Assert.Contains("> [Mobile] SUPERVISOR - Técnico alterado de 3683 para 3681", Api.Sql(@"SELECT EventosOS FROM OSs WHERE ""Planílha"" = 3680"));

            (status, body) = await Api.Post("api/SupervisorOs?codGetec=3683&statusPage=A&filtro=null&ordenacao=O&paginacao=0&unidade=3680&usuario=sup3680", SemFiltros, Tecnico);
            var fila = ((JArray)Api.Json(body)).Single();
            Assert.Equal("3680|3681|Técnico 3680", $"{fila["planilha"]}|{fila["codTecnico"]}|{fila["nomeTecnico"]}");
            (status, body) = await Api.Get("api/OS?codGetec=3683&status=A", Tecnico);
            // Listing by codGetec and status returns both OSs.
            Assert.Equal(new[] { 3680, 3681 }, ((JArray)Api.Json(body)).Select(o => (int)o["planilha"]).OrderBy(p => p));

            (status, body) = await Api.Post("api/SupervisorOs", new
            {
                respostas = new[] { new { resposta = "1", obs = "ok" }, new { resposta = "0", obs = "não" } },
                atendimento = new { planilha = 3680, codTecnico = 3683, data = "2025-03-12T00:00:00", hrInicio = "2025-03-12T08:00:00", hrFim = "2025-03-12T08:30:00", observacoes = "Vistoria", responsavel = "Cliente", tipoAtendimento = "E", usuario = "sup3680" }
            }, Tecnico);
            Assert.Equal("true", body);
            Assert.Equal("E|Vistoria", Api.Sql(@"SELECT TipoAtendimento, ""Observações"" FROM OSAtendimentos WHERE ""Planílha"" = 3680"));
            // The survey row takes the OS's customer, the visit type, the user and responsavel as
            // Contato.
            Assert.Equal("3682|E|sup3680|Cliente|1|0|ok|não", Api.Sql(@"SELECT CodCliente, Tipo, ""Usuário"", Contato, P1, P2, ""SugestãoP1"", ""SugestãoP2"" FROM SACPesquisas WHERE CodOS = 3680"));
        }

        [Fact]
        public async Task ReassigningAnOsOfSigmaNamesTheNewTechnicianAsTheInstallerThere()
        {
            Base(3880);
            // OSSigma 38800 links this OS to order 38800 in SigmaDb.
            Os(3880, 3880, ", OSSigma, EmpresaSigma", ", 38800, 3880");
            Api.Sql(@"INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""ConexãoPadrão"") VALUES (3880, 3880, 0, 'App_Data/sigma.db', 'sigma', 1);
                      INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (3885, 'Técnico Sigma 3885', 3880, 'Z');");
            // An open order and the collaborator whose code is the new technician's.
            Api.Sql("INSERT INTO dbOrdem (ID_ORDEM, FECHADO) VALUES (38800, 0); INSERT INTO COLABORADOR (CD_COLABORADOR, NM_COLABORADOR) VALUES (3885, 'Técnico Sigma 3885');", SigmaDb);
            // tecnicoAnterior names the technician being replaced, 3881.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/SupervisorOs?tecnicoAnterior=3881&planilha=3880&tecnico=3885&usuario=sup3880", "", Tecnico);
            Assert.Equal("true", body);
            Assert.Equal("3885", Api.Sql(@"SELECT ""Técnico"" FROM OSs WHERE ""Planílha"" = 3880"));
            // The order in SigmaDb now names 3885 as installer.
            Assert.Equal("3885", Api.Sql("SELECT ID_INSTALADOR FROM dbOrdem WHERE ID_ORDEM = 38800", SigmaDb));
        }

        // ------------------------------------------------------------------ the supervisor opens and reschedules OSs

        static object NovaOs(int u, string inicio, string fim) => new
        {
            empresa = u, codGeTec = u + 3, usuario = "sup" + u, codUnidade = u, prioridade = "n", observacoes = "Verificar central",
            cliente = new { codigo = u + 2, modalidade = "Locação", chave = "", particao = "", empresaMonitoramento = "" },
            tecnico = new { codCliente = u + 1 }, operacao = new { codigo = "M" }, endereco = new { codigo = 0 },
            defeito = new { descricao = "Sem comunicação", codSigma = 0 }, checklist = new { codInterno = 0 },
            agendaOS = true, dataInicioAgendamento = inicio, dataFimAgendamento = fim, validaAgendamentoSalvar = true
        };

        /// <summary>
        /// Builds a unit that can open OSs: Base plus the settings, the default service, and the
        /// technician's user and device.
        /// </summary>
        static void UnidadeOs(int u)
        {
            Base(u);
            // Entity 51's code starts at u × 10. For u = 3730 that is 37300, and the OS opened
            // gets 37301, which is also stored back. Service u, 'Visita técnica u', is the one the
            // OS comes with.
            Api.Sql($@"INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (51, '{u * 10}', NULL, {u}), (214, '0', NULL, {u}), (131, '0', NULL, {u}), (140, '{u}', '{u}', {u});
                       INSERT INTO ""Serviços"" (""CodServiço"", ""Descrição"", ""Unitário"", Unidade) VALUES ({u}, 'Visita técnica {u}', 120, {u});
                       INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""Funcionário"") VALUES ({u + 1}, 'tec{u}', {u + 1});
                       INSERT INTO DispositivosMobile (""IDUsuário"", IDFcm, Habilitado) VALUES ({u + 1}, 'player-{u + 1}', 1);");
        }

        [Fact]
        public async Task TheSupervisorOpensAScheduledOsWithItsDefaultServiceAndTheTechnicianIsNotified()
        {
            // Unit 3730 comes from the helper above.
            UnidadeOs(3730);
            var (status, body) = await Api.Send(HttpMethod.Put, "api/SupervisorOsCadastro?abreOSMonitoramento=false", Newtonsoft.Json.JsonConvert.SerializeObject(NovaOs(3730, "2030-04-01T09:00:00", "2030-04-01T11:30:00")), Tecnico);
            Assert.True(status == 200, body);
            // The new OS number follows entity 51's counter: 37300 + 1.
            Assert.Equal(37301, (int)Api.Json(body)["codOs"]);
            string planilha = Api.Sql("SELECT \"Planílha\" FROM OSs WHERE Ordem = 37301 AND Empresa = 3730");
            // The OS takes customer u+2, technician u+1 and supervisor u+3. Times are stored on
            // the fixed base day. The duration 02:30 is 11:30 − 09:00, and the deadline is the end
            // of the slot.
            Assert.Equal("3732|3731|3733|A|M|L|1|2030-04-01 00:00:00.000|1899-12-30 09:00:00.000|1899-12-30 02:30:00.000|1899-12-30 11:30:00.000|2030-04-01 11:30:00.000|Verificar central",
                Api.Sql($@"SELECT Cliente, ""Técnico"", Getec, Status, Tipo, Modalidade, Agendada, DataAgenda, HoraAgenda, ""DuraçãoAgenda"", FimAgenda, DataEntrega, ""Observações"" FROM OSs WHERE ""Planílha"" = {planilha}"));
            // The counter was advanced to the number just used.
            Assert.Equal("37301", Api.Sql("SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 51 AND Unidade = 3730"));
            // The OS comes with the default service, quantity 1.
            Assert.Equal("3730|1.0", Api.Sql($@"SELECT ""CodServiço"", Quantidade FROM ""OSServiços"" WHERE ""Planílha"" = {planilha}"));
            var push = await OneSignal("player-3731");
            // The push text gives the number, the start and the deadline.
            Assert.Equal("Nova OS número 37301 foi aberta agendada para 01/04/2030 às 09:00:00  com data prevista até 01/04/2030 , revise as informações e faça o atendimento!", (string)push["notificacao"]["contents"]["pt"]);
        }

        [Fact]
        public async Task AClashingScheduleIsRefusedAndPostponingNeedsAnApprovalFirst()
        {
            UnidadeOs(3890);
            // With OSSolicitaMotivoAgenda on, changing the schedule asks for a reason.
            Api.Sql("UPDATE Unidades SET OSSolicitaMotivoAgenda = 1 WHERE CodUnidade = 3890;");
            // The first OS holds 09:00–11:30.
            await Api.Send(HttpMethod.Put, "api/SupervisorOsCadastro?abreOSMonitoramento=false", Newtonsoft.Json.JsonConvert.SerializeObject(NovaOs(3890, "2030-04-01T09:00:00", "2030-04-01T11:30:00")), Tecnico);
            // 10:00–10:30 falls inside that slot, so the server refuses.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/SupervisorOsCadastro?abreOSMonitoramento=false", Newtonsoft.Json.JsonConvert.SerializeObject(NovaOs(3890, "2030-04-01T10:00:00", "2030-04-01T10:30:00")), Tecnico);
            Assert.Equal(500, status);
            // The refusal is a coded message naming the clashing OS, its customer and slot.
            Assert.Equal("TECNICO_COM_AGENDAMENTO[A OS 38901 do cliente 3892 - Cliente 3890 já tem agendamento de 01/04/2030 09:00:00 até 01/04/2030 11:30:00 <br> Grava assim mesmo?]", (string)Api.Json(body));
            // The refused OS was not written.
            Assert.Equal("1", Api.Sql("SELECT COUNT(*) FROM OSs WHERE Empresa = 3890"));

            string planilha = Api.Sql("SELECT \"Planílha\" FROM OSs WHERE Ordem = 38901 AND Empresa = 3890");
            // Builds the body for a new one-hour slot, 14:00–15:00, with a reason and the
            // approvals held.
            object reagenda(string motivo, int[] liberacoes) => new { ValidarAgendamentoSalvar = true, AgendaOs = true, CodUnidade = 3890, DataInicioAgendamento = "2030-04-03T14:00:00", DataFimAgendamento = "2030-04-03T15:00:00", MotivoAlteracaoAgenda = motivo, Tecnico = new { CodTec = 3893 }, CodInternoLiberacoes = liberacoes };
            string rota = $"api/SupervisorOsCadastro/EditarAgendamento?planilhaOs={planilha}&numOs=38901";
            (status, body) = await Api.Send(HttpMethod.Put, rota, Newtonsoft.Json.JsonConvert.SerializeObject(reagenda("", new int[0])), Tecnico);
            Assert.Equal("É necessário informar o motivo do agendamento", (string)Api.Json(body));
            (status, body) = await Api.Send(HttpMethod.Put, rota, Newtonsoft.Json.JsonConvert.SerializeObject(reagenda("Cliente pediu", new int[0])), Tecnico);
            Assert.Equal(202, status);
            int liberacao = (int)Api.Json(body)["liberacao"];
            // The approval is requested by the supervisor at level 4 and waits with Ok 0.
            Assert.Equal("Supervisor 3890|4|0|3890", Api.Sql($@"SELECT ""Usuário"", ""Nível"", Ok, Unidade FROM ""Liberações"" WHERE CodInterno = {liberacao}"));
            (status, body) = await Api.Send(HttpMethod.Put, rota, Newtonsoft.Json.JsonConvert.SerializeObject(reagenda("Cliente pediu", new[] { liberacao })), Tecnico);
            Assert.Equal(202, status);
            // The schedule has not moved.
            Assert.Equal("2030-04-01 00:00:00.000", Api.Sql($@"SELECT DataAgenda FROM OSs WHERE ""Planílha"" = {planilha}"));

            // Grants the approval as a manager would.
            Api.Sql($@"UPDATE ""Liberações"" SET Ok = 1, LiberadoPor = 'gerente' WHERE CodInterno = {liberacao};");
            (status, body) = await Api.Send(HttpMethod.Put, rota, Newtonsoft.Json.JsonConvert.SerializeObject(reagenda("Cliente pediu", new[] { liberacao })), Tecnico);
            Assert.True(status == 200, body);
            // The new day, start and end, and the deadline equal to the end.
            Assert.Equal("2030-04-03 00:00:00.000|1899-12-30 14:00:00.000|1899-12-30 15:00:00.000|2030-04-03 15:00:00.000",
                Api.Sql($@"SELECT DataAgenda, HoraAgenda, FimAgenda, DataEntrega FROM OSs WHERE ""Planílha"" = {planilha}"));
            // The reason is logged in the events.
            Assert.Contains("> Agendamento alterado conforme o motivo: Cliente pediu", Api.Sql($@"SELECT EventosOS FROM OSs WHERE ""Planílha"" = {planilha}"));

            // Unscheduling (AgendaOs false) clears the agenda and sets the deadline to the unit's term of code N (5 days).
            Api.Sql("INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (53, 'N', '5', 3890);");
            (status, body) = await Api.Send(HttpMethod.Put, rota, Newtonsoft.Json.JsonConvert.SerializeObject(new { ValidarAgendamentoSalvar = false, AgendaOs = false, CodUnidade = 3890, MotivoAlteracaoAgenda = "Cliente viajou", Tecnico = new { CodTec = 3893 }, CodInternoLiberacoes = new int[0] }), Tecnico);
            // Unscheduling needs no approval here.
            Assert.True(status == 200, body);
            Assert.Equal(1, (int)Api.Json(body)["agendamento"]);
            // The schedule fields are emptied, and the deadline is today plus 5 days, compared by
            // day only.
            Assert.Equal($"0||||{DateTime.Today.AddDays(5):yyyy-MM-dd}",
                Api.Sql($@"SELECT Agendada, DataAgenda, HoraAgenda, FimAgenda, SUBSTR(DataEntrega, 1, 10) FROM OSs WHERE ""Planílha"" = {planilha}"));
        }

        // ------------------------------------------------------------------ the technicians' status and last positions

        [Fact]
        public async Task TheSupervisorSeesHisTechniciansLastPositionsAndTheirOpenOssByDeadline()
        {
            Base(3780);
            // Two positions for technician 3781. The later one is the one expected.
            Api.Sql(@"INSERT INTO ""GeoLocalização"" (CodCliente, DataEvento, Latitude, Longitude, Atividade) VALUES
                        (3781, '2025-03-10 08:00:00.000', -23.5, -46.6, 0), (3781, '2025-03-10 09:00:00.000', -23.55, -46.63, 0);");
            Os(3780, 3780);
            Os(3781, 3780);
            // OS 3781's deadline is in the past. Os leaves 3780's in the future.
            Api.Sql(@"UPDATE OSs SET DataEntrega = '2025-01-01 00:00:00.000' WHERE ""Planílha"" = 3781;");

            // Technicians are found through their Gecom, which Base set to the supervisor u+3.
            var (status, body) = await Api.Get("api/Tecnico?codSupervisor=3783", Tecnico);
            var posicao = ((JArray)Api.Json(body)).Single();
            // Only the latest position is returned, with its coordinates and date.
            Assert.Equal("3781|Técnico 3780|-23.55|-46.63|2025-03-10T09:00:00", $"{posicao["codTecnico"]}|{posicao["nome"]}|{posicao["latitude"]}|{posicao["longitude"]}|{J(posicao["dataEvento"])}");
            (status, body) = await Api.Get("api/SupervisorTecnicos?codGetec=3783", Tecnico);
            Assert.Equal("Técnico 3780", (string)((JArray)Api.Json(body)).Single()["nome"]);

            (status, body) = await Api.Post("api/SupervisorTecnicos?codGetec=3783&unidade=3780&filtro=M", new[] { 3781 }, Tecnico);
            var atividades = Api.Json(body)["atividadesTecnicos"].Single();
            // 3780, with its deadline ahead, is counted as on time.
            Assert.Equal("1|3780", $"{atividades["numOSsAbertasDentroPrazo"]["quantidade"]}|{atividades["numOSsAbertasDentroPrazo"]["oss"][0]["numOS"]}");
            // 3781 is counted as late.
            Assert.Equal("1|3781", $"{atividades["numOSsAbertasForaPrazo"]["quantidade"]}|{atividades["numOSsAbertasForaPrazo"]["oss"][0]["numOS"]}");
        }
    }
}
