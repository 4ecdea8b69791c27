/*
 * Code and name of one auxiliary technician, held in the OSsTecnicos.tecnicoAuxiliar list.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct TecnicoAuxiliar
    {
        public int codTecnico;

        public string nomeTecnico;
    }
}
