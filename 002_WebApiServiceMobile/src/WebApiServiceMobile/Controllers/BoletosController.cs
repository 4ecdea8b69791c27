/*
 * Exposes a Web API GET action that returns a bank payment slip as a string, delegating all
 * generation to Boleto.GerarBoletoBancarioComDados.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web;
using WebApiServiceMobile.Models;
using System.Data.SqlClient;
using Dapper;
namespace WebApiServiceMobile.Controllers
{
    public class BoletosController : ApiController
    {
        public string GetBoletos(string nossoNumero, int codigoCliente, int codBanco, bool original=false)
        {
            // The fourth argument is always true; original defaults to false when the caller omits
            // it.
            return Boleto.GerarBoletoBancarioComDados(nossoNumero, codigoCliente,codBanco, true,original);
        }
    }
}
