/*
 * Codes start at 1, so the default value 0 matches no member.
 */
namespace WebApiServiceMobile.Enums
{
    public enum ETipoBoletoMBX
    {
        Vencido = 1,
        AVencer = 2,
        Ambos = 3
    }
}
