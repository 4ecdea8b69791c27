using WebApiServiceMobile.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Data.SqlClient;
using System.Data;

namespace WebApiServiceMobile.Models.V2
{
    public partial class Orcamento
    {
        
        #region Modelos

        //Modelos
        private decimal CalculaDescontoProdutoUnitario(OrcamentosProdutos produto)
        {
            // Discount per unit is how far the unit price sits above the sale price, never
            // negative. Example: unitario 120 and precoVenda 100 give 20, while unitario 90 gives
            // 0.
            decimal val = produto.unitario - produto.precoVenda;

            if (val < 0)
            {
                val = 0;
            }

            return val;
        }

        public List<PreModelo> RetornaListaPreModelos(int codUnidade)
        {
            try
            {
                List<PreModelo> preModelos = new List<PreModelo>();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();

                    using (SqlCommand command = new SqlCommand())
                    {
                        // The CTE counts kit products per template. The LEFT JOIN with ISNULL
                        // gives 0 to templates without kits, so every template of the unit is
                        // still listed.
                        command.CommandText = @"WITH contemKit AS (SELECT COUNT(PréOrçamentoProdutos.CodInterno) AS QuantidadeKit, PréOrçamentoProdutos.CodPréOrçamento FROM PréOrçamentoProdutos
					                                            INNER JOIN Produtos ON PréOrçamentoProdutos.CodProduto=Produtos.CodProduto
					                                            WHERE Produtos.ProdutoKit = 1
							                                    GROUP BY PréOrçamentoProdutos.CodPréOrçamento)
                                            SELECT *, ISNULL(contemKit.QuantidadeKit, 0) AS QuantidadeKit FROM PréOrçamento 
                                            LEFT JOIN contemKit ON contemKit.CodPréOrçamento = PréOrçamento .CodInterno
                                            WHERE Unidade = @codUnidade ORDER BY Descrição";
                        command.Parameters.Add("@codUnidade", SqlDbType.Int).Value = codUnidade;
                        command.Connection = connection;

                        // A blank choice with code 0 is always listed first, ahead of the unit's
                        // templates.
                        PreModelo preModelo = new PreModelo();
                        preModelo.codModelo = 0;
                        preModelo.descreve = "EM BRANCO";
                        preModelos.Add(preModelo);

                        // Read once per call. When the unit does not decompose kits, no template
                        // is flagged as containing a kit, whatever its products.
                        bool validaOrcamentosComKits = Convert.ToBoolean(Funcoes.Pesquisa("DecompoeKitOrçamento", "Unidades", "CodUnidade=" + codUnidade));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                preModelo = new PreModelo();

                                preModelo.codModelo = Convert.ToInt32(reader["CodInterno"]);
                                // Descriptions are trimmed and upper-cased to match the blank
                                // entry's style.
                                preModelo.descreve = reader["Descrição"].ToString().Trim().ToUpper();                               
                                preModelo.produtos = new List<OrcamentosProdutos>();
                                preModelo.servicos = new List<OrcamentoServicos>();
                                preModelo.servicosAdicionais = new List<ServicosAdicionais>();
                                preModelo.contemKit = validaOrcamentosComKits ? Convert.ToInt32(Funcoes.DbNull(reader, "QuantidadeKit")) > 0 : false;

                                preModelos.Add(preModelo);
                            }
                        }
                    }
                }

                return preModelos;
            }
            catch (Exception e)
            {
                //Registrar Log de erro
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Logged, then rethrown as a plain Exception whose message is the original message
                // and source joined by "-".
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Fills this quote from template codModelo. Products come first, then services, then extra
        /// services. The order matters because points-based services read the products already
        /// loaded. Items are added to the existing lists rather than replacing them.
        /// </summary>
        public void PreModelos(int codModelo, int codUnidade, int empresa, int codTabela, bool decomporkit)
        {
            try
            {
                // Appended, not replaced, so notes already on the quote are kept ahead of the
                // template's notes.
                observacoes += Convert.ToString(Funcoes.Pesquisa("Observações", "PréOrçamento", "CodInterno=" + codModelo));

                using (var connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();

                    #region Produtos

                    // Any nonzero Descreve for entity 175 keeps the cost column at "Custo".
                    // Otherwise entity 254 picks the column.
                    var consideraApenasVltrmNMovelPreOrcamento = Convert.ToInt32(Funcoes.Pesquisa("Descreve", "DadosEntidades", $"CodEntidade=175 And Unidade={codUnidade}")) == 0 ? false : true;
                    string campoCusto = "Custo";

                    if (!consideraApenasVltrmNMovelPreOrcamento)
                    { 
                        // Codes 0 to 3 map to fixed cost columns, and any other code falls back to
                        // "Custo". campoCusto only ever holds one of these literals. That matters
                        // because it is formatted into the SQL as a column name, where a parameter
                        // cannot be used.
                        switch (Convert.ToInt32(Funcoes.Pesquisa("Codigo", "DadosEntidades", $"CodEntidade=254 And Unidade={codUnidade}")))
                        {
                            case 0:
                                campoCusto = "CustoGerencial";
                                break;

                            case 1:
                                campoCusto = "Custo";
                                break;

                            case 2:
                                campoCusto = "CustoReposição";
                                break;

                            case 3:
                                campoCusto = "CustoMédio";
                                break;

                            default:
                                campoCusto = "Custo";
                                break;
                        }

                    }

                    using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                    {
                        conn.Open();

                        using (SqlCommand cmd = new SqlCommand())
                        {
                            // Price rule, shown for a base price of 50 and an index of 10. Type
                            // 'P' gives 50 × 110 / 100 = 55. No table entry gives 50. Any other
                            // type adds, giving 60. Products without a nonzero price in stock type
                            // 1 at the reconciling company are dropped by the inner join. So are
                            // cancelled rows.
                            cmd.CommandText = string.Format(@"SELECT Produtos.CodProduto,
                                                                Produtos.ValorComodatoMensal,
                                                                Produtos.CobraLocado,
                                                                Produtos.CodMarca,
                                                                Produtos.Descriçao,
                                                                Produtos.Pontos,
                                                                CASE ISNULL(PréOrçamentoProdutos.GrupoOrçamento, '')
                                                                    WHEN '' THEN Produtos.GrupoOrçamento
                                                                    ELSE PréOrçamentoProdutos.GrupoOrçamento
                                                                END AS GrupoOrçamento,
                                                                PréOrçamentoProdutos.GrupoOrçamento,
		                                                        ISNULL(PréOrçamentoProdutos.Quantidade, 0) AS Quantidade, 
                                                                CASE ISNULL(tp.TipoIndice, '')
			                                                        WHEN 'P' THEN lp.Preço * ((100 + ISNULL(tp.ValorIndice, 0)) /100) 
			                                                        WHEN '' THEN lp.Preço
			                                                        ELSE lp.Preço + ISNULL(tp.ValorIndice, 0)
		                                                        END AS PreçoVenda,	                                                       
                                                                lp.{0} AS CustoGerencialLocaliza,
		                                                        lp.CustoMédio,
		                                                        Produtos.ProdutoKit
                                                        FROM PréOrçamentoProdutos
                                                        INNER JOIN Produtos ON PréOrçamentoProdutos.CodProduto=Produtos.CodProduto
                                                        INNER JOIN LocalizaProdutos lp ON lp.CodProduto = PréOrçamentoProdutos.CodProduto AND lp.TipoEstoque = 1 AND lp.CodEmpresa = @codEmpresaConciliadora AND lp.Preço <> 0
                                                        LEFT JOIN ProdutosTabelasItens tp ON tp.CodProduto = PréOrçamentoProdutos.CodProduto AND tp.CodTabela = @codTabela AND tp.TipoItem = 'P'
                                                        WHERE CodPréOrçamento = @codModelo AND ISNULL(Cancelado,0) = 0
                                                        ORDER BY PréOrçamentoProdutos.CodInterno",campoCusto);
                            cmd.Connection = conn;
                            cmd.Parameters.Add("@codModelo", SqlDbType.Int).Value = codModelo;
                            cmd.Parameters.Add("@codTabela", SqlDbType.Int).Value = codTabela;
                            // Prices and costs are read for the reconciling company returned for
                            // the given company, not for the company passed in directly.
                            cmd.Parameters.Add("@codEmpresaConciliadora", SqlDbType.Int).Value = Funcoes.retornaEmpresaConcilidora(empresa);

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    OrcamentosProdutos prod = new OrcamentosProdutos();
                                    prod.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto"));
                                    prod.ValorComodatoMensal = Convert.ToDecimal(Funcoes.DbNull(reader, "ValorComodatoMensal"));
                                    prod.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    // The template quantity is kept twice. quantidade may be
                                    // changed later, while quantidadeSugerida holds what the
                                    // template suggested.
                                    prod.quantidadeSugerida = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    prod.precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoVenda"));
                                    prod.precoOriginal = prod.precoVenda;
                                    prod.custoMedio = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoMédio"));
                                    prod.custo = Convert.ToDecimal(Funcoes.DbNull(reader, "CustoGerencialLocaliza"));
                                    // Non-kit products start with no unit price here. Only the kit
                                    // branch below sets it.
                                    prod.unitario = 0;
                                    prod.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado"));

                                    // In rental modalities 'L' or 'R' the product is billed only
                                    // when its CobraLocado flag forces it. Every other modality
                                    // always bills it.
                                    if ((this.modalidade.Equals('L') || this.modalidade.Equals('R')) && !prod.forcaCobraLocado)
                                    {
                                        prod.cobraLocado = false;
                                    }
                                    else { prod.cobraLocado = true; }


                                    prod.marca = Convert.ToString(Funcoes.Pesquisa("RTrim(Descreve)", "DadosEntidades", "CodInterno=" + Convert.ToInt32(Funcoes.DbNull(reader, "CodMarca"))));
                                    prod.descricao = Convert.ToString(Funcoes.DbNull(reader, "Descriçao"));
                                    prod.pontos = Convert.ToDecimal(Funcoes.DbNull(reader, "Pontos"));
                                    prod.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));
                                    prod.kit = Convert.ToBoolean(Funcoes.DbNull(reader, "ProdutoKit"));

                                   // A kit with decomposition requested is never added itself;
                                   // only its parts go into produtos. Its unitario is first set to
                                   // the kit's sale price so the parts can be priced against it.
                                   if (prod.kit && decomporkit)
                                    {
                                        prod.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "PreçoVenda"));
                                        List<OrcamentosProdutos> produtosComKit = new OrcamentosProdutos(codUnidade).RetornaProdutos(
                                            $" pk.CodProdutoKit = {prod.codProduto}", codTabela, false, 
                                            codUnidade, Funcoes.retornaEmpresaConcilidora(empresa), String.Empty, 
                                            0, true);
                                        prod.ValidarPrecoVendaKit(produtosComKit);
                                        produtosComKit.ForEach((produto) =>
                                        {
                                            // Each part is checked against the kit's price and
                                            // takes the kit's budget group. This lets the parts
                                            // stay grouped together.
                                            produto.ValidaPrecoProdutoKit(prod);
                                            produto.grupoOrcamento = prod.grupoOrcamento;
                                        });
                                        // This is read after the price checks, so it keeps
                                        // whatever unitario holds once they have run.
                                        prod.precoReal = prod.unitario;                                       
                                        this.produtos.AddRange(produtosComKit);
                                    }
                                    else
                                    {
                                        this.produtos.Add(prod);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Servicos

                    using (var conn = new SqlConnection(Funcoes.ConnString()))
                    {
                        conn.Open();

                        using (var cmd = new SqlCommand())
                        {
                            // Services use the same index rule as products, with TipoItem 'S'.
                            // Inactive services are left out, and template order is kept through
                            // CodInterno.
                            cmd.CommandText = @"SELECT
                                                            s.CodServiço,
	                                                        s.Custo,
	                                                        s.Descrição,
	                                                        s.CobraLocado,
	                                                        s.SomaPontos,
                                                            CASE ISNULL(pos.GrupoOrçamento, '')
                                                                WHEN '' THEN s.GrupoOrçamento
                                                                ELSE pos.GrupoOrçamento
                                                            END AS GrupoOrçamento,
                                                            ISNULL(pos.Quantidade, 0) AS Quantidade,
                                                            CASE ISNULL(tp.TipoIndice, '')
		                                                            WHEN 'P' THEN s.Unitário * ((100 + ISNULL(tp.ValorIndice, 0)) /100) 
		                                                            WHEN '' THEN s.Unitário
		                                                            ELSE s.Unitário + ISNULL(tp.ValorIndice, 0)
	                                                            END AS Unitário
                                                        FROM PréOrçamentoServiços pos
                                                            INNER JOIN Serviços s ON pos.CodServiço = s.CodServiço
                                                        	LEFT JOIN ProdutosTabelasItens tp ON tp.CodProduto = pos.CodServiço AND tp.CodTabela = @codTabela AND tp.TipoItem = 'S'

                                                            WHERE pos.CodPréOrçamento = @codPreOrcamento AND ISNULL(s.Inativo, 0) = 0 
                                                        ORDER BY pos.CodInterno";

                            cmd.Connection = conn;

                            cmd.Parameters.Add("@codPreOrcamento", SqlDbType.Int).Value = codModelo;
                            cmd.Parameters.Add("@codTabela", SqlDbType.Int).Value = codTabela;
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    OrcamentoServicos prodServ = new OrcamentoServicos();
                                    prodServ.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodServiço"));
                                    prodServ.custo = Convert.ToDecimal(Funcoes.DbNull(reader, "Custo"));
                                    prodServ.precoVenda = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                    prodServ.unitario = Convert.ToDecimal(Funcoes.DbNull(reader, "Unitário"));
                                    prodServ.descricao = (Funcoes.DbNull(reader, "Descrição")).ToString();
                                    prodServ.forcaCobraLocado = Convert.ToBoolean(Funcoes.DbNull(reader, "CobraLocado"));

                                    // Same billing rule as products: 'L' or 'R' without a forced
                                    // CobraLocado means the service is not billed.
                                    if ((this.modalidade.Equals('L') || this.modalidade.Equals('R')) && !prodServ.forcaCobraLocado)
                                    {
                                        prodServ.cobraLocado = false;
                                    }
                                    else { prodServ.cobraLocado = true; }

                                    prodServ.somaPontos = Convert.ToBoolean(Funcoes.DbNull(reader, "SomaPontos"));
                                    if (prodServ.somaPontos)
                                    {
                                        // A points-based service takes as its quantity the sum of
                                        // pontos × quantidade over everything already in
                                        // this.produtos. This is why products are loaded first.
                                        // With decomposed kits the sum runs over the kit parts,
                                        // not the kit. Example: two items with 3 points × 2 and
                                        // 1.5 points × 4 give 12.
                                        prodServ.quantidade = produtos.Sum(x => x.pontos * x.quantidade);
                                    }
                                    else
                                    {
                                        prodServ.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    }
                                    prodServ.grupoOrcamento = Convert.ToString(Funcoes.DbNull(reader, "GrupoOrçamento"));

                                    servicos.Add(prodServ);
                                }
                            }
                        }
                    }

                    #endregion

                    #region Serviços Adicionais

                    using (var conn = new SqlConnection(Funcoes.ConnString()))
                    {
                        conn.Open();

                        using (var cmd = new SqlCommand())
                        {
                            cmd.CommandText = "SELECT ServiçosAdicionais.*, Isnull(PréOrçamentoServiçosAdicionais.Quantidade,0) As Quantidade FROM PréOrçamentoServiçosAdicionais Inner Join ServiçosAdicionais On PréOrçamentoServiçosAdicionais.CodServiçoAdicional=ServiçosAdicionais.CodInterno WHERE CodPréOrçamento=" + codModelo + " Order By PréOrçamentoServiçosAdicionais.CodInterno";
                            cmd.Connection = conn;

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    ServicosAdicionais servico = new ServicosAdicionais();
                                    servico.codServico = Convert.ToInt32(Funcoes.DbNull(reader, "CodInterno"));
                                    servico.quantidade = Convert.ToDecimal(Funcoes.DbNull(reader, "Quantidade"));
                                    // Extra services start with no discount, no note and the
                                    // manutencao flag set.
                                    servico.descontoTotal = 0;
                                    servico.manutencao = true;
                                    servico.observacao = "";
                                    // Value is the unit's minimum for the extra service times its
                                    // quantity. Example: a minimum of 15 with quantity 3 gives 45.
                                    servico.valor = Convert.ToDecimal(Funcoes.Pesquisa("ValorMínimo", "ServiçosAdicionaisMínimo", "CodServiço=" + servico.codServico + " And Unidade=" + codUnidade)) * servico.quantidade;
                                    servico.descreve = (Funcoes.DbNull(reader, "Descrição")).ToString();
                                    servicosAdicionais.Add(servico);
                                }
                            }
                        }
                    }

                    #endregion
                }

            }
            catch (Exception e)
            {
                //Registrar Log de erro
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Same as the template list: logged, then rethrown as a plain Exception carrying
                // message and source.
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        #endregion
    }
}
