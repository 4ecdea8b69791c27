/*
 * Technician state for a map: identity, manager, status, last notification, numeric position,
 * battery text and current route progress. The notification date is a string.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct TecnicoMapaV2
    {
        public int codigo;
        public string nome;
        public string nomeUsuario;
        public string telefone;
        public int codigoUnidade;
        public int codigoGerente;
        public string nomeGerente;
        public string status;
        public int codigoOS;
        public int osUltimaNotificacao;
        public string tipoUltimaNotificacao;
        public string dataUltimaNotificacao;
        public double latitude;
        public double longitude;
        public string nivelBateria;
    
        /// <summary>
        /// These counts mirror the RotaV2 totals. If left unset, all three read zero.
        /// </summary>
        public int codigoRota;
        public int numOSsRota;
        public int numOSsRealizadasRota;
        public Endereco endereco;
    }
}
