/*
 * Serves boleto second copies on two fixed v1 routes through static Syvania methods. One route
 * returns the copy data and the other its PDF form.
 */
using BrariFen.Commands.Results;
using System;
using System.Web.Http;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class SyvaniaController : ApiController
    {
        public SyvaniaController() { }

        [HttpGet]
        [Route("api/v1/syvania/boleto/segundavia")]
        public SyvaniaCommandResult SegundaViaBoleto(string telefone, string documento, DateTime? data)
        {
            // Both telefone and documento must be non-empty, or the action returns null without
            // calling Syvania. data is nullable, so it can be omitted.
            if (!string.IsNullOrEmpty(telefone) && !string.IsNullOrEmpty(documento))
            {
                return Syvania.ProcessarSegundaViaBoleto(telefone, documento, data);
            }

            return null;
        }

        [HttpGet]
        [Route("api/v1/syvania/boleto/segundavia/pdf")]
        public SyvaniaCommandResult SegundaViaBoletoPdf(string telefone, string documento, DateTime? data)
        {
            if (!string.IsNullOrEmpty(telefone) && !string.IsNullOrEmpty(documento))
            {
                return Syvania.ProcessarSegundaViaBoletoPdf(telefone, documento, data);
            }

            return null;
        }
    }
}
