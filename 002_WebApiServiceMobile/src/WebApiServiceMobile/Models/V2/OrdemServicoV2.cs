/*
 * Service-order record for the V2 API that holds every date and the deadline status as strings,
 * not DateTime or StatusPrazo. Whoever fills or reads it does the parsing and formatting. A
 * default instance has null strings, zero codes and coordinates, and agendada false.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct OrdemServicoV2
    {
        public int codigo;

        public int numero;

        public int codigoCliente;

        public string nomeCliente;

        public string fantasiaCliente;

        public string telefoneCliente;

        public int codigoTecnico;

        public string nomeTecnico;

        public string telefoneTecnico;

        public string endereco;

        public string bairro;

        public int codigoEmpresa;

        /// <summary>
        /// A string here, unlike the StatusPrazo enum in OSsTecnicos, so moving between the two
        /// models needs an explicit conversion.
        /// </summary>
        public string statusPrazo;

        public string status;

        public string statusAtendimento;

        public string tipo;

        public string prioridade;

        public int planilha;

        public bool agendada;

        public string dataAgendamento;

        public string dataAbertura;

        public string dataFinalAgendamento;

        public string dataEncerramento;

        public string dataFechamento;

        public double latitude;

        public double longitude;
        
        public string observacoes;
        
        public string observacoesFechamento;
    }
}
