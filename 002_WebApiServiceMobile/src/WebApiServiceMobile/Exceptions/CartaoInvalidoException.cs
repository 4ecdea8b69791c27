/*
 * Exception type that forwards the given text as its message.
 */
using System;

namespace WebApiServiceMobile.Exceptions
{
  public class CartaoInvalidoException: Exception
  {
    public CartaoInvalidoException(string msg) : base(msg) { }
  }
}
