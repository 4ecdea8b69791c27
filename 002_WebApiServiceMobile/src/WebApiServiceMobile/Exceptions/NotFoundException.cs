/*
 * Exception type whose message comes only from the constructor argument.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class NotFoundException: Exception
  {
    public NotFoundException(string message) : base(message)
    {
    }
  }
}
