/*
 * Holds the order-detail lookup inputs: planilha, an optional company code and the request hash.
 */
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos;

namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Queries
{
    public class DetalharOrdemServicoQuery
    {
        public long Planilha { get; set; }
        public int? Empresa { get; set; }
        public string Hash { get; set; }
    }
}
