using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Endereco
    {
        /// <summary>
        /// Field names are lowercase with underscores so Json.NET binds them by name to the map
        /// lookup's address component keys.
        /// </summary>
        public struct maps
        {
            public string long_name;
            public string short_name;
            public string[] types;
        }
    }
}
