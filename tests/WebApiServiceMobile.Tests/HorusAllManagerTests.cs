/*
 * Drives the dispatch-console endpoints under api/horus and the manager endpoints under api/v3
 * over HTTP. Each case first seeds its rows straight into the database through Api.Sql, using keys
 * from the range the class reserves. It then checks both the JSON reply and the rows the call
 * leaves behind. Seeders use INSERT OR REPLACE or DELETE-then-INSERT, so a rerun against the same
 * database starts from the same rows, and shared seeders such as EquipeUnidade4100 or
 * RotaUnidade4800 run at the top of every test that needs them. Calls that reach outside services
 * are checked by reading the JSON arrays the Stubs client fetches, and all times are built from
 * DateTime.Today or DateTime.Now so day-relative assertions hold on any run date.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The Horus dispatch console (role Horus) and the AllManager manager app (api/v3).
    /// Keys 4000-4999: login 40xx, filters 41xx, map 42xx, photos 44xx, timeline 45xx, OS search 46xx, AllManager unit 47xx,
    /// route planning 48xx, the rest of AllManager 49xx.</summary>
    public class HorusAllManagerTests
    {
        /// <summary>
        /// One static client shared by every test; Estado and Outbox both build relative paths on
        /// its base address.
        /// </summary>
        static readonly HttpClient Stubs = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8089/") };

        /// <summary>
        /// Builds today's date plus the given hour and minute in the text form the seed rows use,
        /// e.g. Hoje(0, 10) gives today's date followed by 00:10:00.000.
        /// </summary>
        static string Hoje(int hora, int minuto = 0) => DateTime.Today.AddHours(hora).AddMinutes(minuto).ToString("yyyy-MM-dd HH:mm:ss.fff");
        /// <summary>
        /// Same text form as Hoje for any moment, so past and future seed dates compare with the
        /// ones Hoje writes.
        /// </summary>
        static string Data(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff");
        /// <summary>
        /// Date only, with no time part; used for the data1/data2 and dataInicial/dataFinal query
        /// values and as the date prefix expected in stored rows.
        /// </summary>
        static string Dia => DateTime.Today.ToString("yyyy-MM-dd");

        // The password as Senhas.SenhaSis keeps it (Funcoes.CriptografaSenha: each character + 23).
        static string Armazenada(string senha) => new string(senha.Select(c => (char)(c + 23)).ToArray());

        /// <summary>
        /// Serializes the body with Json.NET and hands it to Api.Send, which gives the tests a way
        /// to make PUT, PATCH and DELETE calls with a JSON body.
        /// </summary>
        static Task<(int Status, string Body)> Enviar(HttpMethod metodo, string caminho, object corpo, string token = null) =>
            Api.Send(metodo, caminho, Newtonsoft.Json.JsonConvert.SerializeObject(corpo), token);

        /// <summary>
        /// Token for the given user name under the role string "Horus"; the endpoints check the
        /// user named in the request body, not this one.
        /// </summary>
        static string Horus(string usuario) => Api.Token(usuario, "Horus");

        // OS modalities (DadosEntidades 52): Descreve starts with the 4-digit code (Unidade.BuscarModalidadesOS).
        static void Modalidades() => Api.Sql(@"DELETE FROM DadosEntidades WHERE CodEntidade = 52 AND Codigo = 'M';
            INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (52, 'M', '0001 Corretiva');");

        /// <summary>
        /// Reads the recorded state of a named service as a JSON array; it can hold records from
        /// earlier runs, so callers filter by a value unique to their test.
        /// </summary>
        static async Task<JArray> Estado(string servico) => JArray.Parse(await Stubs.GetStringAsync("_stubs/estado/" + servico));
        /// <summary>
        /// Reads the messages queued for a named service as a JSON array, used to check that a call
        /// produced an outgoing message.
        /// </summary>
        static async Task<JArray> Outbox(string servico) => JArray.Parse(await Stubs.GetStringAsync("_stubs/outbox/" + servico));

        // ---------------------------------------------------------------- Horus login, user config, units

        [Fact]
        public async Task HorusSignInAndUserCheckStayBehindTheLicence()
        {
            // The user gets AcessaHorus, VisualizaTecnico and VisualizaOs set and exactly one
            // SenhasUnidades row, so every user-record check passes and only the module check can
            // refuse; the stored password goes through Armazenada.
            Api.Sql(@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade) VALUES (4010, 'Unidade 4010');
                      INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4010, 4010, 'Empresa 4010');
                      INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", EmailCadastro, SenhaSis, Empresa, AcessaHorus, VisualizaTecnico, VisualizaOs)
                      VALUES (4011, 'HORUS4011', 'horus4011@exemplo.com.br', '" + Armazenada("HORUS1") + @"', 4010, 1, 1, 1);
                      DELETE FROM SenhasUnidades WHERE ""Usuário"" = 'HORUS4011';
                      INSERT INTO SenhasUnidades (""Usuário"", Unidade) VALUES ('HORUS4011', 4010);");

            // The user has Horus access, map views and a unit: only the module licence (stand-in: refuses) is left.
            var (status, body) = await Api.SignIn("Horus", "horus4011@exemplo.com.br", "HORUS1");
            // Sign-in reports the refusal as 400 with the text under error_description, the field
            // name OAuth token endpoints use for errors.
            Assert.Equal(400, status);
            Assert.StartsWith("O Módulo não esta contratado", (string)Api.Json(body)["error_description"]);

            // The token is made directly rather than taken from the refused sign-in, so the
            // following calls reach the user check itself.
            string token = Horus("horus4011@exemplo.com.br");
            (status, body) = await Api.Post("api/horus/validar-usuario", new { usuario = "horus4011@exemplo.com.br", versaoApp = "3.1.0" }, token);
            // validar-usuario gives the same refusal as sign-in, but as 401 with the message as a
            // bare JSON string.
            Assert.Equal(401, status);
            Assert.StartsWith("O Módulo não esta contratado", (string)Api.Json(body));

            (status, body) = await Api.Get("api/horus/unidades?usuario=horus4011@exemplo.com.br", token);
            // The unit list is not refused: it answers 200, and the test expects an empty array
            // for this user.
            Assert.Equal(200, status);
            Assert.Empty(Api.Json(body));
        }

        [Fact]
        public async Task HorusUserCheckRefusesWhatTheUserRecordLacks()
        {
            // Each user lacks one thing: 4012 has AcessaHorus 0, 4013 has VisualizaTecnico 0, and
            // 4014 has both flags but no SenhasUnidades row.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4010, 4010, 'Empresa 4010');
                      INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", EmailCadastro, Empresa, AcessaHorus, VisualizaTecnico) VALUES
                        (4012, 'HORUS4012', 'horus4012@exemplo.com.br', 4010, 0, 1),
                        (4013, 'HORUS4013', 'horus4013@exemplo.com.br', 4010, 1, 0),
                        (4014, 'HORUS4014', 'horus4014@exemplo.com.br', 4010, 1, 1);");
            // The token's user differs from the users being checked, so the refusals below come
            // from the usuario field in the body.
            string token = Horus("horus");

            // Posts the check for one e-mail, asserts 401 and returns the message string, so each
            // refusal fits in one assertion.
            async Task<string> Recusa(string email)
            {
                var (status, body) = await Api.Post("api/horus/validar-usuario", new { usuario = email, versaoApp = "3.1.0" }, token);
                Assert.Equal(401, status);
                return (string)Api.Json(body);
            }

            // The first two messages name the login column value (HORUS4012, HORUS4013), while the
            // unit message for 4014 repeats the e-mail as it was sent.
            Assert.Equal("O usuário HORUS4012 não tem acesso ao Horus!", await Recusa("horus4012@exemplo.com.br"));
            Assert.StartsWith("O usuário HORUS4013 não tem acesso a visualização das informações no Mapa", await Recusa("horus4013@exemplo.com.br"));
            Assert.Equal("O usuário horus4014@exemplo.com.br não possui unidades liberadas para acesso!", await Recusa("horus4014@exemplo.com.br"));
            // This call sends neither versaoApp nor a token, and the test only expects 401 without
            // checking which rule refused it.
            Assert.Equal(401, (await Api.Post("api/horus/validar-usuario", new { usuario = "horus4014@exemplo.com.br" })).Status);
        }

        // ---------------------------------------------------------------- filters and staff lists

        static void EquipeUnidade4100()
        {
            // Loads the modality row first so dados-filtros has an 'M' modality to return.
            Modalidades();
            // Unit 4100 gets manager 4105 (type G), active technicians 4110 and 4111 (type Z),
            // inactive technician 4112 and seller 4120 (type V); technician 4113 belongs to unit
            // 4101. Only 4110 has notifications today, at 00:10 and 00:20, with the later one
            // being No Local at 88%.
            Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade) VALUES (4100, 'Unidade 4100'), (4101, 'Unidade 4101');
                       INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia, ""RazãoSocial"") VALUES (4100, 4100, 'Empresa 4100', 'Empresa 4100 Ltda');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo, Gecom) VALUES
                         (4105, 'Gerente 4105', 'G', 4100, 0, NULL),
                         (4110, 'Ana 4110', 'Z', 4100, 0, 4105),
                         (4111, 'Bruno 4111', 'Z', 4100, 0, 4105),
                         (4112, 'Caio 4112 inativo', 'Z', 4100, 1, 4105),
                         (4113, 'Davi 4113 outra unidade', 'Z', 4101, 0, NULL),
                         (4120, 'Vera 4120', 'V', 4100, 0, 4105);
                       DELETE FROM ""OSNotificações"" WHERE ""Técnico"" BETWEEN 4100 AND 4199;
                       INSERT INTO ""OSNotificações"" (""Técnico"", ""TipoNotificação"", Data, ""PlanílhaOS"", InfoBateria) VALUES
                         (4110, 'Em Deslocamento', '{Hoje(0, 10)}', 4150, '90%'), (4110, 'No Local', '{Hoje(0, 20)}', 4150, '88%');");
        }

        [Fact]
        public async Task FiltersListTheUnitsTechniciansSellersManagersAndModalities()
        {
            EquipeUnidade4100();
            string token = Horus("horus4101");

            // dados-filtros takes the user name and the unit list; the unit list is required, as
            // StaffListsFilterByStatusAndNeedUnits shows.
            var (status, body) = await Api.Post("api/horus/dados-filtros", new { usuario = "HORUS4101", unidades = new[] { 4100 } }, token);
            Assert.Equal(200, status);
            var filtros = Api.Json(body);
            var tecnicos = filtros["tecnicos"];
            // Only 4110 and 4111 are expected: 4112 is inactive and 4113 is in unit 4101.
            Assert.Equal(new[] { 4110, 4111 }, tecnicos.Select(t => (int)t["codigo"]));
            Assert.Equal("emAtendimento", (string)tecnicos[0]["status"]);     // last notification today: No Local
            // The battery comes from the 00:20 notification (88%), not the 00:10 one (90%).
            Assert.Equal("88%", (string)tecnicos[0]["nivelBateria"]);
            Assert.Equal("Gerente 4105", (string)tecnicos[0]["nomeGerente"]);
            // Technician 4111 has no notification, and the expected status is offline.
            Assert.Equal("offline", (string)tecnicos[1]["status"]);
            Assert.Equal(new[] { 4120 }, filtros["vendedores"].Select(v => (int)v["codigo"]));
            // Code 4105 is expected twice, once per tipo; in the seed it is the Gecom of the two
            // technicians and of seller 4120.
            Assert.Equal(new[] { "tecnico", "comercial" }, filtros["gerentes"].Where(g => (int)g["codigo"] == 4105).Select(g => (string)g["tipo"]));
            Assert.Equal(new[] { 4100 }, filtros["empresas"].Select(e => (int)e["codigo"]));
            // Worked case: Descreve '0001 Corretiva' with Codigo 'M' comes back as tipo M, codigo
            // 1 and descricao CORRETIVA, so the four leading digits become the number and the rest
            // is upper-cased.
            var corretiva = filtros["modalidadesOs"].First(m => (string)m["tipo"] == "M");
            Assert.Equal(1, (int)corretiva["codigo"]);
            Assert.Equal("CORRETIVA", (string)corretiva["descricao"]);

            (status, body) = await Api.Get("api/Horus/ListaPontos/ListarTecnicos?unidade=4100", token);
            Assert.Equal(200, status);
            Assert.Equal(new[] { 4110, 4111 }, Api.Json(body).Select(t => (int)t["codCliente"]).OrderBy(c => c));
        }

        [Fact]
        public async Task StaffListsFilterByStatusAndNeedUnits()
        {
            EquipeUnidade4100();
            string token = Horus("horus4101");

            // The status filter takes the labels dados-filtros reports; offline leaves only 4111,
            // which has no notification today.
            var (status, body) = await Api.Post("api/horus/lista-tecnicos", new { unidades = new[] { 4100 }, status = new[] { "offline" } }, token);
            Assert.Equal(200, status);
            Assert.Equal(new[] { 4111 }, Api.Json(body).Select(t => (int)t["codigo"]));

            (status, body) = await Api.Post("api/horus/lista-tecnicos", new { unidades = new int[0] }, token);
            // An empty unit list is refused with 403 and a message rather than answered with an
            // empty list.
            Assert.Equal(403, status);
            Assert.Equal("É obrigatório o envio da lista de unidades para realização do filtro", (string)Api.Json(body));
            // Leaving unidades out of dados-filtros is refused the same way.
            Assert.Equal(403, (await Api.Post("api/horus/dados-filtros", new { usuario = "HORUS4101" }, token)).Status);
        }

        // ---------------------------------------------------------------- live map and position trails

        static void PosicoesUnidade4200()
        {
            // Technician 4211 has a single position 40 days old. Technician 4210 has positions
            // today at 00:00, 00:10 and 01:00, then an Em Deslocamento notification at 01:30 with
            // its own coordinates and 89% battery. Both tables are cleared for the 42xx range
            // first, so rows from earlier runs cannot add points.
            Api.Sql($@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo, Gecom, Fone1) VALUES
                         (4205, 'Gerente 4205', 'G', 4200, 0, NULL, ''),
                         (4210, 'Ana 4210', 'Z', 4200, 0, 4205, '5133334210'),
                         (4211, 'Bruno 4211', 'Z', 4200, 0, 4205, '');
                       DELETE FROM ""GeoLocalização"" WHERE CodCliente BETWEEN 4200 AND 4299;
                       DELETE FROM ""OSNotificações"" WHERE ""Técnico"" BETWEEN 4200 AND 4299;
                       INSERT INTO ""GeoLocalização"" (CodCliente, DataEvento, Latitude, Longitude, Atividade, Evento, ""Precisão"", InfoBateria) VALUES
                         (4211, '{Data(DateTime.Today.AddDays(-40))}', -30.10, -51.10, 0, 'P', 5, '50%'),
                         (4210, '{Hoje(0, 0)}', -30.0300, -51.2200, 0, 'P', 5, '95%'),
                         (4210, '{Hoje(0, 10)}', -30.0400, -51.2300, 0, 'P', 5, '94%'),
                         (4210, '{Hoje(1, 0)}', -30.0600, -51.2500, 0, 'P', 5, '90%');
                       INSERT INTO ""OSNotificações"" (""Técnico"", ""TipoNotificação"", Data, ""PlanílhaOS"", InfoBateria, Latitude, Longitude) VALUES
                         (4210, 'Em Deslocamento', '{Hoje(1, 30)}', 0, '89%', -30.0700, -51.2600);");
        }

        [Fact]
        public async Task TheMapShowsEachTechniciansLastPositionAndTheTrailThinsItsPoints()
        {
            PosicoesUnidade4200();
            string token = Horus("horus4201");

            // lista-tecnicos-mapa needs a non-empty unit list, which the last assertion of
            // TheTrailCanBeOnlyTheChosenNotificationTypes shows.
            var (status, body) = await Api.Post("api/horus/lista-tecnicos-mapa", new { unidades = new[] { 4200 } }, token);
            Assert.Equal(200, status);
            var mapa = Api.Json(body);
            var ana = Assert.Single(mapa);                    // Bruno's last position is 40 days old
            Assert.Equal(4210, (int)ana["codigo"]);
            // The coordinates are those of the 01:00 position (-30.06, -51.25), not those of the
            // later notification (-30.07, -51.26); status and battery do come from the
            // notification.
            Assert.Equal(-30.06, (double)ana["latitude"], 4);
            Assert.Equal(-51.25, (double)ana["longitude"], 4);
            Assert.Equal("emDeslocamento", (string)ana["status"]);
            Assert.Equal("89%", (string)ana["nivelBateria"]);
            Assert.Equal("Gerente 4205", (string)ana["nomeGerente"]);
            // The phone is Fone1 of the technician's client row as stored.
            Assert.Equal("5133334210", (string)ana["telefone"]);

            // The trail of the day, newest first: the notification, then the positions; the one 10 minutes after the
            // first (under the 15 minutes of the default filter) is left out.
            (status, body) = await Api.Get($"api/Horus?funcionario=4210&tempoFiltro=0&distanciaFiltro=0&data1={Dia}&data2={Dia}&evento=", token);
            Assert.Equal(200, status);
            var trilha = Api.Json(body);
            Assert.Equal(new[] { "Em Deslocamento", "Posicionamento", "Posicionamento" }, trilha.Select(p => (string)p["evento"]));
            // Worked trace: -30.07 is the 01:30 notification, -30.06 the 01:00 position and -30.03
            // the 00:00 one, with -30.04 from 00:10 dropped; rounding to four places keeps
            // floating-point noise out of the comparison.
            Assert.Equal(new[] { -30.07, -30.06, -30.03 }, trilha.Select(p => Math.Round((double)p["latitude"], 4)));
        }

        [Fact]
        public async Task TheTrailCanBeOnlyTheChosenNotificationTypes()
        {
            PosicoesUnidade4200();
            // evento carries the URL-encoded notification type, so the positions drop out and only
            // the 01:30 notification is left.
            var (status, body) = await Api.Get($"api/Horus?funcionario=4210&tempoFiltro=0&distanciaFiltro=0&data1={Dia}&data2={Dia}&evento=Em%20Deslocamento", Horus("horus4201"));
            Assert.Equal(200, status);
            var ponto = Assert.Single(Api.Json(body));
            Assert.Equal("Em Deslocamento", (string)ponto["evento"]);
            // The observation is "Agente: " followed by the technician's Nome.
            Assert.Equal("Agente: Ana 4210", (string)ponto["observacao"]);

            Assert.Equal(403, (await Api.Post("api/horus/lista-tecnicos-mapa", new { unidades = new int[0] }, Horus("horus4201"))).Status);
        }

        // ---------------------------------------------------------------- employee photos

        [Fact]
        public async Task EmployeePhotosComeAsThumbnailsAndMissingFilesAreLeftOut()
        {
            // A 4x3 PNG; the photo column holds the file's path.
            string pasta = Path.Combine(Api.RunDir, "www/Fotos");
            Directory.CreateDirectory(pasta);
            string foto = Path.Combine(pasta, "4410.png");
            File.WriteAllBytes(foto, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGP4z8AARww4OQD1MQv1NXv7ggAAAABJRU5ErkJggg=="));
            // Entity 172 holds a default photo path. 4410 is active with an existing file, 4411
            // points at a file never written, 4412's login row is inactive, and 4413 is in unit
            // 4401, so only 4410 should come back.
            Api.Sql($@"DELETE FROM DadosEntidades WHERE CodEntidade = 172;
                       INSERT INTO DadosEntidades (CodEntidade, Descreve) VALUES (172, '/fotos/padrao.png');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Foto) VALUES
                         (4410, 'Ana 4410', 'Z', 4400, '{foto}'),
                         (4411, 'Bruno 4411', 'Z', 4400, '{Path.Combine(pasta, "4411-nao-existe.png")}'),
                         (4412, 'Caio 4412', 'Z', 4400, '{foto}'),
                         (4413, 'Davi 4413', 'Z', 4401, '{foto}');
                       INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", ""Funcionário"", ""UsuárioInativo"") VALUES
                         (4410, 'TEC4410', 4410, 0), (4411, 'TEC4411', 4411, 0), (4412, 'TEC4412', 4412, 1), (4413, 'TEC4413', 4413, 0);");

            // This call sends no token.
            var (status, body) = await Api.Post("api/horus/lista-imagens-funcionarios", new { unidades = new[] { 4400 } });

            Assert.Equal(200, status);
            var imagem = Assert.Single(Api.Json(body));
            Assert.Equal(4410, (int)imagem["codigo"]);
            // The thumbnail comes back as a BMP in base64: the file begins with the "BM"
            // signature, and the 32-bit values at byte offsets 18 and 22 of the header are the
            // width and height.
            byte[] bmp = Convert.FromBase64String((string)imagem["base64"]);
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
            // The 4x3 source is expected as a 42 by 42 bitmap, so the size is fixed whatever the
            // photo's proportions.
            Assert.Equal(42, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(42, BitConverter.ToInt32(bmp, 22));
        }

        // ---------------------------------------------------------------- technician timeline

        [Fact]
        public async Task TheTechnicianTimelineDescribesTheDaysNotifications()
        {
            // OS 4550 belongs to technician 4510 and OS 4551 to 4511. Technician 4510's
            // notifications are Em Deslocamento at 00:05 on 4551, No Local at 00:30 on 4550, one
            // with an empty type at 00:40, and Encerrada yesterday at 10:00.
            Api.Sql($@"INSERT OR REPLACE INTO OSs (CodInterno, ""Planílha"", Ordem, Cliente, ""Técnico"", Status) VALUES
                         (4550, 4550, 551, 4530, 4510, 'A'), (4551, 4551, 552, 4530, 4511, 'A');
                       DELETE FROM ""OSNotificações"" WHERE ""Técnico"" = 4510;
                       INSERT INTO ""OSNotificações"" (""Técnico"", ""TipoNotificação"", Data, ""PlanílhaOS"") VALUES
                         (4510, 'Em Deslocamento', '{Hoje(0, 5)}', 4551),
                         (4510, 'No Local', '{Hoje(0, 30)}', 4550),
                         (4510, '', '{Hoje(0, 40)}', 4550),
                         (4510, 'Encerrada', '{Data(DateTime.Today.AddDays(-1).AddHours(10))}', 4550);");

            // The date range is today only, so yesterday's Encerrada falls outside it.
            var (status, body) = await Api.Get($"api/horus/tecnico-timeline?codigoTecnico=4510&dataInicial={Dia}&dataFinal={Dia}", Horus("horus4501"));

            Assert.Equal(200, status);
            var eventos = Api.Json(body);
            // Newest first, and only two events: the empty-type notification at 00:40 and
            // yesterday's row do not appear.
            Assert.Equal(new[] { "chegou no local e iniciou o atendimento da OS", "iniciou deslocamento para a OS" }, eventos.Select(e => (string)e["observacao"]));
            // The reply's date uses slashes and no milliseconds, unlike the seed format.
            Assert.Equal(DateTime.Today.AddMinutes(30).ToString("yyyy/MM/dd HH:mm:ss"), (string)eventos[0]["data"]);
            // codOs carries the OS's Ordem (551), while codInternoOs carries its CodInterno
            // (4550).
            Assert.Equal(551, (int)eventos[0]["codOs"]);
            Assert.Equal(4550, (int)eventos[0]["codInternoOs"]);
            Assert.Equal(0, (int)eventos[1]["codOs"]);    // the OS is another technician's
        }

        // ---------------------------------------------------------------- OS search, details, timeline, map

        static void OSsUnidade4600()
        {
            Modalidades();
            // OS 4650 is open, corrective, and due tomorrow. OS 4651 is open, preventive, priority
            // U, and due two days ago. OS 4652 has status B and was closed three days ago at 11:00
            // by HORUS4602, with a No Local at 09:00 and a 09:00-10:30 service record. Time-only
            // columns carry the 1899-12-30 date.
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4600, 4600, 'Empresa 4600');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo, Gecom, Celular, ""Endereço"", NumCasa, Bairro, Cidade, Estado, Cep, Latitude, Longitude) VALUES
                         (4610, 'Ana 4610', 'Z', 4600, 0, NULL, '(51) 99999-4610', '', '', '', '', '', '', NULL, NULL),
                         (4630, 'Cliente 4630', 'C', 4600, 0, NULL, '(51) 3222-4630', 'Av Ipiranga', '500', 'Azenha', 'Porto Alegre', 'RS', '90160-000', -30.05, -51.20);
                       INSERT OR REPLACE INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, ""Técnico"", Getec, Status, Tipo, Prioridade, ""Observações"",
                                                   DataAbertura, DataEntrega, Agendada, ""Usuário"", DataFechamento, HoraFechamento, ""UsuárioFechamento"") VALUES
                         (4650, 4650, 651, 4600, 4630, 4610, 0, 'A', 'M', 'N', 'Sirene dispara', '{Data(DateTime.Now.AddDays(-1))}', '{Data(DateTime.Now.AddDays(1))}', 0, 'HORUS4601', NULL, NULL, NULL),
                         (4651, 4651, 652, 4600, 4630, 4610, 0, 'A', 'P', 'U', 'Preventiva', '{Data(DateTime.Now.AddDays(-10))}', '{Data(DateTime.Now.AddDays(-2))}', 0, 'HORUS4601', NULL, NULL, NULL),
                         (4652, 4652, 653, 4600, 4630, 4610, 0, 'B', 'M', 'N', 'Fechada', '{Data(DateTime.Today.AddDays(-3).AddHours(8))}', '{Data(DateTime.Today.AddDays(-2))}', 0, 'HORUS4601',
                          '{Data(DateTime.Today.AddDays(-3))}', '1899-12-30 11:00:00.000', 'HORUS4602');
                       DELETE FROM ""OSNotificações"" WHERE ""PlanílhaOS"" = 4652;
                       INSERT INTO ""OSNotificações"" (""Técnico"", ""TipoNotificação"", Data, ""PlanílhaOS"") VALUES (4610, 'No Local', '{Data(DateTime.Today.AddDays(-3).AddHours(9))}', 4652);
                       DELETE FROM OSAtendimentos WHERE ""Planílha"" = 4652;
                       INSERT INTO OSAtendimentos (""Planílha"", Data, HoraInicial, HoraFinal, ""Técnico"", ""Observações"", TipoAtendimento) VALUES
                         (4652, '{Data(DateTime.Today.AddDays(-3))}', '1899-12-30 09:00:00.000', '1899-12-30 10:30:00.000', 4610, 'Troca da sirene', 'A');");
        }

        [Fact]
        public async Task OsSearchDetailsAndTimeline()
        {
            OSsUnidade4600();
            string token = Horus("horus4601");

            // The search also needs a non-empty unit list; status "A" asks for the open orders
            // 4650 and 4651.
            var (status, body) = await Api.Post("api/horus/listar-oss", new { unidades = new[] { 4600 }, status = new[] { "A" } }, token);
            Assert.Equal(200, status);
            var oss = Api.Json(body);
            // Both expected orders in this file's searches match ascending opening date: 4651
            // opened ten days ago and 4650 one day ago.
            Assert.Equal(new[] { 4651, 4650 }, oss.Select(o => (int)o["codigo"]));
            // 4651's delivery date has passed and it gets F, while 4650, due tomorrow, gets P.
            Assert.Equal(new[] { "F", "P" }, oss.Select(o => (string)o["statusPrazo"]));    // 4651 is past its delivery date
            Assert.Equal("Ana 4610", (string)oss[1]["nomeTecnico"]);
            // The address comes back as a nested object built from the client's address columns.
            Assert.Equal("Azenha", (string)oss[1]["endereco"]["bairro"]);

            (status, body) = await Api.Get("api/horus/detalhes-os?codigoInterno=4650", token);
            Assert.Equal(200, status);
            var os = Api.Json(body);
            Assert.Equal(651, (int)os["numero"]);
            Assert.Equal("Sirene dispara", (string)os["observacoes"]);
            // Worked case: the client's Celular '(51) 3222-4630' comes back as 5132224630, digits
            // only.
            Assert.Equal("5132224630", (string)os["telefoneCliente"]);
            Assert.Equal(4610, (int)os["tecnico"]["codigo"]);

            (status, body) = await Api.Get("api/horus/timeline-os?planilhaOs=4652", token);
            Assert.Equal(200, status);
            var linha = Api.Json(body);
            // Expected newest first: the 11:00 close, the 09:00-10:30 service, the 09:00 No Local,
            // then the 08:00 opening. Service entries are compared by tipo because their
            // observacao holds the service notes.
            Assert.Equal(new[] { "fechou a OS", "atendimento", "chegou no local e iniciou o atendimento", "abriu a OS" },
                linha.Select(e => (string)e["tipo"] == "atendimento" ? "atendimento" : (string)e["observacao"]));
            // The close entry names UsuárioFechamento (HORUS4602), not the user who opened the OS.
            Assert.Equal("HORUS4602", (string)linha[0]["usuario"]);
            // Worked case: HoraInicial 09:00 to HoraFinal 10:30 gives 90 minutes.
            Assert.Equal(90, (int)linha[1]["minutosAtendimento"]);
            Assert.Equal("Troca da sirene", (string)linha[1]["observacao"]);
        }

        [Fact]
        public async Task OsSearchWidensClosedAndFiltersByOpeningDateAndTheMapChecksItsFilters()
        {
            OSsUnidade4600();
            string token = Horus("horus4601");

            // "B" alone also takes F and E; the opening date range is whole days.
            var (status, body) = await Api.Post("api/horus/listar-oss", new { unidades = new[] { 4600 }, status = new[] { "B" } }, token);
            Assert.Equal(200, status);
            // Only 4652 has status B here; 4650 and 4651 are open and are left out.
            Assert.Equal(new[] { 4652 }, Api.Json(body).Select(o => (int)o["codigo"]));

            // Worked range: days -3 to -1. 4652, opened day -3 at 08:00, is in; 4650, opened one
            // day before now, is in because the final day counts whole; 4651, opened ten days ago,
            // is out.
            var abertura = new { inicio = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"), final = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") };
            (status, body) = await Api.Post("api/horus/listar-oss", new { unidades = new[] { 4600 }, dataAbertura = abertura }, token);
            Assert.Equal(200, status);
            Assert.Equal(new[] { 4652, 4650 }, Api.Json(body).Select(o => (int)o["codigo"]));

            (status, body) = await Api.Post("api/horus/listar-oss-mapa", new { unidades = new[] { 4600 }, prioridadesOs = new[] { "U" } }, token);
            Assert.Equal(403, status);
            Assert.StartsWith("Prioridade da Os inválida", (string)Api.Json(body));
            (status, body) = await Api.Post("api/horus/listar-oss-mapa", new { unidades = new[] { 4600 }, tiposOs = new[] { "X" } }, token);
            Assert.Equal(403, status);
            Assert.Contains("M - CORRETIVA", (string)Api.Json(body));
            (status, body) = await Api.Post("api/horus/listar-oss-mapa", new { unidades = new[] { 4600 } }, token);
            Assert.Equal(200, status);
            // With only units given, the map holds the two open orders and not the closed 4652;
            // the codes are sorted because this endpoint's order is not checked.
            Assert.Equal(new[] { 4650, 4651 }, Api.Json(body).Select(o => (int)o["codigo"]).OrderBy(c => c));
        }

        // ---------------------------------------------------------------- route planning

        static void RotaUnidade4800()
        {
            // Technician 4810 has login TEC4810 (IDUsuário 4811) and one enabled mobile device
            // whose IDFcm is player-4810, which the creation test later looks for in the outgoing
            // messages. The three orders 4850-4852 are open, with EventosOs reset to NULL so
            // history assertions see only this run's lines.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4800, 4800, 'Empresa 4800');
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo, ""Endereço"", NumCasa, Bairro, Cidade, Estado, Latitude, Longitude) VALUES
                        (4810, 'Ana 4810', 'Z', 4800, 0, 'Rua A', '1', 'Centro', 'Porto Alegre', 'RS', -30.03, -51.22),
                        (4830, 'Cliente 4830', 'C', 4800, 0, 'Av Ipiranga', '500', 'Azenha', 'Porto Alegre', 'RS', -30.05, -51.20);
                      INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", ""Funcionário"") VALUES (4811, 'TEC4810', 4810);
                      INSERT OR REPLACE INTO DispositivosMobile (CodInterno, ""IDUsuário"", IDFcm, Habilitado) VALUES (4811, 4811, 'player-4810', 1);
                      INSERT OR REPLACE INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, ""Técnico"", Status, Tipo, Prioridade, EventosOs) VALUES
                        (4850, 4850, 851, 4800, 4830, 4810, 'A', 'M', 'N', NULL),
                        (4851, 4851, 852, 4800, 4830, 4810, 'A', 'M', 'N', NULL),
                        (4852, 4852, 853, 4800, 4830, 4810, 'A', 'P', 'N', NULL);");
        }

        /// <summary>
        /// Stops get ordenacao 1, 2, … in the given order; the first stop's kmRota is 0 and each
        /// later one is 2.5.
        /// </summary>
        static object NovaRota(string descricao, params int[] oss) => new
        {
            codigoUnidade = 4800,
            codigoTecnico = 4810,
            usuario = "horus4801",
            descricaoRota = descricao,
            dataInicial = DateTime.Today.AddHours(8),
            pontoInicial = new { endereco = "Rua da Praia, 100", latitude = -30.03, longitude = -51.23 },
            pontoFinal = new { endereco = "", latitude = -29.1662, longitude = -51.5165 },     // found by reverse geocoding
            oss = oss.Select((os, i) => new { codigoOs = os, ordenacao = i + 1, kmRota = i == 0 ? 0m : 2.5m }),
            overviewPolyline = "poly4800"
        };

        [Fact]
        public async Task ARouteIsCreatedListedAlteredAndClosed()
        {
            RotaUnidade4800();
            string token = Horus("horus4801");

            var (status, body) = await Api.Post("api/horus/criar-rota", NovaRota("Rota 4800", 4850, 4851), token);
            Assert.Equal(200, status);
            // The reply body is a JSON string holding the new CodRota, so it is read as a string
            // and then parsed to int.
            int rota = int.Parse((string)Api.Json(body));
            // Api.Sql is read as joining columns with '|' and rows with a newline. The empty
            // pontoFinal address is expected to come back filled in, the end coordinates are
            // stored as "lat, lon" text, and the new route's Status is A.
            Assert.Equal($"4800|Rota 4800|A|Rua da Praia, 100|Rua Marechal Deodoro, 75|-29.1662, -51.5165|poly4800",
                Api.Sql($"SELECT Unidade, Descricao, Status, EnderecoInicio, EnderecoFim, CoordsFim, CaminhoRota FROM RoteirizacaoOS WHERE CodRota = {rota}"));
            // Worked case: the first stop, sent with kmRota 0, is stored as 0.001, while the
            // second keeps 2.5.
            Assert.Equal("4850|0.001|1\n4851|2.5|2", Api.Sql($"SELECT CodOS, KmRota, Ordenacao FROM OSsRotas WHERE CodRota = {rota} ORDER BY Ordenacao"));
            // The link is recorded by appending a line to the order's EventosOs text.
            Assert.EndsWith("[Roteirização] OS vínculada a Rota Rota 4800", Api.Sql("SELECT EventosOs FROM OSs WHERE CodInterno = 4850"));
            // Route creation also queues a message for the technician's device, found by its
            // player id.
            Assert.Contains(await Outbox("onesignal"), m => m.ToString().Contains("player-4810"));

            (status, body) = await Api.Post("api/horus/lista-rotas", new { unidades = new[] { 4800 }, dataInicial = DateTime.Today, dataFinal = DateTime.Today }, token);
            Assert.Equal(200, status);
            var listada = Api.Json(body).Single(r => (int)r["codigo"] == rota);
            // The stored status A is listed with the label Aberta, and totalOSsRota counts the
            // linked orders.
            Assert.Equal("Aberta", (string)listada["status"]);
            Assert.Equal(2, (int)listada["totalOSsRota"]);

            // The new list keeps 4851 (its link) and adds 4852: 4850 leaves the route, with a line in its history.
            int vinculo4851 = int.Parse(Api.Sql($"SELECT CodOSRota FROM OSsRotas WHERE CodRota = {rota} AND CodOS = 4851"));
            (status, body) = await Enviar(HttpMethod.Put, "api/horus/alterar-rota", new
            {
                codigoRota = rota,
                usuario = "horus4801",
                pontoFinal = new { endereco = "Av Ipiranga, 500", latitude = -30.05, longitude = -51.20 },
                oss = new object[] { new { codigo = vinculo4851, codigoOs = 4851, ordenacao = 1, kmRota = 1.2m }, new { codigo = 0, codigoOs = 4852, ordenacao = 2, kmRota = 3m } },
                overviewPolyline = "poly4800b"
            }, token);
            Assert.Equal(200, status);
            // After the change, 4851 keeps its link with the new km and order, 4852 is added with
            // 3 stored as 3.0, and 4850 no longer has a row.
            Assert.Equal("4851|1.2|1\n4852|3.0|2", Api.Sql($"SELECT CodOS, KmRota, Ordenacao FROM OSsRotas WHERE CodRota = {rota} ORDER BY Ordenacao"));
            // The removal line starts on a new line in EventosOs and carries the user upper-cased
            // (HORUS4801, although horus4801 was sent) plus a date and time in angle brackets.
            Assert.Matches(@"\n<HORUS4801 [\d/]+ [\d:]+> \[Roteirização\] OS não vinculada mais a Rota Rota 4800 devido a mesma ter sido alterada!$",
                Api.Sql("SELECT EventosOs FROM OSs WHERE CodInterno = 4850"));
            // A pontoFinal sent with an address is stored as given, and the polyline is replaced.
            Assert.Equal("Av Ipiranga, 500|poly4800b", Api.Sql($"SELECT EnderecoFim, CaminhoRota FROM RoteirizacaoOS WHERE CodRota = {rota}"));

            (status, body) = await Api.Get($"api/horus/detalhes-rota?codigoRota={rota}", token);
            Assert.Equal(200, status);
            // Details list the linked orders in their ordenacao.
            Assert.Equal(new[] { 4851, 4852 }, Api.Json(body)["oss"].Select(o => (int)o["os"]["codigo"]));

            // Closing: 4851 was attended and stays; 4852, still pending, is taken off.
            Api.Sql($"UPDATE OSsRotas SET Status = 'A' WHERE CodOSRota = {vinculo4851}");
            (status, body) = await Enviar(HttpMethod.Patch, "api/horus/encerrar-rota", new { codigoRota = rota, usuario = "horus4801" }, token);
            Assert.Equal(200, status);
            // Closing sets the route to F and removes links still pending, keeping only attended
            // ones.
            Assert.Equal("F", Api.Sql($"SELECT Status FROM RoteirizacaoOS WHERE CodRota = {rota}"));
            Assert.Equal("4851", Api.Sql($"SELECT CodOS FROM OSsRotas WHERE CodRota = {rota}"));

            (status, body) = await Enviar(HttpMethod.Patch, "api/horus/encerrar-rota", new { codigoRota = rota, usuario = "horus4801" }, token);
            // A route already at F cannot be closed again; the message names the route's
            // description.
            Assert.Equal(403, status);
            Assert.Equal("A rota Rota 4800 já foi Encerrada", (string)Api.Json(body));
        }

        [Fact]
        public async Task ARouteIsCancelledOnlyBeforeItStartsAndNeedsItsData()
        {
            RotaUnidade4800();
            string token = Horus("horus4801");

            var (status, body) = await Api.Post("api/horus/criar-rota", NovaRota("Rota 4800 iniciada", 4850), token);
            int iniciada = int.Parse((string)Api.Json(body));
            // One attended link is enough for the route to count as started, which blocks
            // cancelling it.
            Api.Sql($"UPDATE OSsRotas SET Status = 'A' WHERE CodRota = {iniciada}");
            (status, body) = await Enviar(HttpMethod.Delete, "api/horus/cancelar-rota", new { codigoRota = iniciada, usuario = "horus4801", motivo = "x" }, token);
            Assert.Equal(403, status);
            Assert.Equal("Não é possível cancelar a rota Rota 4800 iniciada, devido a rota já ter sido Iniciada", (string)Api.Json(body));

            (status, body) = await Api.Post("api/horus/criar-rota", NovaRota("Rota 4800 cancelada", 4852), token);
            int rota = int.Parse((string)Api.Json(body));
            (status, body) = await Enviar(HttpMethod.Delete, "api/horus/cancelar-rota", new { codigoRota = rota, usuario = "horus4801", motivo = "Técnico em férias" }, token);
            Assert.Equal(200, status);
            // Cancelling stores status C with the given motivo.
            Assert.Equal("C|Técnico em férias", Api.Sql($"SELECT Status, MotivoCancelamento FROM RoteirizacaoOS WHERE CodRota = {rota}"));
            // Cancelling deletes every link of the route, unlike closing, which keeps attended
            // ones.
            Assert.Equal("0", Api.Sql($"SELECT COUNT(*) FROM OSsRotas WHERE CodRota = {rota}"));
            // Each released order gets a history line naming the cancelled route.
            Assert.EndsWith("OS não vinculada mais a Rota Rota 4800 cancelada devido a mesma ter sido cancelada!", Api.Sql("SELECT EventosOs FROM OSs WHERE CodInterno = 4852"));

            // JObject.FromObject turns the anonymous body into JSON that can be edited, so one
            // field can be overridden; the request then goes out unchanged through Api.Send.
            var semTecnico = JObject.FromObject(NovaRota("Rota sem técnico", 4851));
            semTecnico["codigoTecnico"] = 0;
            (status, body) = await Api.Send(HttpMethod.Post, "api/horus/criar-rota", semTecnico.ToString(), token);
            // A technician code of 0 counts as not given and is refused with 403.
            Assert.Equal(403, status);
            Assert.Equal("É obrigatório informar o código do técnico da rota", (string)Api.Json(body));

            (status, body) = await Enviar(HttpMethod.Put, "api/horus/alterar-rota", new { codigoRota = rota, usuario = "horus4801", oss = new object[0] }, token);
            // With no pontoFinal the change is refused for the missing end point, even though the
            // order list is also empty.
            Assert.Equal(403, status);
            Assert.Equal("Deve ser informado um ponto final para rota", (string)Api.Json(body));
        }

        // ---------------------------------------------------------------- AllManager unit data, Firebase document id

        [Fact]
        public async Task UnitDataAddsUpCashDuesSalesAndOSsPerCompanyAndKeepsTheFirebaseDocumentId()
        {
            // Local shorthand for midnight a given number of days from today, in the seed text
            // format.
            string dia(int dias) => Data(DateTime.Today.AddDays(dias));
            // Cash worked numbers: box 4701 has 100 in and 30 out, plus an eliminated 999; box
            // 4702 (ContaCorrente) has a compensated 500 and an uncompensated 70; box 4703
            // (Aplicação) has 1000. Receivables fall due at days -3, 0, +3, +10 and +30, and
            // payables at -1 and +12. The orders are two corrective ones opened two days ago (one
            // due yesterday, one due in five days) and one type V closed yesterday.
            Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade) VALUES (4700, 'Unidade 4700');
                       INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4700, 4700, 'Empresa 4700');
                       INSERT OR REPLACE INTO ContasCaixa (CodCaixa, Descreve, ContaCorrente, ""Aplicação"") VALUES (4701, 'Caixa', 0, 0), (4702, 'Banco', 1, 0), (4703, 'Aplicação', 0, 1);
                       DELETE FROM MovimentoCaixa WHERE Empresa = 4700;
                       INSERT INTO MovimentoCaixa (Empresa, Caixa, Movimento, Origem, Entrada, ""Saída"", Compensado, Eliminado) VALUES
                         (4700, 4701, '{dia(-5)}', 'CX', 100, 30, 0, 0), (4700, 4701, '{dia(-5)}', 'CX', 999, 0, 0, 1),
                         (4700, 4702, '{dia(-5)}', 'CX', 500, 0, 1, 0), (4700, 4702, '{dia(-5)}', 'CX', 70, 0, 0, 0),
                         (4700, 4703, '{dia(-5)}', 'CX', 1000, 0, 0, 0);
                       DELETE FROM ContasReceber WHERE Empresa = 4700;
                       INSERT INTO ContasReceber (Empresa, Vencimento, Saldo) VALUES (4700, '{dia(-3)}', 10), (4700, '{dia(0)}', 20), (4700, '{dia(3)}', 30), (4700, '{dia(10)}', 40), (4700, '{dia(30)}', 99);
                       DELETE FROM ContasPagar WHERE Empresa = 4700;
                       INSERT INTO ContasPagar (Empresa, Vencimento, Saldo) VALUES (4700, '{dia(-1)}', 1), (4700, '{dia(12)}', 4);
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Empresa, Unidade, ValorNF, PrimeiroFaturamento, Cancelamento, MotivoCancelamento) VALUES
                         (4701, 'Cliente novo 4701', 4700, 4700, 150, '{dia(-5)}', NULL, NULL),
                         (4702, 'Cliente cancelado 4702', 4700, 4700, 80, NULL, '{dia(-2)}', 'Mudou de cidade');
                       DELETE FROM ClientesCancelamentos WHERE CodCliente = 4701;
                       INSERT INTO ClientesCancelamentos (CodCliente, ""DataComunicação"", StatusCancelamento, ""Observações"") VALUES (4701, '{dia(-1)}', 'P', 'Quer cancelar');
                       DELETE FROM OSs WHERE Empresa = 4700;
                       INSERT INTO OSs (Empresa, Tipo, Status, DataAbertura, DataEntrega, DataFechamento) VALUES
                         (4700, 'M', 'A', '{Data(DateTime.Now.AddDays(-2))}', '{dia(-1)}', NULL),
                         (4700, 'M', 'A', '{Data(DateTime.Now.AddDays(-2))}', '{dia(5)}', NULL),
                         (4700, 'V', 'F', '{Data(DateTime.Now.AddDays(-4))}', NULL, '{Data(DateTime.Now.AddDays(-1))}');");

            // No token is sent; the reply is an array with one entry per company of the unit.
            var (status, body) = await Api.Get("api/v3/AllManager?unidade=4700");

            Assert.Equal(200, status);
            var empresa = Assert.Single(Api.Json(body));
            Assert.Equal(4700, (int)empresa["idIntegracao"]);
            var f = empresa["financas"];
            // Expected 70 (100 - 30, the eliminated 999 left out), 500 (only the compensated bank
            // entry) and 1000 for the investment box.
            Assert.Equal(new[] { 70m, 500m, 1000m }, new[] { "valorCaixas", "valorContasCorrentes", "valorAplicacoes" }.Select(c => (decimal)f[c]));
            // Worked buckets: day -3 is overdue (10), day 0 is due today (20), day +3 is within
            // seven days (30), day +10 falls in days eight to fifteen (40), and day +30 (99) lands
            // in none of the four fields.
            Assert.Equal(new[] { 10m, 20m, 30m, 40m }, new[] { "valorTotalVencidas", "valorTotalVencidasHoje", "valorTotalSeteDias", "valorTotalOitoQuinzeDias" }.Select(c => (decimal)f[c]));
            // Payables use the same buckets: day -1 is overdue (1), day +12 falls in eight to
            // fifteen days (4), and the other two are 0.
            Assert.Equal(new[] { 1m, 0m, 0m, 4m }, new[] { "valorTotalPagarVencidas", "valorTotalPagarVencidasHoje", "valorTotalPagarSeteDias", "valorTotalPagarOitoQuinzeDias" }.Select(c => (decimal)f[c]));
            var venda = empresa["venda"];
            // Customer 4701's first billing five days ago counts as new with ValorNF 150, and
            // 4702's cancellation two days ago counts as cancelled with 80.
            Assert.Equal(new[] { 1m, 1m, 150m, 80m }, new[] { "quantidadeNovosClientes", "quantidadeClientesCancelados", "totalMensalNovos", "totalMensalCancelados" }.Select(c => (decimal)venda[c]));
            // The cancelled customer appears with status X and its MotivoCancelamento, and the
            // pending request from ClientesCancelamentos with status P and its Observações.
            Assert.Equal(new[] { "X:4702:Mudou de cidade", "P:4701:Quer cancelar" }, empresa["recorrencia"]["listaCancelados"].Select(c => $"{c["status"]}:{c["codCliente"]}:{c["motivo"]}"));
            var corretiva = empresa["tecnica"]["modalidades"].Single(m => (string)m["descricao"] == "Corretiva");
            // Worked counts: both corrective orders were opened within thirty days and are still
            // open; the one due yesterday is overdue and the one due in five days is still to fall
            // due.
            Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { "abertasUltTrintaDias", "atualmenteAbertas", "vencidas", "aVencer" }.Select(c => (int)corretiva[c]));
            // Here modalities come back with mixed-case descriptions (Corretiva, Instalação),
            // unlike the upper-cased filter list; the type V order closed yesterday counts under
            // Instalação.
            Assert.Equal(1, (int)empresa["tecnica"]["modalidades"].Single(m => (string)m["descricao"] == "Instalação")["fechadasUltTrintaDias"]);

            (status, body) = await Enviar(HttpMethod.Put, "api/v3/AllManager", new { documentID = "firebase-4700", codigo = 4700 });
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body));
            Assert.Equal("firebase-4700", Api.Sql("SELECT DocumentIDFirebase FROM Unidades WHERE CodUnidade = 4700"));
        }

        [Fact]
        public async Task AllUnitsNeedAKnownUnitAndAnUnknownUnitKeepsNoDocumentId()
        {
            var (status, body) = await Api.Get("api/v3/AllManager/todasUnidades?unidade=4799");
            // An unknown unit on todasUnidades is answered with 500 and a message string.
            Assert.Equal(500, status);
            Assert.Equal("Unidade informada não existe na base de dados!", (string)Api.Json(body));

            (status, body) = await Enviar(HttpMethod.Put, "api/v3/AllManager", new { documentID = "firebase-4799", codigo = 4799 });
            // A PUT for a unit with no row still answers 200, but with false.
            Assert.Equal(200, status);
            Assert.False((bool)Api.Json(body));
        }

        // ---------------------------------------------------------------- AllManager customer list

        [Fact]
        public async Task CustomersAreFoundByCodeNameOrDocumentInTheUnit()
        {
            // 4910 is in unit 4900, 4911 in unit 4901, and 4912 has no unit; all three names
            // contain "Horizonte 491".
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Fantasia, CGCCPF, Unidade, Modalidade) VALUES
                        (4910, 'Mercado Horizonte 491', 'Horizonte', '11.222.491/0001-44', 4900, 'L'),
                        (4911, 'Padaria Horizonte 491', NULL, NULL, 4901, 'V'),
                        (4912, 'Horizonte 491 sem unidade', NULL, NULL, NULL, 'R');");

            var (status, body) = await Api.Get("api/v3/AllManager/Clientes?filterValue=horizonte%20491&unidade=4900");

            Assert.Equal(200, status);
            var clientes = Api.Json(body);
            // The lower-case filter matches the mixed-case names, and the customer with a NULL
            // unit is kept while unit 4901's is not.
            Assert.Equal(new[] { 4910, 4912 }, clientes.Select(c => (int)c["Codigo"]).OrderBy(c => c));
            // Worked case: Modalidade 'L' comes back as the label Locação.
            Assert.Equal("Locação", (string)clientes.Single(c => (int)c["Codigo"] == 4910)["Modalidade"]);
            // A fragment of the CGCCPF, punctuation included, finds 4910 alone.
            Assert.Equal(new[] { 4910 }, Api.Json((await Api.Get("api/v3/AllManager/Clientes?filterValue=491/0001&unidade=4900")).Body).Select(c => (int)c["Codigo"]));
        }

        [Fact]
        public async Task CustomerSearchByExactCodeOrRefusedWhenTooShort()
        {
            Api.Sql("INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade) VALUES (4913, 'Cliente 4913', 4900);");

            // A trailing * asks for an exact customer code, so 4913* finds 4913 and 4919* finds
            // nothing.
            var (status, body) = await Api.Get("api/v3/AllManager/Clientes?filterValue=4913*&unidade=4900");
            Assert.Equal(200, status);
            Assert.Equal(new[] { 4913 }, Api.Json(body).Select(c => (int)c["Codigo"]));
            Assert.Empty(Api.Json((await Api.Get("api/v3/AllManager/Clientes?filterValue=4919*&unidade=4900")).Body));

            (status, body) = await Api.Get("api/v3/AllManager/Clientes?filterValue=49&unidade=4900");
            // A filter of two characters is refused with 500 before any search.
            Assert.Equal(500, status);
            Assert.Equal("É necessário informar pelos menos 3 caracteres.", (string)Api.Json(body));
        }

        // ---------------------------------------------------------------- AllManager login/logout audit

        [Fact]
        public async Task LoginAndLogoutOfTheManagerAppReachTheMetricsService()
        {
            Api.Sql(@"INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", EmailCadastro) VALUES (4920, 'GER4920', 'ger4920@exemplo.com.br');");

            // Logout with an empty Versao answers 200 with retorno true.
            var (status, body) = await Api.Post("api/v3/AllManager/RegistraLoginOut", new { Usuario = "GER4920", Acao = "Logout", Versao = "" });
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["retorno"]);
            (status, _) = await Api.Post("api/v3/AllManager/RegistraLoginOut", new { Usuario = "GER4920", Acao = "Login", Versao = "2.4.0" });
            Assert.Equal(200, status);

            var registros = (await Estado("metricas")).Where(r => (string)r["usuario"] == "GER4920").TakeLast(2).ToList();   // the stand-in keeps earlier runs' records
            // The logout is recorded as LOGOFF with version 0.0.0 because none was sent, and the
            // login as LOGIN with its version.
            Assert.Equal(new[] { "LOGOFF:0.0.0", "LOGIN:2.4.0" }, registros.Select(r => $"{r["acao"]}:{r["versao"]}"));
            Assert.All(registros, r => Assert.Equal("All Manager", (string)r["app"]));
            // The e-mail is taken from the user's EmailCadastro, since the request sends only the
            // login.
            Assert.All(registros, r => Assert.Equal("ger4920@exemplo.com.br", (string)r["email"]));
        }

        // ---------------------------------------------------------------- AllManager SAC

        [Fact]
        public async Task SacTicketTypesAndANewTicket()
        {
            // Entity 117 holds the ticket types; deleting H3 first keeps a single row across
            // reruns.
            Api.Sql(@"DELETE FROM DadosEntidades WHERE CodEntidade = 117 AND Codigo = 'H3';
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (117, 'H3', 'Reclamação 4930');");

            var (status, body) = await Api.Get("api/v3/AllManagerSAC/tipos");
            Assert.Equal(200, status);
            Assert.Contains(Api.Json(body), t => (string)t["Codigo"] == "H3" && (string)t["Descricao"] == "Reclamação 4930");

            (status, body) = await Api.Post("api/v3/AllManagerSAC", new { codCliente = 4930, reclamante = "Joana 4930", reclamacao = "Sirene dispara sozinha", tipo = "H3" });
            Assert.Equal(200, status);
            int codigo = (int)Api.Json(body)["codInterno"];
            // Expected row: Data is today at midnight; reclamante fills both Contato and Usuário;
            // Origem is C, Ação I, Status A, and Portal 1.
            Assert.Equal($"{Dia} 00:00:00.000|4930|Joana 4930|Joana 4930|Sirene dispara sozinha|C|I|A|H3|1",
                Api.Sql($@"SELECT Data, Cliente, Contato, ""Usuário"", ""Reclamação"", Origem, ""Ação"", Status, Tipo, Portal FROM ""SACReclamações"" WHERE CodInterno = {codigo}"));
        }

        [Fact]
        public async Task ASacTicketWithItsCodeIsUpdatedNotAddedAgain()
        {
            var (_, body) = await Api.Post("api/v3/AllManagerSAC", new { codCliente = 4931, reclamante = "Joana 4931", reclamacao = "Primeira versão", tipo = "H3" });
            int codigo = (int)Api.Json(body)["codInterno"];

            // Sending codReclamacao makes the same endpoint edit that ticket; tipo is left out
            // here.
            var (status, resposta) = await Api.Post("api/v3/AllManagerSAC", new { codReclamacao = codigo, reclamante = "Joana Silva 4931", reclamacao = "Texto corrigido" });

            Assert.Equal(200, status);
            Assert.Equal(codigo, (int)Api.Json(resposta)["codInterno"]);
            // COUNT(*) OVER () on every row is 1, so customer 4931 still has exactly one ticket;
            // Contato and text changed while Tipo kept H3 from the first post.
            Assert.Equal("1|Joana Silva 4931|Texto corrigido|H3", Api.Sql($@"SELECT COUNT(*) OVER (), Contato, ""Reclamação"", Tipo FROM ""SACReclamações"" WHERE Cliente = 4931"));
        }

        // ---------------------------------------------------------------- AllManager calendar

        [Fact]
        public async Task TheCalendarListsTheUsersActiveEventsOfToday()
        {
            // User GER4940 has a meeting at 14:30 today lasting one hour, a call at 09:00 today, a
            // cancelled event today (status C) and an event yesterday.
            Api.Sql($@"DELETE FROM Agenda WHERE CodAtividade BETWEEN 4940 AND 4949;
                       INSERT INTO Agenda (CodAtividade, Atividade, Data, Hora, ""Duração"", ""Usuário"", Empresa, Contato, Telefone, Status, Detalhes, CodContato, Fim, Local) VALUES
                         (4940, 'R', '{Dia} 00:00:00.000', '1899-12-30 14:30:00.000', '1899-12-30 01:00:00.000', 'GER4940', 'Mercado 4940', 'Ana', '5133334940', 'A', 'Visita', 0, '1899-12-30 15:30:00.000', 'Sede'),
                         (4941, 'T', '{Dia} 00:00:00.000', '1899-12-30 09:00:00.000', NULL, 'GER4940', 'Mercado 4941', 'Bia', '', 'A', '', 0, NULL, ''),
                         (4942, 'A', '{Dia} 00:00:00.000', '1899-12-30 10:00:00.000', NULL, 'GER4940', 'Cancelado', '', '', 'C', '', 0, NULL, ''),
                         (4943, 'A', '{Data(DateTime.Today.AddDays(-1))}', '1899-12-30 10:00:00.000', NULL, 'GER4940', 'Ontem', '', '', 'A', '', 0, NULL, '');");

            var (status, body) = await Api.Get("api/v3/AllManager/ObterEventos?usuario=GER4940");

            Assert.Equal(200, status);
            var eventos = Api.Json(body);
            // Only today's active events are expected, in time order: the 09:00 call before the
            // 14:30 meeting.
            Assert.Equal(new[] { 4941, 4940 }, eventos.Select(e => (int)e["CodAtividade"]));
            // Worked mapping: Atividade T comes back as Telefonema and R as Reunião.
            Assert.Equal(new[] { "Telefonema", "Reunião" }, eventos.Select(e => (string)e["Atividade"]));
            // DataHora joins the Data day with the Hora time: today plus 14.5 hours.
            Assert.Equal(DateTime.Today.AddHours(14.5), (DateTime)eventos[1]["DataHora"]);
            // Duração keeps only its time part, here 01:00:00.
            Assert.Equal("01:00:00", (string)eventos[1]["Duracao"]);
        }

        // ---------------------------------------------------------------- AllManager OS creation and lookups

        [Fact]
        public async Task AnOsFromTheManagerAppTakesTheUnitsNextNumberAndTheTechniciansManager()
        {
            // For unit 4950, entity 51 holds the last order number (700), entity 53 holds 'N' with
            // '4', and entity 315 holds '1' with 'horas'. Technician 4951 is active with Gecom
            // 4952, 4953 is inactive, and 4955 is a customer; orders of 4955 are deleted so the
            // SELECT below sees one row.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4950, 4950, 'Empresa 4950');
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo, Gecom) VALUES
                        (4951, 'Tecnico 4951', 'Z', 4950, 0, 4952), (4953, 'Tecnico 4953 inativo', 'Z', 4950, 1, NULL), (4955, 'Cliente 4955', 'C', 4950, 0, NULL);
                      DELETE FROM DadosEntidades WHERE Unidade = 4950 AND CodEntidade IN (51, 53, 315);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (51, '700', '', 4950), (53, 'N', '4', 4950), (315, '1', 'horas', 4950);
                      DELETE FROM EntidadesSigma WHERE Unidade IN (4950, 4959);
                      INSERT INTO EntidadesSigma (Entidade, CodSigma, DescricaoSigma, Unidade) VALUES ('D', 9501, 'Disparo 4950', 4950), ('D', 9591, 'Outra unidade', 4959);
                      DELETE FROM OSs WHERE Cliente = 4955;");

            var (status, body) = await Api.Post("api/v3/AllManagerOS/GravarOS", new
            { empresa = 4950, cliente = 4955, tipo = "M", prioridade = "A", observacoes = "Sirene dispara", solicitante = "Ana", usuario = "GER4950", tecnico = 4951 });

            Assert.Equal(200, status);
            // The reply's codCliente field carries the new Ordem, 700 + 1.
            Assert.Equal(701, (int)Api.Json(body)["codCliente"]);
            // The order is saved open with Modalidade V, and Getec is taken from the technician's
            // Gecom (4952).
            Assert.Equal("701|A|M|A|V|4951|4952|GER4950|Ana|Sirene dispara",
                Api.Sql(@"SELECT Ordem, Status, Tipo, Prioridade, Modalidade, ""Técnico"", Getec, ""Usuário"", Solicitante, ""Observações"" FROM OSs WHERE Cliente = 4955"));
            // Worked deadline: with the entity 53 row ('N', '4') and the entity 315 row ('1',
            // 'horas'), DataEntrega falls 4 hours after DataAbertura.
            Assert.Equal("4", Api.Sql("SELECT CAST(ROUND((julianday(DataEntrega) - julianday(DataAbertura)) * 24) AS int) FROM OSs WHERE Cliente = 4955"));
            // The used number is written back to entity 51, so the next order of the unit gets
            // 702.
            Assert.Equal("701", Api.Sql("SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 51 AND Unidade = 4950"));

            (status, body) = await Api.Get("api/v3/AllManagerOS/getdadoscadastroos?unidade=4950");
            Assert.Equal(200, status);
            // Only defects of unit 4950 are listed; unit 4959's row is left out.
            Assert.Equal(new[] { 9501 }, Api.Json(body)["DefeitosOs"].Select(d => (int)d["codSigma"]));
            (status, body) = await Api.Get("api/v3/AllManagerOS/RetornaTecnicos?filterValue=Tecnico%20495");
            // The name search finds active technicians only: 4953 is inactive and 4955 is a
            // customer.
            Assert.Equal(new[] { 4951 }, Api.Json(body).Select(t => (int)t["codigo"]));
        }

        [Fact]
        public async Task AnOsWithoutTechnicianOrPriorityGetsNoneAndNormalAndTheDeadlineInDays()
        {
            // Entity 51 starts at 10, entity 53 maps 'N' to '2', and entity 315 holds '2' with
            // 'dias'.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4956, 4956, 'Empresa 4956');
                      DELETE FROM DadosEntidades WHERE Unidade = 4956 AND CodEntidade IN (51, 53, 315);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (51, '10', '', 4956), (53, 'N', '2', 4956), (315, '2', 'dias', 4956);
                      DELETE FROM OSs WHERE Cliente = 4957;");

            var (status, body) = await Api.Post("api/v3/AllManagerOS/GravarOS", new { empresa = 4956, cliente = 4957, tipo = "P", observacoes = "", solicitante = "", usuario = "GER4950" });

            Assert.Equal(200, status);
            // Worked numbering: the number goes from 10 to 11.
            Assert.Equal(11, (int)Api.Json(body)["codCliente"]);
            // Priority N is filled in when none is sent, Técnico and Getec stay empty without a
            // technician, and the deadline is 48 hours, which is two days.
            Assert.Equal("N|||48", Api.Sql(@"SELECT Prioridade, ""Técnico"", Getec, CAST(ROUND((julianday(DataEntrega) - julianday(DataAbertura)) * 24) AS int) FROM OSs WHERE Cliente = 4957"));
        }

        // ---------------------------------------------------------------- AllManager prospect creation

        static object Prospect(string nome, string fone, string endereco) => new
        {
            nome, fone, endereco, numeroEndereco = "10", bairro = "Centro", cidade = "Porto Alegre", estado = "RS", cep = "90000000",
            fax = "", codUnidade = 4960, usuario = "GER4960", fichaCadastral = "", status = "A"
        };

        [Fact]
        public async Task AProspectGoesToTheSellerOfItsPhoneAreaCode()
        {
            // Seller 4961 has a phone-code rule (Tipo 1, from '51' to '55') and a last handoff
            // yesterday; seller 4962 has a Tipo 0 rule with no values and a handoff nine days ago.
            Api.Sql($@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo) VALUES (4961, 'Vendedor 4961', 'V', 4960, 0), (4962, 'Vendedor 4962', 'V', 4960, 0);
                       DELETE FROM ProspectsVendedoresRoteamento WHERE Vendedor IN (4961, 4962);
                       INSERT INTO ProspectsVendedoresRoteamento (Vendedor, Tipo, ValorTipo, ValorTipoFinal, Ativo, UltimoRepasse) VALUES
                         (4961, 1, '51', '55', 1, '{Data(DateTime.Today.AddDays(-1))}'), (4962, 0, NULL, NULL, 1, '{Data(DateTime.Today.AddDays(-9))}');
                       DELETE FROM Prospects WHERE Unidade = 4960;");

            var (status, body) = await Api.Post("api/v3/AllManagerProspect", Prospect("Mercado 4960", "(51) 3333-4960", "Rua 4960"));

            Assert.Equal(200, status);
            int id = (int)Api.Json(body)["id"];
            // The (51) phone fits 4961's 51-55 range. The phone is stored as digits and the CEP as
            // 90000-000, and the user is saved with the prospect.
            Assert.Equal("Mercado 4960|4961|5133334960|90000-000|GER4960",
                Api.Sql($@"SELECT Nome, Vendedor, Fone1, CEP, ""Usuário"" FROM Prospects WHERE CodProspect = {id}"));
            // Each handoff logs an event naming the prospect and the user.
            Assert.Equal("Prospect Mercado 4960 atribuído ao vendedor|GER4960",
                Api.Sql($@"SELECT Evento, ""Usuário"" FROM ProspectsVendedoresRoteamentoEventos WHERE CodProspect = {id}"));
            // The chosen seller's UltimoRepasse moves to today, which affects later turns.
            Assert.Equal(Dia, Api.Sql("SELECT date(UltimoRepasse) FROM ProspectsVendedoresRoteamento WHERE Vendedor = 4961"));

            // Without a phone the phone rule is skipped: the catch-all seller takes it, and it is saved with an empty phone.
            (status, body) = await Api.Post("api/v3/AllManagerProspect", Prospect("Padaria 4960", null, "Rua 4960 B"));
            // The body is the failure message, so a refusal shows the server's reply.
            Assert.True(status == 200, body);
            Assert.Equal("4962|", Api.Sql($"SELECT Vendedor, Fone1 FROM Prospects WHERE CodProspect = {(int)Api.Json(body)["id"]}"));
        }

        [Fact]
        public async Task ProspectsOutsideEveryRuleGoToTheSellersInTurnAndANameIsNotTakenTwice()
        {
            // Both sellers have only Tipo 0 rules: 4966 last received a prospect nine days ago and
            // 4965 five days ago.
            Api.Sql($@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo, Unidade, Inativo) VALUES (4965, 'Vendedor 4965', 'V', 4964, 0), (4966, 'Vendedor 4966', 'V', 4964, 0);
                       DELETE FROM ProspectsVendedoresRoteamento WHERE Vendedor IN (4965, 4966);
                       INSERT INTO ProspectsVendedoresRoteamento (Vendedor, Tipo, ValorTipo, ValorTipoFinal, Ativo, UltimoRepasse) VALUES
                         (4965, 0, NULL, NULL, 1, '{Data(DateTime.Today.AddDays(-5))}'), (4966, 0, NULL, NULL, 1, '{Data(DateTime.Today.AddDays(-9))}');
                       DELETE FROM Prospects WHERE Unidade = 4964;");
            // Area code 11 and state SP fit no range rule, so every prospect here is routed by
            // turn.
            object prospect(string nome, string endereco) => new
            {
                nome, fone = "(11) 9999-4964", endereco, numeroEndereco = "1", bairro = "Centro", cidade = "São Paulo", estado = "SP", cep = "01310100",
                fax = "", codUnidade = 4964, usuario = "GER4964", fichaCadastral = "", status = "A"
            };

            var (_, primeiro) = await Api.Post("api/v3/AllManagerProspect", prospect("Loja 4964 A", "Rua 4964 A"));
            var (_, segundo) = await Api.Post("api/v3/AllManagerProspect", prospect("Loja 4964 B", "Rua 4964 B"));
            // Worked turn: 4966 has the older UltimoRepasse and takes the first prospect, which
            // moves its date to today, so 4965 now has the oldest date and takes the second.
            Assert.Equal("4966", Api.Sql($"SELECT Vendedor FROM Prospects WHERE CodProspect = {(int)Api.Json(primeiro)["id"]}"));
            Assert.Equal("4965", Api.Sql($"SELECT Vendedor FROM Prospects WHERE CodProspect = {(int)Api.Json(segundo)["id"]}"));

            // Only the name repeats, since the address differs, and the post is refused with 400.
            var (status, body) = await Api.Post("api/v3/AllManagerProspect", prospect("Loja 4964 A", "Rua 4964 C"));
            Assert.Equal(400, status);
            Assert.Equal("Já existe um prospect cadastrado com este nome.", (string)Api.Json(body));
            // The refused post adds no row, so the unit still holds two prospects.
            Assert.Equal("2", Api.Sql("SELECT COUNT(*) FROM Prospects WHERE Unidade = 4964"));
        }

        // ---------------------------------------------------------------- AllManager user sync

        static void GerenteGer4970() => Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, DocumentIDFirebase) VALUES (4970, 'Unidade 4970', 'fb-4970'), (4971, 'Unidade 4971', NULL);
            INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (4970, 4970, 'Empresa 4970'), (4971, 4970, 'Empresa 4971 restrita'), (4972, 4971, 'Empresa 4972');
            INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", EmailCadastro, SenhaSis, Empresa, ""NívelLiberação"", AllFinanceiro, AllLiberacao, AllTecnica, AllVendas)
            VALUES (4970, 'GER4970', 'ger4970@exemplo.com.br', '{Armazenada("SENHA49")}', 4970, 3, 1, 0, 0, 1);
            DELETE FROM SenhasUnidades WHERE ""Usuário"" = 'GER4970';
            INSERT INTO SenhasUnidades (""Usuário"", Unidade) VALUES ('GER4970', 4970), ('GER4970', 4971);
            DELETE FROM EmpresasRestritas WHERE ""Usuário"" = 'GER4970';
            INSERT INTO EmpresasRestritas (Empresa, ""Usuário"", Unidade) VALUES (4971, 'GER4970', 4970);");

        [Fact]
        public async Task AUserIsSentToAllManagerWithItsUnitsAndCompanies()
        {
            GerenteGer4970();

            // The e-mail is sent upper-cased and the password lower-cased against the stored
            // SENHA49, and the test still expects 200.
            var (status, body) = await Api.Post("api/v3/UsuariosAllManager", new
            { DisplayName = "Gerente 4970", Email = "GER4970@exemplo.com.br", UsuarioIntegracao = "GER4970", SenhaIntegracao = "senha49", Unidade = 4970 });

            Assert.Equal(200, status);
            var usuario = Api.Json(body);
            // EmpresaPadrao and UnidadePadrao come from the user's Empresa and its unit, and
            // NivelGerencial from NívelLiberação.
            Assert.Equal(new[] { 4970, 4970, 3 }, new[] { "EmpresaPadrao", "UnidadePadrao", "NivelGerencial" }.Select(c => (int)usuario[c]));
            Assert.True((bool)usuario["AllFinanceiro"]);
            Assert.False((bool)usuario["AllTecnica"]);
            // Unit 4970 comes with its Firebase id and only company 4970, because 4971 is listed
            // in EmpresasRestritas for this user. Unit 4971 has no id and lists company 4972.
            Assert.Equal(new[] { "4970:fb-4970:4970", "4971::4972" },
                usuario["Unidades"].Select(u => $"{u["unidade"]}:{u["idFirebase"]}:{string.Join(",", u["empresas"].Select(e => (int)e["codigo"]))}"));

            JToken enviado = null;
            // Polls up to 50 times, 100 ms apart (about five seconds), because the record of the
            // forwarded user may appear only after the reply.
            for (int i = 0; i < 50 && enviado == null; i++, await Task.Delay(100))
                enviado = (await Estado("allmanager")).LastOrDefault(r => (string)r["user"]["UsuarioIntegracao"] == "GER4970");
            Assert.NotNull(enviado);
            Assert.Equal(4970, (int)enviado["unidade"]);
            // The forwarded record holds the same two units as the reply.
            Assert.Equal(2, enviado["user"]["Unidades"].Count());
        }

        [Fact]
        public async Task AUserWithAWrongPasswordEmailOrUnitIsRefused()
        {
            GerenteGer4970();
            // Posts one user with the given e-mail, password and unit, and returns the status and
            // the message string.
            async Task<(int, string)> Envia(string email, string senha, int unidade)
            {
                var (status, body) = await Api.Post("api/v3/UsuariosAllManager", new { Email = email, UsuarioIntegracao = "GER4970", SenhaIntegracao = senha, Unidade = unidade });
                return (status, (string)Api.Json(body));
            }

            // The password is checked first, the e-mail second and the unit access last, each
            // giving 401 with its own message.
            Assert.Equal((401, "Usuário ou Senha inválidos!"), await Envia("ger4970@exemplo.com.br", "errada", 4970));
            Assert.Equal((401, "E-mail inválido ou não configurado, entre em contato com o suporte Orbisul!"), await Envia("outro@exemplo.com.br", "senha49", 4970));
            Assert.Equal((401, "Usuário sem acesso a Unidade, verifique!"), await Envia("ger4970@exemplo.com.br", "senha49", 4999));
        }

        // admin=true skips the password and e-mail checks: only for a signed-in ERP service.
        [Fact]
        public async Task OnlyASignedInServiceSendsAUserAsAdmin()
        {
            GerenteGer4970();
            // Six hex characters of a new GUID give this run a name that earlier runs' records
            // cannot match.
            string nome = "Gerente " + Guid.NewGuid().ToString("N")[..6];     // this run's (other runs share the stand-in)
            object usuario = new { DisplayName = nome, Email = "outro@exemplo.com.br", UsuarioIntegracao = "GER4970", SenhaIntegracao = "errada", Unidade = 4970 };

            // Without a token, admin=true does not skip the checks, and the wrong password is
            // refused.
            var (status, body) = await Api.Post("api/v3/UsuariosAllManager?admin=true", usuario);
            Assert.Equal((401, "Usuário ou Senha inválidos!"), (status, (string)Api.Json(body)));

            (status, body) = await Api.Post("api/v3/UsuariosAllManager?admin=true", usuario, Api.Token("GER4970", "Service"));
            Assert.Equal(200, status);
            Assert.Equal(3, (int)Api.Json(body)["NivelGerencial"]);
            JToken enviado = null;
            for (int i = 0; i < 50 && enviado == null; i++, await Task.Delay(100))
                enviado = (await Estado("allmanager")).LastOrDefault(r => (string)r["user"]["DisplayName"] == nome);
            Assert.NotNull(enviado);
            // Assert.Single shows this run's user was forwarded exactly once.
            Assert.Single(await Estado("allmanager"), r => (string)r["user"]["DisplayName"] == nome);
        }
    }
}
