/*
 * Receives update (PUT) and cancel (DELETE) requests for bank transactions and delegates the work
 * to the body models TransacaoPJBank and CancelarTransacaoPJBank. Whatever each model call returns
 * is sent as-is with 200. A failure is logged with the method and class name and answered with 500
 * and the exception message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers.ChargebackPJBank
{
    public class TransacaoPJBankController : ApiController
    {
        /// <summary>
        /// empresa is a simple type and binds from the URI, while the transaction binds from the
        /// body; empresa is also written into the log text.
        /// </summary>
        [HttpPut]
        public HttpResponseMessage alteracaoTransacao([FromBody] TransacaoPJBank transacaoPJBank, int empresa)
        {
            try
            {
                return Request.CreateResponse(HttpStatusCode.OK, transacaoPJBank.alteracaoTransacao(empresa));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, $" TransaçãoPJBank - Empresa: {empresa} - {ex.Message} ", MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// The cancel data is read from the request body even though the verb is DELETE.
        /// </summary>
        [HttpDelete]
        public HttpResponseMessage cancelarTransacao([FromBody] CancelarTransacaoPJBank transacaoPJBank)
        {
            try
            {
               return Request.CreateResponse(HttpStatusCode.OK, transacaoPJBank.CancelarTransacao());
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, $" TransaçãoPJBank - CancelarTransação - {ex.Message} ", MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
