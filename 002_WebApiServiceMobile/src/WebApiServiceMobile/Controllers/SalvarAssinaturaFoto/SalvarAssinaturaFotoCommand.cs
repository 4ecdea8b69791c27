namespace WebApiServiceMobile.Controllers
{
  /// <summary>
  /// Photo taken at the signature of a digital acceptance (CodTestemunha 0) or of one of its
  /// witnesses.
  /// </summary>
  public class SalvarAssinaturaFotoCommand
  {
    public int CodAceite { get; set; }
    public int CodTestemunha { get; set; }
    public byte[] ConteudoArquivo { get; set; }
    public string NomeArquivoOriginal { get; set; }
  }
}
