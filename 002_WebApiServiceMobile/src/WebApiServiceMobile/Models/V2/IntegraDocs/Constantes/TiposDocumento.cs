/*
 * Names the document-type codes as three-character string constants. Each carries a readable label
 * in a DescriptionAttribute, which reflection on the field can fetch.
 */
using System.ComponentModel;

namespace WebApiServiceMobile.Models.V2.IntegraDocs.Constantes
{
    // Constantes para TipoDocumento
    public static class TiposDocumento
    {
        /// <summary>
        /// Codes are zero-padded strings, so a comparison with an unpadded value such as "1" fails.
        /// </summary>
        [Description("001 - Boleto de parcela(s)/consolidado")]
        public const string BoletoIndividual = "001";

        [Description("002 - Multi Boleto. Gera 1 PDF com multiplos parcelas")]
        public const string MultiBoleto = "002";

        [Description("003 - NFSe (Serviço)")]
        public const string NotaFiscalServico = "003";

        [Description("004 - Nota Fiscal da Venda de Produto")]
        public const string NotaFiscalProduto = "004";

        [Description("005 - Orçamento de Venda de Produtos")]
        public const string Orcamento = "005";

        [Description("006 - Crítica da OS (Ordem de serviço)")]
        public const string CriticaOs = "006";

        /// <summary>
        /// This label ends with a space, which any exact comparison on the label text must include.
        /// </summary>
        [Description("008 - 1 PDF para cada Anexo de OS ")]
        public const string Anexos = "008";
    }
}
