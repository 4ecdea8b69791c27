/*
 * Carries a code and its description, with no logic of its own.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos
{
    public class ConfigInadimplenciaDto
    {
        public string Codigo { get; set; }
        public string Descreve { get; set; }
    }
}
