/*
 * Authorized Web API endpoints that list, fetch, delete and save AcaoDeVenda records. Each action
 * writes an alert log entry under the "AcaoDeVenda" category and then passes its arguments to a
 * new AcaoDeVenda instance, returning that result unchanged. No state is shared between requests.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class AcaoDeVendaController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<AcaoDeVenda> listaAcaoDeVenda(int codProspect, int paginacao, string filtro)
        {
            // The arguments are interpolated into the log text, and a null filtro prints as an
            // empty string.
            LogHandler.WriteAlertLog($"listaAcaoDeVenda({codProspect}, {paginacao}, {filtro})", "AcaoDeVenda");
            return new AcaoDeVenda().listarAcaoVendas(codProspect, paginacao, filtro);
        }

        [Authorize]
        [HttpGet]
        public AcaoDeVenda listaAcaoDeVendaById(int codProspect, int codAcao)
        {
            LogHandler.WriteAlertLog($"listaAcaoDeVendaById({codProspect}, {codAcao})", "AcaoDeVenda");
            return new AcaoDeVenda().listarAcaoVendasById(codProspect, codAcao);
        }

        [Authorize]
        [HttpDelete]
        public bool excluiAcaoDeVenda([FromBody] AcaoDeVenda acaoDeVenda)
        {
            // The code reads codAcaoVendas from the request body before the delete, so this step
            // needs a body to be bound.
            LogHandler.WriteAlertLog($"excluiAcaoDeVenda(Cod ação: {acaoDeVenda.codAcaoVendas})", "AcaoDeVenda");
            return new AcaoDeVenda().excluirAcaoVenda(acaoDeVenda);
        }

        [Authorize]
        [HttpPost]
        public int savaAcaoDeVenda([FromBody] AcaoDeVenda acaoDeVenda)
        {
            LogHandler.WriteAlertLog($"listaAcaoDeVenda(Cod ação:{acaoDeVenda.codAcaoVendas})", "AcaoDeVenda");
            return new AcaoDeVenda().gravarAcoesVendas(acaoDeVenda);
        }
    }
}
