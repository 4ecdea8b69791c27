/*
 * Salesperson state for a map, shaped like TecnicoMapaV2 but without route progress and with an
 * appointment description. Position is numeric, while dates and battery level are strings.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct VendedorMapaV2
    {
        public int codigo;
        public string nome;
        public string nomeUsuario;
        public int codigoUnidade;
        public int codigoGerente;
        public string nomeGerente;
        public string status;
        public int osUltimaNotificacao;
        public string tipoUltimaNotificacao;
        public string dataUltimaNotificacao;
        public double latitude;
        public double longitude;
        public string nivelBateria;
        public Endereco endereco;
        public string telefone;

        public string descricaoAgendamento;
    }
}
