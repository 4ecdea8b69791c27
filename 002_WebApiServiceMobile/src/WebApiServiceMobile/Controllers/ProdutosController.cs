/*
 * Authorized product search for service orders, by free-text filter or by tracking code, plus a
 * bulk insert of traceability rows. The searches call static OSProdutos methods and return their
 * lists directly. Two actions share the api/ProdutosOS route and are told apart only by verb: GET
 * goes to BuscaProdutosOS and POST to InserirRastreabilidade.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;
using System.Web.Http;
using Newtonsoft.Json;

namespace WebApiServiceMobile.Controllers
{
    public class ProdutosController : ApiController
    {
        [Authorize]
        public List<OSProdutos> Get
        ( string filtro, int empresa, int codigoUnidade, int tabelaPreco, short codTecnico = 0)
        {
            
             // This convention-routed Get passes 0 as codCliente and no usuario, while
             // BuscaProdutosOS below forwards both. Its codTecnico is a short that is widened to
             // int.
             return OSProdutos.BuscaProdutoExecutaOS(filtro, empresa, tabelaPreco, codTecnico, 0, codigoUnidade);
                
        }
        [HttpGet]
        [Authorize]
        [Route("api/ProdutosOS")]
        public List<OSProdutos> BuscaProdutosOS
            (string filtro, int empresa, int codigoUnidade, int tabelaPreco, int codTecnico = 0, int codCliente = 0, string usuario = "")
        {
            

             return OSProdutos.BuscaProdutoExecutaOS(filtro, empresa, tabelaPreco, codTecnico, codCliente, codigoUnidade, usuario);
                
        }

        [HttpGet]
        [Authorize]
        [Route("api/ProdutosOSRastreabilidade")]
        public List<OSProdutos> BuscaProdutosOSRastreabilidade
            (int codRastreio, int empresa, int codigoUnidade, int tabelaPreco, int codTecnico = 0, int codCliente = 0, string usuario = "")
        {
            // Unlike the text search, this call passes codigoUnidade before tabelaPreco.
            return OSProdutos.BuscaProdutoOSRastreabilidade(codRastreio, empresa, codigoUnidade, tabelaPreco, codTecnico, codCliente, usuario);
        }

        [HttpPost]
        [Authorize]
        [Route("api/ProdutosOS")]
        public HttpResponseMessage InserirRastreabilidade([FromBody]List<OsProdutosRetirar> produtos)
        {

            // Any exception becomes a 400 with the message and nothing is logged. Success returns
            // 201 with whatever InserirRastreabilidade returns.
            try
            {
                var response = OsProdutosRetirar.InserirRastreabilidade(produtos);
                return Request.CreateResponse(HttpStatusCode.Created, response);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }
    }   
}
