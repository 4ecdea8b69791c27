/*
 * Exception type for delinquency, carrying only a message.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Exceptions
{
    using System;

    public class InadimplenciaException : Exception
    {
        public InadimplenciaException(string message) : base(message) { }
    }
}
