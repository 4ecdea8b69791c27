namespace WebApiServiceMobile.Tests
{
    /// <summary>POST /token: the sign-in of each role and the bearer token that [Authorize] reads.</summary>
    public class SignInTests
    {
        // The password as the product stores it (Senhas.SenhaSis, Clientes.SenhaOnline): Funcoes.CriptografaSenha
        // shifts each character by 23 (capitals and digits stay in ASCII).
        static string Armazenada(string senha) => new string(senha.Select(c => (char)(c + 23)).ToArray());

        const string AcaoService = "api/ValidaVersao";   // LoginController, [Authorize(Roles = "Service")]

        [Fact]
        public async Task ServiceSignInGetsATokenThatOpensAServiceAction()
        {
            Api.Sql($"INSERT OR REPLACE INTO Senhas (\"IDUsuário\", \"Usuário\", EmailCadastro, SenhaSis) VALUES (91401, 'tecnico.token', 'tecnico.token@exemplo.com.br', '{Armazenada("SENHA12")}');");

            var (status, body) = await Api.SignIn("Service", "tecnico.token", "senha12");
            Assert.Equal(200, status);
            Assert.Equal("bearer", (string)Api.Json(body)["token_type"]);
            Assert.Equal(200, (await Api.Get(AcaoService, (string)Api.Json(body)["access_token"])).Status);

            (status, body) = await Api.SignIn("Service", "tecnico.token", "outra");
            Assert.Equal(400, status);
            Assert.Equal("Usuário e/ou senha incorretos, verifique e tente novamente", (string)Api.Json(body)["error_description"]);
        }

        [Fact]
        public async Task NoTokenABadTokenOrAnotherRoleGets401()
        {
            Assert.Equal(401, (await Api.Get(AcaoService)).Status);
            Assert.Equal(401, (await Api.Get(AcaoService, Api.Token("91402", "Portal"))).Status);
            Assert.Equal(401, (await Api.Get(AcaoService, Api.Token("tecnico.token", "Service") + "x")).Status);
        }

        [Fact]
        public async Task PortalSignInIsRefusedByTheLicenceCheck()
        {
            // A customer with its portal password, in a unit whose portal is set up but whose module mask (ModLib)
            // doesn't enable the portal: the vendor licence (stand-in: always refuses) decides, and refuses.
            Api.Sql($@"INSERT OR REPLACE INTO Unidades (CodUnidade, Unidade, ModLib) VALUES (914, 'Unidade 914', 'XXXXXXXXXXXXX');
                       INSERT OR REPLACE INTO ConfiguracoesPortal (CodInterno, Uni_Codigo) VALUES (914, 914);
                       INSERT OR REPLACE INTO Clientes (CodCliente, Nome, Unidade, CGCCPF, Email, SenhaOnline)
                       VALUES (91402, 'Cliente do portal', 914, '123.456.789-09', 'cliente.portal@exemplo.com.br', '{Armazenada("PORTAL1")}');");

            var (status, body) = await Api.SignIn("Portal", "91402", "PORTAL1");
            Assert.Equal(400, status);
            Assert.Matches("Sistema indisponível|Módulo não contratado|versão de contrato", (string)Api.Json(body)["error_description"]);
        }
    }
}
