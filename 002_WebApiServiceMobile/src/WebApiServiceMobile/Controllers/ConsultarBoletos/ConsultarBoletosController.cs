/*
 * Mobile-facing endpoints that list a client's boletos within a due-date range and fetch one
 * boleto for download. Each action reads an optional "hash" header, packs it with the query-string
 * values into a query object, and awaits the matching handler, which validates the hash before
 * doing any work. Responses are wrapped as success plus data. An ArgumentException, such as the
 * one the handlers throw for an invalid hash, becomes a 400; other exceptions propagate.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiServiceMobile.Controllers.ConsultarBoletos.Dtos;
using WebApiServiceMobile.Controllers.ConsultarBoletos.Queries;

namespace WebApiServiceMobile.Controllers.ConsultarBoletos
{
    public class ConsultarBoletosController : ApiController
    {
        [HttpGet]
        public async Task<HttpResponseMessage> GetBoletosAsync(int codCliente, DateTime dataInicioVencimento, DateTime dataFinalVencimento)
        {
            try
            {
                // A missing header leaves hash null, and a repeated header uses only its first
                // value; the handler decides whether the result is acceptable.
                string hash = null;
                if (Request.Headers.TryGetValues("hash", out var headerValues))
                {
                    hash = headerValues.FirstOrDefault();
                }

                var consultarBoletosQuery = new ConsultarBoletosQuery 
                { 
                    CodCliente = codCliente, 
                    DataInicioVencimento = dataInicioVencimento, 
                    DataFinalVencimento = dataFinalVencimento, 
                    Hash = hash,
                };

                var handler = new ConsultarBoletosQueryHandler();
                var result = await handler.HandleAsync(consultarBoletosQuery);
                return Request.CreateResponse(HttpStatusCode.OK, new { success = true, data = result });
            }
            catch (ArgumentException ex)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, new { success = false, data = ex.Message });
            }
        }

        /// <summary>
        /// data is the string returned by DownloadBoletoQueryHandler: for bank 900 it comes from
        /// Boleto.RetornaLinkBoletoAsync, and for any other bank it is the output of
        /// GerarBoletos.MontarBoletoIndividual.
        /// </summary>
        [HttpGet]
        [Route("api/consultarBoletos/download")]
        public async Task<HttpResponseMessage> DownloadBoletoAsync(string nossoNumero, int codCliente, int codBanco)
        {
            try
            {
                // Reads the hash header the same way as GetBoletosAsync: absent gives null, and
                // only the first value is used.
                string hash = null;
                if (Request.Headers.TryGetValues("hash", out var headerValues))
                {
                    hash = headerValues.FirstOrDefault();
                }

                var downloadBoletoQuery = new DownloadBoletoQuery
                {
                    NossoNumero = nossoNumero,
                    CodCliente = codCliente,
                    CodBanco = codBanco,
                    Hash = hash
                };

                var handler = new DownloadBoletoQueryHandler();
                var result = await handler.HandleAsync(downloadBoletoQuery);
                return Request.CreateResponse(HttpStatusCode.OK, new { success = true, data = result });
            }
            catch (ArgumentException ex)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, new { success = false, data = ex.Message });
            }
        }
	}
}
