/*
 * Lists payment methods for Service-role callers. The default zero for codCondicao or codEmpresa
 * is passed to ListaFormasPagto unchanged.
 */
using System.Collections.Generic;
using System.Web.Http;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
    public class FormaPagamentoController : ApiController
    {
        [Authorize(Roles = "Service")]
        [HttpGet]
        public List<FormaPagamento> listaFormasPagamento(int codCondicao = 0, int codEmpresa = 0)
        {
            return new FormaPagamento().ListaFormasPagto(codCondicao, codEmpresa);
        }
    }
}
