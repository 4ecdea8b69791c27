/*
 * Exception type whose message is passed straight to the base Exception.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class AccessDeniedException: Exception
  {
    public AccessDeniedException(string msg) : base(msg) { }
  }
}
