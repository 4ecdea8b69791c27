/*
 * Plain settable property bag used as a result row, with an int product code, decimal quantity,
 * points and price, several text fields and the cobraLocado flag.
 */
namespace WebApiServiceMobile.Dtos.Results.Orcamento
{
  public class ProdutoOrcamentoDto
  {
    public int codProduto { get; set; }
    public string descricao { get; set; }
    public string codFabricante { get; set; }
    public decimal quantidade { get; set; }
    public string marca { get; set; }
    public bool cobraLocado { get; set; }
    public decimal pontos { get; set; }
    public string grupoOrcamento { get; set; }
    public decimal preco { get; set; }
  }
}
