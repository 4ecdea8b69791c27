using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;

namespace WebApiServiceMobile.Controllers
{
  /// <summary>
  /// Writes the photo into the unit's acceptance folder and records its path in
  /// ACE_FotoAssinaturaAceite, of the acceptance or of the witness. An acceptance that was waiting
  /// only for the photo (status P) becomes finished (F).
  /// </summary>
  public class SalvarAssinaturaFotoCommandHandler
  {
    public async Task Handle(SalvarAssinaturaFotoCommand command)
    {
      if (command.ConteudoArquivo == null || command.ConteudoArquivo.Length == 0)
        throw new ArgumentException("Arquivo vazio");

      try
      {
        Unidade.UnidadeModel unidade = Unidade.BuscarUnidadePorAceiteDigital(command.CodAceite);
        string diretorio = ArquivoPortal.FormataDiretorioAceiteDigital(unidade.CodUnidade);
        Directory.CreateDirectory(diretorio);

        string extensao = Path.GetExtension(command.NomeArquivoOriginal ?? "");
        if (string.IsNullOrEmpty(extensao))
          extensao = ".jpg";
        string caminho = Path.Combine(diretorio, $"FotoAssinatura_{command.CodAceite}_{command.CodTestemunha}{extensao}");
        File.WriteAllBytes(caminho, command.ConteudoArquivo);

        using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
        {
          await con.OpenAsync();
          using (SqlCommand cmd = new SqlCommand("", con))
          {
            cmd.Parameters.AddWithValue("@Foto", caminho);
            cmd.Parameters.AddWithValue("@CodAceite", command.CodAceite);
            if (command.CodTestemunha == 0)
            {
              cmd.CommandText = @"UPDATE AceiteDigital SET ACE_FotoAssinaturaAceite = @Foto,
                                         Ace_Status = CASE WHEN Ace_Status = 'P' THEN 'F' ELSE Ace_Status END
                                  WHERE Ace_Codigo = @CodAceite";
            }
            else
            {
              cmd.CommandText = @"UPDATE AceiteDigitalEnvioTestemunha SET ACE_FotoAssinaturaAceite = @Foto
                                  WHERE AceiteCodigo = @CodAceite AND CodInternoTestemunha = @CodTestemunha";
              cmd.Parameters.AddWithValue("@CodTestemunha", command.CodTestemunha);
            }

            if (await cmd.ExecuteNonQueryAsync() == 0)
              throw new Exception("Aceite digital não encontrado");
          }
        }
      }
      catch (Exception ex)
      {
        LogHandler.WriteErrorLog("SalvarAssinaturaFotoCommandHandler", ex.Message, "AceiteBravezaico");
        throw;
      }
    }
  }
}
