/*
 * Product line on a service order with quantity, unit price, reason and billing flag.
 */
namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class ProdutoDetalheOs : ProdutoOsBase
    {
        public double quantidade;
        public double valorUnitario;
        public string motivo;
        public bool cobraCliente;
    }
}
