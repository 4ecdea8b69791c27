/*
 * Returns second copies of issued invoices for a caller over a date range. It validates the query,
 * optionally fetches the caller's notaSegura record, then fetches the invoice list and returns
 * both in one SecJalralixNotaFiscalRetorno. The notaSegura lookup runs before documento can be
 * replaced, so it uses the documento the client sent, while the invoice query may use a derived
 * value.
 */
using Inside.Service.Commons;
using Inside.Service.Secretaria;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace WebApiServiceMobile.Controllers
{
    public class RalteZoController : ApiController
    {
        public RalteZoController() { }

        /// <summary>
        /// lista notas fiscais emitidas, caso o telefone exista na notaSegura, envia ela também
        /// </summary>
        /// <param name="canal">obrigatório</param>
        /// <param name="telefone">obrigatório</param>
        /// <param name="documento">obrigatório</param>
        /// <param name="dataInicial">obrigatório</param>
        /// <param name="dataFinal">obrigatório</param>
        /// <param name="tipoNota">obrigatório</param>
        /// <param name="notaSegura">opcional</param>
        [HttpGet]
        [Route("api/v1/raltezo/notafiscal/segundavia")]
        public async Task<HttpResponseMessage> SegundaViaNotaFiscal(string canal, string telefone, string documento, DateTime dataInicial, DateTime dataFinal, long tipoNota, bool notaSegura = false)
        {
            var retorno = new SecJalralixNotaFiscalRetorno();

            try
            {
                // The checks run in this order, and each rejects the request with 404 and a text
                // message. Only tipoNota, canal and the dates are checked here; telefone and
                // documento are not.
                if (tipoNota == 0)
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Tipo da nota é inválido");

                if (string.IsNullOrEmpty(canal))
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Canal é inválido");

                // new DateTime() is 01/01/0001, so a date equal to the default value is refused.
                if (dataInicial == new DateTime() || dataFinal == new DateTime())
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Data inválida. Formato: dd/mm/yyyy");

                // Each date is turned back into text with DateTime.ToString(), which follows the
                // current culture, and that text must pass IsValidDateFormat.
                if (!ValidaFormatoData.IsValidDateFormat(dataInicial.ToString()) || !ValidaFormatoData.IsValidDateFormat(dataFinal.ToString()))
                    return Request.CreateResponse(HttpStatusCode.NotFound, "Data inválida. Formato: dd/mm/yyyy");

                if (notaSegura)
                {
                    var pesquisaNotaSegura = await Secretaria.GetClienteNotaSeguraAsync(canal, telefone, documento);
                    
                    // A null result becomes an empty SecJalralixNotaFiscalClienteSegura, so the
                    // field is still filled in the response.
                    if(pesquisaNotaSegura != null)
                    {
                    retorno.NotaFiscalSegura = pesquisaNotaSegura;
                    }
                    else
                    {
                        retorno.NotaFiscalSegura = new SecJalralixNotaFiscalClienteSegura();
                    }          
                }

                // When telefone is given, documento is replaced by GeraHashMd5 of telefone
                // followed by tipoNota. For example, "11999990000" and 3 give the input
                // "119999900003".
                if (!string.IsNullOrEmpty(telefone))
                    documento = Criptografador.GeraHashMd5($"{telefone}{tipoNota}");

                retorno.NotasFiscais = await Secretaria.GetClienteNotaFiscalAsync(canal, documento, dataInicial, dataFinal, tipoNota);

                return Request.CreateResponse(HttpStatusCode.OK, retorno);
            }
            catch (Exception e)
            {
                // Any failure, including one in the Secretaria calls, becomes a 500 whose body is
                // the exception message.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, e.Message);
            }
        }
    }
}
