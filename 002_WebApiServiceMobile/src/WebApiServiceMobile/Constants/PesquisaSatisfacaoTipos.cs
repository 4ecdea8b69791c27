/*
 * Single-character codes that identify satisfaction survey types, to be compared against stored
 * survey values.
 */
using System.Web;

namespace WebApiServiceMobile.Constants
{
    public class PesquisaSatisfacaoTipos
    {
        public const string PERIODICA = "P";
        public const string ACOMPANHAMENTO_RECLAMACAO = "R";
        public const string MANUTENCAO = "M";
        public const string POS_VENDA = "I";
    }
}
