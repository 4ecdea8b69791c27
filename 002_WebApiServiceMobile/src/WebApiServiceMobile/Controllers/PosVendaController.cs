/*
 * Authorized endpoints to list, read titles for, save and delete PosVenda records, where the alias
 * inside the namespace selects the Models.V2 type. Each action writes an alert log line, then
 * delegates to a new PosVenda instance without any try/catch. Save and delete both return a list
 * of PosVenda, not a single record.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    using PosVenda = WebApiServiceMobile.Models.V2.PosVenda;

    public class PosVendaController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<PosVenda> listaPosVenda(int cliente)
        {
            LogHandler.WriteAlertLog($@"listaPosVenda({cliente})", "PosVenda");

            return new PosVenda().listaPosVenda(cliente);
        }

        [Authorize]
        [HttpGet]
        public List<PosVenda.Entidade> listaTitulos()
        {
            LogHandler.WriteAlertLog("listaTitulos()", "PosVenda");

            return new PosVenda().listaTitulos();
        }

        [Authorize]
        [HttpPost]
        public List<PosVenda> gravarPosVenda([FromBody] PosVenda jsonPosVenda)
        {
            // Reading codInterno for the log dereferences the body, so a request without a body
            // fails here before the model runs.
            LogHandler.WriteAlertLog($@"gravarPosVenda(cod pos venda: {jsonPosVenda.codInterno})", "PosVenda");

            return new PosVenda().gravaPosVenda(jsonPosVenda);
        }

        [Authorize]
        [HttpDelete]
        public List<PosVenda> excluirPosVenda([FromBody] PosVenda jsonPosVenda)
        {
            LogHandler.WriteAlertLog($@"excluirPosVenda(cod pos venda: {jsonPosVenda.codInterno})", "PosVenda");

            // This delete is also driven by a request body on HTTP DELETE, and the whole record is
            // handed to excluiPosVenda.
            return new PosVenda().excluiPosVenda(jsonPosVenda);
        }


    }
}
