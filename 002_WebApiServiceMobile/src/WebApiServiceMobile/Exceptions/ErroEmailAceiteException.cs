/*
 * Exception type carrying only the message passed to its constructor.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class ErroEmailAceiteException: Exception
  {
    public ErroEmailAceiteException(string message) : base(message) { }
  }
}
