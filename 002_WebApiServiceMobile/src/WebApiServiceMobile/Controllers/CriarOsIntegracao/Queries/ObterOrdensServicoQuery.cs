/*
 * Lists the service orders of one customer within one company, optionally narrowed by opening and
 * closing date ranges. The hash and the positive codes are checked first, then the customer's
 * existence. The SQL is then built by appending only the filters that were supplied, each with its
 * own named parameter, and run on a fresh connection.
 */
namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Queries
{
    using global::Dapper;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Threading.Tasks;
    using WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos;
    using WebApiServiceMobile.Controllers.CriarOsIntegracao.Validacoes;
    using WebApiServiceMobile.Exceptions;
    using WebApiServiceMobile.Utils;

    public class ObterOrdensServicoQuery
    {
        public int CodCliente { get; set; }
        public long CodEmpresa { get; set; }
        public string Hash { get; set; }
        public DateTime? DataAberturaInicio { get; set; }
        public DateTime? DataAberturaFim { get; set; }
        public DateTime? DataFechamentoInicio { get; set; }
        public DateTime? DataFechamentoFim { get; set; }
    }

    public class ObterOrdensServicoQueryHandler
    {
        public async Task<IEnumerable<OrdemServicoDto>> Handle(ObterOrdensServicoQuery query)
        {
            var hashValido = await ValidarHash.ValidarHashAsync(query.Hash);

            if (!hashValido)
                throw new ArgumentException("O hash informado é inválido.");

            // Both codes are rejected when zero or negative before any database call is made.
            if (query.CodCliente <= 0)
                throw new ArgumentException("O código do cliente é obrigatório e deve ser maior que zero.");

            if (query.CodEmpresa <= 0)
                throw new ArgumentException("O código da empresa é obrigatório e deve ser maior que zero.");

            // Confirms the customer exists for this company. The query below filters on
            // Cliente and Empresa.
            await ValidarCriacaoOs.ValidarClienteExistenteAsync(query.CodCliente, query.CodEmpresa);

            // Planílha and Observações are aliased to unaccented names so that Dapper can match
            // them to OrdemServicoDto properties.
            string sql = @"SELECT 
                            Planílha as Planilha,
                            Ordem, 
                            Empresa, 
                            DataAbertura, 
                            DataFechamento, 
                            Observações as Observacoes 
                        FROM OSs 
                        WHERE Cliente = @CodCliente AND Empresa = @CodEmpresa";

            var parameters = new DynamicParameters();
            parameters.Add("@CodCliente", query.CodCliente);
            parameters.Add("@CodEmpresa", query.CodEmpresa);

            // Each bound is optional and inclusive. If a value carries no time part, such as
            // midnight, then an end bound of midnight excludes rows later that same day.
            if (query.DataAberturaInicio.HasValue)
            {
                sql += " AND DataAbertura >= @DataAberturaInicio";
                parameters.Add("@DataAberturaInicio", query.DataAberturaInicio.Value);
            }

            if (query.DataAberturaFim.HasValue)
            {
                sql += " AND DataAbertura <= @DataAberturaFim";
                parameters.Add("@DataAberturaFim", query.DataAberturaFim.Value);
            }

            // A NULL DataFechamento never satisfies a comparison, so giving either closing bound
            // leaves out orders that are still open.
            if (query.DataFechamentoInicio.HasValue)
            {
                sql += " AND DataFechamento >= @DataFechamentoInicio";
                parameters.Add("@DataFechamentoInicio", query.DataFechamentoInicio.Value);
            }

            if (query.DataFechamentoFim.HasValue)
            {
                sql += " AND DataFechamento <= @DataFechamentoFim";
                parameters.Add("@DataFechamentoFim", query.DataFechamentoFim.Value);
            }

            // Dapper's QueryAsync buffers rows by default, so the returned sequence stays readable
            // after the using block closes the connection.
            using (var connection = new SqlConnection(Funcoes.ConnString(false)))
            {
                await connection.OpenAsync();

                var ordens = await connection.QueryAsync<OrdemServicoDto>(sql, parameters);

                if (ordens == null)
                    throw new NotFoundException("Nenhuma ordem de serviço encontrada com os filtros informados.");

                return ordens;
            }
        }
    }
}
