/*
 * Serves the supervisor's order board: listing orders with filters taken from the body and query,
 * distributing orders, saving supervisor visits and reassigning a technician. Each action unpacks
 * its arguments and calls a new V2 OsOrdemServico.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.OSOrdemServico;
using static WebApiServiceMobile.Models.V2.OsOrdemServico;

namespace WebApiServiceMobile.Controllers
{
    public class SupervisorOsController : ApiController
    {
        [HttpPost, Authorize]
        public List<OsOrdemServico> ListOrdemServicos([FromBody]Params args, int codGetec, string statusPage, string filtro, string ordenacao, int paginacao, int unidade, string usuario)
        {
            var statusOs = args.statusOs;
            var tecnicos = args.tecnicos;
            var tipoOs = args.tipoOs;
            // The text 'null' sent by clients becomes a real null filter; statusOs, tecnicos and
            // tipoOs come from the posted Params.
            return new OsOrdemServico().listaOrdensSupervisor(codGetec, statusPage, filtro == "null" ? null : filtro, statusOs, tecnicos, tipoOs, ordenacao, paginacao, unidade, usuario);
        }

        [HttpPost, Authorize]
        public bool DistribuiOrdemServico([FromBody]List<OsOrdemServico> oss, int codGetec, string usuario)
        {
            return new OsOrdemServico().distribuiOrdensSupervisor(oss, codGetec, usuario);
        }

        [HttpPost, Authorize, Route("api/SupervisorOs/ListaOrdensGetec")]
        public Supervisor.OSsSupervisor ListOrdemServicosPendentes([FromBody]Params args, int codGetec, string ordenacao)
        {
            var statusOs = args.statusOs;
            var tecnicos = args.tecnicos;
            var tipoOs = args.tipoOs;
            return new OsOrdemServico().listaOrdensPendentesSupervisor(codGetec, statusOs, tecnicos, tipoOs, ordenacao);
        }

        [HttpPost, Authorize]
        public bool gravaAtendimentoSupervisor([FromBody]ParamsFechamento args)
        {
            var respostas = args.respostas;
            var atendimento = args.atendimento;

            // Returns false only when both parts are missing; if just one of them is null, the
            // call still goes through.
            if(respostas == null && atendimento == null)
            {
                return false;
            }

            return new OsOrdemServico().gravaAtendimentoSupervisor(atendimento, respostas);
        }

        /// <summary>
        /// All values come from the query string; the bool from alteraTecnicoOrdemServico is
        /// returned as is.
        /// </summary>
        [HttpPut, Authorize]
        public bool AlteraTecnicoOrdemServico(int tecnicoAnterior, int planilha, int tecnico, string usuario)
        {
            return new OsOrdemServico().alteraTecnicoOrdemServico(tecnicoAnterior, planilha, tecnico, usuario);
        }
    }
}
