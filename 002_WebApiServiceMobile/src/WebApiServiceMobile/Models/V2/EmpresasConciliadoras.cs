/*
 * Selectable company entry pairing a company code and unit with a label and a selected flag.
 */
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public struct EmpresasConciliadoras
    {
        public int codEmpresa;
        public int unidade;
        public bool selected;
        public string label;
    }
}
