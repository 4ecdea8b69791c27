/*
 * Calls field-service, Pareto, manager and patrol-trip services through the gateway, reading the
 * raw status and body so that plain-text replies and error replies can be checked too. Rows go
 * into the main database through Api.Sql, and into the Sigma database file when that file's path
 * is passed as the second argument. The Sigma tests add ConexãoSigma rows whose Servidor points at
 * the same App_Data/sigma.db file, so the server reads what the test wrote. Later steps inside one
 * test build on rows seeded earlier in it, such as a second company added on top of the first.
 */
namespace WebApiServiceMobile.Tests
{
    /// <summary>The remoting classes of field service and monitoring, called through the gateway (POST
    /// Gateway.aspx): the technician's service requests, the trips' Pareto and the manager's finances, and the patrol cars'
    /// trips from the Sigma history. Keys 97000-97999.</summary>
    public class RemotingOSTests
    {
        /// <summary>
        /// Points at the same file the ConexãoSigma rows name relative to the site,
        /// 'App_Data/sigma.db', under the run directory's www folder.
        /// </summary>
        static readonly string Sigma = Path.Combine(Api.RunDir, "www/App_Data/sigma.db");

        /// <summary>
        /// Unlike the finance tests' helper, this one checks no status, so callers can assert on
        /// 500 replies.
        /// </summary>
        static Task<(int Status, string Body)> Gateway(string servico, string metodo, params object[] args) =>
            Api.Post("Gateway.aspx", new { service = servico, method = metodo, args });

        [Fact]
        public async Task TheTechnicianPollsAcceptsAndFollowsHisServiceRequests()
        {
            // Technician 97301 has an open request; request 97402 was confirmed and its start-up opened sheet 970501;
            // request 97403 was refused.
            Api.Sql(@"DELETE FROM ""OSRequisições"" WHERE CodInterno IN (97401, 97402, 97403) OR ""Técnico"" IN (97301, 97302);
                      INSERT INTO ""OSRequisições"" (CodInterno, ""Técnico"", Cancelado, ""OSConfirmada"", CodStartup) VALUES
                        (97401, 97301, 0, 0, NULL), (97402, 97302, 0, 1, 97501), (97403, 97302, 1, 0, NULL);
                      INSERT OR REPLACE INTO VigzulStartup (CodInterno, ""PlanílhaOS"") VALUES (97501, 970501);");

            // The body is plain text: technician 97301's open request is 97401.
            Assert.Equal("97401", (await Gateway("OSRequisicoes", "verificaRequisicao", 97301)).Body);
            // For a confirmed request, the reply follows CodStartup 97501 to that start-up's
            // PlanílhaOS, 970501.
            Assert.Equal("970501", (await Gateway("OSRequisicoes", "verificaStatusRequisicao", 97402)).Body);
            // A cancelled request answers -1.
            Assert.Equal("-1", (await Gateway("OSRequisicoes", "verificaStatusRequisicao", 97403)).Body);

            Assert.Equal((200, "true"), await Gateway("OSRequisicoes", "aceitar", 97401));
            // Accepting sets the request's Aceito column to 1.
            Assert.Equal("1", Api.Sql(@"SELECT Aceito FROM ""OSRequisições"" WHERE CodInterno = 97401"));
            var (status, body) = await Gateway("OSRequisicoes", "aceitar", 97403);
            // Accepting the cancelled request fails with status 500, and the JSON error text
            // carries the expiry message.
            Assert.Equal(500, status);
            Assert.StartsWith("A requisição já expirou!", (string)Api.Json(body)["error"]);
        }

        [Fact]
        public async Task TheTripsParetoAndTheManagersFinanceComeFromTheUnitsAccounts()
        {
            // Unit 976 (company 9761): 300 of fuel (account 97601, shared out over the trips) in March 2024, when Ana had
            // 3 call-outs and Bia 1; due today a receivable of 80 (account 97602), a payable of 20 and a foreseen payable of 500.
            string hoje = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss.fff");
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9761, 976);
                       INSERT OR REPLACE INTO CentroResultados (CodInterno, ReceitaDespesa, Tipo, TpRateio) VALUES (97601, 'D', 'Frota 976', 2), (97602, 'R', 'Receitas 976', 0);
                       INSERT OR REPLACE INTO SubContas (CodInterno, CentroResultados, ""Descrição"") VALUES (97601, 97601, 'Gasolina 976'), (97602, 97602, 'Mensalidades 976');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade) VALUES (97601, 'Ana 976', 976), (97602, 'Bia 976', 976);
                       DELETE FROM Chaves WHERE CodCliente IN (97601, 97602);
                       INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (97601, 9761, '97601', '001'), (97602, 9761, '97602', '001');
                       DELETE FROM Chamados WHERE Unidade = 976;
                       INSERT INTO Chamados (Unidade, EmpresaSigma, Chave, ""Partição"", Data, Quantidade) VALUES
                         (976, 9761, '97601', '001', '2024-03-05 00:00:00.000', 3), (976, 9761, '97602', '001', '2024-03-06 00:00:00.000', 1);
                       DELETE FROM MovimentoCaixa WHERE Empresa = 9761; DELETE FROM ContasReceber WHERE Empresa = 9761;
                       DELETE FROM ContasPagar WHERE Empresa = 9761; DELETE FROM ""ContasPagarPrevisão"" WHERE Empresa = 9761;
                       INSERT INTO MovimentoCaixa (Empresa, Movimento, Origem, ""Saída"", Eliminado, CentroResultados) VALUES (9761, '2024-03-10 00:00:00.000', 'CX', 300, 0, 97601);
                       INSERT INTO ContasReceber (Empresa, Vencimento, ValorDuplicata, Saldo, CentroResultados) VALUES (9761, '{hoje}', 80, 80, 97602);
                       INSERT INTO ContasPagar (Empresa, Vencimento, ValorDuplicata, Saldo, CentroResultados) VALUES (9761, '{hoje}', 20, 20, 97601);
                       INSERT INTO ""ContasPagarPrevisão"" (Empresa, Vencimento, ValorPrevisto, Efetivado) VALUES (9761, '{hoje}', 500, 0);");

