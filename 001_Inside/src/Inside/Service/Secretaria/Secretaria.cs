/*
 * Looks up clients and their issued invoices in the Service database for one Secretária channel.
 * Each public method builds its connection string from appSettings through ObterConexao and runs
 * Dapper queries into the private NotaConsultada row type. It then filters or reshapes the rows in
 * memory. GetClienteNotaSeguraAsync confirms a client by document digits and phone.
 * GetClienteNotaFiscalAsync runs the service and/or product note queries for a channel and period,
 * and keeps the rows whose client matches the document, either as CPF/CNPJ digits or as an MD5 of
 * a phone joined with the note type. Digitos and NotaConsultada.Telefones give both paths the same
 * digits-only comparison.
 */
using Dapper;
using Inside.Service.Commons;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Inside.Service.Secretaria
{
    /// <summary>
    /// Consultas da Secretária (SecreJalralix) no banco do Service. O canal é a chave
    /// Empresas.ChaveConSecreJalralix e limita as notas às empresas desse canal.
    /// </summary>
    public static class Secretaria
    {
        private const string FILTRO_CANAL = "NFS.Empresa IN (SELECT CodEmpresa FROM Empresas WHERE ChaveConSecreJalralix = @Canal)";

        /// <summary>
        /// A service note (NFSe) counts only when its RPS batch reached 'NFS-e Gerada', the note is
        /// active ('A'), the RPS series matches and an NFSe number exists. The period is compared
        /// on the date part of the NFSe issue date, so the whole final day is included.
        /// </summary>
        private const string CONSULTA_NOTAS_SERVICO = @"SELECT NFS.Cliente AS CodCliente, 'NFSe' AS Tipo, NFS.NúmeroNota AS Numero, NFS.Série AS Serie,
                RPS.DataEmissaoNFSe AS DataEmissao, NFS.ValorNF AS Valor, RPS.NumeroNFSe, RPS.CodigoVerificacao, RPS.URLNFSe AS Link,
                C.CGCCPF, C.Celular, C.Fone1
            FROM NotasFiscaisSaída NFS
            INNER JOIN RPS ON (RPS.NumeroRPS = NFS.NúmeroNota AND RPS.CodEmpresa = NFS.Empresa)
            INNER JOIN EnviosLoteRPS ELRPS ON (ELRPS.NumeroLote = RPS.NumeroLote AND ELRPS.CodEmpresa = NFS.Empresa)
            INNER JOIN Clientes C ON (C.CodCliente = NFS.Cliente)
            WHERE " + FILTRO_CANAL + @" AND
                RTRIM(ELRPS.Status) = 'NFS-e Gerada' AND
                NFS.Status = 'A' AND
                NFS.Série = RPS.SerieRPS AND
                ISNULL(RPS.NumeroNFSe, 0) <> 0 AND
                CAST(RPS.DataEmissaoNFSe AS DATE) >= @DataInicial AND
                CAST(RPS.DataEmissaoNFSe AS DATE) <= @DataFinal
            ORDER BY NFS.DataEmissão DESC";

        /// <summary>
        /// A product note (NFe) excludes rental receipts and requires ProcNFE. This query selects
        /// no NFSe number, verification code or link, so those fields stay null for these rows.
        /// </summary>
        private const string CONSULTA_NOTAS_PRODUTO = @"SELECT NFS.Cliente AS CodCliente, 'NFe' AS Tipo, NFS.NúmeroNota AS Numero, NFS.Série AS Serie,
                NFS.DataEmissão AS DataEmissao, NFS.ValorNota AS Valor, C.CGCCPF, C.Celular, C.Fone1
            FROM NotasFiscaisSaída NFS
            INNER JOIN Clientes C ON (C.CodCliente = NFS.Cliente)
            WHERE " + FILTRO_CANAL + @" AND
                NFS.NúmeroReciboLocação IS NULL AND
                ProcNFE IS NOT NULL AND
                NFS.Status = 'A' AND
                NFS.DataEmissão BETWEEN @DataInicial AND @DataFinal
            ORDER BY NFS.NúmeroNota DESC";

        /// <summary>
        /// Devolve o cliente do documento cujo celular ou telefone é o informado; null se não houver.
        /// </summary>
        public static async Task<SecJalralixNotaFiscalClienteSegura> GetClienteNotaSeguraAsync(string canal, string telefone, string documento)
        {
            using (var conexao = new SqlConnection(ObterConexao()))
            {
                // The stored CGCCPF loses '.', '/' and '-' before the comparison, so
                // "123.456.789-01" on file matches the input "12345678901" or any input with the
                // same digits.
                var clientes = await conexao.QueryAsync<NotaConsultada>(
                    @"SELECT CodCliente, Nome, CGCCPF, Celular, Fone1 FROM Clientes
                      WHERE REPLACE(REPLACE(REPLACE(CGCCPF, '.', ''), '/', ''), '-', '') = @Documento",
                    new { Documento = Digitos(documento) });

                // When several clients share the document, the first one whose cell or phone
                // matches wins. The caller's phone must equal a stored number exactly after
                // non-digits are stripped, with or without a leading 55.
                var cliente = clientes.FirstOrDefault(c => c.Telefones().Contains(Digitos(telefone)));

                if (cliente == null)
                {
                    return null;
                }

                // Telefone goes back as the caller wrote it, not as the stored number.
                return new SecJalralixNotaFiscalClienteSegura
                {
                    CodCliente = cliente.CodCliente,
                    Nome = cliente.Nome,
                    Documento = cliente.CGCCPF,
                    Telefone = telefone
                };
            }
        }

        /// <summary>
        /// Notas do período (tipoNota 1 serviço, 2 produto, 3 ambas) dos clientes do documento. O
        /// documento é o CPF/CNPJ ou o hash MD5 de telefone + tipoNota (Criptografador.GeraHashMd5).
        /// </summary>
        public static async Task<List<SecJalralixNotaFiscal>> GetClienteNotaFiscalAsync(string canal, string documento, DateTime dataInicial, DateTime dataFinal, long tipoNota)
        {
            var consultas = new List<string>();

            // Any value other than 1, 2 or 3 throws before a connection is opened.
            switch (tipoNota)
            {
                case 1:
                    consultas.Add(CONSULTA_NOTAS_SERVICO);
                    break;
                case 2:
                    consultas.Add(CONSULTA_NOTAS_PRODUTO);
                    break;
                case 3:
                    consultas.Add(CONSULTA_NOTAS_SERVICO);
                    consultas.Add(CONSULTA_NOTAS_PRODUTO);
                    break;
                default:
                    throw new Exception("Tipo inválido de nota.");
            }

            var notas = new List<SecJalralixNotaFiscal>();
            // The dates are sent as yyyy-MM-dd text, so their time of day is dropped and the
            // format does not depend on the current culture.
            var parametros = new { Canal = canal, DataInicial = dataInicial.ToString("yyyy-MM-dd"), DataFinal = dataFinal.ToString("yyyy-MM-dd") };

            using (var conexao = new SqlConnection(ObterConexao()))
            {
                foreach (var consulta in consultas)
                {
                    // Every note of the channel and period comes back; the client match is applied
                    // afterwards in memory.
                    var linhas = await conexao.QueryAsync<NotaConsultada>(consulta, parametros);

                    // A row is kept when its CGCCPF digits equal the document's digits, or when
                    // any phone variant joined with tipoNota hashes to documento. For example,
                    // Fone1 "(11) 1234-5678" with tipoNota 1 is tested as the MD5 of "11123456781"
                    // and of "5511123456781".
                    notas.AddRange(linhas
                        .Where(n => Digitos(n.CGCCPF) == Digitos(documento) || n.Telefones().Any(t => Criptografador.GeraHashMd5($"{t}{tipoNota}") == documento))
                        .Select(n => new SecJalralixNotaFiscal
                        {
                            CodCliente = n.CodCliente,
                            Tipo = n.Tipo,
                            Numero = n.Numero,
                            Serie = n.Serie,
                            DataEmissao = n.DataEmissao,
                            Valor = n.Valor,
                            NumeroNFSe = n.NumeroNFSe,
                            CodigoVerificacao = n.CodigoVerificacao,
                            Link = n.Link
                        }));
                }
            }

            // With tipoNota 3, all service notes come before the product notes, and each block
            // keeps its own query's order.
            return notas;
        }

        /// <summary>
        /// Conexão do Service a partir do appSettings (servidor, database, usuarioBanco e
        /// senhaBanco em Base64, configDefault).
        /// </summary>
        private static string ObterConexao()
        {
            var config = ConfigurationManager.AppSettings;

            // usuarioBanco and senhaBanco hold Base64 of ASCII text, and a missing key makes
            // Convert.FromBase64String throw. configDefault is appended as is, so it has to be
            // empty or extra key=value; pairs.
            return $"Data Source={config["servidor"]};Initial Catalog={config["database"]};" +
                   $"User ID={Encoding.ASCII.GetString(Convert.FromBase64String(config["usuarioBanco"]))};" +
                   $"Password={Encoding.ASCII.GetString(Convert.FromBase64String(config["senhaBanco"]))};{config["configDefault"]}";
        }

        private static string Digitos(string texto)
        {
            // Keeps only the digits 0-9, and null becomes an empty string; for example, "(11)
            // 1234-5678" gives "1112345678".
            return Regex.Replace(texto ?? string.Empty, "[^0-9]", string.Empty);
        }

        /// <summary>
        /// Inherits the note fields so one row can map both the note columns and the client
        /// columns; the client lookup fills only the client part.
        /// </summary>
        private class NotaConsultada : SecJalralixNotaFiscal
        {
            public string Nome { get; set; }
            public string CGCCPF { get; set; }
            public string Celular { get; set; }
            public string Fone1 { get; set; }

            /// <summary>
            /// Celular e telefone só com dígitos, também com o código do país (55), como o
            /// WhatsApp os informa.
            /// </summary>
            public List<string> Telefones()
            {
                // Empty numbers are dropped so an absent phone never yields "" or "55". Each
                // number is listed plain first, then with 55 in front.
                return new[] { Digitos(Celular), Digitos(Fone1) }
                    .Where(t => t.Length > 0)
                    .SelectMany(t => new[] { t, "55" + t })
                    .ToList();
            }
        }
    }
}
