/*
 * Exposes one public static entry point per remote operation: getting a token from an email and
 * password, and sending text or media either in a V1 form keyed by an API key and agent or in a V4
 * form keyed by a token. Each call returns the controller's SyvaniaCommandResult as is, so callers
 * check that result for the outcome.
 */
using BrariFen.Commands.Results;
using BrariFen.Controllers;

namespace BrariFen
{
    /// <summary>
    /// Static facade that holds no state. Every method forwards its arguments unchanged to
    /// SyvaniaController, so validation and error handling live there.
    /// </summary>
    public class Syvania
    {
        public static SyvaniaCommandResult GetToken(string urlBase, string email, string senha)
        {
            return SyvaniaController.GetToken(urlBase, email, senha);
        }

        public static SyvaniaCommandResult SendMessageV1(string urlBase, string apiKey, string canal, string agente, string telefone, string mensagem, bool manterSessaoAberta = false)
        { return SyvaniaController.SendMessageV1(urlBase, apiKey, canal, agente, telefone, mensagem, manterSessaoAberta); }

        /// <summary>
        /// caminhoArquivo is passed through as a path string, and this layer never opens or checks
        /// the file.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV1(string urlBase, string apiKey, string canal, string agente, string telefone, string caminhoArquivo, bool manterSessaoAberta = false)
        { return SyvaniaController.SendMediaV1(urlBase, apiKey, canal, agente, telefone, caminhoArquivo, manterSessaoAberta); }

        /// <summary>
        /// Optional template, agent and attendance arguments default to empty strings rather than
        /// null, and reach the controller that way.
        /// </summary>
        public static SyvaniaCommandResult SendMessageV4Plus(string urlBase, string token, string canal, string telefone, int fecharSessao, string nome, string email, string finalNumber, string jsonVariaveis, string hsmTemplateName = "", string agent = "", string attendanceId = "")
        { return SyvaniaController.SendMessageV4Plus(urlBase, token, canal, telefone, fecharSessao, nome, email, finalNumber, jsonVariaveis, hsmTemplateName, agent, attendanceId); }

        public static SyvaniaCommandResult SendMessageV4(string urlBase, string token, string canal, string telefone, string mensagem, int fecharSessao, string agent = "", string attendanceId = "")
        { return SyvaniaController.SendMessageV4(urlBase, token, canal, telefone, mensagem, fecharSessao, agent, attendanceId); }

        /// <summary>
        /// Unlike SendMessageV4, fecharSessao is optional here and defaults to 1, so leaving it out
        /// passes 1 to the controller.
        /// </summary>
        public static SyvaniaCommandResult SendMediaV4(string urlBase, string token, string canal, string telefone, string caminhoArquivo, string legenda, int fecharSessao = 1, string agent = "", string attendanceId = "")
        { return SyvaniaController.SendMediaV4(urlBase, token, canal, telefone, caminhoArquivo, legenda, fecharSessao, agent, attendanceId); }
    }
}
