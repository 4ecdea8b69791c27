/*
 * Full route for the V2 API: summary fields, the assigned technician, the route's orders, and
 * start and end points. TecnicoV2 is a struct, so the technician is stored inline and copied with
 * the route. The oss list is shared between copies.
 */
using System.Collections.Generic;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct RotaV2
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

        public string dataInicialRotaTecnico;
        
        public string usuarioGravacao;

        public string overviewPolyline;

        public TecnicoV2 tecnico;

        public List<OSRota> oss;

        public PontoRota pontoInicial;

        public PontoRota pontoFinal;

        public string tipoMontagem;
    }
}
