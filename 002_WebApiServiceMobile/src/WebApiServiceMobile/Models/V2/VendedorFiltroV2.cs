/*
 * Salesperson entry for a filter list: unit code, salesperson code and name.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct VendedorFiltroV2
    {
        public int codigoUnidade;
        public int codigo;
        public string nome;
    }
}
