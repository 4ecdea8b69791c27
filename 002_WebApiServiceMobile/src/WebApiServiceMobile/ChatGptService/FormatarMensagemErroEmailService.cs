using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace WebApiServiceMobile.ChatGptService
{
    /// <summary>
    /// Reescreve, pelo ChatGPT, o erro de envio de e-mail em uma mensagem que o usuário entenda.
    /// Endereço, chave e modelo vêm do appSettings (ChatGptUrl, ChatGptApiKey, ChatGptModelo); sem
    /// eles, ou se o serviço falhar, a mensagem original é devolvida.
    /// </summary>
    public static class FormatarMensagemErroEmailService
    {
        public static async Task<string> GerarMensagemFormatada(string origem, string mensagem)
        {
            string url = ConfigurationManager.AppSettings["ChatGptUrl"];
            string chave = ConfigurationManager.AppSettings["ChatGptApiKey"];

            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(chave))
                return mensagem;

            try
            {
                var corpo = new
                {
                    model = ConfigurationManager.AppSettings["ChatGptModelo"] ?? "gpt-4o-mini",
                    messages = new[]
                    {
                        new MessageGptModel { Role = "system", Content = "Explique em português, em uma ou duas frases e sem termos técnicos, o erro ocorrido ao enviar um e-mail e o que o usuário pode verificar na configuração de e-mail." },
                        new MessageGptModel { Role = "user", Content = $"Origem: {origem}\nErro: {mensagem}" }
                    }
                };

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", chave);

                    var resposta = await client.PostAsync(url, new StringContent(JsonSerializer.Serialize(corpo), Encoding.UTF8, "application/json"));
                    resposta.EnsureSuccessStatusCode();

                    using (var json = JsonDocument.Parse(await resposta.Content.ReadAsStringAsync()))
                    {
                        var escolha = JsonSerializer.Deserialize<ChoicesGptModel>(json.RootElement.GetProperty("choices")[0].GetRawText());
                        return string.IsNullOrWhiteSpace(escolha?.Message?.Content) ? mensagem : escolha.Message.Content.Trim();
                    }
                }
            }
            catch (Exception)
            {
                return mensagem;
            }
        }
    }
}
