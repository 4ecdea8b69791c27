/*
 * Saves a posted OSEventosTecnico through gravaEvento, passing null for both extra arguments, and
 * returns its boolean result.
 */
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class OsEventoTecnicoController : ApiController
    {
        [HttpPost]
        [Authorize]
        public bool PostGravarEventoDeslocamentoTecnico([FromBody] OSEventosTecnico evento)
        {
            return evento.gravaEvento(null, null);
        }
    }
}
