/*
 * Defines an exception whose only constructor passes its message straight to Exception.
 */
using System;
using System.Web;

namespace WebApiServiceMobile.Controllers.CriarOsWhatsapp.Exceptions
{
    public class ClienteInativoException : Exception
    {
        public ClienteInativoException(String message) : base(message) { }
    }
}
