/*
 * Holds ten independent boolean Libera flags with no client code or name; DadosCompletosContatoDto
 * repeats the same flags alongside those.
 */
using System.Web;

namespace WebApiServiceMobile.Models
{
    public class PermissoesContatoClienteDto
    {
        /// <summary>
        /// Any flag left unset stays false.
        /// </summary>
        public bool LiberaAceiteDigital { get; set; }
        public bool LiberaAvisoViagem { get; set; }
        public bool LiberaCartao { get; set; }
        public bool LiberaFinanceiro { get; set; }
        public bool LiberaMeuContrato { get; set; }
        public bool LiberaMonitoramento { get; set; }
        public bool LiberaOrdensServico { get; set; }
        public bool LiberaNotasFiscais { get; set; }
        public bool LiberaRastreamento { get; set; }
        public bool LiberaSAC { get; set; }
    }
}
