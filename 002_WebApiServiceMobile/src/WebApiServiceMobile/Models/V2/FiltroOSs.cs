/*
 * Filter criteria for OS searches: company choices, modalities, priority, defect, opening and
 * closing date ranges, a selected technician and supervisor, activities, cities and
 * neighbourhoods. Dates are strings, so their format must match whatever parses them. DefeitoOS,
 * Tecnico and SupervisorTecnico fields are held by value.
 */
using System.Collections.Generic;
using System.Web;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct FiltroOSs
    {
        public List<EmpresasConciliadoras> empresasAberturas;
        public List<string> modalidade;
        public string prioridade;
        public DefeitoOS defeitosOs;
        public string dataAberturaInicio;
        public string dataAberturaFim;
        public string dataFechamentoInicio;
        public string dataFechamentoFim;
        public string mostrarOSs;
        public Tecnico tecnicoSelecionado;
        public SupervisorTecnico supervisorSelecionado;
        public bool filtraDataAgendamento;
        public List<AtividadesCliente> atividades;
        public List<string> cidades;
        public List<string> bairros;
    }
}
