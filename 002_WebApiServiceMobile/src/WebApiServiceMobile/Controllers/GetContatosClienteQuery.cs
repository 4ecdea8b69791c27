/*
 * Carries an Email and a Senha string as a plain settable bag.
 */
using System;
using System.Data.SqlClient;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Controllers
{
    public class GetContatosClienteQuery
    {
        public String Email { get; set; }
        public String Senha { get; set; }
    }
}
