/*
 * Technician profile for the V2 API, stored inline in RotaV2. It shares most fields with
 * TecnicoMapaV2 but has no coordinates. It adds a second last-notification date and a manager
 * flag.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct TecnicoV2
    {
        public int codigoUnidade;
        public int codigo;
        public string nome;
        public string telefone;
        public string nomeUsuario;
        public int codigoGerente;
        public string nomeGerente;
        public string status;
        public string nivelBateria;
        public string dataUltimaNotificacao;
        public string dataUltimaNotificacaoGeral;
        public string tipoUltimaNotificacao;
        public int osUltimaNotificacao;
        public int codigoRota;
        public int numOSsRota;
        public int numOSsRealizadasRota;
        public HorusModels.Endereco endereco;
        public bool gerente;
        
        /// <summary>
        /// Stored next to osUltimaNotificacao, much as OSsTecnicos keeps numOS apart from
        /// codInterno.
        /// </summary>
        public int osUltimaNotificacaoCodInterno;
    }
}
