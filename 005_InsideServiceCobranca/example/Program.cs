/*
 * Runs the PIX charge generator twice against an in-memory context. The first call looks up an
 * open receivable by internal code, writes the PDF, and prints its size, header bytes and page
 * count. The second call looks one up by company, client, number and letter, and prints the
 * message of any exception it throws. CobrancaPixExemplo sets the base class's private context
 * field through reflection. ContextoEmMemoria returns the same row for every query and zeroes the
 * balance only when the parameters carry Letra "B".
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Inside.Service.Cobranca;
using Inside.Service.Cobranca.Dto;
using Inside.Service.Commons.Infra;

namespace Inside.Service.Cobranca.Example
{
    // Calls ICobrancaPix.GerarCobrancaPixPDF the way its callers do. The receivables come from an
    // in-memory IServiceContext made here in place of the SQL Server database; the PDF is made by
    // the pdfHTML stand-in (stubs/iText.Html2pdf, Debian's weasyprint).
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The first argument, if given, becomes an absolute path; otherwise the PDF goes to
            // the temp folder.
            var caminhoPdf = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "cobranca-pix.pdf");

            using (ICobrancaPix cobranca = new CobrancaPixExemplo(new ContextoEmMemoria()))
            {
                cobranca.GerarCobrancaPixPDF(1, caminhoPdf);
                var pdf = File.ReadAllBytes(caminhoPdf);
                // ASCII decoding keeps one char per byte, so the regex can scan raw PDF syntax and
                // Substring(0, 8) shows the file header; a file under 8 bytes would throw here.
                var texto = System.Text.Encoding.ASCII.GetString(pdf);
                // The \b after Page keeps "/Pages" tree nodes out of the count, so only page
                // objects are counted.
                Console.WriteLine("PDF: " + caminhoPdf + " (" + pdf.Length + " bytes, " + texto.Substring(0, 8) + ", " + Regex.Matches(texto, @"/Type\s*/Page\b").Count + " page(s))");

                try
                {
                    cobranca.GerarCobrancaPixPDF("001", 20, "4711", "B", caminhoPdf + ".paga.pdf");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Duplicata 004711-B: " + ex.Message);
                }
            }
        }
    }

    // The protected constructor leaves the database context out; the example puts its own in.
    internal class CobrancaPixExemplo : CobrancaPix
    {
        public CobrancaPixExemplo(IServiceContext contexto)
        {
            // If CobrancaPix has no instance field with exactly this name, GetField returns null
            // and SetValue throws.
            typeof(CobrancaPix).GetField("serviceContext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, contexto);
        }
    }

    // Answers the receivable query with rows made here: CodInterno 1 is open, 004711-B is paid.
    internal class ContextoEmMemoria : IServiceContext
    {
        public T QueryFirstOrDefault<T>(string sql, object param = null)
        {
            // The SQL must contain "WHERE"; otherwise IndexOf gives -1 and Substring throws.
            var where = sql.Substring(sql.IndexOf("WHERE", StringComparison.Ordinal));
            Console.WriteLine("SQL " + Regex.Replace(where, @"\s+", " ") + "  " + param);

            var duplicata = new CobrancaPixDto
            {
                CodInterno = 1,
                CodEmpresa = 1,
                CodCliente = 20,
                Numero = "4711",
                Letra = "A",
                Saldo = 189.90,
                Vencimento = new DateTime(2025, 7, 10),
                PixUrl = "00020126580014br.gov.bcb.pix0136a1b2c3d4-e5f6-4a7b-8c9d-0e1f2a3b4c5d5204000053039865406189.905802BR5925ALFA SEGURANCA ELETRONICA6009SAO PAULO62070503***6304ABCD",
                NomeCliente = "Maria da Silva",
                RazaoSocialEmpresa = "Alfa Segurança Eletrônica Ltda",
                CGC = "12.345.678/0001-90",
                Endereco = "Rua das Flores, 100,Centro - São Paulo/SP",
                Telefone = "(11) 3333-4444",
                Email = "cobranca@alfa.example",
                Logo = Logo()
            };
            // The param must not be null; the ?. only covers a missing Letra property. The second
            // call in Main passes "B", so it gets a zero balance.
            if (param.GetType().GetProperty("Letra")?.GetValue(param) as string == "B")
            {
                duplicata.Letra = "B";
                duplicata.Saldo = 0;
            }
            // The double cast succeeds only when T is CobrancaPixDto or one of its base types.
            return (T)(object)duplicata;
        }

        private static byte[] Logo()
        {
            using (var imagem = new Bitmap(100, 100))
            using (var g = Graphics.FromImage(imagem))
            using (var stream = new MemoryStream())
            {
                g.Clear(Color.Navy);
                g.DrawString("ALFA", new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold), Brushes.White, 8, 32);
                imagem.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Nothing is held open, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
