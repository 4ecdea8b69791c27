/*
 * Posts JSON bodies of service, method and args to Gateway.aspx, with no bearer token. The tests
 * check how the gateway picks a class and an overload, converts arguments and reports failures.
 * They cover a widget figure computed from seeded rows, a 404 for a class without
 * [RemotingService], a string from the overload whose parameters fit, and a 400 JSON error naming
 * the method when an argument doesn't fit.
 */
namespace WebApiServiceMobile.Tests
{
    /// <summary>The remoting gateway: POST Gateway.aspx calls a [RemotingService] class's method by name.</summary>
    public class GatewayTests
    {
        [Fact]
        public async Task AWidgetsFigureComesThroughTheGateway()
        {
            // Company 9161 (unit 916): quotes closed this month (1500, and a cancelled one that doesn't count) and last
            // month (1000); this month's sales target 3000.
            var agora = DateTime.Now;
            // Writes dates in the same text form the other tests use, so the seeded dates follow
            // the clock and "this month" is the month the test runs in.
            string data(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // INSERT OR REPLACE and the DELETEs let the test run again on the same database file
            // without duplicate quotes or targets.
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9161, 916);
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade) VALUES (91601, 'Vendedor 916', 916);
                       DELETE FROM ""Orçamentos"" WHERE Empresa = 9161;
                       INSERT INTO ""Orçamentos"" (Empresa, Vendedor, Status, Fechamento, TotalProdutos, ""TotalServiços"", ValorCrea) VALUES
                         (9161, 91601, 'F', '{data(agora)}', 1000, 500, 0),
                         (9161, 91601, 'C', '{data(agora)}', 9999, 0, 0),
                         (9161, 91601, 'F', '{data(agora.AddMonths(-1))}', 800, 200, 0);
                       DELETE FROM ""PrevisãoVendas"" WHERE Vendedor = 91601;
                       INSERT INTO ""PrevisãoVendas"" (Vendedor, ""Mês"", Ano, Vendas) VALUES (91601, {agora.Month}, {agora.Year}, 3000);");

            // args holds the widget type and then the list of selected companies, each with its
            // code and a selected flag.
            var (status, body) = await Api.Post("Gateway.aspx", new
            {
                service = "Widgets",
                method = "retornaValorPercentual",
                args = new object[] { "instalacao", new[] { new { codEmpresa = 9161, selected = true } } }
            });

            Assert.Equal(200, status);
            var w = Api.Json(body);
            Assert.Equal("instalacao", (string)w["widTipo"]);
            // This month's closed quote is 1000 in products plus 500 in services, giving 1500. The
            // cancelled 9999 and last month's 800+200 are left out.
            Assert.Equal(1500m, (decimal)w["widValor"]);
            Assert.Equal(3000m, (decimal)w["widMeta"]);
            // 1500 of a 3000 target is 50 percent.
            Assert.Equal(50m, (decimal)w["widPercent"]);
            // Expected true for the seeded figures: 1500 this month against 1000 last month.
            Assert.True((bool)w["widMaior"]);
        }

        [Fact]
        public async Task AClassWithoutRemotingServiceIsRefused()
        {
            // System.IO.File exists but lacks [RemotingService], and the gateway answers 404 as if
            // no such service existed.
            var (status, _) = await Api.Post("Gateway.aspx", new { service = "System.IO.File", method = "ReadAllText", args = new[] { "/etc/passwd" } });
            Assert.Equal(404, status);
        }

        [Fact]
        public async Task TheOverloadWhoseParameterTypesTakeTheArgumentsIsPicked()
        {
            // Funcoes.Pesquisa(string, string, string filtro, bool), not Pesquisa(string, string, SqlParameter[], bool).
            Api.Sql("INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, Fantasia) VALUES (9201, 920, 'Gateway 9201');");

            // The third argument is a string, so only the overload taking a string filter fits.
            // The answer is row 9201's Fantasia as a JSON string.
            var (status, body) = await Api.Post("Gateway.aspx", new { service = "Funcoes", method = "Pesquisa", args = new object[] { "Fantasia", "Empresas", "CodEmpresa = 9201", false } });

            Assert.Equal(200, status);
            Assert.Equal("Gateway 9201", (string)Api.Json(body));
        }

        [Fact]
        public async Task AnArgumentOfTheWrongTypeIsAJsonError()
        {
            var (status, body) = await Api.Post("Gateway.aspx", new { service = "Boleto", method = "RetornaLinkBoletoAsync", args = new object[] { "123", 1, "banco" } });

            // One of the three arguments doesn't fit the method's parameter types. The gateway
            // answers 400 with a JSON error message that names the method.
            Assert.Equal(400, status);
            Assert.Contains("RetornaLinkBoletoAsync", (string)Api.Json(body)["error"]);
        }
    }
}
