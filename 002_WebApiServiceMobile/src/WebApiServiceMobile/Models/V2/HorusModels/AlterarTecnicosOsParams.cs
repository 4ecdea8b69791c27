/*
 * Groups several single-order technician changes under one requesting user; a default instance has
 * a null list.
 */
using System.Collections.Generic;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public struct AlterarTecnicosOsParams
    {
        public string usuario;
        public List<AlterarTecnicoOsParams> oss;
    }
}
