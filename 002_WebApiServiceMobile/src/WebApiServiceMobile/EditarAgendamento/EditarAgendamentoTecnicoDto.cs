/*
 * Wraps the long CodTec so the command carries the technician as an object.
 */
namespace WebApiServiceMobile.EditarAgendamento
{
  public class EditarAgendamentoTecnicoDto
  {
    public long CodTec { get; set; }
  }
}