            // The 300 of fuel from account 97601 (TpRateio 2) is shared over the four call-outs in
            // March 2024, giving 75 each.
            var (status, body) = await Gateway("ParetoDeslocamento", "retornaAnaliticoParetoDeslocamentos",
                new[] { new { codEmpresa = 9761, selected = true } }, "2024-03-01", "2024-03-31");
            Assert.True(status == 200, body);
            Assert.Equal(75m, (decimal)Api.Json(body)["parDesValorCombustivel"]);
            // Ana gets 3 × 75 = 225 and Bia 1 × 75 = 75. The names come from the customers linked
            // through Chaves to the Chamados rows.
            Assert.Equal(new[] { "Ana 976|3|225", "Bia 976|1|75" },
                Api.Json(body)["parDesClientes"].Select(c => $"{c["cliNome"]}|{c["cliQuantidade"]}|{(int)c["cliTotalDeslocamentos"]}"));

            (status, body) = await Gateway("AllManager", "dadosFinanceiros", 976);
            Assert.True(status == 200, body);
            var dados = Api.Json(body);
            // crHoje is the 80 receivable due today, cpHoje the 20 payable, and pvHoje the
            // unrealized (Efetivado 0) forecast of 500.
            Assert.Equal("80|20|500", $"{(int)dados["crHoje"]}|{(int)dados["cpHoje"]}|{(int)dados["pvHoje"]}");
            // Each chart's first entry is labelled with the account's Tipo, Receitas 976 or Frota
            // 976, and holds the amount due today.
            Assert.Equal("Mensalidades 976|80 Frota 976|20", $"{dados["crGrafico"][0]["indicador"]}|{(int)dados["crGrafico"][0]["valor"]} {dados["cpGrafico"][0]["indicador"]}|{(int)dados["cpGrafico"][0]["valor"]}");
        }

