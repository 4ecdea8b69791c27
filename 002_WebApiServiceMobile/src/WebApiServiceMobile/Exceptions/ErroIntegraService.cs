/*
 * Exception type that hands its message unchanged to the base Exception.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class ErroIntegraService: Exception
  {
    public ErroIntegraService(string message) : base(message)
    {
    }
  }
}
