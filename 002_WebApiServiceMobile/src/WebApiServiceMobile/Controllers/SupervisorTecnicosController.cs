/*
 * Lists a supervisor group's technicians and their order activity by delegating to Supervisor. The
 * activity call is a POST that takes the technician codes in the body.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Supervisor;

namespace WebApiServiceMobile.Controllers
{
    public class SupervisorTecnicosController : ApiController
    {
        [HttpGet, Authorize]
        public List<Tecnico> GetTecnicos(int codGetec)
        {
            return Supervisor.ListaTecnicosPorGetec(codGetec);
        }

        [HttpPost, Authorize]
        public StatusTecnicos GetAtividadesOSsTecnicos(int codGetec, int unidade, string filtro, [FromBody]List<int> tecnicos)
        {
            return listaAtividadesTecnicos(codGetec, unidade, filtro, tecnicos);
        }
    }
}
