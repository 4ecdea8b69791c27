using System;
using System.IO;
using Inside.Service.Docs;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Checks the quote template of a unit (DadosEntidades 215): the office suite its extension
    /// asks for (.odt LibreOffice, .doc/.docx MS Office) and whether the file can be opened.
    /// Every problem found goes to Erros.
    /// </summary>
    public class DocConfig : DocConfigVb
    {
        public DocConfig(int unidade)
        {
            string modelo = Unidade.BuscarModeloOrcamento(unidade);
            if (string.IsNullOrWhiteSpace(modelo))
            {
                Erros.Add("Modelo de orçamento não configurado para a unidade.");
                return;
            }

            string extensao = Path.GetExtension(modelo).ToLower();
            if (extensao == ".odt")
                UsaLibreOffice = true;
            else if (extensao == ".doc" || extensao == ".docx")
                UsaMSOffice = true;
            else
            {
                Erros.Add("Extensão do arquivo inválida! Espera-se .odt, .doc ou .docx");
                return;
            }

            try
            {
                using (File.OpenRead(modelo)) { }
                AbriuDocMSOffice = UsaMSOffice;
                AbriuDocLibreOffice = UsaLibreOffice;
            }
            catch (Exception ex)
            {
                Erros.Add($"Não foi possível abrir o modelo de orçamento {modelo}: {ex.Message}");
            }
        }
    }
}
