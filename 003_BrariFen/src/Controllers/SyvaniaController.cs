/*
 * Guards each SyvaniaService call with input checks. Every method builds a new
 * SyvaniaCommandResult and appends a Notification for each required string that is null or empty
 * and for each malformed phone number. If any notification exists, it returns that result with
 * Success false and a fixed message. Only when the list is empty does it call the service method
 * of the same name and return what the service gives back. GetToken takes a URL, e-mail and
 * password, the V1 and V3 sends take an apiKey, and the V4 sends take a token. All methods are
 * static and share no state.
 */
using BrariFen.Commands.Results;
using BrariFen.Services;
using System;
using System.Linq;

namespace BrariFen.Controllers
{
    /// <summary>
    /// Validates caller input before anything reaches SyvaniaService; every public method collects
    /// all failures first, so one call reports every missing or malformed parameter together
    /// instead of stopping at the first.
    /// </summary>
    internal class SyvaniaController
    {
        /// <summary>
        /// Checks only that each of the three values is non-null and non-empty, so whitespace-only
        /// values pass and reach the service as given. Example: urlBase null and senha empty yield
        /// two notifications and no service call.
        /// </summary>
        public static SyvaniaCommandResult GetToken(string urlBase, string email, string senha)
        {
            // A fresh result for every call, so notifications never leak between calls or methods.
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(email))
            {
                result.Notifications.Add(new Notification { Message = "Informe o E-mail do cliente" });
            }
            if (string.IsNullOrEmpty(senha))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Senha do cliente" });
            }
            // Any notification short-circuits: the service is never reached, Success is set false
            // explicitly, and StatusCode, Token and Response keep their defaults (0 and null).
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            // On valid input the service's own result object is returned, and the one built above
            // is discarded.
            return SyvaniaService.GetToken(urlBase, email, senha);
        }

        /// <summary>
        /// Validates urlBase, apiKey, canal, telefone and mensagem. agente and manterSessaoAberta
        /// are passed through unchecked, so agente may be null or empty.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV1(string urlBase, string apiKey, string canal, string agente, string telefone, string mensagem, bool manterSessaoAberta)
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(apiKey))
            {
                result.Notifications.Add(new Notification { Message = "Informe a ApiKey do cliente" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            // Phone rules, repeated in every send method: the branches are exclusive, so a phone
            // adds at most one notification. Null or empty asks for the phone. Otherwise the
            // trimmed value must not start with + and must start with 55.
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            if (string.IsNullOrEmpty(mensagem))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Mensagem" });
            }
            // Failures accumulate in the order checked, so Notifications lists them top to bottom
            // as they appear in this method.
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            return SyvaniaService.SendMessageV1(urlBase, apiKey, canal, agente, telefone, mensagem, manterSessaoAberta);
        }

        /// <summary>
        /// Same checks as SendMessageV1, with caminhoArquivo in place of mensagem. Only its
        /// emptiness is tested, not whether the path exists.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV1(string urlBase, string apiKey, string canal, string agente, string telefone, string caminhoArquivo, bool manterSessaoAberta)
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(apiKey))
            {
                result.Notifications.Add(new Notification { Message = "Informe a ApiKey do cliente" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            if (string.IsNullOrEmpty(caminhoArquivo))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Caminho do Arquivo" });
            }
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            // manterSessaoAberta is forwarded as is; false is a valid value and never triggers a
            // notification.
            return SyvaniaService.SendMediaV1(urlBase, apiKey, canal, agente, telefone, caminhoArquivo, manterSessaoAberta);
        }


        /// <summary>
        /// Same validation as SendMessageV1, but there is no session flag to forward, and agente
        /// stays unchecked.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV3(string urlBase, string apiKey, string canal, string agente, string telefone, string mensagem)
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(apiKey))
            {
                result.Notifications.Add(new Notification { Message = "Informe a ApiKey do cliente" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            if (string.IsNullOrEmpty(mensagem))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Mensagem" });
            }
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            return SyvaniaService.SendMessageV3(urlBase, apiKey, canal, agente, telefone, mensagem);
        }

        /// <summary>
        /// Mirrors SendMediaV1 without manterSessaoAberta. The file path is checked only for null
        /// or empty.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV3(string urlBase, string apiKey, string canal, string agente, string telefone, string caminhoArquivo)
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(apiKey))
            {
                result.Notifications.Add(new Notification { Message = "Informe a ApiKey do cliente" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            if (string.IsNullOrEmpty(caminhoArquivo))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Caminho do Arquivo" });
            }
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            return SyvaniaService.SendMediaV3(urlBase, apiKey, canal, agente, telefone, caminhoArquivo);
        }


        /// <summary>
        /// Authenticates with token instead of apiKey and takes no mensagem; the content comes from
        /// jsonVariaveis. nome, email, finalNumber, fecharSessao and the three optional strings are
        /// forwarded unchecked, and the optional ones default to empty strings rather than null.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV4Plus(string urlBase, string token, string canal, string telefone, int fecharSessao, string nome, string email, string finalNumber,string jsonVariaveis, string hsmTemplateName = "", string agent = "", string attendanceId = "")
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            // jsonVariaveis is checked first, so its notification leads the list. Its content is
            // not parsed here, so any non-empty text, even text that is not valid JSON, passes.
            if (string.IsNullOrEmpty(jsonVariaveis))
            {
                result.Notifications.Add(new Notification { Message = "Informe as variáveis do template." });
            }
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(token))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Token" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }

            // The service receives a fixed by of 1 from this entry point, and callers cannot set
            // it.
            int by = 1;
            return SyvaniaService.SendMessageV4Plus(urlBase, token, canal, telefone, fecharSessao, nome, email, finalNumber, jsonVariaveis, by, hsmTemplateName, agent, attendanceId);
        }

        /// <summary>
        /// Token-based send of plain text that validates urlBase, token, canal, telefone and
        /// mensagem. fecharSessao can be any int and is not range-checked, and agent and
        /// attendanceId default to empty strings.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV4(string urlBase, string token, string canal, string telefone, string mensagem, int fecharSessao, string agent = "", string attendanceId = "")
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(token))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Token" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            if (string.IsNullOrEmpty(mensagem))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Mensagem" });
            }
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            // agent and attendanceId are forwarded as given, or as empty strings when the caller
            // omits them.
            return SyvaniaService.SendMessageV4(urlBase, token, canal, telefone, mensagem, fecharSessao, agent, attendanceId);
        }
        /// <summary>
        /// Unlike SendMessageV4, agent and attendanceId have no defaults, so callers must pass
        /// them, yet neither is validated. legenda is optional in effect: null or empty goes
        /// straight to the service.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV4(string urlBase, string token, string canal, string telefone, string caminhoArquivo, string legenda, int fecharSessao, string agent, string attendanceId)
        {
            SyvaniaCommandResult result = new SyvaniaCommandResult();
            if (string.IsNullOrEmpty(urlBase))
            {
                result.Notifications.Add(new Notification { Message = "Informe a Url do cliente" });
            }
            if (string.IsNullOrEmpty(token))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Token" });
            }
            if (string.IsNullOrEmpty(canal))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Canal do cliente" });
            }
            if (string.IsNullOrEmpty(telefone))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Telefone do cliente" });
            }
            else if (telefone.Trim().StartsWith("+", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            else if (!telefone.Trim().StartsWith("55", StringComparison.Ordinal))
            {
                result.Notifications.Add(new Notification { Message = "Telefone informado ( " + telefone + " ) não atende a formatação. (Código do país + DDD + telefone / ex. 5545123456789)" });
            }
            // Only the emptiness of the path is tested, so a missing file is not detected here.
            if (string.IsNullOrEmpty(caminhoArquivo))
            {
                result.Notifications.Add(new Notification { Message = "Informe o Caminho do Arquivo" });
            }
            // The failure result carries the same fixed Message as every other method, so callers
            // tell causes apart only through Notifications.
            if (result.Notifications.Any())
            {
                result.Success = false;
                result.Message = "Parâmentros inválidos";
                return result;
            }
            return SyvaniaService.SendMediaV4(urlBase, token, canal, telefone, caminhoArquivo, legenda, fecharSessao, agent, attendanceId);
        }
    }
}
