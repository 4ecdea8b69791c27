/*
 * A unit the user may log into. Its code is a long, unlike the int unit codes in the other models.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct UnidadesLogin
    {
        public long codUnidade;

        public string unidade;
    }
}
