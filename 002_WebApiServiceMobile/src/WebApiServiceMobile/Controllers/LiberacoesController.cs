/*
 * Handles release records: creating, deleting, approving with a password and checking status, each
 * by calling Liberacoes and returning its plain result. Every action first writes an alert log
 * entry. No action has a try/catch, so exceptions propagate to the Web API pipeline instead of
 * being turned into a message.
 */
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class LiberacoesController : ApiController
    {
        [Authorize]
        [HttpPost]
        public int GravarLiberacao([FromBody] Liberacoes.ParametrosGravacaoMobile liberacao)
        {
            Handlers.LogHandler.WriteAlertLog("GravarLiberacao()", "Liberacoes");
            return Liberacoes.GeraLiberacao(liberacao.unidade, liberacao.usuario, liberacao.mensagem, liberacao.nivel);
        }

        [Authorize]
        [HttpDelete]
        public int DeleteLiberacao(int codLiberacao)
        {
            Handlers.LogHandler.WriteAlertLog($"DeleteLiberacao({codLiberacao})", "Liberacoes");
            return new Liberacoes().removeLiberacao(codLiberacao);
        }

        /// <summary>
        /// numOrcamento and codEmpresa default to 0 when the query string omits them, and that
        /// value is forwarded as is.
        /// </summary>
        [HttpPut]
        public bool Liberar([FromBody] Liberacoes.ParametrosLiberacaoMobile liberacao, int numOrcamento = 0, int codEmpresa = 0)
        {
            Handlers.LogHandler.WriteAlertLog("Liberar()", "Liberacoes");
            return Liberacoes.Liberar(liberacao.codigo, liberacao.senha, liberacao.unidade, liberacao.usuario, numOrcamento, codEmpresa);
        }

        [HttpGet]
        public string CheckStatus(int codigoLiberacao, int numOrcamento = 0, int codEmpresa = 0)
        {
            Handlers.LogHandler.WriteAlertLog($"CheckStatus({codigoLiberacao},{numOrcamento},{codEmpresa})", "Liberacoes");
            return new Liberacoes().retornaStatus(codigoLiberacao, numOrcamento, codEmpresa);
        }
    }
}
