/*
 * Authorized endpoints that list, save and delete schedule entries of the V2 Agenda model. Each
 * one writes an alert log line tagged "Agenda", then hands the work to a new Agenda instance and
 * returns the list it gives.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    using Agenda = WebApiServiceMobile.Models.V2.Agenda;

    public class AgendaController : ApiController
    {
        #region Métodos

        [Authorize]
        [HttpGet]
        public List<Agenda> listaTodosAgendamentos(string usuario, bool listaVencido)
        {
            LogHandler.WriteAlertLog($"listaTodosAgendamentos({usuario}, {listaVencido})", "Agenda");
            Agenda ag = new Agenda();
            // Passes 0 as the prospect code and forwards listaVencido unchanged.
            return ag.listaAgendamentos(usuario, 0, listaVencido);

        }

        [Authorize]
        [HttpGet]
        public List<Agenda> listaAgendamentosProspect(int codProspect)
        {
            LogHandler.WriteAlertLog($"listaAgendamentosProspect({codProspect})", "Agenda");
            Agenda ag = new Agenda();
            // Fills the slots that listaTodosAgendamentos uses with an empty user and false, and
            // passes codProspect where that method passes 0.
            return ag.listaAgendamentos("", codProspect, false);

        }

        [Authorize]
        [HttpPost]
        public List<Agenda> gravaAgendamentoProspect(
            [FromBody] Agenda agenda,
            string usuario,
            int codProspect = 0)
        {
            // A body is required: agenda.atividade is read for the log line, so a request without
            // one throws here before anything is saved.
            LogHandler.WriteAlertLog($"gravaAgendamentoProspect( atividade: {agenda.atividade}, {usuario}, {codProspect})", "Agenda");
            Agenda ag = new Agenda();
            // codProspect defaults to 0 when it is absent from the query; the final false is a
            // fixed argument of gravaAgendamento.
            return ag.gravaAgendamento(agenda, usuario, codProspect, false);

        }


        [Authorize]
        [HttpDelete]
        public List<Agenda> excluiAgendamentoProspect(
            [FromBody] Agenda agenda,
            string usuario,
            int codProspect = 0)
        {
            LogHandler.WriteAlertLog($"excluiAgendamentoProspect(atividade {agenda.atividade}, {usuario}, {codProspect})", "Agenda");
            Agenda ag = new Agenda();
            // The entry to delete comes from the request body, so the caller must send one with
            // the DELETE.
            return ag.excluiAgendamento(agenda, usuario, codProspect);

        }

        #endregion
    }
}
