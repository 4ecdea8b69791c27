/*
 * Serves authorized HTTP endpoints that list, delete and save the contacts of a prospect. Each
 * endpoint writes an alert log entry under "ProspectContatos" and then hands the work to a static
 * ProspectContato method.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile;
using WebApiServiceMobile.Models.V2;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Controllers
{
    public class ProspectsContatosController : ApiController
    {
        [Authorize, HttpGet]
        public List<ProspectContato> ListaContatosProspects(int codProspect)
        {
            LogHandler.WriteAlertLog(string.Format("ListaContatosProspects({0})", codProspect),"ProspectContatos");
            // Makes the same call as the paginated endpoint, but with a fixed paging value of 9999
            // and an empty filter.
            return ProspectContato.ListarContatos(codProspect, 9999,"");
        }

        [Authorize, HttpGet]
        public List<ProspectContato> ListaContatosProspectsPaginado(int codProspect, int paginacao, string filtro)
        {
            LogHandler.WriteAlertLog(string.Format("ListaContatosProspectsPaginado({0}, {1}, {2})", codProspect, paginacao, filtro), "ProspectContatos");
            return ProspectContato.ListarContatos(codProspect, paginacao, filtro);
        }

        [Authorize, HttpDelete]
        public bool DeletaContatosProspects([FromBody] ProspectContato contato)
        {
            // The log shows the prospect code, but the deletion uses codContatoProspect, so the
            // body must carry the contact's own code. A null body throws here, before any
            // deletion.
            LogHandler.WriteAlertLog(string.Format("DeletaContatosProspects( cod prospect: {0})", contato.codProspect), "ProspectContatos");
            return ProspectContato.ExcluirContatos(contato.codContatoProspect);
        }

        [Authorize, HttpPost]
        public string SalvaContatosProspects([FromBody] ProspectContato contato)
        {
            LogHandler.WriteAlertLog(string.Format("SalvaContatosProspects( cod prospect: {0})", contato.codProspect), "ProspectContatos");
            // Returns the string from GravarContatos unchanged.
            return ProspectContato.GravarContatos(contato);
        }
    }
}
