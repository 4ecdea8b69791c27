/*
 * Salesperson profile for the V2 API, parallel to TecnicoV2 but with no route or order fields. It
 * adds tipoUltimoEvento next to the last-notification type, and its dates are strings.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct VendedorV2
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
        public string tipoUltimoEvento;
        public HorusModels.Endereco endereco;
        public bool gerente;
    }
}
