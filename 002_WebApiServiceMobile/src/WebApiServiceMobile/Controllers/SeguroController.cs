/*
 * Portal-only insurance endpoints for one client. GetSeguro wraps the client's policy list in a
 * RetornoPortal object, and GetApolice returns as a string whatever Seguro.BuscaSeguro yields for
 * that client.
 */
using System.Net.Http;
using System.Web.Http;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class SeguroController : ApiController
    {
        [Authorize(Roles = "Portal")]
        public Seguro.RetornoPortal GetSeguro(int codCliente)
        {
            Seguro.RetornoPortal retornoSeguro = new Seguro.RetornoPortal
            {
                ListarApolices = Seguro.ListarApolices(codCliente),
            };
            return retornoSeguro;
        }

        [Authorize(Roles = "Portal")]
        [Route("api/BaixaApolice")]
        [HttpGet]
        public string GetApolice(int codCliente)
        {
            return Seguro.BuscaSeguro(codCliente);
        }
    }
}
