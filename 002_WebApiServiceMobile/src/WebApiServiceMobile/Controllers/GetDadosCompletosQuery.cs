using Inside.Core.Business.IServices;
using System.Data.SqlClient;
using Inside.Core.Business;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Resources.Mapa;

namespace WebApiServiceMobile.Controllers
{
    public class GetDadosCompletosQuery
    {
        public long CodContato { get; set; }
        public long CodCliente { get; set; }
    }
}
