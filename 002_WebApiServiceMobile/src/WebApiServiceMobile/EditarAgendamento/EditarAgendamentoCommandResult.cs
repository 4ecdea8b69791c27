/*
 * Outcome of the edit, holding the LiberacaoGerada flag and an int Valor.
 */
namespace WebApiServiceMobile.EditarAgendamento
{
  public class EditarAgendamentoCommandResult
  {
    public bool LiberacaoGerada { get; set; }
    public int Valor { get; set; }
  }
}
