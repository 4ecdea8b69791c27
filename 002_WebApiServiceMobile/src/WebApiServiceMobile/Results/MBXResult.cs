using System.Collections.Generic;

namespace WebApiServiceMobile.Results
{
  /// <summary>
  /// Answer of the MBX (URA) e-mail registration: the customer and the slips sent.
  /// </summary>
  public class MBXResult
  {
    public int Cliente { get; set; }
    public string Documento { get; set; }
    public string Telefone { get; set; }
    public string Email { get; set; }
    public int OpcaoInformada { get; set; }
    public List<MBXDuplicata> Duplicatas { get; set; } = new List<MBXDuplicata>();
  }

  public class MBXDuplicata
  {
    public int Codigo { get; set; }
  }
}
