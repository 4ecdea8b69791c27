// Stand-in for the interop type of the VB6 COM document generator DLLFuncoesService.GeraDocsService
// (CLSID F5334ACA-D17C-4E4B-A6AB-EF251B6911C3) that 001_Inside calls early-bound.
// Plain interface with the members bound at compile time; on Mono no COM object can be created.
namespace DLLFuncoesService
{
    public interface GeraDocsService
    {
        string GeraOS(ref ADODB.Connection conn, ref int codUnidade, ref int codEmpresa, ref int planilhaOs, ref string pathLayout, ref bool gerarPDF, ref short opcao);
        string GeraOSOpen(ref ADODB.Connection conn, ref int codUnidade, ref int codEmpresa, ref int planilhaOs, ref string pathLayout, ref bool gerarPDF, ref short opcao);
    }
}
