/*
 * Remoting wrapper whose static substituiTextos forwards a field and a text to substituiTextosDLL
 * and returns its result unchanged.
 */
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class SubstituiValor : GeradorRelatoriosDLL.SubstituiValor
    {
       public static string substituiTextos( GeradorRelatoriosDLL.Campos campo, string texto)
        {
            return GeradorRelatoriosDLL.SubstituiValor.substituiTextosDLL(campo, texto);
        }
    }
}
