/*
 * Holds CodContato and CodCliente as long keys, with no behavior.
 */
using System.Data.SqlClient;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class GetDadosCompletosQuery
    {
        public long CodContato { get; set; }
        public long CodCliente { get; set; }
    }
}
