/*
 * Row shape for the order listing. Dapper maps columns by name, which is why the query aliases the
 * accented columns to these property names.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos
{
    using System;

    public class OrdemServicoDto
    {
        public long Planilha { get; set; }
        public long Ordem { get; set; }
        public int? Empresa { get; set; }
        public DateTime? DataAbertura { get; set; }
        public DateTime? DataFechamento { get; set; }
        public string Observacoes { get; set; }
    }
}
