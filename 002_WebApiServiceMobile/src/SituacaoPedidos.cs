/*
 * Serves order-tracking data from the database given by Funcoes.ConnString(false): open orders
 * with their items, and a ranking of suppliers by order count. listaPedidosPendentes reads the
 * open orders, colours each one by comparing its expected arrival with today, and fills its items
 * by calling listaProdutosPedido once per order. The two methods that take conciliadoras turn that
 * list into an SQL IN list through Funcoes.retornaConciliadas. No method catches exceptions, so
 * database errors reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService()]
public class SituacaoPedidos {
    #region Estruturas
    /// <summary>
    /// One ranking row: "code - name" text, the number of orders in the period and how many of them
    /// were on time.
    /// </summary>
    public struct FornecedorRanking {
        public string fornecedor;
        public long pedidos;
        public long emDia;
    }

    /// <summary>
    /// An open order together with its items; icone is set to "Red", "Yellow" or "Green".
    /// </summary>
    public struct PedidoPendente {
        public long codPedido;
        public long pedido;
        public long fornecedor;
        public string nomeFornecedor;
        public DateTime chegada;
        public DateTime emissao;
        public double vlrPedido;
        public string icone;
        public List<SituacaoPedidos.PedidoProdutos> produtos;
    }

    public struct PedidoProdutos {
        public long codPedido;
        public long codProduto;
        public string descProduto;
        public double quantPedida;
        public double vlrUnitario;
        public double totProduto;
        public double quantRecebida;
    }

    #endregion

    /// <summary>
    /// Returns orders of the given companies whose Baixado is 0 or NULL, earliest Chegada first.
    /// </summary>
    public List<PedidoPendente> listaPedidosPendentes(List<ASObject> conciliadoras) {
        string conciliadora = Funcoes.retornaConciliadas(conciliadoras);

        List<SituacaoPedidos.PedidoPendente> lstPedidos = new List<SituacaoPedidos.PedidoPendente>();

        using (SqlConnection objConn = new SqlConnection(Funcoes.ConnString(false))) {

            objConn.Open();
            using (SqlCommand objCommand = new SqlCommand()) {
                // ValorPedido sums quantity times unit price over the order's items and falls back
                // to 0 when there are none. conciliadora is pasted straight after In, so it must
                // already be a bracketed SQL list.
                objCommand.CommandText = @"Select Pedidos.CodPedido, Pedidos.Pedido, Pedidos.Fornecedor, Clientes.Nome, Pedidos.Chegada, Pedidos.Movimento, Isnull((Select Sum(Quantidade*ValorUnitário) From DadosPedidos Where Pedidos.CodPedido=DadosPedidos.CodPedido),0) As ValorPedido From Pedidos Inner Join Clientes On Pedidos.Fornecedor=Clientes.CodCliente Where Pedidos.Empresa In " + conciliadora + @" And Isnull(Pedidos.Baixado,0)=0 Order By Chegada";

                objCommand.Connection = objConn;
                using (SqlDataReader objReader = objCommand.ExecuteReader()) {
                    while (objReader.Read()) {
                        SituacaoPedidos.PedidoPendente pedido = new SituacaoPedidos.PedidoPendente { };
                        // These values pass through Convert.ToInt32 before widening to long, so a
                        // code above Int32.MaxValue throws OverflowException.
                        pedido.codPedido = Convert.ToInt32(Funcoes.DbNull(objReader, "CodPedido"));
                        pedido.pedido = Convert.ToInt32(Funcoes.DbNull(objReader, "Pedido"));
                        pedido.fornecedor = Convert.ToInt32(Funcoes.DbNull(objReader, "Fornecedor"));
                        pedido.nomeFornecedor = Convert.ToString(Funcoes.DbNull(objReader, "Nome")).ToUpper();
                        pedido.emissao = Convert.ToDateTime(Funcoes.DbNull(objReader, "Movimento"));
                        pedido.chegada = Convert.ToDateTime(Funcoes.DbNull(objReader, "Chegada"));
                        pedido.vlrPedido = Convert.ToDouble(Funcoes.DbNull(objReader, "ValorPedido"));

                        // DateTime.Today has no time part, so Yellow needs a Chegada of exactly
                        // midnight today. A Chegada of today at 14:00 is later than Today and gets
                        // Green.
                        if (pedido.chegada < DateTime.Today) pedido.icone = "Red";
                        else if (pedido.chegada == DateTime.Today) pedido.icone = "Yellow";
                        else pedido.icone = "Green";

                        // Runs one more query per order, on its own connection, while this reader
                        // is still open.
                        pedido.produtos = listaProdutosPedido(pedido.codPedido);

                        lstPedidos.Add(pedido);
                    }
                }
            }
        }
        return lstPedidos;
    }

    /// <summary>
    /// Returns the items of one order, sorted by product description.
    /// </summary>
    public List<SituacaoPedidos.PedidoProdutos> listaProdutosPedido(long codPedido) {
        List<SituacaoPedidos.PedidoProdutos> lstProdutos = new List<SituacaoPedidos.PedidoProdutos>();
        using (SqlConnection objConn = new SqlConnection(Funcoes.ConnString(false))) {

            objConn.Open();
            using (SqlCommand objCommand = new SqlCommand()) {
                objCommand.CommandText = @"Select DadosPedidos.*, Descriçao From DadosPedidos Inner Join Produtos On DadosPedidos.CodProduto=Produtos.CodProduto Where CodPedido=" + codPedido + " Order By Descriçao";

                objCommand.Connection = objConn;
                using (SqlDataReader objReader = objCommand.ExecuteReader()) {
                    while (objReader.Read()) {
                        SituacaoPedidos.PedidoProdutos produto = new SituacaoPedidos.PedidoProdutos { };
                        produto.codPedido = Convert.ToInt32(Funcoes.DbNull(objReader, "CodPedido"));
                        produto.codProduto = Convert.ToInt32(Funcoes.DbNull(objReader, "CodProduto"));
                        produto.descProduto = Convert.ToString(Funcoes.DbNull(objReader, "Descriçao"));
                        produto.quantPedida = Convert.ToDouble(Funcoes.DbNull(objReader, "Quantidade"));
                        produto.vlrUnitario = Convert.ToDouble(Funcoes.DbNull(objReader, "ValorUnitário"));
                        // Computed here from the two values just read, using the same formula as
                        // the ValorPedido subquery.
                        produto.totProduto = produto.quantPedida * produto.vlrUnitario;
                        produto.quantRecebida = Convert.ToDouble(Funcoes.DbNull(objReader, "QuantidadeRecebida"));

                        lstProdutos.Add(produto);
                    }
                }
            }
        }
        return lstProdutos;
    }

    /// <summary>
    /// Ranks at most ten suppliers by the number of orders issued in the last dias days, breaking
    /// ties by name.
    /// </summary>
    public List<SituacaoPedidos.FornecedorRanking> listaRankingFornecedores(List<ASObject> conciliadoras, long dias) {
        string conciliadora = Funcoes.retornaConciliadas(conciliadoras);

        System.DateTime mesAnt = default(System.DateTime);
        mesAnt = System.DateTime.Now.AddDays(-dias);
        // The start date goes into the SQL as MM/dd/yyyy text with no time, so the whole start day
        // is included.
        string dtInicio = string.Format("{0:MM/dd/yyyy}", mesAnt);

        List<SituacaoPedidos.FornecedorRanking> lstFornecedores = new List<SituacaoPedidos.FornecedorRanking>();
        using (SqlConnection objConn = new SqlConnection(Funcoes.ConnString(false))) {

            objConn.Open();
            using (SqlCommand objCommand = new SqlCommand()) {

                // EmDia counts orders settled on or before Chegada. An unsettled order uses
                // GetDate() instead, so it counts while Chegada is still ahead and stops counting
                // once that moment passes.
                objCommand.CommandText = @"Select Top 10 Fornecedor, (Select Nome From Clientes Where CodCliente=Pedidos.Fornecedor) As NomeFornecedor, Count(CodPedido) As Pedidos, Sum(Case When Isnull(BaixadoEm, GetDate())<=Chegada Then 1 Else 0 End) As EmDia From Pedidos Where Pedidos.Empresa In " + conciliadora + " And Movimento>='" + dtInicio + "' Group By Fornecedor Order By Pedidos Desc, NomeFornecedor";

                objCommand.Connection = objConn;
                using (SqlDataReader objReader = objCommand.ExecuteReader()) {
                    while (objReader.Read()) {
                        SituacaoPedidos.FornecedorRanking ranking = new SituacaoPedidos.FornecedorRanking { };
                        // Code 15 and name ALFA give "15 - ALFA".
                        ranking.fornecedor = Convert.ToInt32(Funcoes.DbNull(objReader, "Fornecedor")) + " - " + Convert.ToString(Funcoes.DbNull(objReader, "NomeFornecedor"));
                        ranking.pedidos = Convert.ToInt32(Funcoes.DbNull(objReader, "Pedidos"));
                        ranking.emDia = Convert.ToInt32(Funcoes.DbNull(objReader, "EmDia"));

                        lstFornecedores.Add(ranking);
                    }
                }
            }
        }
        return lstFornecedores;
    }
}
