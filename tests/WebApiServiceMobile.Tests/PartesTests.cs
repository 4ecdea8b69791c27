/*
 * Runs the console examples of three library parts under mono from the repository root. It checks
 * their standard output and, for part 005, the PDF that example writes. Rodar is the single path
 * to each program: it fails the test on a timeout or a non-zero exit and otherwise returns the
 * standard output for the assertions.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace WebApiServiceMobile.Tests
{
    /// <summary>The library parts the web application doesn't call (001, 005, 007), through their console examples,
    /// run as README.md's "Library examples" runs them (built with the solution).</summary>
    public class PartesTests
    {
        /// <summary>
        /// exe is relative to the repository root. args is appended exactly as given, so callers
        /// quote any path themselves.
        /// </summary>
        private static string Rodar(string exe, string args = "")
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Api.Root, exe) + "\" " + args)
            {
                WorkingDirectory = Api.Root, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // MONO_IOMAP=all has mono match file paths case-insensitively and accept backslashes,
            // as Windows would.
            psi.Environment["MONO_IOMAP"] = "all";
            using var p = Process.Start(psi);
            // Both streams are read in the background before waiting, so a program that fills one
            // pipe can't stall while the other goes unread.
            var saida = p.StandardOutput.ReadToEndAsync();
            var erro = p.StandardError.ReadToEndAsync();
            // After 120 seconds the whole process tree is killed before the test fails.
            if (!p.WaitForExit(120000)) { p.Kill(true); Assert.Fail(exe + " did not end in 120 s"); }
            // On failure the message carries the error stream and then the output, to show why the
            // example stopped.
            Assert.True(p.ExitCode == 0, exe + " exited " + p.ExitCode + ": " + erro.Result + saida.Result);
            return saida.Result;
        }

        [Fact]
        public void InsideDocs_WithoutCom_ReturnsAndLogsTheError()
        {
            var saida = Rodar("001_Inside/example/bin/Debug/Inside.Example.exe");
            Assert.Contains("Orcamento     -> descricaoErro: Ocorreu um erro na geração do documento | Unmanaged activation is not supported; arquivoGerado: ''", saida);
            Assert.Contains("OrdemServico  -> descricaoErro: Ocorreu um erro na geração do documento | Operation is not supported on this platform.; arquivoGerado: ''", saida);
            // The log part of the output starts at the 'LogDll.txt:' marker. Both errors must
            // appear there in the same order as above, each after a ': ' prefix.
            var log = saida.Substring(saida.IndexOf("LogDll.txt:"));
            Assert.Matches(@": Unmanaged activation is not supported\n.*: Operation is not supported on this platform\.", log);
        }

        [Fact]
        public void CobrancaPix_OpenReceivableMakesThePdf_PaidOneIsRefused()
        {
            // A fresh directory for each run keeps a PDF left by an earlier run from passing the
            // test.
            var pdf = Path.Combine(Path.GetTempPath(), "partes-" + Guid.NewGuid().ToString("N"), "cobranca-pix.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(pdf));
            var saida = Rodar("005_InsideServiceCobranca/example/bin/Debug/Inside.Service.Cobranca.Example.exe", "\"" + pdf + "\"");

            // Latin1 maps each byte to one character, so the binary PDF can be searched as text.
            var texto = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-", texto);
            // Exactly one page object. The \b keeps /Type /Pages from matching.
            Assert.Single(Regex.Matches(texto, @"/Type\s*/Page\b"));
            Assert.Contains("/Subtype /Image", texto);
            Assert.Contains("Duplicata 004711-B: A duplicata já foi paga.", saida);
            // The paid receivable must leave no file beside the open one's PDF.
            Assert.False(File.Exists(pdf + ".paga.pdf"));
            Directory.Delete(Path.GetDirectoryName(pdf), true);
        }

        [Fact]
        public void Braspag_AuthorizeTransaction_IsDeclinedByTheStandIn()
        {
            var saida = Rodar("007_ServicePagamento/example/bin/Debug/ServicePagamento.Example.exe");
            // The example prints the endpoint it calls before showing the response fields.
            Assert.Contains("AuthorizeTransaction -> http://127.0.0.1:8091/webservice/pagadorTransaction.asmx", saida);
            Assert.Contains("CorrelationId: 6f1c2a52-3b7e-4d8a-9c11-2f0a7d5e4b90", saida);
            Assert.Contains("Success:       False", saida);
            // The same RequestId in the 'pagador:' line ties the declined answer to this request.
            Assert.Contains("pagador: AuthorizeTransaction RequestId=6f1c2a52-3b7e-4d8a-9c11-2f0a7d5e4b90 -> declined", saida);
        }
    }
}
