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

        /// <summary>The messages of a stand-in's outbox (shared by every run: pass the count taken before to see only the new ones).</summary>
        static async Task<List<JToken>> Outbox(string servico, int desde = 0) =>
            JArray.Parse(await new HttpClient().GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico)).Skip(desde).ToList();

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
            int antes = (await Outbox("smtp")).Count;
            var (status, body) = await Api.Post("api/Email", new { destinatario = "a6004@destino.example;b6004@destino.example", remetente = "avisos@empresa.example",
                assunto = "Aviso 6004", mensagem = "Sua OS foi agendada.", nomeRemetente = "Empresa" }, Api.Token("tecnico", "Service"));

            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body));
            var msg = (await Outbox("smtp", antes)).Single(m => (string)m["assunto"] == "Aviso 6004");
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
            int antes = (await Outbox("sms-notifica")).Count;
            ProvedorSms("6");
            var (status, body) = await Enviar(HttpMethod.Post, "api/v1/sms/enviar-sms", "{\"Telefone\":\"(11)99999-6005\",\"Mensagem\":\"Técnico a caminho\"}", ("accessToken", "X-Sms-Token"));

            Assert.Equal(200, status);
            Assert.Equal("Message Sent", (string)Api.Json(body));
            var sms = (await Outbox("sms-notifica", antes)).Single(m => (string)m["para"] == "11999996005");
            Assert.Equal("Técnico a caminho", (string)sms["mensagem"]);
            Assert.Equal("Notifica", (string)sms["de"]);
        }

        [Fact]
        public async Task SmsRefusesAWrongTokenAMissingPhoneAndAnUnsupportedProvider()
        {
            int antes = (await Outbox("sms-notifica")).Count;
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
            Assert.DoesNotContain(await Outbox("sms-notifica", antes), m => (string)m["para"] == "11999996006");
        }

        // ------------------------------------------------------------ J100-J103 Sigma Desk (the monitoring centre's own database)

        static readonly string Sigma = Path.Combine(Api.RunDir, "www/App_Data/sigma.db");
        const string Central = "unidade=6000&empresaSigma=6000&chave=6100&particao=01&usuario=web&usuarioService=tec6000";

        /// <summary>Unit 6000 reaches the Sigma Desk database (ConexãoSigma IDSigma 6000 -> App_Data/sigma.db) and
        /// mails the panel's changes to its address; panel 6100 (account 6100-01) is there.</summary>
        static void SigmaDesk()
        {
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE Unidade = 6000;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""Usuário"", Senha) VALUES (6000, 6000, 0, 'App_Data/sigma.db', 'sigma', 'sa', 'senha');
                      INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, ""OSMobileEmailAlteraçãoCentral"", TempoBloqueioCentralSigma) VALUES (6000, 'Unidade 6000', 'central6000@empresa.example', 3);
                      INSERT OR REPLACE INTO Senhas (""IDUsuário"", ""Usuário"", Email, ""Funcionário"") VALUES (6000, 'tec6000', 'tec6000@empresa.example', 6060);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, CodigoSigma, IdColaboradorSigma) VALUES (6060, 'Técnico 6060', 6060, 6050);");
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
            int antes = (await Outbox("smtp")).Count;
            SigmaDesk();
            Api.Sql("DELETE FROM dbAcesso WHERE CD_CLIENTE = 6100; DELETE FROM dbProvidencia WHERE CD_CLIENTE = 6100; DELETE FROM dbAcesso_Log; DELETE FROM dbProvidencia_Log;", Sigma);
            string token = Api.Token("tec6000", "Service");

            var (status, body) = await Api.Post("api/AcessoSigma?" + Central, new { cdAcesso = 0, cdCliente = 6100, idAcesso = 7, idFuncao = 6001, nome = "JOÃO", fone = "11999990000", obs = "dono" }, token);
            Assert.Equal(200, status);
            var acesso = Api.Json(body).Single();
            Assert.Equal("Proprietário", (string)acesso["descFuncao"]);
            (status, body) = await Api.Post("api/AcessoSigma?" + Central, new { cdAcesso = (int)acesso["cdAcesso"], cdCliente = 6100, idAcesso = 8, idFuncao = 6001, nome = "JOÃO SILVA", fone = "11999990001" }, token);
            Assert.Equal(8, (int)Api.Json(body).Single()["idAcesso"]);
            Assert.Equal("7|JOÃO|1", Api.Sql($"SELECT l.ID_ACESSO, l.NOME, g.Log_Operation FROM dbAcesso_Log l JOIN Log g ON g.ID = l.Log_ID WHERE l.CD_ACESSO = {(int)acesso["cdAcesso"]};", Sigma));

            (status, body) = await Api.Post("api/ContatoSigma?" + Central, new { cdProvidencia = 0, cdCliente = 6100, idFuncao = 6002, nome = "Maria", fone1 = "1133330000", violacao = true, prioridade = 2 }, token);
            var contato = Api.Json(body).Single();
            (status, body) = await Api.Get("api/ContatoSigma?unidade=6000&chave=6100&particao=01&empresaSigma=6000", token);
            Assert.Equal("Maria|Vizinho|True", Api.Json(body).Select(c => $"{c["nome"]}|{c["descFuncao"]}|{c["violacao"]}").Single());
            (status, body) = await Api.Send(HttpMethod.Delete, "api/ContatoSigma?" + Central, Newtonsoft.Json.JsonConvert.SerializeObject(new { cdProvidencia = (int)contato["cdProvidencia"], cdCliente = 6100, nome = "Maria" }), token);
            Assert.Empty(Api.Json(body));
            Assert.Equal("Maria|2", Api.Sql($"SELECT l.NOME, g.Log_Operation FROM dbProvidencia_Log l JOIN Log g ON g.ID = l.Log_ID WHERE l.CD_PROVIDENCIA = {(int)contato["cdProvidencia"]};", Sigma));

            var mails = (await Outbox("smtp", antes)).Where(m => ((string)m["assunto"]).EndsWith("Central 6100-01/6000")).ToList();
            Assert.Contains(mails, m => (string)m["assunto"] == "Alteração no acesso da Central 6100-01/6000" && (string)m["para"] == "central6000@empresa.example" && (string)m["de"] == "tec6000@empresa.example");
            Assert.Contains(mails, m => (string)m["assunto"] == "Remoção do contato da Central 6100-01/6000");
        }

        [Fact]
        public async Task SigmaDeskZonesSortByNumberAndShowOnlyActiveProducts()
        {
            int antes = (await Outbox("smtp")).Count;
            SigmaDesk();
            Api.Sql("DELETE FROM dbEvento WHERE CD_CLIENTE = 6100;", Sigma);
            string token = Api.Token("tec6000", "Service");

            var (_, body) = await Api.Get("api/SetorSigma?unidade=6000&empresaSigma=6000", token);
            Assert.Contains(Api.Json(body), p => (int)p["cdProduto"] == 6001);
            Assert.DoesNotContain(Api.Json(body), p => (int)p["cdProduto"] == 6002);

            await Api.Post("api/SetorSigma?" + Central, new { cdEvento = 0, cdCliente = 6100, idEvento = "10", cdProduto = 6002, descricao = "Cozinha" }, token);
            var (status, corpo) = await Api.Post("api/SetorSigma?" + Central, new { cdEvento = 0, cdCliente = 6100, idEvento = "3", cdProduto = 6001, descricao = "Sala", obs = "janela" }, token);
            Assert.Equal(200, status);
            var zonas = Api.Json(corpo);
            Assert.Equal(new[] { "3", "10" }, zonas.Select(z => (string)z["idEvento"]));
            Assert.Equal(new[] { "Sensor IVP", "" }, zonas.Select(z => (string)z["descProduto"]));
            Assert.Contains(await Outbox("smtp", antes), m => (string)m["assunto"] == "Alteração no zoneamento da Central 6100-01/6000" && ((string)m["mensagem"]).Contains("Zona: 3 - Sala"));
        }

        [Fact]
        public async Task SigmaDeskBlocksThePanelListsItsEventsAndUnblocksIt()
        {
            SigmaDesk();
            Api.Sql($@"DELETE FROM DBTECNICOMANUT WHERE CD_CLIENTE = 6100;
                       INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6100; DELETE FROM HISTORICO_ARME WHERE CD_CLIENTE = 6100;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES
                         (6100, 'E130', '3', 6001, '{Data(DateTime.Now)}'), (6100, 'E130', '4', 6001, '{Data(DateTime.Now.AddDays(-1))}');", Sigma);
            string token = Api.Token("tec6000", "Service");

            var (status, body) = await Api.Get("api/Sigma?unidade=6000&chave=6100&particao=01&empresaSigma=6000&usuario=tec6000", token);
            Assert.Equal(200, status);
            Assert.Equal(6100, (int)Api.Json(body)["codCentral"]);
            Assert.Equal("Cachorro bravo", (string)Api.Json(body)["obs"]);
            Assert.Equal("1", Api.Sql("SELECT Manutencao FROM dbCENTRAL WHERE CD_CLIENTE = 6100;", Sigma));
            // the technician's Sigma operator and collaborator; the unit's 3 hours
            Assert.Equal("6050|6060|1|03:00", Api.Sql("SELECT ID_OPERADOR, CD_COLABORADOR, ATIVADO, NU_TEMPO_MANUTENCAO FROM DBTECNICOMANUT WHERE CD_CLIENTE = 6100;", Sigma));

            (status, body) = await Api.Post("api/Sigma?unidade=6000&empresaSigma=6000", new[] { new { codCentral = 6100 } }, token);
            Assert.Equal("E130|3|Disparo de alarme", Api.Json(body).Select(e => $"{e["evento"]}|{e["aux"]}|{e["descricao"]}").Single());

            (status, body) = await Api.Send(HttpMethod.Put, "api/Sigma?unidade=6000&empresaSigma=6000", "[{\"codCentral\":6100}]", token);
            Assert.True((bool)Api.Json(body));
            Assert.Equal("0|0", Api.Sql("SELECT Manutencao, (SELECT ATIVADO FROM DBTECNICOMANUT WHERE CD_CLIENTE = 6100) FROM dbCENTRAL WHERE CD_CLIENTE = 6100;", Sigma));

            (status, body) = await Api.Get("api/Sigma?unidade=6000&chave=6199&particao=01&empresaSigma=6000&usuario=tec6000", token);
            Assert.Equal(500, status);
            Assert.Contains("Central não encontrada", body);
        }

        [Fact]
        public async Task SigmaDeskInstallationDataIsReadAndSaved()
        {
            int antes = (await Outbox("smtp")).Count;
            SigmaDesk();
            Api.Sql("DELETE FROM dbAcesso WHERE CD_CLIENTE = 6100; INSERT INTO dbAcesso (CD_CLIENTE, NOME, SENHA) VALUES (6100, 'MASTER', '1234'), (6100, 'PAINEL', '5678');", Sigma);
            Api.Sql("INSERT OR REPLACE INTO Clientes (CodCliente, Nome, SigmaLocalizaPainel) VALUES (6101, 'Cliente 6101', 'Garagem');");
            string token = Api.Token("tec6000", "Service");

            var (_, body) = await Api.Get("api/Sigma?unidade=6000&empresaSigma=6000", token);
            Assert.Equal(new[] { "JFL 6002", "Paradox 6001" }, Api.Json(body).Select(m => (string)m["modeloCentral"]).Where(m => m.EndsWith(" 6001") || m.EndsWith(" 6002")));
            (_, body) = await Api.Get("api/Sigma?idCentral=6100&unidade=6000&empresaSigma=6000&clienteService=6101", token);
            var dados = Api.Json(body);
            Assert.Equal("Paradox 6001|1130000000|Garagem|1234|5678", string.Join("|", new[] { "modeloCentral", "fone1", "localizacaoPainel", "senhaMaster", "senhaPainel" }.Select(k => (string)dados[k])));

            var (status, corpo) = await Api.Post("api/Sigma?" + Central + "&update=true&clienteService=6101", new { cdCliente = "6100", fone1 = "11 3000 1111", fone2 = "", fonePainel = "11 4000 2222",
                pergunta = "Cor?", resposta = "Azul", senhaCoacao = "9999", referencia = "Perto da praça", codigoModeloCentral = 6002, modeloCentral = "JFL 6002", razao = "Central 6100", localizacaoPainel = "Cozinha" }, token);
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(corpo));
            Assert.Equal("1130001111|1140002222|6002|Cozinha|Azul", Api.Sql("SELECT FONE1, FONEPAINEL, ID_MODELO, TX_LOCALIZACAO_PAINEL, RESPOSTA FROM dbCENTRAL WHERE CD_CLIENTE = 6100;", Sigma));
            Assert.Equal("Cozinha", Api.Sql("SELECT SigmaLocalizaPainel FROM Clientes WHERE CodCliente = 6101;"));
            Assert.Contains(await Outbox("smtp", antes), m => (string)m["assunto"] == "Alteração nos dados da instalação da Central 6100-01/6000");
        }

        /// <summary>The text of a PDF that the program made (the app serves its report folder), from its content streams.</summary>
        static async Task<string> TextoPdf(string arquivo)
        {
            byte[] pdf = await Api.Http.GetByteArrayAsync("TempRelatorios/" + arquivo);
            string bruto = Encoding.Latin1.GetString(pdf), texto = "";
            Assert.StartsWith("%PDF", bruto);
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(bruto, @">>\s*stream\r?\n"))
            {
                int inicio = m.Index + m.Length, fim = bruto.IndexOf("endstream", inicio);
                try
                {
                    using var z = new System.IO.Compression.ZLibStream(new MemoryStream(pdf, inicio, fim - inicio), System.IO.Compression.CompressionMode.Decompress);
                    using var r = new StreamReader(z, Encoding.Latin1);
                    texto += r.ReadToEnd();
                }
                catch (InvalidDataException) { }
            }
            return texto;
        }

        [Fact]
        public async Task ThePortalListsTheCustomersSigmaEventsOfThePeriodAndPrintsThem()
        {
            SigmaDesk();
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (6000, 6000);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6102, 'Cliente 6102', 6000, 6000);
                      DELETE FROM Chaves WHERE CodCliente = 6102;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6102, 6000, '6100', '01');
                      DELETE FROM EventosSigmaOcultaPortal;");
            var hoje = DateTime.Today;
            Api.Sql($@"INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme'), (6002, 'Arme pelo usuário');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6100; DELETE FROM HISTORICO_ARME WHERE CD_CLIENTE = 6100;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES
                         (6100, 'E130', '3', 6001, '{Data(hoje.AddHours(18))}'), (6100, 'E130', '4', 6001, '{Data(hoje.AddDays(-3))}');
                       INSERT INTO HISTORICO_ARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6100, 'R401', '1', 6002, '{Data(hoje.AddDays(-1).AddHours(8))}');", Sigma);
            string token = Api.Token("6102", "Portal");
            static string dia(DateTime d) => d.ToString("yyyy-MM-dd");

            // The period runs through the whole of its last day.
            var (status, body) = await Api.Get($"api/EventosSigma?empresa=6000&cliente=6102&dataIni={dia(hoje.AddDays(-1))}&dataFinal={dia(hoje)}&filtro=rbTodos&idSigma=6000", token);
            Assert.Equal(200, status);
            var eventos = Api.Json(body);
            Assert.Equal(new[] { "R401|1|Arme pelo usuário", "E130|3|Disparo de alarme" }, eventos.Select(e => $"{e["evento"]}|{e["aux"]}|{e["descricao"]}"));

            (status, body) = await Api.Post("api/EventosSigma", eventos, token);
            Assert.Equal(200, status);
            string pdf = await TextoPdf((string)Api.Json(body));
            Assert.Contains("(Eventos Alarmes do Sigma)", pdf);
            Assert.Contains("(Arme pelo usu", pdf);
            Assert.Contains("(Disparo de alarme)", pdf);
        }

        [Fact]
        public async Task ThePortalShowsOnlyTheEventTypesChosenInBothSpellings()
        {
            SigmaDesk();
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (6000, 6000);
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa) VALUES (6103, 'Cliente 6103', 6000, 6000);
                      DELETE FROM Chaves WHERE CodCliente = 6103;
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (6103, 6000, '6100', '01');");
            Api.Sql($@"INSERT OR REPLACE INTO dbEVENTCTID VALUES ('E130', 'Disparo'), ('R401', 'Arme'), ('E602', 'Teste periódico');
                       INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (6001, 'Disparo de alarme'), (6002, 'Arme pelo usuário');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 6100; DELETE FROM HISTORICO_ARME WHERE CD_CLIENTE = 6100;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6100, 'E130', '3', 6001, '{Data(DateTime.Today.AddHours(1))}');
                       INSERT INTO HISTORICO_ARME (CD_CLIENTE, CD_EVENTO, NU_AUXILIAR, CD_FRASE_EVENTO, DT_RECEBIDO) VALUES (6100, '3401', '1', 6002, '{Data(DateTime.Today.AddHours(2))}');", Sigma);
            string admin = Api.Token("tec6000", "Service");

            var (status, body) = await Api.Post("api/portal/sigmadesk/gravar-eventos-exibidos", new[] { new { codigo = "R401", descricao = "Arme" } }, admin);
            Assert.Equal(200, status);
            (_, body) = await Api.Get("api/portal/sigmadesk/listar-conexoes", admin);
            int conexao = Api.Json(body).Where(c => (int)c["idSigma"] == 6000).Select(c => (int)c["codigo"]).Single();
            (_, body) = await Api.Get($"api/portal/sigmadesk/listar-eventos?codInterno={conexao}", admin);
            Assert.Equal(new[] { "R401" }, Api.Json(body)["listaExibidos"].Select(e => (string)e["codigo"]));
            Assert.Equal("R401 / 3401", (string)Api.Json(body)["listaExibidos"][0]["codigoExibicao"]);
            Assert.DoesNotContain(Api.Json(body)["listaTipos"], e => (string)e["codigo"] == "R401");

            string dia = DateTime.Today.ToString("yyyy-MM-dd");
            (_, body) = await Api.Get($"api/EventosSigma?empresa=6000&cliente=6103&dataIni={dia}&dataFinal={dia}&filtro=rbTodos&idSigma=6000", Api.Token("6103", "Portal"));
            Assert.Equal(new[] { "3401" }, Api.Json(body).Select(e => (string)e["evento"]));
            Api.Sql("DELETE FROM EventosSigmaOcultaPortal;");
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
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (16, '6100', NULL), (51, '6200', 6000);
                      DELETE FROM OSs WHERE Cliente = 6114;");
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
                       DELETE FROM OSAtendimentos WHERE ""Planílha"" = {os};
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
