/*
 * Builds SQL Server query text that lists products with stock, cost and sale price, and applies
 * price-table adjustments to one product's price and cost. The three query builders share one
 * SELECT shape. Each calls the same private helpers for the cost column, the quantity expression,
 * the blocked-product column and the WHERE clause, so the protected flags those helpers read must
 * be set before a builder is called. Paged queries are wrapped so rows numbered by product code
 * can be skipped with @paginacao. Callers must supply that parameter, and @codTabela whenever the
 * price-table join is emitted. BuscaPrecoTabela reads the public codProduto and rewrites the
 * public preco and custo in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WebApiServiceMobile.Models;

namespace WebApiServiceMobile.Models.V2
{
    public class Produto
    {
        #region Propriedades
        public string descricao;
        public string descricaoAlternativa;
        /// <summary>
        /// Key used by BuscaPrecoTabela's lookup, so it must be set before that method runs.
        /// </summary>
        public int codProduto;
        public string codFabricante;
        /// <summary>
        /// BuscaPrecoTabela replaces this with the table's own cost when the table enables it and
        /// the value is positive.
        /// </summary>
        public decimal custo;
        public decimal quantidade;
        public decimal estoqueTec;
        public decimal unitario;
        public decimal total;
        public decimal liquido;
        public decimal totalLiquido;
        public string marca;
        public bool forcaCobraLocado;
        public bool cobraLocado;
        public decimal pontos;
        /// <summary>
        /// Base value that BuscaPrecoTabela adjusts; its value before the call is the base of a
        /// percentage index.
        /// </summary>
        public decimal preco;
        public string grupoOrcamento;
        public decimal precoVenda;
        public int GrupoProduto;
        #endregion

        #region Propriedades Parametrizadas
        /// <summary>
        /// The two hide flags add WHERE conditions and can add the price-table join, while
        /// atualizaPrecosFecharOrcamento and tipoCustoVinculado choose the cost column; this class
        /// only reads them, so they must hold their values before a query is built.
        /// </summary>
        protected bool ocultarProdutoPrecoZero;
        protected bool ocultarProdutoEstoqueZero;
        protected bool separaEstoque;
        protected bool atualizaPrecosFecharOrcamento;
        protected int tipoCustoVinculado;

        #endregion
        #region Métodos
        /// <summary>
        /// empresasConciliadas is placed right after IN, so it must already be a parenthesized list
        /// such as "(1, 2)". Kit searches take the kit quantity and price each component as a share
        /// of the stock price. OS searches read stock type estoqueTecnico instead of 1.
        /// </summary>
        protected string GeraSQLConsultaGeral(bool pesquisaProdutos, string filtro, int unidade, string empresasConciliadas, int empresaConciliadora, int codTabela, bool buscaKit = false,
            bool os = false, int estoqueTecnico = 1, bool usaEstoqueTecnico = false, bool liberaEstoqueTecnico = false, bool estoqueConciliadora = false)
        {
            string sSQL = string.Empty;
            // Only a plain product search is paged; kit and OS searches return every matching row
            // without the wrapper.
            if (pesquisaProdutos && !buscaKit && !os)
            {
                sSQL += "SELECT * FROM (";
            }

            // Placeholder {3} ends in a comma so ProdutoBloqueado sits before ROW_NUMBER, and its
            // CASE uses the aliases u and e, so those LEFT JOINs must stay. Because | binds
            // tighter than &&, the join at {6} is emitted when pesquisaProdutos is true, buscaKit
            // is false, codTabela is nonzero, and either ocultarProdutoPrecoZero or os is true.
            sSQL += string.Format(@"
                SELECT
                    Produtos.CodProduto,
                    Produtos.Descriçao,
                    Produtos.DescrAlternativa,
                    Produtos.CobraLocado,
                    Produtos.Pontos,
                    Produtos.GrupoOrçamento,
                    Produtos.Aplicaçao,
                    Produtos.Unidade,
                    Produtos.ProdutoKit,
                    ISNULL(CodFabricante, 0) AS CodFabricante,
                    RTRIM(Marca.Descreve) AS Marca,
                    LocalizaProdutos.{0} AS CustoGerencial,
                    {1} AS PreçoVenda,
                    {2} AS Quantidade,
                    LocalizaProdutos.CustoMédio,
                    Produtos.ItemGeral,
                       {3}
                    ROW_NUMBER() OVER (ORDER BY Produtos.CodProduto) AS r_n_n
                FROM Produtos
                INNER JOIN LocalizaProdutos ON LocalizaProdutos.CodProduto = Produtos.CodProduto AND LocalizaProdutos.TipoEstoque = {4} AND LocalizaProdutos.CodEmpresa IN {5}
                LEFT JOIN Unidades u ON (Produtos.codUnidade = u.codUnidade)
                {6}
                LEFT JOIN DadosEntidades Marca ON Marca.CodInterno = Produtos.CodMarca
                LEFT JOIN Empresas AS e ON e.CodEmpresa = LocalizaProdutos.CodEmpresa
                {7}
                WHERE {8} ",
            RetornaTipoCustoProduto(unidade), // 0
            buscaKit ? "(LocalizaProdutos.Preço * (pk.Percentual / 100)) " : "LocalizaProdutos.Preço ", // 1
            buscaKit ? "pk.Quantidade " : RetornarQuantidade(empresaConciliadora, estoqueTecnico, estoqueConciliadora || (os && usaEstoqueTecnico)), // 2
            RetornaCaseProdutoBloqueado(),
            !os ? 1 : estoqueTecnico,
            empresasConciliadas,
            pesquisaProdutos && !buscaKit && ocultarProdutoPrecoZero | os && !codTabela.Equals(0) ? "INNER JOIN ProdutosTabelasItens pti ON pti.CodProduto = Produtos.CodProduto AND pti.CodTabela = @codTabela" : string.Empty,
            buscaKit ? "LEFT JOIN ProdutosKits pk ON pk.CodProdutoAgregado = Produtos.CodProduto" : string.Empty,
            RetornaFiltro(buscaKit, pesquisaProdutos, filtro));

            // Keeps rows numbered above @paginacao, so @paginacao = 20 starts at the 21st product
            // by code; no upper bound is set here.
            if (pesquisaProdutos && !buscaKit && !os)
            {
                sSQL += ") AS xx WHERE r_n_n >= (@paginacao + 1) ";
            }

            return sSQL;
        }

        //Consulta usando somente a Empresa conciliadora, para filtro por empresa
        protected string GeraSQLConsultaGeralSemEmpresaConciliada(bool pesquisaProdutos, string filtro, int unidade, int empresaConciliadora, int codTabela, bool buscaKit = false,
            bool os = false, int estoqueTecnico = 1, bool usaEstoqueTecnico = false, bool liberaEstoqueTecnico = false, bool estoqueConciliadora = false)
        {
            // Same layout as the list-based builder, but stock rows are matched to
            // empresaConciliadora alone with =, and ValorComodatoMensal is added as a column that
            // reads 0 when null.
            string sSQL = string.Empty;
            if (pesquisaProdutos && !buscaKit && !os)
            {
                sSQL += "SELECT * FROM (";
            }

            // In kit mode the sale price is LocalizaProdutos.Preço times pk.Percentual / 100, so a
            // component priced 200 at 25 percent yields 50.
            sSQL += string.Format(@"
                SELECT
                    Produtos.CodProduto,
                    Produtos.Descriçao,
                    Produtos.DescrAlternativa,
                    Produtos.CobraLocado,
                    Produtos.Pontos,
                    Produtos.GrupoOrçamento,
                    Produtos.Aplicaçao,
                    Produtos.Unidade,
                    Produtos.ProdutoKit,
                    ISNULL(Produtos.ValorComodatoMensal, 0) AS ValorComodatoMensal,
                    ISNULL(CodFabricante, 0) AS CodFabricante,
                    RTRIM(Marca.Descreve) AS Marca,
                    LocalizaProdutos.{0} AS CustoGerencial,
                    {1} AS PreçoVenda,
                    {2} AS Quantidade,
                    LocalizaProdutos.CustoMédio,
                    Produtos.ItemGeral,
                       {3}
                    ROW_NUMBER() OVER (ORDER BY Produtos.CodProduto) AS r_n_n
                FROM Produtos
                INNER JOIN LocalizaProdutos ON LocalizaProdutos.CodProduto = Produtos.CodProduto AND LocalizaProdutos.TipoEstoque = {4} AND LocalizaProdutos.CodEmpresa = {5}
                LEFT JOIN Unidades u ON (Produtos.codUnidade = u.codUnidade)
                {6}
                LEFT JOIN DadosEntidades Marca ON Marca.CodInterno = Produtos.CodMarca
                LEFT JOIN Empresas AS e ON e.CodEmpresa = LocalizaProdutos.CodEmpresa
                {7}
                WHERE {8} ",
            RetornaTipoCustoProduto(unidade), // 0
            buscaKit ? "(LocalizaProdutos.Preço * (pk.Percentual / 100)) " : "LocalizaProdutos.Preço ", // 1
            buscaKit ? "pk.Quantidade " : RetornarQuantidade(empresaConciliadora, estoqueTecnico, estoqueConciliadora || (os && usaEstoqueTecnico)), // 2
            RetornaCaseProdutoBloqueado(),
            !os ? 1 : estoqueTecnico,
            empresaConciliadora,
            pesquisaProdutos && !buscaKit && ocultarProdutoPrecoZero | os && !codTabela.Equals(0) ? "INNER JOIN ProdutosTabelasItens pti ON pti.CodProduto = Produtos.CodProduto AND pti.CodTabela = @codTabela" : string.Empty,
            buscaKit ? "LEFT JOIN ProdutosKits pk ON pk.CodProdutoAgregado = Produtos.CodProduto" : string.Empty,
            RetornaFiltro(buscaKit, pesquisaProdutos, filtro));

            if (pesquisaProdutos && !buscaKit && !os)
            {
                sSQL += ") AS xx WHERE r_n_n >= (@paginacao + 1) ";
            }

            return sSQL;
        }

        //Esse foi feito para o Aplicativo utilizar o filtro por tabela e depois somente por empresa
        protected string GeraSQLConsultaGeral(int codFuncionario, bool pesquisaProdutos, string filtro, int unidade, int empresaConciliadora, int codTabela, bool estoqueConciliadora = false)
        {
            // Always reads stock type 1 for empresaConciliadora and never joins kits; paging
            // depends only on pesquisaProdutos.
            string sSQL = string.Empty;
            if (pesquisaProdutos)
            {
                sSQL += "SELECT * FROM (";
            }

            // The price-table join at {4} needs pesquisaProdutos, ocultarProdutoPrecoZero and a
            // nonzero codTabela together, so with ocultarProdutoPrecoZero off the table does not
            // limit which products are listed.
            sSQL += string.Format(@"
                SELECT
                    Produtos.CodProduto,
                    Produtos.Descriçao,
                    Produtos.DescrAlternativa,
                    Produtos.CobraLocado,
                    Produtos.Pontos,
                    Produtos.GrupoOrçamento,
                    Produtos.Aplicaçao,
                    Produtos.Unidade,
                    Produtos.ProdutoKit,
                    Produtos.CodGrupo,
                    ISNULL(Produtos.ValorComodatoMensal, 0) AS ValorComodatoMensal,
                    ISNULL(CodFabricante, 0) AS CodFabricante,
                    RTRIM(Marca.Descreve) AS Marca,
                    LocalizaProdutos.{0} AS CustoGerencial,
                    LocalizaProdutos.Preço AS PreçoVenda,
                    {1} AS Quantidade,
                    LocalizaProdutos.CustoMédio,
                    Produtos.ItemGeral,
                       {2}
                    ROW_NUMBER() OVER (ORDER BY Produtos.CodProduto) AS r_n_n
                FROM Produtos
                INNER JOIN LocalizaProdutos ON LocalizaProdutos.CodProduto = Produtos.CodProduto AND LocalizaProdutos.CodEmpresa = {3} AND LocalizaProdutos.TipoEstoque = 1
                LEFT JOIN Unidades u ON (Produtos.codUnidade = u.codUnidade)
                {4}
                LEFT JOIN DadosEntidades Marca ON Marca.CodInterno = Produtos.CodMarca
                LEFT JOIN Empresas AS e ON e.CodEmpresa = LocalizaProdutos.CodEmpresa
                WHERE {5}", RetornaTipoCustoProduto(unidade),  // 0
                RetornarQuantidade(empresaConciliadora, 1, estoqueConciliadora),    // 1
                RetornaCaseProdutoBloqueado(),  // 2
                empresaConciliadora,
                (pesquisaProdutos && ocultarProdutoPrecoZero) && !codTabela.Equals(0) ? "INNER JOIN ProdutosTabelasItens pti ON pti.CodProduto = Produtos.CodProduto AND pti.CodTabela = @codTabela" : string.Empty,
                RetornaFiltro(false, pesquisaProdutos, filtro));

            if (pesquisaProdutos)
            {
                sSQL += ") AS xx WHERE r_n_n >= (@paginacao + 1) ";
            }

            return sSQL;
        }

        /// <summary>
        /// Yields the ProdutoBloqueado column with its trailing comma. The value is 0 when blocking
        /// is off in the company setting, which falls back to the unit setting when null. Otherwise
        /// it is 1 once more than DiasSemAtualização days have passed since a reference date. Type
        /// 4 uses the latest stock movement linked to an entry invoice, other types use the latest
        /// cost-history update, and with none the product's registration date is used. Example:
        /// limit 30 and a last update 45 days ago give 30 &lt; 45, so 1.
        /// </summary>
        private static string RetornaCaseProdutoBloqueado()
        {
            return @"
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
                                            ELSE (SELECT MAX (em.DataMovimento) 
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
                                            ELSE (SELECT MAX (Atualização) 
                                                  FROM HistóricoCustos 
                                                  WHERE CodProduto = Produtos.CodProduto)
                                        END
                                    ), GETDATE()) 
                                    THEN 1 ELSE 0
                                END 
                        END
                END ProdutoBloqueado, ";
        }

        /// <summary>
        /// With movimentaEstoqueTecnico, the quantity is a subquery summing Estoque of type
        /// estoqueTecnico over every company whose Conciliadora equals empresaConciliadora. A
        /// product holding 3 and 4 in two such companies reports 7, and SUM over no rows gives
        /// NULL. Otherwise the quantity is the stock of the row already joined.
        /// </summary>
        private string RetornarQuantidade(int empresaConciliadora, int estoqueTecnico, bool movimentaEstoqueTecnico)
        {
            if (movimentaEstoqueTecnico)
            {
                return string.Format(@"(SELECT SUM(Estoque) FROM LocalizaProdutos WHERE CodProduto = Produtos.CodProduto AND TipoEstoque = {0} AND CodEmpresa IN
                    (SELECT CodEmpresa FROM Empresas WHERE Conciliadora = {1}))", estoqueTecnico, empresaConciliadora);
            }

            return "LocalizaProdutos.Estoque ";
        }

        private string JoinOrcamento(bool buscaKit, bool pesquisaProdutos, int codTabela)
        {
            return string.Format(@"LEFT JOIN DadosEntidades Marca ON Marca.CodInterno = Produtos.CodMarca
                {0} ", buscaKit ? "LEFT JOIN ProdutosKits pk ON pk.CodProdutoAgregado = Produtos.CodProduto" : string.Empty);
        }

        /// <summary>
        /// Returns a LocalizaProdutos column name that the builders alias as CustoGerencial.
        /// atualizaPrecosFecharOrcamento forces Custo; otherwise tipoCustoVinculado 0, 1 and 2 map
        /// to their columns and any other value, such as 5, falls to CustoMédio.
        /// </summary>
        private string RetornaTipoCustoProduto(int codUnidade)
        {
            if (atualizaPrecosFecharOrcamento)
            {
                return "Custo";
            }

            switch (tipoCustoVinculado)
            {
                case 0: return "CustoGerencial";
                case 1: return "Custo";
                case 2: return "CustoReposição";

                default: return "CustoMédio";
            }
        }

        /// <summary>
        /// Joins fixed conditions with the caller's filtro, which is appended unchanged and always
        /// emitted, so it must be a valid SQL condition. The list is empty only for kit searches,
        /// which then get filtro alone. Example: not a kit, ocultarProdutoEstoqueZero on,
        /// ocultarProdutoPrecoZero off and filtro "X" give "(Produtos.Cancelado = 0 OR
        /// Produtos.Cancelado IS NULL) AND LocalizaProdutos.Estoque &gt; 0 AND X".
        /// </summary>
        private string RetornaFiltro(bool buscaKit, bool pesquisaProduto, string filtro)
        {
            var where = new List<string>();
            if (!buscaKit)
            {
                where.Add("(Produtos.Cancelado = 0 OR Produtos.Cancelado IS NULL)");
            }

            if (!buscaKit && ocultarProdutoEstoqueZero)
            {
                where.Add("LocalizaProdutos.Estoque > 0");
            }

            if (pesquisaProduto && !buscaKit && ocultarProdutoPrecoZero)
            {
                where.Add(" LocalizaProdutos.Preço > 0");
            }

            if (!where.Any())
            {
                return filtro;
            }

            return string.Join(" AND ", where) + string.Format(" AND {0}", filtro);
        }

        /// <summary>
        /// Each row read first applies its index to the current preco. If the table uses its own
        /// values, the row may then overwrite custo and preco, so a positive own sale price
        /// replaces the indexed result.
        /// </summary>
        protected void BuscaPrecoTabela(int codTabela)
        {
            using (SqlConnection cnn = new SqlConnection(Funcoes.ConnString()))
            {
                cnn.Open();
                using (var cmd = new SqlCommand())
                {
                    cmd.Connection = cnn;
                    cmd.CommandText = @"SELECT
	                                    PTI.TipoIndice, 
                                        PTI.ValorIndice, 
                                        PTI.PrecoCusto, 
                                        PTI.PrecoVenda, 
                                        ISNULL(PT.UtilizaValoresProprios, 0) AS UtilizaValoresProprios,
                                        ISNULL(PT.UtilizaPrecoCusto, 0) AS UtilizaPrecoCusto,
                                        ISNULL(PT.UtilizaPrecoVenda, 0) AS UtilizaPrecoVenda
                                    FROM ProdutosTabelasItens PTI
	                                    INNER JOIN ProdutosTabelas PT ON PT.CodInterno = PTI.CodTabela
                                    WHERE CodProduto= @codProd AND CodTabela= @codTabela";
                    // The query filters one product in one table; if several items match, their
                    // indexes accumulate row by row on preco.
                    cmd.Parameters.Add("@codProd", SqlDbType.Int).Value = this.codProduto;
                    cmd.Parameters.Add("@codTabela", SqlDbType.Int).Value = codTabela;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Type "P" is a percentage of the current price, so preco 100 with
                            // ValorIndice 10 becomes 110. Any other type adds the value, so 5
                            // makes 105, and a negative value lowers the price.
                            if (Convert.ToString(Funcoes.DbNull(dr, "TipoIndice")) == "P")
                            {
                                this.preco += (this.preco * Convert.ToDecimal(Funcoes.DbNull(dr, "ValorIndice")) / 100);
                            }
                            else
                            {
                                this.preco += Convert.ToDecimal(Funcoes.DbNull(dr, "ValorIndice"));
                            }

                            // Own values are taken only when positive; a zero or negative
                            // PrecoCusto or PrecoVenda leaves the current value unchanged.
                            if (Convert.ToBoolean(Funcoes.DbNull(dr, "UtilizaValoresProprios")))
                            {
                                if (Convert.ToBoolean(Funcoes.DbNull(dr, "UtilizaPrecoCusto")) && Convert.ToDecimal(Funcoes.DbNull(dr, "PrecoCusto")) > 0)
                                {
                                    this.custo = Convert.ToDecimal(Funcoes.DbNull(dr, "PrecoCusto"));
                                }

                                if (Convert.ToBoolean(Funcoes.DbNull(dr, "UtilizaPrecoVenda")) && Convert.ToDecimal(Funcoes.DbNull(dr, "PrecoVenda")) > 0)
                                {
                                    this.preco = Convert.ToDecimal(Funcoes.DbNull(dr, "PrecoVenda"));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
