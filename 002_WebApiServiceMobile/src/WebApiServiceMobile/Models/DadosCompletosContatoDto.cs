/*
 * Combines a client's code and name with the same ten boolean Libera flags that
 * PermissoesContatoClienteDto carries, so one object holds both identity and flags.
 */
using System.Web;

namespace WebApiServiceMobile.Models
{
    public class DadosCompletosContatoDto
    {
        public long CodCliente { get; set; }
        public string NomeCliente { get; set; }
        /// <summary>
        /// Each flag defaults to false until it is set explicitly.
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
