/*
 * Seeds prospects, contacts, appointments, sales actions and receivables straight into the SQLite
 * file with Api.Sql, then drives AgendaController and Gateway.aspx over HTTP and checks both the
 * JSON answers and the rows the program wrote. Every Agenda call carries the same bearer token,
 * built once from the run's signing key. Each test keeps to its own key range so seeded rows don't
 * meet. Time-only fields travel as DateTime values on 1899-12-30, and the database holds dates as
 * 'yyyy-MM-dd HH:mm:ss.fff' text.
 */
using Newtonsoft.Json.Linq;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The database through the program: a prospect's appointments (AgendaController) written and read back,
    /// and the stand-in's SQL Server semantics (identities, CAST). Keys 7100-7499.</summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Built once, when the class is first used: Api.Token reads chaveToken from the run's
        /// www/Web.config, so the program must already be deployed by then, and the token stays
        /// valid for an hour from that moment.
        /// </summary>
        static readonly string Token = Api.Token("VENDEDOR7101", "Service");

        [Fact]
        public async Task AProspectsAppointmentIsSavedAndListedWithItsTypes()
        {
            // The appointment posted below names contact 7101. The phone is stored here as eleven
            // bare digits and must come back formatted.
            Api.Sql(@"INSERT INTO Prospects (CodProspect, Nome, Unidade) VALUES (7101, 'Mercado Bom Preço', 1);
                      INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome, Fone1) VALUES (7101, 7101, 'Joana', '11987654321');");
            // codAtividade 0 asks for a new appointment. fim is sent equal to hora but read back
            // as 16:00, so the program works it out from hora plus duracao instead of keeping what
            // was posted.
            var agenda = new
            {
                codAtividade = 0, atividade = "R", data = new DateTime(2030, 5, 10), hora = new DateTime(1899, 12, 30, 14, 30, 0), duracao = "01:30:00",
                usuario = "VENDEDOR7101", empresa = "Mercado Bom Preço", contato = "Joana", telefone = "11987654321", status = "A",
                detalhes = "Apresentação do orçamento", codContato = 7101, fim = new DateTime(1899, 12, 30, 14, 30, 0), local = "Rua Ávila, 10"
            };

            // The prospect and the user go in the query string; the appointment goes as the JSON
            // body.
            var (status, body) = await Api.Post("api/Agenda?usuario=VENDEDOR7101&codProspect=7101", agenda, Token);
            Assert.Equal(200, status);
            // Assert.Single requires an array holding just the saved appointment. It is kept to
            // compare with the later read.
            var gravado = Assert.Single(Api.Json(body));

            (status, body) = await Api.Get("api/Agenda?codProspect=7101", Token);
            Assert.Equal(200, status);
            var lido = Assert.Single(Api.Json(body));
            // Both sides went through Api.Json and so carry the same added case-turned names.
            // DeepEquals therefore covers every field the POST returned.
            Assert.True(JToken.DeepEquals(gravado, lido));

            // The id must come back as a JSON integer and be a fresh positive number, not the 0
            // that was posted.
            Assert.Equal(JTokenType.Integer, lido["codAtividade"].Type);
            Assert.True((int)lido["codAtividade"] > 0);
            Assert.Equal(7101, (int)lido["codContato"]);
            Assert.Equal(new DateTime(2030, 5, 10), (DateTime)lido["data"]);
            Assert.Equal(new DateTime(1899, 12, 30, 14, 30, 0), (DateTime)lido["hora"]);
            Assert.Equal("01:30:00", (string)lido["duracao"]);
            Assert.Equal(new DateTime(1899, 12, 30, 16, 0, 0), (DateTime)lido["fim"]);     // the start plus the duration
            Assert.Equal("Apresentação do orçamento", (string)lido["detalhes"]);
            // The eleven digits are split into a bracketed two-digit area code and the remaining
            // nine: 11987654321 becomes (11) 987654321.
            Assert.Equal("(11) 987654321", (string)lido["telefone"]);
            // Read straight from the file, where sqlite3 joins columns with '|'. The duration
            // string 01:30:00 is stored as a time on the 1899-12-30 base date, as hora is.
            Assert.Equal("2030-05-10 00:00:00.000|1899-12-30 01:30:00.000",
                Api.Sql($"SELECT Data, \"Duração\" FROM Agenda WHERE CodAtividade = {(int)lido["codAtividade"]}"));
        }

        [Fact]
        public async Task AnExecutedAppointmentRewritesItsSalesActionWhileReadingIt()
        {
            // gravaAgendamento reads the appointment's sales actions and saves each one on a second connection while the
            // reader is still open.
            Api.Sql(@"INSERT INTO Prospects (CodProspect, Nome, Unidade) VALUES (7201, 'Padaria Sol', 1);
                      INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome) VALUES (7201, 7201, 'Rui');
                      INSERT INTO Agenda (CodAtividade, Atividade, Data, Hora, ""Duração"", ""Usuário"", Status, CodContato, Fim)
                          VALUES (7201, 'R', '2030-06-01 00:00:00.000', '1899-12-30 09:00:00.000', '1899-12-30 00:30:00.000', 'VENDEDOR7101', 'A', 7201, '1899-12-30 09:30:00.000');
                      INSERT INTO ""ProspectsAçãoVendas"" (""CodAção"", Data, Hora, CodProspect, Interesse, Vendedor, Contato, Probabilidade, ""Duração"",
                          ProxContato, ProxContatoHora, ""Descrição"", ""Ação"", Latitude, Longitude, codAtividade)
                          VALUES (7201, '2030-05-20 00:00:00.000', '1899-12-30 10:00:00.000', 7201, 0, 7101, 7201, 60, '1899-12-30 00:45:00.000',
                          '2030-06-01 00:00:00.000', '1899-12-30 09:00:00.000', '  Retorno  ', 0, -23.5, -46.6, 7201);");
            // Status X marks the appointment as executed. The seeded sales action 7201 points back
            // to it through codAtividade 7201.
            var agenda = new
            {
                codAtividade = 7201, atividade = "R", data = new DateTime(2030, 6, 1), hora = new DateTime(1899, 12, 30, 9, 0, 0), duracao = "00:30:00",
                usuario = "VENDEDOR7101", status = "X", codContato = 7201, fim = new DateTime(1899, 12, 30, 9, 0, 0)
            };

            var (status, body) = await Api.Post("api/Agenda?usuario=VENDEDOR7101&codProspect=7201", agenda, Token);
            Assert.Equal(200, status);
            // The answer echoes the saved appointment with its new status.
            Assert.Equal("X", (string)Assert.Single(Api.Json(body))["status"]);
            // After the save, the sales action's description is trimmed from '  Retorno  ' and
            // ProxContato is reduced to the bare 1899-12-30 base date. Duration, probability and
            // the link to the appointment stay as seeded.
            Assert.Equal("Retorno|1899-12-30 00:00:00.000|1899-12-30 00:45:00.000|60|7201",
                Api.Sql("SELECT \"Descrição\", ProxContato, \"Duração\", Probabilidade, codAtividade FROM \"ProspectsAçãoVendas\" WHERE \"CodAção\" = 7201"));
        }

        [Fact]
        public async Task ADeletedAppointmentsIdIsNotGivenAgain()
        {
            // As SQL Server's IDENTITY: the next appointment gets a new id, not the top one just deleted (a sales action may still name it).
            Api.Sql(@"INSERT INTO Prospects (CodProspect, Nome, Unidade) VALUES (7301, 'Auto Peças Leste', 1);
                      INSERT INTO ProspectsContatos (CodContato, CodProspect, Nome) VALUES (7301, 7301, 'Célia');");
            var agenda = new
            {
                codAtividade = 0, atividade = "R", data = new DateTime(2030, 7, 1), hora = new DateTime(1899, 12, 30, 10, 0, 0), duracao = "00:30:00",
                usuario = "VENDEDOR7101", status = "A", codContato = 7301, fim = new DateTime(1899, 12, 30, 10, 0, 0)
            };
            // The same body is posted twice with codAtividade 0. The first answer gives the new
            // id.
            int primeiro = (int)Assert.Single(Api.Json((await Api.Post("api/Agenda?usuario=VENDEDOR7101&codProspect=7301", agenda, Token)).Body))["codAtividade"];
            // DELETE carries the id in a JSON body, and the program answers with an empty array.
            var (status, body) = await Api.Send(HttpMethod.Delete, "api/Agenda?usuario=VENDEDOR7101&codProspect=7301", "{\"codAtividade\": " + primeiro + "}", Token);
            Assert.Equal((200, "[]"), (status, body));

            int segundo = (int)Assert.Single(Api.Json((await Api.Post("api/Agenda?usuario=VENDEDOR7101&codProspect=7301", agenda, Token)).Body))["codAtividade"];
            // If the first appointment got 500, the second must get 501 even though 500 was
            // deleted. This holds because the tests run one at a time, so nothing else inserts in
            // between.
            Assert.Equal(primeiro + 1, segundo);
        }

        [Fact]
        public async Task ANumberCastComparesWithTextAsANumber()
        {
            // Funcoes.DCount through the gateway: CAST(Empresa AS DECIMAL) = '07401' is company 7401, as SQL Server converts the text.
            Api.Sql(@"DELETE FROM ContasReceber WHERE Empresa IN (7401, 74010);
                      INSERT INTO ContasReceber (CodInterno, Empresa, Cliente) VALUES (7401, 7401, 7401), (7402, 7401, 7402), (7403, 74010, 7403);");
            // Rows from earlier runs are cleared first. Two receivables are then in company 7401
            // and one in 74010. '07401' read as the number 7401 matches only the first two, so
            // DCount must count 2.
            var (status, body) = await Api.Post("Gateway.aspx", new { service = "Funcoes", method = "DCount", args = new[] { "CodInterno", "ContasReceber", "CAST(Empresa AS DECIMAL) = '07401'" } });
            // The count comes back as a bare JSON number with no wrapper.
            Assert.Equal((200, "2"), (status, body));
        }
    }
}