        [Fact]
        public async Task ThePatrolTripsOfTheMonthComeFromTheSigmaHistory()
        {
            // Company 9721 (unit 972) monitors with Sigma company 9721: shop 97201 had two trips in March, house 97202 one;
            // in the three months before, shop 97201 had one, two and three alarms, each with a trip. Customer 97203, in
            // debt, has shop 97201's panel.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9721, 972);
                      DELETE FROM ""ConexãoSigma"" WHERE Unidade = 972;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""Usuário"", Senha, ""ConexãoPadrão"")
                        VALUES (972, 9721, 0, 'App_Data/sigma.db', 'sigma', 'sa', 'senha', 1);");
            // The second INSERT builds six rows from a VALUES list, each with one timestamp used
            // for receipt, wait and arrival. That gives panel 97201 one alarm in December, two in
            // January and three in February. The April row for house 97202 lies outside the March
            // range.
            Api.Sql(@"INSERT OR REPLACE INTO dbCENTRAL (CD_CLIENTE, ID_CENTRAL, PARTICAO, ID_EMPRESA, RAZAO) VALUES
                        (97201, '9721', '001', 9721, 'Loja 97201'), (97202, '9722', '001', 9721, 'Casa 97202');
                      INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (97201, 'Disparo de alarme');
                      DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE IN (97201, 97202);
                      INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, CD_FRASE_EVENTO, DT_RECEBIDO, DT_VIATURA_NO_LOCAL, TX_OBSERVACAO_FECHAMENTO) VALUES
                        (97201, 'E130', 97201, '2024-03-01 22:10:00.000', '2024-03-01 22:30:00.000', 'Alarme falso'),
                        (97201, 'E130', 97201, '2024-03-05 01:00:00.000', '2024-03-05 01:20:00.000', 'Porta aberta'),
                        (97202, 'E130', 97201, '2024-03-06 01:00:00.000', '2024-03-06 01:25:00.000', 'Vento'),
                        (97202, 'E130', 97201, '2024-04-02 01:00:00.000', '2024-04-02 01:25:00.000', 'Abril');
                      INSERT INTO HISTORICO_ALARME (CD_CLIENTE, DT_RECEBIDO, DT_ESPERA, DT_VIATURA_NO_LOCAL) SELECT 97201, column1, column1, column1 FROM (VALUES
                        ('2023-12-10 01:00:00.000'), ('2024-01-10 01:00:00.000'), ('2024-01-11 01:00:00.000'),
                        ('2024-02-10 01:00:00.000'), ('2024-02-11 01:00:00.000'), ('2024-02-12 01:00:00.000'));", Sigma);

            var (status, body) = await Gateway("Deslocamentos", "listaDeslocamentos",
                new[] { new { codEmpresa = 9721, selected = true } }, "2024-03-01", "2024-03-31");
            Assert.Equal(200, status);
            // media is each site's share of March's three trips: 2 / 3 = 66.67 and 1 / 3 = 33.33,
            // returned as text with two decimals. quantidadeA, B and C hold the December, January
            // and February counts, 1, 2 and 3, for the shop and zeros for the house.
            Assert.Equal(new[] { "Loja 97201|2|66.67|1 2 3", "Casa 97202|1|33.33|0 0 0" },
                Api.Json(body).Select(d => $"{d["razao"]}|{d["quantidade"]}|{(string)d["media"]}|{d["quantidadeA"]} {d["quantidadeB"]} {d["quantidadeC"]}"));

            (status, body) = await Gateway("Deslocamentos", "listaDeslocamentosSigma", 9721, "2024-03-01", "2024-03-31");
            Assert.Equal(200, status);
            var loja = Api.Json(body)[0];
            Assert.Equal("9721|2", $"{loja["idCentral"]}|{loja["quantidade"]}");
            Assert.Equal(new[] { "Alarme falso", "Porta aberta" }, loja["deslocamentos"].Select(d => (string)d["textoFechamento"]));

