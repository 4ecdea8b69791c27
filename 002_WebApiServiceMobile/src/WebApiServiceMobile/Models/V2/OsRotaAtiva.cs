/*
 * Links a route to one of its orders, with the route's total and completed order counts.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct OsRotaAtiva
    {
        public int codigoRota;
        public int codigoOs;
        public int totalOSsRota;
        public int totalOSsRealizadas;
    }
}
