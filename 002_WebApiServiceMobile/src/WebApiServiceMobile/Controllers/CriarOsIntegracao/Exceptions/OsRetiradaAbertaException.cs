/*
 * Exception type for an already open withdrawal order, carrying only a message.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Exceptions
{
    using System;

    public class OsRetiradaAbertaException : Exception
    {
        public OsRetiradaAbertaException(string message) : base(message) { }
    }
}
