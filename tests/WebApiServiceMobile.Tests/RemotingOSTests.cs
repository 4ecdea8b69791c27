namespace WebApiServiceMobile.Tests
{
    /// <summary>The remoting classes of field service and monitoring (issue 20), called through the gateway (POST
    /// Gateway.aspx): the technician's service requests and the patrol cars' trips from the Sigma history. Keys 97000-97999.</summary>
    public class RemotingOSTests
    {
        static readonly string Sigma = Path.Combine(Api.RunDir, "www/App_Data/sigma.db");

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

            Assert.Equal("97401", (await Gateway("OSRequisicoes", "verificaRequisicao", 97301)).Body);
            Assert.Equal("970501", (await Gateway("OSRequisicoes", "verificaStatusRequisicao", 97402)).Body);
            Assert.Equal("-1", (await Gateway("OSRequisicoes", "verificaStatusRequisicao", 97403)).Body);

            Assert.Equal((200, "true"), await Gateway("OSRequisicoes", "aceitar", 97401));
            Assert.Equal("1", Api.Sql(@"SELECT Aceito FROM ""OSRequisições"" WHERE CodInterno = 97401"));
            var (status, body) = await Gateway("OSRequisicoes", "aceitar", 97403);
            Assert.Equal(500, status);
            Assert.StartsWith("A requisição já expirou!", (string)Api.Json(body)["error"]);
        }

        [Fact]
        public async Task ThePatrolTripsOfTheMonthComeFromTheSigmaHistory()
        {
            // Company 9721 (unit 972) monitors with Sigma company 9721: shop 97201 had two trips in March, house 97202 one.
            Api.Sql(@"INSERT OR REPLACE INTO Empresas (CodEmpresa, Unidade) VALUES (9721, 972);
                      DELETE FROM ""ConexãoSigma"" WHERE Unidade = 972;
                      INSERT INTO ""ConexãoSigma"" (Unidade, IDSigma, ""TipoConexão"", Servidor, Banco, ""Usuário"", Senha, ""ConexãoPadrão"")
                        VALUES (972, 9721, 0, 'App_Data/sigma.db', 'sigma', 'sa', 'senha', 1);");
            Api.Sql(@"INSERT OR REPLACE INTO dbCENTRAL (CD_CLIENTE, ID_CENTRAL, PARTICAO, ID_EMPRESA, RAZAO) VALUES
                        (97201, '9721', '001', 9721, 'Loja 97201'), (97202, '9722', '001', 9721, 'Casa 97202');
                      INSERT OR REPLACE INTO HISTORICO_FRASE_EVENTO VALUES (97201, 'Disparo de alarme');
                      DELETE FROM HISTORICO_ALARME WHERE CD_CLIENTE IN (97201, 97202);
                      INSERT INTO HISTORICO_ALARME (CD_CLIENTE, CD_EVENTO, CD_FRASE_EVENTO, DT_RECEBIDO, DT_VIATURA_NO_LOCAL, TX_OBSERVACAO_FECHAMENTO) VALUES
                        (97201, 'E130', 97201, '2024-03-01 22:10:00.000', '2024-03-01 22:30:00.000', 'Alarme falso'),
                        (97201, 'E130', 97201, '2024-03-05 01:00:00.000', '2024-03-05 01:20:00.000', 'Porta aberta'),
                        (97202, 'E130', 97201, '2024-03-06 01:00:00.000', '2024-03-06 01:25:00.000', 'Vento'),
                        (97202, 'E130', 97201, '2024-04-02 01:00:00.000', '2024-04-02 01:25:00.000', 'Abril');", Sigma);

            var (status, body) = await Gateway("Deslocamentos", "listaDeslocamentos",
                new[] { new { codEmpresa = 9721, selected = true } }, "2024-03-01", "2024-03-31");
            Assert.Equal(200, status);
            Assert.Equal(new[] { "Loja 97201|2|66.67", "Casa 97202|1|33.33" },
                Api.Json(body).Select(d => $"{d["razao"]}|{d["quantidade"]}|{(string)d["media"]}"));

            (status, body) = await Gateway("Deslocamentos", "listaDeslocamentosSigma", 9721, "2024-03-01", "2024-03-31");
            Assert.Equal(200, status);
            var loja = Api.Json(body)[0];
            Assert.Equal("9721|2", $"{loja["idCentral"]}|{loja["quantidade"]}");
            Assert.Equal(new[] { "Alarme falso", "Porta aberta" }, loja["deslocamentos"].Select(d => (string)d["textoFechamento"]));
        }
    }
}
