/*
 * Takes a card payment for a customer duplicata and refuses to pay the same one twice while the
 * process runs. The pagar action checks a static in-memory registry, calls the PortalDoCliente
 * payment model, records successful payments, and maps the returned status to an OK or a 406
 * message. Exceptions are logged and returned as a 500.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using static WebApiServiceMobile.Models.PortalDoCliente.PagamentoCartao;

namespace WebApiServiceMobile.Controllers
{
    public class PagamentoCartaoController : ApiController
    {
        /// <summary>
        /// Because the field is static, every request and controller instance shares it, and it
        /// lasts only as long as the application process. The code here only ever adds entries to
        /// it.
        /// </summary>
        public static List<RegistroPagamento> _registroPagamento = new List<RegistroPagamento>();

        public struct ParamPagar
        {
            public DuplicatasCliente duplicata;
            public Models.Util.CartaoCredito cartao;
        }
        public struct RegistroPagamento
        {
            public int CodInternoDuplicata;
            public DateTime DataRegistroPagamento;
        }

        [Authorize]
        [HttpPost]
        public HttpResponseMessage pagar([FromBody] ParamPagar param)
        {
            try
            {
                // Any entry whose timestamp is not in the future gives TotalMinutes >= 0. So once
                // a duplicata's codInterno is recorded, every later request for it is refused with
                // 406.
                var pagtoExiste = _registroPagamento.Exists(pagto => pagto.CodInternoDuplicata == param.duplicata.codInterno && DateTime.Now.Subtract(pagto.DataRegistroPagamento).TotalMinutes >= 0 );
                if (pagtoExiste)
                {
                    return Request.CreateResponse(HttpStatusCode.NotAcceptable, "Já existe um registro de pagamento para essa duplicata, verifique!");
                }

                var retorno = Models.PortalDoCliente.PagamentoCartao.pagar(param.cartao, param.duplicata);
                // Only SUCESSO is recorded, so declined attempts and expired-card attempts can be
                // retried.
                if (retorno == Models.PortalDoCliente.PagamentoCartao.StatusPagamentoCartao.SUCESSO)
                {
                    _registroPagamento.Add(new RegistroPagamento { CodInternoDuplicata = param.duplicata.codInterno, DataRegistroPagamento = DateTime.Now });
                    return Request.CreateResponse(HttpStatusCode.OK, "Pagamento Realizado com Sucesso!");
                }
                else if (retorno == Models.PortalDoCliente.PagamentoCartao.StatusPagamentoCartao.CARTAOVENCIDO)
                {
                    return Request.CreateResponse(HttpStatusCode.NotAcceptable, "Cartão Vencido!");
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.NotAcceptable, "Pagamento Não Autorizado!");

                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse<string>(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