            // Customer 97203's Chaves row points at Chave 9721, partition 001, which is panel
            // 97201's ID_CENTRAL and PARTICAO. The open balance of 50 is due 2024-03-10.
            Api.Sql(@"INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Empresa, FaturaLote) VALUES (97203, 'Cliente 97203', 9721, 1);
                      DELETE FROM ContasReceber WHERE Cliente = 97203; DELETE FROM Chaves WHERE CodCliente = 97203;
                      INSERT INTO ContasReceber (Cliente, Empresa, Vencimento, Saldo) VALUES (97203, 9721, '2024-03-10 00:00:00.000', 50);
                      INSERT INTO Chaves (CodCliente, EmpresaSigma, Chave, ""Partição"") VALUES (97203, 9721, '9721', '001');");
            (status, body) = await Gateway("ClientesStress", "listaClientesStress", new[] { new { codEmpresa = 9721, selected = true } }, 36500, 0);
            var cliente = Api.Json(body).Single(c => (int)c["codCliente"] == 97203);
            // Both counts describe panel 97201's rows: 8 equals all its rows with an arrival time
            // (two in March and six before), and 6 equals the six earlier rows.
            Assert.Equal("6|8", $"{cliente["disparos"]}|{cliente["deslocamentos"]}");

            // Company 9771 (unit 977, its own connection, Sigma company 9771) selected too: its room 97701 had a trip in
            // March and one this month, as house 97202 had; the lists and the monthly chart count both companies.
            string hoje = DateTime.Today.AddHours(3).ToString("yyyy-MM-dd HH:mm:ss.fff");
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9771, 977);
                      DELETE FROM ""ConexãoSigma"" WHERE Unidade = 977;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""Usuário"", Senha, ""ConexãoPadrão"")
                        VALUES (977, 9771, 0, 'App_Data/sigma.db', 'sigma', 'sa', 'senha', 1);");
            // Room 97701 belongs to Sigma company 9771 in the same file. One more trip today is
            // added for house 97202 of company 9721.
            Api.Sql($@"INSERT OR REPLACE INTO dbCENTRAL (CD_CLIENTE, ID_CENTRAL, PARTICAO, ID_EMPRESA, RAZAO) VALUES (97701, '9771', '001', 9771, 'Sala 97701');
                       DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE = 97701;
                       INSERT INTO HISTORICO_ALARME (CD_CLIENTE, DT_RECEBIDO, DT_VIATURA_NO_LOCAL, TX_OBSERVACAO_FECHAMENTO) VALUES
                         (97701, '2024-03-07 01:00:00.000', '2024-03-07 01:30:00.000', 'Janela'), (97701, '{hoje}', '{hoje}', 'Hoje'), (97202, '{hoje}', '{hoje}', 'Hoje');", Sigma);
            var ambas = new[] { new { codEmpresa = 9721, selected = true }, new { codEmpresa = 9771, selected = true } };
            (status, body) = await Gateway("Deslocamentos", "listaDeslocamentos", ambas, "2024-03-01", "2024-03-31");
            // Sorting removes any dependence on the order in which the two companies' results are
            // merged. Today's rows fall outside March 2024, so the counts stay 1, 2 and 1.
            Assert.Equal(new[] { "Casa 97202|1", "Loja 97201|2", "Sala 97701|1" }, Api.Json(body).Select(d => $"{d["razao"]}|{d["quantidade"]}").OrderBy(d => d));
            (status, body) = await Gateway("Deslocamentos", "retornaIndices", (object)ambas);
            Assert.True(status == 200, body);
            Assert.Equal(2, (int)Api.Json(body).Last()["quantidade"]);
        }

        [Fact]
        public async Task TheUnitsSigmaCorporateConnectionNamesItsCorporateDatabase()
        {
            // Unit 97810's Sigma server keeps its corporate database apart from the monitoring one (Banco).
            Api.Sql(@"DELETE FROM ""ConexãoSigma"" WHERE Unidade = 97810;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, Servidor, Banco, BancoCorporativo, ""Usuário"", Senha)
                        VALUES (97810, 97810, 'sigma97810', 'sigma', 'corporativo97810', 'sa', 'senha');");
            // The connection string takes Servidor as Data Source and BancoCorporativo, not Banco,
            // as Initial Catalog, followed by the stored user and password. The body is a JSON
            // string, which is why it is quoted.
            Assert.Equal((200, "\"Data Source=sigma97810;Initial Catalog=corporativo97810;Integrated Security=False;User ID=sa;Password=senha\""),
                await Gateway("Funcoes", "connStringSigmaBancoCorporativo", 97810));
        }
    }
}
