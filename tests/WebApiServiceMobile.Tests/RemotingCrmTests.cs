/*
 * Checks remoting services through one POST endpoint that takes a service name, a method name and
 * a positional argument array, and answers with JSON. Most tests first call Empresa to upsert unit
 * 774 and company 7741, then seed their own rows with Api.Sql. Each test deletes its own id range
 * before inserting, so a rerun starts from the same rows. The photo tests work on files instead,
 * under Api.RunDir's www/Arquivos and a unit folder whose path is stored in a DadosEntidades row
 * of entity 87. Empresa7741 is the company-selection list that several methods take as their first
 * argument.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The remoting classes of sales, CRM, complaints, reports and purchasing, called through
    /// POST Gateway.aspx on rows each test puts in (unit 774, company 7741, ids 774xx).</summary>
    public class RemotingCrmTests
    {
        /// <summary>
        /// Posts an anonymous object whose args array is serialized in order, so each remote method
        /// receives its parameters by position; any status other than 200 fails the test, otherwise
        /// the body is parsed with Api.Json.
        /// </summary>
        static async Task<JToken> Gateway(string service, string method, params object[] args)
        {
            var (status, body) = await Api.Post("Gateway.aspx", new { service, method, args });
            // Passing the body as the message puts the server's error text in the test output when
            // the call fails.
            Assert.True(status == 200, body);
            return Api.Json(body);
        }

        /// <summary>
        /// A one-element list marking company 7741 as selected; the methods below are scoped to the
        /// companies in this list.
        /// </summary>
        static readonly object[] Empresa7741 = { new { codEmpresa = 7741, selected = true } };

        /// <summary>
        /// INSERT OR REPLACE makes this upsert repeatable, so every test can call it without
        /// failing on rows that an earlier test already inserted.
        /// </summary>
        static void Empresa()
        {
            Api.Sql(@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade) VALUES (774, 'Unidade 774');
                      INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (7741, 774);");
        }

        [Fact]
        public async Task TheMonthsSalesPerSellerComeFromTheQuotesAndTheirAdditionalServices()
        {
            // Widgets.retornaVendasMes (view View_OrçamentosServAD): this month's closed quote 1000+200 with a monthly
            // 100 and an additional service of 15; a cancelled quote and last month's quote don't count.
            Empresa();
            // The time is read once, so the quotes, the additional services and the sales goal all
            // refer to the same month and year.
            var agora = DateTime.Now;
            // Writes dates as text with milliseconds, in the same form as the literal dates used
            // by the other tests.
            string data(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff");
            Api.Sql($@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (77401, 'Vendedor 774', 774, 'V');
                       DELETE FROM ""Orçamentos"" WHERE Empresa = 7741;
                       INSERT INTO ""Orçamentos"" (""Planílha"", Empresa, Vendedor, Status, Fechamento, TotalProdutos, ""TotalServiços"", ValorCrea, ValorMonitoramento, ValorComodato) VALUES
                         (774001, 7741, 77401, 'F', '{data(agora)}', 1000, 200, 0, 100, 0),
                         (774002, 7741, 77401, 'C', '{data(agora)}', 9999, 0, 0, 99, 0),
                         (774003, 7741, 77401, 'F', '{data(agora.AddMonths(-1))}', 800, 0, 0, 50, 0);
                       DELETE FROM ""OrçamentosServiçosAdicionais"" WHERE ""Planílha"" BETWEEN 774001 AND 774003;
                       INSERT INTO ""OrçamentosServiçosAdicionais"" (""Planílha"", ""ValorServiço"") VALUES (774001, 15), (774003, 7);
                       DELETE FROM ""PrevisãoVendas"" WHERE Vendedor = 77401;
                       INSERT INTO ""PrevisãoVendas"" (Vendedor, ""Mês"", Ano, Vendas, Monitoramento) VALUES (77401, {agora.Month}, {agora.Year}, 4000, 500);");

            // The cast matters: an object[] passed alone to a params object[] parameter would
            // become the args array itself, and the server would receive the company object
            // instead of a list holding it.
            var w = Assert.Single(await Gateway("Widgets", "retornaVendasMes", (object)Empresa7741));

            Assert.Equal(77401, (int)w["widVendedor"]);
            Assert.Equal("Vendedor 774", (string)w["widNome"]);
            // 1200 is quote 774001's products 1000 plus services 200; the cancelled 774002 (status
            // C) and last month's 774003 add nothing.
            Assert.Equal(1200m, (decimal)w["widValor"]);
            // 115 is quote 774001's monitoring of 100 plus its additional service of 15; the 7
            // belongs to last month's quote.
            Assert.Equal(115m, (decimal)w["widValorMensal"]);
            // Both goals come from the PrevisãoVendas row for the current month and year.
            Assert.Equal(4000m, (decimal)w["widMetaVendas"]);
            Assert.Equal(500m, (decimal)w["widMetaMonitoramento"]);
        }

        [Fact]
        public async Task TheSellersReportCountsTheDirectSalesOfTheSelectedCompaniesAndManager()
        {
            // DesempenhoComercial.listaVendedores: billed OSs without a quote are the seller's direct sales; the one of
            // company 7742 (not selected) doesn't count, the one of another manager not when a manager is asked for.
            Empresa();
            // Seller 77430 reports to manager 77439. In May there are three billed OSs: 774301
            // (company 7741, manager 77439, 300+50), 774302 (company 7742, 900) and 774303
            // (company 7741, manager 77438, 40).
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Tipo, Gecom, DataCadastro) VALUES (77430, 'Vendedor 7743', 774, 'V', 77439, '2024-01-02 00:00:00.000');
                      DELETE FROM OSs WHERE Vendedor = 77430;
                      INSERT INTO OSs (""Planílha"", Empresa, Vendedor, Gecom, Status, DataAbertura, TotalProdutos, ""TotalServiços"") VALUES
                        (774301, 7741, 77430, 77439, 'F', '2024-05-10 09:00:00.000', 300, 50),
                        (774302, 7742, 77430, 77439, 'F', '2024-05-11 09:00:00.000', 900, 0),
                        (774303, 7741, 77430, 77438, 'F', '2024-05-12 09:00:00.000', 40, 0);");

            // The final 0 asks for no particular manager, so both OSs of company 7741 count: 350 +
            // 40 = 390. The 900 of company 7742 is left out because that company isn't in the
            // selection.
            var todos = await Gateway("DesempenhoComercial", "listaVendedores", Empresa7741, "2024-05-01", "2024-05-31", 0, 0);
            Assert.Equal(390d, (double)todos.Single(v => (int)v["codVendedor"] == 77430)["equipamentoVenda"]);
            // With manager 77439 asked for, 774303 (manager 77438) drops out, which leaves 300 +
            // 50 = 350.
            var doGerente = await Gateway("DesempenhoComercial", "listaVendedores", Empresa7741, "2024-05-01", "2024-05-31", 0, 77439);
            Assert.Equal(350d, (double)doGerente.Single(v => (int)v["codVendedor"] == 77430)["equipamentoVenda"]);
        }

        [Fact]
        public async Task AProspectsContactIsSavedAndListedWithItsMessengerName()
        {
            // ProspectsContatos.gravarContatos / listarContatos (column MSN).
            Api.Sql("DELETE FROM ProspectsContatos WHERE CodProspect = 77410;");

            // Code 0 saves a new contact, which the method answers with "cadastrou". The name and
            // the messenger address are sent with spaces around them, and the list is expected to
            // show them trimmed.
            Assert.Equal("cadastrou", (string)await Gateway("ProspectsContatos", "gravarContatos", new
            {
                codContatoProspect = 0, codProspect = 77410, nome = " Ana Lima ", fone1 = "1133334444", fone2 = "", celular = "11999990000",
                fax = "", email = "ana@loja.example", skype = "ana.skype", msn = " ana@msn.example ", outros = "", dataNascimento = new DateTime(1990, 5, 1),
                setorEmpresa = "Compras", cargo = "Gerente", observacoes = ""
            }));

            var c = Assert.Single(await Gateway("ProspectsContatos", "listarContatos", 77410));
            Assert.Equal("Ana Lima", (string)c["nome"]);
            Assert.Equal("ana@msn.example", (string)c["msn"]);
            Assert.Equal("Gerente", (string)c["cargo"]);
        }

        [Fact]
        public async Task TheProspectIndicatorsOfAManagerCountEachActiveProspectOnce()
        {
            // ProspectsProximos.retornaIndicadores with manager 77409 and inactive ones left out: seller 77401 is his (GeCom),
            // 77402 is not; a sold prospect (100 %) counts once, an inactive one not at all.
            Empresa();
            // Seller 77401 has manager 77409 and seller 77402 has none. The prospects are 77420 at
            // 100 %, 77421 at 90 %, 77422 inactive, and 77423 belonging to the other seller.
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Tipo, GeCom, Inativo) VALUES
                        (77401, 'Vendedor 774', 774, 'V', 77409, 0), (77402, 'Outro 774', 774, 'V', 0, 0);
                      DELETE FROM Prospects WHERE CodProspect BETWEEN 77420 AND 77423;
                      INSERT INTO Prospects (CodProspect, Nome, Unidade, Vendedor, Status, Inativo) VALUES
                        (77420, 'Vendido', 774, 77401, 'A', 0), (77421, 'Quase', 774, 77401, 'A', 0),
                        (77422, 'Inativo', 774, 77401, 'A', 1), (77423, 'De outro', 774, 77402, 'A', 0);
                      DELETE FROM ""ProspectsAçãoVendas"" WHERE CodProspect BETWEEN 77420 AND 77423;
                      INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, Hora, CodProspect, Probabilidade) VALUES
                        (77420, '2026-01-05 00:00:00.000', '1899-12-30 10:00:00.000', 77420, 100),
                        (77421, '2026-01-05 00:00:00.000', '1899-12-30 10:00:00.000', 77421, 90),
                        (77422, '2026-01-05 00:00:00.000', '1899-12-30 10:00:00.000', 77422, 50),
                        (77423, '2026-01-05 00:00:00.000', '1899-12-30 10:00:00.000', 77423, 50);");

            // The false leaves inactive prospects out, and the last argument picks manager 77409,
            // so only 77420 and 77421 of seller 77401 remain.
            var indicadores = await Gateway("ProspectsProximos", "retornaIndicadores", Empresa7741, false, 0, 77409);

            // The indicators are read in the order returned. Their expected values add up to 2,
            // one for each of the two prospects still in scope, so the sold prospect isn't counted
            // twice.
            Assert.Equal("0|0|0|1|1", string.Join("|", indicadores.Select(i => (int)i["valor"])));
        }

        [Fact]
        public async Task AnUploadedProspectPhotoIsFiledWithItsThumbnail()
        {
            // Prospects.moverUpLoad: the upload in the web root's Arquivos takes the prospect's code, is copied to the
            // unit's folder (DadosEntidades 87) and gets a thumbnail; the answer lists the prospect's photos by name.
            Empresa();
            // Two locations are involved: the Arquivos folder under the web root where uploads
            // land, and the unit folder that the DadosEntidades row below registers.
            string arquivos = Path.Combine(Api.RunDir, "www/Arquivos"), pastaUnidade = Path.Combine(Api.RunDir, "arquivos774");
            Directory.CreateDirectory(arquivos);
            Directory.CreateDirectory(pastaUnidade);
            // The pattern matches both "77410-" files and their "Tumb" thumbnails from earlier
            // runs, so each run starts with no prior copies.
            foreach (var f in Directory.GetFiles(arquivos, "*77410-*")) File.Delete(f);
            // Writes the Jpeg2x2 bytes as the uploaded file, so that a thumbnail can be made from
            // real image data.
            File.WriteAllBytes(Path.Combine(arquivos, "fachada.jpg"), Convert.FromBase64String(Jpeg2x2));
            // The Descreve column of the entity-87 row for unit 774 holds the folder that the
            // upload is copied to.
            Api.Sql($@"INSERT OR REPLACE INTO Prospects (CodProspect, Nome, Unidade) VALUES (77410, 'Loja 774', 774);
                       INSERT OR REPLACE INTO DadosEntidades (CodInterno, CodEntidade, Descreve, Unidade) VALUES (77487, 87, '{pastaUnidade}', 774);");

            // Takes the uploaded file's name and the prospect code as a string; the result lists
            // the prospect's photos by name.
            var foto = Assert.Single(await Gateway("Prospects", "moverUpLoad", "fachada.jpg", "77410"));

            Assert.Equal("77410-fachada.jpg", (string)foto["url"]);
            Assert.True(File.Exists(Path.Combine(arquivos, "Tumb77410-fachada.jpg")));
            Assert.True(File.Exists(Path.Combine(pastaUnidade, "77410-fachada.jpg")));
        }

        [Fact]
        public async Task AProspectsPhotoListLeavesOutThePhotosOfACodeThatStartsWithItsOwn()
        {
            // Prospects.listaArquivos: prospect 7741 lists "7741-..." but not prospect 77410's "77410-...".
            string arquivos = Path.Combine(Api.RunDir, "www/Arquivos");
            Directory.CreateDirectory(arquivos);
            // Deletes only earlier "7741-" files, so the "77410-" file written below stays in
            // place to test the prefix case.
            foreach (var f in Directory.GetFiles(arquivos, "7741-*")) File.Delete(f);
            File.WriteAllText(Path.Combine(arquivos, "7741-vitrine.jpg"), "x");
            // This name starts with "7741" as well; listing prospect 7741 must still not include
            // it.
            File.WriteAllText(Path.Combine(arquivos, "77410-balcao.jpg"), "x");

            var foto = Assert.Single(await Gateway("Prospects", "listaArquivos", "7741"));
            Assert.Equal("7741-vitrine.jpg", (string)foto["url"]);
            // An extra second argument is passed here, and the list must still hold only prospect
            // 7741's photo.
            foto = Assert.Single(await Gateway("Prospects", "listaArquivos", "7741", "77499"));
            Assert.Equal("7741-vitrine.jpg", (string)foto["url"]);
        }

        [Fact]
        public async Task APhotoUploadedUnderACodeWithAFolderInFrontStaysInArquivos()
        {
            // Prospects.moverUpLoad with an OS key: only the key's name counts, so the photo is filed in Arquivos and
            // the unit's folder under "OS00774510-", not in the folders above them.
            Empresa();
            string www = Path.Combine(Api.RunDir, "www"), arquivos = Path.Combine(www, "Arquivos"), pastaUnidade = Path.Combine(Api.RunDir, "arquivos774");
            Directory.CreateDirectory(arquivos);
            Directory.CreateDirectory(pastaUnidade);
            // Clears earlier copies inside Arquivos and the one file the "../" key could have
            // placed in www itself.
            foreach (var f in Directory.GetFiles(arquivos, "*OS00774510-*")) File.Delete(f);
            File.Delete(Path.Combine(www, "OS00774510-porta.jpg"));
            File.WriteAllBytes(Path.Combine(arquivos, "porta.jpg"), Convert.FromBase64String(Jpeg2x2));
            Api.Sql($@"DELETE FROM OSs WHERE ""Planílha"" = 774510;
                       INSERT INTO OSs (""Planílha"", Empresa) VALUES (774510, 7741);
                       INSERT OR REPLACE INTO DadosEntidades (CodInterno, CodEntidade, Descreve, Unidade) VALUES (77487, 87, '{pastaUnidade}', 774);");

            // The key starts with "../". Only its name part, "OS00774510", may go into the file
            // name, so nothing is written above Arquivos or the unit folder.
            var foto = Assert.Single(await Gateway("Prospects", "moverUpLoad", "porta.jpg", "../OS00774510"));

            Assert.Equal("OS00774510-porta.jpg", (string)foto["url"]);
            Assert.True(File.Exists(Path.Combine(arquivos, "TumbOS00774510-porta.jpg")));
            Assert.True(File.Exists(Path.Combine(pastaUnidade, "OS00774510-porta.jpg")));
            // Nothing may appear in www, the folder that the "../" in the key points to.
            Assert.False(File.Exists(Path.Combine(www, "OS00774510-porta.jpg")));
        }

        [Fact]
        public async Task ADeletedProspectPhotoTakesItsThumbnailButNothingOutsideArquivos()
        {
            // Prospects.excluiArquivo: the photo and its thumbnail leave the web root's Arquivos; a name leading out of
            // that folder deletes nothing outside it.
            string www = Path.Combine(Api.RunDir, "www"), arquivos = Path.Combine(www, "Arquivos");
            Directory.CreateDirectory(arquivos);
            // One photo with its "Tumb" thumbnail inside Arquivos, and one file directly in www to
            // catch a delete that escapes the folder.
            File.WriteAllText(Path.Combine(arquivos, "77410-foto 1.jpg"), "x");
            File.WriteAllText(Path.Combine(arquivos, "Tumb77410-foto 1.jpg"), "x");
            File.WriteAllText(Path.Combine(www, "77410-fora.jpg"), "x");

            Assert.True((bool)await Gateway("Prospects", "excluiArquivo", "77410-foto 1.jpg"));
            // This call still answers true, but the file it names sits outside Arquivos, and the
            // check below expects it to survive.
            Assert.True((bool)await Gateway("Prospects", "excluiArquivo", "../77410-fora.jpg"));

            Assert.False(File.Exists(Path.Combine(arquivos, "77410-foto 1.jpg")));
            Assert.False(File.Exists(Path.Combine(arquivos, "Tumb77410-foto 1.jpg")));
            Assert.True(File.Exists(Path.Combine(www, "77410-fora.jpg")));
        }

        /// <summary>
        /// A base64 image used as the upload content by both moverUpLoad tests.
        /// </summary>
        const string Jpeg2x2 = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAACAAIDASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwDwBmZ2LMxZmOSSckmiiilHZGlX45erP//Z";

        [Fact]
        public async Task OpenComplaintsShowTheirStageAndDeadline()
        {
            // Reclamacoes.listaReclamacoes (SACReclamações' action columns): awaiting the immediate action past its
            // deadline (Red); immediate action done, awaiting the action plan due in the future (Blue); a closed one.
            Empresa();
            // Today plus d days, at midnight, so the deadlines stay in the past or the future
            // whatever day the test runs.
            string dia(int d) => DateTime.Today.AddDays(d).ToString("yyyy-MM-dd 00:00:00.000");
            Api.Sql($@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (77420, 'Cliente 774', 774, 'C');
                       INSERT OR REPLACE INTO DadosEntidades (CodInterno, CodEntidade, Descreve, Unidade) VALUES (77421, 5, 'Comercial  ', 774);
                       DELETE FROM ""SACReclamações"" WHERE Cliente = 77420;
                       INSERT INTO ""SACReclamações"" (Data, Hora, Cliente, Contato, ""Reclamação"", Status, Tipo, Setor, ""PrazoAçãoImediata"", ""AçãoImediata"", ""PlanoAçãoPrevisto"") VALUES
                         ('{dia(-3)}', '1899-12-30 09:15:00.000', 77420, 'Rui', 'Alarme dispara', 'A', 'R', 77421, '{dia(-1)}', NULL, NULL),
                         ('{dia(-2)}', '1899-12-30 10:00:00.000', 77420, 'Rui', 'Cobrança', 'I', 'R', NULL, NULL, 'Ligou ao cliente', '{dia(5)}'),
                         ('{dia(-2)}', '1899-12-30 11:00:00.000', 77420, 'Rui', 'Resolvida', 'F', 'R', NULL, NULL, NULL, NULL);");

            var lista = await Gateway("Reclamacoes", "listaReclamacoes", (object)Empresa7741);

            // Only two complaints come back, because the closed complaint (status F) isn't listed.
            Assert.Equal(2, lista.Count());
            Assert.Equal("Aguar.Imediata", (string)lista[0]["status"]);
            Assert.Equal("Red", (string)lista[0]["imagem"]);
            // The trailing spaces of the entity description are expected to be trimmed.
            Assert.Equal("Comercial", (string)lista[0]["setor"]);
            // The opening time combines Data's day with Hora's time of day (09:15); Hora carries
            // only a time, on a fixed base date.
            Assert.Equal(DateTime.Today.AddDays(-3).AddHours(9).AddMinutes(15), (DateTime)lista[0]["dataAbertura"]);
            Assert.Equal("Aguar.Plano Ação", (string)lista[1]["status"]);
            // Blue goes with the plan deadline in five days, while Red above goes with the
            // immediate-action deadline that passed yesterday.
            Assert.Equal("Blue", (string)lista[1]["imagem"]);
            Assert.Equal("Ligou ao cliente", (string)lista[1]["acaoImediata"]);
        }

        [Fact]
        public async Task AUsersReportsAreSavedAndListed()
        {
            // UsuarioRelatorios.salvaMenusUsuario / retornaUsuarioMenus (UsuarioRelatorios, RelatoriosPersonalizados,
            // Senhas' report-generator flags).
            Api.Sql(@"DELETE FROM Senhas WHERE ""Usuário"" = 'gwcrm774';
                      INSERT INTO Senhas (""Usuário"", SenhaSis) VALUES ('gwcrm774', 'xyz');
                      DELETE FROM RelatoriosPersonalizados WHERE RelPer_Codigo IN (77431, 77432);
                      INSERT INTO RelatoriosPersonalizados (RelPer_Codigo, RelPer_Descricao, RelPer_Ativo) VALUES (77431, 'Vendas por vendedor', 1), (77432, 'Clientes por cidade', 1);");

            // Saves the report-generator flags and the user's report list in a single call; the
            // method answers true when it succeeds.
            Assert.True((bool)await Gateway("UsuarioRelatorios", "salvaMenusUsuario", new
            {
                usuUsuario = "gwcrm774", criaEditaRelGerador = true, controlaAcessoGerador = false,
                vArrUsuarioRelatorios = new[] { new { relPerCodigo = 77432 } }
            }));

            var u = Assert.Single(await Gateway("UsuarioRelatorios", "retornaUsuarioMenus", "gwcrm774"));
            Assert.True((bool)u["criaEditaRelGerador"]);
            var r = Assert.Single(u["vArrUsuarioRelatorios"]);
            Assert.Equal(77432, (int)r["relPerCodigo"]);
            // The description isn't part of what was saved; it is read from the
            // RelatoriosPersonalizados row of report 77432.
            Assert.Equal("Clientes por cidade", (string)r["vRelPerDescricao"]);
        }

        [Fact]
        public async Task AProductBelowItsMinimumStockShowsItsVirtualBalance()
        {
            // ProdutosAbaixo.listaProdutosAbaixo (Pedidos, DadosPedidos, Requisições): stock 3 against a minimum of
            // 10, 4 reserved for sale and 2 for rent in the company's OSs, a pending requisition of 6 (an imported one
            // doesn't count), no purchase order.
            Empresa();
            // Stock 3 against a minimum of 10. OS 774500 holds 5 units for sale with 1 delivered
            // (4 reserved) and 2 for rent with none delivered (2 reserved). A pending requisition
            // of 6 counts; the imported one of 8 doesn't.
            Api.Sql(@"INSERT OR REPLACE INTO Produtos (CodProduto, ""Descriçao"", CodUnidade) VALUES (77450, 'Sensor 774', 774);
                      DELETE FROM LocalizaProdutos WHERE CodProduto = 77450;
                      INSERT INTO LocalizaProdutos (CodProduto, CodEmpresa, TipoEstoque, Estoque, Minimo, Maximo) VALUES (77450, 7741, 1, 3, 10, 50);
                      DELETE FROM OSs WHERE ""Planílha"" = 774500;
                      INSERT INTO OSs (""Planílha"", Empresa) VALUES (774500, 7741);
                      DELETE FROM OSProdutos WHERE ""Planílha"" = 774500;
                      INSERT INTO OSProdutos (""Planílha"", CodProduto, Quantidade, Entregue, CobraCliente, Motivo) VALUES
                        (774500, 77450, 5, 1, 1, 'Venda'), (774500, 77450, 2, 0, 0, 'Locação');
                      DELETE FROM ""Requisições"" WHERE CodProduto = 77450;
                      INSERT INTO ""Requisições"" (CodProduto, Quantidade, ""DataRequisição"", Unidade, ""DataImportação"") VALUES
                        (77450, 6, '2026-01-10 00:00:00.000', 774, NULL), (77450, 8, '2026-01-05 00:00:00.000', 774, '2026-01-06 00:00:00.000');");

            var p = Assert.Single(await Gateway("ProdutosAbaixo", "listaProdutosAbaixo", (object)Empresa7741));

            // The product name comes back in upper case.
            Assert.Equal("SENSOR 774", (string)p["produto"]);
            Assert.Equal(10d, (double)p["minimo"]);
            Assert.Equal(3d, (double)p["estoque"]);
            Assert.Equal(4d, (double)p["reservadoVenda"]);
            Assert.Equal(2d, (double)p["reservadoLocado"]);
            Assert.Equal(6d, (double)p["requisicoes"]);
            // -3 equals stock 3 minus 4 reserved for sale minus 2 for rent; the requisition's 6 is
            // reported only in its own field.
            Assert.Equal(-3d, (double)p["saldoVirtual"]);
            Assert.Equal("Red", (string)p["icone"]);
        }

        [Fact]
        public async Task AKitsPartIsPricedAtItsPercentageOfThePartsPrice()
        {
            // OrcamentosProdutos.RetornaProdutos: kit 77460 holds two of sensor 77461 (89.90 at company 7741) at 40 % of its price.
            Empresa();
            // Both products have CodUnidade 0. Their prices come from LocalizaProdutos at company
            // 7741: 200 for the kit and 89.9 for the sensor.
            Api.Sql(@"INSERT OR REPLACE INTO Produtos (CodProduto, ""Descriçao"", CodUnidade, ProdutoKit) VALUES (77460, 'Kit 774', 0, 1), (77461, 'Sensor 77461', 0, 0);
                      DELETE FROM LocalizaProdutos WHERE CodProduto IN (77460, 77461);
                      INSERT INTO LocalizaProdutos (CodProduto, CodEmpresa, TipoEstoque, Estoque, ""Preço"") VALUES (77460, 7741, 1, 1, 200), (77461, 7741, 1, 5, 89.9);
                      DELETE FROM ProdutosKits WHERE CodProdutoKit = 77460;
                      INSERT INTO ProdutosKits (CodProdutoKit, CodProdutoAgregado, Quantidade, Percentual) VALUES (77460, 77461, 2, 40);");

            // The first argument is a filter on Produtos that selects only kit 77460; 774 and 7741
            // give the unit and the company.
            var kit = Assert.Single(await Gateway("OrcamentosProdutos", "RetornaProdutos", "Produtos.CodProduto = 77460", 0, false, 774, 7741));

            var parte = Assert.Single(kit["produtosKit"]);
            Assert.Equal(77461, (int)parte["codProduto"]);
            // 35.96 is 40 % of the sensor's 89.90. The quantity of 2 isn't part of this price.
            Assert.Equal(35.96m, (decimal)parte["preco"]);
        }
    }
}
