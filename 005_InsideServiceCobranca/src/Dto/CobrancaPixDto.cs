/*
 * Holds one receivable row read by the shared query in CobrancaPix, with its company and client
 * data; property names match that query's column aliases.
 */
using System;

namespace Inside.Service.Cobranca.Dto
{
    public class CobrancaPixDto
    {
        public long CodInterno { get; set; }

        public long CodEmpresa { get; set; }

        public long CodCliente { get; set; }

        public string Numero { get; set; }

        public string Letra { get; set; }

        /// <summary>
        /// A zero balance makes ValidarDadosCobranca reject the row as already paid.
        /// </summary>
        public double Saldo { get; set; }

        public DateTime Vencimento { get; set; }

        public string PixUrl { get; set; }

        public string Observacoes { get; set; }

        public string NomeCliente { get; set; }

        public string RazaoSocialEmpresa { get; set; }

        public string CGC { get; set; }

        public string Endereco { get; set; }

        public string Telefone { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Null or empty means a blank image is used.
        /// </summary>
        public byte[] Logo { get; set; }
    }
}
