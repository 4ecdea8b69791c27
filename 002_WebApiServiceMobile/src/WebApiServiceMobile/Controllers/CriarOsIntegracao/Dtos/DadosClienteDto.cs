/*
 * Shapes a customer lookup result: company and customer identity, contact data, and monitoring
 * entries. The monitoring list starts empty rather than null, so callers can iterate over it or
 * add to it without a null check.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos
{
    using System.Collections.Generic;

    public class DadosClienteDto
    {
        public long CodEmpresa { get; set; }
        public string Empresa { get; set; }
        public long CodCliente { get; set; }
        public string Cliente { get; set; }
        public string Email { get; set; }
        public string Endereco { get; set; }
        public List<DadosMonitoramentoDto> DadosMonitoramento { get; set; } = new List<DadosMonitoramentoDto>();
    }

    public class DadosMonitoramentoDto
    {
        public string EmpresaMonitoramento { get; set; }
        public string ParticaoMonitoramento { get; set; }
        public string ChaveMonitoramento { get; set; }
    }
}
