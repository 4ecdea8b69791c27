/*
 * Subtype of UnauthorizedException that supplies its own default message when none is given.
 */
namespace WebApiServiceMobile.Exceptions
{
  public class InvalidUserException : UnauthorizedException
  {
    public InvalidUserException(string msg = "Usuário não encontrado!") : base(msg) { }
  }
}
