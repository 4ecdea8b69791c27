/*
 * Accepts a batch of displacement records and events from the mobile app and hands both lists to
 * sincronizaDados, returning its dadosSincroniza result.
 */
using System.Web.Http;
using WebApiServiceMobile.Models;
using static WebApiServiceMobile.Models.DeslocamentoMobile;

namespace WebApiServiceMobile.Controllers
{
    public class SincronizaDadosDeslocamentoController : ApiController
    {
        [Authorize]
        public dadosSincroniza PostGravarDeslocamentoEvento([FromBody] dadosSincroniza dadosSincronizar)
        {
            return sincronizaDados(dadosSincronizar.deslocamentos, dadosSincronizar.eventos);
        }
    }
}
