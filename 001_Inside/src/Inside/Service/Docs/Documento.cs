/*
 * Generates budget and service-order documents by handing the work to an external COM component,
 * picking its Word routine for .doc/.docx layouts and its "Open" routine for .odt layouts. Each
 * method clears the two ref outputs, opens an ADODB connection from the configuration folder, and
 * passes it with the identifiers and layout path to the component. The component's returned string
 * lands in arquivoGerado. Failures come back as text in descricaoErro instead of exceptions, and
 * caught exceptions are also logged. Orcamento binds late by ProgID and reflection, while
 * OrdemServico uses the typed interop class created from a CLSID.
 */
using System;
using System.Runtime.InteropServices;
using ADODB;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using ExceptionError = System.Exception;

namespace Inside.Service.Docs
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable class identity each time the assembly is
    /// registered.
    /// </summary>
    [ComVisible(true)]
    [Guid("07D50C3F-1BE3-46C1-B8FB-89F8158E9016")]
    public class Documento : IDocumento
    {
        private const int wdExportFormatPDF = 17;

        public Documento()
        {
        }

        /// <summary>
        /// An empty descricaoErro means success. The two early returns for an unregistered or
        /// uncreatable component happen before the outputs are cleared, so arquivoGerado then keeps
        /// whatever value the caller passed in.
        /// </summary>
        [ComVisible(true)]
        public void Orcamento(long codUnidade, long codEmpresa, string pastaArquivoConfiguracao, double planilhaOrcamento, string pathLayout, ref string descricaoErro, ref string arquivoGerado, bool gerarPDF = true)
        {
            try
            {
                // This overload returns null rather than throwing when the ProgID is not
                // registered, which is why the null check follows.
                Type type = Type.GetTypeFromProgID("DLLFuncoesService.GeraDocsService");
                if (type == null)
                {
                    descricaoErro = "Erro: Tipo COM não encontrado. Certifique-se de que a DLL está registrada corretamente.";
                    return;
                }

                object objStyleDLL = Activator.CreateInstance(type);
                if (objStyleDLL == null)
                {
                    descricaoErro = "Erro ao criar a instância da DLL COM.";
                    return;
                }

                descricaoErro = "";
                arquivoGerado = "";

                bool usarMSOffice;
                // The comparison is ordinal, so it is case-sensitive on whatever getExtensionFile
                // returns. Any extension other than the three listed stops here with an error.
                var extensao = Functions.getExtensionFile(pathLayout);
                if (String.CompareOrdinal(extensao, ".odt") == 0)
                    usarMSOffice = false;
                else if (String.CompareOrdinal(extensao, ".doc") == 0 || String.CompareOrdinal(extensao, ".docx") == 0)
                    usarMSOffice = true;
                else
                {
                    descricaoErro = $"Extensão do arquivo inválida!{Microsoft.VisualBasic.Constants.vbCrLf}Espera-se .odt, .doc ou .docx";
                    return;
                }

                ADODB.Connection conn = Functions.OpenConnService(pastaArquivoConfiguracao);

                // Late binding resolves the method by name at run time. The argument array must
                // match the component's parameter order, with the connection first and the two
                // literal false values in the sixth and seventh positions.
                if (usarMSOffice)
                    arquivoGerado = Conversions.ToString(
                        objStyleDLL.GetType().InvokeMember("GeraOrçamento",
                            System.Reflection.BindingFlags.InvokeMethod, null, objStyleDLL,
                            new object[] { conn, codUnidade, codEmpresa, planilhaOrcamento, pathLayout, false, false, gerarPDF }));
                else
                    arquivoGerado = Conversions.ToString(
                        objStyleDLL.GetType().InvokeMember("GeraOrçamentoOpen",
                            System.Reflection.BindingFlags.InvokeMethod, null, objStyleDLL,
                            new object[] { conn, codUnidade, codEmpresa, planilhaOrcamento, pathLayout, false, false, gerarPDF }));
            }
            catch (ExceptionError ex)
            {
                // This catches failures from opening the connection as well as from the component.
                // The message is placed on a new line after the fixed prefix.
                descricaoErro = $"Ocorreu um erro na geração do documento{Microsoft.VisualBasic.Constants.vbCrLf}{ex.Message}";

                Functions.GeraLogExcecao(ex.Message);
            }
        }

        [ComVisible(true)]
        public void OrdemServico(long codUnidade, long codEmpresa, string pastaArquivoConfiguracao, double planilhaOs, string pathLayout, ref string descricaoErro, ref string arquivoGerado, bool gerarPDF = true)
        {
            try
            {
                // Creation failures here throw and are reported by the catch below, not by null
                // checks as in Orcamento.
                DLLFuncoesService.GeraDocsService objStyleDLL = (DLLFuncoesService.GeraDocsService)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("F5334ACA-D17C-4E4B-A6AB-EF251B6911C3")));

                descricaoErro = "";
                arquivoGerado = "";

                bool usarMSOffice;

                string extensao = Functions.getExtensionFile(pathLayout);
                if (String.CompareOrdinal(extensao, ".odt") == 0)
                    usarMSOffice = false;
                else if (String.CompareOrdinal(extensao, ".doc") == 0 || String.CompareOrdinal(extensao, ".docx") == 0)
                    usarMSOffice = true;

                // This chain alone decides the branch. An unknown extension returns with an error
                // before any connection is opened.
                if (String.CompareOrdinal(extensao, ".odt") == 0)
                    usarMSOffice = false;
                else if (String.CompareOrdinal(extensao, ".doc") == 0 || String.CompareOrdinal(extensao, ".docx") == 0)
                    usarMSOffice = true;
                else
                {
                    descricaoErro = $"Extensão do arquivo inválida!{Microsoft.VisualBasic.Constants.vbCrLf}Espera-se .odt, .doc ou .docx";
                    return;
                }

                ADODB.Connection conn = Functions.OpenConnService(pastaArquivoConfiguracao);

                if (usarMSOffice)
                {
                    // The interop signature takes every argument by ref and as int or short, so
                    // the values are copied into locals. The checked casts throw
                    // OverflowException, which is caught below, when a value exceeds int, for
                    // example a codUnidade of 3000000000. Math.Round rounds half to even, so 2.5
                    // becomes 2 and 3.5 becomes 4.
                    int codUnidadeParam = checked((int)codUnidade);
                    int codEmpresaParam = checked((int)codEmpresa);
                    int planilhaOsParam = checked((int)Math.Round(planilhaOs));
                    short opcaoParam = 0;
                    arquivoGerado = objStyleDLL.GeraOS(ref conn, ref codUnidadeParam, ref codEmpresaParam, ref planilhaOsParam, ref pathLayout, ref gerarPDF, ref opcaoParam);
                    planilhaOs = planilhaOsParam;
                    codEmpresa = codEmpresaParam;
                    codUnidade = codUnidadeParam;
                }
                else
                {
                    // Same conversions as the Word branch, but this branch calls GeraOSOpen.
                    int codUnidadeParam = checked((int)codUnidade);
                    int codEmpresaParam = checked((int)codEmpresa);
                    int planilhaOsParam = checked((int)Math.Round(planilhaOs));
                    short opcaoParam = 0;
                    arquivoGerado = objStyleDLL.GeraOSOpen(ref conn, ref codUnidadeParam, ref codEmpresaParam, ref planilhaOsParam, ref pathLayout, ref gerarPDF, ref opcaoParam);
                    planilhaOs = planilhaOsParam;
                    codEmpresa = codEmpresaParam;
                    codUnidade = codUnidadeParam;
                }
            }
            catch (ExceptionError ex)
            {
                descricaoErro = $"Ocorreu um erro na geração do documento{Microsoft.VisualBasic.Constants.vbCrLf}{ex.Message}";

                Functions.GeraLogExcecao(ex.Message);
            }
        }
    }
}
