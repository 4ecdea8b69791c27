/*
 * Reads product data for service orders from SQL Server and turns it into lists of DTOs: the
 * product catalogue for a unit, the products recorded on one service-order sheet, and stock, cost
 * and price per product for a company. Each of the four query methods opens its own connection,
 * loads the whole result into a DataTable, maps each row and disposes everything before returning.
 * BuscarProdutosOs gets its SQL text from ScriptObterProdutosPorUnidade, while the other queries
 * are written inline and take SQL parameters. On any exception the method name, message and
 * declaring type are logged and the exception is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using MyApp;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2.HorusModels
{
    /// <summary>
    /// Extends ProdutoOsBase with the unit, stock, pricing and blocking fields of a catalogue
    /// product, and holds the static queries that load products and stock.
    /// </summary>
    public class ProdutoOs : ProdutoOsBase
    {
        private static readonly int TIPO_ESTOQUE_PADRAO = 1;

        public string unidadeMedida;
        public bool cobraLocado;
        public string descricaoAlternativa;
        public bool controlaRastreabilidade;
        public bool vendaNegativa;
        public bool produtoKit;
        public string codFabricante;
        public double quantidadeEstoque;
        public double preco;
        public double custo;
        public string marca;
        public bool produtoBloqueado;

        /// <summary>
        /// Returns the active products visible to the given unit, one DTO per row of the query
        /// built by ScriptObterProdutosPorUnidade and converted by MapToDto. It returns an empty
        /// list when nothing matches.
        /// </summary>
        public static List<ProdutoOs> BuscarProdutosOs(long codigoUnidade)
        {
            try
            {
                List<ProdutoOs> lstProdutos = new List<ProdutoOs>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();
                        // The unit code is formatted into the SQL text itself, so no parameters
                        // are added to this command.
                        string strQuery = ScriptObterProdutosPorUnidade(codigoUnidade);
                        cmd.CommandText = strQuery;
                        cmd.Connection = conn;

                        using (DataTable dtPedidoVendaProd = new DataTable())
                        {
                            // Load reads the whole result set into the table, so mapping works on
                            // rows held in memory rather than on the open reader.
                            dtPedidoVendaProd.Load(cmd.ExecuteReader());
                            foreach (DataRow row in dtPedidoVendaProd.Rows)
                            {
                                ProdutoOs produto = MapToDto(row);
                                lstProdutos.Add(produto);
                            }
                        }
                    }
                }

                return lstProdutos;
            }
            catch (Exception ex)
            {
                // Logs the method name, message and declaring type name, then rethrows so the
                // caller still sees the failure. The other methods handle errors the same way.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Lists every column of the OSProdutos rows whose Planílha equals the given sheet number,
        /// ordered by CodInterno, each converted by MapToSimpleDto. Unlike BuscarProdutosOs, the
        /// value goes in as a SQL parameter.
        /// </summary>
        public static List<ProdutoDetalheOs> BuscarProdutosDetalhesOs(int planilhaOs)
        {
            try
            {
                List<ProdutoDetalheOs> lstProdutos = new List<ProdutoDetalheOs>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();
                        string strQuery = @"
                            SELECT *
	                        FROM OSProdutos OP
                            WHERE OP.Planílha = @PlanilhaOS
                            ORDER BY OP.CodInterno
                        ";
                        cmd.CommandText = strQuery;
                        cmd.Parameters.AddWithValue("@PlanilhaOS", planilhaOs);
                        cmd.Connection = conn;

                        using (DataTable dtPedidoVendaProd = new DataTable())
                        {
                            dtPedidoVendaProd.Load(cmd.ExecuteReader());
                            foreach (DataRow row in dtPedidoVendaProd.Rows)
                            {
                                ProdutoDetalheOs produto = MapToSimpleDto(row);
                                lstProdutos.Add(produto);
                            }
                        }
                    }
                }

                return lstProdutos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Builds one stock entry per product of the company for the default stock type. Quantity
        /// is the sum of Estoque over that product's rows, while cost and price come from a single
        /// matching row rather than from an aggregate.
        /// </summary>
        public static List<ProdutoEstoque> BuscarEstoqueProdutos(long codigoEmpresa)
        {
            try
            {
                List<ProdutoEstoque> lstProdutosEstoque = new List<ProdutoEstoque>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();
                        // Grouping by product, company and stock type yields one row per product
                        // here, because company and stock type are both fixed by the WHERE clause
                        // (ISNULL(x, 0) = 1 holds only for x = 1). The TOP 1 subqueries have no
                        // ORDER BY and take Custo and Preço from whichever matching row the server
                        // returns first.
                        string strQuery = @"
                            SELECT
                                LP.CodProduto,
                                (
	            	                SELECT Top 1 LPValores.Custo 
	            	                FROM LocalizaProdutos LPValores
	            	                WHERE 
	            		                LPValores.CodProduto = LP.CodProduto
	            		                And LPValores.CodEmpresa = LP.CodEmpresa
	            		                And LPValores.TipoEstoque = LP.TipoEstoque
        		                ) Custo,
        		                (
	            	                SELECT Top 1 LPValores.Preço 
	            	                FROM LocalizaProdutos LPValores
	            	                WHERE 
	            		                LPValores.CodProduto = LP.CodProduto
	            		                And LPValores.CodEmpresa = LP.CodEmpresa
	            		                And LPValores.TipoEstoque = LP.TipoEstoque
        		                ) Preco,
                                SUM(LP.Estoque) Quantidade 
                            FROM LocalizaProdutos LP
                            WHERE
            	                ISNULL(LP.TipoEstoque, 0) = @TipoEstoque
            	                AND LP.CodEmpresa = @CodigoEmpresa
                            GROUP BY LP.CodProduto, LP.CodEmpresa, LP.TipoEstoque
                        ";
                        cmd.CommandText = strQuery;
                        cmd.Parameters.AddWithValue("@CodigoEmpresa", codigoEmpresa);
                        cmd.Parameters.AddWithValue("@TipoEstoque", TIPO_ESTOQUE_PADRAO);
                        cmd.Connection = conn;

                        using (DataTable dtPedidoVendaProd = new DataTable())
                        {
                            dtPedidoVendaProd.Load(cmd.ExecuteReader());
                            foreach (DataRow row in dtPedidoVendaProd.Rows)
                            {
                                // Quantity is rounded to two decimals with ties away from zero.
                                // For example, a summed stock of 2.125 becomes 2.13, where
                                // banker's rounding would give 2.12.
                                ProdutoEstoque produto = new ProdutoEstoque
                                {
                                    codigoProduto = row["CodProduto"].DefaultInt(),
                                    custo = row["Custo"].DefaultDouble(),
                                    preco = row["Preco"].DefaultDouble(),
                                    quantidade = Math.Round(row["Quantidade"].DefaultDouble(), 2, MidpointRounding.AwayFromZero),
                                };
                                lstProdutosEstoque.Add(produto);
                            }
                        }
                    }
                }

                return lstProdutosEstoque;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same query as BuscarEstoqueProdutos, narrowed to one product. If no row
        /// matches, the ProdutoEstoque created first is returned as it is, never null. If a row
        /// matches, a new instance built from that row replaces it.
        /// </summary>
        public static ProdutoEstoque BuscarEstoqueProduto(long codigoEmpresa, long codigoProduto)
        {
            try
            {
                ProdutoEstoque produtoEstoque = new ProdutoEstoque();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    using (var cmd = new SqlCommand())
                    {
                        conn.Open();
                        string strQuery = @"
                            SELECT
                                LP.CodProduto,
                                (
	            	                SELECT Top 1 LPValores.Custo 
	            	                FROM LocalizaProdutos LPValores
	            	                WHERE 
	            		                LPValores.CodProduto = LP.CodProduto
	            		                And LPValores.CodEmpresa = LP.CodEmpresa
	            		                And LPValores.TipoEstoque = LP.TipoEstoque
        		                ) Custo,
        		                (
	            	                SELECT Top 1 LPValores.Preço 
	            	                FROM LocalizaProdutos LPValores
	            	                WHERE 
	            		                LPValores.CodProduto = LP.CodProduto
	            		                And LPValores.CodEmpresa = LP.CodEmpresa
	            		                And LPValores.TipoEstoque = LP.TipoEstoque
        		                ) Preco,
                                SUM(LP.Estoque) Quantidade 
                            FROM LocalizaProdutos LP
                            WHERE
            	                ISNULL(LP.TipoEstoque, 0) = @TipoEstoque
            	                AND LP.CodEmpresa = @CodigoEmpresa
            	                AND LP.CodProduto = @CodigoProduto
                            GROUP BY LP.CodProduto, LP.CodEmpresa, LP.TipoEstoque
                        ";
                        cmd.CommandText = strQuery;
                        cmd.Parameters.AddWithValue("@CodigoEmpresa", codigoEmpresa);
                        cmd.Parameters.AddWithValue("@CodigoProduto", codigoProduto);
                        cmd.Parameters.AddWithValue("@TipoEstoque", TIPO_ESTOQUE_PADRAO);
                        cmd.Connection = conn;

                        using (DataTable dtPedidoVendaProd = new DataTable())
                        {
                            dtPedidoVendaProd.Load(cmd.ExecuteReader());
                            // The filter allows at most one group, so this loop runs zero or one
                            // time.
                            foreach (DataRow row in dtPedidoVendaProd.Rows)
                            {
                                produtoEstoque = new ProdutoEstoque
                                {
                                    codigoProduto = row["CodProduto"].DefaultInt(),
                                    custo = row["Custo"].DefaultDouble(),
                                    preco = row["Preco"].DefaultDouble(),
                                    quantidade = Math.Round(row["Quantidade"].DefaultDouble(), 2, MidpointRounding.AwayFromZero),
                                };
                            }
                        }
                    }
                }

                return produtoEstoque;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the product catalogue query for a unit. A product qualifies when it is not
        /// cancelled, its CodUnidade equals the unit or is null/0 (so products without a unit
        /// appear for every unit), and the unit code does not appear inside its UnidadesExcessões
        /// text. Both format slots receive the same unit value.
        /// </summary>
        public static string ScriptObterProdutosPorUnidade(long unidade)
        {
            // ProdutoBloqueado is 1 or 0. Company settings override unit settings through
            // ISNULL(e.X, u.X), and a product with no matching unit or company settings gets 0.
            // With blocking on, type 4 measures age from the latest stock movement tied to an
            // entry invoice, and other types measure it from the latest HistóricoCustos update;
            // both fall back to DataCadastro when no record exists. The product is blocked when
            // the days since that date exceed DiasSemAtualização. For example, a limit of 30 and a
            // last update 45 days ago gives 30 < 45, so 1. A null limit makes the comparison
            // unknown and yields 0.
            return string.Format(@"SELECT
                Produtos.CodProduto,
                Produtos.Descriçao AS Descricao,
                Produtos.VendaNegativa,
                Produtos.CobraLocado,
                Produtos.Unidade,
                Produtos.ControlaRastreabilidade,
                (SELECT RTRIM(LTRIM(Descreve)) 
                    FROM DadosEntidades 
                    WHERE CodEntidade = 2 
                      AND CodInterno = CodMarca) AS Marca,
                Produtos.CodFabricante,
                CASE 
                    WHEN ISNULL(e.BloquearProdutosSemAtualização, ISNULL(u.BloquearProdutosSemAtualização, 0)) = 0 THEN 0
                    ELSE
                        CASE 
                            WHEN ISNULL(e.BloquearProdutosSemAtualizaçãoTipo, u.BloquearProdutosSemAtualizaçãoTipo) = 4 THEN 
                                CASE 
                                    WHEN ISNULL(e.DiasSemAtualização, u.DiasSemAtualização) < DATEDIFF(day, (
                                        CASE 
                                            WHEN (SELECT COUNT(em.DataMovimento) 
                                                    FROM EstoqueMovimento em 
                                                    INNER JOIN NotasFiscaisEntrada nfe ON em.Planílha = nfe.Planilha
                                                    WHERE em.CodProduto = Produtos.CodProduto) = 0
                                                THEN Produtos.DataCadastro
                                            ELSE (SELECT MAX(em.DataMovimento) 
                                                    FROM EstoqueMovimento em
                                                    INNER JOIN NotasFiscaisEntrada nfe ON em.Planílha = nfe.Planilha
                                                    WHERE em.CodProduto = Produtos.CodProduto)
                                        END
                                    ), GETDATE()) 
                                    THEN 1 ELSE 0
                                END
                            ELSE 
                                CASE 
                                    WHEN ISNULL(e.DiasSemAtualização, u.DiasSemAtualização) < DATEDIFF(day, (
                                        CASE 
                                            WHEN (SELECT COUNT(Atualização) 
                                                    FROM HistóricoCustos 
                                                    WHERE CodProduto = Produtos.CodProduto) = 0
                                                THEN Produtos.DataCadastro
                                            ELSE (SELECT MAX(Atualização) 
                                                    FROM HistóricoCustos 
                                                    WHERE CodProduto = Produtos.CodProduto)
                                        END
                                    ), GETDATE()) 
                                    THEN 1 ELSE 0
                                END 
                        END
                END ProdutoBloqueado,
                Produtos.ProdutoKit,
                Produtos.DataCadastro,
                Produtos.DescrAlternativa AS DescricaoAlternativa
            FROM Produtos
            LEFT JOIN Unidades u ON (Produtos.codUnidade = u.codUnidade)
            LEFT JOIN Empresas E ON E.Unidade = U.CodUnidade
            WHERE Cancelado = 0
              AND ISNULL(Produtos.CodUnidade, 0) IN ({0}, 0)
              AND ISNULL(Produtos.UnidadesExcessões, '0') NOT LIKE '%{1}%'", unidade, unidade);
        }
    }
}
