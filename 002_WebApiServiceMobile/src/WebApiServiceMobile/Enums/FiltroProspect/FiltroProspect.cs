/*
 * Three filter enums with the same shape: 0 is AMBOS, and 1 and 2 are the two single choices, so 0
 * is the default.
 */
namespace WebApiServiceMobile.Enums.FiltroProspect
{
    public enum RepasseProspectEnum
    {
        AMBOS = 0,
        REPASSADO = 1,
        NAO_REPASSADO = 2
    }

    public enum StatusProspectEnum
    {
        AMBOS = 0,
        ATIVO = 1,
        INATIVO = 2
    }

    public enum EfetivadoProspectEnum
    {
        AMBOS = 0,
        EFETIVADO = 1,
        PROSPECT = 2
    }
}
