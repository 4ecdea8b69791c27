/*
 * Bounds a date range by start and end instants; a default instance holds DateTime.MinValue in
 * both.
 */
using System;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public struct BuscarOSsDateParams
    {
        public DateTime inicio;
        public DateTime final;
    }
}
