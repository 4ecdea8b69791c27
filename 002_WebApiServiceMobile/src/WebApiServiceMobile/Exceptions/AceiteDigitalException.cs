/*
 * Exception type that passes the given message to the base Exception.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class AceiteDigitalException: Exception
  {
    public AceiteDigitalException(string message): base(message)
    {
    }
  }
}
