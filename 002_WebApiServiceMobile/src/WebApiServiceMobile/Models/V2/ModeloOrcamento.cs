using System;
using System.Threading.Tasks;
using Inside.Service.Docs;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// The quote document built from the unit's own template: by the document library
    /// (Inside.Service.Docs) when the unit uses it (OrcDll), else by ModeloOrcamentoProcessa.
    /// </summary>
    public class ModeloOrcamento
    {
        public static async Task<string> GerarOrcamentoPDF(Orcamento orcamento, int codEmpresa, bool exibeValores, string modeloOrcamento)
        {
            Unidade.UnidadeModel unidade = Unidade.BuscarUnidadePorEmpresa(codEmpresa);
            string modelo = string.IsNullOrEmpty(modeloOrcamento) ? Unidade.BuscarModeloOrcamento(unidade.CodUnidade) : modeloOrcamento;

            if (unidade.UtilizaDLLOrcamento)
                return GeraOrcamentoDLL(orcamento, unidade, modelo, exibeValores);

            return await ModeloOrcamentoProcessa.GerarOrcamento(orcamento, exibeValores, modelo, unidade);
        }

        /// <summary>
        /// Returns the path of the generated PDF; the library's error text becomes an exception.
        /// The library fills the values from the template itself, so exibeValores plays no part.
        /// </summary>
        public static string GeraOrcamentoDLL(Orcamento orcamento, Unidade.UnidadeModel unidade, string modelo, bool exibeValores)
        {
            string descricaoErro = string.Empty;
            string arquivoGerado = string.Empty;

            new Documento().Orcamento(unidade.CodUnidade, orcamento.codEmpresa, AppDomain.CurrentDomain.BaseDirectory, orcamento.planilha, modelo, ref descricaoErro, ref arquivoGerado, true);

            if (!string.IsNullOrEmpty(descricaoErro))
                throw new Exception(descricaoErro);

            return arquivoGerado;
        }
    }
}
