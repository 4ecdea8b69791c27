/*
 * Four signer roles numbered 0 to 3, with CLIENTE as the default value.
 */
using System.Web;

namespace WebApiServiceMobile.Enums
{
    public enum TipoAssinanteAceiteDigital
    {
        CLIENTE = 0,
        ASSINANTE_SECUNDARIO = 1,
        TESTEMUNHA_PRIMARIA = 2,
        TESTEMUNHA_SECUNDARIA = 3
    }
}
