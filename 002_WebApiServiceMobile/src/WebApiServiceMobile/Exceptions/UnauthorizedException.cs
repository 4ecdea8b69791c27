/*
 * Base for the password, rule and user exceptions; defaults its message.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class UnauthorizedException: Exception
  {
    public UnauthorizedException(string msg = "Usuário não autorizado!") : base(msg) { }
  }
}
