/*
 * Exposes the library group type to FluorineFx remoting without adding members.
 */
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace GeradorRelatorios
{
    [FluorineFx.RemotingService]
    public class Grupo:GeradorRelatoriosDLL.Grupo
    {
    }
}
