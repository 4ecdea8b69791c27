/*
 * Drives the mobile quote and customer API end to end over HTTP. Each test seeds its own rows with
 * Api.Sql, calls the endpoints through the Get/Send helpers or Api directly, then checks the JSON
 * answer and the rows the call left behind. Most tests start with Unidade, because Produto and
 * Orcamento write rows that point at the company, customer and seller it creates under the same
 * key. E-mails, WhatsApp messages, issued tokens and short links are read back from the local stub
 * server, and generated PDFs from the files folder a test registers. Servico is one class-wide
 * token; the portal, approval and acceptance calls pass another token or none.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The seller's and technician's mobile app around quotes and customers: quotes (list, catalogue,
    /// save, closing, PDF and e-mail), approvals, digital acceptance, customers, referrals, after-sales, tasks, reference
    /// data, the technical sheet and address lookups. The mobile sign-in stays behind the licence check for the module
    /// (SignInTests), so the actions are called with the token that /token issues (Api.Token(user, "Service")).
    /// Keys 2000-2999: each test has its own unit (20xx, or 21xx for the fault tests), company and customer.</summary>
    public class OrcamentoClienteTests
    {
        /// <summary>
        /// Issued once, when the class is first used, and shared by every call made through Get and
        /// Send.
        /// </summary>
        static readonly string Servico = Api.Token("vendedor2000", "Service");

        // The password as the product stores it (Funcoes.CriptografaSenha: each character + 23).
        static string Cripto(string texto) => new string(texto.Select(c => (char)(c + 23)).ToArray());

        /// <summary>
        /// Returns everything the stub server recorded for one channel ("smtp" or
        /// "whatsapp-syvania"). Other runs share this outbox, so tests pick their message by
        /// recipient or subject and usually take the last match.
        /// </summary>
        static async Task<JArray> Outbox(string servico) =>
            JArray.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico));

        /// <summary>
        /// GET with the class token. A status other than 200 fails the test, and the path and body
        /// go into the message; otherwise the body comes back parsed by Api.Json.
        /// </summary>
        static async Task<JToken> Get(string path)
        {
            // Api.Get answers a (status, body) tuple instead of throwing on an error status, so
            // this helper makes the check itself.
            var (status, body) = await Api.Get(path, Servico);
            Assert.True(status == 200, $"{path}: {status} {body}");
            // Reached only on 200, so callers can index the result without checking the status
            // again.
            return Api.Json(body);
        }

        /// <summary>
        /// Same contract as Get for any verb. A null body is sent as no content, which the
        /// action-only POSTs (PDF generation, status changes) depend on.
        /// </summary>
        static async Task<JToken> Send(HttpMethod metodo, string path, object corpo = null)
        {
            // The anonymous object is serialized with Newtonsoft, so its property names reach the
            // controller exactly as written, including the mixed-case ones such as CGCCPF and
            // ClienteVinculado.
            var (status, body) = await Api.Send(metodo, path, corpo == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(corpo), Servico);
            // Fails with the path and body, so an unexpected 500 from the controller shows its
            // message in the test output.
            Assert.True(status == 200, $"{path}: {status} {body}");
            return Api.Json(body);
        }

        // A unit u with its company u (its own conciliadora), the unit's quote settings (270 vehicles not detailed,
        // 41 validity days, 12 the last quote number), a customer u, the unit's consumer (u + 600) and a seller (u + 300,
        // a Clientes row of Tipo 'V'). Quote 2999 keeps the quotes the program numbers (CodInterno = max + 1) above the
        // quotes these tests insert.
        static void Unidade(int u)
        {
            // A unit setup writes rows for keys u, u + 300 and u + 600. Two calls must not share
            // or overlap these keys, or the inserts collide. Quote 2999 is written with INSERT OR
            // REPLACE so any number of tests can run it.
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade, ModLib) VALUES ({u}, 'Unidade {u}', 'XXXXXXXXXXXXXXXXXXXX');
                       INSERT INTO Empresas (CodEmpresa, Unidade, Fantasia, Conciliadora, CGC, ""Endereço"", Bairro, ""Município"", Uf, Telefone)
                       VALUES ({u}, {u}, 'Segurança {u}', {u}, '11.222.333/0001-81', 'Rua das Flores, 100', 'Centro', 'São Paulo', 'SP', '(11) 3333-4444');
                       INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (270, '0', 'Detalha veículos', {u}), (41, '30', 'Validade', {u}), (12, '2500', '{u}', NULL);
                       INSERT INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF, Email, ""Endereço"", Cidade, Estado, CEP, Fone1)
                       VALUES ({u}, 'Cliente {u}', {u}, {u}, '123.456.789-09', 'cliente{u}@exemplo.com.br', 'Rua A, 1', 'São Paulo', 'SP', '01310-100', '(11) 3000-0000');
                       INSERT INTO Clientes (CodCliente, Nome, Unidade, Consumidor) VALUES ({u + 600}, 'Consumidor {u}', {u}, 1);
                       INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo, Email, Celular) VALUES ({u + 300}, 'Vendedor {u}', {u}, 'V', 'vendedor{u}@exemplo.com.br', '(11) 99999-{u}');
                       INSERT OR REPLACE INTO ""Orçamentos"" (CodInterno, Status) VALUES (2999, 'X');");
        }

        // A product of the catalogue with its brand (a DadosEntidades row) and its price and stock at company 'empresa'.
        static void Produto(int codigo, int empresa, string descricao, decimal preco, decimal estoque, string grupo = "Equipamentos")
        {
            // The brand row is inserted first. Its generated CodInterno is then found again by its
            // 'M' + code value through MAX, so a brand left over from an earlier run with the same
            // code does not break the link. The three costs are half the price: a price of 800
            // stores 400 in each.
            Api.Sql($@"INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (5, 'M{codigo}', 'Marca {codigo}');
                       INSERT INTO Produtos (CodProduto, ""Descriçao"", CodMarca, CodUnidade, Pontos, ""GrupoOrçamento"")
                       VALUES ({codigo}, '{descricao}', (SELECT MAX(CodInterno) FROM DadosEntidades WHERE Codigo = 'M{codigo}'), 0, 0, '{grupo}');
                       INSERT INTO LocalizaProdutos (CodProduto, CodEmpresa, TipoEstoque, Estoque, ""Preço"", CustoGerencial, ""CustoMédio"", Custo)
                       VALUES ({codigo}, {empresa}, 1, {estoque}, {preco}, {preco / 2}, {preco / 2}, {preco / 2});");
        }

        // A quote as the office saved it: number = planilha = CodInterno = codigo, company u, customer u, seller u + 300.
        static void Orcamento(int codigo, int u, string status = "A", string validade = "2099-12-31 00:00:00.000")
        {
            // Number, worksheet and CodInterno are all equal, so one key finds the quote by each
            // lookup. TotalProdutos 800 plus TotalServiços 150 gives the 950 the list reports.
            // ValorMonitoramento 90 with comodato 0 is what the read reports as recurring.
            Api.Sql($@"INSERT INTO ""Orçamentos"" (CodInterno, ""Planílha"", ""NumOrçamento"", Cliente, ClienteNome, Empresa, Vendedor, ""Emissão"", Validade, Status,
                                         Modalidade, ""Usuário"", TotalProdutos, ""TotalServiços"", ValorMonitoramento, ValorComodato, Email, CGCCPF, Titulo, Observ)
                       VALUES ({codigo}, {codigo}, {codigo}, {u}, 'Cliente {u}', {u}, {u + 300}, '2026-01-10 09:00:00.000', '{validade}', '{status}',
                               'V', 'VENDEDOR{u}', 800, 150, 90, 0, 'cliente{u}@exemplo.com.br', '123.456.789-09', 'Alarme {codigo}', '');");
        }

        // ------------------------------------------------------------------ quote list, read, templates, observations

        [Fact]
        public async Task SellerListsAndReadsAQuoteAndGetsTheTemplatesAndObservations()
        {
            // Unit, product and quote share key 2016, so the quote's company carries the product's
            // price and stock.
            Unidade(2016);
            Produto(2016, 2016, "Central de alarme 2016", 800, 5);
            Orcamento(2016, 2016);
            // The service row stores the discounted unit price (135) next to the gross (150).
            // Bruto 150 × 2 gives the TotalBruto of 300 that the read returns as totalServicos.
            Api.Sql(@"INSERT INTO ""OrçamentosProdutos"" (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Total, ""PreçoReal"", CustoGerencial)
                      VALUES (2016, 2016, 'Central de alarme 2016', 1, 800, 800, 800, 400);
                      INSERT INTO ""PréOrçamento"" (CodInterno, ""Descrição"", Unidade) VALUES (2016, 'Kit residencial 2016', 2016);
                      INSERT INTO Texto (Unidade, Identifica, Texto) VALUES (2016, 'Orc', 'Instalação em até 10 dias úteis.');
                      INSERT INTO ""Serviços"" (""CodServiço"", ""Descrição"", ""Unitário"", Unidade) VALUES (2016, 'Instalação 2016', 150, 2016);
                      INSERT INTO ""OrçamentoServiços"" (""Planílha"", ""CodServiço"", ""Descrição"", Quantidade, ""Unitário"", Total, Bruto, TotalBruto, ""PreçoReal"")
                      VALUES (2016, 2016, 'Instalação 2016', 2, 135, 270, 150, 300, 150);");

            // Only the "abertos" status is switched on, and the filter 2016 narrows the list to
            // this test's quote inside company 2016.
            var lista = await Get("api/Orcamento?paginacao=0&filtro=2016&usuario=0&ordenacao=E&abertos=true&cancelados=false&encerrados=false" +
                                  "&fechados=false&liberados=false&pendenteLiberacao=false&codEmpresa=2016");
            // Exactly one quote must match, so a leftover row from another test with the same
            // filter would fail here.
            var item = Assert.Single(lista);
            Assert.Equal("Cliente 2016", (string)item["clienteNome"]);
            // Status 'A' in the row comes back as the word "ativo".
            Assert.Equal("ativo", (string)item["status"]);
            // The list total is products plus services from the quote row: 800 + 150 = 950. The
            // monitoring value of 90 is not part of it.
            Assert.Equal(950m, (decimal)item["totalOrcamentos"]);
            Assert.Equal(2016, (int)item["produtos"][0]["codProduto"]);

            // Reading by number and company returns the full quote, with its items joined to the
            // catalogue (the brand comes from the product's CodMarca).
            var orcamento = await Get("api/Orcamento?numOrcamento=2016&codEmpresa=2016");
            Assert.Equal(2016, (int)orcamento["planilha"]);
            Assert.Equal("Marca 2016", (string)orcamento["produtos"][0]["marca"]);
            // Monitoring 90 plus comodato 0.
            Assert.Equal(90m, (decimal)orcamento["totalRecorrentes"]);
            // Services: 2 x 150 gross, sold at 135 (a unit discount of 15 each), so 270 net.
            Assert.Equal(300m, (decimal)orcamento["totalServicos"]);
            Assert.Equal(270m, (decimal)orcamento["totalLiquidoServicos"]);

            // codUnidade alone answers the unit's templates: a fixed blank entry first, then the
            // unit's PréOrçamento rows in upper case.
            var modelos = await Get("api/Orcamento?codUnidade=2016");
            Assert.Equal(new[] { "EM BRANCO", "KIT RESIDENCIAL 2016" }, modelos.Select(m => (string)m["descreve"]));
            // codigoUnidade (not codUnidade) answers the unit's Texto rows of kind 'Orc' as plain
            // strings.
            Assert.Equal(new[] { "Instalação em até 10 dias úteis." }, (await Get("api/Orcamento?codigoUnidade=2016")).Select(o => (string)o));
        }

        /// <summary>
        /// Four quotes of one company: a valid open one, a cancelled one and two open ones whose
        /// Validade has passed. The unit's entity 42 decides which expired ones still show.
        /// </summary>
        [Fact]
        public async Task ListKeepsToTheChosenStatusesAndHidesQuotesPastTheUnitsExtraValidity()
        {
            Unidade(2116);
            Api.Sql("INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (42, '5', 2116);");   // 5 days beyond Validade
            Orcamento(2116, 2116);                                                   // open, valid
            Orcamento(2117, 2116, status: "C");                                      // cancelled
            // Ten days past Validade is more than the unit's 5 extra days, so this quote drops out
            // of the open list.
            Orcamento(2118, 2116, validade: DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd 00:00:00.000"));   // open, expired 10 days ago
            // Two days past Validade is still inside the 5 extra days, so it stays listed as open.
            Orcamento(2119, 2116, validade: DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd 00:00:00.000"));    // open, expired 2 days ago

            // The booleans are interpolated as "True"/"False". The controller's binding accepts
            // either case.
            string Lista(bool abertos, bool cancelados) =>
                $"api/Orcamento?paginacao=0&filtro=&usuario=0&ordenacao=E&abertos={abertos}&cancelados={cancelados}&encerrados=false" +
                "&fechados=false&liberados=false&pendenteLiberacao=false&codEmpresa=2116";

            // Open only: 2116 (valid) and 2119 (inside the extra days). 2118 is past them and 2117
            // is cancelled. Sorted because the list order is by issue date, which all four share.
            Assert.Equal(new[] { 2116, 2119 }, (await Get(Lista(true, false))).Select(o => (int)o["numOrcamento"]).OrderBy(n => n));
            // Cancelled only: the single quote with status 'C'.
            Assert.Equal(new[] { 2117 }, (await Get(Lista(false, true))).Select(o => (int)o["numOrcamento"]));
        }

        // ------------------------------------------------------------------ item catalogue and price lookup

        [Fact]
        public async Task SellerSearchesProductsServicesAndExtrasWithThePriceTable()
        {
            // Products 2017 and 2018 both contain "2017" in their names. Service 2019 and extra
            // 2017 sit under the same unit, and price table 2017 adjusts product 2017 by percent
            // and service 2019 by value.
            Unidade(2017);
            Produto(2017, 2017, "Central 2017", 800, 5);
            Produto(2018, 2017, "Sensor 2017", 90, 30);
            // Stock type 1 is the TipoEstoque that Produto writes into LocalizaProdutos. INSERT OR
            // REPLACE lets several tests define it without colliding.
            Api.Sql(@"INSERT OR REPLACE INTO TiposEstoque (CodEstoque, TipoEstoque, Unidade) VALUES (1, 'Principal', 0);
                      INSERT INTO ""Serviços"" (""CodServiço"", ""Descrição"", ""Unitário"", Custo, Unidade, ""GrupoOrçamento"") VALUES (2019, 'Instalação 2017', 150, 50, 2017, 'Instalação');
                      INSERT INTO ""ServiçosAdicionais"" (CodInterno, ""Descrição"") VALUES (2017, 'Monitoramento 2017');
                      INSERT INTO ""ServiçosAdicionaisMínimo"" (""CodServiço"", Unidade, ""ValorMínimo"") VALUES (2017, 2017, 99.9);
                      INSERT INTO ProdutosTabelas (CodInterno, Nome) VALUES (2017, 'Tabela 2017');
                      INSERT INTO ProdutosTabelasItens (CodTabela, CodProduto, TipoItem, TipoIndice, ValorIndice) VALUES (2017, 2017, 'P', 'P', 10), (2017, 2019, 'S', 'V', 20);");

            // codFuncionario 2317 is this unit's seller (u + 300). No Senhas row has that
            // employee, so no product group is blocked.
            var produtos = await Get("api/v1/Orcamento/produtos-orcamento?codFuncionario=2317&empresa=2017&unidade=2017&filtroProd=2017");
            Assert.Equal(new[] { 2017, 2018 }, produtos.Select(p => (int)p["codProduto"]));
            // The catalogue price is the company's LocalizaProdutos price, with no table applied.
            Assert.Equal(90m, (decimal)produtos[1]["precoVenda"]);
            // Stock comes per company, here the single company 2017 with 30 units.
            Assert.Equal(30.0, (double)produtos[1]["estoquePorEmpresa"][0]["quantidade"]);

            // The price search applies table 2017 to products only. The filter is the URL-encoded
            // name "Central 2017".
            var preco = Assert.Single(await Get("api/PesquisaPreco?paginacao=0&empresa=2017&codTabela=2017&filtro=Central%202017"));
            Assert.Equal(880m, (decimal)preco["precoVenda"]);                                  // 800 + 10 % of the table

            // The filter is "Instalação 2017" URL-encoded. tabelaPreco applies the table's 'V' row
            // for service 2019.
            var servico = Assert.Single(await Get("api/Orcamento?filtroServ=Instala%C3%A7%C3%A3o%202017&unidade=2017&tabelaPreco=2017"));
            Assert.Equal(170m, (decimal)servico["precoVenda"]);                                // 150 + 20 of the table

            // Extra services of every unit come back, so the one for this test is picked by code;
            // its value is the unit's minimum of 99.9.
            var extra = (await Get("api/Servicos?unidade=2017")).Single(s => (int)s["codServico"] == 2017);
            Assert.Equal(99.9m, (decimal)extra["valor"]);
        }

        /// <summary>
        /// Product 2118 is put in group 71, and only user 2617 lists groups 70 and 71 as blocked.
        /// The same search is run for an employee without a Senhas row and for 2617.
        /// </summary>
        [Fact]
        public async Task ProductGroupsBlockedForTheSellerAreLeftOut()
        {
            Unidade(2117);
            Produto(2117, 2117, "Central 2117", 800, 5);
            Produto(2118, 2117, "Camera 2117", 300, 5);
            Api.Sql(@"INSERT OR REPLACE INTO TiposEstoque (CodEstoque, TipoEstoque, Unidade) VALUES (1, 'Principal', 0);
                      UPDATE Produtos SET CodGrupo = 71 WHERE CodProduto = 2118;
                      INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""Funcionário"", GruposProdBloqueados) VALUES (2617, 'vendedor2617', 2617, '70,71');");

            // Employee 2616 has no Senhas row, so both products of the unit come back.
            var livre = await Get("api/v1/Orcamento/produtos-orcamento?codFuncionario=2616&empresa=2117&unidade=2117&filtroProd=2117");
            Assert.Equal(new[] { 2117, 2118 }, livre.Select(p => (int)p["codProduto"]));
            // For 2617 the product in blocked group 71 is left out.
            var bloqueado = await Get("api/v1/Orcamento/produtos-orcamento?codFuncionario=2617&empresa=2117&unidade=2117&filtroProd=2117");
            Assert.Equal(new[] { 2117 }, bloqueado.Select(p => (int)p["codProduto"]));
        }

        // ------------------------------------------------------------------ save, update, duplicate, reopen, deactivate, log

        // What the app sends to save a new quote from a template: the quote and the seller's settings.
        static object NovoOrcamento(int u, int modelo) => new
        {
            orcamento = new
            {
                codCliente = u, codEmpresa = u, codVendedor = u + 300, clienteNome = $"Cliente {u}", usuario = $"vendedor{u}",
                modalidade = "V", status = "A", preOrcamento = modelo, clienteNovo = true, CGCCPF = "", inscricao = "",
                titulo = $"Alarme {u}", observacoes = "Obs", orgaoEmissorRG = "", pai = "", mae = "", naturalidade = "",
                estadoNaturalidade = "", genero = "", estadoCivil = "",
                produtos = new object[0], servicos = new object[0], servicosAdicionais = new object[0], veiculos = new object[0]
            },
            usuario = new { codUnidade = u, usuario = $"vendedor{u}", valorMinimoMonitoramento = 70 }
        };

        /// <summary>
        /// Saves a quote from template 2018 (product 2019 × 2). It then copies, closes and reopens
        /// it, logs an event, and finally saves six quotes at once.
        /// </summary>
        [Fact]
        public async Task SellerSavesAQuoteFromATemplateDuplicatesReopensAndLogsIt()
        {
            Unidade(2018);
            Produto(2019, 2018, "Central 2018", 800, 5);
            Api.Sql(@"INSERT INTO ""PréOrçamento"" (CodInterno, ""Descrição"", Unidade) VALUES (2018, 'Kit 2018', 2018);
                      INSERT INTO ""PréOrçamentoProdutos"" (""CodPréOrçamento"", CodProduto, Quantidade) VALUES (2018, 2019, 2);");

            // PUT creates the quote. preOrcamento = 2018 makes the program copy the template's
            // products at the company's current price.
            var salvo = await Send(HttpMethod.Put, "api/Orcamento?codUnidade=2018&empresa=2018", NovoOrcamento(2018, 2018));
            int numero = (int)salvo["numOrcamento"], codInterno = (int)salvo["codInterno"];
            // The number comes from the unit's counter row (entity 12, Codigo '2500'), plus one:
            // 2500 + 1 = 2501.
            Assert.Equal(2501, numero);                                                       // the unit's counter was 2500
            // Template quantity 2 at the company price 800 gives a total of 1600.
            Assert.Equal("2019|2.0|800.0|1600.0", Api.Sql($@"SELECT CodProduto, Quantidade, ""Unitário"", Total FROM ""OrçamentosProdutos""
                                                          WHERE ""Planílha"" = {(int)salvo["planilha"]}"));
            // The monitoring value 70 is the seller's valorMinimoMonitoramento from the request,
            // since the template has none.
            Assert.Equal("A|1600.0|70.0", Api.Sql($@"SELECT Status, TotalProdutos, ValorMonitoramento FROM ""Orçamentos"" WHERE CodInterno = {codInterno}"));

            // POST with a body and enviaEmail/vencido duplicates the quote by number. The copy
            // takes the next number from the same counter.
            var copia = await Send(HttpMethod.Post, "api/Orcamento?enviaEmail=false&vencido=false", new
            {
                numOrcamento = numero, codEmpresa = 2018, codCliente = 2018, codVendedor = 2318, clienteNome = "Cliente 2018", usuario = "vendedor2018"
            });
            // 2501 + 1 = 2502, and the copied items keep the 1600 of the saved quote.
            Assert.Equal(2502, (int)copia["numOrcamento"]);
            Assert.Equal(1600m, (decimal)copia["totalProdutos"]);

            // Status E, then A, reopens the quote. Each call answers true.
            Assert.True((bool)await Send(HttpMethod.Post, $"api/Orcamento?codInterno={codInterno}&status=E"));
            Assert.True((bool)await Send(HttpMethod.Post, $"api/Orcamento?codInterno={codInterno}&status=A"));
            // mensagemEvento appends a line to the quote's event log, prefixed with the user and
            // the current time.
            Assert.True((bool)await Send(HttpMethod.Post, "api/Orcamento?mensagemEvento=Cliente%20pediu%20desconto", new { codInterno, usuario = "vendedor2018" }));
            Assert.Matches(@"^<vendedor2018 \d\d/\d\d/\d{4} \d\d:\d\d:\d\d> Cliente pediu desconto$",
                           Api.Sql($@"SELECT ""EventosOrçamento"" FROM ""Orçamentos"" WHERE CodInterno = {codInterno}"));

            // Quotes saved at the same time each take a number and a worksheet of their own.
            var novos = await Task.WhenAll(Enumerable.Range(0, 6).Select(_ => Send(HttpMethod.Put, "api/Orcamento?codUnidade=2018&empresa=2018", NovoOrcamento(2018, 2018))));
            Assert.Equal(6, novos.Select(o => (int)o["numOrcamento"]).Distinct().Count());
            Assert.Equal(6, novos.Select(o => (int)o["planilha"]).Distinct().Count());
        }

        /// <summary>
        /// User 2118 has ExcluiOrçamento 0 and user 2119 has 1. Posting a CodInterno with
        /// usuarioLogado asks to deactivate that quote.
        /// </summary>
        [Fact]
        public async Task OnlyAUserAllowedToDeleteQuotesDeactivatesOne()
        {
            Unidade(2118);
            Orcamento(2122, 2118);
            Api.Sql(@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""ExcluiOrçamento"") VALUES (2118, 'vendedor2118', 0), (2119, 'gerente2118', 1);");

            // Api.Post is used directly because a refusal is expected; Send would fail the test on
            // the 500.
            var (status, body) = await Api.Post("api/Orcamento", new { codInterno = 2122, usuarioLogado = "vendedor2118" }, Servico);
            Assert.Equal(500, status);
            Assert.Equal("Usuário sem permissão para desativar o Orçamento, verifique com seu superior!", body);
            // The refused call must leave the status as it was.
            Assert.Equal("A", Api.Sql(@"SELECT Status FROM ""Orçamentos"" WHERE CodInterno = 2122"));

            await Send(HttpMethod.Post, "api/Orcamento", new { codInterno = 2122, usuarioLogado = "gerente2118" });
            // Deactivating sets status 'C', the status the list treats as cancelled.
            Assert.Equal("C", Api.Sql(@"SELECT Status FROM ""Orçamentos"" WHERE CodInterno = 2122"));
        }

        /// <summary>
        /// After the quote is saved, the company price is raised from 800 to 950. The quote also
        /// has a vehicle with a paid add-on service.
        /// </summary>
        [Fact]
        public async Task DuplicatingAnExpiredQuoteTakesTodaysPrices()
        {
            Unidade(2218);
            Produto(2218, 2218, "Central 2218", 800, 5);
            Orcamento(2218, 2218);
            Api.Sql(@"INSERT INTO ""OrçamentosProdutos"" (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Total, ""PreçoReal"", CustoGerencial)
                      VALUES (2218, 2218, 'Central 2218', 1, 800, 800, 800, 400);
                      UPDATE LocalizaProdutos SET ""Preço"" = 950 WHERE CodProduto = 2218;
                      INSERT INTO ""OrçamentosVeículos"" (CodInterno, ""Planílha"", Placa) VALUES (2218, 2218, 'DEF2218');
                      INSERT INTO ""ServiçosAdicionais"" (CodInterno, ""Descrição"") VALUES (2218, 'Rastreamento 2218');
                      INSERT INTO ""OrçamentosVeículosServiçosAdicionais"" (""Planílha"", ""CodVeículoOrc"", ""CodServiço"", ""ValorServiço"") VALUES (2218, 2218, 2218, 49.9);");
            // The same body is used twice, once with vencido=false and once with vencido=true.
            object Copia() => new { numOrcamento = 2218, codEmpresa = 2218, codCliente = 2218, codVendedor = 2518, clienteNome = "Cliente 2218", usuario = "vendedor2218" };

            var copia = await Send(HttpMethod.Post, "api/Orcamento?enviaEmail=false&vencido=false", Copia());
            // With vencido=false the copy keeps the quote's unit price of 800, not today's 950.
            Assert.Equal(800m, (decimal)copia["produtos"][0]["precoVenda"]);
            // The vehicle's add-on service goes with the copy, under the copy's worksheet, at its value in cents.
            Assert.Equal(49.9, (double)copia["veiculos"][0]["servicosAdicionais"][0]["valorServico"]);
            // Reads the stored add-on values of one worksheet. More than one row would come back
            // joined, so a single "49.9" also proves there is only one row.
            string AdicionaisDaPlanilha(int planilha) => Api.Sql($@"SELECT ""ValorServiço"" FROM ""OrçamentosVeículosServiçosAdicionais"" WHERE ""Planílha"" = {planilha}");
            Assert.Equal("49.9", AdicionaisDaPlanilha((int)copia["planilha"]));
            // The original worksheet keeps its own row; copying does not move it.
            Assert.Equal("49.9", AdicionaisDaPlanilha(2218));
            // With vencido=true the copy re-prices from LocalizaProdutos and takes 950.
            Assert.Equal(950m, (decimal)(await Send(HttpMethod.Post, "api/Orcamento?enviaEmail=false&vencido=true", Copia()))["produtos"][0]["precoVenda"]);
        }

        // ------------------------------------------------------------------ closing and its validations

        // The quote as the app sends it to be closed: read back, with the customer's data completed on the device.
        static async Task<JObject> ParaFechar(int numero, int empresa)
        {
            // Read as sent (Api.Json would add each property under its other-cased name too, and the copy would win).
            var orcamento = JObject.Parse((await Api.Get($"api/Orcamento?numOrcamento={numero}&codEmpresa={empresa}", Servico)).Body);
            // These fields are set to "" when the read left them out or null, as the device does
            // before it sends the quote to be closed. Fields that already hold a value are kept.
            foreach (var campo in new[] { "fantasia", "inscricaoMunicipal", "complEndereco", "celular", "cobEndereco", "cobNumCasa", "cobBairro", "cobFone",
                                          "cobCidade", "cobEstado", "cobCEP", "cobEmail", "nfEndereco", "nfNumCasa", "nfBairro", "nfCidade", "nfEstado", "nfCEP",
                                          "nfEmail", "representante", "repEndereco", "repNumCasa", "repBairro", "repCidade", "repEstado", "repCEP", "repRG", "repCPF",
                                          "comuFoneHoraTeste", "comuTipoInternet", "comuArea", "comuFormaPagto", "encodeAssinatura" })
                if (orcamento[campo] == null || orcamento[campo].Type == JTokenType.Null) orcamento[campo] = "";
            return orcamento;
        }

        /// <summary>
        /// Validates stock and cancelled products, checks the prospect and the vehicle plates,
        /// shows that a failed save keeps the items, then closes the quote.
        /// </summary>
        [Fact]
        public async Task SellerValidatesAndClosesAQuote()
        {
            Unidade(2019);
            Produto(2020, 2019, "Central 2019", 800, 5);
            Orcamento(2019, 2019);
            Api.Sql(@"INSERT INTO ""OrçamentosProdutos"" (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Total, ""PreçoReal"", CustoGerencial)
                      VALUES (2019, 2020, 'Central 2019', 2, 800, 1600, 800, 400);
                      INSERT INTO ""OrçamentosVeículos"" (""Planílha"", Placa) VALUES (2019, 'ABC2019');
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (205, '1', 2019);
                      INSERT INTO ""ProspectsAçãoVendas"" (CodProspect, Probabilidade) VALUES (2019, 100);");
            // Read through the API, so the body has the exact shape the closing endpoints accept.
            var orcamento = await ParaFechar(2019, 2019);

            // Two units of stock 5 means no shortage, and the product is not cancelled, so both
            // messages are empty.
            var validacao = await Send(HttpMethod.Post, "api/OrcamentoFechamento", orcamento);
            Assert.Equal("", (string)validacao["produtoCancelado"]);
            Assert.Equal("", (string)validacao["produtosSemEstoque"]);
            // Prospect 2019 has a sales action with probability 100 and answers true. Prospect
            // 2119 has no row and answers false.
            Assert.True((bool)await Get("api/OrcamentoFechamento?codProspect=2019"));
            Assert.False((bool)await Get("api/OrcamentoFechamento?codProspect=2119"));
            // Plate ABC2019 is on no other installation, so the plate check answers "Liberado".
            Assert.Equal("Liberado", (string)Api.Json((await Api.Post("api/Veiculo", orcamento, Servico)).Body));

            // A vehicle whose contract date the database can't hold (year 202, mistyped) fails the save; the quote keeps its items.
            var recusado = (JObject)orcamento.DeepClone();
            // The bad vehicle goes first and the quote's real vehicle second, so the save fails
            // before the existing rows are replaced.
            recusado["veiculos"] = new JArray(new JObject { ["placa"] = "DEF2019", ["vencimentoContrato"] = "0202-05-10T00:00:00" }, orcamento["veiculos"][0]);
            recusado["usuario"] = "vendedor2019";
            // The failed save answers 500.
            Assert.Equal(500, (await Api.Post("api/Orcamento?visualizaPdf=false", recusado, Servico)).Status);
            // The join returns one product row and one vehicle row for worksheet 2019, so nothing
            // was deleted or duplicated by the failed attempt.
            Assert.Equal("2020|ABC2019", Api.Sql(@"SELECT p.CodProduto, v.Placa FROM ""OrçamentosProdutos"" p JOIN ""OrçamentosVeículos"" v ON v.""Planílha"" = p.""Planílha"" WHERE p.""Planílha"" = 2019"));

            // The raw document and CEP are sent unformatted to show that the close stores them
            // formatted.
            orcamento["CGCCPF"] = "98765432100";
            orcamento["cep"] = "01310100";
            orcamento["usuario"] = "vendedor2019";
            // The successful close answers a plain message, not the quote.
            Assert.Equal("Orçamento fechado com sucesso", (string)await Send(HttpMethod.Post, "api/Orcamento?visualizaPdf=false", orcamento));
            // 98765432100 is stored as 987.654.321-00 and 01310100 as 01310-100. Status becomes
            // 'P', the closing date is today at midnight, and ClienteNovo is 1.
            Assert.Equal($"P|987.654.321-00|01310-100|{DateTime.Now:yyyy-MM-dd} 00:00:00.000|1",
                         Api.Sql(@"SELECT Status, CGCCPF, CEP, Fechamento, ClienteNovo FROM ""Orçamentos"" WHERE CodInterno = 2019"));
            // The close appends an event naming the modality (V shows as Venda) and the origin.
            Assert.EndsWith("Fechamento de Orçamento - Modalidade: Venda - ProspectMobile", Api.Sql(@"SELECT ""EventosOrçamento"" FROM ""Orçamentos"" WHERE CodInterno = 2019"));
        }

        /// <summary>
        /// Two products with stock 1 and 2. Quote 2121 is closed ('F') and holds plate XYZ2119. The
        /// body is built in memory for quote 2120, which has no rows.
        /// </summary>
        [Fact]
        public async Task ClosingChecksStopAtACancelledProductListEveryShortageAndFindPlatesInOtherInstallations()
        {
            Unidade(2119);
            Produto(2120, 2119, "Central 2119", 800, 1);
            Produto(2121, 2119, "Sensor 2119", 90, 2);
            Orcamento(2121, 2119, status: "F");
            Api.Sql(@"INSERT INTO DadosEntidades (CodEntidade, Codigo, Unidade) VALUES (205, '1', 2119);
                      INSERT INTO ""OrçamentosVeículos"" (""Planílha"", Placa) VALUES (2121, 'XYZ2119');");
            // The quote body is built without database rows: the checks use only the items and
            // plates sent. AAA0001 is unknown and XYZ2119 belongs to quote 2121.
            object Orc(params (int cod, int qtd)[] itens) => new
            {
                numOrcamento = 2120, codEmpresa = 2119, clienteNome = "Cliente 2119", planilha = 2120,
                produtos = itens.Select(i => new { codProduto = i.cod, descricao = $"Produto {i.cod}", quantidade = i.qtd }),
                veiculos = new[] { new { placa = "AAA0001" }, new { placa = "XYZ2119" } }
            };

            var validacao = await Send(HttpMethod.Post, "api/OrcamentoFechamento", Orc((2120, 3), (2121, 5)));
            Assert.Equal("", (string)validacao["produtoCancelado"]);
            // Every product with less stock than sold is listed, not only the first: 3 against 1,
            // and 5 against 2. The quote number is padded to six digits and the product codes to
            // eight.
            Assert.Equal("Liberar Orçamento com Produtos em Falta de Estoque \n Orçamento: 002120 - Cliente 2119 \n " +
                         "\n Prod 00002120 - Produto 2120 - Venda: 3 - Estoque: 1\n Prod 00002121 - Produto 2121 - Venda: 5 - Estoque: 2",
                         (string)validacao["produtosSemEstoque"]);

            // Cancelling 2121 shows the checks' order: a cancelled product is reported and the
            // shortage list is left empty.
            Api.Sql("UPDATE Produtos SET Cancelado = 1 WHERE CodProduto = 2121;");
            validacao = await Send(HttpMethod.Post, "api/OrcamentoFechamento", Orc((2120, 3), (2121, 5)));
            // Only the cancelled product is named, even though 2120 is still short.
            Assert.Equal("00002121 - Produto 2121", (string)validacao["produtoCancelado"]);
            Assert.Equal("", (string)validacao["produtosSemEstoque"]);

            // Orc() with no items still carries XYZ2119, which is on closed quote 2121, so the
            // plate check refuses.
            Assert.Equal("Existem veículos com placas que já estão em instalação!", (string)Api.Json((await Api.Post("api/Veiculo", Orc(), Servico)).Body));
        }

        // ------------------------------------------------------------------ PDF, e-mail, template configuration

        // The unit's files folder (DadosEntidades 87), where the quote PDF is written.
        static string PastaArquivos(int u)
        {
            // The trailing slash is kept because the program joins the folder and the file name by
            // concatenation, as "Orc2020.pdf" below shows.
            string pasta = Path.Combine(Api.RunDir, $"arquivos{u}") + "/";
            Directory.CreateDirectory(pasta);
            // Entity 87 of the unit points the program at this folder; each call of this helper
            // adds a new row for the unit.
            Api.Sql($"INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (87, '0', '{pasta}', {u});");
            return pasta;
        }

        /// <summary>
        /// Quote 2020 with a discounted keyboard and installation. The unit is set to show
        /// discounts, and the quote has a cash condition, a prospect contact and a seller with an
        /// e-mail. The PDF text and the sent e-mail are checked.
        /// </summary>
        [Fact]
        public async Task QuotePdfIsMadeAndEMailedToTheContact()
        {
            Unidade(2020);
            string pasta = PastaArquivos(2020);
            Produto(2021, 2020, "Central 2020", 800, 5);
            Produto(2022, 2020, "Teclado 2020", 100, 5);
            Orcamento(2020, 2020);
            // The unit shows the discounts; the teclado is sold at 90 (10 off), the installation at 135 (15 off); the quote's
            // payment is cash (a condition with no days).
            Api.Sql(@"INSERT INTO ""OrçamentosProdutos"" (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Total, ""PreçoReal"", CustoGerencial, ""GrupoOrçamento"")
                      VALUES (2020, 2021, 'Central 2020', 1, 800, 800, 800, 400, 'Centrais'), (2020, 2022, 'Teclado 2020', 1, 90, 90, 100, 50, 'Centrais');
                      INSERT INTO ""Serviços"" (""CodServiço"", ""Descrição"", ""Unitário"", Unidade) VALUES (2020, 'Instalação 2020', 150, 2020);
                      INSERT INTO ""OrçamentoServiços"" (""Planílha"", ""CodServiço"", ""Descrição"", Quantidade, ""Unitário"", Total, Bruto, TotalBruto, ""PreçoReal"", ""GrupoOrçamento"")
                      VALUES (2020, 2020, 'Instalação 2020', 1, 135, 135, 150, 150, 150, 'Instalação');
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (174, '1', 'Exibe descontos', 2020);
                      INSERT INTO ""CondiçõesPagto"" (""CodCondição"", CodFormaPagto, Entrada, ""JuroDiário"") VALUES (2020, 2020, 'S', 0);
                      UPDATE ""Orçamentos"" SET Prospect = 2020, CodContato = 2020, FormaPagto = 2020, ""CondiçãoPagto"" = 2020 WHERE CodInterno = 2020;
                      INSERT INTO Prospects (CodProspect, Nome, Unidade, Vendedor, DataCadastro) VALUES (2020, 'Cliente 2020', 2020, 2320, '2026-01-05 10:00:00.000');
                      INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome, Email) VALUES (2020, 2020, 'Maria 2020', 'maria2020@exemplo.com.br');
                      INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Email) VALUES (2020, 'vendedor2020', 'vendedor2020@exemplo.com.br');");

            // A POST with only the number and company generates the PDF and answers its path.
            string caminho = (string)await Send(HttpMethod.Post, "api/Orcamento?numOrcamento=2020&codEmpresa=2020");
            Assert.EndsWith("Orc2020.pdf", caminho);
            // The first four bytes of the file are checked to confirm it is a PDF.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pasta + "Orc2020.pdf"), 0, 4));
            // The layout option keeps columns on one line, so each group's totals can be matched
            // as a row.
            using (var pdftotext = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", new[] { "-layout", pasta + "Orc2020.pdf", "-" }) { RedirectStandardOutput = true }))
            {
                string texto = pdftotext.StandardOutput.ReadToEnd();
                // The groups' totals: the products' gross, discount and net; the services' gross and discount, and no more.
                Assert.Matches(@"Total de Centrais +R\$ 900,00 +R\$ 10,00 +R\$ 890,00\n", texto);
                // Installation: 150 gross and 15 off. The regex requires the next line to start
                // the gross services total, so no net column follows.
                Assert.Matches(@"Total de Instalação +R\$ 150,00 +R\$ 15,00\n +Total Bruto de Serviços:", texto);
                // The general total is both net totals; cash is one payment of it.
                Assert.Matches(@"Total Geral: +R\$ 1\.025,00\n", texto);
                Assert.Matches(@"S +DIAS +R\$ 1\.025,00 +R\$ 1\.025,00\n", texto);
            }

            // email is empty, so the address comes from contact 2020. exibeValores and
            // assuntoEmail shape the message.
            var resposta = await Send(HttpMethod.Post, "api/Orcamento?exibeValores=true&assuntoEmail=Proposta", new
            {
                numOrcamento = 2020, codEmpresa = 2020, codContato = 2020, codProspect = 2020, email = "", usuario = "vendedor2020",
                usuarioLogado = "vendedor2020", mensagemEmail = "Segue a proposta."
            });
            Assert.Equal("Email enviado com sucesso!", (string)resposta);
            // The message to the contact is taken from the shared outbox by recipient.
            var email = (await Outbox("smtp")).Last(m => (string)m["para"] == "maria2020@exemplo.com.br");
            // The sender is the e-mail of the Senhas row of usuario vendedor2020.
            Assert.Equal("vendedor2020@exemplo.com.br", (string)email["de"]);
            // The subject is the number and the assuntoEmail value, separated by two spaces.
            Assert.Equal("Orçamento nº 2020  Proposta", (string)email["assunto"]);
            Assert.EndsWith("Orc2020.pdf", (string)email["anexos"][0]);
            // Sending also records a sales action of kind 629 on the prospect, naming the padded
            // number and the recipient.
            Assert.Matches("Orçamento 002020 enviado por email para maria2020@exemplo.com.br",
                           Api.Sql(@"SELECT ""Descrição"" FROM ""ProspectsAçãoVendas"" WHERE CodProspect = 2020 AND ""Ação"" = 629"));
        }

        // A .docx holding the given paragraphs (the unit's own quote template).
        static void Docx(string caminho, params string[] paragrafos)
        {
            // The archive is disposed when the method ends, which writes the zip's central
            // directory; until then the file is not a valid .docx.
            using var zip = new System.IO.Compression.ZipArchive(File.Create(caminho), System.IO.Compression.ZipArchiveMode.Create);
            // Each part's writer is disposed before the next entry is created, because a
            // ZipArchive in Create mode allows only one open entry at a time.
            void Parte(string nome, string xml) { using var w = new StreamWriter(zip.CreateEntry(nome).Open()); w.Write(xml); }
            // The three parts are the least a .docx reader needs: the content types, the package
            // relationship to the main document, and the document itself.
            Parte("[Content_Types].xml", @"<Types xmlns=""http://schemas.openxmlformats.org/package/2006/content-types""><Default Extension=""rels"" ContentType=""application/vnd.openxmlformats-package.relationships+xml""/><Default Extension=""xml"" ContentType=""application/xml""/><Override PartName=""/word/document.xml"" ContentType=""application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml""/></Types>");
            Parte("_rels/.rels", @"<Relationships xmlns=""http://schemas.openxmlformats.org/package/2006/relationships""><Relationship Id=""rId1"" Type=""http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"" Target=""word/document.xml""/></Relationships>");
            // Each string becomes one paragraph with one run, inserted as written.
            Parte("word/document.xml", @"<w:document xmlns:w=""http://schemas.openxmlformats.org/wordprocessingml/2006/main""><w:body>" +
                  string.Concat(paragrafos.Select(p => $"<w:p><w:r><w:t>{p}</w:t></w:r></w:p>")) + "</w:body></w:document>");
        }

        /// <summary>
        /// Unit 2222 has its own .docx template (entity 215). The e-mail must carry the PDF made
        /// from it, filled with the quote's customer, items and installment value.
        /// </summary>
        [Fact]
        public async Task QuoteEMailWithTheUnitsDocxTemplateSendsThePdfTheConverterMade()
        {
            Unidade(2222);
            string pasta = PastaArquivos(2222), modelo = Path.Combine(Api.RunDir, "modelo2222.docx");
            // The three paragraphs hold placeholders the program replaces: the customer name, the
            // items without codes, and the installment value after fixed text.
            Docx(modelo, "vNomeCliente", "vEquipamentosSemCodigo", "Parcelado: vValorParcelamento");
            Produto(2223, 2222, "Sensor 2223", 120, 5);
            Orcamento(2222, 2222);
            // Condition 2224 has a down payment ('E'), due days 30, 60 and 90, and daily interest
            // of 0.1. It is the quote's only condition, so the template's installment value comes
            // from it.
            Api.Sql($@"INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (215, '1', '{modelo}', 2222);
                       INSERT INTO ""CondiçõesPagto"" (""CodCondição"", CodFormaPagto, Entrada, Data1, Data2, Data3, ""JuroDiário"") VALUES (2224, 2222, 'E', 30, 60, 90, 0.1);
                       INSERT INTO ""OrçamentosCondições"" (""Planílha"", ""Condição"") VALUES (2222, 2224);
                       INSERT INTO ""OrçamentosProdutos"" (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Total, ""Líquido"", ""TotalLíquido"", ""PreçoReal"", CustoGerencial)
                       VALUES (2222, 2223, 'Sensor 2223', 3, 120, 360, 120, 360, 120, 60);
                       INSERT INTO Prospects (CodProspect, Nome, Unidade, Vendedor, DataCadastro) VALUES (2222, 'Cliente 2222', 2222, 2522, '2026-01-05 10:00:00.000');
                       INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome, Email) VALUES (2222, 2222, 'Maria 2222', 'maria2222@exemplo.com.br');
                       INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Email) VALUES (2222, 'vendedor2222', 'vendedor2222@exemplo.com.br');");

            var resposta = await Send(HttpMethod.Post, "api/Orcamento?exibeValores=true&assuntoEmail=Proposta", new
            {
                numOrcamento = 2222, codEmpresa = 2222, codContato = 2222, codProspect = 2222, email = "", usuario = "vendedor2222",
                usuarioLogado = "vendedor2222", mensagemEmail = "Segue a proposta."
            });
            Assert.Equal("Email enviado com sucesso!", (string)resposta);
            var email = (await Outbox("smtp")).Last(m => (string)m["para"] == "maria2222@exemplo.com.br");
            // Only the converted PDF is attached, under the same Orc + number name; the filled
            // .docx is not.
            Assert.Equal(new[] { "Orc2222.pdf" }, email["anexos"].Select(a => (string)a));
            // No layout option here, so the checks below allow any whitespace between columns.
            using var pdftotext = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", new[] { pasta + "Orc2222.pdf", "-" }) { RedirectStandardOutput = true });
            string texto = pdftotext.StandardOutput.ReadToEnd();
            Assert.Contains("Cliente 2222", texto);
            // Quantity 3 at 120 gives 360, both in Brazilian currency format.
            Assert.Matches(@"Sensor 2223\s+3\s+R\$ 120,00\s+R\$ 360,00", texto);
            // Down payment and three installments at 3% a month: a quarter of 360 down, 270 financed.
            Assert.Contains("Parcelado: R$ 376,36", texto);
        }

        /// <summary>
        /// Units 2120 (a .docx), 2220 (a .pdf) and 2221 (none) exercise each answer of the template
        /// check. Unit 0 is invalid. Generating a quote PDF with the .docx template is also
        /// checked.
        /// </summary>
        [Fact]
        public async Task TemplateConfigCheckFindsTheOfficeSuiteAndReportsWhatIsWrong()
        {
            Unidade(2120);
            Unidade(2220);
            Unidade(2221);
            string modelo = Path.Combine(Api.RunDir, "modelo2120.docx");
            // Only the extension and the presence of the file are checked, so four bytes are
            // enough.
            File.WriteAllBytes(modelo, new byte[] { 0x50, 0x4B, 0x03, 0x04 });
            Api.Sql($@"INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (215, '1', '{modelo}', 2120), (215, '1', 'modelo.pdf', 2220);");

            // Called without a token.
            var (status, body) = await Api.Get("api/Orcamento/ValidaConfigOrcamento/2120");
            Assert.Equal(200, status);
            var config = Api.Json(body);
            // Both flags must be true and the error list empty for a .docx on disk.
            Assert.True((bool)config["UsaMSOffice"] && (bool)config["AbriuDocMSOffice"]);
            Assert.Empty(config["Erros"]);

            // A template path that is not .odt, .doc or .docx is rejected by its extension.
            Assert.Equal("Extensão do arquivo inválida! Espera-se .odt, .doc ou .docx",
                         (string)Api.Json((await Api.Get("api/Orcamento/ValidaConfigOrcamento/2220")).Body)["Erros"][0]);
            // A unit with no entity 215 row has no template.
            Assert.Equal("Modelo de orçamento não configurado para a unidade.",
                         (string)Api.Json((await Api.Get("api/Orcamento/ValidaConfigOrcamento/2221")).Body)["Erros"][0]);
            (status, body) = await Api.Get("api/Orcamento/ValidaConfigOrcamento/0");
            // Unit 0 answers 400 with the message as a JSON string.
            Assert.Equal((400, "Unidade não informada ou inválida."), (status, (string)Api.Json(body)));

            // A unit with its own template goes through part 001's COM document generator, which Mono can't activate:
            // the controller answers the generator's error.
            Orcamento(2120, 2120);
            (status, body) = await Api.Post("api/Orcamento?numOrcamento=2120&codEmpresa=2120", null, Servico);
            Assert.Equal(500, status);
            Assert.StartsWith("Ocorreu um erro na geração do documento", (string)Api.Json(body));
        }

        // ------------------------------------------------------------------ approvals asked from the mobile app

        // A manager of unit u: user gerente{u}, password "GER{u}", approval level 'nivel'.
        static void Gerente(int u, int nivel) =>
            Api.Sql($@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", SenhaSis, ""NívelLiberação"") VALUES ({u}, 'gerente{u}', '{Cripto($"GER{u}")}', {nivel});");

        /// <summary>
        /// A seller asks for a level-2 approval. Manager 2021 (level 3) grants it with the password
        /// in a different case, the quote's history records it, and the request is deleted.
        /// </summary>
        [Fact]
        public async Task SellerAsksForAnApprovalAndAManagerGrantsItOnTheDevice()
        {
            Unidade(2021);
            Orcamento(2021, 2021);
            Gerente(2021, 3);

            // The POST answers the new request's CodInterno, which the later calls use.
            int codigo = (int)await Send(HttpMethod.Post, "api/Liberacoes", new { unidade = 2021, usuario = "vendedor2021", mensagem = "Desconto de 15%", nivel = 2 });
            Assert.Equal("vendedor2021|Desconto de 15%|2|0|2021", Api.Sql($@"SELECT ""Usuário"", Mensagem, ""Nível"", Ok, Unidade FROM ""Liberações"" WHERE CodInterno = {codigo}"));
            // A new request is stored with Ok = 0, and the status read answers that flag.
            Assert.Equal("0", (string)Api.Json((await Api.Get($"api/Liberacoes?codigoLiberacao={codigo}")).Body));

            // Sent without a token. The stored password is "GER2021", and this lower-case form is
            // still accepted.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/Liberacoes?numOrcamento=2021&codEmpresa=2021",
                                                Newtonsoft.Json.JsonConvert.SerializeObject(new { codigo, senha = "ger2021", unidade = 2021, usuario = "gerente2021" }));
            Assert.Equal((200, "true"), (status, body));
            // The raw body is a JSON string; "1" means approved.
            Assert.Equal("\"1\"", (await Api.Get($"api/Liberacoes?codigoLiberacao={codigo}")).Body);
            Assert.Equal("1|gerente2021", Api.Sql($@"SELECT Ok, LiberadoPor FROM ""Liberações"" WHERE CodInterno = {codigo}"));
            // The number and company in the query link the approval to quote 2021, whose event log
            // gets the manager's name.
            Assert.Contains("Liberada por gerente2021", Api.Sql(@"SELECT ""EventosOrçamento"" FROM ""Orçamentos"" WHERE CodInterno = 2021"));

            // The delete answers the count of rows removed.
            Assert.Equal(1, (int)await Send(HttpMethod.Delete, $"api/Liberacoes?codLiberacao={codigo}"));
            Assert.Equal("0", Api.Sql($@"SELECT COUNT(*) FROM ""Liberações"" WHERE CodInterno = {codigo}"));
        }

        /// <summary>
        /// Manager 2121 starts at level 1 for a level-2 request. Both a wrong password and the
        /// right one at too low a level answer false; raising the level to 2 then approves.
        /// </summary>
        [Fact]
        public async Task AWrongPasswordOrATooLowLevelDoesNotApprove()
        {
            Unidade(2121);
            Gerente(2121, 1);
            int codigo = (int)await Send(HttpMethod.Post, "api/Liberacoes", new { unidade = 2121, usuario = "vendedor2121", mensagem = "Desconto de 30%", nivel = 2 });
            // No number or company, so no quote history is touched; only the Liberações row can
            // change.
            async Task<string> Liberar(string senha) =>
                (await Api.Send(HttpMethod.Put, "api/Liberacoes", Newtonsoft.Json.JsonConvert.SerializeObject(new { codigo, senha, unidade = 2121, usuario = "gerente2121" }))).Body;

            Assert.Equal("false", await Liberar("errada"));
            Assert.Equal("false", await Liberar("GER2121"));                 // right password, level 1 < 2
            // After both refusals the request is still pending.
            Assert.Equal("\"0\"", (await Api.Get($"api/Liberacoes?codigoLiberacao={codigo}")).Body);
            Api.Sql(@"UPDATE Senhas SET ""NívelLiberação"" = 2 WHERE ""IDUsuário"" = 2121;");
            // Level 2 equals the requested level and is enough.
            Assert.Equal("true", await Liberar("GER2121"));
        }

        // ------------------------------------------------------------------ management approval requests (api/v3)

        [Fact]
        public async Task ManagerAppListsTodaysPendingRequestsAndApprovesOrDenies()
        {
            // Written in the database's own timestamp format, so the rows count as created today.
            string hoje = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // 2022 and 2023 are pending today. 2024 is pending but old, and 2025 is already
            // decided (Ok = 1).
            Api.Sql($@"INSERT INTO ""Liberações"" (CodInterno, ""Usuário"", Data, Mensagem, ""Nível"", Ok, Unidade) VALUES
                       (2022, 'vendedor2022', '{hoje}', 'Desconto de 10%', 1, 0, 2022),
                       (2023, 'vendedor2022', '{hoje}', 'Prazo de 90 dias', 2, 0, 2022),
                       (2024, 'vendedor2022', '2020-01-02 10:00:00.000', 'Pedido antigo', 1, 0, 2022),
                       (2025, 'vendedor2022', '{hoje}', 'Já decidido', 1, 1, 2022);");

            var (status, body) = await Api.Get("api/v3/LiberacaoGerencial?unidade=2022");
            Assert.Equal(200, status);
            // Only pending requests of today come back: the old one and the decided one are left
            // out. Sorted because the list order is not part of the check.
            Assert.Equal(new[] { 2022, 2023 }, Api.Json(body).Select(l => (int)l["codSolicitacao"]).OrderBy(c => c));

            // Without a justification the request is approved: Ok 1, LiberadoPor set.
            Assert.Equal("true", (await Api.Post("api/v3/LiberacaoGerencial", new { codSolicitacao = 2022, usuarioLiberacao = "gerente2022" })).Body);
            // A justificativaNegacao turns the call into a denial: BloqueadoPor and MensagemL are
            // set, and Ok becomes 1 as for an approval, since Ok marks the request as decided.
            Assert.Equal("true", (await Api.Post("api/v3/LiberacaoGerencial", new { codSolicitacao = 2023, usuarioLiberacao = "gerente2022", justificativaNegacao = "Margem baixa" })).Body);
            Assert.Equal("1|gerente2022||", Api.Sql(@"SELECT Ok, LiberadoPor, BloqueadoPor, MensagemL FROM ""Liberações"" WHERE CodInterno = 2022"));
            Assert.Equal("1||gerente2022|Margem baixa", Api.Sql(@"SELECT Ok, LiberadoPor, BloqueadoPor, MensagemL FROM ""Liberações"" WHERE CodInterno = 2023"));

            // What the seller's app then reads: approved, denied.
            Assert.Equal("\"1\"", (await Api.Get("api/Liberacoes?codigoLiberacao=2022")).Body);
            // The seller's read tells a denial apart as "2", even though both rows hold Ok = 1.
            Assert.Equal("\"2\"", (await Api.Get("api/Liberacoes?codigoLiberacao=2023")).Body);
            // Both requests are decided, so the list of pending ones is empty.
            Assert.Empty(Api.Json((await Api.Get("api/v3/LiberacaoGerencial?unidade=2022")).Body));
        }

        // ------------------------------------------------------------------ digital acceptance

        // A unit ready for digital acceptances of its quotes: the API's external address, the sender (SMTP stand-in), the
        // contracts and files folders, and quote u with its PDF made by the program. Returns the PDF's path.
        static async Task<string> AceiteUnidade(int u)
        {
            // The acceptance tests take their keys from this unit call, so the PDF, the sender and
            // the links are all scoped to key u.
            Unidade(u);
            string pasta = PastaArquivos(u);
            string contratos = Path.Combine(Api.RunDir, $"contratos{u}") + "/";
            Directory.CreateDirectory(contratos);
            Produto(u, u, $"Central {u}", 800, 5);
            Orcamento(u, u);
            // The external address is the base of every acceptance link. Entity 76 is the
            // contracts folder, and the sender row sets the SMTP account, subject and body used
            // for quote acceptances.
            Api.Sql($@"UPDATE Unidades SET ""EndereçoExternoIntegra"" = 'https://integra{u}.example/' WHERE CodUnidade = {u};
                       INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (76, '0', '{contratos}', {u});
                       INSERT INTO RemetenteAceiteBravezaico (CodUnidade, Email, DisplayName, Servidor, Porta, SSL, Autentica, Usuario, Senha, ""AssuntoOrçamento"", ""TextoEmailOrçamento"")
                       VALUES ({u}, 'aceite{u}@exemplo.com.br', 'Segurança {u}', '127.0.0.1', 2525, 0, 1, 'aceite', 'segredo', 'Aceite do orçamento', 'Confira e aceite o orçamento.');
                       INSERT INTO ""OrçamentosProdutos"" (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Total, ""PreçoReal"", CustoGerencial)
                       VALUES ({u}, {u}, 'Central {u}', 1, 800, 800, 800, 400);");
            // Generates Orc{u}.pdf in the files folder through the same call the PDF test uses.
            await Send(HttpMethod.Post, $"api/Orcamento?numOrcamento={u}&codEmpresa={u}");
            return pasta + $"Orc{u}.pdf";
        }

        static async Task<string> NovoAceite(object comando)
        {
            // Creating an acceptance needs no token. The answer is the new link code, or a
            // validation message, as a JSON string.
            var (status, body) = await Api.Post("api/AceiteBravezaico", comando);
            // A 200 is required even for the message answer, which the WhatsApp test relies on for
            // an invalid format.
            Assert.True(status == 200, $"{status} {body}");
            return (string)Api.Json(body);
        }

        // The answer the signer's page sends: the acceptance as read by its link, signed (a PNG) or with the refusal reason.
        static async Task<JObject> Assinado(string link, string nome, string documento)
        {
            var (status, body) = await Api.Get("api/AceiteBravezaico?link=" + link);   // the link is already URL-encoded, as in the e-mail
            Assert.True(status == 200, $"{status} {body}");
            var aceite = JObject.Parse(body);
            // The signature is sent as a data URI of a real PNG, so the signature check accepts
            // it.
            aceite["AssinaturaAceite"] = "data:image/png;base64," + Convert.ToBase64String(Png);
            // The name and document the signer types are stored apart from the customer's
            // registered ones.
            aceite["aceNomeInformado"] = nome;
            aceite["aceDocumentoInformado"] = documento;
            aceite["aceIp"] = "200.1.2.3";
            return aceite;
        }

        /// <summary>
        /// Shared by the signature data URIs and the photo upload; the upload test compares the
        /// stored file to these bytes.
        /// </summary>
        static readonly byte[] Png = File.ReadAllBytes(Path.Combine(Api.Root, "002_WebApiServiceMobile/AceiteDigital/assets/comprovante/favicon.png"));

        /// <summary>
        /// The customer gets the link and the PDF by e-mail, and the witness gets a witness link. A
        /// resend to the witnesses needs a portal token and is recorded as a second send event.
        /// </summary>
        [Fact]
        public async Task AcceptanceOfAQuoteIsSentByEMailToTheCustomerAndItsWitness()
        {
            string pdf = await AceiteUnidade(2023);
            Api.Sql("INSERT INTO AceiteDigitalTestemunha (CodInterno, Nome, Email, Cpf, Unidade) VALUES (2023, 'Testemunha 2023', 'testemunha2023@exemplo.com.br', '111.111.111-11', 2023);");

            // testemunhaPrimaria 2023 refers to the AceiteDigitalTestemunha row inserted above.
            string link = await NovoAceite(new
            {
                cliCodigo = 2023, tipo = "O", orcCodigo = 2023, formatoEnvio = "E", usuario = "vendedor2023", textoCabecalho = "Sua proposta", pdf, testemunhaPrimaria = 2023
            });
            // A new acceptance starts as 'A' with the customer's registered e-mail, a 32-hex
            // process hash and a 64-hex content hash.
            Assert.Matches("^A\\|O\\|cliente2023@exemplo.com.br\\|[0-9A-F]{32}\\|[0-9A-F]{64}$",
                           Api.Sql($@"SELECT Ace_Status, Ace_Tipo, Ace_Email, Ace_HashProcesso, Ace_Hash256 FROM AceiteDigital WHERE Orc_Codigo = 2023 AND Ace_Link = '{link}'"));

            var emails = await Outbox("smtp");
            var cliente = emails.Last(m => (string)m["para"] == "cliente2023@exemplo.com.br");
            Assert.Equal("aceite2023@exemplo.com.br", (string)cliente["de"]);
            // The link in the body is the unit's external address plus the acceptance route and
            // the link code.
            Assert.Contains($"https://integra2023.example/AceiteDigital/#/aceite/{link}", (string)cliente["mensagem"]);
            // The attachment keeps the PDF's file name.
            Assert.Equal(new[] { "Orc2023.pdf" }, cliente["anexos"].Select(a => (string)a));
            Assert.Contains("/AceiteDigital/#/testemunha/", (string)emails.Last(m => (string)m["para"] == "testemunha2023@exemplo.com.br")["mensagem"]);

            // The numeric code, not the link, is what the resend takes.
            int codigo = int.Parse(Api.Sql($"SELECT Ace_Codigo FROM AceiteDigital WHERE Ace_Link = '{link}'"));
            string lembrete = "Lembrete " + Guid.NewGuid().ToString("N")[..6];     // this run's (other runs share the outbox)
            object reenvio = new { CodigoAceite = codigo, Assunto = lembrete, Anexos = new string[0], TextoCabecalho = "Falta sua assinatura", Usuario = "vendedor2023" };
            // Without a token the resend answers 401 and sends nothing.
            var (status, body) = await Api.Post("api/aceite/reenviar-email-testemunhas", reenvio);     // a resend needs the portal's token
            Assert.Equal(401, status);
            Assert.DoesNotContain(await Outbox("smtp"), m => (string)m["assunto"] == lembrete);
            (status, body) = await Api.Post("api/aceite/reenviar-email-testemunhas", reenvio, Api.Token("2023", "Portal"));
            Assert.True(status == 200, body);
            // Exactly one message carries this run's subject to the witness.
            Assert.Single(await Outbox("smtp"), m => (string)m["para"] == "testemunha2023@exemplo.com.br" && (string)m["assunto"] == lembrete);
            Assert.Equal("2", Api.Sql($"SELECT COUNT(*) FROM AceiteDigitalEventos WHERE Ace_Codigo = {codigo} AND AceEve_Descricao = 'Efetuado envio do link de aceite digital para e-mail cliente2023@exemplo.com.br'"));   // the send and the resend
        }

        /// <summary>
        /// A WhatsApp acceptance through the unit's WhatsApp API: an invalid format is rejected,
        /// the template variables are filled, the link is shortened, and a second request for the
        /// same quote is blocked.
        /// </summary>
        [Fact]
        public async Task WhatsAppAcceptanceGoesThroughSyvaniaWithAShortLinkAndAPendingOneBlocksANewOne()
        {
            string pdf = await AceiteUnidade(2123);
            // The login password is stored with Cripto, the same transform the product applies.
            // SyvaniaEnviaTemplate = 1 makes the program send the named template with its
            // variables.
            Api.Sql($@"UPDATE Unidades SET SyvaniaApi = 'http://127.0.0.1:8089/syvania/', SyvaniaLogin = 'seg2123', SyvaniaPass = '{Cripto("SENHA1")}',
                              SyvaniaEnviaTemplate = 1, TipoEnvioWhats = 0 WHERE CodUnidade = 2123;
                       UPDATE Empresas SET SyvaniaChannel = 'canal2123', SyvaniaAgent = 'agente2123' WHERE CodEmpresa = 2123;
                       INSERT INTO TemplateSyvania (CodInterno, NomeTemplate) VALUES (2123, 'aceite_orcamento_2123');
                       INSERT INTO TemplateSyvaniaVariavel (CodTemplate, VariavelTemplate, VariavelService) VALUES (2123, 'nome', '[CLI.Nome]'), (2123, 'link', '{{vURLAceite}}');
                       UPDATE RemetenteAceiteBravezaico SET Empresa = 2123, TemplateWhatsAppOrcamento = 2123 WHERE CodUnidade = 2123;");
            // The same command is sent with different formats; the phone has no country code.
            object Comando(string formato) => new
            {
                cliCodigo = 2123, tipo = "O", orcCodigo = 2123, formatoEnvio = formato, telefoneDestinatario = "11988882123", empresaIntegracao = 2123,
                usuario = "vendedor2123", textoCabecalho = "Sua proposta", pdf
            };

            // An unknown format is answered with 200 and this message instead of a link.
            Assert.Equal("Parâmetro 'FormatoEnvio' inválido. Informar 'E' para E-mail ou 'W' para WhatsApp", await NovoAceite(Comando("X")));

            string link = await NovoAceite(Comando("W"));
            // The null-conditional skips outbox entries without "campos", which other channels'
            // messages can lack.
            var mensagem = (await Outbox("whatsapp-syvania")).Last(m => (string)m["campos"]?["hsm_template"] == "aceite_orcamento_2123")["campos"];
            // The phone gains the 55 prefix (11988882123 becomes 5511988882123). The channel comes
            // from the company, and [CLI.Nome] resolves to the customer's name.
            Assert.Equal("5511988882123|canal2123|Cliente 2123", $"{mensagem["platform_id"]}|{mensagem["channel_key"]}|{mensagem["lead"]["variables"]["nome"]}");
            string curto = (string)mensagem["lead"]["variables"]["link"];
            Assert.StartsWith("https://shortlink.example/", curto);
            // The shortener stub records each code it issued with the long URL it received.
            var encurtados = JObject.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/encurtador"));
            // The code after the last slash of the short link maps back to the full acceptance
            // link for this link code.
            Assert.Equal($"https://integra2123.example/AceiteDigital/#/aceite/{link}", (string)encurtados[curto.Substring(curto.LastIndexOf('/') + 1)]);

            // The first WhatsApp acceptance is still pending, so this request answers 300, which
            // NovoAceite would reject.
            var (status, body) = await Api.Post("api/AceiteBravezaico", Comando("W"));   // the quote already has a pending acceptance
            Assert.Equal(300, status);
        }

        // A sender that signs in with OAuth: the program refreshes the Microsoft token from the sending user's row (the ADMIN
        // row when it has none), keeps it on that row and signs in to SMTP with XOAUTH2 (the SMTP stand-in takes only tokens
        // the Microsoft one issued).
        // Keys 75xx (unit 7523; the unit helper also writes customers 7823 and 8123).
        [Fact]
        public async Task AnOAuthSenderRefreshesTheMicrosoftTokenAndSignsInToSmtpWithIt()
        {
            string pdf = await AceiteUnidade(7523);
            // The password is cleared, so only the OAuth token can sign in. The seller's row and
            // the ADMIN row both hold refresh tokens.
            Api.Sql(@"UPDATE RemetenteAceiteBravezaico SET AutenticaOAuth = 1, Usuario = 'aceite7523@exemplo.com.br', Senha = NULL WHERE CodUnidade = 7523;
                      INSERT INTO SenhasEmailOAuth (Usuario, RefreshTokenUser) VALUES ('ADMIN', 'refresh-admin'), ('vendedor7523', 'refresh-7523');");

            // The acceptance is created by vendedor7523, so that user's refresh token is used.
            await NovoAceite(new { cliCodigo = 7523, tipo = "O", orcCodigo = 7523, formatoEnvio = "E", usuario = "vendedor7523", textoCabecalho = "Sua proposta", pdf });

            // The send only succeeds if SMTP accepted the token, and the sender is the OAuth
            // account.
            Assert.Contains(await Outbox("smtp"), m => (string)m["para"] == "cliente7523@exemplo.com.br" && (string)m["de"] == "aceite7523@exemplo.com.br");
            var emitidos = JObject.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/microsoft"))["tokens"].Select(t => (string)t);
            // The access token saved on the seller's row must be one the Microsoft stub issued,
            // proving it was refreshed and stored there and not on the ADMIN row.
            Assert.Contains(Api.Sql("SELECT AccesTokenUser FROM SenhasEmailOAuth WHERE Usuario = 'vendedor7523'"), emitidos);
        }

        /// <summary>
        /// The customer signs first and the acceptance waits for the witness. The witness signature
        /// finishes it (status F), the certificate is e-mailed with one attachment, and the
        /// certificate text can be read by link.
        /// </summary>
        [Fact]
        public async Task CustomerAndWitnessSignAndBothGetTheCertificate()
        {
            string pdf = await AceiteUnidade(2024);
            Api.Sql("INSERT INTO AceiteDigitalTestemunha (CodInterno, Nome, Email, Cpf, Unidade) VALUES (2024, 'Testemunha 2024', 'testemunha2024@exemplo.com.br', '111.111.111-11', 2024);");
            string link = await NovoAceite(new { cliCodigo = 2024, tipo = "O", orcCodigo = 2024, formatoEnvio = "E", usuario = "vendedor2024", textoCabecalho = "Proposta", pdf, testemunhaPrimaria = 2024 });

            var aceite = await Assinado(link, "Cliente 2024", "123.456.789-09");
            // The read by link carries the status, the customer's name and the quote number.
            Assert.Equal("A|Cliente 2024|2024", $"{aceite["status"]}|{aceite["nomeCliente"]}|{aceite["orcamento"]["orcNumero"]}");
            // aprovado=true records the customer's signature.
            Assert.Equal("true", (await Api.Post("api/AceiteBravezaico?aprovado=true", aceite)).Body);
            int codigo = (int)aceite["codigo"];
            Assert.Equal("A|Cliente 2024", Api.Sql($"SELECT Ace_Status, Ace_NomeInformado FROM AceiteDigital WHERE Ace_Codigo = {codigo}"));   // the witness is missing

            // tipoTestemunha 2 with the witness code records this witness's signature on the envio
            // row.
            var (status, body) = await Api.Post("api/AceiteBravezaicoTestemunha?aceiteAceito=true", new
            {
                codigo, testemunha = 2024, tipoTestemunha = 2, AssinaturaAceite = "data:image/png;base64," + Convert.ToBase64String(Png),
                aceNomeInformado = "Testemunha 2024", aceDocumentoInformado = "111.111.111-11", aceIp = "200.1.2.4", email = "testemunha2024@exemplo.com.br"
            });
            Assert.True(status == 200, body);
            // With both signatures present, the acceptance moves to 'F'.
            Assert.Equal("F", Api.Sql($"SELECT Ace_Status FROM AceiteDigital WHERE Ace_Codigo = {codigo}"));
            Assert.Equal("1|Testemunha 2024", Api.Sql($"SELECT Assinado, NomeInformado FROM AceiteDigitalEnvioTestemunha WHERE AceiteCodigo = {codigo}"));
            // Matched by subject prefix and recipient, since other runs' certificates share the
            // outbox.
            var certificado = (await Outbox("smtp")).Last(m => ((string)m["assunto"]).StartsWith("CERTIFICADO DE ACEITE DIGITAL") && ((string)m["para"]).Contains("cliente2024@"));
            Assert.Single(certificado["anexos"]);

            (status, body) = await Api.Post($"api/AceiteBravezaico?link={link}&enviarEmail=false", null);
            Assert.Equal(200, status);
            // The quote number is padded to six digits in the text.
            Assert.Contains("Aceite Digital do Orçamento Nº 002024", (string)Api.Json(body));
        }

        /// <summary>
        /// A refusal, a company that demands a signature photo, and a seller's cancellation, each
        /// on a new acceptance of the same customer.
        /// </summary>
        [Fact]
        public async Task RefusalInvalidSignatureRequiredPhotoAndCancellation()
        {
            string pdf = await AceiteUnidade(2124);

            // A refusal: status N, the quote's history and the seller are told.
            string link = await NovoAceite(new { cliCodigo = 2124, tipo = "O", orcCodigo = 2124, formatoEnvio = "E", usuario = "vendedor2124", textoCabecalho = "Proposta", pdf });
            var aceite = await Assinado(link, "Cliente 2124", "123.456.789-09");
            aceite["motivoRecusa"] = "Preço alto";
            // A refusal carries no signature; the reason is what is stored.
            aceite["AssinaturaAceite"] = null;
            Assert.Equal("true", (await Api.Post("api/AceiteBravezaico?aprovado=false", aceite)).Body);
            Assert.Equal("N|Preço alto", Api.Sql($"SELECT Ace_Status, Ace_MotivoRecusa FROM AceiteDigital WHERE Ace_Link = '{link}'"));
            // The event text has two spaces before "por".
            Assert.Contains("Aceite Digital Recusado  por: Cliente 2124", Api.Sql(@"SELECT ""EventosOrçamento"" FROM ""Orçamentos"" WHERE CodInterno = 2124"));
            Assert.Contains("acaba de RECUSAR o aceite digital referente a seu ORÇAMENTO",
                            (string)(await Outbox("smtp")).Last(m => ((string)m["para"]).Contains("vendedor2124@exemplo.com.br"))["mensagem"]);

            // A company that asks for a photo: no valid signature, then no photo, is refused; the photo is uploaded.
            Api.Sql("UPDATE Empresas SET AceiteDigitalComFoto = 1, AceiteFotoOpcional = 0 WHERE CodEmpresa = 2124;");
            // empresaIntegracao 2124 makes the company's photo rule apply to this acceptance.
            link = await NovoAceite(new { cliCodigo = 2124, tipo = "O", orcCodigo = 2124, formatoEnvio = "E", usuario = "vendedor2124", textoCabecalho = "Proposta", pdf, empresaIntegracao = 2124 });
            aceite = await Assinado(link, "Cliente 2124", "123.456.789-09");
            var semAssinatura = (JObject)aceite.DeepClone();
            // "AAAA" decodes to a few zero bytes, not an image, so the signature check rejects it
            // before the photo rule.
            semAssinatura["AssinaturaAceite"] = "data:image/png;base64,AAAA";
            Assert.Equal((400, "A Assinatura é inválida. Verifique."), Resposta(await Api.Post("api/AceiteBravezaico?aprovado=true", semAssinatura)));
            // A valid signature with no uploaded photo is refused with 400.
            Assert.Equal((400, "É obrigatório informar a foto para assinatura do Aceite Digital."), Resposta(await Api.Post("api/AceiteBravezaico?aprovado=true", aceite)));

            int codigo = (int)aceite["codigo"];
            // The upload is multipart with the acceptance code and the file, sent without a token.
            var foto = new MultipartFormDataContent { { new StringContent(codigo.ToString()), "CodAceite" }, { new ByteArrayContent(Png), "Arquivo", "foto.png" } };
            var enviada = await Api.Http.PostAsync("api/AceiteBravezaico/UploadFoto", foto);
            Assert.Equal(200, (int)enviada.StatusCode);
            string caminho = Api.Sql($"SELECT ACE_FotoAssinaturaAceite FROM AceiteDigital WHERE Ace_Codigo = {codigo}");
            // The stored path may use backslashes, so they are turned into slashes before reading
            // the file.
            Assert.Equal(Png, File.ReadAllBytes(caminho.Replace('\\', '/')));
            Assert.Equal("true", (await Api.Post("api/AceiteBravezaico?aprovado=true", aceite)).Body);
            // After the photo, the same signed answer is accepted and the status becomes 'P'.
            Assert.Equal("P", Api.Sql($"SELECT Ace_Status FROM AceiteDigital WHERE Ace_Codigo = {codigo}"));

            // The seller cancels a pending one.
            link = await NovoAceite(new { cliCodigo = 2124, tipo = "C", formatoEnvio = "E", usuario = "vendedor2124", textoCabecalho = "Contrato", pdf });
            // The cancel finds the pending acceptance by customer and type, and records the user
            // and the reason from the query.
            var (status, body) = await Api.Post("api/AceiteBravezaico?usuario=vendedor2124&motivo=Enviado%20errado", new { cliCodigo = 2124, tipo = "C" });
            Assert.Equal((200, "Aceite cancelado com sucesso!"), (status, (string)Api.Json(body)));
            Assert.Equal("C", Api.Sql($"SELECT Ace_Status FROM AceiteDigital WHERE Ace_Link = '{link}'"));
        }

        /// <summary>
        /// Turns a raw answer into (status, parsed string), for assertions on an error code and its
        /// message together.
        /// </summary>
        static (int, string) Resposta((int Status, string Body) r) => (r.Status, (string)Api.Json(r.Body));

        /// <summary>
        /// The customer's portal, with its own token, lists acceptances by status in a date range
        /// and downloads the signed-or-pending document.
        /// </summary>
        [Fact]
        public async Task PortalListsTheCustomersAcceptancesAndDownloadsTheDocument()
        {
            string pdf = await AceiteUnidade(2025);
            string portal = Api.Token("2025", "Portal");
            string pendente = await NovoAceite(new { cliCodigo = 2025, tipo = "O", orcCodigo = 2025, formatoEnvio = "E", usuario = "vendedor2025", textoCabecalho = "Proposta", pdf });

            // The range runs from the start of the year of the fixtures' dates to far in the
            // future, so today's acceptance falls inside it.
            async Task<JToken> Lista(string status) =>
                Api.Json((await Api.Get($"api/portal/lista-aceite-bravezaico?codCliente=2025&dtInicial=2026-01-01&dtFinal=2099-12-31&status={status}", portal)).Body);
            // "Ambos" lists pending and authorised acceptances together.
            var item = Assert.Single(await Lista("Ambos"));
            Assert.Equal($"Orçamento|Pendente|https://integra2025.example/AceiteDigital/#/aceite/{pendente}", $"{item["tipoAceite"]}|{item["statusAceite"]}|{item["urlAceite"]}");
            // The acceptance is still pending, so the authorised-only list is empty.
            Assert.Empty(await Lista("autorizados"));
            var (status, body) = await Api.Get("api/portal/lista-aceite-bravezaico?codCliente=2025&dtInicial=2026-01-01&dtFinal=2099-12-31&status=todos", portal);
            Assert.Equal(403, status);

            (status, body) = await Api.Get($"api/AceiteBravezaico?codigoAceite={(int)item["idAceite"]}", portal);
            Assert.Equal(200, status);
            string arquivo = ((string)Api.Json(body)).Replace('\\', '/');
            Assert.Equal("TempFiles/ArquivosAceiteDigital/Orc2025.pdf", arquivo);
            // The relative path is fetched from the API host itself.
            var documento = await Api.Http.GetByteArrayAsync(arquivo);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(documento, 0, 4));
        }

        // ------------------------------------------------------------------ customer lookup for seller and technician

        [Fact]
        public async Task SellerLooksUpACustomersContractReceivablesAndInstalledEquipment()
        {
            Unidade(2026);
            // ValorNF 300 with comodato 50 and one add-on of 70. The customer has one paid
            // receivable and one open one, one closed rental work order with 3 cameras, and one
            // camera delivered back.
            Api.Sql(@"UPDATE Clientes SET ValorNF = 300, ValorComodato = 50, ValorME = 300, Modalidade = 'L', DiaVencimento = 10, DataCadastro = '2025-03-01 00:00:00.000'
                      WHERE CodCliente = 2026;
                      INSERT INTO ""ServiçosAdicionais"" (CodInterno, ""Descrição"") VALUES (2026, 'Seguro 2026');
                      INSERT INTO ""ClientesServiçosAdicionais"" (CodCliente, ""CodServiço"", ""ValorServiço"") VALUES (2026, 2026, 70);
                      INSERT INTO ContasReceber (CodInterno, Cliente, Empresa, ""Número"", Letra, ""DataEmissão"", Vencimento, VencimentoOriginal, DataPagamento, ValorDuplicata, Saldo) VALUES
                      (2026, 2026, 2026, 2026, 'A', '2026-01-01 00:00:00.000', '2026-01-10 00:00:00.000', '2026-01-10 00:00:00.000', '2026-01-15 00:00:00.000', 300, 0),
                      (2027, 2026, 2026, 2027, 'A', '2026-02-01 00:00:00.000', '2026-02-10 00:00:00.000', '2026-02-10 00:00:00.000', NULL, 300, 300);
                      INSERT INTO OSs (""Planílha"", Cliente, Status, Modalidade, DataFechamento) VALUES (2026, 2026, 'F', 'L', '2025-03-05 00:00:00.000');
                      INSERT INTO OSProdutos (""Planílha"", CodProduto, ""Descrição"", Quantidade, ""Unitário"", Custo, Motivo, CobraCliente) VALUES
                      (2026, 2026, 'Câmera 2026', 3, 200, 100, 'Locado', 0);
                      INSERT INTO OSProdutosRetirar (""Planílha"", CodProduto, ""Descrição"", Entregue, Motivo, ""Unitário"") VALUES (2026, 2026, 'Câmera 2026', 1, 'Locado', 200);");

            var cliente = await Get("api/Cliente?codCliente=2026&codVendedor=2326");
            Assert.Equal("Cliente 2026", (string)cliente["nomeCliente"]);
            // The three values add up to ValorNF: 50 + 180 + 70 = 300. Sorted because the service
            // order is not checked.
            Assert.Equal(new[] { "COMODATO/LOCAÇÃO DE EQUIPAMENTOS:50", "MONITORAMENTO MENSAL:180", "Seguro 2026:70" },
                         cliente["servicosContratados"].Select(s => $"{(string)s["descreveServico"]}:{(decimal)s["valorServico"]:0}").OrderBy(s => s));
            // The open receivable comes before the paid one.
            Assert.Equal(new[] { "2027:Pendente", "2026:Pago" }, cliente["contasReceber"].Select(c => $"{(int)c["numeroDuplicata"]}:{(string)c["situacao"]}"));
            // The paid receivable was settled five days after its due date.
            Assert.Equal(5, (int)cliente["contasReceber"][1]["diasAtraso"]);
            var instalado = Assert.Single(cliente["itensInstalados"]);
            // Three cameras installed, minus the one delivered back, leaves 2 under the rental
            // motive.
            Assert.Equal("Locado:2", $"{(string)instalado["modalidade"]}:{(decimal)instalado["quantidade"]:0}");
            Assert.Equal("Vendedor 2026", (string)cliente["dadosVendedor"]["nome"]);

            // The customer list: its seller (from the prospect) and the latest of quote, sales action and prospect dates.
            Api.Sql(@"INSERT INTO Prospects (CodProspect, CodCliente, Vendedor, DataCadastro, Unidade) VALUES (2026, 2026, 2326, '2025-02-01 00:00:00.000', 2026);
                      INSERT INTO ""Orçamentos"" (CodInterno, Cliente, ""Emissão"", Empresa) VALUES (2026, 2026, '2025-02-10 00:00:00.000', 2026);
                      INSERT INTO ""ProspectsAçãoVendas"" (CodProspect, Data) VALUES (2026, '2025-02-20 00:00:00.000');");
            // The list row joins the prospect for the seller and the three event sources for the
            // last date.
            var lista = Assert.Single(await Get("api/Cliente?paginacao=0&filtro=Cliente%202026&unidade=2026"));
            Assert.Equal("Vendedor 2026", (string)lista["nomeVendedor"]);
            // Of the quote, sales action and prospect dates, the sales action is the latest and is
            // the one reported.
            Assert.Equal(new DateTime(2025, 2, 20), (DateTime)lista["dataUltimoEvento"]);
            // The duplicate value shown is the receivables' ValorDuplicata, 300.
            Assert.Equal(300m, (decimal)lista["valorDuplicata"]);

            // With only a unit, the endpoint lists the unit's sellers (Tipo 'V'), named in the
            // nomeCliente field.
            Assert.Equal(new[] { "Vendedor 2026" }, (await Get("api/Cliente?unidade=2026")).Select(g => (string)g["nomeCliente"]));
        }

        [Fact]
        public async Task FinancialHistoryIsClosedToAUserWithTheFormRestricted()
        {
            // Only tecnico2126 has the financial history form restricted; tecnico2127's
            // restriction is on another form.
            Api.Sql(@"INSERT INTO ""FormuláriosRestritos"" (""Usuário"", ""Formulário"") VALUES ('tecnico2126', 'HistóricoFinanceiro'), ('tecnico2127', 'Orçamentos');");
            Assert.False((bool)await Get("api/Cliente?usuario=tecnico2126"));
            Assert.True((bool)await Get("api/Cliente?usuario=tecnico2127"));
        }

        // ------------------------------------------------------------------ customer referrals

        [Fact]
        public async Task ReferralsListActiveCustomersWhenTheUnitUsesThem()
        {
            // Only unit 2027 turns referrals on. It also gets a cancelled customer and an inactive
            // one, which the list must leave out.
            Unidade(2027);
            Unidade(2127);
            Api.Sql(@"UPDATE Unidades SET ""UsaIndicaçãoCliente"" = 1 WHERE CodUnidade = 2027;
                      INSERT INTO Clientes (CodCliente, Nome, Unidade, Cancelamento) VALUES (2227, 'Cancelado 2027', 2027, '2025-01-01 00:00:00.000');
                      INSERT INTO Clientes (CodCliente, Nome, Unidade, Inativo) VALUES (2228, 'Inativo 2027', 2027, 1);");

            Assert.True((bool)await Get("api/temIndicacaoCliente?codUnidade=2027"));
            Assert.False((bool)await Get("api/temIndicacaoCliente?codUnidade=2127"));
            // The list is not filtered by unit, so only the presence and absence of this test's
            // codes are checked.
            var codigos = (await Get("api/getIndicacaoClientes")).Select(c => (int)c["codCliente"]).ToList();
            Assert.Contains(2027, codigos);
            Assert.DoesNotContain(2227, codigos);
            Assert.DoesNotContain(2228, codigos);
        }

        // ------------------------------------------------------------------ after-sales records and candidates

        [Fact]
        public async Task AfterSalesContactIsRecordedEditedAndDeleted()
        {
            Unidade(2028);
            Api.Sql(@"INSERT INTO ""Veículos"" (""CodVeículo"", ""Veículo"", Placa, Ativo, Unidade) VALUES (2028, 'Gol 2028', 'GOL2028', 1, 2028), (2029, 'Uno 2028', 'UNO2028', 0, 2028);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (189, '2028', 'Ligação de boas-vindas 2028');");

            // The filter "Cliente" matches only this unit's customer; its consumer and seller rows
            // are named otherwise.
            Assert.Equal(new[] { 2028 }, (await Get("api/Cliente?paginacao=0&codUnidade=2028&filtro=Cliente")).Select(c => (int)c["codCliente"]));
            // Vehicle 2029 is inactive, so only the active plate is found.
            Assert.Equal(new[] { "GOL2028" }, (await Get("api/Veiculo?paginacao=0&codUnidade=2028&filtro=2028")).Select(v => (string)v["placa"]));
            // The after-sales kinds come from entity 189, in upper case.
            Assert.Contains("LIGAÇÃO DE BOAS-VINDAS 2028", (await Get("api/PosVenda")).Select(t => (string)t["descreve"]));

            // codInterno 0 creates a record, and the answer is the customer's full after-sales
            // list.
            var lista = await Send(HttpMethod.Post, "api/PosVenda", new
            {
                codInterno = 0, codCliente = 2028, codVeiculo = 2028, executor = 2328, data = "2026-12-10T14:30:00", titulo = "Ligação de boas-vindas",
                descricao = "Cliente satisfeito", usuario = "vendedor2028", contato = "Maria"
            });
            var registro = Assert.Single(lista);
            Assert.Equal(new DateTime(2026, 12, 10, 14, 30, 0), (DateTime)registro["data"]);
            // The model is the vehicle's name. The clienteNome field carries the name of row 2328,
            // the executor given in the request.
            Assert.Equal("Gol 2028|Vendedor 2028", $"{(string)registro["veiculoModelo"]}|{(string)registro["clienteNome"]}");
            int codigo = (int)registro["codInterno"];

            // A non-zero codInterno updates that record instead of creating one.
            lista = await Send(HttpMethod.Post, "api/PosVenda", new
            {
                codInterno = codigo, codCliente = 2028, codVeiculo = 2028, executor = 2328, data = "2026-12-11T09:00:00", titulo = "Retorno",
                descricao = "Sem pendências", usuario = "vendedor2028", contato = "Maria"
            });
            // The date and the time are stored apart: Data at midnight, Hora as the time on the
            // database's fixed base day.
            Assert.Equal("Retorno|2026-12-11 00:00:00.000|1899-12-30 09:00:00.000",
                         Api.Sql($@"SELECT ""Título"", Data, Hora FROM ""PósVenda"" WHERE CodInterno = {codigo}"));
            // The delete answers the customer's remaining list, now empty.
            Assert.Empty(await Send(HttpMethod.Delete, "api/PosVenda", new { codInterno = codigo, codCliente = 2028 }));
        }

        // ------------------------------------------------------------------ tasks

        [Fact]
        public async Task SellerAssignsATaskToAUserForACustomer()
        {
            Unidade(2029);
            Api.Sql(@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"") VALUES (2029, 'ana2029');
                      INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""DataDesativação"") VALUES (2030, 'bruno2029', '2020-01-01 00:00:00.000');
                      INSERT INTO Senhas (""IDUsuário"", ""Usuário"", ""NãoListarTarefas"") VALUES (2031, 'carla2029', 1);");

            // ana2029 is listed. bruno2029 has a deactivation date and carla2029 is marked not to
            // be listed.
            var usuarios = (await Get("api/Tarefa")).Select(u => (string)u).ToList();
            Assert.Contains("ana2029", usuarios);
            Assert.DoesNotContain("bruno2029", usuarios);
            Assert.DoesNotContain("carla2029", usuarios);
            // The customer search by "Cliente" in unit 2029 finds only the unit's customer.
            Assert.Equal(new[] { 2029 }, (await Get("api/Tarefa?cliente=Cliente&pagina=0&unidade=2029")).Select(c => (int)c["codCliente"]));

            // The description holds angle brackets to show how each stored column treats them.
            Assert.True((bool)await Send(HttpMethod.Post, "api/Tarefa", new
            {
                previsaoEncerramento = "2026-12-20 18:00:00", tempo = "01:30", usuario = "vendedor2029", descricao = "Levar <contrato>",
                responsavel = "ana2029", prioridade = "Alta", status = "A", clienteNome = "Cliente 2029", ClienteVinculado = 2029
            }));
            // The HTML column escapes them inside a div; the text column keeps them as typed.
            Assert.Equal("<div>Levar &lt;contrato&gt;</div>|Levar <contrato>|ana2029|vendedor2029|Alta",
                         Api.Sql(@"SELECT ""Descrição"", ""DescriçãoTXT"", ""Responsável"", ""Usuário"", Prioridade FROM Tarefas WHERE ClienteVinculado = 2029"));
            // The change log names the linked customer by code and name in bold.
            Assert.Contains("Cliente Vinculado: <b>2029 - Cliente 2029</b>", Api.Sql(@"SELECT ""LogAlterações"" FROM Tarefas WHERE ClienteVinculado = 2029"));
        }

        // ------------------------------------------------------------------ reference data

        [Fact]
        public async Task CompaniesEntitiesAndPaymentMethodsOfTheUser()
        {
            Unidade(2030);
            Unidade(2130);
            Api.Sql(@"UPDATE Unidades SET ModLib = 'XXXXXXXXXXXXA' WHERE CodUnidade = 2130;            -- the mobile sales kit (position 13)
                      INSERT INTO Empresas (CodEmpresa, Unidade, Fantasia, Conciliadora) VALUES (2230, 2130, 'Restrita 2130', 2130);
                      INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Empresa) VALUES (2032, 'vendedor2030', 2030);
                      INSERT INTO SenhasUnidades (""Usuário"", Unidade) VALUES ('vendedor2030', 2130);
                      INSERT INTO EmpresasRestritas (Empresa, ""Usuário"") VALUES (2230, 'vendedor2030');
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (2030, '1', 'Zeta', 2030), (2030, '2', 'alfa', NULL), (2030, '3', 'Outra', 2130);
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade, Inativa) VALUES (2030, '4', 'Inativa', 2030, 1);
                      INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, LimiteDesconto, ""Orçamento"", EmpresasLiberadas) VALUES
                      (2030, 'Boleto 2030', 10, 1, ''), (2031, 'Cartão 2030', 8, 1, '2130'), (2032, 'Permuta 2030', 0, 0, '');
                      INSERT INTO ""CondiçõesPagto"" (""CodCondição"", CodFormaPagto, Entrada, Data1, Data2, ""JuroDiário"") VALUES (2030, 2030, '0', 30, 60, 0.033);
                      INSERT INTO ""CondiçõesPagto"" (""CodCondição"", CodFormaPagto, Entrada, ""JuroDiário"", CondInativa) VALUES (2031, 2030, '1', 0, 1);");

            // Unit 2030 has no module in ModLib and the licence stand-in refuses the segment: its company is left out.
            Assert.Equal(new[] { 2130 }, (await Get("api/Empresa?usuario=vendedor2030")).Select(e => (int)e["codEmpresa"]));

            // The unit's rows and the unit-less one come back in upper case, sorted. The other
            // unit's row and the inactive one are left out.
            Assert.Equal(new[] { "ALFA", "ZETA" }, (await Get("api/Entidade?codEntidade=2030&codUnidade=2030")).Select(e => (string)e["descreve"]));
            // The filter is a parenthesised list of field=value pairs separated by semicolons;
            // name and document together find customer 2030.
            var (status, body) = await Api.Get("api/Entidade?filtro=(nome=Cliente%202030;cpf_cnpj=123.456.789-09)", Servico);
            Assert.Equal(200, status);
            Assert.Equal(new[] { 2030 }, Api.Json(body).Select(e => (int)e["codigo"]));

            // Other tests' payment methods are filtered out by code range. Cartão is released only
            // to company 2130, and Permuta is not for quotes.
            var formas = (await Get("api/FormaPagamento?codEmpresa=2030")).Where(f => (int)f["codFormaPagamento"] >= 2030 && (int)f["codFormaPagamento"] < 2040).ToList();
            var boleto = Assert.Single(formas);
            // The inactive condition is left out. The remaining one reads entry, days 30 and 60,
            // and the daily rate with four decimals and a comma.
            Assert.Equal("0/30/60 0,0330% a.d.", (string)Assert.Single(boleto["condicoes"])["descricao"]);
            // Company 2130 is in Cartão's released companies, so both methods come back.
            Assert.Equal(new[] { 2030, 2031 }, (await Get("api/FormaPagamento?codEmpresa=2130")).Select(f => (int)f["codFormaPagamento"]).Where(c => c >= 2030 && c < 2040));
        }

        // ------------------------------------------------------------------ technical sheet

        [Fact]
        public async Task TechnicalSheetOfAProspectIsSaved()
        {
            Api.Sql("INSERT INTO Prospects (CodProspect, Nome) VALUES (2031, 'Prospect 2031');");
            // The JSON is escaped for the query; the action answers true.
            Assert.True((bool)await Send(HttpMethod.Post, "api/FichaTecnica?codProspect=2031&fichaCadastral=" + Uri.EscapeDataString("{\"area\":120,\"pavimentos\":2}")));
            // Stored exactly as sent, with no reformatting.
            Assert.Equal("{\"area\":120,\"pavimentos\":2}", Api.Sql("SELECT Ficha FROM Prospects WHERE CodProspect = 2031"));
        }

        // ------------------------------------------------------------------ address lookup (geocoding and ViaCEP stand-ins)

        [Fact]
        public async Task AddressFromCoordinatesAndFromACep()
        {
            // Reverse geocoding answers street, number, city, state and CEP for the coordinates.
            var endereco = await Get("api/Endereco?latitude=-23.5649&longitude=-46.652");
            Assert.Equal("Avenida Paulista|1000|São Paulo|SP|01310-100",
                         $"{endereco["endereco"]}|{endereco["numero"]}|{endereco["cidade"]}|{endereco["uf"]}|{endereco["cep"]}");

            endereco = await Get("api/Endereco?cep=80020310&isCep=true");            // ViaCEP, then the CEP's coordinates
            Assert.Equal("Rua XV de Novembro|Curitiba|PR|-25.4296|-49.2713",
                         $"{endereco["endereco"]}|{endereco["cidade"]}|{endereco["estado"]}|{endereco["geoLatitude"]}|{endereco["geoLongitude"]}");
        }

        [Fact]
        public async Task AnUnknownCepIsRetriedAsTheCitysGeneralCepAndThenRefused()
        {
            // A CEP the lookup does not know is retried as its city's general CEP, which must
            // exist.
            var endereco = await Get("api/Endereco?cep=95701-123&isCep=false");     // 95701 is retried as 95700-000
            Assert.Equal("Bento Gonçalves|95700-000", $"{endereco["cidade"]}|{endereco["cep"]}");
            endereco = await Get("api/Endereco?cep=95700123&isCep=false");          // without a hyphen: its prefix 95700, as 95700-000
            Assert.Equal("Bento Gonçalves|95700-000", $"{endereco["cidade"]}|{endereco["cep"]}");
            endereco = await Get("api/Endereco?cep=95700123&isCep=true");           // ViaCEP knows it, geocoding only as 95700-000
            Assert.Equal("Rua Nova|-29.1662|-51.5165", $"{endereco["endereco"]}|{endereco["geoLatitude"]}|{endereco["geoLongitude"]}");

            // A CEP that neither lookup nor its general form finds is refused with 500 and a
            // message, as with isCep=true below.
            var (status, body) = await Api.Get("api/Endereco?cep=12345-678&isCep=false", Servico);
            Assert.Equal(500, status);
            Assert.Contains("Digite um CEP válido!", body);
            (status, body) = await Api.Get("api/Endereco?cep=99999999&isCep=true", Servico);
            Assert.Equal(500, status);
            Assert.Contains("Digite um CEP válido!", body);
        }
    }
}
