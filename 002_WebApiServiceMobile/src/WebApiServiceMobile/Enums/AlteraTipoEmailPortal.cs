/*
 * Three named codes; CARTAO_CREDITO implicitly takes 0, right after DEFAULT = -1.
 */
namespace WebApiServiceMobile.Enums
{
    public enum AlteraTipoEmailPortal
    {
        DEFAULT = -1,
        CARTAO_CREDITO,
        ABERTURA_OS = 2
    }
}
