/*
 * Exercises the running web API over HTTP and checks its integrations: receivables slips chosen by
 * a caller's call id or a document number, e-mail and SMS, several alarm-monitoring back ends,
 * documents reached by an encrypted link hash, and OS creation and closing by partners. Each test
 * seeds rows with Api.Sql, in the main database or, when Sigma is passed as second argument, in
 * the monitoring database file. Some tests also post records to the local stub server on port
 * 8089. The test then calls an endpoint through Api or Enviar and asserts on the status, the JSON
 * body, the rows left behind, or the stub's outbox and state. The stub keeps its data across runs,
 * so tests count an outbox before acting, tag their data with random suffixes or ids, and add
 * platform records only when absent. Most seeding helpers delete and reinsert their own keyed
 * rows, so a test can run again against the same databases.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>Integrations: documents and messaging, the alarm monitoring platforms (Sigma Desk's
    /// database, Sigma Cloud, Remoty, Moni, SoWill, Sentinela) and the partners' OS integrations. Keys 6000-6999.</summary>
    public class IntegracoesTests
    {
        /// <summary>
        /// Formats a timestamp with milliseconds, the text form every seeded SQL date here goes
        /// through, in both databases and in the stub's records; a time of 15:30 today ends in
        /// '15:30:00.000'.
        /// </summary>
        static string Data(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff");

        /// <summary>The messages of a stand-in's outbox (shared by every run: pass the count taken before to see only the new ones).</summary>
        static async Task<List<JToken>> Outbox(string servico, int desde = 0) =>
            JArray.Parse(await new HttpClient().GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico)).Skip(desde).ToList();

        /// <summary>
        /// Reads all the state the stub server holds for one service as a JSON tree; tests index it
        /// by collection name (accounts, activities, equipments, usuarios...) to see what an
        /// endpoint wrote to the platform.
        /// </summary>
        static async Task<JToken> Estado(string servico) =>
            JToken.Parse(await new HttpClient().GetStringAsync("http://127.0.0.1:8089/_stubs/estado/" + servico));

        /// <summary>
        /// Sends a request with headers Api's own helpers don't set (accessToken, hash,
        /// Authorization) and returns the numeric status with the body text, whatever the status
        /// is, so refusals can be asserted like successes.
        /// </summary>
        static Task<(int Status, string Body)> Enviar(HttpMethod metodo, string caminho, string json = null, params (string Nome, string Valor)[] cabecalhos)
        {
            // The path is relative, resolved against the base address of Api.Http.
            var req = new HttpRequestMessage(metodo, caminho);
            // A null json leaves the request without content, which the GET calls rely on; an
            // empty string would still send an empty JSON body.
            if (json != null) req.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // TryAddWithoutValidation passes each header as written, without the format checks
            // HttpClient applies to known header names such as Authorization.
            foreach (var (nome, valor) in cabecalhos) req.Headers.TryAddWithoutValidation(nome, valor);
            // The continuation waits for the body and pairs it with the status, so awaiting the
            // returned task gives both once the whole response has arrived.
            return Api.Http.SendAsync(req).ContinueWith(t => ((int)t.Result.StatusCode, t.Result.Content.ReadAsStringAsync().Result));
        }

        // ------------------------------------------------------------ MBX, URA: the customer's open receivables

        static void ClienteComDuplicatas(int cliente, string documento)
        {
            // Dates are counted from today, so the split into overdue, due soon and due later
            // holds on any day the test runs.
            var hoje = DateTime.Today;
            // Each receivable's code is the customer number with a digit appended, so customer
            // 6001 gets 60011 to 60014. 60011 is 10 days overdue with 100 open, and 60012 falls
            // due in 5 days with 80. 60013 is due in 5 days but has a balance of 0, and 60014 is
            // due in two months with 50. Deleting the customer's receivables and e-mail records
            // first makes every run start from these four and no e-mails; the unit's title and
            // body with [Cli.nome] are what the MBX e-mail uses.
            Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, TituloEmailMBX, CorpoEmailMBX) VALUES (6000, 'Unidade 6000', 'Seus boletos', 'Olá [Cli.nome], seguem os boletos.');
                       INSERT OR REPLACE INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (6000, 'Boleto', '341');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, Email, Fone1, CGCCPF) VALUES ({cliente}, 'Cliente {cliente}', 6000, 6000, 'c{cliente}@cliente.example', '1133334444', '{documento}');
                       DELETE FROM ContasReceber WHERE Cliente = {cliente};
                       DELETE FROM EmailsControle WHERE Cliente = {cliente};
                       INSERT INTO ContasReceber (CodInterno, Cliente, Empresa, FormaPagamento, Vencimento, Saldo, NossoNumero) VALUES
                         ({cliente}1, {cliente}, 6000, 6000, '{Data(hoje.AddDays(-10))}', 100, '{cliente}1'),
                         ({cliente}2, {cliente}, 6000, 6000, '{Data(hoje.AddDays(5))}', 80, '{cliente}2'),
                         ({cliente}3, {cliente}, 6000, 6000, '{Data(hoje.AddDays(5))}', 0, '{cliente}3'),
                         ({cliente}4, {cliente}, 6000, 6000, '{Data(hoje.AddMonths(2))}', 50, '{cliente}4');");
        }

        /// <summary>
        /// The OpensLigações row ties the call id to the customer. GET reports that both overdue
        /// and upcoming slips exist, and POST with type 3 stores one pending e-mail for them.
        /// </summary>
        [Fact]
        public async Task MbxRegistersTheSlipsEmailOfTheCallersCustomer()
        {
            ClienteComDuplicatas(6001, "123.456.789-09");
            Api.Sql("INSERT INTO \"OpensLigações\" (CallID, Cliente) VALUES ('call-6001', 6001);");

            // The GET only reports what exists and writes nothing.
            var (status, body) = await Api.Get("api/MBX?callId=call-6001");
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["temDuplicatasVencidas"]);
            Assert.True((bool)Api.Json(body)["temDuplicataAVencer"]);

            // 3 = both: the overdue one and the one due within a month (not the paid one, nor the one due later).
            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6001&tipoBoleto=3", "");
            // The paid 60013 and the later 60014 stay out of the chosen slips.
            Assert.Equal(200, status);
            Assert.Equal(new[] { 60011, 60012 }, Api.Json(body)["Duplicatas"].Select(d => (int)d["Codigo"]));
            // The expected text lists the columns in order, separated by '|': recipient, subject,
            // the body with the placeholder replaced by the customer's name, status P, user
            // MESSAGEHUB, the two slip codes and company 6000.
            Assert.Equal("c6001@cliente.example|Seus boletos|Olá Cliente 6001, seguem os boletos.|P|MESSAGEHUB|60011,60012|6000",
                Api.Sql("SELECT Para, Assunto, Mensagem, Status, \"Usuário\", DuplicatasBoleto, Empresa FROM EmailsControle WHERE Cliente = 6001;"));
        }

        /// <summary>
        /// Type 1 picks only the overdue slip and type 2 only the one due within the month; type 4
        /// and an unknown call id are answered with 400 and a message.
        /// </summary>
        [Fact]
        public async Task MbxChoosesTheSlipsByTypeAndRefusesAnUnknownTypeOrCall()
        {
            ClienteComDuplicatas(6002, "222.333.444-05");
            Api.Sql("INSERT INTO \"OpensLigações\" (CallID, Cliente) VALUES ('call-6002', 6002);");

            // Each accepted POST stores its own e-mail record, which the count at the end depends
            // on.
            var (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6002&tipoBoleto=1", "");
            Assert.Equal(200, status);
            Assert.Equal(new[] { 60021 }, Api.Json(body)["Duplicatas"].Select(d => (int)d["Codigo"]));
            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6002&tipoBoleto=2", "");
            Assert.Equal(new[] { 60022 }, Api.Json(body)["Duplicatas"].Select(d => (int)d["Codigo"]));

            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6002&tipoBoleto=4", "");
            // A type outside 1 to 3 is refused before any customer lookup matters.
            Assert.Equal(400, status);
            Assert.Contains("Tipo do boleto inválido", body);
            (status, body) = await Api.Send(HttpMethod.Post, "api/MBX?callId=call-6999&tipoBoleto=3", "");
            // call-6999 has no OpensLigações row, and the message names the call id that failed.
            Assert.Equal(400, status);
            Assert.Contains("Nenhum cliente encontrado para o CallID call-6999", body);
            // Two records, one per accepted type: the refused requests wrote none.
            Assert.Equal("2", Api.Sql("SELECT COUNT(*) FROM EmailsControle WHERE Cliente = 6002;"));
        }

        /// <summary>
        /// The URA lookup takes the customer's document number and answers whether it is valid and
        /// whether overdue or upcoming slips exist.
        /// </summary>
        [Fact]
        public async Task UraFindsTheCustomerByTheDocumentsDigits()
        {
            ClienteComDuplicatas(6003, "333.444.555-06");
            Api.Sql("UPDATE ContasReceber SET Saldo = 0 WHERE CodInterno = 60031;");   // the overdue one is paid

            // The query carries bare digits, while the customer's CGCCPF is stored formatted; with
            // 60031 paid nothing is overdue, while 60032 still counts as upcoming.
            var (status, body) = await Api.Get("api/URA?documento=33344455506");
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["valido"]);
            Assert.False((bool)Api.Json(body)["vencidos"]);
            Assert.True((bool)Api.Json(body)["avencer"]);

            (status, body) = await Api.Get("api/URA?documento=333.444.555-06");   // only the digits match
            // The formatted form finds no customer, so valido is false.
            Assert.False((bool)Api.Json(body)["valido"]);
        }

        // ------------------------------------------------------------ e-mail, SMS

        [Fact]
        public async Task EmailGoesToEachAddressOfTheList()
        {
            // Counting the smtp outbox first lets Outbox skip every older message in the shared
            // list.
            int antes = (await Outbox("smtp")).Count;
            string assunto = "Aviso 6004 " + Guid.NewGuid().ToString("N")[..6];     // this run's (other runs share the outbox)
            // The Service-profile token of user tecnico is accepted for sending mail.
            var (status, body) = await Api.Post("api/Email", new { destinatario = "a6004@destino.example;b6004@destino.example", remetente = "avisos@empresa.example",
                assunto, mensagem = "Sua OS foi agendada.", nomeRemetente = "Empresa" }, Api.Token("tecnico", "Service"));

            // The body is the JSON value true on success.
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body));
            // Single on this run's subject fails if the message is missing or was sent twice.
            var msg = (await Outbox("smtp", antes)).Single(m => (string)m["assunto"] == assunto);
            Assert.Equal("avisos@empresa.example", (string)msg["de"]);
            // The semicolon-separated destinatario arrives as one message with both recipients,
            // joined by a comma and a space.
            Assert.Equal("a6004@destino.example, b6004@destino.example", (string)msg["para"]);
            // StartsWith, because the delivered body may carry more text after the message.
            Assert.StartsWith("Sua OS foi agendada.", (string)msg["mensagem"]);

            (status, _) = await Api.Post("api/Email", new { destinatario = "c6004@destino.example", remetente = "avisos@empresa.example",
                assunto = "Aviso 6004b", mensagem = "x", nomeRemetente = "Empresa" }, Api.Token("6004", "Portal"));
            // A customer's Portal token for customer 6004 is refused with 401.
            Assert.Equal(401, status);
        }

        /// <summary>
        /// Rewrites entity 104's three SMS settings: the account, the code, and the provider
        /// selector held in Descreve of code 0001empresa. Deleting first lets a test call it again
        /// to switch provider, as the refusal test does from 6 to 1.
        /// </summary>
        static void ProvedorSms(string empresa) =>
            Api.Sql($@"DELETE FROM DadosEntidades WHERE CodEntidade = 104 AND Codigo IN ('0001account', '0001code', '0001empresa');
                       INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (104, '0001account', 'sms@empresa.example'), (104, '0001code', 'segredo'), (104, '0001empresa', '{empresa}');");

        [Fact]
        public async Task SmsGoesThroughTheConfiguredProvider()
        {
            // The count taken before sending lets Outbox return only this run's SMS messages.
            int antes = (await Outbox("sms-notifica")).Count;
            ProvedorSms("6");
            string texto = "Técnico a caminho " + Guid.NewGuid().ToString("N")[..6];     // this run's (other runs share the outbox)
            // The accessToken header carries the token the endpoint accepts; the phone is sent
            // formatted with parentheses and a hyphen.
            var (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"(11)99999-6005\",\"Mensagem\":\"" + texto + "\"}", ("accessToken", "X-Sms-Token"));

            Assert.Equal(200, status);
            // The body is the JSON string 'Message Sent'.
            Assert.Equal("Message Sent", (string)Api.Json(body));
            var sms = (await Outbox("sms-notifica", antes)).Single(m => (string)m["mensagem"] == texto);
            // The phone reaches the provider as its digits only: '(11)99999-6005' becomes
            // 11999996005.
            Assert.Equal("11999996005", (string)sms["para"]);
            // With selector 6 the sender reads Notifica.
            Assert.Equal("Notifica", (string)sms["de"]);
        }

        [Fact]
        public async Task SmsRefusesAWrongTokenAMissingPhoneAndAnUnsupportedProvider()
        {
            int antes = (await Outbox("sms-notifica")).Count;
            ProvedorSms("6");
            // A wrong accessToken is refused with 401.
            var (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"11999996006\",\"Mensagem\":\"x\"}", ("accessToken", "outro"));
            Assert.Equal(401, status);
            (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\" \",\"Mensagem\":\"x\"}", ("accessToken", "X-Sms-Token"));
            // A phone of a single space counts as missing and gets 400.
            Assert.Equal(400, status);
            Assert.Equal("Informe o telefone", (string)Api.Json(body));

            // Selector 1 picks a provider the endpoint reports as not implemented, with 400.
            ProvedorSms("1");
            (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"11999996006\",\"Mensagem\":\"x\"}", ("accessToken", "X-Sms-Token"));
            Assert.Equal(400, status);
            Assert.Equal("Integração com o provider Human não implementada", (string)Api.Json(body));
            // None of the three refused calls sent an SMS to that number.
            Assert.DoesNotContain(await Outbox("sms-notifica", antes), m => (string)m["para"] == "11999996006");
        }

        // ------------------------------------------------------------ Sigma Desk (the monitoring centre's own database)

        static readonly string Sigma = Path.Combine(Api.RunDir, "www/App_Data/sigma.db");
        /// <summary>
        /// The query string shared by the Sigma writes: unit and monitoring company 6000, key 6100
        /// with partition 01, the Sigma user web and the Service user tec6000, whose e-mail becomes
        /// the sender of change notices. Notice subjects end with key-partition/company: 'Central
        /// 6100-01/6000'.
        /// </summary>
        const string Central = "unidade=6000&empresaSigma=6000&chave=6100&particao=01&usuario=web&usuarioService=tec6000";

        /// <summary>Unit 6000 reaches the Sigma Desk database (ConexãoSigma IDSigma 6000 -> App_Data/sigma.db) and
        /// mails the panel's changes to its address; panel 6100 (account 6100-01) is there.</summary>
        static void SigmaDesk()
        {
            // These rows live in the main database. They hold unit 6000's connection to the
            // App_Data file and the unit's notice address. TempoBloqueioCentralSigma is 3, later
            // seen as NU_TEMPO_MANUTENCAO '03:00'. User tec6000 leads to employee 6060, whose
            // CodigoSigma 6060 and IdColaboradorSigma 6050 become the collaborator and the
            // operator recorded when the panel is blocked.
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE Unidade = 6000;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""Usuário"", Senha) VALUES (6000, 6000, 0, 'App_Data/sigma.db', 'sigma', 'sa', 'senha');
                      INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, ""OSMobileEmailAlteraçãoCentral"", TempoBloqueioCentralSigma) VALUES (6000, 'Unidade 6000', 'central6000@empresa.example', 3);
                      INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", Email, ""Funcionário"") VALUES (6000, 'tec6000', 'tec6000@empresa.example', 6060);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, CodigoSigma, IdColaboradorSigma) VALUES (6060, 'Técnico 6060', 6060, 6050);");
            // These go to the Sigma file. Panel 6100/01 of company 6000 is out of maintenance and
            // has model 6001. The file also holds two functions, one active and one inactive
            // product, two panel models, operator 6050 and collaborator 6060. INSERT OR REPLACE
            // lets every test call this again.
            Api.Sql(@"INSERT OR REPLACE INTO dbCENTRAL (CD_CLIENTE, ID_CENTRAL, PARTICAO, ID_EMPRESA, RAZAO, OBSERVACAO, ID_MODELO, FONE1, Manutencao) VALUES (6100, '6100', '01', 6000, 'Central 6100', 'Cachorro bravo', 6001, '1130000000', 0);
                      INSERT OR REPLACE INTO Funcao (CD_FUNCAO, NM_FUNCAO) VALUES (6001, 'Proprietário'), (6002, 'Vizinho');
                      INSERT OR REPLACE INTO Produto (CD_PRODUTO, DS_PRODUTO, FG_ATIVO) VALUES (6001, 'Sensor IVP', 1), (6002, 'Sensor antigo', 0);
                      INSERT OR REPLACE INTO MODELO_CENTRAL VALUES (6001, 'Paradox 6001'), (6002, 'JFL 6002');
                      INSERT OR REPLACE INTO USUARIO VALUES (6050, 'Operador 6050');
                      INSERT OR REPLACE INTO COLABORADOR VALUES (6060, 'Técnico 6060');", Sigma);
        }

        [Fact]
        public async Task SigmaDeskAccessUsersAndContactsAreSavedLoggedAndMailed()
        {
            // The count is taken before any change, so every notice sent by this test is seen.
            int antes = (await Outbox("smtp")).Count;
            SigmaDesk();
            // Clearing the panel's access users and contacts and both whole log tables lets each
            // log query below expect a single row.
            Api.Sql("DELETE FROM dbAcesso WHERE CD_CLIENTE = 6100; DELETE FROM dbProvidencia WHERE CD_CLIENTE = 6100; DELETE FROM dbAcesso_Log; DELETE FROM dbProvidencia_Log;", Sigma);
            // The Service token of tec6000 matches usuarioService in Central, so tec6000 sends the
            // notices.
            string token = Api.Token("tec6000", "Service");

            // cdAcesso 0 creates an access user; the reply lists the panel's users, with the
            // function name looked up from Funcao 6001.
            var (status, body) = await Api.Post("api/AcessoSigma?" + Central, new { cdAcesso = 0, cdCliente = 6100, idAcesso = 7, idFuncao = 6001, nome = "JOÃO", fone = "11999990000", obs = "dono" }, token);
            Assert.Equal(200, status);
            var acesso = Api.Json(body).Single();
            Assert.Equal("Proprietário", (string)acesso["descFuncao"]);
            (status, body) = await Api.Post("api/AcessoSigma?" + Central, new { cdAcesso = (int)acesso["cdAcesso"], cdCliente = 6100, idAcesso = 8, idFuncao = 6001, nome = "JOÃO SILVA", fone = "11999990001" }, token);
            // Posting again with the returned cdAcesso updates that user, here its id from 7 to 8
            // and its name.
            Assert.Equal(8, (int)Api.Json(body).Single()["idAcesso"]);
            // The log keeps the values from before the update (7, JOÃO) with Log_Operation 1.
            Assert.Equal("7|JOÃO|1", Api.Sql($"SELECT l.ID_ACESSO, l.NOME, g.Log_Operation FROM dbAcesso_Log l JOIN Log g ON g.ID = l.Log_ID WHERE l.CD_ACESSO = {(int)acesso["cdAcesso"]};", Sigma));
            // An access user with a non-numeric id (the panel's own) is listed with id 0, first.
            Api.Sql("INSERT INTO dbAcesso (CD_CLIENTE, ID_ACESSO, ID_FUNCAO, NOME) VALUES (6100, 'M', 6001, 'MESTRE');", Sigma);
            (status, body) = await Api.Get("api/AcessoSigma?unidade=6000&idCentral=6100&empresaSigma=6000", token);
            // The 'M' row is listed as 0 and so comes ahead of 8.
            Assert.Equal("0|MESTRE,8|JOÃO SILVA", string.Join(",", Api.Json(body).Select(a => $"{a["idAcesso"]}|{a["nome"]}")));

            (status, body) = await Api.Post("api/ContatoSigma?" + Central, new { cdProvidencia = 0, cdCliente = 6100, idFuncao = 6002, nome = "Maria", fone1 = "1133330000", violacao = true, prioridade = 2 }, token);
            // cdProvidencia 0 creates a contact; its code is kept for the listing and the removal.
            var contato = Api.Json(body).Single();
            (status, body) = await Api.Get("api/ContatoSigma?unidade=6000&chave=6100&particao=01&empresaSigma=6000", token);
            // The listing resolves function 6002 to Vizinho and echoes the violacao flag.
            Assert.Equal("Maria|Vizinho|True", Api.Json(body).Select(c => $"{c["nome"]}|{c["descFuncao"]}|{c["violacao"]}").Single());
            (status, body) = await Api.Send(HttpMethod.Delete, "api/ContatoSigma?" + Central, Newtonsoft.Json.JsonConvert.SerializeObject(new { cdProvidencia = (int)contato["cdProvidencia"], cdCliente = 6100, nome = "Maria" }), token);
            // Removing the panel's only contact returns the now empty contact list.
            Assert.Empty(Api.Json(body));
            // A removal is logged with Log_Operation 2 and the contact's name.
            Assert.Equal("Maria|2", Api.Sql($"SELECT l.NOME, g.Log_Operation FROM dbProvidencia_Log l JOIN Log g ON g.ID = l.Log_ID WHERE l.CD_PROVIDENCIA = {(int)contato["cdProvidencia"]};", Sigma));

            // Only notices about this panel are kept, by subject suffix, so other tests' mail in
            // the shared outbox doesn't count.
            var mails = (await Outbox("smtp", antes)).Where(m => ((string)m["assunto"]).EndsWith("Central 6100-01/6000")).ToList();
            // The access-user notice goes to the unit's notice address, sent from the technician's
            // e-mail.
            Assert.Contains(mails, m => (string)m["assunto"] == "Alteração no acesso da Central 6100-01/6000" && (string)m["para"] == "central6000@empresa.example" && (string)m["de"] == "tec6000@empresa.example");
            Assert.Contains(mails, m => (string)m["assunto"] == "Remoção do contato da Central 6100-01/6000");
        }

        [Fact]
        public async Task SigmaDeskZonesSortByNumberAndShowOnlyActiveProducts()
        {
            int antes = (await Outbox("smtp")).Count;
            SigmaDesk();
            // Clearing the panel's zones makes the returned list exactly the two zones posted
            // here.
            Api.Sql("DELETE FROM dbEvento WHERE CD_CLIENTE = 6100;", Sigma);
            string token = Api.Token("tec6000", "Service");

            // The product list offers active products only: 6001, but not 6002 with FG_ATIVO 0.
            var (_, body) = await Api.Get("api/SetorSigma?unidade=6000&empresaSigma=6000", token);
            Assert.Contains(Api.Json(body), p => (int)p["cdProduto"] == 6001);
            Assert.DoesNotContain(Api.Json(body), p => (int)p["cdProduto"] == 6002);

            // A zone with the inactive product 6002 is still saved.
            await Api.Post("api/SetorSigma?" + Central, new { cdEvento = 0, cdCliente = 6100, idEvento = "10", cdProduto = 6002, descricao = "Cozinha" }, token);
            var (status, corpo) = await Api.Post("api/SetorSigma?" + Central, new { cdEvento = 0, cdCliente = 6100, idEvento = "3", cdProduto = 6001, descricao = "Sala", obs = "janela" }, token);
            Assert.Equal(200, status);
            var zonas = Api.Json(corpo);
            // Zones come back in numeric order, '3' before '10', where a text sort would put '10'
            // first.
            Assert.Equal(new[] { "3", "10" }, zonas.Select(z => (string)z["idEvento"]));
            // The zone on the inactive product shows an empty product description rather than
            // 'Sensor antigo'.
            Assert.Equal(new[] { "Sensor IVP", "" }, zonas.Select(z => (string)z["descProduto"]));
            // The zoning notice names each saved zone as number and description, such as 'Zona: 3
            // - Sala'.
            Assert.Contains(await Outbox("smtp", antes), m => (string)m["assunto"] == "Alteração no zoneamento da Central 6100-01/6000" && ((string)m["mensagem"]).Contains("Zona: 3 - Sala"));
        }

        [Fact]
        public async Task SigmaDeskBlocksThePanelListsItsEventsAndUnblocksIt()
        {
            SigmaDesk();
            // The panel's maintenance row is cleared and two alarm events are seeded, one received
            // now and one a day earlier; the event POST lists only the first.
            Api.Sql($@"DELETE FROM DBTECNICOMANUT WHERE CD_CLIENTE = 6100;
                       INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6100; DELETE FROM HISTORICO_ARME WHERE CD_CLIENTE = 6100;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES
                         (6100, 'E130', '3', 6001, '{Data(DateTime.Now)}'), (6100, 'E130', '4', 6001, '{Data(DateTime.Now.AddDays(-1))}');", Sigma);
            string token = Api.Token("tec6000", "Service");

            // GET with key, partition and technician blocks the panel. The reply carries the
            // panel's code and observation, Manutencao becomes 1, and a DBTECNICOMANUT row records
            // the technician.
            var (status, body) = await Api.Get("api/Sigma?unidade=6000&chave=6100&particao=01&empresaSigma=6000&usuario=tec6000", token);
            Assert.Equal(200, status);
            Assert.Equal(6100, (int)Api.Json(body)["codCentral"]);
            Assert.Equal("Cachorro bravo", (string)Api.Json(body)["obs"]);
            Assert.Equal("1", Api.Sql("SELECT Manutencao FROM dbCENTRAL WHERE CD_CLIENTE = 6100;", Sigma));
            // the technician's Sigma operator and collaborator; the unit's 3 hours
            Assert.Equal("6050|6060|1|03:00", Api.Sql("SELECT ID_OPERADOR, CD_COLABORADOR, ATIVADO, NU_TEMPO_MANUTENCAO FROM DBTECNICOMANUT WHERE CD_CLIENTE = 6100;", Sigma));

            (status, body) = await Api.Post("api/Sigma?unidade=6000&empresaSigma=6000", new[] { new { codCentral = 6100 } }, token);
            // Only the event received now is listed; the day-old one is left out.
            Assert.Equal("E130|3|Disparo de alarme", Api.Json(body).Select(e => $"{e["evento"]}|{e["aux"]}|{e["descricao"]}").Single());

            (status, body) = await Api.Send(HttpMethod.Put, "api/Sigma?unidade=6000&empresaSigma=6000", "[{\"codCentral\":6100}]", token);
            // PUT with the same panel code unblocks it and answers true.
            Assert.True((bool)Api.Json(body));
            // Manutencao and the maintenance row's ATIVADO flag are both back to 0.
            Assert.Equal("0|0", Api.Sql("SELECT Manutencao, (SELECT ATIVADO FROM DBTECNICOMANUT WHERE CD_CLIENTE = 6100) FROM dbCENTRAL WHERE CD_CLIENTE = 6100;", Sigma));

            (status, body) = await Api.Get("api/Sigma?unidade=6000&chave=6199&particao=01&empresaSigma=6000&usuario=tec6000", token);
            // An unknown key, 6199, is answered with 500 and 'Central não encontrada'.
            Assert.Equal(500, status);
            Assert.Contains("Central não encontrada", body);
        }

        [Fact]
        public async Task SigmaDeskInstallationDataIsReadAndSaved()
        {
            int antes = (await Outbox("smtp")).Count;
            SigmaDesk();
            // The MASTER and PAINEL access rows supply the master and panel passwords of the
            // installation data.
            Api.Sql("DELETE FROM dbAcesso WHERE CD_CLIENTE = 6100; INSERT INTO dbAcesso (CD_CLIENTE, NOME, SENHA) VALUES (6100, 'MASTER', '1234'), (6100, 'PAINEL', '5678');", Sigma);
            // Service customer 6101's SigmaLocalizaPainel supplies localizacaoPainel, since the
            // request names clienteService=6101.
            Api.Sql("INSERT OR REPLACE INTO Clientes (CodCliente, Nome, SigmaLocalizaPainel) VALUES (6101, 'Cliente 6101', 'Garagem');");
            string token = Api.Token("tec6000", "Service");

            var (_, body) = await Api.Get("api/Sigma?unidade=6000&empresaSigma=6000", token);
            // Without idCentral the endpoint lists the panel models sorted by name; the filter
            // keeps the two seeded ones, JFL before Paradox.
            Assert.Equal(new[] { "JFL 6002", "Paradox 6001" }, Api.Json(body).Select(m => (string)m["modeloCentral"]).Where(m => m.EndsWith(" 6001") || m.EndsWith(" 6002")));
            (_, body) = await Api.Get("api/Sigma?idCentral=6100&unidade=6000&empresaSigma=6000&clienteService=6101", token);
            var dados = Api.Json(body);
            // The values come from the panel (model, phone), from customer 6101 (location) and
            // from the two access rows (passwords).
            Assert.Equal("Paradox 6001|1130000000|Garagem|1234|5678", string.Join("|", new[] { "modeloCentral", "fone1", "localizacaoPainel", "senhaMaster", "senhaPainel" }.Select(k => (string)dados[k])));

            // update=true saves the installation data. The phones are kept as digits only, so '11
            // 3000 1111' becomes 1130001111, and the model changes to 6002. The location goes both
            // to dbCENTRAL and to customer 6101 in the main database.
            var (status, corpo) = await Api.Post("api/Sigma?" + Central + "&update=true&clienteService=6101", new { cdCliente = "6100", fone1 = "11 3000 1111", fone2 = "", fonePainel = "11 4000 2222",
                pergunta = "Cor?", resposta = "Azul", senhaCoacao = "9999", referencia = "Perto da praça", codigoModeloCentral = 6002, modeloCentral = "JFL 6002", razao = "Central 6100", localizacaoPainel = "Cozinha" }, token);
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(corpo));
            Assert.Equal("1130001111|1140002222|6002|Cozinha|Azul", Api.Sql("SELECT FONE1, FONEPAINEL, ID_MODELO, TX_LOCALIZACAO_PAINEL, RESPOSTA FROM dbCENTRAL WHERE CD_CLIENTE = 6100;", Sigma));
            Assert.Equal("Cozinha", Api.Sql("SELECT SigmaLocalizaPainel FROM Clientes WHERE CodCliente = 6101;"));
            // Saving installation data mails its own notice about the panel.
            Assert.Contains(await Outbox("smtp", antes), m => (string)m["assunto"] == "Alteração nos dados da instalação da Central 6100-01/6000");
        }

        /// <summary>The text of a PDF that the program made (the app serves its report folder), from its content streams.</summary>
        static async Task<string> TextoPdf(string arquivo)
        {
            // The report is fetched from the TempRelatorios folder the running app serves.
            byte[] pdf = await Api.Http.GetByteArrayAsync("TempRelatorios/" + arquivo);
            // Latin1 maps each byte to one char, so a position in bruto is the same offset in the
            // byte array, which the MemoryStream slice below relies on.
            string bruto = Encoding.Latin1.GetString(pdf), texto = "";
            // A file that isn't a PDF fails here instead of yielding empty text.
            Assert.StartsWith("%PDF", bruto);
            // A stream's data start after the dictionary's closing '>>', the stream keyword and a
            // CRLF or LF line break.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(bruto, @">>\s*stream\r?\n"))
            {
                // The data run up to the next 'endstream'.
                int inicio = m.Index + m.Length, fim = bruto.IndexOf("endstream", inicio);
                try
                {
                    // Each stream is read as zlib data; ZLibStream checks the zlib header, so a
                    // stream in another form throws InvalidDataException and is skipped.
                    using var z = new System.IO.Compression.ZLibStream(new MemoryStream(pdf, inicio, fim - inicio), System.IO.Compression.CompressionMode.Decompress);
                    using var r = new StreamReader(z, Encoding.Latin1);
                    texto += r.ReadToEnd();
                }
                catch (InvalidDataException) { }
            }
            // The text is the decoded content operators run together, so printed strings appear in
            // PDF string syntax such as '(Disparo de alarme)'.
            return texto;
        }

        [Fact]
        public async Task ThePortalListsTheCustomersSigmaEventsOfThePeriodAndPrintsThem()
        {
            SigmaDesk();
            // Customer 6102 of company 6000 holds key 6100 partition 01 in monitoring company
            // 6000; clearing EventosSigmaOcultaPortal leaves every event type visible.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (6000, 6000);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6102, 'Cliente 6102', 6000, 6000);
                      DELETE FROM Chaves WHERE CodCliente = 6102;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6102, 6000, '6100', '01');
                      DELETE FROM EventosSigmaOcultaPortal;");
            var hoje = DateTime.Today;
            // Events in two history tables: an alarm at 18:00 today, another three days ago, and
            // an arming at 08:00 yesterday.
            Api.Sql($@"INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme'), (6002, 'Arme pelo usuário');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6100; DELETE FROM HISTORICO_ARME WHERE CD_CLIENTE = 6100;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES
                         (6100, 'E130', '3', 6001, '{Data(hoje.AddHours(18))}'), (6100, 'E130', '4', 6001, '{Data(hoje.AddDays(-3))}');
                       INSERT INTO HISTORICO_ARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6100, 'R401', '1', 6002, '{Data(hoje.AddDays(-1).AddHours(8))}');", Sigma);
            // The Portal token of customer 6102 is the one the event listing checks against
            // cliente=6102.
            string token = Api.Token("6102", "Portal");
            // The dates are sent as bare days, with no time part.
            static string dia(DateTime d) => d.ToString("yyyy-MM-dd");

            // The period runs through the whole of its last day.
            var (status, body) = await Api.Get($"api/EventosSigma?empresa=6000&cliente=6102&dataIni={dia(hoje.AddDays(-1))}&dataFinal={dia(hoje)}&filtro=rbTodos&idSigma=6000", token);
            // With yesterday and today as the period, the three-day-old alarm is out.
            Assert.Equal(200, status);
            var eventos = Api.Json(body);
            // The arming and today's 18:00 alarm, oldest first, though the period's end is given
            // as a date alone.
            Assert.Equal(new[] { "R401|1|Arme pelo usuário", "E130|3|Disparo de alarme" }, eventos.Select(e => $"{e["evento"]}|{e["aux"]}|{e["descricao"]}"));

            (status, body) = await Api.Post("api/EventosSigma", eventos, token);
            // Posting the listed events back builds a PDF report, and the reply is its file name.
            Assert.Equal(200, status);
            string pdf = await TextoPdf((string)Api.Json(body));
            // The report's title is one of its printed strings.
            Assert.Contains("(Eventos Alarmes do Sigma)", pdf);
            // The check stops before the accented letter, so it holds however the PDF encodes 'á'.
            Assert.Contains("(Arme pelo usu", pdf);
            Assert.Contains("(Disparo de alarme)", pdf);
        }

        [Fact]
        public async Task ThePortalShowsOnlyTheEventTypesChosenInBothSpellings()
        {
            SigmaDesk();
            // Customer 6103 gets key 6100 partition 01 of company 6000, the panel of the Sigma
            // rows.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (6000, 6000);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6103, 'Cliente 6103', 6000, 6000);
                      DELETE FROM Chaves WHERE CodCliente = 6103;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6103, 6000, '6100', '01');");
            // dbEVENTCTID lists the event types. The arming is stored under code 3401 and the
            // alarm under E130, both today.
            Api.Sql($@"INSERT OR REPLACE INTO dbEVENTCTID VALUES ('E130', 'Disparo'), ('R401', 'Arme'), ('E602', 'Teste periódico');
                       INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme'), (6002, 'Arme pelo usuário');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6100; DELETE FROM HISTORICO_ARME WHERE CD_CLIENTE = 6100;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6100, 'E130', '3', 6001, '{Data(DateTime.Today.AddHours(1))}');
                       INSERT INTO HISTORICO_ARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6100, '3401', '1', 6002, '{Data(DateTime.Today.AddHours(2))}');", Sigma);
            // A Service token runs the portal's configuration routes.
            string admin = Api.Token("tec6000", "Service");

            // R401 is saved as the only type the portal shows.
            var (status, body) = await Api.Post("api/portal/sigmadesk/gravar-eventos-exibidos", new[] { new { codigo = "R401", descricao = "Arme" } }, admin);
            Assert.Equal(200, status);
            (_, body) = await Api.Get("api/portal/sigmadesk/listar-conexoes", admin);
            // The connection's internal code is looked up by its IDSigma, since it is assigned by
            // the database.
            int conexao = Api.Json(body).Where(c => (int)c["idSigma"] == 6000).Select(c => (int)c["codigo"]).Single();
            (_, body) = await Api.Get($"api/portal/sigmadesk/listar-eventos?codInterno={conexao}", admin);
            // The saved list holds R401 alone.
            Assert.Equal(new[] { "R401" }, Api.Json(body)["listaExibidos"].Select(e => (string)e["codigo"]));
            // R401 is shown with its second spelling 3401.
            Assert.Equal("R401 / 3401", (string)Api.Json(body)["listaExibidos"][0]["codigoExibicao"]);
            // A type already chosen no longer appears among the types offered.
            Assert.DoesNotContain(Api.Json(body)["listaTipos"], e => (string)e["codigo"] == "R401");

            string dia = DateTime.Today.ToString("yyyy-MM-dd");
            (_, body) = await Api.Get($"api/EventosSigma?empresa=6000&cliente=6103&dataIni={dia}&dataFinal={dia}&filtro=rbTodos&idSigma=6000", Api.Token("6103", "Portal"));
            // The customer sees the 3401 arming but not the E130 alarm, so the shown types match
            // either spelling.
            Assert.Equal(new[] { "3401" }, Api.Json(body).Select(e => (string)e["evento"]));
            // Clearing the saved choice again keeps it from hiding events in later portal
            // listings.
            Api.Sql("DELETE FROM EventosSigmaOcultaPortal;");
        }

        [Fact]
        public async Task TheServicePagesThePanelsSigmaEventsWithOrWithoutAClosingNote()
        {
            SigmaDesk();
            // Company 6000 is linked to unit 6000.
            Api.Sql("INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (6000, 6000);");
            // Panel 6104 has an alarm with a closing note in HISTORICO_ALARME and a plain
            // HISTORICO event with no auxiliary value.
            Api.Sql($@"INSERT OR REPLACE INTO dbCENTRAL (CD_CLIENTE, ID_CENTRAL, PARTICAO, ID_EMPRESA, RAZAO) VALUES (6104, '6104', '01', 6000, 'Central 6104');
                       INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme'), (6003, 'Falha de comunicação');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6104; DELETE FROM HISTORICO WHERE CD_CLIENTE = 6104;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO, TX_OBSERVACAO_FECHAMENTO) VALUES (6104, 'E130', '3', 6001, '{Data(DateTime.Today.AddHours(1))}', 'Falso alarme');
                       INSERT INTO HISTORICO (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6104, 'E350', NULL, 6003, '{Data(DateTime.Today.AddHours(2))}');", Sigma);

            string dia = DateTime.Today.ToString("yyyy-MM-dd");
            // The Service asks by company, key and partition, with a page number.
            var (status, body) = await Api.Get($"api/EventosSigma?empresa=6000&cliente=6104&empresaSigma=6000&chave=6104&particao=01&dataIni={dia}&dataFinal={dia}&pagina=1", Api.Token("tec6000", "Service"));
            Assert.Equal(200, status);
            // Both tables are merged; the event without note or auxiliary reads with empty fields,
            // E350||.
            Assert.Equal(new[] { "E130|3|Falso alarme", "E350||" }, Api.Json(body).Select(e => $"{e["evento"]}|{e["aux"]}|{e["observacao"]}"));
        }

        // ------------------------------------------------------------ Sigma Cloud (the platform's stand-in keeps what it gets)

        static readonly HttpClient Plataformas = new HttpClient();

        /// <summary>Adds records to a platform stand-in's collection (POST :8089/_stubs/estado/service/collection).</summary>
        static Task Plataforma(string servico, string colecao, object registros) =>
            Plataformas.PostAsync($"http://127.0.0.1:8089/_stubs/estado/{servico}/{colecao}", new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(registros)));

        /// <summary>Monitoring company 6200 is a Sigma Cloud one (its token), the default of unit 6200; account 6200 (panel
        /// 6200-001) is on the platform with its data and partition 6211.</summary>
        static async Task SigmaCloud()
        {
            // Units 6200 and 6201 both reach monitoring company 6200, each through its default
            // connection of type 2 with the same token. Unit 6000 and user tec6000 supply the
            // notice addresses.
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE IDSigma = 6200;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", TokenSigmaCloud, ""ConexãoPadrão"") VALUES (6200, 6200, 2, 'tok-6200', 1), (6201, 6200, 2, 'tok-6200', 1);
                      INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, ""OSMobileEmailAlteraçãoCentral"") VALUES (6000, 'Unidade 6000', 'central6000@empresa.example');
                      INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", Email) VALUES (6000, 'tec6000', 'tec6000@empresa.example');");
            // The stub keeps accounts between runs, so account 6200 is added only when missing and
            // never twice.
            var estado = await Estado("sigmacloud");
            if (!estado["accounts"].Any(a => (int)a["id"] == 6200))
                await Plataforma("sigmacloud", "accounts", new { id = 6200, companyId = 6200, accountCode = "6200", partition = "001", clientId = 6201, corporateName = "CENTRAL 6200",
                    placeObservation = "Portão azul", alarm = true, alarmPanelId = 1, phone01 = "1130006200", question = "Cor?", answer = "Azul", partitions = new[] { new { id = 6211, description = "Casa" } } });
        }

        [Fact]
        public async Task SigmaCloudContactsAreCreatedOnThePlatformAndListedAsContacts()
        {
            // The setup runs before counting the outbox.
            await SigmaCloud();
            int antes = (await Outbox("smtp")).Count;
            // A random suffix makes the contact's name unique among those of earlier runs.
            string token = Api.Token("tec6000", "Service"), nome = "Contato " + Guid.NewGuid().ToString("N")[..6];

            // cdProvidencia 0 creates the contact; the reply lists the account's people, the new
            // one marked as a contact.
            var (status, body) = await Api.Post("api/SigmaCloudContato?codCentral=6200&empresaSigma=6200&unidade=6000&tecnico=tec6000",
                new { cdProvidencia = 0, nome, fone1 = "11999996200", prioridade = 1, lista = 1, idFuncao = 2, descFuncao = "Contato" }, token);
            Assert.Equal(200, status);
            var contato = Api.Json(body)["usuarios"].Single(u => (string)u["nome"] == nome);
            Assert.True((bool)contato["IsContato"]);
            // On the platform the record hangs under account 6200 and carries function 2.
            var naPlataforma = (await Estado("sigmacloud"))["userAndContacts"].Single(u => (string)u["name"] == nome);
            Assert.Equal("6200", (string)naPlataforma["_pais"]["accounts"]);
            Assert.Equal(2, (int)naPlataforma["function"]["id"]);

            (status, body) = await Api.Get("api/portal/sigmacloud/lista-contatos?codCentral=6200&empresaSigma=6200", Api.Token("6201", "Portal"));
            // The portal's customer 6201 sees the same contact with its phone.
            Assert.Contains(Api.Json(body)["usuarios"], u => (string)u["nome"] == nome && (string)u["fone1"] == "11999996200");
            // The notice subject names account and company as 6200/6200 and its body names the
            // contact.
            Assert.Contains(await Outbox("smtp", antes), m => (string)m["assunto"] == "Alteração nos Contatos da Central 6200/6200" && ((string)m["mensagem"]).Contains(nome));
            // The technician's app asks by the panel's key and partition and its unit: unit 6201's monitoring company is 6200.
            (status, body) = await Api.Get("api/SigmaCloudContato?chave=6200&particao=001&unidade=6201", token);
            // The lookup by key goes through unit 6201's default connection.
            Assert.Equal(200, status);
            Assert.Contains(Api.Json(body), u => (string)u["nome"] == nome);

            (status, body) = await Api.Send(HttpMethod.Delete, $"api/SigmaCloudContato?codContato={(int)contato["id"]}&empresaSigma=6200&unidade=6000&codCentral=6200&tecnico=tec6000",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { cdProvidencia = (int)contato["id"], nome }), token);
            // Deleting by the contact's id answers true.
            Assert.True((bool)Api.Json(body));
            // The contact is gone from the platform's userAndContacts.
            Assert.DoesNotContain((await Estado("sigmacloud"))["userAndContacts"], u => (string)u["name"] == nome);
        }

        [Fact]
        public async Task SigmaCloudPanelUsersKeepTheirPartitionsAndUpdates()
        {
            await SigmaCloud();
            // A random suffix keeps the user's name unique.
            string token = Api.Token("tec6000", "Service"), nome = "Usuário " + Guid.NewGuid().ToString("N")[..6];
            // The user's code 1234 applies to partition 001, platform id 6211, the account's only
            // partition.
            var particao = new { isTodasParticoes = false, codigoTodasParticoes = "", particoes = new[] { new { codigo = "1234", particao = "001", id = 6211 } } };

            var (status, body) = await Api.Post("api/SigmaCloudUsuario?empresaSigma=6200&centralId=6200&unidade=6000&tecnico=tec6000",
                new { nome, lista = 0, prioridade = 1, senhaPergunta = "Cor?", senhaResposta = "Azul", particao, idFuncao = 1, fone1 = "11911116200" }, token);
            // The reply is a JSON string whose text is the id in JSON again.
            Assert.Equal(200, status);
            int id = int.Parse((string)JToken.Parse((string)Api.Json(body)));    // the id, serialized twice

            // all partitions, with one code for them all
            (status, body) = await Api.Send(HttpMethod.Put, "api/SigmaCloudUsuario?empresaSigma=6200&centralId=6200&unidade=6000&tecnico=tec6000",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { id, nome, lista = 0, prioridade = 2, particao = new { isTodasParticoes = true, codigoTodasParticoes = "4321", particoes = new object[0] }, idFuncao = 1, descFuncao = "Proprietário", fone1 = "11933336200" }), token);
            // The PUT swaps the partition list for all partitions under code 4321, and changes
            // priority, function and phone.
            Assert.Equal(200, status);

            (_, body) = await Api.Get("api/SigmaCloudUsuario?codCentral=6200&empresaSigma=6200", token);
            // The listing finds the user by the id from the create.
            var usuario = Api.Json(body)["usuarios"].Single(u => (int)u["id"] == id);
            Assert.Equal("11933336200", (string)usuario["fone1"]);
            Assert.Equal("1|Proprietário", $"{usuario["idFuncao"]}|{usuario["descFuncao"]}");
            Assert.True((bool)usuario["particao"]["isTodasParticoes"]);
            Assert.Equal("4321", (string)usuario["particao"]["codigoTodasParticoes"]);
            // The user is not marked as a contact.
            Assert.False((bool)usuario["IsContato"]);
            // a panel user (a code in a partition) is no contact of the panel
            (_, body) = await Api.Get("api/SigmaCloudContato?codCentral=6200&empresaSigma=6200", token);
            // The contact listing leaves the panel user out.
            Assert.DoesNotContain(Api.Json(body)["usuarios"], u => (int)u["id"] == id);
        }

        [Fact]
        public async Task SigmaCloudZonesRefuseARepeatedZoneCode()
        {
            await SigmaCloud();
            // The random code keeps this run's zone from clashing with zones of earlier runs.
            string token = Api.Token("tec6000", "Service"), codigo = Random.Shared.Next(100, 999999).ToString();     // the stand-in keeps earlier runs' zones

            var (status, body) = await Api.Post("api/SigmaCloudZona?codCentral=6200&empresaSigma=6200&unidade=6000&tecnico=tec6000",
                new { cdEvento = 0, cdCliente = 6200, idEvento = codigo, cdProduto = 2, descProduto = "Sensor magnético", descricao = "Porta", obs = "fundos" }, token);
            // cdEvento 0 creates the zone; the reply lists the account's zones.
            Assert.Equal(200, status);
            var zona = Api.Json(body).Single(z => (string)z["idEvento"] == codigo);
            // The product's description is kept on the zone as posted.
            Assert.Equal("Sensor magnético", (string)zona["descProduto"]);

            (status, body) = await Api.Post("api/SigmaCloudZona?codCentral=6200&empresaSigma=6200&unidade=6000&tecnico=tec6000",
                new { cdEvento = 0, cdCliente = 6200, idEvento = codigo, cdProduto = 1, descricao = "Outra porta" }, token);
            // A second new zone with the same code is refused with 500 and a message.
            Assert.Equal(500, status);
            Assert.Contains("Setor Já cadastrado com o ID existente", body);

            (status, body) = await Api.Post("api/SigmaCloudZona?codCentral=6200&empresaSigma=6200&unidade=6000&tecnico=tec6000",
                new { cdEvento = (int)zona["cdEvento"], cdCliente = 6200, idEvento = codigo, cdProduto = 1, descProduto = "Sensor infravermelho", descricao = "Porta da cozinha" }, token);
            // Posting with the existing cdEvento updates that zone instead, changing both the
            // product and the description.
            Assert.Equal("Porta da cozinha|Sensor infravermelho", Api.Json(body).Where(z => (string)z["idEvento"] == codigo).Select(z => $"{z["descricao"]}|{z["descProduto"]}").Single());
            (_, body) = await Api.Get("api/SigmaCloudZona?empresaSigma=6200", token);
            // The product list of company 6200 contains the product description used by the
            // update.
            Assert.Contains(Api.Json(body), p => (string)p["descricao"] == "Sensor infravermelho");
            // The technician's app asks by the panel's key and partition and its unit: unit 6201's monitoring company is 6200.
            (status, body) = await Api.Get("api/SigmaCloudZona?chave=6200&particao=001&unidade=6201", token);
            // The lookup by key goes through unit 6201's default connection.
            Assert.Equal(200, status);
            Assert.Contains(Api.Json(body), z => (string)z["idEvento"] == codigo);
        }

        [Fact]
        public async Task SigmaCloudBlocksThePanelByStartingTheOsActivityAndUnblocksByPausingIt()
        {
            // The account is set up before the OS is opened for it.
            await SigmaCloud();
            // the monitoring centre opens the OS on the platform (one activity, for technician 6277)
            var abrir = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8089/sigmacloud/v1/serviceOrders") { Content = new StringContent("{\"companyId\":6200,\"accountId\":6200,\"technicianId\":6277}") };
            // The Authorization header holds the bare token, with no Bearer prefix.
            abrir.Headers.TryAddWithoutValidation("Authorization", "tok-6200");
            // The id the platform gives the new OS.
            int codOs = (int)JObject.Parse(await (await Plataformas.SendAsync(abrir)).Content.ReadAsStringAsync())["id"];
            string token = Api.Token("tec6000", "Service");
            // Each call reads the stub's state afresh, so every assertion sees the activity as it
            // is at that moment; Single holds because the OS has one activity.
            Func<JToken> atividade = () => Estado("sigmacloud").Result["activities"].Single(a => (int)a["serviceOrderId"] == codOs);

            // GET with the OS and the panel's key and partition blocks the panel by starting that
            // activity.
            var (status, body) = await Api.Get($"api/SigmaCloud?codOs={codOs}&chave=6200&particao=001&empresaSigma=6200", token);
            Assert.Equal(200, status);
            // The body is a JSON string holding JSON, hence the second parse.
            var central = JObject.Parse((string)Api.Json(body));
            Assert.Equal(6200, (int)central["codCentral"]);
            Assert.Equal("Portão azul", (string)central["obs"]);
            // The activity named in the reply is the OS's own.
            Assert.Equal((int)atividade()["id"], (int)central["idAtividade"]);
            Assert.Equal(11, (int)atividade()["status"]);              // started
            // Starting the activity sets its arrival date on the platform.
            Assert.NotNull(atividade()["arrivalDate"]);

            // already in maintenance: the same activity, no error
            (status, body) = await Api.Get($"api/SigmaCloud?codOs={codOs}&chave=6200&particao=001&empresaSigma=6200", token);
            Assert.Equal(200, status);
            // The second GET finds the panel already blocked and returns the same activity.
            Assert.Equal((int)central["idAtividade"], (int)JObject.Parse((string)Api.Json(body))["idAtividade"]);

            (status, body) = await Api.Send(HttpMethod.Put, $"api/SigmaCloud?codOs={codOs}&idActivity={(int)central["idAtividade"]}&empresaOs=6200", "", token);
            // PUT with the OS and the activity unblocks the panel by pausing it.
            Assert.Equal(200, status);
            Assert.Equal(12, (int)atividade()["status"]);              // paused
            // The pause carries a fixed reason comment.
            Assert.Equal("Finalizou Manutenção da Central - OS Mobile", (string)atividade()["reasonComments"]);
        }

        [Fact]
        public async Task SigmaCloudInstallationDataAndThePortalsKeys()
        {
            await SigmaCloud();
            // Customer 6201's key carries IDMonitoramento 6211, the platform id of partition
            // 'Casa'.
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade) VALUES (6201, 'Cliente 6201', 6200);
                      DELETE FROM Chaves WHERE CodCliente = 6201;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"", IDMonitoramento) VALUES (6201, 6200, '6200', '001', 6211);");

            // accountId reads the account's installation data straight from the platform.
            var (status, body) = await Api.Get("api/SigmaCloud?accountId=6200&empresaSigma=6200", Api.Token("tec6000", "Service"));
            Assert.Equal(200, status);
            var dados = JObject.Parse((string)Api.Json(body));
            // Name, phone and answer are the account's own; the model reads 'Central de alarme'
            // for it.
            Assert.Equal("CENTRAL 6200|1130006200|Azul|Central de alarme", $"{dados["razao"]}|{dados["fone1"]}|{dados["resposta"]}|{dados["modeloCentral"]}");

            (status, body) = await Api.Get("api/sigmacloud/lista-chaves?codCliente=6201", Api.Token("6201", "Portal"));
            // The portal lists the customer's keys.
            Assert.Equal(200, status);
            var chave = Api.Json(body).Single();
            // The key's partition description is 'Casa', the partition with id 6211.
            Assert.Equal("Casa", (string)chave["descParticao"]);
            // Each key carries the platform's account data, here the place observation.
            Assert.Equal("Portão azul", (string)chave["dadosCentral"]["placeObservation"]);
        }

        [Fact]
        public async Task ThePortalListsTheSigmaCloudEventsOfThePeriod()
        {
            // Customer 6202 of company 6200 (unit 6200, on Sigma Cloud) has panel 6200-001; the platform holds an event of the
            // period's last day at 08:00 and one of the day after.
            await SigmaCloud();
            // Customer 6202 of company 6200 holds key 6200 partition 001.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (6200, 6200);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6202, 'Cliente 6202', 6200, 6200);
                      DELETE FROM Chaves WHERE CodCliente = 6202;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6202, 6200, '6200', '001');");
            // A random mark in the auxiliary field lets the checks pick this run's events among
            // earlier runs'.
            string marca = Guid.NewGuid().ToString("N");
            await Plataforma("sigmacloud", "events", new[] {
                new { accountId = 6200, companyId = 6200, cuc = "E130", auxiliary = marca, description = "Disparo", startDate = "2026-12-12T08:00:00", accountOffset = 0 },
                new { accountId = 6200, companyId = 6200, cuc = "R401", auxiliary = marca, description = "Arme", startDate = "2026-12-13T08:00:00", accountOffset = 0 } });

            // The period covers two days given as bare dates; the portal token is customer 6202's.
            var (status, body) = await Api.Get("api/EventosSigma?empresa=6200&cliente=6202&dataIni=2026-12-11&dataFinal=2026-12-12&filtro=rbTodos", Api.Token("6202", "Portal"));
            Assert.Equal(200, status);
            // Only the event of the last day is listed, and its date and time read back as posted.
            Assert.Equal(new[] { "E130|Disparo|2026-12-12 08:00" },
                         Api.Json(body).Where(e => (string)e["aux"] == marca).Select(e => $"{e["evento"]}|{e["descricao"]}|{(DateTimeOffset)e["dataEvento"]:yyyy-MM-dd HH:mm}"));
        }

        // ------------------------------------------------------------ Remoty

        static async Task Remoty(int equipamento)
        {
            // Type 3 connection of company 6300 with its token.
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE IDSigma = 6300;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", TokenSigmaCloud) VALUES (6300, 6300, 3, 'tok-6300');");
            // Each call adds an active, monitored equipment that is out of maintenance, with its
            // name and account from the number.
            await Plataforma("remoty", "equipments", new { idEquipment = equipamento, nmEquipment = $"Central {equipamento}", nmAccount = equipamento.ToString(), partition = "1", flActive = true, flMonitoring = true, flMaintenance = false });
            // Each call also adds the equipment's service order, numbered equipment + 1, in status
            // 1.
            await Plataforma("remoty", "serviceOrders", new { idServiceOrder = equipamento + 1, idEquipment = equipamento, nmDescription = "Troca de bateria", serviceOrderStatus = new { idServiceOrderStatus = 1, nmServiceOrderStatus = "Aberta" } });
        }

        [Fact]
        public async Task RemotyPutsThePanelInMaintenanceForTheOsAndListsItsEvents()
        {
            // Even numbers only: Next gives k and eq = 6300 + 2k, e.g. k = 5 gives 6310, while the
            // other Remoty test uses 6301 + 2k (6311), so the two never share an equipment.
            int eq = 6300 + Random.Shared.Next(1, 100000) * 2;     // the stand-in keeps earlier runs' equipment
            await Remoty(eq);
            // One event today at 10:00 and one 40 days ago, dated in the dd/MM/yyyy form.
            await Plataforma("remoty", "events", new[] {
                new { idEquipment = eq, dtEventFormatted = DateTime.Today.AddHours(10).ToString("dd/MM/yyyy HH:mm:ss"), @event = new { idEvent = 1, codEvent = "E130", nmEvent = "Disparo" }, nmCodUser = "1", nrPartition = 1, nmPanelUser = "ZONA 1" },
                new { idEquipment = eq, dtEventFormatted = DateTime.Today.AddDays(-40).ToString("dd/MM/yyyy HH:mm:ss"), @event = new { idEvent = 2, codEvent = "R401", nmEvent = "Arme" }, nmCodUser = "1", nrPartition = 1, nmPanelUser = "" } });
            string token = Api.Token("tec6000", "Service");
            // Last takes the newest record with that id, should the stub hold more than one.
            Func<JToken> equipamento = () => Estado("remoty").Result["equipments"].Last(e => (int)e["idEquipment"] == eq);
            Func<JToken> ordem = () => Estado("remoty").Result["serviceOrders"].Last(o => (int)o["idServiceOrder"] == eq + 1);

            // Blocking by OS number with a 2-hour time: the reply is the equipment id, the
            // equipment goes into maintenance for 2 and the order's status moves from 1 to 2.
            var (status, body) = await Api.Send(HttpMethod.Put, $"api/Remoty?codOs={eq + 1}&empresaMonitoramento=6300&bloqueia=true&tempoManutencao=2", "", token);
            Assert.Equal(200, status);
            Assert.Equal(eq, (int)Api.Json(body));
            Assert.True((bool)equipamento()["flMaintenance"]);
            Assert.Equal(2, (int)equipamento()["tmMaintenance"]);
            Assert.Equal(2, (int)ordem()["serviceOrderStatus"]["idServiceOrderStatus"]);     // em atendimento

            // by key and partition; no time given: one hour
            (status, body) = await Api.Send(HttpMethod.Put, $"api/Remoty?codOs={eq + 1}&empresaMonitoramento=6300&bloqueia=false&chave={eq}&particao=1", "", token);
            // Unblocking by key and partition finds the same equipment.
            Assert.Equal(eq, (int)Api.Json(body));
            Assert.False((bool)equipamento()["flMaintenance"]);
            // With no tempoManutencao the time is set to 1.
            Assert.Equal(1, (int)equipamento()["tmMaintenance"]);
            // Unblocking puts the order back in status 1.
            Assert.Equal(1, (int)ordem()["serviceOrderStatus"]["idServiceOrderStatus"]);     // aberta

            // The dates are sent as bare days.
            string dia(DateTime d) => d.ToString("yyyy-MM-dd");
            (status, body) = await Api.Get($"api/portal/remoty/eventos?idEquipamento={eq}&empresaMonitoramento=6300&dtInicio={dia(DateTime.Today.AddDays(-7))}&dtFim={dia(DateTime.Today)}", Api.Token("6301", "Portal"));
            // The portal asks with a Portal token for the equipment and a 7-day window.
            Assert.Equal(200, status);
            // The reply is a JSON string holding the array; the 7-day window keeps today's event
            // and drops the 40-day-old one.
            Assert.Equal(new[] { "E130" }, JArray.Parse((string)Api.Json(body)).Select(e => (string)e["event"]["codEvent"]));
        }

        [Fact]
        public async Task RemotyContactsZonesAndUsersAreChangedOnThePlatform()
        {
            // Odd numbers only (6301 + 2k), so this test's equipment never meets the even ones of
            // the other Remoty test.
            int eq = 6301 + Random.Shared.Next(1, 100000) * 2;
            await Remoty(eq);
            // Zone ids are eq*10 and eq*10+1, so eq 6311 gives 63110 and 63111; the update below
            // is addressed by that zone id, passed as idEquipamento.
            await Plataforma("remoty", "zones", new[] { new { idEquipmentZone = eq * 10, codZone = 1, nmZone = "SALA", flActive = true, idEquipment = eq }, new { idEquipmentZone = eq * 10 + 1, codZone = 2, nmZone = "COZINHA", flActive = true, idEquipment = eq } });
            // One panel user, id eq*10, in its own collection.
            await Plataforma("remoty", "users", new { idPassword = eq * 10, codPassword = 1, nmUserPassword = "USUARIO 1", idEquipment = eq });
            string token = Api.Token("tec6000", "Service");

            var (status, body) = await Api.Post($"api/remoty/adicionaContato?idEquipamento={eq}&empresaMonitoramento=6300",
                new { nmDeviceUser = "Ana", nmDeviceEmail = "ana@cliente.example", nmDevicePhone = "11955556300", deviceGroup = new { idDeviceGroup = 1 } }, token);
            // Adding a contact returns the equipment's contacts, here only the new one.
            Assert.Equal(200, status);
            // The contact's name and phone come back as posted.
            Assert.Equal("Ana|11955556300", Api.Json(body).Select(c => $"{c["nmDeviceUser"]}|{c["nmDevicePhone"]}").Single());

            (status, body) = await Api.Send(HttpMethod.Put, $"api/remoty/atualizaSetores?nomeSetor=SALA%20DE%20ESTAR&idEquipamento={eq * 10}&empresaMonitoramento=6300&ativo=false", "", token);
            // The zone update answers true.
            Assert.True((bool)Api.Json(body));
            (_, body) = await Api.Get($"api/remoty/listaSetores?idEquipamento={eq}&empresaMonitoramento=6300", token);
            // SALA is renamed and deactivated, COZINHA untouched, in their original order.
            Assert.Equal(new[] { "SALA DE ESTAR|False", "COZINHA|True" }, Api.Json(body).Select(z => $"{z["nmZone"]}|{z["flActive"]}"));

            (status, body) = await Api.Send(HttpMethod.Put, $"api/remoty/atualizaUsuario?usuario=JOSE&idUsuario={eq * 10}&empresaMonitoramento=6300", "", token);
            // Renaming the user by its id answers true.
            Assert.True((bool)Api.Json(body));
            (_, body) = await Api.Get($"api/remoty/listaUsuarios?idEquipamento={eq}&empresaMonitoramento=6300", token);
            // The equipment's single user now has the new name.
            Assert.Equal("JOSE", (string)Api.Json(body).Single()["nmUserPassword"]);

            // a zone the platform doesn't have: its own message; a panel without zones: an empty list
            (status, body) = await Api.Send(HttpMethod.Put, $"api/remoty/atualizaSetores?nomeSetor=X&idEquipamento=6999999&empresaMonitoramento=6300&ativo=true", "", token);
            // A zone id the platform lacks is answered with 500, its message followed by the
            // platform's 'Registro não encontrado.'.
            Assert.Equal(500, status);
            Assert.Contains("Não foi possível atualizar o Setor da Central do cliente Registro não encontrado.", body);
            (_, body) = await Api.Get($"api/remoty/listaSetores?idEquipamento=6999999&empresaMonitoramento=6300", token);
            // An equipment with no zones lists an empty array rather than an error.
            Assert.Empty(Api.Json(body));
        }

        // ------------------------------------------------------------ Moni (the monitoring server runs the SQL it gets)

        static async Task<JToken> MoniSql(string acao, string comando)
        {
            // The server runs the SQL text sent in Comando; ExecutarComando is used for writes and
            // LerDados for reads.
            var req = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8089/moni/" + acao) { Content = new StringContent(new JObject { ["Comando"] = comando }.ToString()) };
            // Basic authentication with the same user and password as the connection row of
            // company 6400.
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("moni:senha")));
            // The reply is parsed as JSON whatever the action returned.
            return JToken.Parse(await (await Plataformas.SendAsync(req)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task MoniPanelUsersAreAddedChangedAndRemovedOnTheServer()
        {
            // A type 1 connection of company 6400 whose Banco holds the server's URL, and the main
            // database's key 6400 partition 001 for it.
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE IDSigma = 6400;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Banco, ""Usuário"", Senha) VALUES (6000, 6400, 1, 'http://127.0.0.1:8089/moni/', 'moni', 'senha');
                      DELETE FROM Chaves WHERE IDMonitoramento = 6400;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"", IDMonitoramento) VALUES (6401, 6400, '6400', '001', 6400);");
            // Resetting the server's customer 6400 and its users makes the list below hold exactly
            // the user added.
            await MoniSql("ExecutarComando", "DELETE FROM Clientes WHERE CODIGO = 6400");
            await MoniSql("ExecutarComando", "DELETE FROM ClientesUsuarios WHERE CLIENTE = 6400");
            await MoniSql("ExecutarComando", "INSERT INTO Clientes (CODIGO, SEGUNDOCODIGO, Particao, Empresa, Nome) VALUES (6400, '6400', '01', 6400, 'CLIENTE 6400')");
            // The query names the unit, the monitoring company, the customer on the server and the
            // technician.
            string token = Api.Token("tec6000", "Service"), consulta = "unidade=6000&empresaMoni=6400&codCliente=6400&tecnico=tec6000";

            // The apostrophe in the name has to reach the server's SQL intact; the listing shows
            // it back unchanged.
            var (status, body) = await Api.Post("api/moni/cadastraUsuario?" + consulta, new { codUsuarioAlarme = 7, codCliente = 6400, nome = "Zé D'Ávila", palavraChave = "AZUL", dddCelular = "11", celular = "999996400", observacao = "dono" }, token);
            Assert.Equal(200, status);
            (_, body) = await Api.Get("api/moni/listaUsuarios?" + consulta, token);
            // The listing's body is a JSON string holding the array; the partition comes back as
            // '01'.
            var usuario = JArray.Parse((string)Api.Json(body)).Single();
            Assert.Equal("Zé D'Ávila|AZUL|01", $"{usuario["nome"]}|{usuario["palavraChave"]}|{usuario["Particao"]}");

            // Updating user 7 changes its name, keyword and phone, read back straight from the
            // server.
            await Api.Post("api/moni/atualizaUsuario?" + consulta, new { codUsuarioAlarme = 7, codCliente = 6400, nome = "Zé", palavraChave = "VERDE", dddCelular = "11", celular = "999996401", observacao = "" }, token);
            Assert.Equal("Zé|VERDE|999996401", (await MoniSql("LerDados", "SELECT NOME, PALAVRACHAVE, CELULAR FROM ClientesUsuarios WHERE CLIENTE = 6400")).Select(u => $"{u["NOME"]}|{u["PALAVRACHAVE"]}|{u["CELULAR"]}").Single());

            (status, body) = await Api.Send(HttpMethod.Delete, "api/moni/removeUsuario?" + consulta, "{\"codUsuarioAlarme\":7,\"codCliente\":6400,\"nome\":\"Zé\"}", token);
            // Removal by user code and customer answers 200.
            Assert.Equal(200, status);
            // With no rows left, the server's read answers with one 'Sem registros' row instead of
            // an empty array.
            Assert.Equal("Sem registros", (string)(await MoniSql("LerDados", "SELECT * FROM ClientesUsuarios WHERE CLIENTE = 6400"))[0]["Resultado"]);
        }

        [Fact]
        public async Task MoniReportsAnUpdateThatChangedNothingAndAKeyWithoutPartition()
        {
            // With no keys for companies 6400 and 6402, the main database has no partition for
            // customer 6402.
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE IDSigma = 6400;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Banco, ""Usuário"", Senha) VALUES (6000, 6400, 1, 'http://127.0.0.1:8089/moni/', 'moni', 'senha');
                      DELETE FROM Chaves WHERE IDMonitoramento IN (6400, 6402);");
            // The server holds no users for customer 6402.
            await MoniSql("ExecutarComando", "DELETE FROM ClientesUsuarios WHERE CLIENTE = 6402");
            string token = Api.Token("tec6000", "Service");

            // Updating a user the server doesn't have fails with 500.
            var (status, body) = await Api.Post("api/moni/atualizaUsuario?unidade=6000&empresaMoni=6400&codCliente=6402", new { codUsuarioAlarme = 9, codCliente = 6402, nome = "Ninguém" }, token);
            Assert.Equal(500, status);
            Assert.Contains("Nenhum registro afetado.", body);
            (status, body) = await Api.Get("api/moni/listaUsuarios?unidade=6000&empresaMoni=6400&codCliente=6402", token);
            // Listing without a partition in the main database reports that the partition could
            // not be found.
            Assert.Contains("Não foi possível obter a partição do cliente no Service.", body);
        }

        // ------------------------------------------------------------ SoWill (key 6501 of company 6500)

        static async Task SoWill()
        {
            // A type 5 connection holds the stub's base URL, a database name, a user in
            // company-document form and the token. Key 6500 partition 1 of company 6500 has
            // internal code 6501 and belongs to customer 6501.
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE IDSigma = 6500;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""Usuário"", Senha) VALUES (6000, 6500, 5, 'http://127.0.0.1:8089/sowill', 'db6500', '12345678000190', 'tok-6500');
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade) VALUES (6501, 'Cliente 6501', 6000);
                      INSERT OR REPLACE INTO Chaves (CodInterno, CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6501, 6501, 6500, '6500', '1');");
            // The stub keeps accounts between runs, so the account is added only when missing.
            if (!(await Estado("sowill"))["contas"].Any(c => (string)c["id"] == "SW-6500"))
                await Plataforma("sowill", "contas", new { id = "SW-6500", ClientID = "6500", receiver = new[] { "1" }, clientName = "CLIENTE 6500", pc = "6500", cnpj = "12345678000190", partition = "1" });
        }

        [Fact]
        public async Task SoWillPutsTheAccountInTestModeAndListsItsEventsAndKeys()
        {
            await SoWill();
            // One event five minutes ago and one two days ago for the account.
            await Plataforma("sowill", "eventos", new[] { new { ClientID = "SW-6500", datahora = Data(DateTime.Now.AddMinutes(-5)), evento = "E130" }, new { ClientID = "SW-6500", datahora = Data(DateTime.Now.AddDays(-2)), evento = "R401" } });

            // Blocking by key and partition finds platform account SW-6500 and the key's internal
            // code.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/soWill/bloqueiaCentral?empresaMonitoramento=6500&chave=6500&particao=1", "", Api.Token("tec6000", "Service"));
            Assert.Equal(200, status);
            Assert.Equal("SW-6500|6501", $"{Api.Json(body)["IdCliente"]}|{Api.Json(body)["CodInternoChave"]}");
            // Blocking sets modo_teste on the platform's account.
            Assert.NotNull((await Estado("sowill"))["contas"].Single(c => (string)c["id"] == "SW-6500")["modo_teste"]);

            (status, body) = await Api.Post($"api/soWill/listaEventos?dateTimeInicioManutencao={DateTime.Now.AddHours(-1):yyyy-MM-ddTHH:mm:ss}", new { IdCliente = "SW-6500", CodInternoChave = 6501 }, Api.Token("6501", "Portal"));
            // Events since the maintenance start one hour ago, asked with the account pair the
            // block returned.
            Assert.Equal(200, status);
            Assert.Contains(Api.Json(body), e => (string)e["evento"] == "E130");
            // The two-day-old event falls before the maintenance start.
            Assert.DoesNotContain(Api.Json(body), e => (string)e["evento"] == "R401");

            (_, body) = await Api.Get("api/v2/sowill/buscaChaves?codCliente=6501&unidade=6000");
            // These v2 calls carry no token; the key lists with its partition and company.
            Assert.Equal("6500|1|6500", Api.Json(body).Select(c => $"{c["chave"]}|{c["particao"]}|{c["empresaMonitoramento"]}").Single());
            (_, body) = await Api.Get("api/v2/sowill/retornaCodChave?empresaMonitoramento=6500&chave=6500&particao=1");
            // The internal code of the key found by company, key and partition.
            Assert.Equal(6501, (int)Api.Json(body));
            (status, body) = await Api.Get("api/v2/sowill/buscaChaves?codCliente=6599&unidade=6000");
            // A customer without keys gets a message instead of an empty list.
            Assert.Contains("Não há chaves para o cliente!", body);
        }

        [Fact]
        public async Task SoWillUsersAndZonesAreAddedAndInactivated()
        {
            await SoWill();
            // The account pair the SoWill calls take, as the block returns it.
            var conta = new { IdCliente = "SW-6500", CodInternoChave = 6501 };
            // A random suffix makes the user's name unique among earlier runs'.
            string nome = "João " + Guid.NewGuid().ToString("N")[..6];

            var (status, body) = await Api.Post("api/soWill/cadastraUsuario", new { usuario = new { nome, usuario_alarme = "X" }, identificadorSoWill = conta });
            // usuario_alarme takes only S or N; X is answered with 404 and that hint.
            Assert.Equal(404, status);
            Assert.Equal("Informar S = Sim ou N = Não", (string)Api.Json(body));
            (status, body) = await Api.Post("api/soWill/cadastraUsuario", new { usuario = new { nome, usuario_alarme = "S", telefone_1 = "11977776500", senha = "1111", contra_senha = "2222", situacao = "A" }, identificadorSoWill = conta });
            // A valid user is created on the platform.
            Assert.Equal("Cadastrado com sucesso", (string)Api.Json(body));
            (_, body) = await Api.Post("api/soWill/listaUsuarios", conta);
            // The platform's registro of the new user is what the inactivation addresses.
            string registro = (string)Api.Json(body).Single(u => (string)u["nome"] == nome)["registro"];

            (status, body) = await Api.Send(HttpMethod.Delete, "api/soWill/inativaUsuario", Newtonsoft.Json.JsonConvert.SerializeObject(new { usuario = new { registro, nome, usuario_alarme = "S" }, identificadorSoWill = conta }));
            // Inactivating answers 'Atualizado com sucesso'.
            Assert.Equal("Atualizado com sucesso", (string)Api.Json(body));
            // The platform's user now has situacao I.
            Assert.Equal("I", (string)(await Estado("sowill"))["usuarios"].Single(u => (string)u["registro"] == registro)["situacao"]);

            // A random suffix makes the zone's description unique.
            string zona = "PORTA " + Guid.NewGuid().ToString("N")[..6];
            (status, body) = await Api.Post("api/soWill/cadastraZona", new { zona = new { descricao = zona, auxiliar = "002", situacao = "A" }, identificadorSoWill = conta });
            Assert.Equal("Cadastrado com sucesso", (string)Api.Json(body));
            (_, body) = await Api.Post("api/soWill/listaZonas", conta);
            // The new zone is listed with its auxiliary and situation as posted.
            Assert.Equal("002|A", Api.Json(body).Where(z => (string)z["descricao"] == zona).Select(z => $"{z["auxiliar"]}|{z["situacao"]}").Single());
        }

        // ------------------------------------------------------------ Sentinela

        [Fact]
        public async Task SentinelaListsTheAccountsSetsMaintenanceAndReadsTheHistory()
        {
            // Customer 6601 holds key 6600 with partition '002'.
            Api.Sql(@"DELETE FROM Chaves WHERE CodCliente = 6601;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6601, 6600, '6600', '002');");
            // A random five-digit suffix gives each run its own account on the stub.
            string conta = "66" + Random.Shared.Next(10000, 99999);
            // One event yesterday at 09:00 and one four days ago.
            await Plataforma("sentinela", "eventos", new[] {
                new { conta, data = Data(DateTime.Today.AddDays(-1).AddHours(9)), codigo = "E130", userZone = "003", descricao = "Disparo" },
                new { conta, data = Data(DateTime.Today.AddDays(-4).AddHours(9)), codigo = "E131", userZone = "004", descricao = "Antigo" } });
            // One zone customization for the account.
            await Plataforma("sentinela", "personalizacoes", new { conta, zona = "003", descricao = "SALA", data = Data(DateTime.Today), usuario = "OPERADOR" });
            string token = Api.Token("tec6000", "Service");

            var (status, body) = await Api.Get("api/Sentinela?codCliente=6601", token);
            // The account listing returns partition '002' as 2, without its leading zeros.
            Assert.Equal("6600|2", Api.Json(body).Select(c => $"{c["Chave"]}|{c["Particao"]}").Single());

            (status, body) = await Api.Get($"api/Sentinela?idConta={conta}&status=1", token);
            Assert.Equal(200, status);
            // status=1 puts the account in maintenance on the platform.
            Assert.Equal("1", (string)(await Estado("sentinela"))["manutencao"][conta]);

            // today and the two days before
            (status, body) = await Api.Get($"api/Sentinela?idConta={conta}&dataAtual={DateTime.Today:yyyy-MM-dd}&mostrarTresDiasAnterior=true", token);
            // With the extra days, yesterday's event is in and the four-day-old one out; the
            // events come as a JSON string in Content, parsed again.
            Assert.Equal(new[] { "E130" }, JObject.Parse((string)Api.Json(body)["Content"])["eventos"].Select(e => (string)e["codigo"]));
            (status, body) = await Api.Get($"api/Sentinela?idConta={conta}&dataAtual={DateTime.Today:yyyy-MM-dd}&mostrarTresDiasAnterior=false", token);
            // Without them only today counts, which has no events.
            Assert.Empty(JObject.Parse((string)Api.Json(body)["Content"])["eventos"]);

            (status, body) = await Api.Get($"api/Sentinela?idConta={conta}", token);
            // With neither date nor status, the call returns the account's zone customizations.
            Assert.Equal("003|SALA", JObject.Parse((string)Api.Json(body)["Content"])["personalizacoes"].Select(z => $"{z["zona"]}|{z["descricao"]}").Single());

            (status, body) = await Api.Get("api/Sentinela?codCliente=6699", token);
            // A customer with no key is answered with 500 and a message.
            Assert.Equal(500, status);
            Assert.Contains("Cliente não possui conta no Sentinela", body);
        }

        // ------------------------------------------------------------ IntegraDocs (a document by the hash of its link)

        /// <summary>The link's hash: HashBase64 (Inside.Cryptography) of the 3-character document type and the identifier.</summary>
        static string Hash(string tipo, int identificador)
        {
            // TripleDES over the type and the identifier.
            using var des = TripleDES.Create();
            // The key is the 16-byte MD5 digest of a fixed string.
            des.Key = MD5.HashData(Encoding.UTF8.GetBytes("Inside.Cryptography.HashBase64"));
            // ECB and PKCS7 padding, so the output depends only on the key and the plaintext.
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            // The plaintext is the type followed by the number, so '001' and 6700 give '0016700'.
            byte[] dados = Encoding.UTF8.GetBytes(tipo + identificador);
            // Base64 may hold '+', '/' and '=', which would change the query string, so the result
            // is URI-escaped.
            return Uri.EscapeDataString(Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(dados, 0, dados.Length)));
        }

        /// <summary>
        /// Seeds one sheet (Planílha) with a single open slip on payment form 6900; link is the
        /// slip's stored URL, or null for a slip not yet issued.
        /// </summary>
        static void BoletoInside(int planilha, string link)
        {
            // Payment form 6900 and the company's bank both use code 900. The sheet's slip has the
            // sheet number as its code, is due in 10 days with 150 open and is not paid. A null
            // link becomes SQL NULL. The digitable line embeds the sheet number, e.g. '00190.00009
            // 06700.000000'.
            Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade) VALUES (6000, 'Unidade 6000');
                       INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, ""RazãoSocial"", CGC) VALUES (6000, 6000, 'Alfa Segurança', '12.345.678/0001-90');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF) VALUES ({planilha}, 'Cliente {planilha}', 6000, 6000, '111.444.777-35');
                       INSERT OR REPLACE INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (6900, 'Boleto Inside', '900');
                       DELETE FROM BancosEmpresa WHERE Empresa = 6000 AND FormaPagamento = 6900;
                       INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, ""DígitoGeral"") VALUES (6000, 6900, '900', '0');
                       DELETE FROM ContasReceber WHERE ""Planílha"" = {planilha};
                       INSERT INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Letra, FormaPagamento, ""DataEmissão"", Vencimento, VencimentoOriginal, Saldo, Pago, NossoNumero, LinkBoleto, BoletoLinhaDigitavel)
                         VALUES ({planilha}, {planilha}, {planilha}, 6000, {planilha}, 'A', 6900, '{Data(DateTime.Today)}', '{Data(DateTime.Today.AddDays(10))}', '{Data(DateTime.Today.AddDays(10))}', 150, 0, '{planilha}0', {(link == null ? "NULL" : $"'{link}'")}, '00190.00009 0{planilha}.000000');");
        }

        [Fact]
        public async Task IntegraDocsGivesEachSlipOfTheSheetItsOwnFile()
        {
            // Slip 6700 keeps its full URL.
            BoletoInside(6700, "https://contaderecebimento.com.br/boletos/6700.pdf");
            // Slips 6702 and 6703 of the same sheet; 6703's link is stored without the host, as a reissued slip's is.
            Api.Sql($@"INSERT INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Letra, FormaPagamento, ""DataEmissão"", Vencimento, VencimentoOriginal, Saldo, Pago, NossoNumero, LinkBoleto, BoletoLinhaDigitavel)
                       SELECT CodInterno + n, ""Planílha"", Cliente, Empresa, ""Número"", 'B', FormaPagamento, ""DataEmissão"", Vencimento, VencimentoOriginal, Saldo, Pago, NossoNumero + n,
                              (CASE n WHEN 2 THEN 'https://contaderecebimento.com.br' ELSE '' END) || '/boletos/' || (CodInterno + n) || '.pdf', '00190.00009 0' || (CodInterno + n) || '.000000'
                       FROM ContasReceber, (SELECT 2 AS n UNION SELECT 3) WHERE CodInterno = 6700;");
            // Each file gets a Guid in its content, so no other slip's file or earlier run's copy
            // can pass the comparison below.
            var conteudos = new List<string>();
            foreach (var boleto in new[] { 6700, 6702, 6703 })
            {
                conteudos.Add($"%PDF-1.4 boleto {boleto} " + Guid.NewGuid());
                // The files are put on the stub at the path their links name.
                await Plataformas.PutAsync($"http://127.0.0.1:8089/_stubs/arquivos/contaderecebimento/boletos/{boleto}.pdf", new StringContent(conteudos.Last()));
            }

            // All three are fetched within about a second: each has a file of its own.
            var (status, body) = await Api.Get("api/IntegraDocs?hash=" + Hash("001", 6700));
            Assert.Equal(200, status);
            // Sorting by digitable line lines the documents up with conteudos: 6700, 6702, 6703.
            var documentos = Api.Json(body).OrderBy(d => (string)d["LinhaDigitavel"]).ToList();
            Assert.Equal(new[] { "00190.00009 06700.000000", "00190.00009 06702.000000", "00190.00009 06703.000000" }, documentos.Select(d => (string)d["LinhaDigitavel"]));
            // Each returned Link is a file name under TempRelatorios whose content has to be that
            // slip's own file.
            for (int i = 0; i < 3; i++)
                Assert.Equal(conteudos[i], await Api.Http.GetStringAsync("TempRelatorios/" + (string)documentos[i]["Link"]));
        }

        [Fact]
        public async Task IntegraDocsRefusesAnOtherTypeAPaidSheetAndASlipNotIssued()
        {
            // Sheet 6701's slip has no link.
            BoletoInside(6701, null);
            // Type 009 is refused and named in the message.
            var (status, body) = await Api.Get("api/IntegraDocs?hash=" + Hash("009", 6701));
            Assert.Equal(400, status);
            Assert.Equal("Tipo de documento 009 não disponível no IntegraDocs.", (string)Api.Json(body));

            (status, body) = await Api.Get("api/IntegraDocs?hash=" + Hash("001", 6701));
            // A slip without a stored link counts as not issued.
            Assert.Equal(400, status);
            Assert.Contains("Boleto Inside não foi gerado.", (string)Api.Json(body));

            // Once the sheet is paid, nothing is left to show.
            Api.Sql("UPDATE ContasReceber SET Pago = 1 WHERE \"Planílha\" = 6701;");
            (status, body) = await Api.Get("api/IntegraDocs?hash=" + Hash("001", 6701));
            Assert.Equal(400, status);
            Assert.Contains("Não existem documentos com os parâmetros informados.", (string)Api.Json(body));
        }

        // ------------------------------------------------------------ partner OS integration ("hash" header)

        static void EmpresaParceira() =>
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia, CGC, ChaveBearerSecreJalralix) VALUES (6000, 6000, 'Empresa 6000', '12.345.678/0001-90', 'hash-6000');");

        [Fact]
        public async Task APartnerFindsTheCustomerAndOpensAnOs()
        {
            EmpresaParceira();
            // Customer 6114's CGCCPF is stored formatted and is looked up by bare digits. It has
            // keys 6114 and 6115. DadosEntidades 16 and 51 hold the last sheet and order numbers
            // that the new OS continues from; 51 is kept per unit. The customer's old OSs are
            // cleared.
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF, Email, ""Endereço"", Bairro, Cep) VALUES (6114, 'Cliente 6114', 6000, 6000, '111.444.777-35', 'c6114@cliente.example', 'Rua A, 10', 'Centro', '01310-100');
                      DELETE FROM Chaves WHERE CodCliente = 6114;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6114, 1, '6114', '01'), (6114, 1, '6115', '02');
                      DELETE FROM DadosEntidades WHERE CodEntidade IN (16, 51);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (16, '6100', NULL), (51, '6200', 6000);
                      DELETE FROM OSs WHERE Cliente = 6114;");
            // The header name and the company's value from EmpresaParceira.
            var hash = ("hash", "hash-6000");

            // permite-abrir-os looks the customer up by document and answers with its data under
            // items.
            var (status, body) = await Enviar(HttpMethod.Get, "api/CriarOsIntegracao/permite-abrir-os?documento=11144477735", null, hash);
            Assert.Equal(200, status);
            var cliente = Api.Json(body)["items"].Single();
            Assert.Equal(6114, (int)cliente["CodCliente"]);
            // The address is joined as street - district - postal code.
            Assert.Equal("Rua A, 10 - Centro - 01310-100", (string)cliente["Endereco"]);
            // The customer's monitoring keys, in order.
            Assert.Equal(new[] { "6114", "6115" }, cliente["DadosMonitoramento"].Select(d => (string)d["ChaveMonitoramento"]));

            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os",
                "{\"CodCliente\":6114,\"CodEmpresa\":6000,\"Tipo\":\"M\",\"Prioridade\":\"A\",\"Observacoes\":\" Central sem sinal \"}", hash);
            // criar-os answers 201 with the next order and sheet numbers, 6200 + 1 and 6100 + 1.
            Assert.Equal(201, status);
            Assert.Equal(6201, (int)Api.Json(body)["numeroOrdem"]);
            Assert.Equal(6101, (int)Api.Json(body)["planilha"]);
            // The saved OS has status A, the observations trimmed of their outer spaces, and user
            // INTEGRACAO.
            Assert.Equal("6201|6000|A|M|A|Central sem sinal|INTEGRACAO", Api.Sql("SELECT Ordem, Empresa, Status, Tipo, Prioridade, \"Observações\", \"Usuário\" FROM OSs WHERE \"Planílha\" = 6101 AND Cliente = 6114;"));
            // Both counters now hold the numbers just used.
            Assert.Equal("6101|6201", Api.Sql("SELECT (SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 16), (SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 51 AND Unidade = 6000);"));

            // This OS belongs to company 6999, with the same customer.
            Api.Sql(@"INSERT INTO OSs (""Planílha"", Ordem, Cliente, Empresa) VALUES (6199, 6299, 6114, 6999);");   // another company's OS
            (status, body) = await Enviar(HttpMethod.Get, "api/CriarOsIntegracao/obter-ordens-servico?codCliente=6114&codEmpresa=6000", null, hash);
            // The company's listing leaves the other company's OS out.
            Assert.Equal(6201, (int)Api.Json(body)["items"].Single()["Ordem"]);
            (status, body) = await Enviar(HttpMethod.Get, "api/CriarOsIntegracao/detalhar-ordem-servico?planilha=6101", null, hash);
            // The detail by sheet includes the customer's record.
            Assert.Equal(200, status);
            Assert.Equal("Cliente 6114", (string)Api.Json(body)["data"]["Cliente"]["Nome"]);
        }

        [Fact]
        public async Task AnOsIsRefusedForABadHashAnotherCompanysCustomerADebtorOrASecondPickup()
        {
            EmpresaParceira();
            // Unit 6000 sets a debt minimum of 100, and entity 173's Descreve of '5' matches the 5
            // days of tolerance in the debt rule below. Customer 6117 belongs to company 6999.
            // Customer 6116 already has an open OS of type R and no receivables. The sheet and
            // order counters start at 6300 and 6400.
            Api.Sql(@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, LibValorMinimo) VALUES (6000, 'Unidade 6000', 100);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6116, 'Cliente 6116', 6000, 6000), (6117, 'Cliente 6117', 6000, 6999);
                      DELETE FROM DadosEntidades WHERE CodEntidade IN (16, 51, 173, 312);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (16, '6300', NULL, NULL), (51, '6400', NULL, 6000), (173, '1', '5', NULL), (312, '1', NULL, 6000);
                      DELETE FROM OSs WHERE Cliente = 6116;
                      INSERT INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, Status, Tipo) VALUES (6116, 6116, 6116, 6000, 6116, 'A', 'R');
                      DELETE FROM ContasReceber WHERE Cliente = 6116;");
            // Builds the request body for a customer and an OS type, always for company 6000.
            string os(int cliente, string tipo) => $"{{\"CodCliente\":{cliente},\"CodEmpresa\":6000,\"Tipo\":\"{tipo}\"}}";

            var (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "M"), ("hash", "outro"));
            // A hash that no company has is refused with 400.
            Assert.Equal(400, status);
            Assert.Equal("O hash informado é inválido.", (string)Api.Json(body)["message"]);
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6117, "M"), ("hash", "hash-6000"));
            Assert.Equal(400, status);
            // Customer 6117 belongs to another company, so it isn't found for this one.
            Assert.Equal("Cliente não encontrado.", (string)Api.Json(body)["message"]);
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "R"), ("hash", "hash-6000"));
            // A second pickup OS is refused while one is open.
            Assert.Equal("Já existe uma OS de Retirada aberta para este cliente.", (string)Api.Json(body)["message"]);
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "X"), ("hash", "hash-6000"));
            Assert.Equal(400, status);
            // X is not a known OS type.
            Assert.Equal("Tipo de OS inválido.", (string)Api.Json(body)["message"]);

            // Debt: what is overdue beyond the 5 days' tolerance (150), above the unit's minimum (100); not what is within them.
            Api.Sql($@"INSERT INTO ContasReceber (CodInterno, Cliente, Vencimento, Saldo) VALUES (61161, 6116, '{Data(DateTime.Today.AddDays(-6))}', 150), (61162, 6116, '{Data(DateTime.Today.AddDays(-3))}', 900);");
            (status, body) = await Enviar(HttpMethod.Post, "api/CriarOsIntegracao/criar-os", os(6116, "M"), ("hash", "hash-6000"));
            Assert.Equal(400, status);
            // Only 61161 counts: it is 6 days overdue, past the tolerance, while 61162 is only 3
            // days overdue. Its 150 exceeds the minimum of 100, so the customer is refused, with
            // the total in the message.
            Assert.StartsWith("Cliente inadimplente: débito total 150", (string)Api.Json(body)["message"]);
            // Every refusal left the customer's single OS alone.
            Assert.Equal("1", Api.Sql("SELECT COUNT(*) FROM OSs WHERE Cliente = 6116;"));
            // No refused call used up a sheet number.
            Assert.Equal("6300", Api.Sql("SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 16;"));
        }

        // ------------------------------------------------------------ Evbetor OS integration (token EvbetorToken)

        /// <summary>The partner's token: the appSetting EvbetorToken of the run's www/Web.config (start.sh makes it).</summary>
        static (string, string) Evbetor() => ("Authorization", "Bearer " + XDocument.Load(Path.Combine(Api.RunDir, "www/Web.config")).Descendants("add")
            .First(e => (string)e.Attribute("key") == "EvbetorToken").Attribute("value").Value);

        /// <summary>
        /// Seeds an open OS whose code, sheet and order all equal os, for a customer of the same
        /// number; repeated calls reset its services and visits.
        /// </summary>
        static void OsEvbetor(int os)
        {
            // Company 6000 has its CNPJ, and the customer has a full address, phone and
            // coordinates. Technician 6199 has Tipo 'Z'. The open OS has status A and type M, a
            // requester, observations, a delivery time and a services total. Its old service and
            // visit rows are cleared and one service line, 11 'Manutenção', is added.
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia, CGC) VALUES (6000, 6000, 'Empresa 6000', '12.345.678/0001-90');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, ""Endereço"", NumCasa, Bairro, Cidade, Estado, Cep, Celular, Latitude, Longitude) VALUES ({os}, 'Cliente {os}', 6000, 6000, 'Rua A', '10', 'Centro', 'São Paulo', 'SP', '01310-100', '11988887777', -23.5613, -46.6565);
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Tipo) VALUES (6199, 'Técnico 6199', 'Z');
                       INSERT OR REPLACE INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, Status, Tipo, Solicitante, ""Observações"", DataEntrega, ""TotalServiços"")
                         VALUES ({os}, {os}, {os}, 6000, {os}, 'A', 'M', 'Joana', 'Trocar sensor. ', '2026-12-20 10:00:00.000', 150);
                       DELETE FROM ""OSServiços"" WHERE ""Planílha"" = {os};
                       DELETE FROM OSAtendimentos WHERE ""Planílha"" = {os};
                       INSERT INTO ""OSServiços"" (""Planílha"", ""CodServiço"", ""Descrição"") VALUES ({os}, 11, 'Manutenção');");
        }

        [Fact]
        public async Task EvbetorOpensTheOsOnThePlatformAndClosesItHere()
        {
            OsEvbetor(6150);

            // CreateIdOs creates the order on the platform.
            var (status, body) = await Enviar(HttpMethod.Get, "evbetor/os/CreateIdOs?codOs=6150", null, Evbetor());
            Assert.Equal(200, status);
            // The platform's id comes back in data.
            string id = (string)Api.Json(body)["data"];
            // The id is stored on the OS as EvbetorPK.
            Assert.Equal(id, Api.Sql("SELECT EvbetorPK FROM OSs WHERE CodInterno = 6150;"));
            // The stub's state is keyed by that id.
            var ordem = (await Estado("evbetor"))[id];
            Assert.Equal("6150", (string)ordem["externalId"]);
            Assert.Equal("12.345.678/0001-90", (string)ordem["ownerCnpj"]);
            // The description is the OS observations followed by 'code - description' of its
            // service: 'Trocar sensor. ' and '11 - Manutenção'.
            Assert.Equal("Trocar sensor. 11 - Manutenção", (string)ordem["description"]);
            // The requester becomes the contact.
            Assert.Equal("Joana", (string)ordem["contact"]["Contato"]);
            // The customer's coordinates are sent as the address location.
            Assert.Equal("-23.5613|-46.6565", $"{ordem["address"]["location"]["Latitude"]}|{ordem["address"]["location"]["Longitude"]}");

            (status, body) = await Enviar(HttpMethod.Post, "evbetor/os/CloseOS", $"{{\"idOS\":\"{id}\",\"tecnico\":6199,\"dataFechamento\":\"2026-12-13T00:00:00\",\"horaFechamento\":\"2026-12-13T15:30:00\",\"observacao\":\"Sensor trocado\"}}", Evbetor());
            // CloseOS takes the platform id, the technician, closing date and time, and an
            // observation.
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["response"]);
            // Closing marks the OS as closed on mobile and appends the platform id in parentheses
            // to the closing note.
            Assert.Equal($"1|Sensor trocado ({id})", Api.Sql("SELECT MobileEncerrada, \"ObservaçõesFechamento\" FROM OSs WHERE CodInterno = 6150;"));
            // A visit row records the technician, the time of horaFechamento alone on a fixed base
            // day, and the observation.
            Assert.Equal("6199|1899-12-30 15:30:00.000|Sensor trocado", Api.Sql("SELECT \"Técnico\", HoraFinal, \"Observações\" FROM OSAtendimentos WHERE \"Planílha\" = 6150;"));
        }

        [Fact]
        public async Task EvbetorRefusesAnotherTokenAClosedOsAndABadUpdate()
        {
            OsEvbetor(6151);
            // The OS already has a platform id.
            Api.Sql("UPDATE OSs SET EvbetorPK = 'ev-6151' WHERE CodInterno = 6151;");

            var (status, _) = await Enviar(HttpMethod.Get, "evbetor/os/CreateIdOs?codOs=6151", null, ("Authorization", "Bearer outro"));
            // Another bearer token is refused with 401.
            Assert.Equal(401, status);
            // The refused call left EvbetorPK as it was.
            Assert.Equal("ev-6151", Api.Sql("SELECT EvbetorPK FROM OSs WHERE CodInterno = 6151;"));

            var (_, body) = await Enviar(HttpMethod.Post, "evbetor/os/UpdateOSEvbetor?idOS=ev-6151&codTecnico=6151", "", Evbetor());
            // Customer 6151 exists but lacks the technician record type, so linking it is refused
            // with a message in data.
            Assert.Equal("O Técnico informado não foi localizado ou o usuário não possui perfil de técnico", (string)Api.Json(body)["data"]);
            (_, body) = await Enviar(HttpMethod.Post, "evbetor/os/UpdateOSEvbetor?idOS=ev-6151&codTecnico=6199", "", Evbetor());
            // Linking technician 6199 answers true.
            Assert.True((bool)Api.Json(body)["response"]);
            // 6199 becomes the OS's technician, and a note starting '<EVBETOR ' is added to
            // ObservacoesInternas.
            Assert.StartsWith("6199|<EVBETOR ", Api.Sql("SELECT \"Técnico\", ObservacoesInternas FROM OSs WHERE CodInterno = 6151;"));
            // A technician and a status in one update: one note each, after the earlier note.
            (status, body) = await Enviar(HttpMethod.Post, "evbetor/os/UpdateOSEvbetor?idOS=ev-6151&codTecnico=6199&statusOS=A", "", Evbetor());
            // The body is the assertion's message, to show why if the status isn't 200.
            Assert.True(status == 200, body);
            Assert.True((bool)Api.Json(body)["response"]);
            // The whole field holds three notes separated by whitespace and nothing after the
            // last: the earlier technician note, then this call's technician and status notes.
            Assert.Matches(@"^<EVBETOR [^>]+>  TÉCNICO Vinculado 6199\s+<EVBETOR [^>]+>  TÉCNICO Vinculado 6199\s+<EVBETOR [^>]+>  STATUS ALTERADO PARA A\s*$",
                           Api.Sql("SELECT ObservacoesInternas FROM OSs WHERE CodInterno = 6151;"));

            // The OS is marked closed beforehand.
            Api.Sql("UPDATE OSs SET MobileEncerrada = 1 WHERE CodInterno = 6151;");
            (status, body) = await Enviar(HttpMethod.Post, "evbetor/os/CloseOS", "{\"idOS\":\"ev-6151\",\"tecnico\":6199,\"dataFechamento\":\"2026-12-13T00:00:00\",\"horaFechamento\":\"2026-12-13T15:30:00\"}", Evbetor());
            // Closing an OS that is already closed fails with 500.
            Assert.Equal(500, status);
            // The error names the reason.
            Assert.Contains("A OS já está fechada", body);
            // The refused close wrote no visit row.
            Assert.Equal("0", Api.Sql("SELECT COUNT(*) FROM OSAtendimentos WHERE \"Planílha\" = 6151;"));
        }
    }
}
