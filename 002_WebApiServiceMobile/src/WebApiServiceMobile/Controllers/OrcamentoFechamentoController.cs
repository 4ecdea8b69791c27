/*
 * Runs the checks used when closing a budget, open to any authenticated user. validaProdutos
 * checks the products of a posted budget, and validaAcaoVendaEfetiva checks a prospect. Both log
 * the call and delegate to a new Orcamento.
 */
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class OrcamentoFechamentoController : ApiController
    {
        [Authorize]
        [System.Web.Http.HttpPost]
        public object validaProdutos([FromBody] Orcamento orcamento)
        {
            LogHandler.WriteAlertLog($"validaProdutos(num orçamento: {orcamento.numOrcamento})", "OrcamentoFechamento");
            return new Orcamento().ValidaProdutos(orcamento);
        }

        [Authorize]
        [System.Web.Http.HttpGet]
        public bool validaAcaoVendaEfetiva(int codProspect)
        {
            LogHandler.WriteAlertLog($"validaAcaoVendaEfetiva({codProspect})", "OrcamentoFechamento");
            return new Orcamento().ValidaAcaoVendaEfetiva(codProspect);
        }
    }
}
