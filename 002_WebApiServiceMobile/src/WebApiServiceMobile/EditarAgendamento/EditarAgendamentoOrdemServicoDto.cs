/*
 * Settable property bag describing a service order's scheduling with dates, ids, a flag and two
 * names.
 */
using System;

namespace WebApiServiceMobile.EditarAgendamento
{
  public class EditarAgendamentoOrdemServicoDto
  {
    public DateTime DataAgenda { get; set; }
    public DateTime DataEntrega { get; set; }
    /// <summary>
    /// HoraAgenda, DuracaoAgenda and FimAgenda are DateTime too, so a time of day or a length is
    /// carried as a full date-time value.
    /// </summary>
    public DateTime HoraAgenda { get; set; }
    public DateTime DuracaoAgenda { get; set; }
    public DateTime FimAgenda { get; set; }
    public long Planilha { get; set; }
    public long NumOs { get; set; }
    public long CodUnidade { get; set; }
    public bool SolicitaMotivoAgendamento { get; set; }
    public string Supervisor { get; set; }
    public string Cliente { get; set; }
  }
}
