namespace WebApiServiceMobile.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task TheProgramAnswersThroughWebApi()
        {
            var (status, body) = await Api.Get("api/TesteConexao");
            Assert.Contains("No HTTP resource was found", body);
        }
    }
}
