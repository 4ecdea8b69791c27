/*
 * Lightweight route summary with dates as strings and progress as two counts. For example,
 * totalOSsRealizadas 3 with totalOSsRota 8 means three of eight orders are done.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct RotaBasicaV2
    {
        public int codigo;
        public int codigoUnidade;
        public string descricao;
        public string status;
        public int codigoTecnico;
        public string nomeTecnico;
        public int totalOSsRota;
        public int totalOSsRealizadas;
        public string dataCriacao;
        public string dataCadastro;
        public string motivoCancelamento;
    }
}
