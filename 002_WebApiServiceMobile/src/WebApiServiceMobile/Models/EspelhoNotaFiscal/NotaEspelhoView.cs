/*
 * Carries the data for a nota espelho view as three lists (nota rows, company rows and company
 * configuration rows), set either one by one through the properties or all at once by the
 * three-argument constructor.
 */
using System.Collections.Generic;

namespace WebApiServiceMobile.Models.EspelhoNotaFiscal
{
    public class NotaEspelhoView
    {
        public List<EspelhoNotaDados> Nota { get; set; }
        public List<EspelhoDadosEmpresa> Empresa { get; set; }
        public List<EspelhoConfiguracaoEmpresa> Configuracao { get; set; }

        public NotaEspelhoView()
        {
        }

        public NotaEspelhoView(List<EspelhoNotaDados> nota, List<EspelhoDadosEmpresa> empresa, List<EspelhoConfiguracaoEmpresa> configuracao)
        {
            Nota = nota;
            Empresa = empresa;
            Configuracao = configuracao;
        }
    }
}
