/*
 * Plain settable property bag with tracker fields (CodRastreador, IdRastreador, ModeloRastreador)
 * and chip fields (CodChip, Serial, Ddd, Linha, Operadora); both codes are long.
 */
namespace WebApiServiceMobile.Dtos.Results.Rastreadores
{
  public class RastreadorDto
  {
    public long CodRastreador { get; set; }
    public string IdRastreador { get; set; }
    public string ModeloRastreador { get; set; }
    public long CodChip { get; set; }
    public string Serial { get; set; }
    public string Ddd { get; set; }
    public string Linha { get; set; }
    public string Operadora { get; set; }
  }
}
