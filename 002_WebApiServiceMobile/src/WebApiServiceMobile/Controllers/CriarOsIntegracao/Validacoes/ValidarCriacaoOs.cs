/*
 * Provides the database lookups and rule checks used when opening a service order through the
 * integration. Each method opens its own SqlConnection and runs parameterized SQL through Dapper,
 * so no connection or transaction is shared between calls. The lookups return data, such as
 * clients grouped with their monitoring keys or a company's unit. The checks return nothing on
 * success and signal a broken rule by throwing a domain exception. Several checks are switched on
 * by DadosEntidades rows and are skipped when the row is absent.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WebApiServiceMobile.Controllers.CriarOsWhatsapp.Dtos;
using WebApiServiceMobile.Controllers.CriarOsWhatsapp.Exceptions;
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos;
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Exceptions;

namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Validacoes
{
    public static class ValidarCriacaoOs
    {
        /// <summary>
        /// Finds clients by document, by email or by either one, and returns one DadosClienteDto
        /// per CodCliente with all of that client's monitoring keys attached.
        /// </summary>
        public static async Task<IEnumerable<DadosClienteDto>> GetDadosClienteAsync(string documento, string email)
        {
            // Remove caracteres especiais do documento para comparação
            if (!string.IsNullOrEmpty(documento))
            {
                // For example, "12.345.678/0001-90" becomes "12345678000190". The SQL strips the
                // same three characters from c.CGCCPF, so stored values match whether or not they
                // were saved formatted.
                documento = documento.Replace(".", "").Replace("/", "").Replace("-", "");
            }

            // Endereco joins street, district and postal code with " - " only between non-empty
            // parts. For example, street "Rua A", an empty district and postal code "01000-000"
            // give "Rua A - 01000-000". Inner joins drop any client that lacks a matching Empresas
            // row or Chaves row, and a client with several keys yields one row per key.
            string sql = @"SELECT
                                     c.Empresa      AS CodEmpresa,
                                     e.Fantasia     AS Empresa,
                                     c.CodCliente,
                                                                          CONCAT(c.Nome, ' - ', c.Fantasia) AS Cliente,
                                     c.Email,
                                     0              AS CodEndereco,
                                     'PADRÃO'       AS IdentificacaoEndereco,
                                     LTRIM(RTRIM(
                                       COALESCE(NULLIF(c.[Endereço],''), '') +
                                       CASE WHEN ISNULL(c.[Endereço],'') <> '' AND ISNULL(c.Bairro,'') <> '' THEN ' - ' ELSE '' END +
                                       COALESCE(NULLIF(c.Bairro,''), '') +
                                       CASE
                                         WHEN (ISNULL(c.[Endereço],'') <> '' OR ISNULL(c.Bairro,'') <> '') AND ISNULL(c.Cep,'') <> '' THEN ' - '
                                         ELSE ''
                                       END +
                                       COALESCE(NULLIF(c.Cep,''), '')
                                     )) AS Endereco,
                                    ch.EmpresaSigma         AS EmpresaMonitoramento,
                                    ch.[Partição]           AS ParticaoMonitoramento,
                                    ch.Chave                AS ChaveMonitoramento
                                 FROM Clientes c
                                 JOIN Empresas e ON e.CodEmpresa = c.Empresa
                                 JOIN Chaves ch ON ch.CodCliente = c.CodCliente
                                 WHERE 1=1";

            // Each filter below is appended to WHERE 1=1 with AND, and only the parameters that
            // filter uses are added.
            var parameters = new DynamicParameters();

            // This test runs on the stripped value, so a documento made only of dots, slashes and
            // dashes counts as absent. When both inputs are blank, no filter is added and every
            // joined client row is returned.
            if (!string.IsNullOrWhiteSpace(documento))
            {
                if (!string.IsNullOrWhiteSpace(email))
                {
                    // Busca por documento OU email, usando comparação sem formatação
                    sql += " AND (REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '/', ''), '-', '') = @Documento OR c.Email = @Email)";
                    parameters.Add("@Documento", documento);
                    parameters.Add("@Email", email);
                }
                else
                {
                    // Busca apenas por documento, usando comparação sem formatação
                    sql += " AND REPLACE(REPLACE(REPLACE(c.CGCCPF, '.', ''), '/', ''), '-', '') = @Documento";
                    parameters.Add("@Documento", documento);
                }
            }
            else if (!string.IsNullOrWhiteSpace(email))
            {
                // Busca apenas por email
                sql += " AND c.Email = @Email";
                parameters.Add("@Email", email);
            }

            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                // Each flat row is one client-key pair, mapped into DadosClienteTemp by column
                // alias.
                var flatResults = await connection.QueryAsync<DadosClienteTemp>(sql, parameters);

                // Client fields are taken from each group's first row, because the join repeats
                // them on every row of that client. Every row in the group adds one
                // DadosMonitoramentoDto.
                var groupedResults = flatResults
                    .GroupBy(r => r.CodCliente)
                    .Select(g => new DadosClienteDto
                    {
                        CodEmpresa = g.First().CodEmpresa,
                        Empresa = g.First().Empresa,
                        CodCliente = g.Key,
                        Cliente = g.First().Cliente,
                        Email = g.First().Email,
                        Endereco = g.First().Endereco,
                        DadosMonitoramento = g.Select(x => new DadosMonitoramentoDto
                        {
                            EmpresaMonitoramento = x.EmpresaMonitoramento,
                            ParticaoMonitoramento = x.ParticaoMonitoramento,
                            ChaveMonitoramento = x.ChaveMonitoramento
                        }).ToList()
                    });

                return groupedResults;
            }
        }

        /// <summary>
        /// Returns the company's code and its unit, or the type's default when no Empresas row has
        /// that code.
        /// </summary>
        public static async Task<DadosEmpresaDto> GetDadosEmpresaAsync(long codEmpresa)
        {
            var sqlQueryModelDados = @"SELECT
                                   E.CodEmpresa,
                                   E.Unidade AS CodUnidade
                                   FROM Empresas E
                                   WHERE E.CodEmpresa = @CodEmpresa";

            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();
                return await connection.QueryFirstOrDefaultAsync<DadosEmpresaDto>(sqlQueryModelDados, new { CodEmpresa = codEmpresa });
            }
        }

        /// <summary>
        /// The block applies only when the unit's CodEntidade 198 Codigo is exactly "1" after
        /// trimming. A missing row becomes "0", which turns the rule off.
        /// </summary>
        public static async Task ValidarClienteAtivoAsync(long codCliente, long codUnidade)
        {
            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var bloquearClienteInativo = await connection.ExecuteScalarAsync<string>(@"
                SELECT Codigo 
                FROM DadosEntidades 
                WHERE CodEntidade = 198 AND Unidade = @Unidade",
                    new { Unidade = codUnidade }) ?? "0";

                // Se a regra estiver ativa (Codigo = "1")
                if (bloquearClienteInativo.Trim() == "1")
                {
                    // A client counts as active when FaturaLote is 1 or ValorME is positive. A
                    // client code with no row returns null, which is treated as 0 and also throws.
                    var isClienteAtivo = await connection.ExecuteScalarAsync<int?>(@"
                SELECT 
                    CASE 
                        WHEN ISNULL(FaturaLote, 0) = 1 THEN 1
                        WHEN ValorME > 0 THEN 1
                        ELSE 0
                    END AS Ativo
                FROM Clientes 
                WHERE CodCliente = @CodCliente",
                        new { CodCliente = codCliente });

                    if ((isClienteAtivo ?? 0) == 0)
                        throw new ClienteInativoException($"Cliente inativo para abertura de OS.");
                }
            }
        }

        /// <summary>
        /// The CodEntidade 173 setting is read without a unit filter, and the first row is used. No
        /// row, or a Codigo of "0", turns the check off. Descreve holds the tolerance in days and
        /// falls back to 0 when it is not an integer.
        /// </summary>
        public static async Task ValidarInadimplenciaClienteAsync(long codCliente, long codUnidade)
        {
            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var config = await connection.QueryFirstOrDefaultAsync<ConfigInadimplenciaDto>(@"
            SELECT ISNULL(Codigo, '0') AS Codigo,
                   ISNULL(Descreve, '') AS Descreve
            FROM DadosEntidades
            WHERE CodEntidade = 173");

                if (config == null || string.Equals((config.Codigo ?? "").Trim(), "0", StringComparison.Ordinal))
                    return;

                if (!int.TryParse((config.Descreve ?? "").Trim(), out int diasTolerancia))
                    diasTolerancia = 0;

                // A missing unit row yields decimal 0, so a missing unit, like a limit of zero or
                // less, skips the check.
                var valorMinimo = await connection.QueryFirstOrDefaultAsync<decimal>(@"
            SELECT ISNULL(LibValorMinimo, 0)
            FROM Unidades
            WHERE CodUnidade = @CodUnidade",
                    new { CodUnidade = codUnidade });

                if (valorMinimo <= 0)
                    return;

                // The debt is the Saldo of receivables whose due date plus the tolerance has
                // already passed, plus cheques in status D or P. For example, tolerance 5, a
                // 300.00 receivable due 10 days ago and a 200.00 cheque in status D give 500.00.
                var debitoTotal = await connection.ExecuteScalarAsync<decimal>(@"
            SELECT 
                ISNULL(
                    (SELECT SUM(Saldo)
                     FROM ContasReceber
                     WHERE DATEADD(DAY, @DiasTolerancia, Vencimento) < GETDATE()
                       AND Cliente = @CodCliente), 0)
              + ISNULL(
                    (SELECT SUM(ValorCheque)
                     FROM ChequesRecebidos
                     WHERE Cliente = @CodCliente
                       AND Status IN ('D','P')), 0) AS DebitoTotal;",
                    new { CodCliente = codCliente, DiasTolerancia = diasTolerancia });

                // The comparison is strict: with a minimum of 400.00, the 500.00 above throws,
                // while a debt exactly equal to the minimum passes.
                if (debitoTotal > valorMinimo)
                    throw new InadimplenciaException(
                        $"Cliente inadimplente: débito total {debitoTotal:0.00} é maior que o mínimo permitido {valorMinimo:0.00}."
                    );
            }
        }

        /// <summary>
        /// When the unit's CodEntidade 312 setting is on, a new type 'R' order is refused if the
        /// client already has a type 'R' order with status 'A'.
        /// </summary>
        public static async Task PermitirSomenteUmaOsRetiradaAsync(long codUnidade, long codCliente, char tipoOs)
        {
            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var unidade = await connection.QueryFirstOrDefaultAsync<ConfigOsRetiradaDto>(
                                       @"SELECT
                                    ISNULL(LTRIM(RTRIM(DE.Codigo)), '') AS Codigo
                                    FROM DadosEntidades DE
                                    WHERE DE.CodEntidade = 312
                                    AND DE.Unidade = @Unidade",
                                    new { Unidade = codUnidade }
                                );

                // An absent row, a blank Codigo or "0" turns the rule off. Any other value turns
                // it on, not only "1" as in ValidarClienteAtivoAsync.
                if (unidade?.Codigo == null ||
                                string.IsNullOrWhiteSpace(unidade.Codigo) ||
                                unidade.Codigo.Trim() == "0")
                {
                    return;
                }

                // Só valida se for OS de Retirada (tipo R)
                if (tipoOs == 'R')
                {
                    // The search uses the client code only, across all companies and units.
                    var existeAberta = await connection.QueryFirstOrDefaultAsync<long>(
                                        @"SELECT CASE 
                                           WHEN EXISTS(
                                               SELECT 1 
                                               FROM OSs O
                                               WHERE O.Tipo = 'R'
                                               AND O.Status = 'A'
                                               AND O.Cliente = @CodCliente
                                           ) THEN 1
                                           ELSE 0
                                       END",
                                        new { CodCliente = codCliente }
                                    );

                    if (existeAberta == 1)
                        throw new OsRetiradaAbertaException("Já existe uma OS de Retirada aberta para este cliente.");
                }
            }
        }

        /// <summary>
        /// Confirms that the client code belongs to the given company. A miss is thrown as
        /// ClienteInativoException with "Cliente não encontrado.", so callers handle it as that
        /// type.
        /// </summary>
        public static async Task ValidarClienteExistenteAsync(long codCliente, long codEmpresa)
        {
            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var clienteExiste = await connection.QueryFirstOrDefaultAsync<long>(
                    @"SELECT CASE 
                                           WHEN EXISTS(
                                               SELECT 1 
                                               FROM Clientes C
                                               WHERE C.CodCliente = @CodCliente
                                               AND C.Empresa = @CodEmpresa
                                           ) THEN 1
                                           ELSE 0
                                       END",
                    new { CodCliente = codCliente, CodEmpresa = codEmpresa }
                );

                if (clienteExiste == 0)
                {
                    throw new ClienteInativoException("Cliente não encontrado.");
                }
            }
        }

        public static bool TipoOsPermitido(char tipoOs)
        {
            // The comparison is case-sensitive: only upper-case A, M, P, R and V pass, so 'r' is
            // rejected.
            return tipoOs == 'A' || tipoOs == 'M' || tipoOs == 'P' || tipoOs == 'R' || tipoOs == 'V';
        }

        public static bool PrioridadeOsPermitido(char prioridadeOs)
        {
            // Only upper-case A, B or N is accepted.
            return prioridadeOs == 'A' || prioridadeOs == 'B' || prioridadeOs == 'N';
        }
    }

    /// <summary>
    /// Flat row shape for the client query. Property names must match the SQL column aliases for
    /// Dapper to fill them, and GetDadosClienteAsync groups these rows into DadosClienteDto.
    /// </summary>
    public class DadosClienteTemp
    {
        public long CodEmpresa { get; set; }
        public string Empresa { get; set; }
        public long CodCliente { get; set; }
        public string Cliente { get; set; }
        public string Email { get; set; }
        public string Endereco { get; set; }
        public string EmpresaMonitoramento { get; set; }
        public string ParticaoMonitoramento { get; set; }
        public string ChaveMonitoramento { get; set; }
    }
}
