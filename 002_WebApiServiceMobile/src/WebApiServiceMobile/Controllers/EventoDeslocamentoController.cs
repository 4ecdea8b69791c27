/*
 * Accepts a posted EventoDeslocamento from any authenticated caller and returns what
 * gravarNovoEvento yields, with its two trailing arguments null.
 */
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class EventoDeslocamentoController : ApiController
    {
        [Authorize]
        public EventoDeslocamento PostGravaEventoDeslocamento([FromBody] EventoDeslocamento evento)
        {
            return EventoDeslocamento.gravarNovoEvento(evento, null, null);
        }
    }
}
