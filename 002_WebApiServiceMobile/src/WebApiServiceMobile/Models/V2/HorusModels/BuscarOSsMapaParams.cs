/*
 * Collects the filter criteria for a map query of service orders: several value lists plus an
 * opening-date range. In a default instance every list is null.
 */
using System.Collections.Generic;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public struct BuscarOSsMapaParams
    {
        public List<int> unidades;
        public List<int> tecnicos;
        public List<string> tiposOs;
        public List<string> statusPrazo;
        public List<string> prioridadesOs;
        public List<int> empresas;
        public List<string> bairros;
       
        /// <summary>
        /// A nested struct, so copying the filter copies the range, while the lists stay shared
        /// between copies.
        /// </summary>
        public BuscarOSsDateParams dataAbertura;
    }
}
