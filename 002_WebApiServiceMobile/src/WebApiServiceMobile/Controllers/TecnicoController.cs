/*
 * Exposes one authorized GET endpoint that returns the UltimaPosicaoTecnico list for a supervisor
 * code, without catching errors.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class TecnicoController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<UltimaPosicaoTecnico> retonaDadosTimeline(long codSupervisor)
        {
            return new UltimaPosicaoTecnico().obterListaTecnicos(codSupervisor);            
        }

    }
}
