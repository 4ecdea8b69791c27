/*
 * Groups lists for a form; technical and commercial managers share the SupervisorTecnico type.
 */
using System.Collections.Generic;
using WebApiServiceMobile.Models.V2.HorusModels;

namespace WebApiServiceMobile.Models.V2
{
    public struct ComboForm
    {
        public List<Vendedores> vendedores;
        public List<SupervisorTecnico> gerentesTecnicos;
        public List<SupervisorTecnico> gerentesComerciais;
    }
}
