/*
 * COM-visible contract with two methods that share one signature. Each returns two strings through
 * ref parameters, and gerarPDF defaults to true; the Guid fixes the interface identity for COM
 * clients.
 */
using System.Runtime.InteropServices;

namespace Inside.Service.Docs
{
    [ComVisible(true)]
    [Guid("4B345B51-62D6-475C-977A-9DB7D758F88C")]
    public interface IDocumento
    {
        void Orcamento(long codUnidade, long codEmpresa, string pastaArquivoConfiguracao, double planilhaOrcamento, string pathLayout, ref string descricaoErro, ref string arquivoGerado, bool gerarPDF = true);
        void OrdemServico(long codUnidade, long codEmpresa, string pastaArquivoConfiguracao, double planilhaOs, string pathLayout, ref string descricaoErro, ref string arquivoGerado, bool gerarPDF = true);
    }
}
