/*
 * Plain holder for CodContato and CodCliente long values, with no validation.
 */
using System.Data.SqlClient;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class GetPermissoesContatoQuery
    {
        public long CodContato { get; set; }
        public long CodCliente { get; set; }
    }
}
