/*
 * Portal endpoints read, save and delete a client's credit card, and a service endpoint only
 * validates one. The read and save paths first compare the authenticated user name with the client
 * code. When PortalCartao.ValidarCartaoCreditoPortal accepts the unit, saving tokenizes the card
 * and validates it with that token before Clientes.GravarCartaoCreditoPortal stores card and
 * token; otherwise the token stays empty. CartaoInvalidoException becomes 403, and any other error
 * is logged and becomes 500.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Controllers
{
    public class CartaoCreditoController : ApiController
    {
        #region Métodos

        [HttpGet]
        [Authorize(Roles = "Portal")]
        public HttpResponseMessage RetornaDadosCartao(int codCliente)
        {
            // The identity name must equal the client code as decimal text; for example, user
            // "1234" may read codCliente=1234. Any mismatch returns 401 before the lookup.
            if(User.Identity.Name != codCliente.ToString()) return Request.CreateResponse(HttpStatusCode.Unauthorized, "Usuário não autorizado.");

            var _cartaoCredito = Clientes.BuscarDadosCartao(codCliente);
            // A null result from BuscarDadosCartao means no stored card, which yields 204.
            if (_cartaoCredito == null)
            {
                return Request.CreateResponse(HttpStatusCode.NoContent, "Cliente não possui cartão cadastrado");
            }

            return Request.CreateResponse(HttpStatusCode.OK, _cartaoCredito);
        }
        
        /// <summary>
        /// Does the same lookup as RetornaDadosCartao on an explicit portal route, with one extra
        /// check on the stored number.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/buscar-cartao-credito")]
        public HttpResponseMessage RetornaCartaoCredito(int codCliente)
        {
            if(User.Identity.Name != codCliente.ToString()) return Request.CreateResponse(HttpStatusCode.Unauthorized, "Usuário não autorizado.");

            var _cartaoCredito = Clientes.BuscarDadosCartao(codCliente);
            if (_cartaoCredito == null)
            {
                return Request.CreateResponse(HttpStatusCode.NoContent, "Cliente não possui cartão cadastrado");
            }

            // Substring takes the last four characters, so a stored number ending "XXXX" returns
            // 400 asking the client to register the card again.
            if (_cartaoCredito.numero.Substring(_cartaoCredito.numero.Length - 4) == "XXXX")
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest,
                    "Cartão de crédito informado é inválido, por gentileza, preencha novamente o cadastro.");
            }

            return Request.CreateResponse(HttpStatusCode.OK, _cartaoCredito);
        }

        [HttpPost]
        [Authorize(Roles = "Portal")]
        public HttpResponseMessage GravarDadosCartao([FromBody] GravarCartaoCredito cartao)
        {
            try
            {
                // isValido starts true, so units that skip the tokenize step go straight to saving
                // with an empty token.
                bool isValido = true;
                string token = string.Empty;
                // The completeness check runs before the identity check, so a request with missing
                // card fields gets 403 even for another client's code.
                if (!PortalProspectConfig.PortalCartao.ValidarDadosGravacao(cartao))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Todos os dados do cartão devem ser informados");
                }
                if (User.Identity.Name != cartao.CodCliente.ToString())
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, "Usuário não autorizado.");
                }
                // Only when this returns true for the unit is the card tokenized; the token must
                // exist before ValidarCartao runs with it.
                if (PortalProspectConfig.PortalCartao.ValidarCartaoCreditoPortal(cartao.Unidade))
                {
                    token = PortalProspectConfig.PortalCartao.TokenizarCartao(cartao);
                    isValido = PortalProspectConfig.PortalCartao.ValidarCartao(cartao, token);
                }
                
                if (!isValido)
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Cartão inválido, verifique o número do cartão fornecido e tente novamente!");
                }
                // The token is stored with the card; it is an empty string when the unit check
                // returned false.
                Clientes.GravarCartaoCreditoPortal(cartao.CodCliente, cartao.ccv, cartao.numero, cartao.expiracao, cartao.nome, cartao.Unidade, token);
                return Request.CreateResponse(HttpStatusCode.OK, "As informações do Cartão de Crédito foram salvas com sucesso!");
            }
            catch (CartaoInvalidoException ex)
            {
                // An invalid card reported by tokenizing or validating is written to the console,
                // not to LogHandler, and returned as 403 with its message.
                Console.WriteLine(ex.Message);
                return Request.CreateResponse(HttpStatusCode.Forbidden, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
        
        /// <summary>
        /// This is the portal-route version of GravarDadosCartao. It also strips spaces from the
        /// number and, for units that tokenize, requires an e-mail.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Portal")]
        [Route("api/portal/gravar-cartao-credito")]

        public HttpResponseMessage GravarCartaoCredito([FromBody] GravarCartaoCredito cartao)
        {
            try
            {
                bool isValido = true;
                string token = string.Empty;
                // Spaces are removed before any check, so " 4111 1111 1111 1111 " becomes
                // "4111111111111111". A null numero throws here and ends as 500.
                cartao.numero = cartao.numero.Trim().Replace(" ", string.Empty);
                if (!PortalProspectConfig.PortalCartao.ValidarDadosGravacao(cartao))
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Todos os dados do cartão devem ser informados");
                }
                if (User.Identity.Name != cartao.CodCliente.ToString())
                {
                    return Request.CreateResponse(HttpStatusCode.Unauthorized, "Usuário não autorizado.");
                }
                if (PortalProspectConfig.PortalCartao.ValidarCartaoCreditoPortal(cartao.Unidade))
                {
                    // Units that tokenize need an e-mail on the request; a blank or
                    // whitespace-only value is refused with 403 before tokenization.
                    if (string.IsNullOrWhiteSpace(cartao.email))
                    {
                        return Request.CreateResponse(HttpStatusCode.Forbidden, "E-mail não informado, entre em contato com o financeiro para atualização do cadastro");
                    }
                    token = PortalProspectConfig.PortalCartao.TokenizarCartao(cartao);
                    isValido = PortalProspectConfig.PortalCartao.ValidarCartao(cartao, token);
                }

                // isValido is false only when ValidarCartao ran and rejected the card with the new
                // token.
                if (!isValido)
                {
                    return Request.CreateResponse(HttpStatusCode.Forbidden, "Cartão inválido, verifique o número do cartão fornecido e tente novamente!");
                }
                Clientes.GravarCartaoCreditoPortal(cartao.CodCliente, cartao.ccv, cartao.numero, cartao.expiracao, cartao.nome, cartao.Unidade, token);
                return Request.CreateResponse(HttpStatusCode.OK, "As informações do Cartão de Crédito foram salvas com sucesso!");
            }
            catch (CartaoInvalidoException ex)
            {
                Console.WriteLine(ex.Message);
                return Request.CreateResponse(HttpStatusCode.Forbidden, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [HttpDelete]
        [Authorize(Roles = "Portal")]
        public object Delete(int cliente, string token)
        {

            // Passes the client code and token to CartaoCredito.Delete and returns its result as
            // the response body.
            return CartaoCredito.Delete(cliente, token);
        }

        /// <summary>
        /// For service callers, this endpoint always tokenizes and validates whatever the unit,
        /// returns the boolean with 200 and stores nothing.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "Service")]
        [Route("api/CartaoCredito/ValidaDadosCartao")]
        public HttpResponseMessage ValidaDadosCartao([FromBody] GravarCartaoCredito cartao)
        {
            try
            {
                var token = PortalProspectConfig.PortalCartao.TokenizarCartao(cartao);
                var isValido = PortalProspectConfig.PortalCartao.ValidarCartao(cartao, token);
                return Request.CreateResponse(HttpStatusCode.OK, isValido);
            }
            catch (CartaoInvalidoException ex)
            {
                Console.WriteLine(ex.Message);
                return Request.CreateResponse(HttpStatusCode.Forbidden, ex.Message);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        #endregion
    }
}
