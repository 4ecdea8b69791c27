using System;
using System.Data.SqlClient;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Resources.Mapa;

namespace WebApiServiceMobile.Controllers
{
    public class GetContatosClienteQuery
    {
        public String Email { get; set; }
        public String Senha { get; set; }
    }
}
