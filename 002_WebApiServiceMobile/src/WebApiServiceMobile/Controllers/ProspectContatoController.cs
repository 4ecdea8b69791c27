/*
 * Authorized GET that lists a prospect's contacts by page and filter. The static call takes
 * codProspect before paginacao, the reverse of the action's own order.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class ProspectContatoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<ProspectContato> GetListarProspectsContato(int paginacao, int codProspect, string filtro)
        {
            return ProspectContato.ListarContatos(codProspect, paginacao, filtro);
        }
    }
}
