/*
 * Rebuilds a product's per-company, per-stock-type rows in LocalizaProdutos from the movement
 * table. atualizaEstoqueMovimento first creates zeroed rows for every company and stock-type pair
 * still missing one, then recomputes balance, price and costs with one UPDATE joined to aggregated
 * movements. It can join a caller's connection and transaction or open and close its own. The
 * public fields hold movement data received from the app; the update method reads none of them and
 * works only from its codProduto argument.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models
{
    public class MovimentoEstoque
    {
        /*
         * Essa classe é usada para mapear o recebimento da
         * Movimentação do Estoque que esta sendo feita no 
         * aplicativo e que lança as 
         * informações no tele vendas
         */
        public string operacao;
        public int empresa;
        public string entSai;
        public int codProduto;
        public double produtoCusto;
        public double produtoCustoReposicao;
        public double produtoCustoGerencial;
        public double produtoCustoMedio;
        public double produtoPreco;
        public int planilha;
        public double saida;
        public double venda;
        public double valorDigitado;
        public double subTotal;
        public string obsMovAvulso;
        public DateTime dataMovimento;
        public int notaFiscal;
        public string serie;
        public int tipoEstoque;

        /*
        * Essa função atualiza a tabela correspondente a esta movimentação
        */

        public bool atualizaEstoqueMovimento(int codProduto, SqlConnection conn = null, SqlTransaction trans = null)
        {
            bool conexaoPropria = conn == null;
            try
            {
                if (conexaoPropria)
                {
                    conn = new SqlConnection(Funcoes.ConnString(false));
                    conn.Open();
                }
                using (SqlCommand comando = new SqlCommand("", conn, trans))
                {
                    // Cross product of TiposEstoque and Empresas, keeping pairs that have no
                    // LocalizaProdutos row for the product. Example: 2 companies and 3 stock types
                    // with 4 rows already present yield 2 missing pairs.
                    comando.CommandText = @"Select CodEstoque, CodEmpresa From TiposEstoque, Empresas
                    Where(Select Top 1 CodInterno From LocalizaProdutos Where CodProduto = @CodProduto  And CodEmpresa = Empresas.CodEmpresa And TipoEstoque = TiposEstoque.CodEstoque) Is Null";
                    comando.Parameters.Add("@CodProduto", SqlDbType.Int).Value = codProduto;
                    using (SqlDataReader reader = comando.ExecuteReader())
                    {
                        // One row per missing pair, with stock, limits, price and costs all 0
                        // until the UPDATE below fills them.
                        while (reader.Read())
                        {
                            using (SqlCommand comandoInsert = new SqlCommand())
                            {
                                comandoInsert.Connection = conn;
                                comandoInsert.CommandText = @"INSERT INTO LocalizaProdutos
                                                            (CodEmpresa, CodProduto, Estoque, Minimo, Maximo, TipoEstoque, Preço, Custo, CustoGerencial, CustoMédio, CustoReposição)
                                                        VALUES
                                                            (@CodEmpresa, @CodProduto, @Estoque, @Minimo, @Maximo, @TipoEstoque, @Preco, @Custo, @CustoGerencial, @CustoMedio, @CustoReposicao)";

                                comandoInsert.Connection = conn;
                                // The insert joins the caller's transaction, so the new rows
                                // commit or roll back with the rest of the caller's work.
                                comandoInsert.Transaction = trans;

                                comandoInsert.Parameters.Add("@CodEmpresa", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.DbNull(reader, "CodEmpresa"));
                                comandoInsert.Parameters.Add("@CodProduto", SqlDbType.Int).Value = codProduto;
                                comandoInsert.Parameters.Add("@Estoque", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@Minimo", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@Maximo", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@TipoEstoque", SqlDbType.Int).Value = Convert.ToInt32(Funcoes.DbNull(reader, "CodEstoque"));
                                comandoInsert.Parameters.Add("@Preco", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@Custo", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@CustoGerencial", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@CustoMedio", SqlDbType.Int).Value = 0;
                                comandoInsert.Parameters.Add("@CustoReposicao", SqlDbType.Int).Value = 0;

                                comandoInsert.ExecuteNonQuery();
                            }
                        }
                        // Closing the reader frees the connection for the UPDATE that follows.
                        reader.Close();

                        using (SqlCommand comandoUpdate = new SqlCommand("", conn, trans))
                        {
                            // For each company and stock type with movements of the product whose
                            // EntSai starts with 'X', the balance is Round(Sum(Entrada - Saída),
                            // 4); e.g. entries 10 and 0 with exits 3 and 2 give 5. Estoque takes
                            // that balance only when the product is neither cancelled nor a kit,
                            // otherwise 0. Price and costs come from the row of the company's
                            // Conciliadora with TipoEstoque 1, NULL becoming 0. Rows without
                            // matching movements drop out of the inner join and keep their values,
                            // so rows created above stay at zero.
                            comandoUpdate.CommandText = @"Update LocalizaProdutos 
                                            Set Estoque=Case DadosUp.Cancelado When 0 Then Case DadosUp.ProdutoKit When 0 Then DadosUp.SaldoEmpresa Else 0 End Else 0 End, 
                                            Preço=Isnull(DadosUp.Preço,0), Custo=Isnull(DadosUp.Custo,0), CustoGerencial=Isnull(DadosUp.CustoGerencial,0), CustoMédio=Isnull(DadosUp.CustoMédio,0), CustoReposição=Isnull(DadosUp.CustoReposição,0)
                                                From LocalizaProdutos 
                                                Inner Join (Select Empresas.CodEmpresa, TiposEstoque.CodEstoque, Round(Sum(Entrada-Saída),4) As SaldoEmpresa, Mov.CodProduto, Isnull(Produtos.Cancelado,0) As Cancelado, Isnull(Produtos.ProdutoKit,0) As ProdutoKit,
                                                                LocConcilia.Minimo, LocConcilia.Maximo, LocConcilia.Classe, LocConcilia.Localiza1, LocConcilia.Localiza2, LocConcilia.Localiza3, 
                                                                LocConcilia.Preço , LocConcilia.Custo, LocConcilia.CustoGerencial, LocConcilia.CustoMédio, LocConcilia.CustoReposição
                                                             From EstoqueMovimento Mov 
                                                                   Right Join Empresas On Mov.Empresa=Empresas.CodEmpresa
                                                                   Right Join TiposEstoque On Mov.TipoEstoque=TiposEstoque.CodEstoque
                                                                   Left Join LocalizaProdutos LocConcilia On LocConcilia.CodProduto=Mov.CodProduto And LocConcilia.CodEmpresa=Empresas.Conciliadora And LocConcilia.TipoEstoque=1
                                                                   Left Join Produtos On Produtos.CodProduto=Mov.CodProduto 
                                                             Where Left(EntSai,1)='X' And Mov.CodProduto=@codProduto 
                                                             Group By Empresas.CodEmpresa, TiposEstoque.CodEstoque, Mov.CodProduto, LocConcilia.Minimo, LocConcilia.Maximo, LocConcilia.Classe,
                                                             LocConcilia.Localiza1, LocConcilia.Localiza2, LocConcilia.Localiza3, LocConcilia.Preço, LocConcilia.Custo, LocConcilia.CustoGerencial,
                                                             LocConcilia.CustoMédio, LocConcilia.CustoReposição, Produtos.Cancelado, Produtos.ProdutoKit)
                                                             DadosUp On LocalizaProdutos.CodProduto=DadosUp.CodProduto And LocalizaProdutos.CodEmpresa=DadosUp.CodEmpresa And LocalizaProdutos.TipoEstoque=DadosUp.CodEstoque";

                            comandoUpdate.Parameters.Add("@CodProduto", SqlDbType.Int).Value = codProduto;

                            comandoUpdate.ExecuteNonQuery();
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                LogHandler.WriteAlertLog(string.Format("Erro ao atualizar EstoqueMovimento({0})", e.Message), "atualizaEstoqueMovimento");
                throw new Exception(e.Message + " - " + e.Source);
            }
            finally
            {
                if (conexaoPropria && conn != null)
                    conn.Dispose();
            }
        }
    }

}
