/*
 * Carries a single Codigo string as a plain data transfer object.
 */
using System.Web;

namespace WebApiServiceMobile.Controllers.CriarOsWhatsapp.Dtos
{
    public class ConfigOsRetiradaDto
    {
        public string Codigo { get; set; }
    }
}
