/*
 * Holds the company and unit codes. The order handler uses CodEmpresa for the customer check and
 * the insert, and CodUnidade for the withdrawal, delinquency and counter steps.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos
{
    public class DadosEmpresaDto
    {
        public long CodEmpresa { get; set; }
        public long CodUnidade { get; set; }
    }
}
