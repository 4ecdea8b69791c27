/*
 * Serves one authorized GET that writes an alert-log entry with its arguments and returns the
 * AcompanhamentoInstalacao list built by the model's static method for a vendedor, page and
 * status.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class AcompanhamentoInstalacaoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<AcompanhamentoInstalacao> listaAcompanhamentoInstalacao(int vendedor, int paginacao, char status = 'A')
        {
            // This is logged before the query runs and there is no catch, so a failing lookup
            // still leaves this entry and its exception goes to the framework.
            LogHandler.WriteAlertLog($"listaAcompanhamentoInstalacao({vendedor}, {paginacao}, {status})", "AcompanhamentoInstalacao");
            return AcompanhamentoInstalacao.listaAcompanhamentoInstalacao(vendedor, paginacao, status);
        }
    }
}
