/*
 * Serves role-restricted endpoints for event history, printing, desk connections and the portal's
 * shown or hidden event types. Each action hands its arguments straight to EventosSigma or Funcoes
 * and returns the result. None of them catch errors, so any exception reaches the Web API
 * pipeline. Saving the shown types is a replace: the stored set is cleared first, then each posted
 * type is written in order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class EventosSigmaController : ApiController
    {
        [Authorize(Roles = "Portal")]
        public List<EventosSigma> GetEventos(int empresa, int cliente, string dataIni, string dataFinal, string filtro, int idSigma = 0)
        {
            // Convert.ToDateTime parses with the server's current culture. A string it cannot read
            // throws FormatException before the query runs, and a null string becomes
            // DateTime.MinValue.
            return new EventosSigma().listarEventosSigma(empresa, cliente, Convert.ToDateTime(dataIni), Convert.ToDateTime(dataFinal), filtro, idSigma);
        }

        [Authorize(Roles = "Portal")]
        public string Imprimir([FromBody] List<EventosSigma> lista, int tipoConexao = 0)
        {
            return EventosSigma.imprimirEventosSigma(lista, tipoConexao);
        }

        [HttpGet]
        [Authorize(Roles = "Service")]
        public EventosSigma.ReturnOcultaEventos EventosSigmaOcultaPortal()
        {
            return EventosSigma.listarTiposEventosSigma();
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/sigmadesk/listar-conexoes")]
        [HttpGet]
        public List<EventosSigma.ConexaoSigmaDesk> ListarConexoesSigmaDesk()
        {
            return Funcoes.BuscarConexoesSigmaDesk();
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/sigmadesk/listar-eventos")]
        [HttpGet]
        public EventosSigma.RetornoEventosExibidos ListarEventosOcultosPortal(int codInterno)
        {
            return EventosSigma.ListarEventosSigma(codInterno);
        }

        [Authorize(Roles = "Service, Portal")]
        [Route("api/portal/sigmadesk/gravar-eventos-exibidos")]
        [HttpPost]
        public HttpResponseMessage GravarEventosExibidosPortal([FromBody] List<EventosSigma.TiposEventos> eventos)
        {
            // Clearing first makes the posted list the complete new set. An empty list leaves
            // nothing stored and still returns OK.
            EventosSigma.EliminarEventosExibidos();
            foreach (EventosSigma.TiposEventos tipoEvento in eventos)
            {
                if (!EventosSigma.GravaEventoExibido(tipoEvento, true))
                {
                    // The loop stops at the first failed write. Types written before it stay
                    // stored, the cleared ones are not restored here, and the client gets 403.
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Não foi possível gravar os eventos.");
                }
            }

            return Request.CreateResponse(HttpStatusCode.OK, "Os eventos foram gravados com sucesso.");
        }


        [HttpPost]
        [Authorize(Roles = "Service")]
        public bool GravaOcultaEventoPortal([FromBody] EventosSigma.TiposEventos evento, bool adiciona)
        {
            return EventosSigma.gravaOculta(evento, adiciona);
        }

        [HttpGet]
        [Authorize(Roles = "Service")]
        public List<EventosSigma> GetEvento(int empresa, int cliente, int empresaSigma, string chave, string particao, string dataIni, string dataFinal, int pagina)
        {
            // This overload adds desk-side keys and a page number, and its dates are parsed the
            // same way as in GetEventos.
            return new EventosSigma().listarEventosSigma(empresa, cliente, empresaSigma, chave, particao, Convert.ToDateTime(dataIni), Convert.ToDateTime(dataFinal), pagina);
        }
    }
}
