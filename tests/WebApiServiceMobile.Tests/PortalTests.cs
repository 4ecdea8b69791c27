using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The customer portal (jobs J68-J94): its admin settings, what the portal shows the customer, receivables and
    /// their documents, card payments, OSs, SAC, notifications, files, leads, insurance, tracking, surveys and LGPD.
    /// The portal's sign-in stays behind the licence check (SignInTests): its actions are called with the token that
    /// /token would issue (Api.Token(customer code, "Portal")); the admin's actions with a "Service" token.
    /// Keys 5000-5999.</summary>
    public class PortalTests
    {
        static readonly string Servico = Api.Token("admin", "Service");
        static string Portal(int cliente) => Api.Token(cliente.ToString(), "Portal");

        // The passwords and link codes as the product stores them (Funcoes.CriptografaSenha: each character + 23).
        static string Cripto(string texto) => new string(texto.Select(c => (char)(c + 23)).ToArray());

        // What an outside-service stand-in received (GET :8089/_stubs/outbox/<service>).
        static async Task<JArray> Outbox(string servico) =>
            JArray.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico));

        static async Task<JToken> UltimoEmailPara(string destinatario) =>
            (await Outbox("smtp")).LastOrDefault(m => ((string)m["para"]).Contains(destinatario));

        // A unit with its portal settings as the admin saves them (ConfiguracoesPortal: sender e-mail and name).
        static void UnidadeComPortal(int unidade)
        {
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES ({unidade}, 'Unidade {unidade}');
                       INSERT INTO Empresas (CodEmpresa, Unidade, ""RazãoSocial"", Fantasia, CGC) VALUES ({unidade}, {unidade}, 'Segurança {unidade} Ltda', 'Segurança {unidade}', '11.222.333/0001-81');
                       INSERT INTO ConfiguracoesPortal (Uni_Codigo, ConPor_Email, ConPor_Nome, ComPor_OSEmpresaPadrao, ConPor_EmailAlteracaoCadastro, ConPor_EmailSac)
                       VALUES ({unidade}, 'portal{unidade}@exemplo.com.br', 'Portal {unidade}', '', 'cadastro{unidade}@exemplo.com.br', 'sac{unidade}@exemplo.com.br');");
        }

        static void Cliente(int cliente, int unidade, string senha = "0123", string extraColunas = "", string extraValores = "")
        {
            Api.Sql($@"INSERT INTO Clientes (CodCliente, Nome, Fantasia, Unidade, Empresa, CGCCPF, Email, SenhaOnline, Celular{extraColunas})
                       VALUES ({cliente}, 'Cliente {cliente}', 'Fantasia {cliente}', {unidade}, {unidade}, '123.456.789-09', 'cliente{cliente}@exemplo.com.br', '{Cripto(senha)}', '41999990000'{extraValores});");
        }

        // ------------------------------------------------------------------ J68 portal admin configuration

        [Fact]
        public async Task J68_AdminSavesTheUnitsPortalSettingsPhoneAndCss()
        {
            Api.Sql(@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES (5020, 'Unidade 5020');
                      INSERT INTO Empresas (CodEmpresa, Unidade) VALUES (5021, 5020);");
            var config = Api.Json((await Api.Get("api/portal/configs?codUnidade=5020", Servico)).Body);
            Assert.Equal(0, (int)config["conPorCodigo"]);     // no portal row yet

            config["servidorSmtp"] = "127.0.0.1";
            config["email"] = "portal5020@exemplo.com.br";
            config["nome"] = "Portal 5020";
            config["senha"] = "segredo";
            config["empresaPadraoOS"] = true;
            config["osEmpresaPadrao"] = "5021";
            var (status, body) = await Api.Send(HttpMethod.Put, "api/portal/config", config.ToString(), Servico);
            Assert.Equal(200, status);

            config = Api.Json((await Api.Get("api/portal/configs?codUnidade=5020", Servico)).Body);
            Assert.True((int)config["conPorCodigo"] > 0);
            Assert.Equal("portal5020@exemplo.com.br", (string)config["email"]);
            Assert.Equal("segredo", (string)config["senha"]);     // stored encrypted, read back in clear
            Assert.Equal("5021", (string)config["osEmpresaPadrao"]);
            Assert.Equal(Cripto("segredo"), Api.Sql("SELECT ConPor_Senha FROM ConfiguracoesPortal WHERE Uni_Codigo = 5020;"));

            // A useful phone of the unit, and the portal's CSS variables (config.css of the portal in the web root).
            Assert.Equal("true", (await Api.Send(HttpMethod.Post, "api/Portal?descricao=Central%205020&telefone=4130305020&unidade=5020&excluir=false", null, Servico)).Body);
            string css = Path.Combine(Api.RunDir, "www/PortalService/css/config.css");
            Directory.CreateDirectory(Path.GetDirectoryName(css));
            File.WriteAllText(css, ":root {\n\t--MAIN-COLOR: #5B2A8C;\n\t--MENU-ITEM-COLOR: #FFFFFF;\n\t--HEIGTH-LOGO: 30px;\n}\n");
            Assert.Equal("true", (await Api.Post("api/Portal?reset=false", new { mainColor = "#102030", menuColor = "#405060", heigthLogo = "42" }, Servico)).Body);
            Assert.Contains("--MAIN-COLOR: #102030;", File.ReadAllText(css));

            var portal = Api.Json((await Api.Get("api/Portal", Servico)).Body);
            Assert.Equal("#102030", (string)portal["objCss"]["mainColor"]);
            Assert.Equal("42", (string)portal["objCss"]["heigthLogo"]);
            Assert.Contains(portal["telefonesUteis"], t => (string)t["telefone"] == "4130305020" && (string)t["unidade"] == "5020");
            Assert.Contains(portal["configs"], c => (int)c["uniCodigo"] == 5020 && (string)c["email"] == "portal5020@exemplo.com.br");
        }

        [Fact]
        public async Task J68_DefaultCompanyForOssMustBelongToTheUnit()
        {
            Api.Sql(@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES (5600, 'Unidade 5600'), (5601, 'Unidade 5601');
                      INSERT INTO Empresas (CodEmpresa, Unidade) VALUES (5602, 5601);");
            var config = Api.Json((await Api.Get("api/portal/configs?codUnidade=5600", Servico)).Body);
            config["empresaPadraoOS"] = true;
            config["osEmpresaPadrao"] = "5602";     // a company of another unit
            var (status, body) = await Api.Send(HttpMethod.Put, "api/portal/config", config.ToString(), Servico);
            Assert.Equal(403, status);
            Assert.Equal("A empresa informada não existe na unidade 5600", (string)Api.Json(body));

            config["osEmpresaPadrao"] = "";
            (status, body) = await Api.Send(HttpMethod.Put, "api/portal/config", config.ToString(), Servico);
            Assert.Equal(403, status);
            Assert.Equal("É necessário que seja informada uma empresa válida para padrão de abertura de OSs", (string)Api.Json(body));
            Assert.Equal("0", Api.Sql("SELECT COUNT(1) FROM ConfiguracoesPortal WHERE Uni_Codigo = 5600;"));

            // The admin's settings are the Service role's: a portal customer can't save them through the list route.
            Assert.Equal(401, (await Api.Post("api/Portal", new[] { config }, Portal(5600))).Status);
        }

        // ------------------------------------------------------------------ J69 public theme, units, social links

        [Fact]
        public async Task J69_ThemeAndSocialLinksOfTheUnitThePortalIsServedFrom()
        {
            string endereco = new Uri(Api.BaseUrl).GetLeftPart(UriPartial.Authority);
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade, ""EndereçoExternoIntegra"") VALUES (5040, 'Unidade 5040', '{endereco}');
                       INSERT INTO ConfiguracoesPortal (Uni_Codigo, ComPor_OSEmpresaPadrao) VALUES (5040, '');");
            try
            {
                // The admin (or the customer) saves the theme; the public portal reads it by the address it is served from.
                var (status, body) = await Api.Post("api/portal/tema", new { codigoUnidade = 5040, mainColor = "#112233", menuColor = "#445566" }, Servico);
                Assert.Equal(200, status);
                var tema = Api.Json((await Api.Get("api/portal/tema")).Body);
                Assert.Equal(5040, (int)tema["codigoUnidade"]);
                Assert.Equal("#112233", (string)tema["mainColor"]);
                Assert.Equal("bancodados", (string)tema["fonte"]);

                Assert.Equal(200, (await Api.Post("api/Portal/LinksRedesSociais", new { codUnidade = 5040, instagram = "https://instagram.com/u5040", phone = "4130305040" })).Status);
                var links = Api.Json((await Api.Get("api/Portal/LinksRedesSociais")).Body);
                Assert.Equal(5040, (int)links["codUnidade"]);
                Assert.Equal("https://instagram.com/u5040", (string)links["instagram"]);

                // A unit without links of its own gets the default ones; the units list keeps only units whose portal
                // the licence enables (its stand-in refuses them all).
                Assert.Equal(0, (int)Api.Json((await Api.Get("api/Portal/LinksRedesSociais?codUnidade=5041")).Body)["codUnidade"]);
                Assert.Empty(Api.Json((await Api.Get("api/portal/unidades")).Body));
            }
            finally
            {
                Api.Sql(@"UPDATE Unidades SET ""EndereçoExternoIntegra"" = NULL WHERE CodUnidade = 5040;");
            }
        }

        // ------------------------------------------------------------------ J70 access logs

        [Fact]
        public async Task J70_AccessesOfAPeriodAndPerCustomer()
        {
            Api.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Unidade) VALUES (5060, 'Ana Acessos 5060', 5060), (5061, 'Bruno Acessos 5061', 5060);
                      INSERT INTO LogAcessoPortal (Cliente, DataLogin) VALUES (5060, '2031-03-10 10:00:00.000'), (5060, '2031-03-12 09:00:00.000'),
                                                                             (5061, '2031-04-01 09:00:00.000');");
            var periodo = Api.Json((await Api.Get("api/Portal?dataIni=2031-03-01&dataFim=2031-03-31", Servico)).Body);
            Assert.Equal(new[] { 5060, 5060 }, periodo.Select(a => (int)a["codigo"]));
            Assert.Equal(new DateTime(2031, 3, 12, 9, 0, 0), (DateTime)periodo[0]["dataHora"]);

            var porCliente = Api.Json((await Api.Get("api/Portal?filtro=Ana%20Acessos", Servico)).Body);
            var ana = Assert.Single(porCliente);
            Assert.Equal(2, (int)ana["contador"]);

            // An inverted or unreadable period is a bad request.
            Assert.Equal(400, (await Api.Get("api/Portal?dataIni=2031-03-31&dataFim=2031-03-01", Servico)).Status);
            Assert.Equal(400, (await Api.Get("api/Portal?dataIni=ontem&dataFim=2031-03-01", Servico)).Status);
        }

        // ------------------------------------------------------------------ J71 e-mail configuration test

        [Fact]
        public async Task J71_TestMessageGoesFromTheConfiguredSender()
        {
            var (status, body) = await Api.Post("api/portal/testaemail", new { email = "remetente5080@exemplo.com.br", nome = "Portal 5080 ", copia = false }, Servico);
            Assert.Equal("true", body);
            var msg = await UltimoEmailPara("remetente5080@exemplo.com.br");
            Assert.Equal("remetente5080@exemplo.com.br", (string)msg["de"]);
            Assert.Equal("Teste de Envio de Email - Portal do Cliente", (string)msg["assunto"]);

            // The back office's test: from the user's own address.
            Api.Sql(@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Email, ""Funcionário"") VALUES (5080, 'atendente5080', 'atendente5080@exemplo.com.br', 5080);");
            Assert.Equal("\"sucesso\"", (await Api.Get("api/TestaEmail?codUsuario=5080&destinatario=destino5080@exemplo.com.br")).Body);
            Assert.Equal("atendente5080@exemplo.com.br", (string)(await UltimoEmailPara("destino5080@exemplo.com.br"))["de"]);
        }

        [Fact]
        public async Task J71_NoSenderAddressNoMessage()
        {
            Assert.Equal("false", (await Api.Post("api/portal/testaemail", new { email = "", nome = "Portal 5610", copia = false }, Servico)).Body);

            Api.Sql(@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Email, ""Funcionário"") VALUES (5611, 'semmail5611', '', 5611);");
            var (status, body) = await Api.Get("api/TestaEmail?codUsuario=5611&destinatario=destino5611@exemplo.com.br");
            Assert.Equal(400, status);
            Assert.Contains("Remetente de e-mail inválido", body);
            Assert.Null(await UltimoEmailPara("destino5611@exemplo.com.br"));
        }

        // ------------------------------------------------------------------ J72 profile, easy access, data-change request

        [Fact]
        public async Task J72_CustomerUpdatesTheProfileAndTheUnitIsNotified()
        {
            UnidadeComPortal(5100);
            Cliente(5100, 5100);
            var endereco = new { endereco = "Rua das Flores", numero = "100", bairro = "Centro", cidade = "Curitiba", estado = "PR", cep = "80010-000", complemento = "", email = "nota5100@exemplo.com.br" };
            var (status, body) = await Api.Post("api/portal/AtualizaCliente", new
            {
                codCliente = 5100, nomeCliente = "Cliente 5100", unidade = 5100, textoEmail = "Endereço novo: Rua das Flores, 100",
                email = "novo5100@exemplo.com.br", rg = "1234567", dataEmissaoRg = "2010-05-04", orgaoEmissor = "SSP", estadoNaturalidade = "PR",
                naturalidade = "Curitiba", pai = "", mae = "", genero = "F", celular = "41988887777", telefone1 = "", telefone2 = "",
                enderecoGeral = endereco, enderecoCobranca = endereco, enderecoNota = endereco,
                contatos = new[] { new { nome = "Carlos", telefone = "4133334444", email = "carlos5100@exemplo.com.br", codProspect = 0 } }
            }, Portal(5100));
            Assert.Equal("true", body);
            Assert.Equal("Rua das Flores|100|novo5100@exemplo.com.br|41988887777", Api.Sql(@"SELECT ""Endereço"", NumCasa, Email, Celular FROM Clientes WHERE CodCliente = 5100;"));
            Assert.Equal("Carlos|carlos5100@exemplo.com.br", Api.Sql("SELECT Nome, Email FROM ProspectsContatos WHERE CodCliente = 5100;"));
            var msg = await UltimoEmailPara("cadastro5100@exemplo.com.br");
            Assert.Equal("Realizada alteração de cadastro 005100-Cliente 5100 (PORTAL DO CLIENTE)", (string)msg["assunto"]);
            Assert.Equal("portal5100@exemplo.com.br", (string)msg["de"]);

            // A change the customer only asks for goes by e-mail to the same address.
            Assert.Equal("true", (await Api.Post("api/Clientes?cliente=5100&unidade=5100&nome=Cliente%205100", "Quero mudar o vencimento", Portal(5100))).Body);
            Assert.Equal("Quero mudar o vencimento", ((string)(await UltimoEmailPara("cadastro5100@exemplo.com.br"))["mensagem"]).Trim());

            // Easy access: the customers whose e-mail (or CPF) and password match.
            Cliente(5101, 5100, senha: "9999");
            Api.Sql("UPDATE Clientes SET Email = 'familia5100@exemplo.com.br' WHERE CodCliente IN (5100, 5101);");
            var clientes = Api.Json((await Api.Post("api/portal/AcessoFacilitado", new { usuario = "familia5100@exemplo.com.br", senha = "0123" })).Body);
            Assert.Equal(5100, (int)Assert.Single(clientes)["codCliente"]);
        }

        [Fact]
        public async Task J72_TheFullProfileStaysBehindThePortalLicence()
        {
            // The unit's module mask doesn't enable the portal and the licence stand-in refuses: the profile isn't served.
            UnidadeComPortal(5620);
            Cliente(5620, 5620);
            var (status, body) = await Api.Post("api/portal/buscar-cliente", new { codigoCliente = 5620 }, Portal(5620));
            Assert.Equal(500, status);
            Assert.Contains("O Portal do Cliente não está liberado para esta unidade", body);
        }

        // ------------------------------------------------------------------ J73 password change

        [Fact]
        public async Task J73_CustomerChangesTheDefaultPasswordThenItsPassword()
        {
            UnidadeComPortal(5120);
            Cliente(5120, 5120, senha: "0123");
            var (status, body) = await Api.Send(HttpMethod.Post, "api/alteraSenhaPadrao?cliente=5120&novaSenha=Nova%40123&senhaPadrao=true", null, Portal(5120));
            Assert.Equal("true", body);
            Assert.Equal(Cripto("Nova@123") + "|1", Api.Sql("SELECT SenhaOnline, AlteroSenhaPadrao FROM Clientes WHERE CodCliente = 5120;"));

            Assert.Equal("true", (await Api.Send(HttpMethod.Post, "api/Clientes?cliente=5120&senhaAtual=Nova%40123&novaSenha=Outra%40456", null, Portal(5120))).Body);
            Assert.Equal(Cripto("Outra@456"), Api.Sql("SELECT SenhaOnline FROM Clientes WHERE CodCliente = 5120;"));
        }

        [Fact]
        public async Task J73_WeakOrWrongPasswordsChangeNothing()
        {
            UnidadeComPortal(5630);
            Cliente(5630, 5630, senha: "0123");
            foreach (var fraca in new[] { "Ab1%40", "abcdef1%40", "ABCDEF1%40", "Abcdefg%40", "Abcdef12" })
            {
                var (status, body) = await Api.Send(HttpMethod.Post, $"api/alteraSenhaPadrao?cliente=5630&novaSenha={fraca}&senhaPadrao=true", null, Portal(5630));
                Assert.Equal(400, status);
                Assert.StartsWith("\"Senha Fraca!", body);
            }
            Assert.Equal("false", (await Api.Send(HttpMethod.Post, "api/Clientes?cliente=5630&senhaAtual=errada&novaSenha=Outra%40456", null, Portal(5630))).Body);
            Assert.Equal(Cripto("0123"), Api.Sql("SELECT SenhaOnline FROM Clientes WHERE CodCliente = 5630;"));
        }

        // ------------------------------------------------------------------ J93 satisfaction survey (public link)

        [Fact]
        public async Task J93_CustomerAnswersTheSurveyOfAnOsOnce()
        {
            UnidadeComPortal(5520);
            Cliente(5520, 5520);
            Api.Sql(@"INSERT INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, Tipo, Status) VALUES (5520, 5521, 75201, 5520, 5520, 'P', 'F');
                      INSERT INTO ""SacQuestões"" (Unidade, ""TipoAvaliação"", Ordem, ""Questão"") VALUES
                        (0, 'M', 1, 'Como foi o atendimento?'), (5520, 'M', 2, 'O técnico chegou no horário?'), (5529, 'M', 3, 'De outra unidade');");
            string link = Cripto("5520");     // the link's codRef: the OS's CodInterno, encrypted

            var pesquisa = Api.Json((await Api.Get($"api/PesquisaSatisfacao?codRef={link}")).Body);
            Assert.True((bool)pesquisa["valido"]);
            Assert.Equal(75201, (int)pesquisa["numero"]);
            Assert.Equal("M", (string)pesquisa["tipo"]);       // a preventive ('P') OS is a maintenance survey
            Assert.Equal(Cripto("00005520"), (string)pesquisa["cliente"]);
            Assert.Equal("Segurança 5520 Ltda", (string)Api.Json((await Api.Get($"api/PesquisaSatisfacaoGetRazaoSocial?codRef={link}")).Body));

            var questoes = Api.Json((await Api.Get($"api/PesquisaSatisfacao?tipoPesquisa=M&codCliente={pesquisa["cliente"]}")).Body);
            Assert.Equal(new[] { 1, 2 }, questoes.Select(q => (int)q["ordem"]));

            var (status, body) = await Api.Post("api/PesquisaSatisfacao", new
            {
                cliente = (string)pesquisa["cliente"], tipo = "M", usuario = "Portal", contato = "Maria", sugestao = "Tudo certo", nps = 9,
                codOs = 5521, respostas = new[] { new { ordem = 1, resposta = 1 }, new { ordem = 2, resposta = 2 } }
            });
            Assert.Equal("true", body);
            Assert.Equal("5520|M|Maria|9|1|2", Api.Sql("SELECT CodCliente, Tipo, Contato, NPS, P1, P2 FROM SACPesquisas WHERE CodOS = 5521;"));
            Assert.False((bool)Api.Json((await Api.Get($"api/PesquisaSatisfacao?codRef={link}")).Body)["valido"]);
        }
    }
}
