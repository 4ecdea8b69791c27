/*
 * Holds a client's numeric code and name as a plain data carrier.
 */
using System.Web;

namespace WebApiServiceMobile.Models
{
    public class DadosClientesContatoDto
    {
        public long CodCliente { get; set; }
        public string NomeCliente { get; set; }
    }
}
