/*
 * Starts a local Python process, sends one authorization request through the generated SOAP
 * client, and prints the reply and one line of the process's error output. IniciarPagador runs
 * first: it finds the script by walking up from the base directory, then blocks until the script
 * prints its first output line. Main owns the returned process and kills it in finally, even when
 * the call throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using ServicePagamento.BraspagService;

namespace ServicePagamento.Example
{
    // One AuthorizeTransaction through the generated Braspag client, against the local stand-in
    // stubs/braspag/pagador.py (which declines every transaction). The endpoint comes from App.config.
    internal static class Program
    {
        private static int Main()
        {
            using (var pagador = IniciarPagador())
            {
                try
                {
                    // The constructor argument names the endpoint configuration entry that this
                    // client reads.
                    var client = new PagadorTransactionSoapClient("PagadorTransactionSoap");
                    var request = new AuthorizeTransactionRequest
                    {
                        RequestId = new Guid("6f1c2a52-3b7e-4d8a-9c11-2f0a7d5e4b90"),
                        Version = "1.0",
                        MerchantId = new Guid("0b9e4f6a-1c2d-4e3f-8a7b-5c6d7e8f9a0b"),
                        CustomerData = new CustomerDataRequest
                        {
                            CustomerIdentity = "12345678909",
                            CustomerIdentityType = "CPF",
                            CustomerName = "Maria da Silva",
                            CustomerEmail = "maria@example.com"
                        }
                    };
                    Console.WriteLine("AuthorizeTransaction -> " + client.Endpoint.Address.Uri);
                    var response = client.AuthorizeTransaction(request);
                    Console.WriteLine("CorrelationId: " + response.CorrelationId);
                    Console.WriteLine("Success:       " + response.Success);
                    // ReadLine on the redirected stderr blocks until the script writes a line or
                    // closes the stream.
                    Console.WriteLine(pagador.StandardError.ReadLine());
                    client.Close();
                    return 0;
                }
                finally
                {
                    // Runs on both the success and the exception paths, before the using disposes
                    // the process handle.
                    pagador.Kill();
                }
            }
        }

        private static Process IniciarPagador()
        {
            var pasta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs through the parent directories until one holds the script; passing the root
            // leaves pasta null.
            while (pasta != null && !File.Exists(Path.Combine(pasta.FullName, "stubs", "braspag", "pagador.py")))
                pasta = pasta.Parent;
            if (pasta == null)
                throw new FileNotFoundException("stubs/braspag/pagador.py");
            // The script path is quoted so that spaces survive. Redirecting both streams requires
            // UseShellExecute false.
            var processo = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(pasta.FullName, "stubs", "braspag", "pagador.py") + "\" 8091")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Ready once it prints its listening line.
            Console.WriteLine(processo.StandardOutput.ReadLine());
            return processo;
        }
    }
}
