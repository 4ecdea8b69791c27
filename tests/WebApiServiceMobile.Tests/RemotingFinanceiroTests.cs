/*
 * Each test seeds rows through Api.Sql, calls a finance, billing or bank service method by name
 * through Chamar, and checks the JSON that comes back. Master rows are written with INSERT OR
 * REPLACE. Movement rows are deleted for their company and then inserted again, so a rerun starts
 * from the same data. Several tests feed one call's result into the next, such as a slip read by
 * ListaDadosBoleto and sent whole to a bank method. Dates are built from today, so the month and
 * day based reports always see the seeded rows.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The finance, billing and bank [RemotingService] classes, called through POST Gateway.aspx.</summary>
    public class RemotingFinanceiroTests
    {
        /// <summary>
        /// Posts an object whose args array keeps the order given. The servico and metodo pairs and
        /// the argument lists are taken from the calls below. An array of anonymous objects
        /// converts to object[], so if it is passed alone it becomes the params array itself. That
        /// is why callers cast it to object when it must stay a single argument.
        /// </summary>
        static async Task<JToken> Chamar(string servico, string metodo, params object[] args)
        {
            var (status, body) = await Api.Post("Gateway.aspx", new { service = servico, method = metodo, args });
            // The response body is the assertion message, so a failing service call shows the
            // server's own reply instead of only the status.
            Assert.True(status == 200, body);
            // Returns a JToken so callers can either index an object result or enumerate an array
            // result.
            return Api.Json(body);
        }

        [Fact]
        public async Task FinancialReportsSumTheCompanysAccounts()
        {
            // Company 9711: expense account 9711 (budget 300 this month) and revenue account 9712; payables of 400 and 100 due
            // this month on the expense account; cash: 250 out on the expense account, 900 in on the revenue account.
            var mes = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Offsets count from the first of the current month: dia(4) is the fifth and dia(19)
            // the twentieth, both inside any month. The format with milliseconds matches how the
            // other seeded dates are written.
            string dia(int d) => mes.AddDays(d).ToString("yyyy-MM-dd HH:mm:ss.fff");
            // The forecast row takes the current month and year, so the budget analysis called
            // with today finds it.
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9711, 971);
                       INSERT OR REPLACE INTO CentroResultados (CodInterno, ""Descrição"", ReceitaDespesa, Tipo, Ordem) VALUES
                         (9711, 'Aluguel 9711', 'D', 'Despesas 9711', 1), (9712, 'Mensalidades 9712', 'R', 'Receitas 9712', 2);
                       INSERT OR REPLACE INTO SubContas (CodInterno, CentroResultados) VALUES (9711, 9711), (9712, 9712);
                       DELETE FROM ContasPagar WHERE Empresa = 9711;
                       INSERT INTO ContasPagar (Empresa, Vencimento, ValorDuplicata, Saldo, CentroResultados) VALUES
                         (9711, '{dia(4)}', 400, 0, 9711), (9711, '{dia(19)}', 100, 100, 9711);
                       DELETE FROM MovimentoCaixa WHERE Empresa = 9711;
                       INSERT INTO MovimentoCaixa (Empresa, Movimento, Origem, Entrada, ""Saída"", Eliminado, CentroResultados) VALUES
                         (9711, '{dia(1)}', 'CX', 0, 250, 0, 9711), (9711, '{dia(2)}', 'CX', 900, 0, 0, 9712);
                       DELETE FROM ""CentroResultadosPrevisõesMensais"" WHERE Empresa = 9711;
                       INSERT INTO ""CentroResultadosPrevisõesMensais"" (CentroResultados, Empresa, ""Mês"", Ano, Previsto) VALUES (9711, 9711, {mes.Month}, {mes.Year}, 300);");
            // The anonymous type serializes to the codEmpresa, unidade and selected names the
            // services read from each selected company.
            var empresas = new[] { new { codEmpresa = 9711, unidade = 971, selected = true } };

            // Exactly one group is expected. Its value of 500 is 400 + 100 from ValorDuplicata, so
            // the payable already paid (Saldo 0) still counts.
            var grupo = Assert.Single(await Chamar("ContasPagar", "contasGrupo", empresas, true));
            Assert.Equal("Despesas 9711", (string)grupo["indicador"]);
            Assert.Equal(500m, (decimal)grupo["valor"]);

            // The fourth argument is 1 when the current month is January to June and 2 otherwise.
            // Revenue 900 and expense 250 come only from the cash rows; the 500 of payables does
            // not appear here.
            var plano = await Chamar("PlanoContas", "retornaDadosPlanoConta", new[] { 9711, 9712 }, mes.Month <= 6 ? 1 : 2, mes.Year, empresas);
            Assert.Equal(900m, (decimal)plano["arrPlanoContaTipo"].Single(t => (string)t["tipo"] == "Receita")["valor"]);
            Assert.Equal(250m, (decimal)plano["arrPlanoContaTipo"].Single(t => (string)t["tipo"] == "Despesa")["valor"]);

            // Over budget: 250 paid out plus 500 of payables against 300 foreseen.
            var aluguel = Assert.Single(await Chamar("AnaliseOrcamentaria", "retornaAnalise", empresas, DateTime.Today), a => (string)a["indicador"] == "Aluguel 9711");
            // Quantidade carries the foreseen 300 and valor the 250 paid plus the 500 due, which
            // gives 750.
            Assert.Equal(300m, (decimal)aluguel["quantidade"]);
            Assert.Equal(750m, (decimal)aluguel["valor"]);

            // The cash forecast's expenses: 300 foreseen, 500 of payables due, 250 paid out.
            var despesas = (await Chamar("DisponibilidadesFinanceiras", "listaContasCaixa", empresas, DateTime.Today))["listaPrevisao"].Single(p => (string)p["indicador"] == "Despesas");
            // Joining the three numbers in one string makes a failure show all of them together.
            Assert.Equal("300|500|250", $"{(int)despesas["quantidade"]}|{(int)despesas["valorExtra"]}|{(int)despesas["valor"]}");
        }

        [Fact]
        public async Task ASlipIsReadFormattedForItsBankAndLinked()
        {
            // Customer 97201's receivable 97201 (balance 180) on company 9721's Bradesco account, its slip hosted outside.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, ""RazãoSocial"") VALUES (9721, 972, 'Alarmes 9721');
                      INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF) VALUES (97201, 'Cliente 97201', 972, 9721, '123.456.789-09');
                      DELETE FROM BancosEmpresa WHERE Empresa = 9721;
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, ""DígitoGeral"", ""Agência"", ""DígitoAgência"", Conta, ""DígitoConta"", ""TipoCobrança"")
                        VALUES (9721, 9721, '237', '2', '1234', '5', '12345', '6', '9');
                      INSERT OR REPLACE INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Letra, ""DataEmissão"", Vencimento, VencimentoOriginal,
                                                            ValorDuplicata, Saldo, FormaPagamento, NossoNumero, BoletoCodigoBarras, LinkBoleto)
                        VALUES (97201, 97201, 97201, 9721, 97201, 'A', '2030-01-02 00:00:00.000', '2030-02-10 00:00:00.000', '2030-02-10 00:00:00.000',
                                180, 180, 9721, '00000972011', '23793381286000000500109000000050001234567890', '/boleto/97201');");

            // The arguments are the stored NossoNumero text, the customer code and the bank code
            // 237, matching the seeded BancosEmpresa row. The company's RazãoSocial comes back
            // upper-cased as cedNome.
            var boleto = await Chamar("Boleto", "ListaDadosBoleto", "00000972011", 97201, 237);
            Assert.Equal(180m, (decimal)boleto["bolValor"]);
            Assert.Equal("ALARMES 9721", (string)boleto["cedNome"]);

            // The slip read just above is sent back unchanged as the only argument.
            var bradesco = await Chamar("Bradesco", "GerarBoletoBradesco", boleto);
            Assert.Equal("09/0000097201-1", (string)bradesco["bolNossoNumero"]);
            // The expected text joins Agência 1234 and DígitoAgência 5, then Conta 12345 padded to
            // seven digits and DígitoConta 6.
            Assert.Equal("1234-5/0012345-6", (string)bradesco["bolAgenciaCodigoCedente"]);

            // Receivable 97202 is OS 97202's (its service invoice: RPS 9720 A, NFS-e 97220). The OS's delivery 97203 was billed
            // with invoice 9723 B, rental receipt 97230, while another OS's delivery 97204 was billed later. Company 9722 uses
            // the rental counter, so the slip refers to the receipt of its own OS's delivery.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, ""RazãoSocial"", ""LocaçãoUsaContador"") VALUES (9722, 972, 'Alarmes 9722', 1);
                      DELETE FROM BancosEmpresa WHERE Empresa = 9722;
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, ""DígitoGeral"", ""Agência"", ""DígitoAgência"", Conta, ""DígitoConta"", ""TipoCobrança"")
                        VALUES (9722, 9721, '237', '2', '1234', '5', '12345', '6', '9');
                      INSERT OR REPLACE INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Letra, ""DataEmissão"", Vencimento, VencimentoOriginal,
                                                            ValorDuplicata, Saldo, FormaPagamento, NossoNumero, BoletoCodigoBarras)
                        VALUES (97202, 97202, 97201, 9722, 97202, 'A', '2030-01-02 00:00:00.000', '2030-02-10 00:00:00.000', '2030-02-10 00:00:00.000',
                                90, 90, 9721, '00000972021', '23793381286000000500109000000050001234567890');
                      DELETE FROM OSs WHERE ""Planílha"" IN (97202, 97205);
                      INSERT INTO OSs (""Planílha"", Empresa, Cliente, PlaService) VALUES (97202, 9722, 97201, 97206), (97205, 9722, 97201, 97207);
                      DELETE FROM ""NotasFiscaisSaída"" WHERE ""Planílha"" IN (97203, 97204, 97206);
                      INSERT INTO ""NotasFiscaisSaída"" (""Planílha"", Empresa, ""NúmeroNota"", ""Série"", Status, ""NúmeroReciboLocação"") VALUES
                        (97206, 9722, 9720, 'A', 'A', 0), (97203, 9722, 9723, 'B', 'A', 97230), (97204, 9722, 9724, 'B', 'A', 97240);
                      DELETE FROM RPS WHERE CodEmpresa = 9722;
                      INSERT INTO RPS (CodEmpresa, NumeroRPS, SerieRPS, StatusRPS, NumeroNFSe) VALUES (9722, 9720, 'A', 'A', '97220');
                      DELETE FROM OSEntregas WHERE ""PlanílhaOS"" IN (97202, 97205);
                      INSERT INTO OSEntregas (""PlanílhaOS"", ""PlanílhaEntrega"") VALUES (97202, 97203), (97205, 97204);");
            // Company 9722's bank row uses FormaPagamento 9721, the same value its receivable has.
            // The note is 9723 with receipt 97230, not the OS's own service invoice 9720 or NFS-e
            // 97220. The expected title has a trailing space.
            boleto = await Chamar("Boleto", "ListaDadosBoleto", "00000972021", 97201, 237);
            Assert.Equal("9723|97230|Rec Loc ", $"{boleto["numeroNota"]}|{boleto["codNFE"]}|{boleto["tituloNFSe"]}");

            // The stored link '/boleto/97201' comes back behind the host, followed by the literal
            // '&nunca_atualizar_boleto=1' suffix.
            Assert.Equal("https://contaderecebimento.com.br/boleto/97201&nunca_atualizar_boleto=1",
                         (string)await Chamar("Boleto", "RetornaLinkBoletoAsync", "00000972011", 97201, 237));

            // Unit 972 masks the payer's CPF/CNPJ on its slips; a customer without one still has the slip read.
            Api.Sql(@"INSERT OR REPLACE INTO Unidades (CodUnidade, BoletosMascararCPFCNPJ) VALUES (972, 1);
                      UPDATE Clientes SET CGCCPF = '' WHERE CodCliente = 97201;");
            // Masking is turned on for unit 972 and the customer's CGCCPF is emptied. The read
            // still succeeds and sacCPFCNPJ comes back as an empty string.
            Assert.Equal("", (string)(await Chamar("Boleto", "ListaDadosBoleto", "00000972011", 97201, 237))["sacCPFCNPJ"]);
        }

        [Fact]
        public async Task AnOverdueInsideSlipIsReissuedAtPJBankAndStoredOnItsReceivable()
        {
            // Customer 97411's receivable 97411 (balance 200) on company 9741's PJBank account (bank 900: 2% fine, 0.1% a day),
            // due ten days ago.
            string venceu = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd 00:00:00.000");
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade, ""RazãoSocial"") VALUES (9741, 974, 'Alarmes 9741');
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF, ""CEPCobrança"") VALUES (97411, 'Cliente 97411', 974, 9741, '123.456.789-09', '95700-123');
                       DELETE FROM BancosEmpresa WHERE Empresa = 9741;
                       INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, ""DígitoGeral"", Multa, Mora, Credencial, Chave)
                         VALUES (9741, 9741, '900', '0', 2, 0.1, 'cred-9741', 'chave-9741');
                       INSERT OR REPLACE INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Letra, ""DataEmissão"", Vencimento, VencimentoOriginal,
                                                             ValorDuplicata, Saldo, FormaPagamento, NossoNumero, LinkBoleto, EventosDuplicata)
                         VALUES (97411, 97411, 97411, 9741, 97411, 'A', '{venceu}', '{venceu}', '{venceu}', 200, 200, 9741, '97411', '/boletos/97411.pdf', NULL);");

            // The slip from ListaDadosBoleto goes straight into RetornaDadosDoBoletoBanco, which
            // adds the charges for the late payment.
            var boleto = await Chamar("Boleto", "RetornaDadosDoBoletoBanco", await Chamar("Boleto", "ListaDadosBoleto", "97411", 97411, 900));
            decimal juros = (decimal)boleto["vValorJurosBoleto"];
            // A 2% fine on 200 is exactly 4. The assertion only needs something above that, which
            // the 0.1% daily interest on ten overdue days (0.2 a day) supplies.
            Assert.True(juros > 4, boleto.ToString());

            // AtualizaInboleto gets the receivable's CodInterno and the charged slip. Its reply
            // carries success, nossoNumero, linkBoleto and linhaDigitavel.
            var novo = await Chamar("Boleto", "AtualizaInboleto", 97411, boleto);
            Assert.True((bool)novo["success"], novo.ToString());
            string numero = (string)novo["nossoNumero"];
            // The reply must match what was written to the receivable. printf formats JurosBoleto
            // with two decimals so it can be compared with juros formatted as 0.00.
            Assert.Equal($"{novo["linkBoleto"]}|{numero}|{novo["linhaDigitavel"]}|{juros:0.00}",
                         Api.Sql("SELECT LinkBoleto, NossoNumero, BoletoLinhaDigitavel, printf('%.2f', JurosBoleto) FROM ContasReceber WHERE CodInterno = 97411"));
            Assert.StartsWith("/boletos/", (string)novo["linkBoleto"]);
            // The digitable line ends in the slip's value in cents, padded to ten digits; for
            // example, a bolValor of 200 gives 0000020000.
            Assert.EndsWith(((decimal)boleto["bolValor"] * 100).ToString("0").PadLeft(10, '0'), (string)novo["linhaDigitavel"]);
            Assert.Contains($"Boleto Inside atualizado pelo portal do cliente: Vencimento - {(DateTime)boleto["bolDataVencimento"]:dd/MM/yyyy}",
                            Api.Sql("SELECT EventosDuplicata FROM ContasReceber WHERE CodInterno = 97411"));
            // The event appended to EventosDuplicata ends with the new nosso número and the
            // receivable's Número.
            Assert.EndsWith($" - Nosso Número {numero} - Pedido Número 97411", Api.Sql("SELECT EventosDuplicata FROM ContasReceber WHERE CodInterno = 97411"));

            // The new slip is served at its link.
            Assert.StartsWith("%PDF", await Api.Http.GetStringAsync("http://127.0.0.1:8089/contaderecebimento" + novo["linkBoleto"]));
            // PJBank had the payer's billing CEP, in digits.
            var pedido = JToken.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/pjbank"))["boletos"].Last(b => (string)b["nossonumero"] == numero);
            // The seeded CEP 95700-123 reached PJBank without its hyphen.
            Assert.Equal("95700123", (string)pedido["cep_cliente"]);

            // Asked for again, the slip's link (stored without the host) comes back with it.
            Assert.Equal("https://contaderecebimento.com.br" + novo["linkBoleto"], (string)await Chamar("Boleto", "GerarBoletoBancarioComDados", numero, 97411, 900));
        }

        [Fact]
        public async Task CustomersBillingListsComeFromTheirContractsAndReceivables()
        {
            // Company 9731: Ana is billed monthly but had nothing billed in March 2025 and her contract isn't printed; Bruno
            // has a printed and signed contract and no first billing yet; Carla was billed in March and has an unprinted
            // addendum of values; Davi's billing is stopped.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9731, 973);
                      INSERT OR REPLACE INTO TiposFaturamento (CodTipoFaturamento, TipoFaturamento) VALUES (9731, 'Mensal 9731');
                      DELETE FROM Clientes WHERE Empresa = 9731;
                      INSERT INTO Clientes (CodCliente, Nome, Empresa, FaturaLote, ValorNF, DiaVencimento, PrimeiroFaturamento, TipoFaturamento, DataCadastro) VALUES
                        (97301, 'Ana 9731', 9731, 1, 150, 10, '2024-01-10 00:00:00.000', 9731, '2023-12-01 00:00:00.000'),
                        (97302, 'Bruno 9731', 9731, 1, 220, 0, NULL, 9731, '2025-02-01 00:00:00.000'),
                        (97303, 'Carla 9731', 9731, 1, 310, 5, '2024-02-05 00:00:00.000', 9731, '2024-01-20 00:00:00.000'),
                        (97304, 'Davi 9731', 9731, 1, 90, 10, '2024-01-10 00:00:00.000', 9731, '2023-12-01 00:00:00.000');
                      DELETE FROM ContasReceber WHERE Empresa = 9731;
                      INSERT INTO ContasReceber (Empresa, Cliente, ""DataEmissão"", VencimentoOriginal, ValorDuplicata, Saldo, ""Operação"") VALUES
                        (9731, 97303, '2025-03-01 00:00:00.000', '2025-03-05 00:00:00.000', 310, 0, 'Faturamento');
                      DELETE FROM ClientesContratos WHERE CodCliente BETWEEN 97301 AND 97304;
                      INSERT INTO ClientesContratos (CodCliente, ""Impressão"", Assinatura, DiaVcto, Liberado) VALUES
                        (97301, NULL, NULL, 10, 1), (97302, '2025-02-10 00:00:00.000', '2025-02-12 00:00:00.000', 15, 1);
                      DELETE FROM ClientesAditivos WHERE CodCliente BETWEEN 97301 AND 97304;
                      INSERT INTO ClientesAditivos (CodCliente, TipoAditivo, DataAditivo, Impresso, Cancelado) VALUES (97303, 'V', '2025-03-10 00:00:00.000', 0, 0);
                      DELETE FROM ""FaturamentoDesativação"" WHERE Cliente BETWEEN 97301 AND 97304;
                      INSERT INTO ""FaturamentoDesativação"" (Cliente, Motivo) VALUES (97304, 'I');");
            var empresas = new[] { new { codEmpresa = 9731, selected = true } };

            // Only Ana is expected for March 2025. Carla has a Faturamento receivable issued on
            // 2025-03-01 and Davi has a FaturamentoDesativação row. tipoFaturamento joins the
            // type's code and name with " - ".
            var semFaturamento = Assert.Single(await Chamar("ClientesSemFaturamento", "listaClientes", empresas, "2025-03-01", "2025-03-31"));
            Assert.Equal(97301, (int)semFaturamento["codCliente"]);
            Assert.Equal("9731 - Mensal 9731", (string)semFaturamento["tipoFaturamento"]);

            // The cast keeps empresas as the single argument instead of letting it be spread as
            // the params array.
            var iniciar = Assert.Single(await Chamar("ClientesIniciarFaturamento", "listaClientes", (object)empresas));
            Assert.Equal(97302, (int)iniciar["codCliente"]);
            // contratoAssinado is the contract's Assinatura date, 2025-02-12, not its Impressão
            // date.
            Assert.Equal(new DateTime(2025, 2, 12), (DateTime)iniciar["contratoAssinado"]);

            // The comparison is by sequence, so order matters: Ana first, with her unprinted
            // contract (Impressão NULL), then Carla with her unprinted value addendum (Impresso
            // 0).
            var semContrato = await Chamar("ClientesSemContrato", "listaClientes", empresas, true);
            Assert.Equal(new[] { "Ana 9731|Contrato de Prestação de Serviço", "Carla 9731|Aditivo Alteração de Valores Mensais" },
                         semContrato.Select(c => (string)c["cliente"] + "|" + (string)c["modeloContrato"]));
        }

        [Fact]
        public async Task TheAverageSalesTermTruncatesAsAnIntAverageDoes()
        {
            // Company 9741: three receivables issued ten days ago, due 10, 10 and 9 days after: 29 / 3 days, 9 as an int.
            string dia(int d) => DateTime.Today.AddDays(d).ToString("yyyy-MM-dd HH:mm:ss.fff");
            // All receivables of company 9741 are deleted first, including the one the PJBank test
            // seeds. That test re-inserts its own row with INSERT OR REPLACE, so either run order
            // works.
            Api.Sql($@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9741, 974);
                       DELETE FROM ContasReceber WHERE Empresa = 9741;
                       INSERT INTO ContasReceber (Empresa, ""DataEmissão"", VencimentoOriginal, ValorDuplicata, Saldo) VALUES
                         (9741, '{dia(-10)}', '{dia(0)}', 10, 10), (9741, '{dia(-10)}', '{dia(0)}', 10, 10), (9741, '{dia(-10)}', '{dia(-1)}', 10, 10);");

            var disponibilidades = await Chamar("DisponibilidadesFinanceiras", "listaContasCaixa", new[] { new { codEmpresa = 9741, unidade = 974, selected = true } }, DateTime.Today);

            // Rounding 29 / 3 = 9.67 would give 10. The expected 9 only passes when the average
            // truncates.
            Assert.Equal(9, (int)disponibilidades["prazoVenda"]);
        }

        [Fact]
        public async Task WithNoUnitSelectedTheCashAccountsAreTheSharedOnes()
        {
            // Account 9751 is shared by every unit (Unidade 0), account 9752 belongs to unit 975, which the client left unselected.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9751, 975);
                      INSERT OR REPLACE INTO ContasCaixa (CodCaixa, Descreve, Unidade) VALUES (9751, 'Caixa 9751', 0), (9752, 'Banco 9752', 975);");

            // The company goes in with selected false. Account 9751 (Unidade 0) must be listed,
            // while unit 975's own account 9752 must not.
            var contas = (await Chamar("DisponibilidadesFinanceiras", "listaContasCaixa", new[] { new { codEmpresa = 9751, unidade = 975, selected = false } }, DateTime.Today))["listaContas"];

            Assert.Contains(contas, c => (int)c["codCaixa"] == 9751);
            Assert.DoesNotContain(contas, c => (int)c["codCaixa"] == 9752);
        }
    }
}
