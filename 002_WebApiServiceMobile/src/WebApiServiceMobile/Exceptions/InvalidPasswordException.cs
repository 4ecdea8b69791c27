/*
 * Derives from UnauthorizedException, so code catching that also catches this one.
 */
namespace WebApiServiceMobile.Exceptions
{
  public class InvalidPasswordException : UnauthorizedException
  {
    public InvalidPasswordException(string msg = "Senha inválida!") : base(msg) { }
  }
}
