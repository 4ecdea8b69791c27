/*
 * Loads budget products for a unit from SQL Server, attaches their stock per company, and reprices
 * kits from their components. An instance built with a unit code first reads that unit's settings
 * into fields. These are the linked cost type, the price-update flag, the stock-split flag and the
 * hide rules, and they steer the listing methods, so the settings load must run before
 * RetornaProdutos or RetornaProdutosV2. Each listing method runs a generated query and maps each
 * row to a fresh OrcamentosProdutos. It then attaches kit components and fetches stock for all
 * kept products in one extra query. RetornaProdutosV2 also drops products whose group is blocked
 * for the given employee.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

/// <summary>
/// Representa a classe dos produtos do orçamento (Níveis de Suprimento) para o Flex
/// </summary>
[RemotingService()]
public class OrcamentosProdutos : WebApiServiceMobile.Models.V2.Produto
{
    public decimal precoReal;

    public decimal precoOriginal;

    /// <summary>
    /// Add 15/11/2010: Quantidade sugerida
    /// </summary>
    public decimal quantidadeSugerida;

    /// <summary>
    /// Aplicação do produto
    /// </summary>
    public string aplicacao;

    public string unidadeMedida;

    /// <summary>
    /// Indica se é um item geral
    /// </summary>
    public bool itemGeral;

    public decimal desconto;

    public decimal pDesconto;

    /// <summary>
    /// Filled only by the two listing methods from the ValorComodatoMensal column; kit components
    /// built by BuscarProdutosDoKit keep the default 0.
    /// </summary>
    public decimal ValorComodatoMensal;

    /// <summary>
    /// Read from the CustoMédio column, apart from custo, which the listing methods take from
    /// CustoGerencial.
    /// </summary>
    public decimal custoMedio;

    /// <summary>
    /// Set from the ProdutoKit column; when true the listing methods fill produtosKit, otherwise
    /// produtosKit stays null.
    /// </summary>
    public bool kit;

    public List<OrcamentosProdutos> produtosKit;

    /// <summary>
    /// Filled after the main read with one entry per company and stock type; a product with no
    /// matching stock rows gets an empty list, not null.
    /// </summary>
    public List<EstoqueProduto> estoquePorEmpresa;

    /// <summary>
    /// Indica se o produto foi bloqueado
    /// </summary>
    public bool produtoBloqueado;

    public string observacao;

    /// <summary>
    /// Each row object is created with this constructor, so those objects skip the settings query
    /// and keep default values in the setting fields.
    /// </summary>
    public OrcamentosProdutos()
    {
        // Construtor vazio
    }

    /// <summary>
    /// Both hide flags are forced to false and the settings load is told not to touch them, so an
    /// instance built this way lists products even with zero stock or price.
    /// </summary>
    public OrcamentosProdutos(int codUnidade)
    {
        ocultarProdutoEstoqueZero = false;

        ocultarProdutoPrecoZero = false;

        CarregaConfiguradores(codUnidade, false);
    }

    /// <summary>
    /// Also loads the two hide flags from the unit; passing pesquisaPreco as true turns both off
    /// even when the unit enables them.
    /// </summary>
    public OrcamentosProdutos(int codUnidade, bool pesquisaPreco)
    {
        CarregaConfiguradores(codUnidade, true, pesquisaPreco);
    }

    /// <summary>
    /// Opens its own connection and reads at most one row for codUnidade; if the unit has no row,
    /// every field keeps the value it had before.
    /// </summary>
    private void CarregaConfiguradores(int codUnidade, bool preencheConfigOcultaPrecoEstoque, bool pesquisaPreco = false)
    {
        using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
        {
            dbConn.Open();

            // The hide-rule column and its join are spliced in only when
            // preencheConfigOcultaPrecoEstoque is true, and the reads below are guarded by the
            // same flag, so the two must change together; the alias serapaEstoque must stay
            // spelled as it is read below.
            using (SqlCommand dbComm = new SqlCommand($@"
                SELECT
	                custoVinculado.Codigo AS custoVinculado,
	                atualizaPrecos.Descreve AS atualizaPrecos,
                {(preencheConfigOcultaPrecoEstoque ? "ocultarProdutoPrecoZero.Codigo AS ocultarProdutoPrecoZero,\r\n                    U.OrcOcultarProdEstZero, " : string.Empty)}
	                separaEstoque.Codigo AS serapaEstoque
                FROM
	                Unidades U
                LEFT JOIN DadosEntidades custoVinculado ON custoVinculado.Unidade = U.CodUnidade AND custoVinculado.CodEntidade = 254
                LEFT JOIN DadosEntidades atualizaPrecos ON atualizaPrecos.Unidade = U.CodUnidade AND atualizaPrecos.CodEntidade = 175
                {(preencheConfigOcultaPrecoEstoque ? " LEFT JOIN DadosEntidades ocultarProdutoPrecoZero ON ocultarProdutoPrecoZero.Unidade = U.CodUnidade AND ocultarProdutoPrecoZero.CodEntidade = 178" : string.Empty)}
                
                LEFT JOIN DadosEntidades separaEstoque ON separaEstoque.Unidade = U.CodUnidade AND separaEstoque.CodEntidade = 83
	                WHERE U.CodUnidade = @codUnidade
                ", dbConn))
            {
                dbComm.Parameters.Add("@codUnidade", System.Data.SqlDbType.Int).Value = codUnidade;

                using (SqlDataReader dbReader = dbComm.ExecuteReader())
                    if (dbReader.Read())
                    {
                        tipoCustoVinculado = Convert.ToInt32(Funcoes.DbNull(dbReader, "custoVinculado"));

                        // Only a stored value of -1 turns this flag and separaEstoque on; any
                        // other number leaves them false.
                        atualizaPrecosFecharOrcamento = Convert.ToInt32(Funcoes.DbNull(dbReader, "atualizaPrecos")).Equals(-1);

                        separaEstoque = Convert.ToInt32(Funcoes.DbNull(dbReader, "serapaEstoque")).Equals(-1);

                        if (preencheConfigOcultaPrecoEstoque)
                        {
                            // Any nonzero code enables hiding zero-price products, unless
                            // pesquisaPreco is set.
                            ocultarProdutoPrecoZero = !pesquisaPreco && !Convert.ToInt32(Funcoes.DbNull(dbReader, "ocultarProdutoPrecoZero")).Equals(0);

                            ocultarProdutoEstoqueZero = !pesquisaPreco && Convert.ToBoolean(Funcoes.DbNull(dbReader, "OrcOcultarProdEstZero"));
                        }
                    }
                        
            }
        }
    }

    public void ValidarPrecoVendaKit(List<OrcamentosProdutos> produtosKit)
    {
        // Sums precoVenda times quantidade over the components; for example 2 × 10 plus 1 × 5
        // gives 25, and an empty list gives 0, which is then written to unitario when it differs
        // from precoVenda.
        decimal novoUnitario = produtosKit.Aggregate(0m, (total, produto) => total = total + produto.precoVenda * produto.quantidade);

        if (novoUnitario != precoVenda)
            unitario = novoUnitario;
    }

    public void ValidaPrecoProdutoKit(OrcamentosProdutos kit)
    {
        // Carries the kit's discount over to this component. Example: kit.unitario 200,
        // kit.precoVenda 180 and this unitario 50 give 10 percent off and a 25 percent share. That
        // makes 2.5 percent of the kit, so the new price is 200 × 22.5 / 100 = 45. The divisor
        // falls back to 1 when kit.unitario is zero or negative, so division by zero cannot occur.
        decimal precoVendaProdutoPorcentagem = 100 - (100 * kit.precoVenda / (kit.unitario > 0 ? kit.unitario : 1));
        decimal unitarioKitPorcentagem = unitario * 100 / (kit.unitario > 0 ? kit.unitario : 1);
        decimal precoVendaProdutoPorcentagemTotal = precoVendaProdutoPorcentagem * unitarioKitPorcentagem / 100;
        decimal novoPreco = kit.unitario * (unitarioKitPorcentagem - precoVendaProdutoPorcentagemTotal) / 100;

        precoVenda = novoPreco;
    }

    /// <summary>
    /// Método RetornaProdutos
    /// </summary>
    /// <param name="filtro">Filtro.</param>   
    public List<OrcamentosProdutos> RetornaProdutos(string filtro, int codTabela, bool pesquisaProdutos, int unidade, int empresaConciliadora, string filtroProd = "", int paginacao = 0, bool buscaKit = false)
    {
        // Any failure is rethrown as a new Exception that carries only the message text.
        try
        {
            List<OrcamentosProdutos> produtos = new List<OrcamentosProdutos>();

            using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
            {
                dbConn.Open();

                // separaEstoque comes from the settings load, so on an instance built with the
                // parameterless constructor it is false and the negated argument is true.
                using (SqlCommand dbCommPesq = new SqlCommand(GeraSQLConsultaGeralSemEmpresaConciliada(pesquisaProdutos, filtro, unidade, empresaConciliadora, codTabela, buscaKit, false, 1, false, false, !separaEstoque), dbConn))
                {
                    dbCommPesq.Parameters.Add("@codUnidade", System.Data.SqlDbType.Int).Value = unidade;
                    dbCommPesq.Parameters.Add("@codTabela", System.Data.SqlDbType.Int).Value = codTabela;

                    // Only the paged search adds these parameters; the filter is trimmed and
                    // wrapped in SQL wildcards, so " caneta " becomes "%caneta%".
                    if (pesquisaProdutos)
                    {
                        dbCommPesq.Parameters.Add("@filtroProduto", System.Data.SqlDbType.NVarChar).Value = $"%{filtroProd.Trim()}%";
                        dbCommPesq.Parameters.Add("@paginacao", System.Data.SqlDbType.Int).Value = paginacao;
                    }

                    using (SqlDataReader dbReaderPesq = dbCommPesq.ExecuteReader())
                        while (dbReaderPesq.Read())
                        {
                            OrcamentosProdutos produto = new OrcamentosProdutos();
                            produto.codProduto = Convert.ToInt32(Funcoes.DbNull(dbReaderPesq, "CodProduto"));
                            produto.descricao = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "Descriçao"));
                            produto.codFabricante = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "codFabricante"));
                            produto.marca = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "Marca"));
                            produto.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(dbReaderPesq, "CobraLocado"));
                            // cobraLocado is always reset to false on load, while forcaCobraLocado
                            // takes the column value.
                            produto.cobraLocado = false;
                            produto.pontos = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "Pontos"));
                            produto.custo = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "CustoGerencial"));
                            produto.custoMedio = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "CustoMédio"));
                            produto.preco = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "PreçoVenda"));
                            produto.quantidade = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "Quantidade"));
                            produto.grupoOrcamento = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "GrupoOrçamento"));
                            produto.aplicacao = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "aplicaçao"));
                            produto.unidadeMedida = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "unidade"));
                            produto.itemGeral = Convert.ToBoolean(Funcoes.DbNull(dbReaderPesq, "ItemGeral"));
                            produto.kit = Convert.ToBoolean(Funcoes.DbNull(dbReaderPesq, "ProdutoKit"));
                            if (produto.kit)
                            {
                                // Recursive call on this same instance, so components follow the
                                // same hide rule and get their own table prices and stock. For
                                // product 12 the filter is "CodProdutoKit = 12", with buscaKit
                                // true and pesquisaProdutos false, so no filter or page parameters
                                // are added.
                                produto.produtosKit = RetornaProdutos($"CodProdutoKit = {produto.codProduto}", codTabela, false, unidade, empresaConciliadora, string.Empty, 0, true);
                            }

                            // The table price lookup runs only for a nonzero codTabela and before
                            // the copy below, so whatever preco holds afterwards becomes
                            // precoVenda, unitario and precoOriginal.
                            if (!codTabela.Equals(0))
                            {
                                produto.BuscaPrecoTabela(codTabela);
                            }

                            produto.precoVenda = produto.preco;
                            produto.unitario = produto.preco;
                            produto.precoOriginal = produto.preco;
                            produto.ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "ValorComodatoMensal"));
                            // The setting is fetched for every row; only when it returns 1 is
                            // ProdutoBloqueado read, otherwise produtoBloqueado stays false.
                            if (Funcoes.GetConfigBloquearProdutos(empresaConciliadora, unidade) == 1)
                                produto.produtoBloqueado = Convert.ToInt32(Funcoes.DbNull(dbReaderPesq, "ProdutoBloqueado")) == 1;

                            // Hiding happens after the kit and table-price lookups, so those run
                            // even for rows that are then skipped; the flag can only be true on an
                            // instance built with the (int, bool) constructor.
                            if (ocultarProdutoEstoqueZero && produto.quantidade <= 0) continue;

                            produtos.Add(produto);
                        }

                    if (produtos.Any())
                    {
                        // One stock query covers all kept products, with their ids joined as for
                        // example "12,40,7"; the rows are then matched back to each product by
                        // codProduto.
                        var estoqueProdutos = BuscaListaEstoqueProduto(string.Join(",", produtos.Select(produto => produto.codProduto).ToArray()), unidade, empresaConciliadora);

                        produtos.ForEach(produto =>
                        {
                            produto.estoquePorEmpresa = estoqueProdutos.Where(estoque => estoque.codProduto.Equals(produto.codProduto)).ToList();
                        });
                    }
                }
            }

            return produtos;
        }
        catch (Exception erro)
        {
            throw new Exception(erro.Message);
        }
    }

    /// <summary>
    /// Same mapping as RetornaProdutos but with an employee-aware query, kit components loaded by
    /// BuscarProdutosDoKit, the group code read per row and products in the employee's blocked
    /// groups removed.
    /// </summary>
    public List<OrcamentosProdutos> RetornaProdutosV2(int codFuncionario, string filtro, int codTabela, bool pesquisaProdutos, int unidade, int empresaConciliadora, string filtroProd = "", int paginacao = 0)
    {
        try
        {
            List<OrcamentosProdutos> produtos = new List<OrcamentosProdutos>();
            // Blocked groups are read first on their own connection, before the main query opens.
            List<int> gruposBloqueados = BuscarGruposProdutosBloqueados(codFuncionario);

            using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
            {
                dbConn.Open();

                using (SqlCommand dbCommPesq = new SqlCommand(GeraSQLConsultaGeral(codFuncionario, pesquisaProdutos, filtro, unidade, empresaConciliadora, codTabela, !separaEstoque), dbConn))
                {
                    dbCommPesq.Parameters.Add("@codUnidade", System.Data.SqlDbType.Int).Value = unidade;
                    dbCommPesq.Parameters.Add("@codTabela", System.Data.SqlDbType.Int).Value = codTabela;

                    if (pesquisaProdutos)
                    {
                        dbCommPesq.Parameters.Add("@filtroProduto", System.Data.SqlDbType.NVarChar).Value = $"%{filtroProd.Trim()}%";
                        dbCommPesq.Parameters.Add("@paginacao", System.Data.SqlDbType.Int).Value = paginacao;
                    }

                    using (SqlDataReader dbReaderPesq = dbCommPesq.ExecuteReader())
                        while (dbReaderPesq.Read())
                        {
                            OrcamentosProdutos produto = new OrcamentosProdutos();
                            produto.codProduto = Convert.ToInt32(Funcoes.DbNull(dbReaderPesq, "CodProduto"));
                            produto.descricao = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "Descriçao"));
                            produto.codFabricante = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "codFabricante"));
                            produto.marca = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "Marca"));
                            produto.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(dbReaderPesq, "CobraLocado"));
                            produto.cobraLocado = false;
                            produto.pontos = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "Pontos"));
                            produto.custo = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "CustoGerencial"));
                            produto.custoMedio = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "CustoMédio"));
                            produto.preco = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "PreçoVenda"));
                            produto.quantidade = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "Quantidade"));
                            produto.grupoOrcamento = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "GrupoOrçamento"));
                            produto.aplicacao = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "aplicaçao"));
                            produto.unidadeMedida = Convert.ToString(Funcoes.DbNull(dbReaderPesq, "unidade"));
                            produto.itemGeral = Convert.ToBoolean(Funcoes.DbNull(dbReaderPesq, "ItemGeral"));
                            produto.kit = Convert.ToBoolean(Funcoes.DbNull(dbReaderPesq, "ProdutoKit"));
                            if (produto.kit)
                            {
                                // Unlike RetornaProdutos there is no recursion here: components
                                // come back without table prices, stock or the hide rule.
                                produto.produtosKit = BuscarProdutosDoKit(produto.codProduto, unidade, empresaConciliadora);
                            }

                            if (!codTabela.Equals(0))
                            {
                                produto.BuscaPrecoTabela(codTabela);
                            }

                            produto.precoVenda = produto.preco;
                            produto.unitario = produto.preco;
                            produto.precoOriginal = produto.preco;
                            // GrupoProduto is what the blocked-group filter below compares
                            // against.
                            produto.GrupoProduto = Convert.ToInt32(Funcoes.DbNull(dbReaderPesq, "CodGrupo"));
                            produto.ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(dbReaderPesq, "ValorComodatoMensal"));
                            if (Funcoes.GetConfigBloquearProdutos(empresaConciliadora, unidade) == 1)
                                produto.produtoBloqueado = Convert.ToInt32(Funcoes.DbNull(dbReaderPesq, "ProdutoBloqueado")) == 1;

                            if (ocultarProdutoEstoqueZero && produto.quantidade <= 0) continue;

                            produtos.Add(produto);
                        }

                    if (produtos.Any())
                    {
                        var estoqueProdutos = BuscaListaEstoqueProduto(string.Join(",", produtos.Select(produto => produto.codProduto).ToArray()), unidade, empresaConciliadora);

                        produtos.ForEach(produto =>
                        {
                            produto.estoquePorEmpresa = estoqueProdutos.Where(estoque => estoque.codProduto.Equals(produto.codProduto)).ToList();
                        });

                        // Loops over a ToList copy so Remove does not change the list being
                        // enumerated. The loop variable holds a group id: with blocked groups [3,
                        // 7], every product in group 3 or 7 is removed. This happens after stock
                        // is attached, and only when some product was read.
                        foreach (int codProduto in gruposBloqueados)
                            foreach (OrcamentosProdutos item in produtos.ToList())
                                if (item.GrupoProduto == codProduto)
                                    produtos.Remove(item);
                    }
                }
            }

            return produtos;
        }
        catch (Exception erro)
        {
            throw new Exception(erro.Message);
        }
    }

    /// <summary>
    /// Works in two steps. It first reads the component ids of the kit, then loads those products
    /// through the general query wrapped as a derived table and filtered by a parameter list.
    /// </summary>
    private List<OrcamentosProdutos> BuscarProdutosDoKit(int codProdutoKit, int unidade, int empresaConciliadora)
    {
        List<OrcamentosProdutos> produtos = new List<OrcamentosProdutos>();
        try
        {
            List<int> produtosIDs = new List<int>();
            using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
            {
                dbConn.Open();


                using (SqlCommand dbComm = new SqlCommand("SELECT CodProdutoAgregado FROM ProdutosKits WHERE CodProdutoKit = @codProdutoKit", dbConn))
                {
                    dbComm.Parameters.Add("@codProdutoKit", System.Data.SqlDbType.Int).Value = codProdutoKit;

                    using (SqlDataReader dbReader = dbComm.ExecuteReader())
                        while (dbReader.Read())
                        {
                            produtosIDs.Add(Convert.ToInt32(dbReader["CodProdutoAgregado"]));
                        }
                }
                // A kit with no components returns the empty list at once; the using blocks still
                // close the connection.
                if (!produtosIDs.Any())
                {
                    return produtos;
                }

                // Built with employee 0, no search, an empty filter and table 0, so it matches the
                // parameters supplied below.
                string query = GeraSQLConsultaGeral(0, false, "", unidade, empresaConciliadora, 0, true);
                query = query.Trim();
                // The generated text can end with a dangling AND; cutting it leaves a complete
                // SELECT that can be wrapped as a subquery, and the check ignores case.
                if (query.EndsWith("AND", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Substring(0, query.Length - 3);
                }

                // One named parameter per component id, so ids 5 and 9 give
                // "@produtoId0,@produtoId1" and the ids travel as values rather than being spliced
                // into the SQL text.
                List<string> parametros = new List<string>();
                int contador = 0;
                foreach (int produtoId in produtosIDs)
                {
                    parametros.Add($"@produtoId{contador++}");
                }
                string produtosParametros = string.Join(",", parametros);

                using (SqlCommand dbComm = new SqlCommand($@"
                    SELECT * FROM (
                        {query}
                    ) AS ProdutosCompleto
                    WHERE CodProduto IN ({produtosParametros})", dbConn))
                {
                    // The counter is reset so the parameter names added here match the ones
                    // written into the query text.
                    contador = 0;
                    foreach (int produtoId in produtosIDs)
                    {
                        dbComm.Parameters.AddWithValue($"@produtoId{contador++}", produtoId);
                    }
                    dbComm.Parameters.Add("@codUnidade", System.Data.SqlDbType.Int).Value = unidade;
                    dbComm.Parameters.Add("@codTabela", System.Data.SqlDbType.Int).Value = 0;

                    using (SqlDataReader dbReader = dbComm.ExecuteReader())
                        while (dbReader.Read())
                        {
                            // All four price fields take PreçoVenda and quantidade is fixed at 1,
                            // so ValidarPrecoVendaKit on such a list sums the plain component
                            // prices.
                            var produtoKit = new OrcamentosProdutos
                            {
                                codProduto = Convert.ToInt32(Funcoes.DbNull(dbReader, "CodProduto")),
                                descricao = Convert.ToString(Funcoes.DbNull(dbReader, "Descriçao")),
                                codFabricante = Convert.ToString(Funcoes.DbNull(dbReader, "CodFabricante")),
                                marca = Convert.ToString(Funcoes.DbNull(dbReader, "Marca")),
                                pontos = Convert.ToDecimal(Funcoes.DbNull(dbReader, "Pontos")),
                                forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(dbReader, "CobraLocado")),
                                custo = Convert.ToDecimal(Funcoes.DbNull(dbReader, "CustoGerencial")),
                                custoMedio = Convert.ToDecimal(Funcoes.DbNull(dbReader, "CustoMédio")),
                                preco = Convert.ToDecimal(Funcoes.DbNull(dbReader, "PreçoVenda")),
                                precoVenda = Convert.ToDecimal(Funcoes.DbNull(dbReader, "PreçoVenda")),
                                unitario = Convert.ToDecimal(Funcoes.DbNull(dbReader, "PreçoVenda")),
                                precoOriginal = Convert.ToDecimal(Funcoes.DbNull(dbReader, "PreçoVenda")),
                                quantidade = 1
                            };

                            produtos.Add(produtoKit);
                        }
                }
            }

        }
        catch (Exception erro)
        {
            // The message is prefixed so the caller can tell the failure came from loading kit
            // components.
            throw new Exception("Erro ao carregar os Produtos do Kit: " + erro.Message);
        }
        return produtos;
    }

    /// <summary>
    /// Busca os grupos de produtos que foram bloqueados para o funcionário buscado.
    /// </summary>
    /// <param name="codVendedor">ID do vendedor.</param>
    /// <returns>Lista de inteiros contendo os IDs dos grupos bloqueados para aquele vendedor.</returns>
    private List<int> BuscarGruposProdutosBloqueados(int codVendedor)
    {
        // Raw strings from every matching row are gathered first and parsed only after the
        // connection is closed.
        List<string> ids_grupos = new List<string>();
        using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
        {
            dbConn.Open();
            // The command below is enlisted in this transaction, which SqlClient requires while a
            // transaction is pending on the connection; reads run at read-uncommitted isolation.
            SqlTransaction transacao = dbConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                using (SqlCommand dbComm = new SqlCommand(string.Empty, dbConn, transacao))
                {
                    dbComm.CommandText = "SELECT GruposProdBloqueados FROM Senhas WHERE Funcionário = @codFuncinario";
                    dbComm.Parameters.AddWithValue("@codFuncinario", codVendedor);
                    using (SqlDataReader reader = dbComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string ids_grupos_string = Convert.ToString(reader["GruposProdBloqueados"]);
                            // Null, empty or blank values are skipped, and each non-blank value is
                            // split on commas and appended, so several rows add up.
                            if (!string.IsNullOrWhiteSpace(ids_grupos_string))
                            {
                                ids_grupos.AddRange(ids_grupos_string.Split(','));
                            }
                        }
                    }
                    transacao.Commit();
                }
            }
            catch (Exception erro)
            {
                // Rolls back before rethrowing, and the new exception keeps the original as its
                // inner exception.
                transacao.Rollback();
                throw new Exception($"Erro ao buscar grupos bloqueados: {erro.Message}", erro);
            }
        }

        List<int> gruposBloqueados = new List<int>();
        // Entries that are not integers are dropped: "3, 7,x" gives [3, 7], since int.TryParse
        // accepts surrounding whitespace by default.
        foreach (string id_grupo in ids_grupos)
        {
            int idGrupoInt;
            if (int.TryParse(id_grupo, out idGrupoInt))
            {
                gruposBloqueados.Add(idGrupoInt);
            }
        }
        return gruposBloqueados;
    }

    /// <summary>
    /// produtos is a comma-separated id list placed directly inside the IN clause; both callers
    /// build it from codProduto values.
    /// </summary>
    private List<EstoqueProduto> BuscaListaEstoqueProduto(string produtos, int unidade, int conciliadora)
    {
        try
        {
            List<EstoqueProduto> lstEstoque = new List<EstoqueProduto>();

            using (SqlConnection dbConn = new SqlConnection(Funcoes.ConnString(false)))
            {
                dbConn.Open();

                using (SqlCommand dbComposicao = new SqlCommand())
                {
                    dbComposicao.Connection = dbConn;

                    // Sums stock per company, stock type and product, counting active stock types
                    // of the unit and those with Unidade 0. With separaEstoque set, each company
                    // counts only its own stock. Otherwise it counts stock of every company whose
                    // Conciliadora equals the parameter. The WHERE keeps only the company whose
                    // code equals that same parameter within the unit.
                    dbComposicao.CommandText = $@"SELECT
	                                        e.CodEmpresa,
	                                        e.Conciliadora,
	                                        e.Unidade,
	                                        te.CodEstoque,
	                                        te.TipoEstoque,
	                                        SUM(lp.Estoque) AS Quantidade,
                                            lp.CodProduto
                                        FROM Empresas e
                                        INNER JOIN TiposEstoque te ON ((te.Unidade = e.Unidade OR te.Unidade = 0) AND ISNULL(Inativo, 0) = 0)
                                        INNER JOIN LocalizaProdutos lp ON lp.TipoEstoque = te.CodEstoque AND lp.CodEmpresa IN (
                                            {(separaEstoque ? "e.CodEmpresa" : "SELECT CodEmpresa FROM Empresas WHERE Conciliadora = @Conciliadora")}) AND lp.CodProduto IN ( {produtos} )
                                    WHERE e.Unidade = @CodUnidade AND e.CodEmpresa = @Conciliadora
                                        GROUP BY e.CodEmpresa, e.Conciliadora, e.Unidade, te.CodEstoque, te.TipoEstoque, lp.CodProduto
                                        ORDER BY e.CodEmpresa, te.TipoEstoque";
                    dbComposicao.Parameters.Clear();
                    dbComposicao.Parameters.Add("@CodUnidade", System.Data.SqlDbType.Int).Value = unidade;
                    dbComposicao.Parameters.Add("@Conciliadora", System.Data.SqlDbType.Int).Value = conciliadora;

                    using (SqlDataReader dbReader = dbComposicao.ExecuteReader())
                    {
                        while (dbReader.Read())
                        {
                            // The struct is declared unassigned; all four fields are set before it
                            // is added, which the compiler requires before the value is used.
                            EstoqueProduto estoque;

                            estoque.codEmpresa = Convert.ToInt32(Funcoes.DbNull(dbReader, "CodEmpresa"));
                            // With separaEstoque on, the label joins code and name, so stock type
                            // 3 named "Loja" becomes "3 - Loja"; otherwise only the name is used.
                            estoque.tipoEstoque = separaEstoque
                                ? Convert.ToString(Funcoes.DbNull(dbReader, "CodEstoque")) + " - " + Convert.ToString(Funcoes.DbNull(dbReader, "TipoEstoque"))
                                : Convert.ToString(Funcoes.DbNull(dbReader, "TipoEstoque"));
                            estoque.quantidade = Convert.ToDouble(Funcoes.DbNull(dbReader, "Quantidade"));
                            estoque.codProduto = Convert.ToInt32(Funcoes.DbNull(dbReader, "CodProduto"));

                            lstEstoque.Add(estoque);
                        }
                    }
                }
            }

            return lstEstoque;

        }
        catch (Exception erro)
        {
            throw new Exception(erro.Message);
        }
    }

    /// <summary>
    /// One stock row for one product in one company and stock type; codProduto is internal and
    /// serves to match rows back to products in the listing methods.
    /// </summary>
    public struct EstoqueProduto
    {
        internal int codProduto;
        public int codEmpresa;
        public string tipoEstoque;
        public double quantidade;
    }
}
