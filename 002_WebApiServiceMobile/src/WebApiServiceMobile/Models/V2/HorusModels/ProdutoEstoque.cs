/*
 * Stock entry adding company, quantity, price and cost to the shared product fields.
 */
using MyApp;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    public class ProdutoEstoque : ProdutoOsBase
    {
        public int codigoEmpresa;
        public double quantidade;
        public double preco;
        public double custo;
    }
}
