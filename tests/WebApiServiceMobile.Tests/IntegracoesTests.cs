using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>Integrations (jobs J95-J115): documents and messaging, the alarm monitoring platforms (Sigma Desk's
    /// database, Sigma Cloud, Remoty, Moni, SoWill, Sentinela) and the partners' OS integrations. Keys 6000-6999.</summary>
    public class IntegracoesTests
    {
        static string Data(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff");

        static async Task<JArray> Outbox(string servico) =>
            JArray.Parse((await new HttpClient().GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico)));

        static async Task<JToken> Estado(string servico) =>
            JToken.Parse(await new HttpClient().GetStringAsync("http://127.0.0.1:8089/_stubs/estado/" + servico));

        static Task<(int Status, string Body)> Enviar(HttpMethod metodo, string caminho, string json = null, params (string Nome, string Valor)[] cabecalhos)
        {
            var req = new HttpRequestMessage(metodo, caminho);
            if (json != null) req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            foreach (var (nome, valor) in cabecalhos) req.Headers.TryAddWithoutValidation(nome, valor);
            return Api.Http.SendAsync(req).ContinueWith(t => ((int)t.Result.StatusCode, t.Result.Content.ReadAsStringAsync().Result));
        }

        // ------------------------------------------------------------ J96 MBX, J97 URA: the customer's open receivables

        static void ClienteComDuplicatas(int cliente, string documento)
        {
            var hoje = DateTime.Today;
            Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, TituloEmailMBX, CorpoEmailMBX) VALUES (6000, 'Unidade 6000', 'Seus boletos', 'Olá [Cli.nome], seguem os boletos.');
                       INSERT OR REPLACE INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (6000, 'Boleto', '341');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, Email, Fone1, CGCCPF) VALUES ({cliente}, 'Cliente {cliente}', 6000, 6000, 'c{cliente}@cliente.example', '1133334444', '{documento}');
                       DELETE FROM ContasReceber WHERE Cliente = {cliente};
                       INSERT INTO ContasReceber (CodInterno, Cliente, Empresa, FormaPagamento, Vencimento, Saldo, NossoNumero) VALUES
                         ({cliente}1, {cliente}, 6000, 6000, '{Data(hoje.AddDays(-10))}', 100, '{cliente}1'),
                         ({cliente}2, {cliente}, 6000, 6000, '{Data(hoje.AddDays(5))}', 80, '{cliente}2'),
                         ({cliente}3, {cliente}, 6000, 6000, '{Data(hoje.AddDays(5))}', 0, '{cliente}3'),
                         ({cliente}4, {cliente}, 6000, 6000, '{Data(hoje.AddMonths(2))}', 50, '{cliente}4');");
        }

        [Fact]
        public async Task MbxRegistersTheSlipsEmailOfTheCallersCustomer()
        {
            ClienteComDuplicatas(6001, "123.456.789-09");
            Api.Sql("INSERT INTO \"OpensLigações\" (CallID, Cliente) VALUES ('call-6001', 6001);");

            var (status, body) = await Api.Get("api/MBX?callId=call-6001");
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["temDuplicatasVencidas"]);
            Assert.True((bool)Api.Json(body)["temDuplicataAVencer"]);

            // 3 = both: the overdue one and the one due within a month (not the paid one, nor the one due later).
            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6001&tipoBoleto=3", "");
            Assert.Equal(200, status);
            Assert.Equal(new[] { 60011, 60012 }, Api.Json(body)["Duplicatas"].Select(d => (int)d["Codigo"]));
            Assert.Equal("c6001@cliente.example|Seus boletos|Olá Cliente 6001, seguem os boletos.|P|MESSAGEHUB|60011,60012|6000",
                Api.Sql("SELECT Para, Assunto, Mensagem, Status, \"Usuário\", DuplicatasBoleto, Empresa FROM EmailsControle WHERE Cliente = 6001;"));
        }

        [Fact]
        public async Task MbxChoosesTheSlipsByTypeAndRefusesAnUnknownTypeOrCall()
        {
            ClienteComDuplicatas(6002, "222.333.444-05");
            Api.Sql("INSERT INTO \"OpensLigações\" (CallID, Cliente) VALUES ('call-6002', 6002);");

            var (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6002&tipoBoleto=1", "");
            Assert.Equal(200, status);
            Assert.Equal(new[] { 60021 }, Api.Json(body)["Duplicatas"].Select(d => (int)d["Codigo"]));
            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6002&tipoBoleto=2", "");
            Assert.Equal(new[] { 60022 }, Api.Json(body)["Duplicatas"].Select(d => (int)d["Codigo"]));

            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6002&tipoBoleto=4", "");
            Assert.Equal(400, status);
            Assert.Contains("Tipo do boleto inválido", body);
            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6999&tipoBoleto=3", "");
            Assert.Equal(400, status);
            Assert.Contains("Nenhum cliente encontrado para o CallID call-6999", body);
            Assert.Equal("2", Api.Sql("SELECT COUNT(*) FROM EmailsControle WHERE Cliente = 6002;"));
        }

        [Fact]
        public async Task UraFindsTheCustomerByTheDocumentsDigits()
        {
            ClienteComDuplicatas(6003, "333.444.555-06");
            Api.Sql("UPDATE ContasReceber SET Saldo = 0 WHERE CodInterno = 60031;");   // the overdue one is paid

            var (status, body) = await Api.Get("api/URA?documento=33344455506");
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["valido"]);
            Assert.False((bool)Api.Json(body)["vencidos"]);
            Assert.True((bool)Api.Json(body)["avencer"]);

            (status, body) = await Api.Get("api/URA?documento=333.444.555-06");   // only the digits match
            Assert.False((bool)Api.Json(body)["valido"]);
        }

        // ------------------------------------------------------------ J98 e-mail, J99 SMS

        [Fact]
        public async Task EmailGoesToEachAddressOfTheList()
        {
            var (status, body) = await Api.Post("api/Email", new { destinatario = "a6004@destino.example;b6004@destino.example", remetente = "avisos@empresa.example",
                assunto = "Aviso 6004", mensagem = "Sua OS foi agendada.", nomeRemetente = "Empresa" }, Api.Token("tecnico", "Service"));

            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body));
            var msg = (await Outbox("smtp")).Single(m => (string)m["assunto"] == "Aviso 6004");
            Assert.Equal("avisos@empresa.example", (string)msg["de"]);
            Assert.Equal("a6004@destino.example, b6004@destino.example", (string)msg["para"]);
            Assert.StartsWith("Sua OS foi agendada.", (string)msg["mensagem"]);

            (status, _) = await Api.Post("api/Email", new { destinatario = "c6004@destino.example", remetente = "avisos@empresa.example",
                assunto = "Aviso 6004b", mensagem = "x", nomeRemetente = "Empresa" }, Api.Token("6004", "Portal"));
            Assert.Equal(401, status);
        }

        static void ProvedorSms(string empresa) =>
            Api.Sql($@"DELETE FROM DadosEntidades WHERE CodEntidade = 104;
                       INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (104, '0001account', 'sms@empresa.example'), (104, '0001code', 'segredo'), (104, '0001empresa', '{empresa}');");

        [Fact]
        public async Task SmsGoesThroughTheConfiguredProvider()
        {
            ProvedorSms("6");
            var (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"(11)99999-6005\",\"Mensagem\":\"Técnico a caminho\"}", ("accessToken", "X-Sms-Token"));

            Assert.Equal(200, status);
            Assert.Equal("Message Sent", (string)Api.Json(body));
            var sms = (await Outbox("sms-notifica")).Single(m => (string)m["para"] == "11999996005");
            Assert.Equal("Técnico a caminho", (string)sms["mensagem"]);
            Assert.Equal("Notifica", (string)sms["de"]);
        }

        [Fact]
        public async Task SmsRefusesAWrongTokenAMissingPhoneAndAnUnsupportedProvider()
        {
            ProvedorSms("6");
            var (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"11999996006\",\"Mensagem\":\"x\"}", ("accessToken", "outro"));
            Assert.Equal(401, status);
            (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\" \",\"Mensagem\":\"x\"}", ("accessToken", "X-Sms-Token"));
            Assert.Equal(400, status);
            Assert.Equal("Informe o telefone", (string)Api.Json(body));

            ProvedorSms("1");
            (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"11999996006\",\"Mensagem\":\"x\"}", ("accessToken", "X-Sms-Token"));
            Assert.Equal(400, status);
            Assert.Equal("Integração com o provider Human não implementada", (string)Api.Json(body));
            Assert.DoesNotContain(await Outbox("sms-notifica"), m => (string)m["para"] == "11999996006");
        }

        // ------------------------------------------------------------ J114 partner OS integration ("hash" header)

        static void EmpresaParceira() =>
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia, CGC, ChaveBearerSecreJalralix) VALUES (6000, 6000, 'Empresa 6000', '12.345.678/0001-90', 'hash-6000');");

        [Fact]
        public async Task APartnerFindsTheCustomerAndOpensAnOs()
        {
            EmpresaParceira();
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF, Email, ""Endereço"", Bairro, Cep) VALUES (6114, 'Cliente 6114', 6000, 6000, '111.444.777-35', 'c6114@cliente.example', 'Rua A, 10', 'Centro', '01310-100');
                      DELETE FROM Chaves WHERE CodCliente = 6114;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6114, 1, '6114', '01'), (6114, 1, '6115', '02');
                      DELETE FROM DadosEntidades WHERE CodEntidade IN (16, 51);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (16, '6100', NULL), (51, '6200', 6000);");
            var hash = ("hash", "hash-6000");

            var (status, body) = await Enviar(HttpMethod.Get, "api/CriarOsIntegracao/permite-abrir-os?documento=11144477735", null, hash);
            Assert.Equal(200, status);
            var cliente = Api.Json(body)["items"].Single();
            Assert.Equal(6114, (int)cliente["CodCliente"]);
            Assert.Equal("Rua A, 10 - Centro - 01310-100", (string)cliente["Endereco"]);
            Assert.Equal(new[] { "6114", "6115" }, cliente["DadosMonitoramento"].Select(d => (string)d["ChaveMonitoramento"]));

            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os",
                "{\"CodCliente\":6114,\"CodEmpresa\":6000,\"Tipo\":\"M\",\"Prioridade\":\"A\",\"Observacoes\":\" Central sem sinal \"}", hash);
            Assert.Equal(201, status);
            Assert.Equal(6201, (int)Api.Json(body)["numeroOrdem"]);
            Assert.Equal(6101, (int)Api.Json(body)["planilha"]);
            Assert.Equal("6201|6000|A|M|A|Central sem sinal|INTEGRACAO", Api.Sql("SELECT Ordem, Empresa, Status, Tipo, Prioridade, \"Observações\", \"Usuário\" FROM OSs WHERE \"Planílha\" = 6101 AND Cliente = 6114;"));
            Assert.Equal("6101|6201", Api.Sql("SELECT (SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 16), (SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 51 AND Unidade = 6000);"));

            (status, body) = await Enviar(HttpMethod.Get, "api/CriarOsIntegracao/obter-ordens-servico?codCliente=6114&codEmpresa=6000", null, hash);
            Assert.Equal(6201, (int)Api.Json(body)["items"].Single()["Ordem"]);
            (status, body) = await Enviar(HttpMethod.Get, "api/CriarOsIntegracao/detalhar-ordem-servico?planilha=6101", null, hash);
            Assert.Equal(200, status);
            Assert.Equal("Cliente 6114", (string)Api.Json(body)["data"]["Cliente"]["Nome"]);
        }

        [Fact]
        public async Task AnOsIsRefusedForABadHashAnotherCompanysCustomerADebtorOrASecondPickup()
        {
            EmpresaParceira();
            Api.Sql(@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, LibValorMinimo) VALUES (6000, 'Unidade 6000', 100);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6116, 'Cliente 6116', 6000, 6000), (6117, 'Cliente 6117', 6000, 6999);
                      DELETE FROM DadosEntidades WHERE CodEntidade IN (16, 51, 173, 312);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (16, '6300', NULL, NULL), (51, '6400', NULL, 6000), (173, '1', '5', NULL), (312, '1', NULL, 6000);
                      DELETE FROM OSs WHERE Cliente = 6116;
                      INSERT INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, Status, Tipo) VALUES (6116, 6116, 6116, 6000, 6116, 'A', 'R');
                      DELETE FROM ContasReceber WHERE Cliente = 6116;");
            string os(int cliente, string tipo) => $"{{\"CodCliente\":{cliente},\"CodEmpresa\":6000,\"Tipo\":\"{tipo}\"}}";

            var (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "M"), ("hash", "outro"));
            Assert.Equal(400, status);
            Assert.Equal("O hash informado é inválido.", (string)Api.Json(body)["message"]);
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6117, "M"), ("hash", "hash-6000"));
            Assert.Equal(400, status);
            Assert.Equal("Cliente não encontrado.", (string)Api.Json(body)["message"]);
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "R"), ("hash", "hash-6000"));
            Assert.Equal("Já existe uma OS de Retirada aberta para este cliente.", (string)Api.Json(body)["message"]);
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "X"), ("hash", "hash-6000"));
            Assert.Equal(400, status);
            Assert.Equal("Tipo de OS inválido.", (string)Api.Json(body)["message"]);

            // Debt: what is overdue beyond the 5 days' tolerance (150), above the unit's minimum (100); not what is within them.
            Api.Sql($@"INSERT INTO ContasReceber (CodInterno, Cliente, Vencimento, Saldo) VALUES (61161, 6116, '{Data(DateTime.Today.AddDays(-6))}', 150), (61162, 6116, '{Data(DateTime.Today.AddDays(-3))}', 900);");
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "M"), ("hash", "hash-6000"));
            Assert.Equal(400, status);
            Assert.StartsWith("Cliente inadimplente: débito total 150", (string)Api.Json(body)["message"]);
            Assert.Equal("1", Api.Sql("SELECT COUNT(*) FROM OSs WHERE Cliente = 6116;"));
            Assert.Equal("6300", Api.Sql("SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 16;"));
        }

        // ------------------------------------------------------------ J115 Evbetor OS integration (token EvbetorToken)

        /// <summary>The partner's token: the appSetting EvbetorToken of the run's www/Web.config (start.sh makes it).</summary>
        static (string, string) Evbetor() => ("Authorization", "Bearer " + XDocument.Load(Path.Combine(Api.RunDir, "www/Web.config")).Descendants("add")
            .First(e => (string)e.Attribute("key") == "EvbetorToken").Attribute("value").Value);

        static void OsEvbetor(int os)
        {
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia, CGC) VALUES (6000, 6000, 'Empresa 6000', '12.345.678/0001-90');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, ""Endereço"", NumCasa, Bairro, Cidade, Estado, Cep, Celular) VALUES ({os}, 'Cliente {os}', 6000, 6000, 'Rua A', '10', 'Centro', 'São Paulo', 'SP', '01310-100', '11988887777');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo) VALUES (6199, 'Técnico 6199', 'Z');
                       INSERT OR REPLACE INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, Status, Tipo, Solicitante, ""Observações"", DataEntrega, ""TotalServiços"")
                         VALUES ({os}, {os}, {os}, 6000, {os}, 'A', 'M', 'Joana', 'Trocar sensor. ', '2026-12-20 10:00:00.000', 150);
                       DELETE FROM ""OSServiços"" WHERE ""Planílha"" = {os};
                       INSERT INTO ""OSServiços"" (""Planílha"", ""CodServiço"", ""Descrição"") VALUES ({os}, 11, 'Manutenção');");
        }

        [Fact]
        public async Task EvbetorOpensTheOsOnThePlatformAndClosesItHere()
        {
            OsEvbetor(6150);

            var (status, body) = await Enviar(HttpMethod.Get, "evbetor/os/CreateIdOs?codOs=6150", null, Evbetor());
            Assert.Equal(200, status);
            string id = (string)Api.Json(body)["data"];
            Assert.Equal(id, Api.Sql("SELECT EvbetorPK FROM OSs WHERE CodInterno = 6150;"));
            var ordem = (await Estado("evbetor"))[id];
            Assert.Equal("6150", (string)ordem["externalId"]);
            Assert.Equal("12.345.678/0001-90", (string)ordem["ownerCnpj"]);
            Assert.Equal("Trocar sensor. 11 - Manutenção", (string)ordem["description"]);
            Assert.Equal("Joana", (string)ordem["contact"]["Contato"]);

            (status, body) = await Enviar(HttpMethod.Post, "evbetor/os/CloseOS", $"{{\"idOS\":\"{id}\",\"tecnico\":6199,\"dataFechamento\":\"2026-12-13T00:00:00\",\"horaFechamento\":\"2026-12-13T15:30:00\",\"observacao\":\"Sensor trocado\"}}", Evbetor());
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["response"]);
            Assert.Equal($"1|Sensor trocado ({id})", Api.Sql("SELECT MobileEncerrada, \"ObservaçõesFechamento\" FROM OSs WHERE CodInterno = 6150;"));
            Assert.Equal("6199|1899-12-30 15:30:00.000|Sensor trocado", Api.Sql("SELECT \"Técnico\", HoraFinal, \"Observações\" FROM OSAtendimentos WHERE \"Planílha\" = 6150;"));
        }

        [Fact]
        public async Task EvbetorRefusesAnotherTokenAClosedOsAndABadUpdate()
        {
            OsEvbetor(6151);
            Api.Sql("UPDATE OSs SET EvbetorPK = 'ev-6151' WHERE CodInterno = 6151;");

            var (status, _) = await Enviar(HttpMethod.Get, "evbetor/os/CreateIdOs?codOs=6151", null, ("Authorization", "Bearer outro"));
            Assert.Equal(401, status);
            Assert.Equal("ev-6151", Api.Sql("SELECT EvbetorPK FROM OSs WHERE CodInterno = 6151;"));

            var (_, body) = await Enviar(HttpMethod.Post, "evbetor/os/UpdateOSEvbetor?idOS=ev-6151&codTecnico=6151", "", Evbetor());
            Assert.Equal("O Técnico informado não foi localizado ou o usuário não possui perfil de técnico", (string)Api.Json(body)["data"]);
            (_, body) = await Enviar(HttpMethod.Post, "evbetor/os/UpdateOSEvbetor?idOS=ev-6151&codTecnico=6199", "", Evbetor());
            Assert.True((bool)Api.Json(body)["response"]);
            Assert.StartsWith("6199|<EVBETOR ", Api.Sql("SELECT \"Técnico\", ObservacoesInternas FROM OSs WHERE CodInterno = 6151;"));

            Api.Sql("UPDATE OSs SET MobileEncerrada = 1 WHERE CodInterno = 6151;");
            (status, body) = await Enviar(HttpMethod.Post, "evbetor/os/CloseOS", "{\"idOS\":\"ev-6151\",\"tecnico\":6199,\"dataFechamento\":\"2026-12-13T00:00:00\",\"horaFechamento\":\"2026-12-13T15:30:00\"}", Evbetor());
            Assert.Equal(500, status);
            Assert.Contains("A OS já está fechada", body);
            Assert.Equal("0", Api.Sql("SELECT COUNT(*) FROM OSAtendimentos WHERE \"Planílha\" = 6151;"));
        }
    }
}
