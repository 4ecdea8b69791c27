/*
 * Route request and item structs: cancelling takes the route code, user and reason, and closing
 * takes only the code and user. OSRota pairs an order with its distance text and an attended flag.
 */
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct CancelarRotaParams
    {
        public int codigoRota;
        public string usuario;
        public string motivo;
    }

    public struct EncerrarRotaParams
    {
        public int codigoRota;
        public string usuario;
    }

    public struct OSRota
    {
        public int codigo;
        public OrdemServicoBase os;
        public string distancia;
        public bool atendida;
    }
}
