/*
 * Search parameters made of unit codes and status strings; either list is null unless a caller
 * sets it.
 */
using WebApiServiceMobile.Models.V2.HorusModels;
using System.Collections.Generic;


namespace WebApiServiceMobile.Models.V2
{
    public struct BuscarVendedoresParams
    {
        public List<int> unidades;
        public List<string> status;
    }
}
