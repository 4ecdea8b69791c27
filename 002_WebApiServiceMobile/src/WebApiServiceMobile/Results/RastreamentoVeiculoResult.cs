/*
 * Plain data carriers for vehicle tracking: a list entry pairing an internal code with an id and
 * plate, and a detail record whose fields are all strings.
 */
namespace WebApiServiceMobile.Results
{
  public class RastreamentoVeiculoResult
  {
    public int CodInterno { get; set; }
    public string Id { get; set; }
    public string Placa { get; set; }
  }

  public class RastreamentoDetalhesVeiculoResult
  {
    public string Id { get; set; }
    public string Cor { get; set; }
    public string Ano { get; set; }
    public string Placa { get; set; }
    public string Modelo { get; set; }
    public string Combustivel { get; set; }
  }
}
