/*
 * Sends an SMS by reading the gateway credentials and provider code from configuration, then
 * dispatching on that code. Only the provider code "6" reaches a real sender, SmsInsideService.
 * Every other outcome returns a BadRequest result with a message, without throwing.
 */
using System.Net;

namespace WebApiServiceMobile.Controllers.Sms.Commands
{
    public class SmsHandler
    {
        /// <summary>
        /// These provider codes are compared as exact strings against the trimmed empresa value
        /// read from configuration.
        /// </summary>
        private const string HUMAN = "1";
        private const string COMUNIKA = "2";
        private const string ATEC = "3";
        private const string DISPATCHER = "4";
        private const string SONA = "5";
        private const string SMS_INSIDE = "6";

        public static EnviarSmsCommandResult EnviarSms(EnviarSmsCommand commnd)
        {
            // Each setting is the Descreve column of DadosEntidades for entity 104 under a trimmed
            // Codigo. ISNULL turns a null column into '', and the value is trimmed again after
            // ToString.
            var email = Funcoes.Pesquisa("ISNULL(Descreve, '')", "DadosEntidades", "CodEntidade = 104 AND LTRIM(RTRIM(Codigo)) = '0001account'", false).ToString().Trim();
            var senha = Funcoes.Pesquisa("ISNULL(Descreve, '')", "DadosEntidades", "CodEntidade = 104 AND LTRIM(RTRIM(Codigo)) = '0001code'", false).ToString().Trim();
            var empresa = Funcoes.Pesquisa("ISNULL(Descreve, '')", "DadosEntidades", "CodEntidade = 104 AND LTRIM(RTRIM(Codigo)) = '0001empresa'", false).ToString().Trim();

            // The provider code is checked before the credentials, so a missing code reports a
            // configuration error even when the email and password are also blank.
            if (string.IsNullOrWhiteSpace(empresa))
            {
                return new EnviarSmsCommandResult
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Result = "Configuração do provider de envio de sms inválido"
                };
            }

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(senha))
            {
                return new EnviarSmsCommandResult
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Result = "Email ou Senha inválidos"
                };
            }

            // Matching is exact text. A stored " 6" is trimmed to "6" and matches, but "06" falls
            // through to default.
            switch (empresa)
            {
                case HUMAN:
                    return new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = "Integração com o provider Human não implementada"
                    };
                case COMUNIKA:
                    return new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = "Integração com o provider Comunika não implementada"
                    };
                case ATEC:
                    return new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = "Integração com o provider Atec não implementada"
                    };
                case DISPATCHER:
                    return new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = "Integração com o provider Dispatcher não implementada"
                    };
                case SONA:
                    return new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = "Integração com o provider Sona não implementada"
                    };
                case SMS_INSIDE:
                    // Only this branch contacts a gateway. It passes the stored credentials and
                    // the command's phone and message, and any exception from the service
                    // propagates to the caller.
                    return Services.SmsInsideService.ProcessarEnvioSms(email, senha, commnd.Telefone, commnd.Mensagem);
                default:
                    // The default message echoes the unmatched provider value, which helps
                    // identify a misconfigured code.
                    return new EnviarSmsCommandResult
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Result = $"Integração com a empresa {empresa} não implementada"
                    };
            }
        }
    }
}
