/*
 * Values are explicit, non-sequential codes; casting any other integer yields an unnamed value.
 */
namespace WebApiServiceMobile.Enums
{
    public enum UnidadeMedidaEnum
    {
        QUILOMETRO = 75,
        MILHA_NAUTICA = 78,
        METRO = 109
    }
}
