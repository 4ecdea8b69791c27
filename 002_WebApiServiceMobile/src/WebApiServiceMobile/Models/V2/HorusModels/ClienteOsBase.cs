/*
 * Plain data holder for the customer or technician of a service order, tagged "C" or "T" by the
 * mappers.
 */
using MyApp;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class ClienteOsBase
    {
        public int codigo;
        public string nome;
        public string modalidade;
        public string nomeFantasia;
        public string telefone;
        public string tipo;
    }
}
