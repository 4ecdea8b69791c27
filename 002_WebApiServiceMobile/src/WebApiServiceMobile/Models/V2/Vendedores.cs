


/*
 * Minimal salesperson row. ultimaPosicao reads DateTime.MinValue when unset.
 */
namespace WebApiServiceMobile.Models.V2

{
    public struct Vendedores
    {
        public int codCliente;
        public string nomeCliente;
        public System.DateTime ultimaPosicao;
        public int gecom;
    }
}
