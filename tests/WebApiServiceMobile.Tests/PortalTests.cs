/*
 * Integration tests for the customer portal side of the web API. Each test seeds rows straight
 * into the database with Api.Sql, calls the running service over HTTP with either a portal token
 * for one customer or the service token, then checks three things: the HTTP answer, the rows the
 * call left behind, and what the stub services on port 8089 received. The static helpers at the
 * top build the shared fixtures: a unit with its company and portal settings, a customer, a bank
 * account and a receivable. Callers build them in that order because a receivable names its
 * customer, company and payment form. Generated PDFs are fetched back over HTTP and unpacked by
 * Pdf so assertions can look for shown strings. Tests seed distinct codes and read the shared stub
 * outboxes by recipient or phone, so one test's rows and messages don't satisfy another's checks.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The customer portal: its admin settings, what the portal shows the customer, receivables and
    /// their documents, card payments, OSs, SAC, notifications, files, leads, insurance, tracking, surveys and LGPD.
    /// The portal's sign-in stays behind the licence check (SignInTests): its actions are called with the token that
    /// /token would issue (Api.Token(customer code, "Portal")); the admin's actions with a "Service" token.
    /// Keys 5000-5999.</summary>
    public class PortalTests
    {
        /// <summary>
        /// Built once, when the class is first used, and shared by every admin-side call below.
        /// Routes kept for the service role accept it. A portal token on such a route gets a 401,
        /// as the DefaultCompany test shows when it posts the settings list with Portal(5600).
        /// </summary>
        static readonly string Servico = Api.Token("admin", "Service");
        /// <summary>
        /// Each call builds a token for the customer code passed in. A route that compares that
        /// code with the customer in its query refuses a mismatch: the card lookup for customer
        /// 5650 answers 401 when made with Portal(5651).
        /// </summary>
        static string Portal(int cliente) => Api.Token(cliente.ToString(), "Portal");

        // The passwords and link codes as the product stores them (Funcoes.CriptografaSenha: each character + 23; past
        // 'h' it goes through the ANSI code page, so keep these to digits, capitals and symbols).
        static string Cripto(string texto) => new string(texto.Select(c => (char)(c + 23)).ToArray());

        // What an outside-service stand-in received (GET :8089/_stubs/outbox/<service>).
        static async Task<JArray> Outbox(string servico) =>
            JArray.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/outbox/" + servico));

        /// <summary>
        /// Scans the SMTP stub's outbox and keeps the last message whose "para" field contains the
        /// address, so a later message to the same recipient wins over an earlier one. Contains
        /// rather than equality lets a recipient list that includes the address match. It returns
        /// null when nothing matches, which is what the no-sender and declined-card tests assert.
        /// </summary>
        static async Task<JToken> UltimoEmailPara(string destinatario) =>
            (await Outbox("smtp")).LastOrDefault(m => ((string)m["para"]).Contains(destinatario));

        // A unit with its portal settings as the admin saves them (ConfiguracoesPortal: sender e-mail and name).
        static void UnidadeComPortal(int unidade)
        {
            // The unit, its company and its portal row all take the same code, so a caller passes
            // one number and later reuses it as unit, company and often payment form. The
            // company's CGC '11.222.333/0001-81' is what the registration check splits into
            // "11222333", "0001" and "81". The cadastro, sac and portal addresses are the ones the
            // profile, SAC and sender checks look up. ComPor_OSEmpresaPadrao starts empty, so OS
            // tests set it themselves.
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES ({unidade}, 'Unidade {unidade}');
                       INSERT INTO Empresas (CodEmpresa, Unidade, ""RazãoSocial"", Fantasia, CGC) VALUES ({unidade}, {unidade}, 'Segurança {unidade} Ltda', 'Segurança {unidade}', '11.222.333/0001-81');
                       INSERT INTO ConfiguracoesPortal (Uni_Codigo, ConPor_Email, ConPor_Nome, ComPor_OSEmpresaPadrao, ConPor_EmailAlteracaoCadastro, ConPor_EmailSac)
                       VALUES ({unidade}, 'portal{unidade}@exemplo.com.br', 'Portal {unidade}', '', 'cadastro{unidade}@exemplo.com.br', 'sac{unidade}@exemplo.com.br');");
        }

        /// <summary>
        /// The password defaults to "0123". extraColunas must begin with a comma and list the same
        /// columns, in the same order, as extraValores, because both are pasted straight into the
        /// column list and the value list of one INSERT.
        /// </summary>
        static void Cliente(int cliente, int unidade, string senha = "0123", string extraColunas = "", string extraValores = "")
        {
            // SenhaOnline is stored through Cripto. For "0123", each character moves up 23 code
            // points: '0' 48→71 'G', '1'→'H', '2'→'I', '3'→'J', giving "GHIJ", and the password
            // tests compare the column with that. Every customer built here gets the CPF
            // '123.456.789-09' and the same phone, so tests that look a customer up by document
            // first update CGCCPF.
            Api.Sql($@"INSERT INTO Clientes (CodCliente, Nome, Fantasia, Unidade, Empresa, CGCCPF, Email, SenhaOnline, Celular{extraColunas})
                       VALUES ({cliente}, 'Cliente {cliente}', 'Fantasia {cliente}', {unidade}, {unidade}, '123.456.789-09', 'cliente{cliente}@exemplo.com.br', '{Cripto(senha)}', '41999990000'{extraValores});");
        }

        // A document the program wrote under its web root, fetched as the portal fetches it: it must be a PDF; returns
        // the text of its (deflated) content streams, where each shown string stands as "(text)Tj".
        static async Task<string> Pdf(string caminho)
        {
            // The path is relative, so it resolves against Api.Http's base address. The file is
            // read as the web server serves it, not from the run directory on disk.
            var bytes = await Api.Http.GetByteArrayAsync(caminho);
            // The first four bytes must be the PDF header. An error page or an empty file then
            // fails here with a clear mismatch, instead of failing later in a Contains on garbled
            // text.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // Latin-1 maps every byte to exactly one char and back. The compressed stream bytes
            // therefore survive being turned into a string for the regex and back into bytes for
            // decompression. A multi-byte encoding such as UTF-8 would change bytes above 127.
            var latin1 = System.Text.Encoding.Latin1;
            string bruto = latin1.GetString(bytes), texto = "";
            // The pattern is lazy and uses Singleline, so "." crosses line ends and each match
            // stops at the first endstream after its own stream keyword. The optional \r accepts
            // both CRLF and LF around the data.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(bruto, "stream\r?\n(.*?)\r?\nendstream", System.Text.RegularExpressions.RegexOptions.Singleline))
            {
                // A stream that isn't zlib data, such as an uncompressed stream or an image in
                // another filter, throws InvalidDataException and is skipped. Only deflated
                // content streams add text.
                try
                {
                    // ZLibStream expects the two-byte zlib header that deflated PDF streams carry.
                    // The input bytes are rebuilt from the Latin-1 string exactly as they were
                    // read.
                    using var z = new System.IO.Compression.ZLibStream(new MemoryStream(latin1.GetBytes(m.Groups[1].Value)), System.IO.Compression.CompressionMode.Decompress);
                    using var r = new StreamReader(z, latin1);
                    // A newline separates the text of consecutive streams, so a string shown at
                    // the end of one stream can't run into the start of the next and create a
                    // false match.
                    texto += r.ReadToEnd() + "\n";
                }
                catch (InvalidDataException) { }
            }
            // When no stream decompresses, the result is empty and every Contains check on it
            // fails.
            return texto;
        }

        // A receivable of the customer with its slip registered at the bank (barcode and digitable line as the bank gave them).
        static void Duplicata(int codigo, int cliente, int empresa, int formaPagamento, string nossoNumero, decimal saldo, string vencimento, string extraColunas = "", string extraValores = "")
        {
            // Every receivable seeded here carries the same barcode and digitable line, whatever
            // its nossoNumero. When a printed slip shows that line, the stored value was printed
            // as is. Vencimento and VencimentoOriginal both take the due date, and saldo fills
            // both ValorDuplicata and Saldo, so a saldo of 0 gives a receivable the lists treat as
            // paid.
            Api.Sql($@"INSERT INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Letra, ""DataEmissão"", Vencimento, VencimentoOriginal, ValorDuplicata, Saldo, Debito,
                                                  FormaPagamento, NossoNumero, BoletoCodigoBarras, BoletoLinhaDigitavel{extraColunas})
                       VALUES ({codigo}, {codigo}, {cliente}, {empresa}, {codigo}, 'A', '2030-01-02 00:00:00.000', '{vencimento} 00:00:00.000', '{vencimento} 00:00:00.000', {saldo}, {saldo}, 0,
                               {formaPagamento}, '{nossoNumero}', '23793381286000000500109000000050001234567890', '23790.90006 00000.050001 12345.678902 3 38128600000150'{extraValores});");
        }

        // A Bradesco (237) account of the company for its slips.
        static void ContaBradesco(int empresa, int formaPagamento)
        {
            // The payment form and the company's bank row share the formaPagamento code that
            // Duplicata later stores on the receivable. DígitoGeral '2' prints beside the bank
            // code as "237-2". Multa 2 and Mora 1 feed the overdue values: the IVR fine test sets
            // Mora to 0 so only the fine remains.
            Api.Sql($@"INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES ({formaPagamento}, 'Boleto Bradesco', '237');
                       INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, ""DígitoGeral"", ""Agência"", ""DígitoAgência"", Conta, ""DígitoConta"", ""TipoCobrança"", Pagavel, Aceite, Multa, Mora, Tarifa)
                       VALUES ({empresa}, {formaPagamento}, '237', '2', '1234', '5', '0012345', '6', '09', 'Pagável em qualquer banco', 'N', 2, 1, 0);");
        }

        // ------------------------------------------------------------------ portal admin configuration

        [Fact]
        public async Task AdminSavesTheUnitsPortalSettingsPhoneAndCss()
        {
            // A bare unit and one company inside it, with no ConfiguracoesPortal row. The first
            // read therefore returns the default object with code 0, and the PUT creates the row.
            Api.Sql(@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES (5020, 'Unidade 5020');
                      INSERT INTO Empresas (CodEmpresa, Unidade) VALUES (5021, 5020);");
            // Sent back as it came (JToken.Parse: Api.Json adds each name's other-case twin, which the program would read too).
            var config = JToken.Parse((await Api.Get("api/portal/configs?codUnidade=5020", Servico)).Body);
            Assert.Equal(0, (int)config["conPorCodigo"]);     // no portal row yet

            // The object read from the GET is edited in place and sent back whole. Every field the
            // service returned, including ones this test never sets, goes back in the PUT.
            config["servidorSmtp"] = "127.0.0.1";
            config["email"] = "portal5020@exemplo.com.br";
            config["nome"] = "Portal 5020";
            // The password is sent in clear. The checks below show it comes back in clear from the
            // GET but sits in the column shifted by Cripto.
            config["senha"] = "SEGREDO1";
            config["empresaPadraoOS"] = true;
            // Company 5021 belongs to unit 5020, the case the validation accepts. The next test
            // sends a company of another unit and then an empty one.
            config["osEmpresaPadrao"] = "5021";
            // Only os and boleto are sent. sac comes back False, so a flag left out of the object
            // is saved as off.
            config["liberacoesPortal"] = JObject.FromObject(new { os = true, boleto = true });
            var (status, body) = await Api.Send(HttpMethod.Put, "api/portal/config", config.ToString(), Servico);
            Assert.Equal(200, status);

            // Read through Api.Json this time, because this object only feeds assertions and is
            // not sent back.
            config = Api.Json((await Api.Get("api/portal/configs?codUnidade=5020", Servico)).Body);
            // A positive code shows the PUT inserted a row in place of the default zero the first
            // read returned.
            Assert.True((int)config["conPorCodigo"] > 0);
            Assert.Equal("portal5020@exemplo.com.br", (string)config["email"]);
            Assert.Equal("SEGREDO1", (string)config["senha"]);     // stored encrypted, read back in clear
            Assert.Equal("5021", (string)config["osEmpresaPadrao"]);
            // The three flags are joined into one string, so a single assertion shows both the two
            // flags that were sent and the one left out.
            Assert.Equal("True|True|False", $"{config["liberacoesPortal"]["os"]}|{config["liberacoesPortal"]["boleto"]}|{config["liberacoesPortal"]["sac"]}");
            // The raw column equals "SEGREDO1" shifted by 23 per character, so the clear text is
            // not what the table holds.
            Assert.Equal(Cripto("SEGREDO1"), Api.Sql("SELECT ConPor_Senha FROM ConfiguracoesPortal WHERE Uni_Codigo = 5020;"));

            // A useful phone of the unit, and the portal's CSS variables (config.css of the portal, shipped into the web root).
            Assert.Equal("true", (await Api.Send(HttpMethod.Post, "api/Portal?descricao=Central%205020&telefone=4130305020&unidade=5020&excluir=false", null, Servico)).Body);
            // The CSS file sits in the run directory's web root and is read from disk, right after
            // the POST below rewrites it.
            string css = Path.Combine(Api.RunDir, "www/PortalService/css/config.css");
            // The POST rewrites config.css from the posted values; mainColor ends up as the
            // --MAIN-COLOR variable checked next.
            Assert.Equal("true", (await Api.Post("api/Portal?reset=false", new { mainColor = "#102030", menuColor = "#405060", heigthLogo = "42" }, Servico)).Body);
            Assert.Contains("--MAIN-COLOR: #102030;", File.ReadAllText(css));

            // With no query, GET api/Portal returns the combined admin view: the CSS values, the
            // useful phones and the portal configs of the units.
            var portal = Api.Json((await Api.Get("api/Portal", Servico)).Body);
            Assert.Equal("#102030", (string)portal["objCss"]["mainColor"]);
            Assert.Equal("42", (string)portal["objCss"]["heigthLogo"]);
            // The phone saved above shows up with its unit code as a string.
            Assert.Contains(portal["telefonesUteis"], t => (string)t["telefone"] == "4130305020" && (string)t["unidade"] == "5020");
            Assert.Contains(portal["configs"], c => (int)c["uniCodigo"] == 5020 && (string)c["email"] == "portal5020@exemplo.com.br");
        }

        /// <summary>
        /// Two PUTs are refused with 403: one names a company of another unit, the other sends an
        /// empty company while empresaPadraoOS is still true. Neither leaves a ConfiguracoesPortal
        /// row behind.
        /// </summary>
        [Fact]
        public async Task DefaultCompanyForOssMustBelongToTheUnit()
        {
            // Company 5602 sits in unit 5601, and unit 5600 has no company at all, so no value of
            // osEmpresaPadrao can pass for 5600.
            Api.Sql(@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES (5600, 'Unidade 5600'), (5601, 'Unidade 5601');
                      INSERT INTO Empresas (CodEmpresa, Unidade) VALUES (5602, 5601);");
            var config = JToken.Parse((await Api.Get("api/portal/configs?codUnidade=5600", Servico)).Body);
            config["empresaPadraoOS"] = true;
            config["osEmpresaPadrao"] = "5602";     // a company of another unit
            var (status, body) = await Api.Send(HttpMethod.Put, "api/portal/config", config.ToString(), Servico);
            Assert.Equal(403, status);
            // The error body is a JSON string, so Api.Json yields a value that casts straight to
            // the message.
            Assert.Equal("A empresa informada não existe na unidade 5600", (string)Api.Json(body));

            // Clearing the company while the default-company switch stays on reaches the second
            // rule instead of the unit check.
            config["osEmpresaPadrao"] = "";
            (status, body) = await Api.Send(HttpMethod.Put, "api/portal/config", config.ToString(), Servico);
            Assert.Equal(403, status);
            Assert.Equal("É necessário que seja informada uma empresa válida para padrão de abertura de OSs", (string)Api.Json(body));
            // Count 0 shows that both refused PUTs wrote nothing.
            Assert.Equal("0", Api.Sql("SELECT COUNT(1) FROM ConfiguracoesPortal WHERE Uni_Codigo = 5600;"));

            // The admin's settings are the Service role's: a portal customer can't save them through the list route.
            Assert.Equal(401, (await Api.Post("api/Portal", new[] { config }, Portal(5600))).Status);
        }

        // ------------------------------------------------------------------ public theme, units, social links

        [Fact]
        public async Task ThemeAndSocialLinksOfTheUnitThePortalIsServedFrom()
        {
            // Scheme, host and port of the service under test. The unit's EndereçoExternoIntegra
            // is set to this, so the public reads below, which send no unit code, answer for 5040.
            string endereco = new Uri(Api.BaseUrl).GetLeftPart(UriPartial.Authority);
            // A unit whose external address is the test host, plus a portal row with an empty
            // default OS company.
            Api.Sql($@"INSERT INTO Unidades (CodUnidade, Unidade, ""EndereçoExternoIntegra"") VALUES (5040, 'Unidade 5040', '{endereco}');
                       INSERT INTO ConfiguracoesPortal (Uni_Codigo, ComPor_OSEmpresaPadrao) VALUES (5040, '');");
            // The external address is cleared in finally, whether the test passes or not, so unit
            // 5040 stops answering for this host once the test ends.
            try
            {
                // The admin (or the customer) saves the theme; the public portal reads it by the address it is served from.
                var (status, body) = await Api.Post("api/portal/tema", new { codigoUnidade = 5040, mainColor = "#112233", menuColor = "#445566" }, Servico);
                // The theme is saved with the service token and read back with no token at all,
                // since the tema route is public.
                Assert.Equal(200, status);
                var tema = Api.Json((await Api.Get("api/portal/tema")).Body);
                Assert.Equal(5040, (int)tema["codigoUnidade"]);
                Assert.Equal("#112233", (string)tema["mainColor"]);
                // The reply names the source of the theme; here it is the database row saved by
                // the POST above.
                Assert.Equal("bancodados", (string)tema["fonte"]);

                // Links are saved per unit with the service token. The public read without
                // codUnidade still answers with 5040, the unit matching the host.
                Assert.Equal(200, (await Api.Post("api/Portal/LinksRedesSociais", new { codUnidade = 5040, instagram = "https://instagram.com/u5040", phone = "4130305040" }, Servico)).Status);
                // No token and no unit code: this read relies only on the address the request
                // reaches.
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
                // Only the external address is undone. The unit and portal rows stay, on codes no
                // other test uses.
                Api.Sql(@"UPDATE Unidades SET ""EndereçoExternoIntegra"" = NULL WHERE CodUnidade = 5040;");
            }
        }

        // ------------------------------------------------------------------ access logs

        [Fact]
        public async Task AccessesOfAPeriodAndPerCustomer()
        {
            // Two customers of unit 5060 and three logins: two in March 2031 for 5060, one in
            // April for 5061.
            Api.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Unidade) VALUES (5060, 'Ana Acessos 5060', 5060), (5061, 'Bruno Acessos 5061', 5060);
                      INSERT INTO LogAcessoPortal (Cliente, DataLogin) VALUES (5060, '2031-03-10 10:00:00.000'), (5060, '2031-03-12 09:00:00.000'),
                                                                             (5061, '2031-04-01 09:00:00.000');");
            // The 1st to the 31st of March picks only the two March logins, and both belong to
            // 5060.
            var periodo = Api.Json((await Api.Get("api/Portal?dataIni=2031-03-01&dataFim=2031-03-31", Servico)).Body);
            Assert.Equal(new[] { 5060, 5060 }, periodo.Select(a => (int)a["codigo"]));
            // The first row is the 12 March login, later than the 10 March one, so the list comes
            // newest first.
            Assert.Equal(new DateTime(2031, 3, 12, 9, 0, 0), (DateTime)periodo[0]["dataHora"]);

            // The name filter "Ana Acessos" matches only 5060. Its single row carries a counter of
            // logins, here 2.
            var porCliente = Api.Json((await Api.Get("api/Portal?filtro=Ana%20Acessos", Servico)).Body);
            var ana = Assert.Single(porCliente);
            Assert.Equal(2, (int)ana["contador"]);

            // An inverted or unreadable period is a bad request.
            Assert.Equal(400, (await Api.Get("api/Portal?dataIni=2031-03-31&dataFim=2031-03-01", Servico)).Status);
            // "ontem" is not a date, so the period can't be read and the request gets 400.
            Assert.Equal(400, (await Api.Get("api/Portal?dataIni=ontem&dataFim=2031-03-01", Servico)).Status);
        }

        // ------------------------------------------------------------------ e-mail configuration test

        [Fact]
        public async Task TestMessageGoesFromTheConfiguredSender()
        {
            // The portal's test message is sent from the address in the body. The trailing space
            // in nome is part of the input, and copia is false.
            var (status, body) = await Api.Post("api/portal/testaemail", new { email = "remetente5080@exemplo.com.br", nome = "Portal 5080 ", copia = false }, Servico);
            Assert.Equal("true", body);
            // The message is found by recipient: the sender itself receives the test.
            var msg = await UltimoEmailPara("remetente5080@exemplo.com.br");
            Assert.Equal("remetente5080@exemplo.com.br", (string)msg["de"]);
            Assert.Equal("Teste de Envio de Email - Portal do Cliente", (string)msg["assunto"]);

            // The back office's test: from the user's own address.
            Api.Sql(@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Email, ""Funcionário"") VALUES (5080, 'atendente5080', 'atendente5080@exemplo.com.br', 5080);");
            // The back-office route answers the JSON string "sucesso". The sender is the Email of
            // the Senhas row whose IDUsuário is codUsuario 5080.
            Assert.Equal("\"sucesso\"", (await Api.Get("api/TestaEmail?codUsuario=5080&destinatario=destino5080@exemplo.com.br", Servico)).Body);
            Assert.Equal("atendente5080@exemplo.com.br", (string)(await UltimoEmailPara("destino5080@exemplo.com.br"))["de"]);
        }

        /// <summary>
        /// An empty sender stops both test routes. The portal route answers false, the back-office
        /// route answers 400, and nothing reaches the SMTP stub.
        /// </summary>
        [Fact]
        public async Task NoSenderAddressNoMessage()
        {
            Assert.Equal("false", (await Api.Post("api/portal/testaemail", new { email = "", nome = "Portal 5610", copia = false }, Servico)).Body);

            // A back-office user whose Email is empty, to reach the invalid-sender branch of
            // api/TestaEmail.
            Api.Sql(@"INSERT INTO Senhas (""IDUsuário"", ""Usuário"", Email, ""Funcionário"") VALUES (5611, 'semmail5611', '', 5611);");
            var (status, body) = await Api.Get("api/TestaEmail?codUsuario=5611&destinatario=destino5611@exemplo.com.br", Servico);
            Assert.Equal(400, status);
            Assert.Contains("Remetente de e-mail inválido", body);
            // Null means no message in the SMTP outbox names this recipient.
            Assert.Null(await UltimoEmailPara("destino5611@exemplo.com.br"));
        }

        // ------------------------------------------------------------------ profile, easy access, data-change request

        [Fact]
        public async Task CustomerUpdatesTheProfileAndTheUnitIsNotified()
        {
            // Unit and customer share code 5100, so cadastro5100@ is the unit's data-change
            // address and portal5100@ the sender the notice comes from.
            UnidadeComPortal(5100);
            Cliente(5100, 5100);
            // One address object serves all three address groups posted below: general, billing
            // and invoice.
            var endereco = new { endereco = "Rua das Flores", numero = "100", bairro = "Centro", cidade = "Curitiba", estado = "PR", cep = "80010-000", complemento = "", email = "nota5100@exemplo.com.br" };
            // The body's codCliente is 5100, the same customer the portal token was issued for.
            var (status, body) = await Api.Post("api/portal/AtualizaCliente", new
            {
                codCliente = 5100, nomeCliente = "Cliente 5100", unidade = 5100, textoEmail = "Endereço novo: Rua das Flores, 100",
                email = "novo5100@exemplo.com.br", rg = "1234567", dataEmissaoRg = "2010-05-04", orgaoEmissor = "SSP", estadoNaturalidade = "PR",
                naturalidade = "Curitiba", pai = "", mae = "", genero = "F", celular = "41988887777", telefone1 = "", telefone2 = "",
                nascimento = "1985-02-03T00:00:00", representante = new { dataNascimento = "1960-11-04T00:00:00" },
                enderecoGeral = endereco, enderecoCobranca = endereco, enderecoNota = endereco,
                contatos = new[] { new { nome = "Carlos", telefone = "4133334444", email = "carlos5100@exemplo.com.br", codProspect = 0 } }
            }, Portal(5100));
            Assert.Equal("true", body);
            // Endereço and NumCasa come from enderecoGeral. Email and Celular come from the
            // top-level fields of the body.
            Assert.Equal("Rua das Flores|100|novo5100@exemplo.com.br|41988887777", Api.Sql(@"SELECT ""Endereço"", NumCasa, Email, Celular FROM Clientes WHERE CodCliente = 5100;"));
            // The birth dates go as SqlDateTime: 3 February stays 3 February (not 2 March).
            Assert.Equal("1985-02-03|1960-11-04", Api.Sql("SELECT date(Nascimento), date(RepresentanteDataNascimento) FROM Clientes WHERE CodCliente = 5100;"));
            // The contact sent with codProspect 0 is stored as a new ProspectsContatos row tied to
            // customer 5100.
            Assert.Equal("Carlos|carlos5100@exemplo.com.br", Api.Sql("SELECT Nome, Email FROM ProspectsContatos WHERE CodCliente = 5100;"));
            var msg = await UltimoEmailPara("cadastro5100@exemplo.com.br");
            // The subject pads the customer code to six digits, 5100 → "005100", and adds the name
            // and the portal tag.
            Assert.Equal("Realizada alteração de cadastro 005100-Cliente 5100 (PORTAL DO CLIENTE)", (string)msg["assunto"]);
            Assert.Equal("portal5100@exemplo.com.br", (string)msg["de"]);

            // A change the customer only asks for goes by e-mail to the same address.
            Assert.Equal("true", (await Api.Post("api/Clientes?cliente=5100&unidade=5100&nome=Cliente%205100", "Quero mudar o vencimento", Portal(5100))).Body);
            // The free text posted as the body comes back as the e-mail message. Trim removes
            // surrounding whitespace before the comparison.
            Assert.Equal("Quero mudar o vencimento", ((string)(await UltimoEmailPara("cadastro5100@exemplo.com.br"))["mensagem"]).Trim());

            // Easy access: the customers whose e-mail (or CPF) and password match.
            Cliente(5101, 5100, senha: "9999");
            // Both customers now share one e-mail but keep different passwords, "0123" and "9999".
            Api.Sql("UPDATE Clientes SET Email = 'familia5100@exemplo.com.br' WHERE CodCliente IN (5100, 5101);");
            // No token, because easy access is itself a sign-in. Only the customer whose stored
            // password matches "0123" comes back, so 5101 with "9999" is left out.
            var clientes = Api.Json((await Api.Post("api/portal/AcessoFacilitado", new { usuario = "familia5100@exemplo.com.br", senha = "0123" })).Body);
            Assert.Equal(5100, (int)Assert.Single(clientes)["codCliente"]);
        }

        [Fact]
        public async Task TheFullProfileStaysBehindThePortalLicence()
        {
            // The unit's module mask doesn't enable the portal and the licence stand-in refuses: the profile isn't served.
            UnidadeComPortal(5620);
            Cliente(5620, 5620);
            // buscar-cliente serves the full profile. With the licence refusing the unit, the call
            // fails before any customer data is returned.
            var (status, body) = await Api.Post("api/portal/buscar-cliente", new { codigoCliente = 5620 }, Portal(5620));
            // The refusal comes as a 500 carrying the licence message, not as a 403.
            Assert.Equal(500, status);
            Assert.Contains("O Portal do Cliente não está liberado para esta unidade", body);
        }

        // ------------------------------------------------------------------ password change

        [Fact]
        public async Task CustomerChangesTheDefaultPasswordThenItsPassword()
        {
            UnidadeComPortal(5120);
            Cliente(5120, 5120, senha: "0123");
            // senhaPadrao=true marks this as the change of the default password. "%40" is the URL
            // form of "@", so the new password is "Nova@123".
            var (status, body) = await Api.Send(HttpMethod.Post, "api/alteraSenhaPadrao?cliente=5120&novaSenha=Nova%40123&senhaPadrao=true", null, Portal(5120));
            Assert.Equal("true", body);
            // The flag AlteroSenhaPadrao turns to 1 along with the new password.
            Assert.Equal("1", Api.Sql("SELECT AlteroSenhaPadrao FROM Clientes WHERE CodCliente = 5120;"));
            // The stored value is no longer the shifted default "GHIJ".
            Assert.NotEqual(Cripto("0123"), Api.Sql("SELECT SenhaOnline FROM Clientes WHERE CodCliente = 5120;"));

            // The change of a known password checks the current one (as stored by the change above).
            Assert.Equal("true", (await Api.Send(HttpMethod.Post, "api/Clientes?cliente=5120&senhaAtual=Nova%40123&novaSenha=OUTRA%40456", null, Portal(5120))).Body);
            // The stored value equals Cripto of "OUTRA@456", so the change route stores passwords
            // with the same shift as the fixtures.
            Assert.Equal(Cripto("OUTRA@456"), Api.Sql("SELECT SenhaOnline FROM Clientes WHERE CodCliente = 5120;"));
        }

        /// <summary>
        /// Five passwords, each breaking one strength rule, are all refused with 400. Then a change
        /// with a wrong current password answers false, and the stored password stays the shifted
        /// "0123" throughout.
        /// </summary>
        [Fact]
        public async Task WeakOrWrongPasswordsChangeNothing()
        {
            UnidadeComPortal(5630);
            Cliente(5630, 5630, senha: "0123");
            // After URL decoding, "%40" becomes "@", so the five candidates are "Ab1@",
            // "abcdef1@", "ABCDEF1@", "Abcdefg@" and "Abcdef12".
            foreach (var fraca in new[] { "Ab1%40", "abcdef1%40", "ABCDEF1%40", "Abcdefg%40", "Abcdef12" })     // short; no capital; no small; no digit; no symbol
            {
                // Every attempt goes through the default-password route, so strength is checked
                // before anything is saved.
                var (status, body) = await Api.Send(HttpMethod.Post, $"api/alteraSenhaPadrao?cliente=5630&novaSenha={fraca}&senhaPadrao=true", null, Portal(5630));
                Assert.Equal(400, status);
                // The body is a JSON string, so it starts with the quote before "Senha Fraca!".
                Assert.StartsWith("\"Senha Fraca!", body);
            }
            // The current password "errada" doesn't match the stored one, so the change answers
            // false.
            Assert.Equal("false", (await Api.Send(HttpMethod.Post, "api/Clientes?cliente=5630&senhaAtual=errada&novaSenha=Outra%40456", null, Portal(5630))).Body);
            Assert.Equal(Cripto("0123"), Api.Sql("SELECT SenhaOnline FROM Clientes WHERE CodCliente = 5630;"));
        }

        [Fact]
        public async Task TheRemotingLookupGivesThePortalPasswordAsTheCustomerSignsInWithIt()
        {
            // Clientes.ConsultarCliente through the gateway: the portal's sign-in compares the password with its case.
            UnidadeComPortal(5690);
            // The password mixes capitals, small letters, a digit and a symbol. It is stored
            // shifted, and the lookup must return it decoded with its case intact.
            Cliente(5690, 5690, senha: "Abc@123");
            // No token. Gateway.aspx takes a service name, a method name and an argument array,
            // here just the customer code.
            var (status, body) = await Api.Post("Gateway.aspx", new { service = "Clientes", method = "ConsultarCliente", args = new object[] { 5690 } });
            // The body is passed as the assertion message, so a failing call shows the service's
            // error text.
            Assert.True(status == 200, body);
            // The lookup returns the clear password, "Abc@123", not the shifted text stored in the
            // column.
            Assert.Equal("Abc@123", (string)Api.Json(body)["senhaOnline"]);
        }

        // ------------------------------------------------------------------ contacts, permissions, contract data

        [Fact]
        public async Task ContractServicesAndWhatAPortalContactMaySee()
        {
            UnidadeComPortal(5140);
            // The monthly value ValorME is 200, the equipment loan ValorComodato is 30 and the due
            // day is 10. These feed the split of the monthly value checked below.
            Cliente(5140, 5140, extraColunas: ", Modalidade, DiaVencimento, ValorME, ValorComodato, PrimeiroFaturamento", extraValores: ", 'M', 10, 200, 30, '2030-01-05 00:00:00.000'");
            // One contract ending in 2032 and one extra service of value 50. That 50 is subtracted
            // from 200 along with the loan.
            Api.Sql(@"INSERT INTO ClientesContratos (CodCliente, NumContrato, ""TérminoContrato"") VALUES (5140, 'CT-5140', '2032-01-05 00:00:00.000');
                      INSERT INTO ""ServiçosAdicionais"" (CodInterno, ""Descrição"") VALUES (5140, 'Ronda noturna');
                      INSERT INTO ""ClientesServiçosAdicionais"" (CodCliente, ""CodServiço"", Quantidade, ""ValorServiço"", DataCadastro) VALUES (5140, 5140, 1, 50, '2030-01-05 00:00:00.000');");
            // dados-contrato gathers the contract number, due day and contracted services of the
            // customer.
            var contrato = Api.Json((await Api.Get("api/portal/dados-contrato?codigoCliente=5140", Portal(5140))).Body);
            Assert.Equal("CT-5140", (string)contrato["numContrato"]);
            Assert.Equal(10, (int)contrato["diaVencimento"]);
            // The monthly value splits into monitoring (200 - 50 - 30), the loan of equipment and the extra service.
            Assert.Equal(new[] { "MONITORAMENTO:120", "COMODATO:30", "Ronda noturna:50" },
                contrato["servicosContratados"].Select(s => $"{s["cliSerContDescricao"]}:{(decimal)s["cliSerContValor"]:0}"));

            // A portal contact (own e-mail and password) of this customer, who may see the finances and the SAC only.
            Api.Sql($@"INSERT INTO PortalContatos (CodInterno, NomeContato, ContatoCPF, Email, SenhaPortal, Celular) VALUES (5140, 'Carla', '12345678909', 'carla5140@exemplo.com.br', '{Cripto("CARLA@51")}', '41999990000');
                       INSERT INTO PortalContatosLiberacao (CodContato, CodCliente, LiberaFinanceiro, LiberaSAC) VALUES (5140, 5140, 1, 1);");
            // The contact signs in with e-mail and clear password. "CARLA%4051" decodes to
            // "CARLA@51", which matches the shifted SenhaPortal.
            var contatos = Api.Json((await Api.Get("api/portal/contatos?email=carla5140@exemplo.com.br&senha=CARLA%4051", Portal(5140))).Body);
            // This route answers with PascalCase keys, unlike the camelCase of most other routes
            // here.
            Assert.True((bool)contatos["Contato"]);
            Assert.Equal(5140, (int)Assert.Single(contatos["ClientesContato"])["CodContato"]);
            // A wrong password gives Contato false rather than an error status.
            Assert.False((bool)Api.Json((await Api.Get("api/portal/contatos?email=carla5140@exemplo.com.br&senha=errada", Portal(5140))).Body)["Contato"]);
            // The customers the contact is linked to: only 5140, from the PortalContatosLiberacao
            // row.
            Assert.Equal(5140, (int)Assert.Single(Api.Json((await Api.Get("api/portal/contatos/clientes?codContato=5140", Portal(5140))).Body))["CodCliente"]);

            // Permissions come from the link row: financeiro and SAC were set to 1, and card was
            // not set.
            var permissoes = Api.Json((await Api.Get("api/portal/contatos/permissoes?codContato=5140&codCliente=5140", Portal(5140))).Body);
            Assert.True((bool)permissoes["LiberaFinanceiro"]);
            Assert.True((bool)permissoes["LiberaSAC"]);
            Assert.False((bool)permissoes["LiberaCartao"]);
            // For a customer the contact isn't linked to, nothing is allowed.
            permissoes = Api.Json((await Api.Get("api/portal/contatos/permissoes?codContato=5140&codCliente=5141", Portal(5140))).Body);
            // With no link between contact 5140 and customer 5141, every property of the returned
            // object is false.
            Assert.All(permissoes.Children<JProperty>(), p => Assert.False((bool)p.Value));
        }

        // ------------------------------------------------------------------ receivables: slips, PIX

        [Fact]
        public async Task TheCustomersSlipsAndThePixOfAnInsideSlip()
        {
            UnidadeComPortal(5160);
            Cliente(5160, 5160);
            ContaBradesco(5160, 5160);
            // A second payment form on bank code '900' with a credential and key. The PIX route
            // accepts this bank and refuses the 237 one.
            Api.Sql(@"INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (5161, 'Boleto Inside', '900');
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, Credencial, Chave) VALUES (5160, 5161, '900', 'cred-5160', 'chave-5160');");
            // Three receivables: an open slip on the 237 account, an open slip on the '900' form
            // carrying IDUnicoPJ 'pj-5161', and a paid one with saldo 0.
            Duplicata(5160, 5160, 5160, 5160, "00000005160", 150m, "2030-02-10");
            Duplicata(5161, 5160, 5160, 5161, "5161", 99.9m, "2030-03-10", ", IDUnicoPJ", ", 'pj-5161'");
            Duplicata(5162, 5160, 5160, 5160, "00000005162", 0m, "2030-01-10");      // paid

            // "em aberto" lists the receivables with a balance, in ascending code order: 5160,
            // then 5161.
            var abertas = Api.Json((await Api.Get("api/lista-boletos?codigoCliente=5160&situacao=em%20aberto", Portal(5160))).Body);
            Assert.Equal(new[] { 5160, 5161 }, abertas.Select(d => (int)d["codInterno"]));
            Assert.Equal("23790.90006 00000.050001 12345.678902 3 38128600000150", (string)abertas[0]["linhaDigitavel"]);
            // The bank code comes back as the number 237.
            Assert.Equal(237, (int)abertas[0]["codBanco"]);
            Assert.Equal("em Aberto", (string)abertas[0]["situacao"]);
            // "Pagas" lists only the receivable with saldo 0.
            Assert.Equal(new[] { 5162 }, Api.Json((await Api.Get("api/lista-boletos?codigoCliente=5160&situacao=Pagas", Portal(5160))).Body).Select(d => (int)d["codInterno"]));
            // The situation "vencidas" is answered with 403 by this route.
            Assert.Equal(403, (await Api.Get("api/lista-boletos?codigoCliente=5160&situacao=vencidas", Portal(5160))).Status);

            // The PIX code of the Inside slip comes from its PJBank transaction.
            await Api.Http.PostAsync("http://127.0.0.1:8089/_stubs/estado/pjbank/boletos",
                new StringContent("{\"credencial\":\"cred-5160\",\"id_unico\":\"pj-5161\",\"pix\":\"00020101021226PIX5161\"}"));
            // The payment stub is seeded with a pix code under credential cred-5160 and id
            // pj-5161. The route finds the code through the slip's payment form and its IDUnicoPJ.
            Assert.Equal("00020101021226PIX5161", (string)Api.Json((await Api.Get("api/boleto/pix?codInternoDuplicata=5161", Portal(5160))).Body));
            // A slip of another bank has no PIX here.
            var (status, body) = await Api.Get("api/boleto/pix?codInternoDuplicata=5160", Portal(5160));
            Assert.Equal(403, status);
            Assert.Equal("Banco não homologado para geração do pix", (string)Api.Json(body));
        }

        // ------------------------------------------------------------------ slip PDF (bank layout)

        [Fact]
        public async Task TheSlipIsPrintedInTheBanksLayoutAndLoggedOnTheReceivable()
        {
            UnidadeComPortal(5180);
            Cliente(5180, 5180);
            ContaBradesco(5180, 5180);
            Duplicata(5180, 5180, 5180, 5180, "00000005180", 150m, "2030-02-10");

            for (int vez = 0; vez < 2; vez++)     // printed again: the same file is written over
            {
                // The slip route takes no token. It answers the file name, which depends only on
                // nossoNumero, so the second pass writes the same file.
                var (status, body) = await Api.Get("api/Boletos?nossoNumero=00000005180&codigoCliente=5180&codBanco=237");
                Assert.Equal(200, status);
                Assert.Equal("Boleto00000005180.pdf", (string)Api.Json(body));
            }
            // The PDF is read after the second print, so its content is what the last write left.
            string pdf = await Pdf("TempRelatorios/Boleto00000005180.pdf");
            Assert.Contains("(237-2)Tj", pdf);
            Assert.Contains("(23790.90006 00000.050001 12345.678902 3 38128600000150)Tj", pdf);
            Assert.Contains("(09/0000000518-0)Tj", pdf);     // Bradesco's "carteira/nosso número-dígito"
            // The due date prints in dd/MM/yyyy.
            Assert.Contains("(10/02/2030)Tj", pdf);
            // The print is logged in the receivable's EventosDuplicata, with the value in
            // Brazilian format: 150 → "150,00".
            Assert.Contains("Boleto impresso pelo Portal - Valor: R$ 150,00", Api.Sql("SELECT EventosDuplicata FROM ContasReceber WHERE CodInterno = 5180;"));

            // An overdue slip of the company's Mittu account is registered again at the bank before it is printed (the
            // customer has no discount percentage set), with the company's CNPJ in its three parts, the value in cents, the
            // customer as a person (CPF 123.456.789-09) and the customer's billing CEP (kept without a dash) in its two parts.
            Api.Sql(@"INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (5181, 'Boleto Mittu', '237');
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, ""DígitoGeral"", ""Agência"", ""DígitoAgência"", Conta, ""DígitoConta"", ""TipoCobrança"", Multa, Mora, Tarifa,
                                                 UsaMittu, ""MittuEndereço"", MittuUser, MittuPass, MittuID, MittuSecret)
                      VALUES (5180, 5181, '237', '2', '1234', '5', '0012345', '6', '09', 2, 1, 0, 1, 'http://127.0.0.1:8089/mittu', 'usuario5180', 'senha5180', 'id5180', 'segredo5180');
                      UPDATE Clientes SET ""CEPCobrança"" = '95700123' WHERE CodCliente = 5180;");
            // The due date 2025-01-10 is already past, which is what sends this receivable to
            // registration. Its value of 120 goes out in cents: 120 × 100 = "12000".
            Duplicata(5181, 5180, 5180, 5181, "00000005181", 120m, "2025-01-10");
            var resposta = await Api.Get("api/Boletos?nossoNumero=00000005181&codigoCliente=5180&codBanco=237");
            // The body is the assertion message, so a failed registration shows the service's
            // answer.
            Assert.True(resposta.Status == 200, resposta.Body);
            // The registration stub keeps titles keyed by nossoNumero; this reads the one just
            // sent.
            var titulo = JToken.Parse(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/mittu"))["titulos"]["00000005181"];
            // Eight zeros: no discount is sent, since the customer has none.
            Assert.Equal("00000000", (string)titulo["percentualDesconto1"]);
            // The CGC '11.222.333/0001-81' split into root, branch and control digits: "11222333",
            // "0001", "81".
            Assert.Equal("11222333|0001|81", $"{titulo["nuCPFCNPJ"]}|{titulo["filialCPFCNPJ"]}|{titulo["ctrlCPFCNPJ"]}");
            Assert.Equal("12000", (string)titulo["vlNominalTitulo"]);
            // 1 marks the payer as a person, whose document 123.456.789-09 has 11 digits.
            Assert.Equal(1, (int)titulo["cdIndCpfcnpjPagador"]);
            // The billing CEP '95700123' splits into its first five digits and its last three:
            // "95700" and "123".
            Assert.Equal("95700|123", $"{titulo["cepPagador"]}|{titulo["complementoCepPagador"]}");

            // The bank refuses the registration of a customer without a CPF/CNPJ: the receivable keeps its due date
            // and is not archived.
            Cliente(5182, 5180);
            // An empty CGCCPF makes the registration stub refuse. The CEP here keeps its dash,
            // unlike the one above.
            Api.Sql(@"UPDATE Clientes SET CGCCPF = '', ""CEPCobrança"" = '95700-123' WHERE CodCliente = 5182;");
            // The receivable of customer 5182 is still under company 5180 and the UsaMittu payment
            // form 5181.
            Duplicata(5182, 5182, 5180, 5181, "00000005182", 80m, "2025-01-10");
            resposta = await Api.Get("api/Boletos?nossoNumero=00000005182&codigoCliente=5182&codBanco=237");
            // Any status but 200: the print fails when the registration is refused.
            Assert.NotEqual(200, resposta.Status);
            // Due date unchanged, and no copy in ContasReceberEliminadas: a refused registration
            // leaves the receivable as it was.
            Assert.Equal("2025-01-10 00:00:00.000|0", Api.Sql(@"SELECT Vencimento || '|' || (SELECT COUNT(*) FROM ContasReceberEliminadas WHERE CodInternoOriginal = 5182) FROM ContasReceber WHERE CodInterno = 5182"));
        }

        [Fact]
        public async Task TheIvrEmailsTheCustomersUpcomingSlipsAsPdf()
        {
            UnidadeComPortal(5190);
            Cliente(5190, 5190);
            // The IVR finds customers by document digits: '519.051.905-19' is sent below as
            // "51905190519".
            Api.Sql("UPDATE Clientes SET CGCCPF = '519.051.905-19', Email = 'ura5190@exemplo.com.br' WHERE CodCliente = 5190;");
            ContaBradesco(5190, 5190);
            Duplicata(5190, 5190, 5190, 5190, "00000005190", 70m, DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"));     // due within a month
            Duplicata(5191, 5190, 5190, 5190, "00000005191", 70m, DateTime.Today.AddDays(60).ToString("yyyy-MM-dd"));     // later: not sent

            // The IVR's e-mail sender is UraIntegracao.config, shipped beside Web.config: the SMTP stand-in.
            Assert.True((bool)Api.Json((await Api.Get("api/URA?documento=51905190519")).Body)["avencer"]);
            // No token. statusBoleto 2 asks for the upcoming slips, the avencer case checked
            // above, and the reply lists the history rows written.
            var (status, body) = await Api.Post("api/URA", new { documento = "51905190519", statusBoleto = 2, telefone = "41999995190" });
            // A single history row: one customer, one call.
            var historico = Assert.Single(Api.Json(body));
            Assert.Equal("S", (string)historico["status"]);
            // UraHistorico keeps status S, the address mailed and the option chosen, 2.
            Assert.Equal("S|ura5190@exemplo.com.br|2", Api.Sql("SELECT Status, Email, Opcao FROM UraHistorico WHERE Cliente = 5190;"));
            // The IVR mail goes through the SMTP stub like the portal's own messages.
            var msg = await UltimoEmailPara("ura5190@exemplo.com.br");
            Assert.Equal("Boletos Integração URA", (string)msg["assunto"]);
            // Only the slip due in 10 days is attached. The one due in 60 days falls outside the
            // month.
            Assert.Equal(new[] { "Boleto00000005190.pdf" }, msg["anexos"].Select(a => (string)a));
            // The attached file is also left in TempRelatorios, and it carries the stored
            // digitable line.
            Assert.Contains("(23790.90006 00000.050001 12345.678902 3 38128600000150)Tj", await Pdf("TempRelatorios/Boleto00000005190.pdf"));
        }

        [Fact]
        public async Task TheIvrEmailsAnOverdueSlipWithItsFine()
        {
            UnidadeComPortal(5170);
            Cliente(5170, 5170);
            Api.Sql("UPDATE Clientes SET CGCCPF = '517.051.705-17', Email = 'ura5170@exemplo.com.br' WHERE CodCliente = 5170;");
            ContaBradesco(5170, 5170);
            Api.Sql("UPDATE BancosEmpresa SET Mora = 0 WHERE Empresa = 5170;");      // the 2% fine only, whatever the days overdue
            Duplicata(5170, 5170, 5170, 5170, "00000005170", 100m, "2025-01-10");

            // statusBoleto 1 with one overdue receivable: the slip is sent with its updated value.
            var (status, body) = await Api.Post("api/URA", new { documento = "51705170517", statusBoleto = 1, telefone = "41999995170" });
            Assert.True(status == 200, body);
            Assert.Equal("S", (string)Assert.Single(Api.Json(body))["status"]);
            Assert.Equal(new[] { "Boleto00000005170.pdf" }, (await UltimoEmailPara("ura5170@exemplo.com.br"))["anexos"].Select(a => (string)a));
            // ContaBradesco's Multa of 2 on a value of 100, with Mora set to 0: 100 + 2 =
            // "102,00".
            Assert.Contains("(102,00)Tj", await Pdf("TempRelatorios/Boleto00000005170.pdf"));
        }

        // ------------------------------------------------------------------ partner slip query/download (hash header)

        static async Task<(int Status, JToken Body)> ComHash(string caminho, string hash)
        {
            // A plain GET carrying a custom "hash" header instead of a bearer token.
            var req = new HttpRequestMessage(HttpMethod.Get, caminho);
            req.Headers.Add("hash", hash);
            var res = await Api.Http.SendAsync(req);
            // The body is parsed whatever the status, so refusals can have their message checked.
            return ((int)res.StatusCode, Api.Json(await res.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task APartnerWithTheCompanysHashListsAndDownloadsSlips()
        {
            UnidadeComPortal(5200);
            // The company's secret, which the partner must send as the hash header.
            Api.Sql("UPDATE Empresas SET ChaveBearerSecreJalralix = 'hash-5200' WHERE CodEmpresa = 5200;");
            Cliente(5200, 5200);
            ContaBradesco(5200, 5200);
            Duplicata(5200, 5200, 5200, 5200, "00000005200", 80m, "2030-02-10");
            Duplicata(5201, 5200, 5200, 5200, "00000005201", 80m, "2030-06-10");     // out of the period

            // The due-date window of January to March 2030 keeps the February receivable and drops
            // the June one.
            var (status, body) = await ComHash("api/ConsultarBoletos?codCliente=5200&dataInicioVencimento=2030-01-01&dataFinalVencimento=2030-03-31", "hash-5200");
            Assert.Equal(200, status);
            // Partner answers wrap their result in "data" and use PascalCase fields.
            var boleto = Assert.Single(body["data"]);
            Assert.Equal("00000005200", (string)boleto["NossoNumero"]);
            Assert.Equal("23790.90006 00000.050001 12345.678902 3 38128600000150", (string)boleto["LinhaDigitavel"]);

            (status, body) = await ComHash("api/consultarBoletos/download?nossoNumero=00000005200&codCliente=5200&codBanco=237", "hash-5200");
            // The download answers the file name, also under data, and the PDF is then fetched
            // from TempRelatorios.
            Assert.Equal("Boleto00000005200.pdf", (string)body["data"]);
            Assert.Contains("(23790.90006 00000.050001 12345.678902 3 38128600000150)Tj", await Pdf("TempRelatorios/Boleto00000005200.pdf"));

            // Without the company's hash: refused.
            (status, body) = await ComHash("api/ConsultarBoletos?codCliente=5200&dataInicioVencimento=2030-01-01&dataFinalVencimento=2030-03-31", "outro");
            // A wrong hash gives 400, and the message is again under data.
            Assert.Equal(400, status);
            Assert.Equal("O hash informado é inválido.", (string)body["data"]);
            // A blank hash of one space is refused as well.
            Assert.Equal(400, (await ComHash("api/consultarBoletos/download?nossoNumero=00000005200&codCliente=5200&codBanco=237", " ")).Status);
        }

        // ------------------------------------------------------------------ chatbot 2nd-copy slip (Syvania)

        [Fact]
        public async Task TheChatbotSendsTheSlipsDataAndItsPdfOnWhatsapp()
        {
            UnidadeComPortal(5220);
            // The unit's chat API points at the stub, with key, version 3 and a return channel.
            // The company gives the send channel and the agent.
            Api.Sql(@"UPDATE Unidades SET SyvaniaApi = 'http://127.0.0.1:8089/syvania/', SyvaniaApiKey = 'chave-5220', SyvaniaVersion = 3,
                             SyvaniaChannelReturn = 'retorno-5220', SyvaniaEnviaTemplate = 0 WHERE CodUnidade = 5220;
                      UPDATE Empresas SET SyvaniaChannel = 'canal-5220', SyvaniaAgent = 'agente-5220' WHERE CodEmpresa = 5220;");
            Cliente(5220, 5220);
            // The customer's document, which the chatbot routes look up.
            Api.Sql("UPDATE Clientes SET CGCCPF = '522.052.205-20' WHERE CodCliente = 5220;");
            ContaBradesco(5220, 5220);
            Duplicata(5220, 5220, 5220, 5220, "00000005220", 150m, "2030-02-10");

            // No token. The phone carries the country code 55. The document goes formatted here,
            // and as bare digits in the PDF call below.
            var (status, body) = await Api.Get("api/v1/syvania/boleto/segundavia?telefone=5541952205220&documento=522.052.205-20&data=2030-12-31");
            Assert.True((bool)Api.Json(body)["Success"]);
            // Messages to this number, in the order sent.
            var enviadas = (await Outbox("whatsapp-syvania")).Where(m => (string)m["campos"]["number"] == "5541952205220").ToList();
            // The second-to-last message names the slip's nossoNumero. The last one is the stored
            // digitable line with its dots and spaces removed, sent on the company's channel.
            Assert.Contains("00000005220", (string)enviadas[^2]["campos"]["message"]);
            Assert.Equal("23790900060000005000112345678902338128600000150", (string)enviadas[^1]["campos"]["message"]);
            Assert.Equal("canal-5220", (string)enviadas[^1]["campos"]["channel_key"]);

            (status, body) = await Api.Get("api/v1/syvania/boleto/segundavia/pdf?telefone=5541952205220&documento=52205220520&data=2030-12-31");
            // The PDF route answers a Message rather than the slip data.
            Assert.Equal("Arquivo enviado com sucesso", (string)Api.Json(body)["Message"]);
            // The PDF goes through the media route as a single attachment named after nossoNumero.
            var pdf = (await Outbox("whatsapp-syvania")).Last(m => (string)m["campos"]["number"] == "5541952205220");
            Assert.Equal("api/v1/message/media", (string)pdf["rota"]);
            Assert.Equal("Boleto00000005220.pdf", (string)pdf["campos"]["filename"]);
            Assert.Single(pdf["anexos"]);
        }

        [Fact]
        public async Task NoOpenSlipTellsTheCustomerOnTheReturnChannel()
        {
            UnidadeComPortal(5640);
            Api.Sql(@"UPDATE Unidades SET SyvaniaApi = 'http://127.0.0.1:8089/syvania/', SyvaniaApiKey = 'chave-5640', SyvaniaVersion = 3,
                             SyvaniaChannelReturn = 'retorno-5640', SyvaniaEnviaTemplate = 0 WHERE CodUnidade = 5640;");
            Cliente(5640, 5640);
            Api.Sql("UPDATE Clientes SET CGCCPF = '564.056.405-64' WHERE CodCliente = 5640;");
            ContaBradesco(5640, 5640);
            Duplicata(5640, 5640, 5640, 5640, "00000005640", 150m, "2030-02-10", ", Protesto", ", 1");     // under protest: not offered
            // Both receivables are left out, one under protest and one paid, so the customer has
            // nothing open.
            Duplicata(5641, 5640, 5640, 5640, "00000005641", 0m, "2030-02-10");                             // paid

            // The answer isn't read. What matters is the chat message sent to the number.
            await Api.Get("api/v1/syvania/boleto/segundavia?telefone=5541956405640&documento=56405640564&data=2030-12-31");
            var msg = (await Outbox("whatsapp-syvania")).Last(m => (string)m["campos"]["number"] == "5541956405640");
            // The message repeats the document as bare digits.
            Assert.Equal("Não foram encontrados boletos para o Cpf/Cnpj 56405640564", (string)msg["campos"]["message"]);
            // Company 5640 has no SyvaniaChannel set, and the message goes on the unit's return
            // channel.
            Assert.Equal("retorno-5640", (string)msg["campos"]["channel_key"]);

            // A phone number without the country code is refused before anything is looked up.
            var (status, body) = await Api.Get("api/v1/syvania/boleto/segundavia?telefone=41956405640&documento=56405640564&data=2030-12-31");
            // A phone without 55 gives Success false.
            Assert.False((bool)Api.Json(body)["Success"]);
        }

        // ------------------------------------------------------------------ WhatsApp-bot 2nd-copy invoice (RalteZo)

        [Fact]
        public async Task TheBotGetsTheIssuedNfseOfTheCustomersDocumentOrPhone()
        {
            // Two companies of unit 5240 with their channel keys, and one customer with an issued
            // invoice in each. Each invoice has an RPS carrying its NFS-e number and link, and a
            // lot marked 'NFS-e Gerada'.
            Api.Sql(@"INSERT INTO Empresas (CodEmpresa, Unidade, ChaveConSecreJalralix) VALUES (5240, 5240, 'canal-5240'), (5241, 5240, 'canal-5241');
                      INSERT INTO Clientes (CodCliente, Nome, Unidade, Empresa, CGCCPF, Celular) VALUES (5240, 'Cliente 5240', 5240, 5240, '524.052.405-24', '(41) 95240-5240');
                      INSERT INTO ""NotasFiscaisSaída"" (""Planílha"", Empresa, Cliente, ""NúmeroNota"", ""Série"", Status, ""DataEmissão"", ValorNF) VALUES
                        (5240, 5240, 5240, 7240, 'A', 'A', '2030-03-05 10:00:00.000', 250), (5241, 5241, 5240, 7241, 'A', 'A', '2030-03-06 10:00:00.000', 99);
                      INSERT INTO RPS (CodEmpresa, NumeroRPS, SerieRPS, StatusRPS, NumeroNFSe, NumeroLote, DataEmissaoNFSe, CodigoVerificacao, URLNFSe) VALUES
                        (5240, 7240, 'A', 'A', '2030000240', 9240, '2030-03-05 11:00:00.000', 'ABC240', 'https://nfse.exemplo/2030000240'),
                        (5241, 7241, 'A', 'A', '2030000241', 9241, '2030-03-06 11:00:00.000', 'ABC241', 'https://nfse.exemplo/2030000241');
                      INSERT INTO EnviosLoteRPS (CodEmpresa, NumeroLote, Status) VALUES (5240, 9240, 'NFS-e Gerada'), (5241, 9241, 'NFS-e Gerada');");
            // canal selects company 5240. tipoNota=1 lists NFS-e; with tipoNota=0 the same query
            // gives 404 below.
            string rota = "api/v1/raltezo/notafiscal/segundavia?canal=canal-5240&dataInicial=2030-03-01&dataFinal=2030-03-31&tipoNota=1";

            // Searched by document digits with an empty phone: '524.052.405-24' matches
            // "52405240524".
            var notas = Api.Json((await Api.Get(rota + "&telefone=&documento=52405240524")).Body)["NotasFiscais"];
            var nota = Assert.Single(notas);     // only the channel's company
            Assert.Equal("2030000240", (string)nota["NumeroNFSe"]);
            Assert.Equal("https://nfse.exemplo/2030000240", (string)nota["Link"]);

            // By the WhatsApp number (with the country code), also telling whose it is.
            var porTelefone = Api.Json((await Api.Get(rota + "&telefone=5541952405240&documento=52405240524&notaSegura=true")).Body);
            // notaSegura=true also returns whose number it is. The stored Celular '(41)
            // 95240-5240' matches 5541952405240.
            Assert.Equal(5240, (int)porTelefone["NotaFiscalSegura"]["CodCliente"]);
            Assert.Equal("2030000240", (string)Assert.Single(porTelefone["NotasFiscais"])["NumeroNFSe"]);

            // The same customer and period with tipoNota=0 finds nothing: 404.
            Assert.Equal(404, (await Api.Get(rota.Replace("tipoNota=1", "tipoNota=0") + "&telefone=&documento=52405240524")).Status);
        }

        // ------------------------------------------------------------------ invoices list, DANFE

        [Fact]
        public async Task TheCustomersNfeAndItsDanfe()
        {
            UnidadeComPortal(5260);
            Cliente(5260, 5260);
            // A processed NF-e: the note plus its authorization protocol nProt. The emitter name
            // and the product are what the DANFE checks look for.
            string xml = @"<nfeProc xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""4.00""><NFe><infNFe Id=""NFe41300511222333000181550010000072601000072601"" versao=""4.00"">" +
                "<ide><natOp>VENDA DE MERCADORIA</natOp><serie>1</serie><nNF>7260</nNF><dhEmi>2030-05-10T10:00:00-03:00</dhEmi><tpNF>1</tpNF></ide>" +
                "<emit><CNPJ>11222333000181</CNPJ><xNome>SEGURANCA 5260 LTDA</xNome><enderEmit><xLgr>RUA A</xLgr><nro>10</nro><xBairro>CENTRO</xBairro><xMun>CURITIBA</xMun><UF>PR</UF><CEP>80000000</CEP></enderEmit><IE>1234567890</IE></emit>" +
                "<dest><CPF>12345678909</CPF><xNome>CLIENTE 5260</xNome><enderDest><xLgr>RUA B</xLgr><nro>20</nro><xBairro>BATEL</xBairro><xMun>CURITIBA</xMun><UF>PR</UF><CEP>80420000</CEP></enderDest></dest>" +
                "<det nItem=\"1\"><prod><cProd>CAM01</cProd><xProd>CAMERA IP</xProd><NCM>85258929</NCM><CFOP>5102</CFOP><uCom>UN</uCom><qCom>2.0000</qCom><vUnCom>125.00</vUnCom><vProd>250.00</vProd></prod></det>" +
                "<total><ICMSTot><vProd>250.00</vProd><vNF>250.00</vNF></ICMSTot></total></infNFe></NFe>" +
                "<protNFe versao=\"4.00\"><infProt><nProt>141300000072600</nProt><dhRecbto>2030-05-10T10:05:00-03:00</dhRecbto></infProt></protNFe></nfeProc>";
            // Two rows sharing the XML: 7260 with status 'A' and 7261 with status 'C'.
            Api.Sql($@"INSERT INTO ""NotasFiscaisSaída"" (""Planílha"", Empresa, Cliente, ""NúmeroNota"", ""Série"", Status, ""DataEmissão"", ValorNota, ProcNFE) VALUES
                         (5260, 5260, 5260, 7260, '1', 'A', '2030-05-10 10:00:00.000', 250, '{xml}'),
                         (5261, 5260, 5260, 7261, '1', 'C', '2030-05-11 10:00:00.000', 90, '{xml}');");

            // Parsed with JToken.Parse, because the note object is sent back to gerar-danfe
            // unchanged apart from the fields set below.
            var notas = JToken.Parse((await Api.Get("api/NotasFiscais?cliCodigo=5260&dtInicial=2030-05-01&dtFinal=2030-05-31", Portal(5260))).Body);
            var nota = (JObject)Assert.Single(notas["arrNF"]);     // the cancelled one isn't listed
            Assert.Equal("7260", (string)nota["notaNumero"]);

            // The list gives notaNumero and notaSerie. The DANFE route reads nfNumeroNota and
            // nfSerieNota, so the values are copied across first.
            nota["nfNumeroNota"] = nota["notaNumero"];
            nota["nfSerieNota"] = nota["notaSerie"];
            // Posted with the customer code and the whole note object.
            var (status, body) = await Api.Post("api/portal/gerar-danfe", new { cliCodigo = 5260, notaFiscal = nota }, Portal(5260));
            string arquivo = (string)Api.Json(body);
            // The name is "Danfe", a 14-digit stamp, "NFe" followed by number 7260 and series 1,
            // and the customer code 5260.
            Assert.Matches(@"^Danfe\d{14}_NFe72601_User-5260\.pdf$", arquivo);
            // The file sits under TempRelatorios/Danfe/<customer>/.
            string pdf = await Pdf("TempRelatorios/Danfe/5260/" + arquivo);
            Assert.Contains("(DANFE)Tj", pdf);
            Assert.Contains("(SEGURANCA 5260 LTDA)Tj", pdf);
            Assert.Contains("(CAMERA IP)Tj", pdf);

            // An invoice without its authorization protocol has no DANFE.
            nota["notaProcNFE"] = "";
            (status, body) = await Api.Post("api/portal/gerar-danfe", new { cliCodigo = 5260, notaFiscal = nota }, Portal(5260));
            // A note whose ProcNFE is empty can't be printed: 403 with the column named in the
            // message.
            Assert.Equal(403, status);
            Assert.Equal("Nota fiscal não possui protocolo, campo NotasFiscaisSaída.ProcNfe", (string)Api.Json(body));
        }

        // An NFS-e of company u (unit u, customer u): invoice and RPS 7u (series 'A'), issued in the production lot.
        static void Nfse(int u)
        {
            // Unit, customer and company share code u. The invoice and RPS number is "7" followed
            // by u, so 5250 → 75250; the NFS-e number is "203000" + u → "2030005250"; and the lot
            // is "9" + u.
            UnidadeComPortal(u);
            Cliente(u, u);
            // ValorNF is 500. ISS of 25 on a base of 500 is 5%. PIS of 3.25 is 0.65% and is
            // withheld, so ValorNota is 500 − 3.25 = 496.75. DiretorioNotasPdf points at nfse<u>
            // in the run directory, where stored mirrors are looked for.
            Api.Sql($@"UPDATE Empresas SET ""InscriçãoMunicipal"" = '12345', ""Endereço"" = 'Rua A, 10', Bairro = 'Centro', ""Município"" = 'Curitiba', Uf = 'PR', CEP = '80000-000' WHERE CodEmpresa = {u};
                       INSERT INTO ""NotasFiscaisSaída"" (""Planílha"", Empresa, Cliente, ""NúmeroNota"", ""Série"", Status, ""DataEmissão"", ValorNF, ValorNota, NomeCliente, CGCCPF,
                           ""Endereço"", ""Número"", Bairro, Cidade, Estado, CEP, TextoNF1, TextoNF2, CodTipoServiço, BaseISS, ISS, VISS, PIS, VPIS, DPIS)
                       VALUES ({u}, {u}, {u}, 7{u}, 'A', 'A', '2030-05-10 00:00:00.000', 500, 496.75, 'CLIENTE {u}', '123.456.789-09',
                           'Rua B', '20', 'Batel', 'Curitiba', 'PR', '80420-000', 'Monitoramento de alarme', 'maio/2030', '11.02', 500, 5, 25, 0.65, 3.25, 1);
                       INSERT INTO RPS (CodEmpresa, NumeroRPS, SerieRPS, StatusRPS, NumeroNFSe, NumeroLote, DataEmissaoNFSe, CodigoVerificacao, RPSProducao, CodEnvioLoteRPS)
                       VALUES ({u}, 7{u}, 'A', 'A', '203000{u}', 9{u}, '2030-05-10 10:00:00.000', 'VER-{u}', 1, {u});
                       INSERT INTO EnviosLoteRPS (CodEmpresa, NumeroLote, Status, Protocolo, CodEnvioLoteRPS, LoteProducao) VALUES ({u}, 9{u}, 'NFS-e Gerada', 'PROT-{u}', {u}, 1);
                       INSERT INTO ParametrosNFSe (CodEmpresa, DiretorioNotasPdf) VALUES ({u}, '{Path.Combine(Api.RunDir, "nfse" + u)}');");
        }

        [Fact]
        public async Task TheNfseMirrorIsPrintedFromTheInvoicesData()
        {
            Nfse(5250);
            // With jalralix=true the mirror is printed from the invoice rows. The stored-file test
            // below passes false.
            var (status, body) = await Api.Get("api/EspelhoNotaFiscal?codEmpresa=5250&codUnidade=5250&numeroRPS=75250&serieRps=A&producao=true&jalralix=true", Portal(5250));
            // The name is Espelho_<company>_<RPS>_<series>.
            Assert.Equal("Espelho_5250_75250_A.pdf", (string)Api.Json(body));
            string pdf = await Pdf("TempRelatorios/EspelhoNFSe/Espelho_5250_75250_A.pdf");
            // NFS-e number, then RPS number and series.
            Assert.Contains("(2030005250 / 75250 - A)Tj", pdf);
            Assert.Contains("(10/05/2030 / VER-5250)Tj", pdf);
            // The company line joins the razão social, the CGC and the InscriçãoMunicipal set by
            // Nfse.
            Assert.Contains("(Segurança 5250 Ltda - CNPJ 11.222.333/0001-81 - IM 12345)Tj", pdf);
            // The customer's IM is empty, so only the start of the line is matched.
            Assert.Contains("(CLIENTE 5250 - CNPJ/CPF 123.456.789-09 - IM", pdf);
            // TextoNF1 and TextoNF2 joined by a space and printed in capitals.
            Assert.Contains("(MONITORAMENTO DE ALARME MAIO/2030)Tj", pdf);
            // Base 500, rate 5% and ISS 25, all in Brazilian format.
            Assert.Contains("(R$ 500,00 / 5,00% / R$ 25,00)Tj", pdf);
            Assert.Contains("(R$ 496,75)Tj", pdf);     // less the withheld PIS
        }

        [Fact]
        public async Task TheStoredNfseMirrorIsServed()
        {
            Nfse(5255);
            // The directory ParametrosNFSe names for company 5255.
            Directory.CreateDirectory(Path.Combine(Api.RunDir, "nfse5255"));
            // A minimal file starting with "%PDF"; the check below compares bytes, not text.
            byte[] guardado = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n% NFS-e 2030005255 CLIENTE 5255\n%%EOF\n");
            File.WriteAllBytes(Path.Combine(Api.RunDir, "nfse5255", "Espelho_5255_75255_A.pdf"), guardado);

            // With jalralix=false the stored file is used.
            var (status, body) = await Api.Get("api/EspelhoNotaFiscal?codEmpresa=5255&codUnidade=5255&numeroRPS=75255&serieRps=A&producao=true&jalralix=false", Portal(5255));
            Assert.Equal("Espelho_5255_75255_A.pdf", (string)Api.Json(body));
            // Byte-for-byte the same: the stored file is served as is from TempRelatorios.
            Assert.Equal(guardado, await Api.Http.GetByteArrayAsync("TempRelatorios/EspelhoNFSe/Espelho_5255_75255_A.pdf"));
        }

        // ------------------------------------------------------------------ rental receipt PDF

        [Fact]
        public async Task TheRentalReceiptOfTheCustomersListIsPrinted()
        {
            UnidadeComPortal(5280);
            // The company's address data for the receipt header, and an entity 181 row for the
            // unit with its text.
            Api.Sql(@"UPDATE Empresas SET ""Endereço"" = 'Rua A, 10', Bairro = 'Centro', ""Município"" = 'Curitiba', Uf = 'PR', CEP = '80000-000',
                             Telefone = '4133334444', ""InscriçãoEstadual"" = 'ISENTO' WHERE CodEmpresa = 5280;
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (181, '1', 'Documento sem valor fiscal', 5280);");
            Cliente(5280, 5280);
            // A series 'L' invoice with a Locação value of 345.67 and the receipt text, dated and
            // due in April 2030.
            Api.Sql(@"INSERT INTO ""NotasFiscaisSaída"" (CodInterno, ""Planílha"", Empresa, Cliente, ""NúmeroNota"", ""Série"", Status, ""DataEmissão"", VencimentoNota, ""Locação"",
                          ""TextoReciboLocação"", NomeCliente, CGCCPF, ""Inscrição"", ""Endereço"", ""Número"", Bairro, Cidade, Estado, CEP, Fone)
                      VALUES (5280, 5280, 5280, 5280, 8280, 'L', 'A', '2030-04-01 00:00:00.000', '2030-04-10 00:00:00.000', 345.67,
                          'Locação de equipamentos de segurança', 'Cliente 5280', '123.456.789-09', '', 'Rua B', '20', 'Batel', 'Curitiba', 'PR', '80420-000', '41999990000');");

            // Receipts come in arrRecibos, apart from the invoices in arrNF.
            var recibos = Api.Json((await Api.Get("api/NotasFiscais?cliCodigo=5280&dtInicial=2030-04-01&dtFinal=2030-04-30", Portal(5280))).Body)["arrRecibos"];
            var recibo = Assert.Single(recibos);
            // Year 2030 followed by 8280 padded to ten digits gives "20300000008280".
            Assert.Equal("20300000008280", (string)recibo["notaNumero"]);     // year + invoice number (no own receipt counter)

            // codigoRecibo is taken from the listed receipt's nfNumeroNota.
            var (status, body) = await Api.Get($"api/portal/gerar-recibo-locacao?codigoRecibo={recibo["nfNumeroNota"]}", Portal(5280));
            string pdf = await Pdf("TempRelatorios/" + (string)Api.Json(body));
            // Matched as a prefix only.
            Assert.Contains("(Recibo de Loca", pdf);
            // Matched without the opening parenthesis, so the number may close a longer shown
            // string.
            Assert.Contains("20300000008280)Tj", pdf);
            Assert.Contains("(Locação de equipamentos de segurança)Tj", pdf);
            // The customer's name prints in capitals.
            Assert.Contains("(CLIENTE 5280)Tj", pdf);

            // Printed again at once by either route: each print writes a file of its own (the second and a GUID in its name) and leaves it closed.
            foreach (var caminho in new[] { "api/RecibosLocacao", "api/portal/gerar-recibo-locacao", "api/RecibosLocacao" })
                Assert.Equal(200, (await Api.Get($"{caminho}?codigoRecibo={recibo["nfNumeroNota"]}", caminho.Contains("portal") ? Portal(5280) : Servico)).Status);
        }

        // ------------------------------------------------------------------ annual debt-discharge declaration

        [Fact]
        public async Task TheDeclarationListsTheYearsPaidInvoices()
        {
            UnidadeComPortal(5300);
            // The company's address for the declaration header, and Conciliadora set to the
            // company itself.
            Api.Sql(@"UPDATE Empresas SET ""Endereço"" = 'Rua A, 10', Bairro = 'Centro', ""Município"" = 'Curitiba', Uf = 'PR', CEP = '80000-000', Conciliadora = 5300 WHERE CodEmpresa = 5300;");
            // The customer's address columns, which the declaration prints.
            Cliente(5300, 5300, extraColunas: @", ""Endereço"", NumCasa, Bairro, CEP, Cidade, Estado", extraValores: ", 'Rua B', '20', 'Batel', '80420-000', 'Curitiba', 'PR'");
            // Two 2029 invoices paid, one of them a day late on 11/02, and one 2030 invoice still
            // open with saldo 100.
            Api.Sql(@"INSERT INTO ContasReceber (CodInterno, ""Planílha"", Cliente, Empresa, ""Número"", Vencimento, VencimentoOriginal, DataPagamento, ValorDuplicata, Saldo, ""Operação"") VALUES
                        (53001, 53001, 5300, 5300, 53001, '2029-01-10 00:00:00.000', '2029-01-10 00:00:00.000', '2029-01-09 00:00:00.000', 100, 0, 'Fatura'),
                        (53002, 53002, 5300, 5300, 53002, '2029-02-10 00:00:00.000', '2029-02-10 00:00:00.000', '2029-02-11 00:00:00.000', 100, 0, 'Fatura'),
                        (53003, 53003, 5300, 5300, 53003, '2030-01-10 00:00:00.000', '2030-01-10 00:00:00.000', NULL, 100, 100, 'Fatura');");

            // A PUT with codCliente and ano and no body builds the declaration and answers the
            // file name.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/Portal?codCliente=5300&ano=2029", null, Portal(5300));
            string arquivo = (string)Api.Json(body);
            // The name is "quitacaoDebitos" plus a 14-digit stamp.
            Assert.Matches(@"^quitacaoDebitos\d{14}\.pdf$", arquivo);
            string pdf = await Pdf("TempRelatorios/" + arquivo);
            Assert.Contains("(DECLARA", pdf);
            // The customer code is padded to six digits.
            Assert.Contains("(PARA : 005300 - Cliente 5300)Tj", pdf);
            Assert.Contains("(53001)Tj", pdf);
            Assert.Contains("(53002)Tj", pdf);
            Assert.Contains("(11/02/2029)Tj", pdf);     // paid on
            // The 2030 invoice, still open, is not listed for 2029.
            Assert.DoesNotContain("(53003)Tj", pdf);

            // A year with anything still owed has no declaration.
            Assert.Equal("\"\"", (await Api.Send(HttpMethod.Put, "api/Portal?codCliente=5300&ano=2030", null, Portal(5300))).Body);
        }

        // ------------------------------------------------------------------ stored credit card (PJBank)

        static Task Aprovar(string cartao) =>
            Api.Http.PostAsync("http://127.0.0.1:8089/_stubs/pjbank/aprovar", new StringContent("{\"cartao\":\"" + cartao + "\"}"));

        [Fact]
        public async Task AnApprovedCardIsStoredAndShownMasked()
        {
            UnidadeComPortal(5320);
            // Shows the card change on the portal and names the finance address the change notice
            // goes to.
            Api.Sql("UPDATE ConfiguracoesPortal SET ConPor_ExibeAlteracaoCartao = 1, ConPor_EmailAlteracaoCartao = 'financeiro5320@exemplo.com.br' WHERE Uni_Codigo = 5320;");
            Cliente(5320, 5320);
            // The number is given with spaces. The payment stub is told to approve it without
            // them.
            var cartao = new { CodCliente = 5320, Unidade = 5320, nome = "Cliente 5320", numero = "4111 1111 1111 5320", expiracao = "12/2030", ccv = "123", email = "cliente5320@exemplo.com.br" };
            // Approval is per card number. The next test posts a number never approved and gets a
            // refusal.
            await Aprovar("4111111111115320");

            // The save answers a message string on success.
            var (status, body) = await Api.Post("api/portal/gravar-cartao-credito", cartao, Portal(5320));
            Assert.Equal("As informações do Cartão de Crédito foram salvas com sucesso!", (string)Api.Json(body));
            var salvo = Api.Json((await Api.Get("api/portal/buscar-cartao-credito?codCliente=5320", Portal(5320))).Body);
            // All but the last four digits are masked.
            Assert.Equal("**** **** **** 5320", (string)salvo["numero"]);
            // The name is returned in capitals.
            Assert.Equal("CLIENTE 5320", (string)salvo["nome"]);
            Assert.DoesNotContain("4111", Api.Sql(@"SELECT ""BrasPagNúmeroCartão"" FROM Clientes WHERE CodCliente = 5320;"));     // stored encrypted
            Assert.NotEqual("", Api.Sql("SELECT IncardTokenInside FROM Clientes WHERE CodCliente = 5320;"));                  // PJBank's token
            // The finance address of the portal settings gets the notice.
            Assert.Equal("Alteração de cartão de crédito via Portal do Cliente", (string)(await UltimoEmailPara("financeiro5320@exemplo.com.br"))["assunto"]);
        }

        [Fact]
        public async Task ADeclinedOrIncompleteCardIsNotStoredAndOthersCardsAreNotShown()
        {
            UnidadeComPortal(5650);
            Cliente(5650, 5650);
            var cartao = new { CodCliente = 5650, Unidade = 5650, nome = "Cliente 5650", numero = "4111111111115650", expiracao = "12/2030", ccv = "123", email = "cliente5650@exemplo.com.br" };
            var (status, body) = await Api.Post("api/portal/gravar-cartao-credito", cartao, Portal(5650));     // PJBank (stand-in) declines it
            Assert.Equal(403, status);
            Assert.Equal("Cartão não autorizado pela operadora.", (string)Api.Json(body));
            // `with` copies the anonymous object with one member changed. An empty ccv, or an
            // empty email, each also gives 403.
            Assert.Equal(403, (await Api.Post("api/portal/gravar-cartao-credito", cartao with { ccv = "" }, Portal(5650))).Status);
            Assert.Equal(403, (await Api.Post("api/portal/gravar-cartao-credito", cartao with { email = "" }, Portal(5650))).Status);
            // 204: there is no stored card to show.
            Assert.Equal(204, (await Api.Get("api/portal/buscar-cartao-credito?codCliente=5650", Portal(5650))).Status);
            // A token of another customer gets 401 for 5650's card.
            Assert.Equal(401, (await Api.Get("api/portal/buscar-cartao-credito?codCliente=5650", Portal(5651))).Status);
        }

        // ------------------------------------------------------------------ card payment of a receivable

        [Fact]
        public async Task AReceivableIsPaidByCardAndTheCustomerIsToldBySmsAndEmail()
        {
            UnidadeComPortal(5340);
            // Card payment is on, with a subject and a message template. The placeholders [valor],
            // [nome] and [finalCartao] are filled in, as the e-mail check shows.
            Api.Sql(@"UPDATE ConfiguracoesPortal SET ComPor_PagamentoCartaoAtivo = 1, ConPor_AssuntoEmailConfirmacaoPgto = 'Pagamento recebido',
                             ConPor_MensagemEmailConfirmacaoPgto = 'Recebemos R$ [valor] de [nome], cartão final [finalCartao].' WHERE Uni_Codigo = 5340;
                      INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (5340, 'Cartão Inside', '901');
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, Credencial, Chave) VALUES (5340, 5340, '901', 'cred-5340', 'chave-5340');
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (104, '5340account', 'sms-5340', 5340), (104, '5340code', 'senha-5340', 5340);
                      INSERT INTO ContasReceber (CodInterno, Cliente, Empresa, ""Número"", Vencimento, ValorDuplicata, Saldo, FormaPagamento) VALUES (5340, 5340, 5340, 5340, '2030-02-10 00:00:00.000', 80, 80, 5340);");
            // The customer row is added after the receivable row that names it.
            Cliente(5340, 5340);
            // The card is approved before the charge.
            await Aprovar("4111111111115340");

            // valorAtualizado of 80.00 equals the receivable's saldo; nossoNumero is empty.
            var pagamento = new
            {
                duplicata = new { codInterno = 5340, cliente = 5340, empresa = "5340", valorAtualizado = 80.00m, nossoNumero = "" },
                cartao = new { numero = "4111111111115340", nome = "CLIENTE 5340", expiracao = "12/2030", ccv = "123", email = "cliente5340@exemplo.com.br", telefone = "41999995340" }
            };
            // The first payment answers a success message.
            var (status, body) = await Api.Post("api/PagamentoCartao", pagamento, Portal(5340));
            Assert.Equal("Pagamento Realizado com Sucesso!", (string)Api.Json(body));
            // Paid again at once: refused, the card is not charged twice.
            Assert.Equal(406, (await Api.Post("api/PagamentoCartao", pagamento, Portal(5340))).Status);
            // Exactly one payment row after two attempts.
            Assert.Equal("1", Api.Sql("SELECT COUNT(1) FROM PagamentoCartaoPortal WHERE CodDuplicata = 5340;"));
            // The Tid of the payment row is the key of the charge in the payment stub.
            string tid = Api.Sql("SELECT Tid FROM PagamentoCartaoPortal WHERE CodDuplicata = 5340;");
            // The stub holds a charge of "80.00", with a dot, for that Tid.
            Assert.Equal("80.00", (string)Api.Json(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/pjbank"))["transacoes"][tid]["valor"]);
            // CodCliente and Valor come back as reals; Autorizada is 1.
            Assert.Equal("5340.0|80.0|1", Api.Sql("SELECT CodCliente, Valor, Autorizada FROM PagamentoCartaoPortal WHERE CodDuplicata = 5340;"));
            // The placeholders are filled: [valor] → "80,00", [nome] → the name on the card,
            // [finalCartao] → its last four digits, "5340".
            Assert.Equal("Recebemos R$ 80,00 de CLIENTE 5340, cartão final 5340.", ((string)(await UltimoEmailPara("cliente5340@exemplo.com.br"))["mensagem"]).Trim());
            // The phone 41999995340 gets the 55 prefix. The SMS user is the unit's entity 104 row
            // coded '5340account'.
            var sms = (await Outbox("sms")).Last(m => (string)m["para"] == "5541999995340");
            Assert.Equal("sms-5340", (string)sms["usuario"]);
            Assert.Contains("R$ 80,00", (string)sms["mensagem"]);
        }

        [Fact]
        public async Task ADeclinedCardPaysNothing()
        {
            UnidadeComPortal(5660);
            Api.Sql(@"INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (5660, 'Cartão Inside', '901');
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, Credencial, Chave) VALUES (5660, 5660, '901', 'cred-5660', 'chave-5660');");
            Cliente(5660, 5660);
            // The card was never approved in the stub, so the charge is declined.
            var (status, body) = await Api.Post("api/PagamentoCartao", new
            {
                duplicata = new { codInterno = 5660, cliente = 5660, empresa = "5660", valorAtualizado = 80.00m, nossoNumero = "" },
                cartao = new { numero = "4111111111115660", nome = "CLIENTE 5660", expiracao = "12/2030", ccv = "123", email = "cliente5660@exemplo.com.br" }
            }, Portal(5660));
            // A decline answers 406, the same status as a repeated payment.
            Assert.Equal(406, status);
            Assert.Equal("Pagamento Não Autorizado!", (string)Api.Json(body));
            // No payment row is written.
            Assert.Equal("0", Api.Sql("SELECT COUNT(1) FROM PagamentoCartaoPortal WHERE CodDuplicata = 5660;"));
            // And no e-mail reaches the card's address.
            Assert.Null(await UltimoEmailPara("cliente5660@exemplo.com.br"));
        }

        // ------------------------------------------------------------------ PJBank transaction change/cancel

        [Fact]
        public async Task PjbanksChangeIsRecordedAndATransactionCancelled()
        {
            // Payment form 5360 and a bank row on '900' with credential cred-5360 and key
            // chave-5360; there is no unit or portal row.
            Api.Sql(@"INSERT INTO FormasPagto (CodFormaPagto, FormaPagto, Bloqueto) VALUES (5360, 'Cartão Inside', '901');
                      INSERT INTO BancosEmpresa (Empresa, FormaPagamento, CodBanco, Credencial, Chave) VALUES (5360, 5360, '900', 'cred-5360', 'chave-5360');");
            // No token. The change notice carries the key in its body, and it is recorded only
            // when that key matches the company's row.
            var (status, body) = await Api.Send(HttpMethod.Put, "api/TransacaoPJBank?empresa=5360",
                "{\"operacao\":\"chargeback\",\"tid\":\"536001\",\"valor\":\"80.00\",\"cancelada\":\"1\",\"motivo_cancelamento\":\"Contestação\",\"parcela\":\"2\",\"parcelas\":\"3\",\"tarifa\":\"1.99\",\"credencial\":\"cred-5360\",\"chave\":\"chave-5360\"}");
            Assert.Equal("true", body);
            // Operation, reason and company are saved in WebHookTransacao under the tid.
            Assert.Equal("chargeback|Contestação|5360", Api.Sql("SELECT operacao, motivo_cancelamento, empresa FROM WebHookTransacao WHERE tid = '536001';"));
            // The installment of the notice and the fee are kept with it.
            Assert.Equal("2|3|1.99", Api.Sql("SELECT parcela, parcelas, tarifa FROM WebHookTransacao WHERE tid = '536001';"));
            // With another key the change isn't recorded.
            Assert.Equal("\"Chave inválida ou não cadastrada.\"", (await Api.Send(HttpMethod.Put, "api/TransacaoPJBank?empresa=5360", "{\"tid\":\"536002\",\"chave\":\"outra\"}")).Body);
            // The notice with the other key wrote no row.
            Assert.Equal("0", Api.Sql("SELECT COUNT(1) FROM WebHookTransacao WHERE tid = '536002';"));

            // A card charge (PJBank stand-in, approved card), cancelled; a second cancel gets PJBank's answer.
            await Aprovar("4111111111115360");
            // The charge is made straight at the payment stub, to get a tid to cancel.
            var cobranca = await Api.Http.PostAsync("http://127.0.0.1:8089/pjbank/recebimentos/cred-5360/transacoes", new StringContent("{\"numero_cartao\":\"4111111111115360\",\"valor\":\"10.00\"}"));
            string tid = (string)JToken.Parse(await cobranca.Content.ReadAsStringAsync())["tid"];
            // The cancel body uses PascalCase keys and names the transaction by IdTransacao.
            string cancelar = "{\"Credencial\":\"cred-5360\",\"Chave\":\"chave-5360\",\"IdTransacao\":\"" + tid + "\"}";
            // The first DELETE answers true.
            Assert.Equal("true", (await Api.Send(HttpMethod.Delete, "api/TransacaoPJBank", cancelar)).Body);
            // The stub marks the charge as cancelled.
            Assert.True((bool)Api.Json(await Api.Http.GetStringAsync("http://127.0.0.1:8089/_stubs/estado/pjbank"))["transacoes"][tid]["cancelada"]);
            // A second cancel passes along the stub's answer that the transaction isn't found.
            Assert.Equal("\"Transação não encontrada.\"", (await Api.Send(HttpMethod.Delete, "api/TransacaoPJBank", cancelar)).Body);
        }

        // ------------------------------------------------------------------ portal OS: open, list, details by token

        [Fact]
        public async Task TheCustomerOpensAnOsSeesItListedAndItsDetailsByToken()
        {
            UnidadeComPortal(5380);
            // OSs open under company 5380, even without billing, and send an opening notice to
            // os5380@. Entity 51 holds the unit's OS counter, here at 700.
            Api.Sql(@"UPDATE ConfiguracoesPortal SET ComPor_OSEmpresaPadrao = '5380', ComPor_EmpresaPadraoOS = 1, ConPor_AbrirOsSemFaturamento = 1,
                             ConPor_EnviarAvisoAberturaOs = 1, ConPor_EmailOs = 'os5380@exemplo.com.br' WHERE Uni_Codigo = 5380;
                      INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (51, '700', 'Contador de OS', 5380);");
            // ListaChaves is set to '5380'.
            Cliente(5380, 5380, extraColunas: ", ListaChaves", extraValores: ", '5380'");

            // The body sets status A, type M and priority N, with the customer's text as
            // observations.
            var (status, body) = await Api.Post("api/OS", new
            {
                cliente = 5380, codigoUnidade = 5380, empresa = 5380, status = "A", tipo = "M", prioridade = "N",
                observacoes = "Sensor da sala não funciona", solicitante = "Ana", usuario = "Portal"
            }, Portal(5380));
            Assert.Equal("701", body);     // the unit's OS counter + 1
            // The OS is saved under the default company 5380, with status A, the observations and
            // origin 'cliente'.
            Assert.Equal("701|5380|A|Sensor da sala não funciona|cliente", Api.Sql(@"SELECT Ordem, Empresa, Status, ""Observações"", OrigemOS FROM OSs WHERE Cliente = 5380;"));
            // The counter is stored back as 701, so the next OS of the unit gets 702.
            Assert.Equal("701", Api.Sql("SELECT Codigo FROM DadosEntidades WHERE CodEntidade = 51 AND Unidade = 5380;"));
            // The opening notice goes to the OS address of the portal settings.
            Assert.Equal("Abertura de OS - Portal Service", (string)(await UltimoEmailPara("os5380@exemplo.com.br"))["assunto"]);

            // The OS list filtered by situation "em aberto" over a wide date range.
            var lista = Api.Json((await Api.Get("api/portal/lista-oss?codigoCliente=5380&codigoUnidade=5380&dataInicial=2020-01-01&dataFinal=2040-12-31&situacao=em%20aberto", Portal(5380))).Body);
            Assert.Equal(701, (int)Assert.Single(lista["listaOS"])["ordem"]);
            // The situation "atrasadas" gets 403.
            Assert.Equal(403, (await Api.Get("api/portal/lista-oss?codigoCliente=5380&codigoUnidade=5380&dataInicial=2020-01-01&dataFinal=2040-12-31&situacao=atrasadas", Portal(5380))).Status);

            // The OS link the customer gets (its token) shows it without a sign-in, for a limited time after closing.
            Api.Sql("UPDATE OSs SET Token = 'token-5380', Status = 'B', DataFechamento = '" + DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd") + " 00:00:00.000' WHERE Cliente = 5380;");
            // The OS closed 10 days ago opens by token without sign-in while no day limit is set.
            var os = Api.Json((await Api.Get("api/portal/dados-os?token=token-5380")).Body);
            Assert.Equal(701, (int)os["numOS"]);
            Assert.Equal("Sensor da sala não funciona", (string)os["executar"]);
            // With a limit of 2 days, the 10 days since closing exceed it, and the same token gets
            // 403.
            Api.Sql("UPDATE ConfiguracoesPortal SET LimiteDiasVisualizaCritica = 2 WHERE Uni_Codigo = 5380;");
            (status, body) = await Api.Get("api/portal/dados-os?token=token-5380");
            Assert.Equal(403, status);
            // An unknown token gives 500.
            Assert.Equal(500, (await Api.Get("api/portal/dados-os?token=outro")).Status);
        }

        [Fact]
        public async Task ACustomerOverdueBeyondTheLimitCantOpenAnOs()
        {
            UnidadeComPortal(5670);
            // Entity 173 code '1' holds the 10 the post below compares with. The receivable is 30
            // days past due with saldo 50, and the OS counter sits at 100.
            Api.Sql($@"UPDATE ConfiguracoesPortal SET ComPor_OSEmpresaPadrao = '5670', ComPor_EmpresaPadraoOS = 1, ConPor_AbrirOsSemFaturamento = 1 WHERE Uni_Codigo = 5670;
                       INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve, Unidade) VALUES (173, '1', '10', 5670), (51, '100', 'Contador de OS', 5670);
                       INSERT INTO ContasReceber (CodInterno, Cliente, Empresa, Vencimento, ValorDuplicata, Saldo) VALUES (5670, 5670, 5670, '{DateTime.Today.AddDays(-30):yyyy-MM-dd} 00:00:00.000', 50, 50);");
            Cliente(5670, 5670);
            var os = new { cliente = 5670, codigoUnidade = 5670, empresa = 5670, status = "A", tipo = "M", prioridade = "N", observacoes = "Teste", solicitante = "Ana", usuario = "Portal" };

            var (status, body) = await Api.Post("api/OS", os, Portal(5670));     // 30 days overdue, limit 10
            Assert.Equal(403, status);
            Assert.Equal("Não foi possível abrir a Ordem de Serviço. Por favor, entre em contato com o financeiro.", (string)Api.Json(body));
            // The refused post opened no OS.
            Assert.Equal("0", Api.Sql("SELECT COUNT(1) FROM OSs WHERE Cliente = 5670;"));

            Api.Sql("UPDATE ContasReceber SET Saldo = 0 WHERE CodInterno = 5670;");     // paid
            // Once paid, the same post opens OS 101: the counter of 100 plus one.
            Assert.Equal("101", (await Api.Post("api/OS", os, Portal(5670))).Body);
        }

        // ------------------------------------------------------------------ portal SAC

        [Fact]
        public async Task TheCustomersComplaintIsRecordedListedAndSentToTheSac()
        {
            UnidadeComPortal(5400);
            Cliente(5400, 5400);
            // Complaint types as entity 117 rows, with no unit.
            Api.Sql("INSERT INTO DadosEntidades (CodEntidade, Codigo, Descreve) VALUES (117, 'RC1', 'Reclamação 5400'), (117, 'SG1', 'Sugestão 5400');");

            // isPortal=true, with the type code RC1 and the complainant's text.
            var (status, body) = await Api.Post("api/portal/gravar-sac?isPortal=true", new
            {
                codCliente = 5400, unidade = 5400, nomeCliente = "Cliente 5400", reclamante = "Maria", reclamacao = "O alarme disparou sozinho",
                tipo = "RC1", tipoDescricao = "Reclamação"
            }, Portal(5400));
            // The body is the new complaint's code as plain text.
            int codigo = int.Parse(body);
            // Saved with user PORTAL, origin C, status A, type RC1 and the Portal flag at 1.
            Assert.Equal("5400|Maria|PORTAL|O alarme disparou sozinho|C|A|RC1|1",
                Api.Sql($@"SELECT Cliente, Contato, ""Usuário"", ""Reclamação"", Origem, Status, Tipo, Portal FROM ""SACReclamações"" WHERE CodInterno = {codigo};"));
            // The notice goes to the unit's SAC address, sac5400@.
            var msg = await UltimoEmailPara("sac5400@exemplo.com.br");
            Assert.Equal("SAC Nova Reclamação - Portal do Cliente - Sistema Service", (string)msg["assunto"]);
            Assert.Contains("O alarme disparou sozinho", (string)msg["mensagem"]);

            var sacs = Api.Json((await Api.Get("api/portal/lista-sacs?codigoCliente=5400", Portal(5400))).Body);
            var sac = Assert.Single(sacs["listaReclamacoes"]);
            Assert.Equal(codigo, (int)sac["codReclamacao"]);
            // descricaoTipo comes from the RC1 entity row, "Reclamação 5400", not from the
            // tipoDescricao posted.
            Assert.Equal("Reclamação 5400", (string)sac["descricaoTipo"]);
            // The list also carries the complaint types, the SG1 suggestion among them.
            Assert.Contains(sacs["listaTipoAtendimento"], t => (string)t["codigo"] == "SG1");
        }

        // ------------------------------------------------------------------ portal notifications

        [Fact]
        public async Task ANotificationIsSavedForTheCustomerAndListed()
        {
            UnidadeComPortal(5420);
            // The external address is needed; without it the send fails, as
            // WithoutTheUnitsExternalAddress shows.
            Api.Sql(@"UPDATE Unidades SET ""EndereçoExternoIntegra"" = 'https://portal5420.exemplo.com.br' WHERE CodUnidade = 5420;");
            Cliente(5420, 5420);
            var (status, body) = await Api.Post("api/portal/enviar-notificacao-cliente",
                new { codigoCliente = 5420, titulo = "Fatura disponível", descricao = "Sua fatura de março está disponível", tela = "financeiro" }, Portal(5420));
            // The answer is an object with a message.
            Assert.Equal("Notificação criada com sucesso", (string)Api.Json(body)["message"]);

            // The saved notification comes back with title and screen.
            var notificacao = Assert.Single(Api.Json((await Api.Get("api/portal/buscar-notificacoes-cliente?codigo=5420", Portal(5420))).Body));
            Assert.Equal("Fatura disponível", (string)notificacao["title"]);
            Assert.Equal("financeiro", (string)notificacao["screen"]);
        }

        [Fact]
        public async Task TheNotificationIsBroadcastToThePortalsLive()
        {
            UnidadeComPortal(5425);
            Api.Sql(@"UPDATE Unidades SET ""EndereçoExternoIntegra"" = 'https://portal5425.exemplo.com.br' WHERE CodUnidade = 5425;");
            Cliente(5425, 5425);
            // The SignalR stub writes each message it sends as a file in outbox/signalr under the
            // run directory.
            string pasta = Path.Combine(Api.RunDir, "outbox", "signalr");
            // The files already there are noted, so only the one this post adds is read.
            var antes = Directory.Exists(pasta) ? Directory.GetFiles(pasta) : [];
            await Api.Post("api/portal/enviar-notificacao-cliente",
                new { codigoCliente = 5425, titulo = "Boleto 5425", descricao = "Seu boleto 5425 vence amanhã", tela = "financeiro" }, Portal(5425));

            // Exactly one new file.
            var mensagem = JObject.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(pasta).Except(antes))));
            // The client method called on the portal side.
            Assert.Equal("receiveMessage", (string)mensagem["metodo"]);
            // The url is the unit's external address + "/portalservice/" + the tela, "financeiro".
            Assert.Equal("Seu boleto 5425 vence amanhã|https://portal5425.exemplo.com.br/portalservice/financeiro",
                         $"{mensagem["argumentos"][0]["body"]}|{mensagem["argumentos"][0]["url"]}");
        }

        [Fact]
        public async Task WithoutTheUnitsExternalAddressNothingIsSent()
        {
            UnidadeComPortal(5680);
            Cliente(5680, 5680);
            var (status, body) = await Api.Post("api/portal/enviar-notificacao-cliente",
                new { codigoCliente = 5680, titulo = "Aviso", descricao = "Teste", tela = "home" }, Portal(5680));
            // 500, with the missing external URL named in the body.
            Assert.Equal(500, status);
            Assert.Contains("Não é possível enviar notificações sem URL externa no Service", body);
            // Nothing was saved for the customer.
            Assert.Empty(Api.Json((await Api.Get("api/portal/buscar-notificacoes-cliente?codigo=5680", Portal(5680))).Body));
            // codigo=0 is refused with 403.
            Assert.Equal(403, (await Api.Get("api/portal/buscar-notificacoes-cliente?codigo=0", Portal(5680))).Status);
        }

        // ------------------------------------------------------------------ useful documents and phones

        [Fact]
        public async Task TheUnitsUsefulDocumentsAndPhones()
        {
            Api.Sql(@"INSERT INTO Unidades (CodUnidade, Unidade) VALUES (5440, 'Unidade 5440');
                      INSERT INTO TelefonesUteisPortal (Descricao, Telefone, Unidade) VALUES ('Central 24h', '08000005440', 5440);");
            // A multipart form with one file part.
            using (var form = new MultipartFormDataContent())
            {
                // Field name "file"; the file name given is the one listed later.
                form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("Regulamento da unidade 5440")), "file", "regulamento5440.pdf");
                // The unit goes in the query. The bearer header is set by hand, since the request
                // is built directly instead of through Api.
                var req = new HttpRequestMessage(HttpMethod.Post, "api/Files?unidade=5440") { Content = form };
                req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Servico);
                var res = await Api.Http.SendAsync(req);
                Assert.Equal(200, (int)res.StatusCode);
            }

            // With a unit: its files and its useful phones.
            var uteis = Api.Json((await Api.Get("api/Utilidades?unidade=5440", Portal(5440))).Body);
            Assert.Equal("regulamento5440.pdf", (string)Assert.Single(uteis["arquivosUteis"])["nome"]);
            Assert.Equal("08000005440", (string)Assert.Single(uteis["telefonesUteis"])["telefone"]);
            // With no unit, the answer covers every unit, each with its own list of files.
            var (status, body) = await Api.Get("api/Utilidades", Portal(5440));     // every unit's
            Assert.Equal(200, status);
            Assert.Equal("regulamento5440.pdf", (string)Api.Json(body).Single(u => (int)u["unidade"] == 5440)["arrArquivosUteisPortal"].Single()["nome"]);

            // Deleted by file name and unit with the service token.
            Assert.Equal("true", (await Api.Send(HttpMethod.Delete, "api/Utilidades?arquivo=regulamento5440.pdf&unidade=5440", null, Servico)).Body);
            // The unit's file list is empty again.
            Assert.Empty(Api.Json((await Api.Get("api/Utilidades?unidade=5440", Portal(5440))).Body)["arquivosUteis"]);
        }

        [Fact]
        public async Task ThePortalLogoBecomesTheThreeIconsOfTheManifest()
        {
            // The name "logo5441" and a PNG from the repository as the file.
            var form = new MultipartFormDataContent { { new StringContent("logo5441"), "name" },
                { new ByteArrayContent(File.ReadAllBytes(Path.Combine(Api.Root, "002_WebApiServiceMobile/AceiteDigital/assets/comprovante/favicon.png"))), "file", "logo5441.png" } };
            var req = new HttpRequestMessage(HttpMethod.Post, "api/portal/image") { Content = form };
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Servico);
            var res = await Api.Http.SendAsync(req);
            // The body is shown on failure.
            Assert.True(res.IsSuccessStatusCode, await res.Content.ReadAsStringAsync());

            // manifest.json in the portal's web root, read from disk.
            var icones = JObject.Parse(File.ReadAllText(Path.Combine(Api.RunDir, "www/PortalService/manifest.json")))["icons"];
            foreach (int lado in new[] { 144, 192, 512 })
            {
                // Each size has an entry whose src is written with the double slash as the service
                // writes it.
                Assert.Contains(icones, i => (string)i["src"] == $"img//logo5441_{lado}x{lado}.png" && (string)i["sizes"] == $"{lado}x{lado}");
                byte[] png = await Api.Http.GetByteArrayAsync($"PortalService/img/logo5441_{lado}x{lado}.png");
                // Bytes 16 to 19 hold the width, big-endian: they follow the 8-byte signature and
                // the IHDR chunk's 4-byte length and 4-byte type.
                Assert.Equal(lado, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));     // the PNG's width
            }
        }

        // ------------------------------------------------------------------ portal lead capture

        [Fact]
        public async Task ALeadFromThePortalIsRoutedToASalespersonWhoIsEmailed()
        {
            UnidadeComPortal(5460);
            // Salesperson 5461 is a Clientes row of Tipo 'V', active in the routing table.
            Api.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Unidade, Tipo) VALUES (5461, 'Vendedor 5461', 5460, 'V');
                      INSERT INTO ProspectsVendedoresRoteamento (Vendedor, Tipo, Ativo) VALUES (5461, 0, 1);");
            var lead = new
            {
                nome = "Joana Lead 5460", endereco = "Rua C", numeroEndereco = "30", bairro = "Centro", cidade = "Curitiba", estado = "PR", cep = "80010000",
                complemento = "", fone = "41988885460", fax = "", emailUrl = "Joana5460@Exemplo.com.br", codUnidade = 5460, fichaCadastral = "",
                cpf = "546.054.605-46", status = "A", usuario = "Portal"
            };
            // No token. The email in the query gets the notice, and origemSistema P is stored on
            // the prospect.
            var (status, body) = await Api.Post("api/portal/gravar-prospect?email=vendas5460@exemplo.com.br&origemSistema=P", lead);
            var prospect = Api.Json(body);
            // The prospect is routed to 5461.
            Assert.Equal(5461, (int)prospect["codVendedor"]);
            // The e-mail is stored in lower case, and the CEP '80010000' is formatted as
            // '80010-000'.
            Assert.Equal("Joana Lead 5460|5461|5460|joana5460@exemplo.com.br|80010-000|P",
                Api.Sql($"SELECT Nome, Vendedor, Unidade, Email, CEP, OrigemSistema FROM Prospects WHERE CodProspect = {prospect["codProspect"]};"));
            // The routing event names the prospect.
            Assert.Equal("Prospect Joana Lead 5460 atribuído ao vendedor", Api.Sql("SELECT Evento FROM ProspectsVendedoresRoteamentoEventos WHERE Vendedor = 5461;"));
            var msg = await UltimoEmailPara("vendas5460@exemplo.com.br");
            Assert.Equal("Novo Prospect cadastrado", (string)msg["assunto"]);
            // The message names the salesperson the prospect went to.
            Assert.Contains("Repassado para Vendedor 5461", (string)msg["mensagem"]);

            // The same CPF again: refused, nothing saved.
            (status, body) = await Api.Post("api/portal/gravar-prospect?email=vendas5460@exemplo.com.br&origemSistema=P", lead with { nome = "Outra" });
            // The same CPF again gets 403, and the renamed copy is not saved.
            Assert.Equal(403, status);
            Assert.Equal("0", Api.Sql("SELECT COUNT(1) FROM Prospects WHERE Nome = 'Outra';"));
        }

        // ------------------------------------------------------------------ insurance policies

        [Fact]
        public async Task PoliciesAreListedAndTheCertificateDownloaded()
        {
            Api.Sql("INSERT INTO ApoliceSeguradora (CodCotacao, CodCliente, ValorApoliceServiceMensal, DataCriacao, StatusApolice) VALUES (9480, 5480, 29.9, '2030-01-05 00:00:00.000', 1);");
            byte[] certificado = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n% certificado do cliente 5480\n");
            // The certificate file is put in the stub under the customer's code.
            await Api.Http.PutAsync("http://127.0.0.1:8089/_stubs/arquivos/seguro/certificado/download/5480.pdf", new ByteArrayContent(certificado));

            // One policy in ListarApolices.
            var apolice = Assert.Single(Api.Json((await Api.Get("api/Seguro?codCliente=5480", Portal(5480))).Body)["ListarApolices"]);
            Assert.Equal(9480, (int)apolice["codCotacao"]);
            // StatusApolice 1 comes back as true.
            Assert.True((bool)apolice["statusApolice"]);

            // The download answers a file name starting with the customer code.
            string arquivo = (string)Api.Json((await Api.Get("api/BaixaApolice?codCliente=5480", Portal(5480))).Body);
            Assert.StartsWith("CertificadoDeSeguro_5480_", arquivo);
            // The same bytes the stub held are served from TempRelatorios.
            Assert.Equal(certificado, await Api.Http.GetByteArrayAsync("TempRelatorios/" + arquivo));
        }

        // ------------------------------------------------------------------ vehicle tracking and blocking

        [Fact]
        public async Task TheCustomersTrackedVehiclesAndTheBlockingPrices()
        {
            // Two vehicles of customer 5500, one active and one not. Entity 5502 lists Moto and
            // Carro, and only Carro (5503) has a minimum-value row, with ValorPadrão 59.9.
            Api.Sql(@"INSERT INTO ""GRVeículos"" (CodInterno, Cliente, Placa, ID, Modelo, Ativo, ""Combustível"", Ano, Cor) VALUES
                        (5500, 5500, 'ABC1D23', 'TRK5500', 'Onix', 1, 'Flex', '2029', 'Prata'), (5501, 5500, 'XYZ9K87', 'TRK5501', 'HB20', 0, 'Flex', '2028', 'Preto');
                      INSERT INTO DadosEntidades (CodInterno, CodEntidade, Codigo, Descreve) VALUES (5502, 5502, 'M', 'Moto'), (5503, 5502, 'C', 'Carro');
                      INSERT INTO ""GRVeículosValorMínimo"" (""TipoVeículo"", Unidade, ""ValorMínimo"", ""ValorPadrão"", ExigePlaca) VALUES (5503, 0, 49.9, 59.9, 1);");
            var veiculo = Assert.Single(Api.Json((await Api.Get("api/portal/rastreamento?codCliente=5500", Portal(5500))).Body));     // the active one
            Assert.Equal("ABC1D23", (string)veiculo["Placa"]);
            // Details of the listed vehicle by its CodInterno.
            var detalhes = Api.Json((await Api.Get($"api/portal/detalhesRastreamento?codCliente=5500&codInterno={veiculo["CodInterno"]}", Portal(5500))).Body);
            // Fuel comes back as Combustivel, without the accent.
            Assert.Equal("Onix|Prata|2029|Flex", $"{detalhes["Modelo"]}|{detalhes["Cor"]}|{detalhes["Ano"]}|{detalhes["Combustivel"]}");

            // The vehicle types of entity 5502 with their default prices.
            var tipos = Api.Json((await Api.Get("api/Veiculo?codEntidade=5502", Servico)).Body);
            // Carro shows 59.9 and Moto, with no row, shows 0. The format 0.# drops a trailing
            // zero.
            Assert.Equal(new[] { "Carro:59.9", "Moto:0" }, tipos.Select(t => $"{t["descreve"]}:{(decimal)t["valorPadrao"]:0.#}"));
        }

        // ------------------------------------------------------------------ LGPD terms

        [Fact]
        public async Task TheCustomersAcceptanceOfATermIsRecorded()
        {
            // Before any acceptance, termoGeral is false for 5540.
            var termos = Api.Json((await Api.Get("api/lgpd?usuario=5540", Servico)).Body);
            Assert.False((bool)termos["termoGeral"]);

            // The acceptance is created: 201.
            var (status, body) = await Api.Post("api/lgpd/cliente", new { IdTermo = 1, CodCliente = 5540, Aplicativo = "termo-geral", DataAceite = "2030-03-01T10:00:00-03:00" }, Servico);
            Assert.Equal(201, status);
            // CodCliente comes back as a real.
            Assert.Equal("5540.0|1|termo-geral", Api.Sql("SELECT CodCliente, IdTermo, Aplicativo FROM TermosAceiteLGPD WHERE CodCliente = 5540;"));
            Assert.True((bool)Api.Json((await Api.Get("api/lgpd/cliente?idTermo=1&codCliente=5540", Servico)).Body)["TermoAceito"]);
            // Term 2 was not accepted.
            Assert.False((bool)Api.Json((await Api.Get("api/lgpd/cliente?idTermo=2&codCliente=5540", Servico)).Body)["TermoAceito"]);
            termos = Api.Json((await Api.Get("api/lgpd?usuario=5540", Servico)).Body);
            Assert.True((bool)termos["termoGeral"]);
            // The cookie term stays false.
            Assert.False((bool)termos["cookieGeral"]);

            // A back-office user unknown by name: not found.
            Assert.Equal(404, (await Api.Get("api/lgpd?usuario=ninguem5540", Servico)).Status);
        }

        // ------------------------------------------------------------------ satisfaction survey (public link)

        [Fact]
        public async Task CustomerAnswersTheSurveyOfAnOsOnce()
        {
            UnidadeComPortal(5520);
            Cliente(5520, 5520);
            // The OS has CodInterno 5520, number 75201, Planílha 5521, type P and status F.
            // Questions are seeded for unit 0, unit 5520 and unit 5529.
            Api.Sql(@"INSERT INTO OSs (CodInterno, ""Planílha"", Ordem, Empresa, Cliente, Tipo, Status) VALUES (5520, 5521, 75201, 5520, 5520, 'P', 'F');
                      INSERT INTO ""SacQuestões"" (Unidade, ""TipoAvaliação"", Ordem, ""Questão"") VALUES
                        (0, 'M', 1, 'Como foi o atendimento?'), (5520, 'M', 2, 'O técnico chegou no horário?'), (5529, 'M', 3, 'De outra unidade');");
            // Cripto("5520"): '5' 53→76 'L', '5'→'L', '2' 50→73 'I', '0' 48→71 'G', giving "LLIG".
            string link = Cripto("5520");     // the link's codRef: the OS's CodInterno, encrypted

            // No token: the survey link is public.
            var pesquisa = Api.Json((await Api.Get($"api/PesquisaSatisfacao?codRef={link}")).Body);
            Assert.True((bool)pesquisa["valido"]);
            Assert.Equal(75201, (int)pesquisa["numero"]);
            Assert.Equal("M", (string)pesquisa["tipo"]);       // a preventive ('P') OS is a maintenance survey
            // The customer code is padded to eight digits, "00005520", then shifted.
            Assert.Equal(Cripto("00005520"), (string)pesquisa["cliente"]);
            // The company's razão social for the survey header.
            Assert.Equal("Segurança 5520 Ltda", (string)Api.Json((await Api.Get($"api/PesquisaSatisfacaoGetRazaoSocial?codRef={link}")).Body));

            var questoes = Api.Json((await Api.Get($"api/PesquisaSatisfacao?tipoPesquisa=M&codCliente={pesquisa["cliente"]}")).Body);
            // Unit 0's question and unit 5520's, orders 1 and 2; the one of unit 5529 is left out.
            Assert.Equal(new[] { 1, 2 }, questoes.Select(q => (int)q["ordem"]));

            var (status, body) = await Api.Post("api/PesquisaSatisfacao", new
            {
                cliente = (string)pesquisa["cliente"], tipo = "M", usuario = "Portal", contato = "Maria", sugestao = "Tudo certo", nps = 9,
                codOs = 5521, respostas = new[] { new { ordem = 1, resposta = 1 }, new { ordem = 2, resposta = 2 } }
            });
            // The answer is saved.
            Assert.Equal("true", body);
            // NPS 9, and answers 1 and 2 in P1 and P2, stored under the OS's Planílha 5521.
            Assert.Equal("5520|M|Maria|9|1|2", Api.Sql("SELECT CodCliente, Tipo, Contato, NPS, P1, P2 FROM SACPesquisas WHERE CodOS = 5521;"));
            // Once answered, the same link is no longer valid.
            Assert.False((bool)Api.Json((await Api.Get($"api/PesquisaSatisfacao?codRef={link}")).Body)["valido"]);
        }
    }
}
