/*
 * Route filter built from a date range and status as strings, a selected supervisor and
 * technician, and one unit code.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct FiltroRota
    {
        public string dataInicio;
        public string dataFim;
        public string statusRota;
        public SupervisorTecnico supervisorSelecionado;
        public Tecnico tecnicoSelecionado;
        public int unidade;
    }
}
