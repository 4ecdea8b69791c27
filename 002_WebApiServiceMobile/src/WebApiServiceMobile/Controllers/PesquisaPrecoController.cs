/*
 * Authorized GET endpoint for a paged, filtered product search under an empresa and a price table,
 * delegated to Models.V2.Orcamento. Each call first writes an alert log entry with its arguments.
 * Failures are logged and rethrown as a new Exception carrying the original message.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Controllers
{
    public class PesquisaPrecoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<OrcamentosProdutos> GetListarProdutosFiltro(int paginacao, int empresa, int codTabela, string filtro)
        {
            try
            {
                LogHandler.WriteAlertLog($@"GetListarProspectsFiltro({paginacao}, {empresa}, {codTabela}, {filtro})", "PesquisaPreco");

                // The last argument is fixed at 0 for this search, and paginacao is passed after
                // codTabela, not in the action's own order.
                return new Models.V2.Orcamento().BuscaProdutoExecuta(filtro, empresa, codTabela, paginacao, 0);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($@"ProspectController: GetListarProspectsFiltro => {ex.Message}");
            }
        }
    }
}
