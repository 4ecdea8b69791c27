/*
 * Portal-only POST that passes a list of EventoMonitoramento items and tipoConexao (default 0) to
 * gerarPDF and returns its string.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class EventosMonitoramentoController : ApiController
    {
        [HttpPost]
        [Authorize(Roles = "Portal")]
        public string imprimir([FromBody] List<EventosMonitoramento.EventoMonitoramento> lista, int tipoConexao = 0)
        {
            return EventosMonitoramento.gerarPDF(lista, tipoConexao);
        }
    }
}
