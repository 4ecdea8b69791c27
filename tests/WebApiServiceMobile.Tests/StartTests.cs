/*
 * Calls the two connection probes without a token: api/TesteConexao answers a bare true, and
 * api/Conexao answers JSON whose StatusConexao is true.
 */
namespace WebApiServiceMobile.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task TheConnectionProbesAnswer()
        {
            var (status, body) = await Api.Get("api/TesteConexao");
            Assert.Equal(200, status);
            Assert.Equal("true", body);

            (status, body) = await Api.Get("api/Conexao");
            Assert.Equal(200, status);
            Assert.True((bool)Api.Json(body)["StatusConexao"]);
        }
    }
}
