using System;
using System.IO;
using Inside.Service.Docs;

namespace Inside.Example
{
    // Calls the COM entry of 001_Inside the way a COM client does: through IDocumento, with a
    // configuration folder holding AppSettings.config and a .docx layout path.
    internal static class Program
    {
        private static void Main()
        {
            var pasta = Path.Combine(Path.GetTempPath(), "inside-example");
            Directory.CreateDirectory(pasta);
            // Errors met before the configuration folder is read are logged to LogDll.txt in the
            // current folder.
            Directory.SetCurrentDirectory(pasta);
            File.Delete("LogDll.txt");
            File.WriteAllText(Path.Combine(pasta, "AppSettings.config"),
                "<add key=\"servidor\" value=\"127.0.0.1\" />\n" +
                "<add key=\"database\" value=\"Inside\" />\n" +
                "<add key=\"usuarioBanco\" value=\"" + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("inside")) + "\" />\n" +
                "<add key=\"senhaBanco\" value=\"" + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("segredo")) + "\" />\n");

            IDocumento documento = new Documento();

            string descricaoErro = "", arquivoGerado = "";
            documento.Orcamento(1, 1, pasta, 1234, Path.Combine(pasta, "Orcamento.docx"), ref descricaoErro, ref arquivoGerado);
            Console.WriteLine("Orcamento     -> descricaoErro: " + descricaoErro.Replace("\r\n", " | ") + "; arquivoGerado: '" + arquivoGerado + "'");

            descricaoErro = ""; arquivoGerado = "";
            documento.OrdemServico(1, 1, pasta, 5678, Path.Combine(pasta, "OrdemServico.odt"), ref descricaoErro, ref arquivoGerado);
            Console.WriteLine("OrdemServico  -> descricaoErro: " + descricaoErro.Replace("\r\n", " | ") + "; arquivoGerado: '" + arquivoGerado + "'");

            Console.WriteLine("LogDll.txt:");
            Console.Write(File.ReadAllText("LogDll.txt").Replace("\r\n", "\n"));
        }
    }
}
