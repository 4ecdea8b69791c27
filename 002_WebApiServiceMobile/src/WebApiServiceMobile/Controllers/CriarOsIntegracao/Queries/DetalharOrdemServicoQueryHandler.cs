/*
 * Builds the full detail of one service order for a given Planilha number. Handle checks the hash
 * and the Planilha number first, then opens one SQL Server connection and reads the order header
 * row, optionally narrowed by Empresa, with Dapper. It then runs four child queries for visits,
 * services, products and products to remove, all keyed by the Planilha read back from that header
 * row. Last, it assembles a DetalharOrdemServicoDto, turning single-letter codes into descriptions
 * through the private lookup helpers and rounding money values with ArredondarDecimal.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WebApiServiceMobile.Controllers.CriarOsIntegracao.Dtos;
using WebApiServiceMobile.Exceptions;
using WebApiServiceMobile.Utils;

namespace WebApiServiceMobile.Controllers.CriarOsIntegracao.Queries
{
    /// <summary>
    /// Holds no state between calls, so each Handle call opens and disposes its own connection.
    /// </summary>
    public class DetalharOrdemServicoQueryHandler
    {
        /// <summary>
        /// Throws ArgumentException on a rejected hash or a non-positive Planilha, and
        /// NotFoundException when no header row matches. On success, every list on the result is
        /// filled from its own query and may be empty.
        /// </summary>
        public async Task<DetalharOrdemServicoDto> Handle(DetalharOrdemServicoQuery query)
        {
            // The hash is checked before any database work, so a rejected request never opens a
            // connection.
            if (!await ValidarHash.ValidarHashAsync(query.Hash))
            {
                throw new ArgumentException("O hash informado é inválido.");
            }

            // Zero and negative numbers are rejected here, so the query never runs with a Planilha
            // that cannot be valid.
            if (query.Planilha <= 0)
            {
                throw new ArgumentException("O número da planilha é obrigatório e deve ser maior que zero.");
            }

            // The using declaration keeps the connection open for all five queries and disposes it
            // when the method exits, including when it throws.
            using var connection = new SqlConnection(Funcoes.ConnString(false));
            await connection.OpenAsync();

            // Clientes is joined three times under different aliases to get the names of the
            // client, the technician and the Gecom. The CASE columns take the address from the
            // client record when CodEndereço is 0 or NULL, and from ClientesEndereços otherwise.
            // The defect description is filled only when an EntidadesSigma row has Entidade 'D'
            // and Ativo is 1 or NULL.
            string sqlOs = @"
                    SELECT 
                        CONVERT(INT, oss.Planílha) AS Planilha,
                        CONVERT(INT, oss.Empresa) AS Empresa,
                        oss.Status,
                        oss.tipo AS Tipo,
                        oss.prioridade AS Prioridade,
                        CONVERT(INT, oss.Ordem) AS Ordem,
                        CONVERT(INT, oss.Cliente) AS CodCliente,
                        CONVERT(INT, oss.CodEndereço) AS CodEndereco,
                        oss.DataAbertura,
                        oss.IDDefeitoSigma,
                        oss.DataFechamento,
                        oss.Observações AS Observacoes,
                        oss.ObservaçõesFechamento AS ObservacoesFechamento,
                        oss.TotalProdutos,
                        oss.TotalServiços AS TotalServicos,
                        oss.Técnico AS CodTecnico,
                        oss.Gecom AS CodGecom,
                        oss.Solicitante,
                        oss.CentralSIGMA AS Chave,
                        oss.Partição AS Particao,
                        oss.EmpresaSigma AS EmpresaChave,
                        cli.Nome AS NomeCliente,
                        cli.Fantasia,
                        cli.CGCCPF AS Documento,
                        tec.Nome AS NomeTecnico,
                        gec.Nome AS NomeGecom,
                        es.DescricaoSigma AS DescricaoDefeito,
                        CASE 
                            WHEN oss.CodEndereço = 0 OR oss.CodEndereço IS NULL THEN cli.Endereço
                            ELSE ce.Endereço
                        END AS Endereco,
                        CASE 
                            WHEN oss.CodEndereço = 0 OR oss.CodEndereço IS NULL THEN cli.NumCasa
                            ELSE ce.NumCasa
                        END AS NumCasa,
                        CASE 
                            WHEN oss.CodEndereço = 0 OR oss.CodEndereço IS NULL THEN cli.Bairro
                            ELSE ce.Bairro
                        END AS Bairro,
                        CASE 
                            WHEN oss.CodEndereço = 0 OR oss.CodEndereço IS NULL THEN cli.Cidade
                            ELSE ce.Cidade
                        END AS Cidade,
                        CASE 
                            WHEN oss.CodEndereço = 0 OR oss.CodEndereço IS NULL THEN cli.Estado
                            ELSE ce.Estado
                        END AS Estado,
                        CASE 
                            WHEN oss.CodEndereço = 0 OR oss.CodEndereço IS NULL THEN cli.CEP
                            ELSE ce.CEP
                        END AS CEP
                    FROM OSS oss
                    LEFT JOIN Clientes cli ON oss.Cliente = cli.CodCliente
                    LEFT JOIN Clientes tec ON oss.Técnico = tec.CodCliente
                    LEFT JOIN Clientes gec ON oss.Gecom = gec.CodCliente
                    LEFT JOIN ClientesEndereços ce ON oss.CodEndereço = ce.CodInterno AND oss.CodEndereço > 0
                    LEFT JOIN EntidadesSigma es ON oss.IDDefeitoSigma = es.CodSigma 
                        AND ISNULL(es.Ativo, 1) = 1 
                        AND es.Entidade = 'D'
                    WHERE oss.Planílha = @Planilha";

            // Values are passed as parameters and never joined into the SQL text. Only the
            // optional Empresa clause is appended as fixed text.
            var parameters = new DynamicParameters();
            parameters.Add("@Planilha", query.Planilha);

            // Without Empresa, the filter is on Planilha alone and the first matching row is used.
            if (query.Empresa.HasValue)
            {
                sqlOs += " AND oss.Empresa = @Empresa";
                parameters.Add("@Empresa", query.Empresa.Value);
            }

            // The row is read as dynamic because it mixes header, client, technician and address
            // columns that no single DTO mirrors.
            var osResult = await connection.QueryFirstOrDefaultAsync<dynamic>(sqlOs, parameters);

            if (osResult == null)
            {
                throw new NotFoundException("Ordem de serviço não encontrada.");
            }

            // The child queries use this value from the row, not query.Planilha, so all of them
            // match exactly the order that was found.
            int planilha = Convert.ToInt32(osResult.Planilha);

            const string sqlAtendimentos = @"
                    SELECT 
                        osa.Data AS DataAtendimento,
                        osa.HoraInicial,
                        osa.HoraFinal,
                        osa.Técnico AS CodTecnico,
                        tec.Nome AS NomeTecnico,
                        osa.Observações AS Observacoes
                    FROM OSAtendimentos osa
                    LEFT JOIN Clientes tec ON osa.Técnico = tec.CodCliente
                    WHERE osa.Planílha = @Planilha";

            // These rows are mapped straight to AtendimentoOsDto and go into the result without
            // any reformatting.
            var atendimentos = await connection.QueryAsync<AtendimentoOsDto>(sqlAtendimentos, new { Planilha = planilha });

            const string sqlServicos = @"
                    SELECT 
                        oss2.CodServiço AS CodServico,
                        oss2.Descrição AS Descricao,
                        oss2.Quantidade,
                        oss2.Unitário AS Unitario,
                        oss2.Total
                    FROM OSServiços oss2
                    WHERE oss2.Planílha = @Planilha";

            var servicos = await connection.QueryAsync<ServicoOsDto>(sqlServicos, new { Planilha = planilha });

            const string sqlProdutos = @"
                    SELECT 
                        osp.CodProduto,
                        osp.Descrição AS Descricao,
                        osp.Quantidade,
                        osp.Unitário AS Unitario,
                        osp.Total,
                        osp.Motivo
                    FROM OSProdutos osp
                    WHERE osp.Planílha = @Planilha";

            var produtos = await connection.QueryAsync<ProdutoOsDto>(sqlProdutos, new { Planilha = planilha });

            const string sqlProdutosRetirar = @"
                    SELECT 
                        opr.CodProduto,
                        opr.Descrição AS Descricao,
                        opr.Quantidade,
                        opr.Unitário AS Unitario,
                        opr.Total,
                        opr.Motivo
                    FROM OSProdutosRetirar opr
                    WHERE opr.Planílha = @Planilha";

            // Each row is copied into a new DTO so that Total and Unitario are rounded to two
            // places. The other fields pass through unchanged.
            var produtosRetirarFormatado = new List<ProdutoRetirarOsDto>();
            foreach (var i in await connection.QueryAsync<ProdutoRetirarOsDto>(sqlProdutosRetirar, new { Planilha = planilha }))
            {
                produtosRetirarFormatado.Add(new ProdutoRetirarOsDto()
                {
                    CodProduto = i.CodProduto,
                    Descricao = i.Descricao,
                    Motivo = i.Motivo,
                    Quantidade = i.Quantidade,
                    Total = ArredondarDecimal(i.Total),
                    Unitario = ArredondarDecimal(i.Unitario)
                });
            }

            // Convert.ToInt32 and Convert.ToInt64 return 0 for a null column, so a missing
            // Empresa, Ordem or CodCliente shows up as 0 and not as null. DataAbertura and
            // DataFechamento become null when the column holds no DateTime. Getec is filled from
            // the NomeGecom column. Services and products are rebuilt with rounded prices, for
            // example Unitario 12.3456 becomes 12.35.
            var result = new DetalharOrdemServicoDto
            {
                Planilha = planilha,
                Empresa = Convert.ToInt32(osResult.Empresa),
                Status = ObterDescricaoStatus(osResult.Status?.ToString()),
                Tipo = ObterDescricaoTipo(osResult.Tipo?.ToString()),
                Prioridade = ObterDescricaoPrioridade(osResult.Prioridade?.ToString()),
                Ordem = Convert.ToInt32(osResult.Ordem),
                DataAbertura = osResult.DataAbertura as DateTime?,
                DataFechamento = osResult.DataFechamento as DateTime?,
                Observacoes = osResult.Observacoes?.ToString(),
                ObservacoesFechamento = osResult.ObservacoesFechamento?.ToString(),
                TotalProdutos = ArredondarDecimal(osResult.TotalProdutos as decimal?),
                TotalServicos = ArredondarDecimal(osResult.TotalServicos as decimal?),
                Tecnico = osResult.NomeTecnico?.ToString(),
                Getec = osResult.NomeGecom?.ToString(),
                Solicitante = osResult.Solicitante?.ToString(),
                DefeitoOs = osResult.DescricaoDefeito?.ToString(),
                Cliente = new ClienteOsDto
                {
                    CodCliente = Convert.ToInt64(osResult.CodCliente),
                    Nome = osResult.NomeCliente?.ToString(),
                    Fantasia = osResult.Fantasia?.ToString(),
                    Documento = osResult.Documento?.ToString()
                },
                ChaveOs = new ChaveOsDto
                {
                    Chave = osResult.Chave?.ToString(),
                    Empresa = osResult.EmpresaChave?.ToString(),
                    Particao = osResult.Particao?.ToString()
                },
                EnderecoOs = new EnderecoOsDto
                {
                    CodEndereco = osResult.CodEndereco != null ? Convert.ToInt32(osResult.CodEndereco) : null,
                    Endereco = osResult.Endereco?.ToString(),
                    NumCasa = osResult.NumCasa?.ToString(),
                    Bairro = osResult.Bairro?.ToString(),
                    Cidade = osResult.Cidade?.ToString(),
                    Estado = osResult.Estado?.ToString(),
                    CEP = osResult.CEP?.ToString()
                },
                Atendimentos = atendimentos?.ToList() ?? new List<AtendimentoOsDto>(),
                Servicos = servicos?.Select(s => new ServicoOsDto
                {
                    CodServico = s.CodServico,
                    Descricao = s.Descricao,
                    Quantidade = s.Quantidade,
                    Unitario = ArredondarDecimal(s.Unitario),
                    Total = ArredondarDecimal(s.Total)
                }).ToList() ?? new List<ServicoOsDto>(),
                Produtos = produtos?.Select(p => new ProdutoOsDto
                {
                    CodProduto = p.CodProduto,
                    Descricao = p.Descricao,
                    Quantidade = p.Quantidade,
                    Unitario = ArredondarDecimal(p.Unitario),
                    Total = ArredondarDecimal(p.Total),
                    Motivo = p.Motivo
                }).ToList() ?? new List<ProdutoOsDto>(),
                ProdutosRetirar = produtosRetirarFormatado ?? new List<ProdutoRetirarOsDto>()
            };

            // Dapper opens its result sets on the same connection, so every child list is already
            // loaded by the time the DTO is returned.
            return result;
        }

        /// <summary>
        /// Maps the Status letter to a description.
        /// </summary>
        private string ObterDescricaoStatus(string status)
        {
            if (string.IsNullOrEmpty(status)) return null;

            // ToUpper makes the match case-insensitive, so "b" gives "Fechada". An unknown code
            // such as "X" is returned unchanged instead of being dropped.
            return status.ToUpper() switch
            {
                "A" => "Aberta",
                "B" => "Fechada",
                "F" => "Faturada",
                "C" => "Cancelada",
                _ => status
            };
        }

        /// <summary>
        /// Maps the Prioridade letter to a description.
        /// </summary>
        private string ObterDescricaoPrioridade(string prioridade)
        {
            if (string.IsNullOrEmpty(prioridade)) return null;

            // "N" maps to "Média". Any other code, after ToUpper matching, is returned as it was
            // read.
            return prioridade.ToUpper() switch
            {
                "A" => "Alta",
                "B" => "Baixa",
                "N" => "Média",
                _ => prioridade
            };
        }

        /// <summary>
        /// Maps the Tipo letter to a description.
        /// </summary>
        private string ObterDescricaoTipo(string tipo)
        {
            if (string.IsNullOrEmpty(tipo)) return null;

            // "M" yields "Corretiva". A code outside the five listed letters falls through to the
            // last arm and is returned unchanged.
            return tipo.ToUpper() switch
            {
                "A" => "Assistência",
                "M" => "Corretiva",
                "P" => "Preventiva",
                "R" => "Retirada",
                "V" => "Vistoria",
                _ => tipo
            };
        }

        /// <summary>
        /// Null stays null so that a missing value is not shown as zero. Math.Round with no mode
        /// rounds midpoints to even, so 2.345 gives 2.34 and 2.355 gives 2.36.
        /// </summary>
        private decimal? ArredondarDecimal(decimal? valor) => valor == null ? null : Math.Round((decimal)valor, 2);
    }
}
