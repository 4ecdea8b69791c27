/*
 * Input for editing a schedule: two flags, a unit code, start and end times, a reason text, the
 * technician and a list of int codes.
 */
using System;
using System.Collections.Generic;

namespace WebApiServiceMobile.EditarAgendamento
{
  public class EditarAgendamentoCommand
  {
    public bool ValidarAgendamentoSalvar { get; set; }
    public bool AgendaOs { get; set; }
    public long CodUnidade { get; set; }
    public DateTime DataInicioAgendamento { get; set; }
    public DateTime DataFimAgendamento { get; set; }
    /// <summary>
    /// Starts as an empty string, so it is not null unless a caller sets null.
    /// </summary>
    public string MotivoAlteracaoAgenda { get; set; } = string.Empty;
    public EditarAgendamentoTecnicoDto Tecnico { get; set; }
    public IEnumerable<int> CodInternoLiberacoes { get; set; }
  }
}
