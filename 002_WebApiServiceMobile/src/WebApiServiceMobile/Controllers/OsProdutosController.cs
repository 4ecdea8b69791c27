/*
 * Authorized endpoints for the products on a service order: list them by planilha, technician and
 * empresa, look up a price, save and delete. All four actions call static OSProdutos methods and
 * log failures through LogHandler with the current method and class names. The two GET actions
 * rethrow a new Exception that wraps only the original message text. Post and Delete catch the
 * failure themselves and return a 500 whose body is the message. On success they send the
 * serialized result as a JSON string with a 200.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using WebApiServiceMobile.Handlers;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class OsProdutosController : ApiController
    {
        /// <summary>
        /// The Get prefix lets Web API route GET requests here by convention, and all three
        /// parameters bind from the query string.
        /// </summary>
        [Authorize]
        public List<OSProdutos> GetProdutosOs(int planilha, int codTecnico, int empresa)
        {
            try
            {
                return OSProdutos.ListaProdutosOS(planilha, codTecnico, empresa);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                // The rethrown message starts with the controller and action name, so the text
                // shows where the failure came from.
                throw new Exception($@"ProdutosController: GetProdutosOs => {ex.Message}");
            }
        }

        [Authorize]
        public double GetProdutosOsPreco(int codigo, int empresaConciliadora)
        {
            try
            {
                return OSProdutos.BuscaPrecoProduto(codigo, empresaConciliadora);
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                throw new Exception($@"ProdutosController: GetProdutosOs => {ex.Message}");
            }
        }

        [Authorize]
        public HttpResponseMessage Post([FromBody] OSProdutos produto)
        {
            try
            {
                // The bound body goes straight to the static save, including a null when the body
                // is missing or cannot be parsed.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(OSProdutos.GravaProdutosOS(produto)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Authorize]
        public HttpResponseMessage Delete([FromBody] OSProdutos produto)
        {
            try
            {
                // The product to delete is read from the request body, so clients must send a body
                // with the DELETE request.
                return Request.CreateResponse(HttpStatusCode.OK, JsonConvert.SerializeObject(OSProdutos.DeletarProdutosOS(produto)));
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(
                  MethodBase.GetCurrentMethod().Name,
                  ex.Message,
                  MethodBase.GetCurrentMethod().DeclaringType.Name);

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
