/*
 * Integration tests that drive the running Web API over HTTP through the Api helper and check both
 * its JSON answers and the database rows it leaves behind. Each test seeds its own rows with
 * Api.Sql, using the key block the class summary assigns. It then calls the routes with the shared
 * seller token and reads the results back. Api.Sql answers with columns joined by '|' and rows by
 * newlines, which is why the expected strings are written that way. Unidade, Prospect and
 * NovoProspect derive every related code from the unit key, so a test only picks u. Estado shows
 * what the API sent to the outside services it talks to.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The mobile seller app: sign-in/logoff and version checks, product versions, the API's
    /// help pages, prospects (list, search, map, create, edit, inactivate, delete, form lookups), their contacts, the agenda, sales actions
    /// (with the agenda and Google Calendar), the prospect's timeline, the seller's dashboard and ranking, the installation
    /// follow-up and the Serasa credit check. The mobile sign-in stays behind the licence check (its refusal is tested); the
    /// other actions are called with the token that /token would issue. Keys 1000-1999, one block of 20 per test.</summary>
    public class VendasTests
    {
        /// <summary>
        /// Created once, when the class is first used, so every test shares one token issued for
        /// the user "vendedor" and the Service client.
        /// </summary>
        static readonly string Vendedor = Api.Token("vendedor", "Service");

        /// <summary>
        /// Gives the same text shape that Api.Sql returns for date columns, with three-digit
        /// milliseconds, so a date inserted through D can be compared as plain text.
        /// </summary>
        static string D(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff");

        // The password as Senhas.SenhaSis keeps it (Funcoes.CriptografaSenha of the upper-case text: each character + 23).
        static string Cripto(string senha) => new string(senha.Select(c => (char)(c + 23)).ToArray());

        // The message of an action's exception (Web API's 500 body).
        static string Erro(string body) => (string)Api.Json(body)["ExceptionMessage"];

        /// <summary>
        /// Fetches, as JSON, what the local helper service recorded for the named outside service
        /// ("metricas" for access metrics, "calendario" for calendar events). Tests use it to see
        /// what the API sent out.
        /// </summary>
        static async Task<JToken> Estado(string servico) =>
            JToken.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/" + servico));

        // A unit u with its company u, its salesperson u+1 (Clientes, Tipo 'V') and the entities the forms use: interest u+1,
        // branch u+2, origin u+3, sales action u+4, and the vehicle-total switch 270 (u+5) that the timeline reads.
        static void Unidade(int u)
        {
            // Worked example: Unidade(1040) creates company 1040, salesperson 1041, interest 1041
            // ('Alarme'), branch 1042, origin 1043, action 1044 and switch 1045. Tests therefore
            // pass u+1 as both the seller and the interest code. The tables key these rows
            // differently, so the same number is used twice without a clash.
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES ({u}, 'Unidade {u}');
                       INSERT INTO Empresas (CodEmpresa, Unidade) VALUES ({u}, {u});
                       INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES ({u + 1}, 'Vendedor {u}', {u}, 'V');
                       INSERT INTO DadosEntidades (CodInterno, CodEntidade, Codigo, Descreve, Unidade) VALUES
                         ({u + 1}, 68, '1', 'Alarme', {u}), ({u + 2}, 6, '2', 'Comércio', {u}), ({u + 3}, 69, '3', 'Indicação', {u}),
                         ({u + 4}, 70, 'VISITA', 'Visita', {u}), ({u + 5}, 270, '0', 'Veículos', {u});");
        }

        // A prospect of unit u (with its entities) and of its salesperson u+1.
        static void Prospect(int cod, int u, string nome, string endereco = "Rua A", string numero = "10", string cadastro = null,
                             string extraColunas = "", string extraValores = "")
        {
            // extraColunas and extraValores are pasted in after Ficha, so each must start with a
            // comma and list as many values as columns. cadastro defaults to now, which makes a
            // new prospect a recent one for the 90-day duplicate rule. The phone and CEP are
            // stored formatted; the list route returns them as digits only.
            Api.Sql($@"INSERT INTO Prospects (CodProspect, Unidade, Nome, ""Endereço"", NumCasa, Complemento, Bairro, Cidade, Estado, CEP, Fone1, Fax, Email,
                                              Interesse, Atividade, Origem, Vendedor, DataCadastro, Status, Ficha{extraColunas})
                       VALUES ({cod}, {u}, '{nome}', '{endereco}', '{numero}', '', 'Centro', 'Lins', 'SP', '16400-000', '(14) 3522-1000', '', 'p{cod}@exemplo.com.br',
                               {u + 1}, {u + 2}, {u + 3}, {u + 1}, '{cadastro ?? D(DateTime.Now)}', 'A', ''{extraValores});");
        }

        /// <summary>
        /// Serialized as the JSON body of a create or edit. The name is sent as given, the CEP
        /// without its dash and the e-mail in mixed case, so the tests can check that the API trims
        /// the name, formats the CEP and lower-cases the e-mail. The
        /// latitudeVendedor/longitudeVendedor pair is the seller's own position, not the
        /// prospect's.
        /// </summary>
        static object NovoProspect(int u, string nome, string endereco = "Rua Nova", string numero = "1") => new
        {
            nome, endereco, numeroEndereco = numero, bairro = "Vila", cidade = "Lins", estado = "SP", cep = "16400100",
            fone = "14999990000", fax = "", emailUrl = "Compras@Exemplo.com.br", codDEInteresse = u + 1, codDEAtividade = u + 2,
            codDEOrigem = u + 3, codVendedor = u + 1, codUnidade = u, status = "A", fichaCadastral = "", usuario = "vendedor",
            latitudeVendedor = -21.6m, longitudeVendedor = -49.7m, precisaoVendedor = 5m
        };

        // ------------------------------------------------------------------ mobile sign-in, logoff, version and active user

        [Fact]
        public async Task TheMobileSignInIsRefusedByTheLicenceAndTheLogoffLogsTheDeviceOut()
        {
            // A random suffix makes the user name unique on every run, so the Single lookup in the
            // recorded access metrics finds only this run's entry.
            string usuario = "vend1000." + Guid.NewGuid().ToString("N")[..8];
            // The device is registered as enabled and logged in (UsuarioLogado 1). That state lets
            // the logoff below show a change to 0.
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES (1000, 'Unidade 1000');
                       INSERT INTO Senhas (""IDUsuário"", ""Usuário"", EmailCadastro, SenhaSis) VALUES (1000, '{usuario}', '{usuario}@exemplo.com.br', '{Cripto("SENHA1")}');
                       INSERT INTO SenhasUnidades (""Usuário"", Unidade) VALUES ('{usuario}', 1000);
                       INSERT INTO DispositivosMobile (""IDUsuário"", GUID, IDPacote, Habilitado, UsuarioLogado, ""VersãoApp"")
                       VALUES (1000, 'aparelho-1000', 'br.com.inside.mobvendas', 1, 1, '3.2.0');");
            // guiId names a device different from the registered one, so a sign-in that got past
            // the licence would leave a new DispositivosMobile row. The assertion below checks
            // that no such row appears.
            object login(string senha) => new { user = usuario + "@exemplo.com.br", password = senha, guiId = "aparelho-novo", idFcm = "fcm", idPacote = "br.com.inside.mobvendas", appVersion = "3.2.0" };

            // The password and the user's unit pass; the sales module of the unit is the licence's to grant, and it refuses.
            var (status, body) = await Api.Post("api/v2/Login", login("senha1"), Vendedor);
            // A refusal arrives as a 500 whose body is a JSON string, not an exception object, so
            // it is read with a plain string cast rather than with Erro.
            Assert.Equal(500, status);
            Assert.Equal("O Módulo não esta contratado, caso deseje usar essa aplicação entre em contato com nosso atendimento para contratação.", (string)Api.Json(body));
            // The refused sign-in registered nothing for the new device.
            Assert.Equal("0", Api.Sql("SELECT COUNT(*) FROM DispositivosMobile WHERE GUID = 'aparelho-novo'"));
            (status, body) = await Api.Post("api/v2/Login", login("outra"), Vendedor);
            // The lower-case "senha1" above got past the password check while the stored value
            // encodes "SENHA1", because the comparison uses the upper-case text. "outra" fails it,
            // so the answer is the wrong-credentials message.
            Assert.Equal("Usuário e/ou senha incorretos, verifique e tente novamente", (string)Api.Json(body));

            // Logoff (no token: the app may have lost it): the device is logged out and the access metrics get the LOGOFF.
            (status, body) = await Api.Send(HttpMethod.Post, "api/Login?idPacote=br.com.inside.mobvendas&myGuid=aparelho-1000&appVersao=3.2.0&unidade=1000", "1000");
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body));
            // Only the device row of user 1000 is touched; the flag drops from 1 to 0.
            Assert.Equal("0", Api.Sql(@"SELECT UsuarioLogado FROM DispositivosMobile WHERE ""IDUsuário"" = 1000"));
            // Single fails if the metrics hold no entry or more than one entry for this user,
            // which is what the unique user name guards.
            var metrica = (await Estado("metricas")).Single(m => (string)m["usuario"] == usuario);
            Assert.Equal("LOGOFF", (string)metrica["acao"]);
            Assert.Equal(usuario + "@exemplo.com.br", (string)metrica["email"]);
            Assert.Equal("br.com.inside.mobvendas", (string)metrica["app"]);
            Assert.Equal(1000, (int)metrica["unidade"]);
        }

        /// <summary>
        /// Checks the version check of the app, the active-user check and the feedback flag. Its
        /// user ids 1020-1022 come from the test's own block.
        /// </summary>
        [Fact]
        public async Task AnOlderAppVersionIsAskedToUpdateAndAnInactiveUserIsTold()
        {
            // A deactivation date one day ahead keeps user 1022 counted as active even though
            // UsuárioInativo is 1.
            string amanha = D(DateTime.Now.AddDays(1));
            // The package name carries the block number, so the highest version seen for it comes
            // only from these two devices: 3.1.0 and 3.2.0, giving 3.2.0.
            Api.Sql($@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""UsuárioInativo"", ""DataDesativação"") VALUES
                         (1020, 'ativo1020', 0, NULL), (1021, 'inativo1021', 1, NULL), (1022, 'saindo1022', 1, '{amanha}');
                       INSERT INTO DispositivosMobile (""IDUsuário"", GUID, IDPacote, ""VersãoApp"") VALUES
                         (1020, 'a', 'br.com.inside.mobos1020', '3.1.0'), (1021, 'b', 'br.com.inside.mobos1020', '3.2.0');");

            // The highest version that signed in with the package is the current one.
            var pendente = Api.Json((await Api.Get("api/ValidaVersao?idPacote=br.com.inside.mobos1020&appVersion=3.1.5", Vendedor)).Body);
            // 3.1.5 is below 3.2.0, so the app gets the update notice, whose title is checked.
            Assert.Equal("Atualização Pendente", (string)pendente["titulo"]);
            // An app already at the current version gets a JSON empty string ("\"\"" as raw text)
            // instead of a notice.
            Assert.Equal("\"\"", (await Api.Get("api/ValidaVersao?idPacote=br.com.inside.mobos1020&appVersion=3.2.0", Vendedor)).Body);

            // Success is signalled by an empty JSON string with 200, and failures by a JSON string
            // message with 500.
            Assert.Equal((200, "\"\""), await Api.Get("api/ValidaUsuarioAtivo?codUsuario=1020", Vendedor));
            Assert.Equal((500, "\"Usuário inativo.\""), await Api.Get("api/ValidaUsuarioAtivo?codUsuario=1021", Vendedor));
            Assert.Equal((200, "\"\""), await Api.Get("api/ValidaUsuarioAtivo?codUsuario=1022", Vendedor));   // leaves tomorrow
            // No Senhas row has id 1039, though it lies inside this test's block.
            Assert.Equal((500, "\"Usuário não encontrado.\""), await Api.Get("api/ValidaUsuarioAtivo?codUsuario=1039", Vendedor));

            // The feedback route takes its input from the query string only, so it is sent with no
            // body.
            Assert.Equal("true", (await Api.Send(HttpMethod.Post, "api/AtualizaFeedback?codUsuario=1020", null, Vendedor)).Body);
            Assert.Equal("1", Api.Sql(@"SELECT FeedbackUsuario FROM Senhas WHERE ""IDUsuário"" = 1020"));
        }

        // ------------------------------------------------------------------ product versions

        [Fact]
        public async Task VersionsComeFromTheInstalledFileAndTheUpdateServer()
        {
            // The installed version of this API is the file shipped with it, which start.sh puts into the web root.
            string local = File.ReadAllText(Path.Combine(Api.Root, "002_WebApiServiceMobile/IntegraServiceWebApiVersion.txt")).Trim();
            // Folder of the update files that the API reads the current versions from.
            string atualizacoes = Path.Combine(Api.Root, "stubs/services/dados/arquivos/atualizacoes/file/ftp-projetos-vendor");
            // Reads one version file, trimmed as the version text would be, so a trailing newline
            // in the file does not break the comparison.
            string versao(string arquivo) => File.ReadAllText(Path.Combine(atualizacoes, arquivo)).Trim();

            // Called with no token; the route still answers 200.
            var (status, body) = await Api.Get("api/versoes");
            Assert.Equal(200, status);
            var v = Api.Json(body);
            // The local version equals the file shipped beside the API, while the "current" values
            // come from the update folder.
            Assert.Equal(local, (string)v["versaoIntegraLocal"]);
            Assert.Equal(versao("atualizador/integra-service-web-api/latest/IntegraServiceWebApiVersion.txt"), (string)v["versaoIntegraAtual"]);
            Assert.Equal(versao("Projetos/PortalServiceNewVersion.txt"), (string)v["versaoPortal"]);
            Assert.Equal(versao("atualizador/on-premises/latest/OnPremisesVersion.txt"), (string)v["versaoOnPremisesAtual"]);
            Assert.Equal("", (string)v["urloPremises"]);              // the licence service gives no on-premises address
            // With no on-premises address, the installed on-premises version falls back to
            // "0.0.0".
            Assert.Equal("0.0.0", (string)v["versaoOnPremises"]);

            // The narrower route reports the same two values under different names, so both must
            // agree with api/versoes.
            var integra = Api.Json((await Api.Get("api/versao-integra")).Body);
            Assert.Equal(local, (string)integra["versaoLocal"]);
            Assert.Equal((string)v["versaoIntegraAtual"], (string)integra["versaoAtual"]);
        }

        // ------------------------------------------------------------------ help pages

        [Fact]
        public async Task HelpListsTheApiAndRendersOneAction()
        {
            // The help index lists each action with a link whose id joins the verb and the route,
            // with '/' replaced by '_'.
            var (status, body) = await Api.Get("Help");
            Assert.Equal(200, status);
            // Matches the exact href that the index renders for POST api/AcaoDeVenda.
            Assert.Contains("href=\"/Help/Api/POST-api_AcaoDeVenda\"", body);
            // Route templates keep their query placeholders in the listing, braces included.
            Assert.Contains("GET api/Prospect/informacao/cadastro?codUnidade={codUnidade}", body);

            (status, body) = await Api.Get("Help/Api/POST-api_AcaoDeVenda");
            Assert.Equal(200, status);
            Assert.Contains("<h1>POST api/AcaoDeVenda</h1>", body);
            // The page links the body type to its model page.
            Assert.Contains("/Help/ResourceModel?modelName=AcaoDeVenda", body);
            // The model description names property types by their .NET names, such as Int32.
            Assert.Contains("Int32", body);
        }

        // ------------------------------------------------------------------ prospect list, search and map

        [Fact]
        public async Task TheSellerListsSearchesAndMapsHisProspects()
        {
            // Unit 1040: seller 1041 owns the prospects listed below.
            Unidade(1040);
            // A second seller in the same unit, used to show that the list is filtered by seller
            // and not only by unit.
            Api.Sql("INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (1050, 'Outro vendedor', 1040, 'V');");
            // Only this prospect gets coordinates, so the map result below has exactly one entry.
            Prospect(1051, 1040, "Padaria Central", extraColunas: ", Latitude, Longitude", extraValores: ", -21.67, -49.74");
            Prospect(1052, 1040, "Mercado Sol", "Rua B", "20");
            Prospect(1053, 1040, "Do outro vendedor");
            // Moving 1053 to seller 1050 takes it out of seller 1041's list.
            Api.Sql("UPDATE Prospects SET Vendedor = 1050 WHERE CodProspect = 1053;");
            // status=0 and efetivado=0 apply no filter on those fields, paginacao=0 starts at the
            // first row, and ordenacao=N sorts by name.
            const string lista = "api/ListarProspect?paginacao=0&codUnidade=1040&codVendedor=1041&status=0&repassados=0&efetivado=0&ordenacao=N";

            var prospects = (JArray)Api.Json((await Api.Get(lista, Vendedor)).Body);
            // Name order puts "Mercado Sol" before "Padaria Central", so prospects[1] below is the
            // one with coordinates.
            Assert.Equal(new[] { "Mercado Sol", "Padaria Central" }, prospects.Select(p => (string)p["nome"]));
            var padaria = prospects[1];
            // Descriptions and the seller's name come back in upper case: 'Alarme' becomes
            // "ALARME" and 'Vendedor 1040' becomes "VENDEDOR 1040".
            Assert.Equal("ALARME", (string)padaria["descreveInteresse"]);
            Assert.Equal("VENDEDOR 1040", (string)padaria["nomeVendedor"]);
            // CEP "16400-000" and phone "(14) 3522-1000" are returned with only their digits.
            Assert.Equal("16400000", (string)padaria["cep"]);
            Assert.Equal("1435221000", (string)padaria["fone"]);
            // The full address is built as "street, number - district - city / state" from the
            // seeded columns.
            Assert.Equal("Rua A, 10 - Centro - Lins / SP", (string)padaria["enderecoCompleto"]);

            // The lower-case filter still finds "Padaria Central".
            prospects = (JArray)Api.Json((await Api.Get(lista + "&filtro=padaria", Vendedor)).Body);
            Assert.Equal(1051, (int)prospects.Single()["codProspect"]);

            // The map only has the prospects with coordinates.
            var mapa = (JArray)Api.Json((await Api.Get("api/Prospect?codUnidade=1040&codVendedor=1041", Vendedor)).Body);
            Assert.Equal(-21.67m, (decimal)mapa.Single()["geoLatitude"]);

            // Asking by codProspect returns one object, not an array, with its origin description
            // upper-cased ('Indicação' becomes "INDICAÇÃO").
            var um = Api.Json((await Api.Get("api/Prospect?codProspect=1052", Vendedor)).Body);
            Assert.Equal("Mercado Sol", (string)um["nome"]);
            Assert.Equal("INDICAÇÃO", (string)um["descreveOrigem"]);
        }

        /// <summary>
        /// Unit 1060 and seller 1061. Three prospects differ in one way each: accented name, linked
        /// customer, inactive.
        /// </summary>
        [Fact]
        public async Task TheSearchIgnoresAccentsANumberSearchesTheKeysAndTheFiltersAndPagesApply()
        {
            Unidade(1060);
            // A customer whose ListaChaves holds the panel keys; prospect 1072 is linked to it
            // through CodCliente.
            Api.Sql("INSERT INTO Clientes (CodCliente, Nome, Unidade, ListaChaves) VALUES (1070, 'Cliente com central', 1060, '0457, 0458');");
            Prospect(1071, 1060, "Padaria São João");
            // Linking a customer is what marks a prospect as efetivado in the filter below.
            Prospect(1072, 1060, "Efetivado", extraColunas: ", CodCliente", extraValores: ", 1070");
            Prospect(1073, 1060, "Inativo", extraColunas: ", Inativo", extraValores: ", 1");
            // Without a search the app leaves filtro out (the overload without it).
            string lista(string filtro, int status = 0, int efetivado = 0, int pagina = 0) =>
                $"api/ListarProspect?paginacao={pagina}&codUnidade=1060&codVendedor=1061&status={status}&repassados=0&efetivado={efetivado}&ordenacao=N"
                + (filtro == "" ? "" : "&filtro=" + filtro);
            // Reads only the names, in the order the API returns them.
            async Task<string[]> nomes(string url) => ((JArray)Api.Json((await Api.Get(url, Vendedor)).Body)).Select(p => (string)p["nome"]).ToArray();

            // "%20" is an encoded space. The search has no accents and is upper-case, yet it
            // matches "Padaria São João".
            Assert.Equal(new[] { "Padaria São João" }, await nomes(lista("SAO%20JOAO")));
            Assert.Equal(new[] { "Efetivado" }, await nomes(lista("0457")));               // a number: the customer's panel keys
            // status 2 keeps only the inactive prospect.
            Assert.Equal(new[] { "Inativo" }, await nomes(lista("", status: 2)));
            // status 1 keeps the active ones, whether they are linked to a customer or not.
            Assert.Equal(new[] { "Efetivado", "Padaria São João" }, await nomes(lista("", status: 1)));
            // efetivado 1 keeps only the prospect with a customer.
            Assert.Equal(new[] { "Efetivado" }, await nomes(lista("", efetivado: 1)));
            // paginacao counts rows already shown, not pages. With no filters all three sort as
            // Efetivado, Inativo, Padaria São João, and skipping one row leaves the last two.
            Assert.Equal(new[] { "Inativo", "Padaria São João" }, await nomes(lista("", pagina: 1)));   // skips the rows shown
        }

        // ------------------------------------------------------------------ prospect create, edit, duplicate, inactivate, delete

        [Fact]
        public async Task TheSellerCreatesEditsAndInactivatesAProspectAndItsOpenQuotesFollow()
        {
            // Unit 1080: seller and interest 1081, branch 1082, origin 1083, reason code 1084.
            Unidade(1080);
            // origemSistema=M is saved as OrigemSistema, and the leading and trailing spaces of
            // the name are dropped.
            var (status, body) = await Api.Post("api/Prospect?origemSistema=M", NovoProspect(1080, " Mercearia Boa Vista "), Vendedor);
            Assert.Equal(200, status);
            // The created prospect's code is read from the returned object and used in every later
            // query.
            int cod = (int)Api.Json(body)["codProspect"];
            // Worked: CEP "16400100" is saved as "16400-100", the mixed-case e-mail is
            // lower-cased, and OrigemMobile is 1 for an app create. The user and the seller come
            // from the body.
            Assert.Equal("Mercearia Boa Vista|16400-100|compras@exemplo.com.br|1|M|vendedor|1081",
                Api.Sql($@"SELECT Nome, CEP, Email, OrigemMobile, OrigemSistema, ""Usuário"", Vendedor FROM Prospects WHERE CodProspect = {cod}"));
            // Its first contact, and the seller's position where he registered it.
            Assert.Equal("Mercearia Boa Vista|14999990000|1083", Api.Sql($"SELECT Nome, Fone1, Origem FROM ProspectsContatos WHERE CodProspect = {cod}"));
            // The seller's position is filed under his own code 1081 with event 'P'. Its decimals
            // -21.6 and -49.7 come from the latitudeVendedor and longitudeVendedor fields.
            Assert.Equal("-21.6|-49.7|P", Api.Sql(@"SELECT Latitude, Longitude, Evento FROM ""GeoLocalização"" WHERE CodCliente = 1081"));
            // One without a fax (left out, as the app may) is saved too, with its first contact.
            var semFax = JObject.FromObject(NovoProspect(1080, "Quitanda Sem Fax", "Rua do Fax", "2"));
            semFax.Remove("fax");
            (status, body) = await Api.Post("api/Prospect", semFax, Vendedor);
            // The body is passed as the failure message, so a failing run shows the server's
            // error.
            Assert.True(status == 200, body);
            int codSemFax = (int)Api.Json(body)["codProspect"];
            // Both the prospect and its contact have an empty fax, and the join proves that the
            // first contact was still created.
            Assert.Equal("Quitanda Sem Fax||Quitanda Sem Fax|", Api.Sql($"SELECT p.Nome, p.Fax, c.Nome, c.Fax FROM Prospects p JOIN ProspectsContatos c ON c.CodProspect = p.CodProspect WHERE p.CodProspect = {codSemFax}"));
            // An error naming OrigemSistema that is no missing column (an empty origin, bound as null, is a parameter not
            // supplied) is answered at once, not retried without end.
            (status, body) = await Api.Post("api/Prospect?origemSistema=", NovoProspect(1080, "Quitanda Sem Origem", "Rua da Origem", "3"), Vendedor);
            Assert.Equal(500, status);
            // The failed save left no prospect behind.
            Assert.Equal("0", Api.Sql("SELECT COUNT(*) FROM Prospects WHERE Nome = 'Quitanda Sem Origem'"));

            // An open and a closed quote of the prospect; the edit carries the new address and name to the open one.
            Api.Sql($@"INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", Empresa, Prospect, Status, ""Endereço"", ""Número"", ClienteNome) VALUES
                         (1090, 1090, 1080, {cod}, 'A', 'Rua Nova', '1', 'Mercearia Boa Vista'), (1091, 1091, 1080, {cod}, 'F', 'Rua Nova', '1', 'Mercearia Boa Vista');");
            var prospect = JObject.FromObject(NovoProspect(1080, "Supermercado Boa Vista", "Av. Brasil", "500"));
            // NovoProspect has no code, so the existing one is added to make this an edit rather
            // than a create.
            prospect["codProspect"] = cod;
            // Only the address and name flags are true, so only those groups are carried to the
            // open quote.
            var edicao = new JObject { ["prospect"] = prospect, ["itensAtualizar"] = JObject.Parse("{cpf:false, endereco:true, email:false, telefone:false, nome:true}") };
            (status, body) = await Api.Send(HttpMethod.Put, "api/Prospect/editar", edicao.ToString(), Vendedor);
            Assert.Equal(200, status);
            Assert.Equal("Supermercado Boa Vista|Av. Brasil|500", Api.Sql($@"SELECT Nome, ""Endereço"", NumCasa FROM Prospects WHERE CodProspect = {cod}"));
            // The open quote takes the new street, number, district, city, CEP, state and name.
            // The closed one keeps the old street and number, and its unset columns stay empty.
            Assert.Equal("1090|Av. Brasil|500|Vila|Lins|16400-100|SP|Supermercado Boa Vista\n1091|Rua Nova|1|||||Mercearia Boa Vista",
                Api.Sql(@"SELECT CodInterno, ""Endereço"", ""Número"", Bairro, Cidade, CEP, UF, ClienteNome FROM ""Orçamentos"" WHERE CodInterno IN (1090, 1091) ORDER BY CodInterno"));
            // An edit that sends only the e-mail flag: the flags left out count as not selected.
            prospect["emailUrl"] = "vendas@exemplo.com.br";
            // Only the e-mail flag is sent; the other flags are missing from the object.
            edicao = new JObject { ["prospect"] = prospect, ["itensAtualizar"] = JObject.Parse("{email:true}") };
            (status, body) = await Api.Send(HttpMethod.Put, "api/Prospect/editar", edicao.ToString(), Vendedor);
            Assert.Equal(200, status);
            // The e-mail reaches the open quote, while the address and name stay as the previous
            // edit left them.
            Assert.Equal("vendas@exemplo.com.br|Av. Brasil|Supermercado Boa Vista",
                Api.Sql(@"SELECT Email, ""Endereço"", ClienteNome FROM ""Orçamentos"" WHERE CodInterno = 1090"));

            // Inactivated with a reason: its open quote is cancelled.
            (status, body) = await Api.Send(HttpMethod.Put, "api/Prospect",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { codProspect = cod, usuario = "vendedor", codDEMotivoInativacao = 1084, inativadoMotivoDescreve = "Fechou com outro" }), Vendedor);
            // Inactivation answers 200 and writes its fields.
            Assert.Equal(200, status);
            // Inativo becomes 1, with who did it and the reason code and text exactly as sent.
            Assert.Equal("1|vendedor|1084|Fechou com outro", Api.Sql($"SELECT Inativo, inativoPor, inativoMotivo, inativadoMotivoDescreve FROM Prospects WHERE CodProspect = {cod}"));
            // The open quote becomes 'C' with the cancellation note, and the closed quote keeps
            // 'F' and an empty note.
            Assert.Equal("1090|C|Desativação Prospect\n1091|F|",
                Api.Sql(@"SELECT CodInterno, Status, ObsCancelamentos FROM ""Orçamentos"" WHERE CodInterno IN (1090, 1091) ORDER BY CodInterno"));
        }

        /// <summary>
        /// Unit 1100: three existing prospects, each placed on one side of the 90-day rule.
        /// </summary>
        [Fact]
        public async Task AProspectActiveInTheLast90DaysCantBeRegisteredAgainUnlessDuplicated()
        {
            Unidade(1100);
            // Registered now, so it is recent.
            Prospect(1110, 1100, "Loja Áurea", "Rua das Flores", "100");
            // Registered 120 days ago with no actions, so it is past the 90 days.
            Prospect(1111, 1100, "Loja Antiga", "Rua Velha", "1", cadastro: D(DateTime.Now.AddDays(-120)));
            // Registered 200 days ago, but the action below is only 10 days old.
            Prospect(1112, 1100, "Loja Revisitada", "Rua Velha", "2", cadastro: D(DateTime.Now.AddDays(-200)));
            // The action dated 10 days back is what keeps "Loja Revisitada" inside the window.
            // Hora sits on the 1899-12-30 base day that time-only columns use.
            Api.Sql($@"INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, Hora, CodProspect, Vendedor, Contato, Probabilidade, ""Ação"")
                       VALUES (1110, '{D(DateTime.Today.AddDays(-10))}', '1899-12-30 10:00:00.000', 1112, 1101, 0, 50, 1104);");
            // Posts a new prospect; consulta adds an optional query string.
            async Task<(int, string)> gravar(object p, string consulta = "") => await Api.Post("api/Prospect" + consulta, p, Vendedor);

            // "loja aurea" has no accent and is lower-case, but it still collides with "Loja
            // Áurea".
            var (status, body) = await gravar(NovoProspect(1100, "loja aurea", "Outra Rua", "5"));
            Assert.Equal(500, status);
            Assert.Equal("Já existe um prospect cadastrado com este nome.", Erro(body));
            (status, body) = await gravar(NovoProspect(1100, "Outra Loja", "Rua das Flores", "100"));
            Assert.Equal("Já existe um prospect cadastrado para este endereço.", Erro(body));
            (status, body) = await gravar(NovoProspect(1100, "Loja Revisitada", "Outra Rua", "6"));   // a recent sales action
            Assert.Equal("Já existe um prospect cadastrado com este nome.", Erro(body));

            // "Loja Antiga" is past the window, so a second one with that name is accepted.
            Assert.Equal(200, (await gravar(NovoProspect(1100, "Loja Antiga", "Outra Rua", "7"))).Item1);
            // duplicaProspect=true lets through a prospect that would collide on both name and
            // address.
            Assert.Equal(200, (await gravar(NovoProspect(1100, "Loja Áurea", "Rua das Flores", "100"), "?duplicaProspect=true")).Item1);
            // Two counts in one call come back on two lines; joining them with '|' gives "2|2",
            // meaning each name now has two rows.
            Assert.Equal("2|2", Api.Sql("SELECT COUNT(*) FROM Prospects WHERE Nome = 'Loja Antiga'; SELECT COUNT(*) FROM Prospects WHERE Nome = 'Loja Áurea'").Replace("\n", "|"));
        }

        /// <summary>
        /// Deletion needs no actions, no quotes and an approved release. The release code is passed
        /// separately from the prospect.
        /// </summary>
        [Fact]
        public async Task AProspectIsDeletedOnlyWithoutActionsOrQuotesAndWithTheManagersApproval()
        {
            Unidade(1120);
            Prospect(1130, 1120, "Com ação");
            Prospect(1131, 1120, "Com orçamento");
            Prospect(1132, 1120, "Livre");
            // Release 1130 is still waiting (Ok 0), 1131 was blocked by the manager, and 1132 was
            // released.
            Api.Sql(@"INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, CodProspect) VALUES (1130, '2026-01-10 00:00:00.000', 1130);
                      INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", Prospect, Status) VALUES (1131, 1131, 1131, 'A');
                      INSERT INTO ""Liberações"" (CodInterno, Ok, LiberadoPor, BloqueadoPor) VALUES (1130, 0, NULL, NULL), (1131, 1, NULL, 'gerente'), (1132, 1, 'gerente', NULL);");
            async Task<(int, string)> excluir(int prospect, int liberacao) => await Api.Send(HttpMethod.Delete, $"api/Prospect?codProspect={prospect}&codLiberacao={liberacao}", null, Vendedor);

            // Even with the approved release 1132, the action on the prospect stops the deletion.
            Assert.Equal("Prospect possui ação de venda e não pode ser excluido!", Erro((await excluir(1130, 1132)).Item2));
            Assert.Equal("Prospect possui orçamento e não pode ser excluido!", Erro((await excluir(1131, 1132)).Item2));
            // A free prospect with release 1130, which is still waiting, is refused with the
            // waiting message.
            Assert.Equal("Aguardando liberação gerencial, entre em contato com seu supervisor!", Erro((await excluir(1132, 1130)).Item2));
            Assert.Equal("Liberação gerencial não permitida, entre em contato com seu supervisor!", Erro((await excluir(1132, 1131)).Item2));
            // None of the refused calls deleted anything.
            Assert.Equal("3", Api.Sql("SELECT COUNT(*) FROM Prospects WHERE CodProspect BETWEEN 1130 AND 1132"));

            // Success answers 200 with a JSON string message.
            Assert.Equal((200, "\"Prospect excluido com sucesso!\""), await excluir(1132, 1132));
            Assert.Equal("0", Api.Sql("SELECT COUNT(*) FROM Prospects WHERE CodProspect = 1132"));
        }

        // ------------------------------------------------------------------ form lookups

        [Fact]
        public async Task TheFormListsTheUnitsActiveOptionsAndTheInactivationReasons()
        {
            // Unit 1140 adds one active interest, one inactive, one of another unit, and one
            // inactivation reason (entity 245).
            Unidade(1140);
            Api.Sql(@"INSERT INTO DadosEntidades (CodInterno, CodEntidade, Codigo, Descreve, Unidade, Inativa) VALUES
                        (1150, 68, '5', 'Câmeras', 1140, 0), (1151, 68, '6', 'Desativado', 1140, 1), (1152, 68, '7', 'De outra unidade', 1159, 0),
                        (1153, 245, '1', 'Sem interesse', 1140, 0);");

            // The form's lookups for one unit come back as one object with an array per list.
            var (status, body) = await Api.Get("api/Prospect/informacao/cadastro?codUnidade=1140", Vendedor);
            Assert.Equal(200, status);
            var cadastro = Api.Json(body);
            var interesses = cadastro["interesse"].Select(e => (int)e["codInterno"]).ToList();
            // The lists are ordered by description: "ALARME" (1141, from Unidade) comes before
            // "CÂMERAS" (1150).
            Assert.True(interesses.IndexOf(1141) >= 0 && interesses.IndexOf(1141) < interesses.IndexOf(1150));   // by description
            // Inactive options are left out.
            Assert.DoesNotContain(1151, interesses);
            // So are options of other units.
            Assert.DoesNotContain(1152, interesses);
            // Descriptions are upper-cased, accents kept.
            Assert.Equal("CÂMERAS", (string)cadastro["interesse"].Single(e => (int)e["codInterno"] == 1150)["descreve"]);
            // "ramo" is the branch list (entity 6); "origem" below is entity 69.
            Assert.Contains(cadastro["ramo"], e => (int)e["codInterno"] == 1142);
            Assert.Contains(cadastro["origem"], e => (int)e["codInterno"] == 1143);

            // GET api/Prospect without parameters lists the inactivation reasons. The list is not
            // limited to one unit, so the seeded reason is picked out by its code.
            var motivo = ((JArray)Api.Json((await Api.Get("api/Prospect", Vendedor)).Body)).Single(m => (int)m["codInterno"] == 1153);
            // Unlike the form lists, the reason's description keeps its original case.
            Assert.Equal("Sem interesse", (string)motivo["descreve"]);
            Assert.Equal(1140, (int)motivo["unidade"]);
        }

        // ------------------------------------------------------------------ prospect contacts

        [Fact]
        public async Task TheSellerAddsEditsListsAndDeletesAProspectsContacts()
        {
            // Unit 1160 with prospect 1170, whose contacts are created, changed, listed and
            // removed.
            Unidade(1160);
            Prospect(1170, 1160, "Padaria Central");
            // codContatoProspect 0 means a new contact; an existing code means an update of that
            // contact.
            object contato(int cod, string nome, string cargo) => new
            {
                codContatoProspect = cod, codProspect = 1170, nome, fone1 = "1430001000", fone2 = "", celular = "14999998888", fax = "",
                email = "joao@exemplo.com.br", skype = "", outros = "", dataNascimento = "1980-05-10T00:00:00", setorEmpresa = "Compras",
                cargo, observacoes = "Prefere de manhã"
            };

            // A create answers "cadastrou", with the name trimmed.
            Assert.Equal((200, "\"cadastrou\""), await Api.Post("api/ProspectsContatos", contato(0, " João Silva ", "Gerente"), Vendedor));
            // The new contact's code is read from the table, since the answer carries only the
            // word.
            int cod = int.Parse(Api.Sql("SELECT CodContato FROM ProspectsContatos WHERE CodProspect = 1170"));
            // The same route with the saved code answers "alterou" and updates in place.
            Assert.Equal((200, "\"alterou\""), await Api.Post("api/ProspectsContatos", contato(cod, "João Souza", "Diretor"), Vendedor));
            // cargo is saved as Função, setorEmpresa as Setor and dataNascimento as Nascimento.
            Assert.Equal("João Souza|Diretor|Compras|1980-05-10 00:00:00.000",
                Api.Sql($@"SELECT Nome, ""Função"", Setor, Nascimento FROM ProspectsContatos WHERE CodContato = {cod}"));

            // Without paging or a filter the route returns every contact of the prospect.
            var lista = (JArray)Api.Json((await Api.Get("api/ProspectsContatos?codProspect=1170", Vendedor)).Body);
            Assert.Equal("Diretor", (string)lista.Single()["cargo"]);
            // The lower-case filter with no accent finds the contact named "João Souza".
            lista = (JArray)Api.Json((await Api.Get("api/ProspectsContatos?codProspect=1170&paginacao=0&filtro=joao", Vendedor)).Body);
            Assert.Equal(cod, (int)lista.Single()["codContatoProspect"]);

            // The contact to delete is sent in the body of the DELETE.
            var (status, body) = await Api.Send(HttpMethod.Delete, "api/ProspectsContatos", $"{{\"codContatoProspect\":{cod},\"codProspect\":1170}}", Vendedor);
            // A successful delete answers the JSON literal true.
            Assert.Equal((200, "true"), (status, body));
            Assert.Equal("0", Api.Sql("SELECT COUNT(*) FROM ProspectsContatos WHERE CodProspect = 1170"));
        }

        [Fact]
        public async Task TheOtherContactRoutePagesAndAContactInUseIsKept()
        {
            // Unit 1180 with three contacts: 1191 used by a quote, 1192 by an action, 1193 free.
            Unidade(1180);
            Prospect(1190, 1180, "Mercado Sol");
            Api.Sql(@"INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome) VALUES (1191, 1190, 'Ana'), (1192, 1190, 'Bruno'), (1193, 1190, 'Carla');
                      INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", Prospect, CodContato) VALUES (1191, 1191, 1190, 1191);
                      INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, CodProspect, Contato) VALUES (1192, '2026-01-10 00:00:00.000', 1190, 1192);");

            // api/ProspectContato takes paginacao first: the rows already shown are skipped.
            var lista = (JArray)Api.Json((await Api.Get("api/ProspectContato?paginacao=1&codProspect=1190&filtro=", Vendedor)).Body);
            // One row skipped: "Ana" comes first by name, leaving "Bruno" and "Carla".
            Assert.Equal(new[] { "Bruno", "Carla" }, lista.Select(c => (string)c["nome"]));

            // This delete sends only the contact code, without the prospect.
            async Task<string> excluir(int cod) => (await Api.Send(HttpMethod.Delete, "api/ProspectsContatos", $"{{\"codContatoProspect\":{cod}}}", Vendedor)).Body;
            // The quote check refuses 1191 with its own message.
            Assert.Equal("O contato possui orçamentos!", Erro(await excluir(1191)));
            // The action check refuses 1192 with a different message.
            Assert.Equal("O contato possui ações!", Erro(await excluir(1192)));
            // The free contact is deleted.
            Assert.Equal("true", await excluir(1193));
            // The two contacts in use are still there.
            Assert.Equal("1191,1192", Api.Sql("SELECT group_concat(CodContato) FROM ProspectsContatos WHERE CodProspect = 1190"));
        }

        // ------------------------------------------------------------------ agenda

        [Fact]
        public async Task AnAppointmentThatASalesActionPointsToIsNotDeleted()
        {
            // Unit 1900 with one appointment that an action points to through codAtividade.
            Unidade(1900);
            Prospect(1910, 1900, "Oficina Norte");
            Api.Sql(@"INSERT INTO Agenda (CodAtividade, Atividade, Data, ""Usuário"", Status) VALUES (1911, 'A', '2030-06-01 00:00:00.000', 'vendedor', 'A');
                      INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", CodProspect, codAtividade) VALUES (1911, 1910, 1911);");

            // The appointment is named in the body, and the user and prospect in the query string.
            var (status, body) = await Api.Send(HttpMethod.Delete, "api/Agenda?usuario=vendedor&codProspect=1910", "{\"codAtividade\": 1911}", Vendedor);
            Assert.Equal(500, status);
            // The refusal tells the user to delete the action first.
            Assert.Equal("Agendamento vinculado a uma ação de venda, exclua a ação de venda para remover este agendamento!", Erro(body));
            // The join shows that the appointment and its link to the action both survived.
            Assert.Equal("1911", Api.Sql("SELECT codAtividade FROM Agenda JOIN \"ProspectsAçãoVendas\" USING (codAtividade) WHERE \"CodAção\" = 1911"));
        }

        // ------------------------------------------------------------------ sales actions

        [Fact]
        public async Task ASalesActionWithANextContactBooksTheAgendaAndDeletingItFreesIt()
        {
            // Unit 1200: prospect 1210 and its contact 1211, used by the action below.
            Unidade(1200);
            Prospect(1210, 1200, "Padaria Central");
            Api.Sql("INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome) VALUES (1211, 1210, 'Maria');");
            // The day and the time of day are separate fields; times sit on the 1899-12-30 base
            // day. proximoContato with proximoContatoHora asks for an agenda entry. codDEAcao 1204
            // is the unit's 'VISITA' action.
            var acao = new
            {
                codProspect = 1210, data = "2026-12-10T00:00:00", hora = "1899-12-30T09:30:00", codDEInteresse = 1201, codVendedor = 1201,
                codContatoProspect = 1211, nomeContato = "Maria", probabilidadeFechamento = 60, duracaoAcao = "1899-12-30T00:45:00",
                proximoContato = "2027-01-20T00:00:00", proximoContatoHora = "1899-12-30T14:30:00", descricao = " Visita inicial ",
                codDEAcao = 1204, latitude = -21.6m, longitude = -49.7m, usuario = "vendedor"
            };

            // The answer body is the new action's code as plain text.
            var (status, body) = await Api.Post("api/AcaoDeVenda", acao, Vendedor);
            Assert.Equal(200, status);
            int cod = int.Parse(body);
            // The action row keeps the code of the appointment it booked.
            string agenda = Api.Sql($@"SELECT codAtividade FROM ""ProspectsAçãoVendas"" WHERE ""CodAção"" = {cod}");
            // The appointment takes the next-contact day and time and the user. Its company is the
            // prospect's name, its contact the contact's name, its details a fixed text, and its
            // place the prospect's full address.
            Assert.Equal("2027-01-20 00:00:00.000|1899-12-30 14:30:00.000|vendedor|Padaria Central|Maria|Data de retorno da ação de venda|Rua A, 10 - Centro - Lins / SP",
                Api.Sql($@"SELECT Data, Hora, ""Usuário"", Empresa, Contato, Detalhes, Local FROM Agenda WHERE CodAtividade = {agenda}"));

            // The upper-case filter matches the contact's name.
            var lista = (JArray)Api.Json((await Api.Get("api/AcaoDeVenda?codProspect=1210&paginacao=0&filtro=MARIA", Vendedor)).Body);
            var lida = lista.Single();
            // The list merges the day with the 09:30 time into one value.
            Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 0), (DateTime)lida["data"]);   // the day and the time together
            // The description comes back trimmed.
            Assert.Equal("Visita inicial", (string)lida["descricao"]);
            Assert.Equal("VISITA", (string)lida["descreveAcao"]);
            Assert.Equal("Maria", (string)lida["nomeContato"]);
            // The duration is returned on the base day, so 45 minutes reads as 00:45 on that day.
            Assert.Equal(new DateTime(1899, 12, 30, 0, 45, 0), (DateTime)lida["duracaoAcao"]);
            // Asking by codAcao returns one object carrying the booked appointment.
            var porCodigo = Api.Json((await Api.Get($"api/AcaoDeVenda?codProspect=1210&codAcao={cod}", Vendedor)).Body);
            Assert.Equal(int.Parse(agenda), (int)porCodigo["codAtividade"]);

            (status, body) = await Api.Send(HttpMethod.Delete, "api/AcaoDeVenda",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { codAcaoVendas = cod, codAtividade = int.Parse(agenda), codProspect = 1210, usuario = "vendedor" }), Vendedor);
            Assert.Equal((200, "true"), (status, body));
            // Both the action and its appointment are gone.
            Assert.Equal("0|0", Api.Sql($@"SELECT COUNT(*) FROM ""ProspectsAçãoVendas"" WHERE ""CodAção"" = {cod}; SELECT COUNT(*) FROM Agenda WHERE CodAtividade = {agenda}").Replace("\n", "|"));
        }

        // ------------------------------------------------------------------ prospect timeline (and Google Calendar)

        static object AcaoRemoting(int codAcao, int prospect, int u, string proximo, string hora) => new
        {
            codAcaoVendas = codAcao, data = "2026-12-11T12:00:00", hora = "1899-12-30T10:00:00", codProspect = prospect, codDEInteresse = u + 1,
            codVendedor = u + 1, codContatoProspect = prospect + 1, probabilidadeFechamento = 90, duracaoAcao = "1899-12-30T00:30:00",
            proximoContato = proximo, proximoContatoHora = hora, descricao = "Retornar", codDEAcao = u + 4, latitude = 0, longitude = 0
        };

        /// <summary>
        /// Unit 1220: one remoting action, one quote, one value change and two credit checks end up
        /// on the timeline.
        /// </summary>
        [Fact]
        public async Task TheTimelineShowsActionsQuotesValueChangesAndCreditChecks()
        {
            Unidade(1220);
            Prospect(1230, 1220, "Padaria Central");
            // A unique address per run means the calendar entry kept under it holds only this
            // test's events.
            string google = "vend1220." + Guid.NewGuid().ToString("N")[..8] + "@gmail.example";
            // The quote is 'E' in modality 'L', with products 1200 and services 300, plus 100
            // monitoring, 30 loan and 50 in added services. The value change has a 5.555%
            // discount. Of the two checks, only the one of unit 1220 has a restriction.
            Api.Sql(@"INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome, Fone1) VALUES (1231, 1230, 'Maria', '1435221000');
                      INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", ""NumOrçamento"", Empresa, Prospect, Status, Modalidade, ""Emissão"", ""HoraEmissão"",
                                                 TotalProdutos, ""TotalServiços"", ValorMonitoramento, ValorComodato, CodContato)
                      VALUES (1232, 1232, 1232, 1220, 1230, 'E', 'L', '2026-12-12 00:00:00.000', '1899-12-30 15:00:00.000', 1200, 300, 100, 30, 1231);
                      INSERT INTO ""OrçamentosServiçosAdicionais"" (""Planílha"", ""ValorServiço"") VALUES (1232, 50);
                      INSERT INTO ""OrçamentosValores"" (""Orçamento"", Data, ValorMonitoramento, TotalProdutos, ""TotalServiços"", PDesconto, Desconto, ""Usuário"")
                      VALUES (1232, '2026-12-12 16:00:00.000', 90, 1200, 300, 5.555, 75, 'gerente');
                      INSERT INTO ConsultasSPC (CodProspect, Consulta, Documento, TipoConsulta, ""ComRestrição"", Unidade) VALUES
                        (1230, '2026-12-09 08:00:00.000', '111.444.777-35', 'N', 1, 1220), (1230, '2026-12-09 09:00:00.000', '111.444.777-35', 'N', 0, 1239);");

            // The desktop client saves the action through the remoting gateway with the seller's Google account: the next
            // contact goes to his Google Calendar.
            var (status, body) = await Api.Post("Gateway.aspx", new
            {
                service = "ProspectsAcaoVendas", method = "gravarAcoesVendas",
                args = new object[] { AcaoRemoting(0, 1230, 1220, "2026-12-20T00:00:00", "1899-12-30T14:30:00"), google, "senha-google", 15 }
            });
            // The gateway answers with the new action's code as plain text.
            Assert.Equal(200, status);
            int cod = int.Parse(body);
            // Single: saving once created exactly one event for this account.
            var evento = (await Estado("calendario"))[google].Single();
            Assert.Equal("Padaria Central", (string)evento["title"]);
            // The event's content carries the action code.
            Assert.Equal(cod.ToString(), (string)evento["content"]);
            // The event's place is the street and number only, without district or city.
            Assert.Equal("Rua A, 10", (string)evento["locations"][0]);
            // The start merges the next-contact day with its 14:30 time.
            Assert.Equal(new DateTime(2026, 12, 20, 14, 30, 0), (DateTime)evento["times"][0]["start"]);
            // The 15 passed as the last argument becomes the reminder in minutes.
            Assert.Equal(15, (int)evento["reminders"][0]["minutes"]);

            (status, body) = await Api.Get($"api/TimelineProspect?codProspect=1230&usuario=vendedor&codEmpresa=1220", Vendedor);
            Assert.Equal(200, status);
            var linha = (JArray)Api.Json(body);
            // Each timeline entry names its kind in "tipo".
            var acao = linha.Single(t => (string)t["tipo"] == "Ação de Venda");
            Assert.Equal(cod, (int)acao["codAcaoDeVenda"]);
            // The action was saved with closing probability 90, and the timeline shows it as
            // "bom".
            Assert.Equal("bom", (string)acao["status"]);
            Assert.Equal("Maria", (string)acao["nomeContato"]);
            Assert.Equal("VISITA", (string)acao["descreveAcao"]);
            var orcamento = linha.Single(t => (string)t["tipo"] == "Orçamento");
            // Quote status 'E' is shown as "fechado", and modality 'L' as "Locação".
            Assert.Equal("fechado", (string)orcamento["status"]);
            Assert.Equal("Locação", (string)orcamento["modalidade"]);
            // Worked: 1200 products + 300 services = 1500.
            Assert.Equal(1500m, (decimal)orcamento["totalOrcamentos"]);
            Assert.Equal(180m, (decimal)orcamento["totalRecorrentes"]);     // additional services 50 + monitoring 100 + loan 30
            // The emission day merged with its 15:00 time.
            Assert.Equal(new DateTime(2026, 12, 12, 15, 0, 0), (DateTime)orcamento["data"]);
            var historico = linha.Single(t => (string)t["tipo"] == "Histórico Alteração");
            // 5.555 comes back rounded to two places as 5.56.
            Assert.Equal(5.56m, (decimal)historico["porcentagemDesconto"]);
            Assert.Equal("gerente", (string)historico["usuario"]);
            var serasa = linha.Single(t => (string)t["tipo"] == "Consulta Serasa");   // only the company's unit's check
            // The check with restriction is shown with this text.
            Assert.Equal("* Documento com restrições", (string)serasa["restricao"]);
        }

        [Fact]
        public async Task SavingTheActionAgainMovesItsCalendarEventAndDeletingItRemovesIt()
        {
            // Unit 1240: one action saved, saved again, then deleted through the gateway, while
            // the calendar is watched.
            Unidade(1240);
            Prospect(1250, 1240, "Mercado Sol");
            string google = "vend1240." + Guid.NewGuid().ToString("N")[..8] + "@gmail.example";
            async Task<string> gateway(string metodo, params object[] args) =>
                (await Api.Post("Gateway.aspx", new { service = "ProspectsAcaoVendas", method = metodo, args })).Body;
            // When nothing was recorded for the account, the lookup gives null; that case is
            // treated as no events.
            async Task<JToken> eventos() => (await Estado("calendario"))[google] ?? new JArray();

            // Code 0 creates the action, with a 10-minute reminder.
            int cod = int.Parse(await gateway("gravarAcoesVendas", AcaoRemoting(0, 1250, 1240, "2026-12-20T00:00:00", "1899-12-30T14:30:00"), google, "senha", 10));
            // Saving again with the returned code updates the same action and answers the same
            // code.
            Assert.Equal(cod.ToString(), await gateway("gravarAcoesVendas", AcaoRemoting(cod, 1250, 1240, "2026-12-22T00:00:00", "1899-12-30T09:00:00"), google, "senha", 10));
            // Single proves the event was moved, not added a second time.
            var evento = (await eventos()).Single();
            Assert.Equal(new DateTime(2026, 12, 22, 9, 0, 0), (DateTime)evento["times"][0]["start"]);
            // The action's next contact moved to the new day as well.
            Assert.Equal("2026-12-22 00:00:00.000", Api.Sql($@"SELECT ProxContato FROM ""ProspectsAçãoVendas"" WHERE ""CodAção"" = {cod}"));

            // Deleting through the gateway takes the code and the Google account.
            Assert.Equal("true", await gateway("excluirAcaoVenda", cod, google, "senha"));
            // The event is gone from the calendar.
            Assert.Empty(await eventos());
            // So is the action row.
            Assert.Equal("0", Api.Sql($@"SELECT COUNT(*) FROM ""ProspectsAçãoVendas"" WHERE ""CodAção"" = {cod}"));
        }

        // ------------------------------------------------------------------ seller dashboard

        [Fact]
        public async Task TheDashboardHasTheSellersActionsProspectsAndQuotesOfThePeriod()
        {
            // Unit 1260, seller 1261. The rows sit just inside and just outside the period, to
            // show the period is widened to whole months.
            Unidade(1260);
            Prospect(1270, 1260, "Em novembro", cadastro: "2026-11-05 10:00:00.000");
            Prospect(1271, 1260, "Em outubro", cadastro: "2026-10-31 10:00:00.000");
            // Actions 1270 (in period), 1271 (a month before it) and 1272 (in period but of seller
            // 1269).
            Api.Sql(@"INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, Hora, CodProspect, Vendedor) VALUES
                        (1270, '2026-12-01 00:00:00.000', '1899-12-30 09:00:00.000', 1270, 1261), (1271, '2026-10-30 00:00:00.000', '1899-12-30 09:00:00.000', 1270, 1261),
                        (1272, '2026-12-01 00:00:00.000', '1899-12-30 09:00:00.000', 1270, 1269);
                      INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", Vendedor, Status, ""Emissão"", Fechamento, TotalProdutos, ""TotalServiços"", ValorMonitoramento, ValorComodato) VALUES
                        (1270, 1270, 1261, 'A', '2026-11-20 00:00:00.000', NULL, 100, 0, 0, 0),
                        (1271, 1271, 1261, 'F', '2026-05-05 00:00:00.000', '2026-12-02 00:00:00.000', 10, 20, 30, 40),
                        (1272, 1272, 1261, 'F', '2026-05-05 00:00:00.000', '2026-06-02 00:00:00.000', 10, 20, 30, 40);
                      INSERT INTO ""OrçamentosServiçosAdicionais"" (""Planílha"", ""ValorServiço"") VALUES (1271, 5), (1271, 7);");

            // The period runs from mid-month to early in the next month.
            var (status, body) = await Api.Get("api/v2/Dashboard?dataInicio=2026-11-15&dataFim=2026-12-03&codVendedor=1261", Vendedor);
            Assert.Equal(200, status);
            var painel = Api.Json(body);
            // Only 1270 remains: 1271 falls in the month before the period, and 1272 belongs to
            // another seller.
            Assert.Equal(new DateTime(2026, 12, 1), (DateTime)painel["acaoDeVenda"].Single()["data"]);   // whole months at both ends
            // The prospect from early in the first month is kept because the whole month counts.
            // The one from the month before is not.
            Assert.Equal(new DateTime(2026, 11, 5, 10, 0, 0), (DateTime)painel["prospect"].Single()["dataCadastro"]);
            // A quote counts when it was emitted or closed inside the period: the open one by
            // emission, 1271 by its closing.
            Assert.Equal(new[] { 1270, 1271 }, painel["orcamentos"].Select(o => (int)o["codInterno"]).OrderBy(c => c));
            var fechado = painel["orcamentos"].Single(o => (int)o["codInterno"] == 1271);
            // Worked: 5 + 7 added services + 30 monitoring + 40 loan = 82; the products and
            // services (10, 20) are left out.
            Assert.Equal(82m, (decimal)fechado["totalRecorrentes"]);     // 5 + 7 additional services, 30 monitoring, 40 loan
            Assert.Equal(new DateTime(2026, 12, 2), (DateTime)fechado["fechamento"]);

            // The first version: the seven months that end with the given date's.
            painel = Api.Json((await Api.Get("api/Dashboard?data=2026-12-15&codVendedor=1261", Vendedor)).Body);
            // Counted over those seven months: both actions of seller 1261, including the one from
            // before the v2 period.
            Assert.Equal(2, painel["acaoDeVenda"].Count());
            // The quote closed six months earlier also counts here, so there are three.
            Assert.Equal(3, painel["orcamentos"].Count());
        }

        // ------------------------------------------------------------------ seller ranking

        [Fact]
        public async Task TheRankingSumsEachSellersMonthAndDay()
        {
            // Unit 1280: seller 1281 has rows in the asked month and today, seller 1290 has none,
            // and 1291 is a technician.
            Unidade(1280);
            // The daily figures use today's date while the monthly ones use the asked month, so
            // today's rows add only to the daily ones.
            string hoje = D(DateTime.Today);
            // Prospects 1290 and 1291 fall in the month and 1292 is today's. Quote 1290 ('F') was
            // emitted the month before and closed in the month. 1291 ('C') was emitted and closed
            // in the month, 1292 ('A') emitted in it, and 1293 ('L') emitted and closed today.
            Api.Sql($@"INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (1290, 'Vendedor sem nada', 1280, 'V'), (1291, 'Técnico', 1280, 'T');
                       INSERT INTO Prospects (CodProspect, Unidade, Vendedor, DataCadastro) VALUES
                         (1290, 1280, 1281, '2025-03-10 00:00:00.000'), (1291, 1280, 1281, '2025-03-11 00:00:00.000'), (1292, 1280, 1281, '{hoje}');
                       INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, CodProspect, Vendedor) VALUES (1290, '2025-03-12 00:00:00.000', 1290, 1281);
                       INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", Vendedor, Status, ""Emissão"", Fechamento, TotalProdutos, ""TotalServiços"", ValorMonitoramento, ValorComodato) VALUES
                         (1290, 1290, 1281, 'F', '2025-02-20 00:00:00.000', '2025-03-15 00:00:00.000', 1200, 300, 100, 30),
                         (1291, 1291, 1281, 'C', '2025-03-01 00:00:00.000', '2025-03-16 00:00:00.000', 999, 999, 999, 999),
                         (1292, 1292, 1281, 'A', '2025-03-02 00:00:00.000', NULL, 500, 0, 0, 0),
                         (1293, 1293, 1281, 'L', '{hoje}', '{hoje}', 80, 20, 10, 0);
                       INSERT INTO ""OrçamentosServiçosAdicionais"" (""Planílha"", ""ValorServiço"") VALUES (1290, 50);");

            // The month and year are asked separately, for one unit.
            var (status, body) = await Api.Get("api/Ranking?unidade=1280&mes=3&ano=2025", Vendedor);
            Assert.Equal(200, status);
            var ranking = (JArray)Api.Json(body);
            // Every seller of the unit appears, even one with nothing, but not the technician
            // (Tipo 'T').
            Assert.Equal(new[] { 1281, 1290 }, ranking.Select(r => (int)r["codVendedor"]).OrderBy(c => c));   // the unit's sellers only
            var v = ranking.Single(r => (int)r["codVendedor"] == 1281);
            Assert.Equal(2m, (decimal)v["prospects"]["mensal"]);
            Assert.Equal(1m, (decimal)v["acoes"]["mensal"]);
            // 1291 and 1292 were emitted in the month; 1290 was emitted the month before.
            Assert.Equal(2m, (decimal)v["propostas"]["mensal"]);           // emitted in March
            // 1290 ('F') and 1291 ('C') closed in the month.
            Assert.Equal(2m, (decimal)v["fechamentos"]["mensal"]);         // any closed status but A
            // 1291 is 'C', so its 999s are not added.
            Assert.Equal(180m, (decimal)v["servicosMensais"]["mensal"]);   // closed (F, L, E, P) only: 100 + 30 + 50
            // Worked: 1200 + 300 from quote 1290 alone.
            Assert.Equal(1500m, (decimal)v["produtosServicos"]["mensal"]);
            Assert.Equal(1m, (decimal)v["prospects"]["diario"]);           // today
            Assert.Equal(1m, (decimal)v["fechamentos"]["diario"]);
            // Worked: 80 + 20 from today's quote 1293.
            Assert.Equal(100m, (decimal)v["produtosServicos"]["diario"]);
            // A seller with nothing gets zeros rather than being left out.
            Assert.Equal(0m, (decimal)ranking.Single(r => (int)r["codVendedor"] == 1290)["fechamentos"]["mensal"]);
        }

        // ------------------------------------------------------------------ installation follow-up

        [Fact]
        public async Task TheSellerFollowsTheInstallationOfHisSoldQuotes()
        {
            // Unit 1300, seller 1301: three service orders, of which only 1310 is open and comes
            // from a quote.
            Unidade(1300);
            // The customer's name starts with a space, which the answer drops.
            Api.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (1310, 'Técnico Dois', 1300, 'T'), (1311, ' Cliente Final', 1300, 'C');
                      INSERT INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, ""Técnico"", Vendedor, Status, ""Orçamento"", DataAbertura, DataEntrega) VALUES
                        (1310, 1310, 7310, 1300, 1311, 1310, 1301, 'A', 601, '2026-12-12 08:00:00.000', '2026-12-18 00:00:00.000'),
                        (1311, 1311, 7311, 1300, 1311, 1310, 1301, 'A', 0, '2026-12-12 08:00:00.000', NULL),
                        (1312, 1312, 7312, 1300, 1311, 1310, 1301, 'B', 602, '2026-12-01 08:00:00.000', NULL);
                      INSERT INTO OSAtendimentos (""Planílha"", Data, HoraInicial, HoraFinal, ""Técnico"", ""Observações"", TipoAtendimento) VALUES
                        (1310, '2026-12-13 00:00:00.000', '1899-12-30 08:00:00.000', '1899-12-30 09:00:00.000', 1310, 'Instalado', ''),
                        (1310, '2026-12-13 00:00:00.000', '1899-12-30 10:00:00.000', '1899-12-30 10:30:00.000', 1310, 'Retirada', 'R');");

            var (status, body) = await Api.Get("api/AcompanhamentoInstalacao?vendedor=1301&paginacao=0", Vendedor);
            Assert.Equal(200, status);
            // Without status, only open orders that come from a quote are listed.
            var os = ((JArray)Api.Json(body)).Single();       // open (the default), and from a quote
            Assert.Equal(601, (int)os["numOrcamento"]);
            Assert.Equal(7310, (int)os["ordem"]);
            // The technician's and customer's names come from Clientes.
            Assert.Equal("Técnico Dois", (string)os["tecnico"]);
            Assert.Equal("Cliente Final", (string)os["nomeCliente"]);
            // Status 'A' is shown as "Aberta", and 'B' below as "Fechada".
            Assert.Equal("Aberta", (string)os["status"]);
            Assert.Equal(new DateTime(2026, 12, 18), (DateTime)os["dataEntrega"]);
            // Only the visit not of type 'R' is listed.
            Assert.Equal("Instalado", (string)os["atendimentos"].Single()["observacoes"]);

            // status=B lists the closed order instead.
            os = ((JArray)Api.Json((await Api.Get("api/AcompanhamentoInstalacao?vendedor=1301&paginacao=0&status=B", Vendedor)).Body)).Single();
            Assert.Equal("Fechada", (string)os["status"]);
        }

        [Fact]
        public async Task APageStartsAfterTheOrdersAlreadyShown()
        {
            // Unit 1320: three open orders from quotes for seller 1321.
            Unidade(1320);
            Api.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (1330, 'Técnico', 1320, 'T');
                      INSERT INTO OSs (CodInterno, ""Planílha"", Ordem, Cliente, ""Técnico"", Vendedor, Status, ""Orçamento"") VALUES
                        (1330, 1330, 7330, 1330, 1330, 1321, 'A', 1), (1331, 1331, 7331, 1330, 1330, 1321, 'A', 2), (1332, 1332, 7332, 1330, 1330, 1321, 'A', 3);");
            // Reads only the order numbers, in the order returned.
            async Task<int[]> ordens(int pagina) =>
                ((JArray)Api.Json((await Api.Get($"api/AcompanhamentoInstalacao?vendedor=1321&paginacao={pagina}", Vendedor)).Body)).Select(o => (int)o["ordem"]).ToArray();

            // The newest order number comes first.
            Assert.Equal(new[] { 7332, 7331, 7330 }, await ordens(0));
            // paginacao=2 skips the two orders already shown, leaving 7330.
            Assert.Equal(new[] { 7330 }, await ordens(2));
            // Skipping all three leaves an empty array, not an error.
            Assert.Empty(await ordens(3));
        }

        // ------------------------------------------------------------------ Serasa credit check

        static void EmpresaComSerasa(int u, int validadeDias)
        {
            // Starts from a plain unit and adds the company's Serasa login and state. It also adds
            // entity 240 at u+6, whose description holds the validity in days as text.
            Unidade(u);
            Api.Sql($@"UPDATE Empresas SET ""SerasaUsuário"" = '12345678000190', SerasaSenha = 'senha-serasa', Uf = 'SP' WHERE CodEmpresa = {u};
                       INSERT INTO DadosEntidades (CodInterno, CodEntidade, Codigo, Descreve, Unidade) VALUES ({u + 6}, 240, '1', '{validadeDias}', {u});");
        }

        [Fact]
        public async Task ACreditCheckAsksSerasaOnceAndIsReusedWhileValid()
        {
            // A history check is reused for 30 days.
            EmpresaComSerasa(1340, 30);

            // The document goes as 11 bare digits; utilizaHistorico=true lets a saved check within
            // its validity be reused.
            var (status, body) = await Api.Get("api/Serasa?vendedor=vendedor1340&cpf=98765432100&codEmpresa=1340&utilizaHistorico=true", Vendedor);
            Assert.Equal(200, status);
            var consulta = Api.Json(body);
            Assert.True((bool)consulta["restricao"]);
            Assert.Equal("JOSE DE SOUZA", (string)consulta["nome"]);
            // The 11 digits come back formatted as 987.654.321-00, the same form in which they are
            // saved.
            Assert.Equal("987.654.321-00", (string)consulta["documento"]);
            Assert.Contains("LOJA EXEMPLO LTDA", (string)consulta["xmlRetorno"]);
            // The saved check's code, used to tell reuse from a new query.
            int cod = (int)consulta["codConsulta"];
            // The row records the asking seller, the formatted document, ComRestrição 1, the
            // returned name and city, and the company's unit.
            Assert.Equal("vendedor1340|987.654.321-00|1|JOSE DE SOUZA|CURITIBA|1340",
                Api.Sql($@"SELECT ""Usuário"", Documento, ""ComRestrição"", Nome, Cidade, Unidade FROM ConsultasSPC WHERE CodInterno = {cod}"));

            // Another seller's check of the same document within the validity gets the saved one.
            consulta = Api.Json((await Api.Get("api/Serasa?vendedor=outro1340&cpf=98765432100&codEmpresa=1340&utilizaHistorico=true", Vendedor)).Body);
            Assert.Equal(cod, (int)consulta["codConsulta"]);
            // The reused check still names the first seller.
            Assert.Equal("vendedor1340", (string)consulta["usuario"]);
            // No second row was written, so Serasa was not asked again.
            Assert.Equal("1", Api.Sql("SELECT COUNT(*) FROM ConsultasSPC WHERE Documento = '987.654.321-00'"));

            // Without the seller and the history flag, the route answers only the date of the
            // check.
            var data = (DateTime)Api.Json((await Api.Get("api/Serasa?cpf=98765432100&codEmpresa=1340", Vendedor)).Body);
            // The JSON date is compared with the stored text within a second, not exactly.
            Assert.Equal(DateTime.Parse(Api.Sql($"SELECT Consulta FROM ConsultasSPC WHERE CodInterno = {cod}")), data, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public async Task AnExpiredOrRefusedHistoryAsksAgainAndErrorsReachTheSeller()
        {
            // A check older than the 30-day validity is already on file.
            EmpresaComSerasa(1360, 30);
            // Seeded 40 days back, with the formatted form of the document asked below.
            Api.Sql($@"INSERT INTO ConsultasSPC (CodInterno, Consulta, Documento, ""Usuário"", Unidade) VALUES (1360, '{D(DateTime.Now.AddDays(-40))}', '123.456.789-09', 'antigo', 1360);");
            async Task<JToken> consultar(string cpf, bool historico, int empresa = 1360) =>
                Api.Json((await Api.Get($"api/Serasa?vendedor=vendedor1360&cpf={cpf}&codEmpresa={empresa}&utilizaHistorico={historico}", Vendedor)).Body);

            // With only the 40-day-old check on file, the date route answers the default DateTime.
            Assert.Equal(new DateTime(), (DateTime)Api.Json((await Api.Get("api/Serasa?cpf=12345678909&codEmpresa=1360", Vendedor)).Body));
            // Past its validity, the old check is not reused; a new one is saved under this
            // seller.
            var consulta = await consultar("12345678909", true);                  // 40 days old: Serasa is asked again
            Assert.False((bool)consulta["restricao"]);
            Assert.Equal("vendedor1360", (string)consulta["usuario"]);
            // History off: a new check even though a valid one now exists.
            await consultar("12345678909", false);                               // the seller asks for a fresh one
            // The old check, the one past validity and the fresh one make 3 rows.
            Assert.Equal("3", Api.Sql("SELECT COUNT(*) FROM ConsultasSPC WHERE Documento = '123.456.789-09'"));

            // An error from the Serasa side reaches the seller as the exception message, prefixed
            // with this text.
            Assert.StartsWith("Ocorreram erros ao consultar o Serasa", (string)(await consultar("11122233396", true))["ExceptionMessage"]);
            // Unit 1380 gets no Serasa login, so its company has no settings.
            Unidade(1380);                                                       // a company without the Serasa settings
            // Without the settings the route refuses before asking Serasa.
            Assert.Equal("É necessário configurar a integração com o Serasa", (string)(await consultar("12345678909", false, 1380))["ExceptionMessage"]);
        }
    }
}
