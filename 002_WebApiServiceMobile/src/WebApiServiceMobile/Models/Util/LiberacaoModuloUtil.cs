using System;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Models.Util
{
    /// <summary>
    /// Licença dos módulos da unidade: o ModLib da unidade (uma letra por módulo, "A" = liberado) ou,
    /// sem ele, o segmento contratado consultado no serviço de licenças do fornecedor.
    /// </summary>
    public class LiberacaoModuloUtil
    {
        private const int POSICAO_PORTAL = 9;
        private const int POSICAO_KIT_MOBILE = 12;

        private readonly string modLib;
        private readonly int codUnidade;

        public LiberacaoModuloUtil(string modLib, int codUnidade)
        {
            this.codUnidade = codUnidade;
            this.modLib = string.IsNullOrEmpty(modLib)
                ? Convert.ToString(Funcoes.Pesquisa("ModLib", "Unidades", $"CodUnidade = {codUnidade}", false))
                : modLib;
        }

        /// <summary>
        /// O portal do cliente tem de estar liberado para a unidade; senão, lança a exceção.
        /// </summary>
        public void ValidaProduto()
        {
            string unidade = codUnidade.ToString().PadLeft(4, '0');

            if (Liberado(modLib, POSICAO_PORTAL)
                || (Funcoes.ObterVersao(unidade) == "SERVICE" && Funcoes.ValidaSegmento((int)Unidade.SegmentoUnidade.PORTAL_CLIENTE, unidade)))
                return;

            throw new Exception("O Portal do Cliente não está liberado para esta unidade. Entre em contato com o fornecedor do sistema.");
        }

        /// <summary>
        /// Módulo de vendas (aplicativo do vendedor): liberado no kit mobile do ModLib ou no segmento
        /// contratado.
        /// </summary>
        public static bool validaModuloVendas(string modLib, int codUnidade)
        {
            return Liberado(modLib, POSICAO_KIT_MOBILE)
                || Funcoes.ValidaSegmento((int)Unidade.SegmentoUnidade.PROSPECT_MOBILE, codUnidade.ToString());
        }

        private static bool Liberado(string modLib, int posicao)
        {
            return ((modLib ?? "") + "XXXXXXXXXXXXX").Substring(posicao, 1) == "A";
        }
    }
}
