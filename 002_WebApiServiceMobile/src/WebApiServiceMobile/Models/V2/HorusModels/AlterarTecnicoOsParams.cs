/*
 * Carries one technician change for one service order: the requesting user, the order's internal
 * code and the new technician's code.
 */
namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public struct AlterarTecnicoOsParams
    {
        public string usuario;
        public int codigoInternoOs;
        public int codigoTecnico;
    }
}
