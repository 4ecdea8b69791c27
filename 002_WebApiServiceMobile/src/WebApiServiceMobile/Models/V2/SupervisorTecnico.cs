/*
 * Supervisor entry that pairs a client code and a unit code with a display name.
 */
namespace WebApiServiceMobile.Models.V2
{
    public struct SupervisorTecnico
    {
        public int codCliente;

        public int codUnidade;

        public string nome;
    }
}
