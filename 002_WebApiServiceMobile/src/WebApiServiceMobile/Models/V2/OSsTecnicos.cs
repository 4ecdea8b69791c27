/*
 * Flat record of one service order from its technician's side, joining client, technician,
 * location, schedule and status data. Assignment copies every field, but copies share the same
 * tecnicoAuxiliar list.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct OSsTecnicos

    {
        public int codInterno;

        public int codCliente;

        public int codTecnico;

        public int planilha;

        public int codEmpresa;

        public int numOS;

        /// <summary>
        /// Held as int, unlike the bool agendada in OrdemServicoV2.
        /// </summary>
        public int agendada;

        public string status;

        /// <summary>
        /// Defaults to 0, which matches no StatusPrazo member.
        /// </summary>
        public StatusPrazo statusPrazo;

        public string cliente;

        public string clienteFantasia;

        public string tecnico;

        public string bairro;

        public string observacao;

        public string modalidade;

        public string prioridade;

        public double latitude;

        public double longitude;

        public System.DateTime dataEntrega;

        public System.DateTime dataAgenda;

        public System.DateTime fimAgenda;

        public System.DateTime abertura;

        public System.DateTime evento;

        public System.Collections.Generic.List<TecnicoAuxiliar> tecnicoAuxiliar;

        public string tipo;

        public int gerente;

        public string endereco;
    }
}
