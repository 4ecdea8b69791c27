/*
 * Exception type for an invalid company, carrying only a message.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Exceptions
{
    using System;

    public class EmpresaInvalidaException : Exception
    {
        public EmpresaInvalidaException(string message) : base(message) { }
    }
}
