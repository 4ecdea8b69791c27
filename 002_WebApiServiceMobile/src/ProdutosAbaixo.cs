/*
 * Finds stock products that have fallen below their minimum level for the companies and units a
 * caller selected, and counts products per stock band for a chart. Both methods take the same list
 * of company objects. Funcoes.retornaConciliadas turns it into the company filter, and a loop
 * builds a comma-separated list of unit codes from the companies marked selected. Both strings are
 * placed directly into the SQL text. listaProdutosAbaixo returns one row per below-minimum product
 * with reservation and order totals and a colour flag. retornaIndicadoresMinimoEstoque runs three
 * grouped queries on one connection and returns only how many products fall in each band.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using FluorineFx;

[RemotingService]
public class ProdutosAbaixo
{
    /// <summary>
    /// One result row for the caller: most fields come straight from the query, while saldoVirtual
    /// and icone are computed in listaProdutosAbaixo.
    /// </summary>
    public struct ProdutoAbaixo
    {
        public long codProduto;
        public string produto;
        public double minimo;
        public double estoque;
        public double reservadoVenda;
        public double reservadoLocado;
        public double pedido;
        public double requisicoes;
        public double saldoVirtual;
        public string icone;
    };

    public List<ProdutoAbaixo> listaProdutosAbaixo(List<ASObject> conciliadoras)
    {
        List<ProdutoAbaixo> produtosMinimo;

        String Conciliadas = Funcoes.retornaConciliadas(conciliadoras);

        // The list starts with "0" so the IN clause stays well-formed even when no company is
        // selected, and each selected company then appends ", unit". For example, two selected
        // companies in units 4 and 7 give "0, 4, 7".
        string unidade = "0";
        foreach (ASObject empresa in conciliadoras)
        {

            // Each ASObject is read as a dictionary with client-supplied keys "selected" and
            // "codEmpresa"; if either key is missing, the indexer throws KeyNotFoundException.
            if (Convert.ToBoolean(((Dictionary<string, object>)empresa)["selected"]))
            {
                // The value Funcoes.Pesquisa returns for this company's code is converted through
                // Int32, so it must be numeric.
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt32(((Dictionary<string, object>)empresa)["codEmpresa"]), false));
                if (unidade.Equals(string.Empty))
                {
                    unidade = codUnidade.ToString();
                }
                else
                {
                    unidade = unidade + ", " + codUnidade;
                }
            }

        }

        produtosMinimo = new List<ProdutoAbaixo>();

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand comm = new SqlCommand())
            {
                // Groups each product's LocalizaProdutos rows. HAVING keeps only products whose
                // summed stock is below their smallest minimum. The subqueries add open
                // quantities: sales reservations are service-order lines with CobraCliente set,
                // rental reservations are lines without it, and neither includes lines with Motivo
                // 'Direta'. Pedido is the quantity not yet received on orders with Baixado set,
                // and Requisições is filtered only by product and a missing import date, not by
                // company.
                comm.CommandText =
                @"Select Produtos.CodProduto, Descriçao, 
                    Min(LocalizaProdutos.Minimo) As Mínimo, 
                    Sum(LocalizaProdutos.Estoque) As Estoque, 
                    Isnull((
                        Select 
                            Sum(Quantidade-Entregue) 
                            From OSProdutos 
                            Inner Join OSs On OSs.Planílha=OSProdutos.Planílha 
                            Where Isnull(OSProdutos.CobraCliente,0)<>0 and OSProdutos.Motivo<>'Direta' and OSs.Empresa In " + Conciliadas +
                            @" And Quantidade>Entregue 
                            And CodProduto=Produtos.CodProduto),0) As ReservadosVenda, 
                    Isnull((
                        Select Sum(Quantidade-Entregue) 
                            From OSProdutos 
                            Inner Join OSs On OSs.Planílha=OSProdutos.Planílha 
                            Where Isnull(OSProdutos.CobraCliente,0)=0 and OSProdutos.Motivo<>'Direta' and OSs.Empresa In " + Conciliadas +
                            @" And Quantidade>Entregue 
                            And CodProduto=Produtos.CodProduto),0) As ReservadosLocação, 
                    Isnull((
                        Select Sum(Quantidade-QuantidadeRecebida) 
                            From DadosPedidos 
                            Inner Join Pedidos On Pedidos.CodPedido=DadosPedidos.CodPedido
                            Where Pedidos.Empresa In " + Conciliadas + @" And
                                  Isnull(Pedidos.Baixado,0)<>0 And
                                  DadosPedidos.CodProduto=Produtos.CodProduto  
                    ),0) As Pedido,
                    Isnull((
                        Select Sum(Quantidade) From Requisições Where DataImportação Is Null And CodProduto=Produtos.CodProduto
                    ),0) As Requisições
                    From Produtos 
                    Inner Join LocalizaProdutos ON Produtos.CodProduto=LocalizaProdutos.CodProduto 
                    Where CodEmpresa In " + Conciliadas + @" And TipoEstoque=1 And Isnull(Produtos.Cancelado,0)=0 
                    And CodUnidade in(" + unidade + @") 
                    Group By Produtos.CodProduto, Descriçao 
                    Having Sum(LocalizaProdutos.Estoque)<Min(LocalizaProdutos.Minimo) 
                    Order By Descriçao";
                comm.Connection = conn;
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ProdutoAbaixo prod;

                        prod = new ProdutoAbaixo();
                        // Converted through Int32 although the field is long, so a code beyond the
                        // Int32 range throws OverflowException.
                        prod.codProduto = Convert.ToInt32(Funcoes.DbNull(dr, "CodProduto"));
                        prod.produto = Convert.ToString(Funcoes.DbNull(dr, "Descriçao")).ToUpper();
                        prod.minimo = Convert.ToDouble(Funcoes.DbNull(dr, "Mínimo"));
                        prod.estoque = Convert.ToDouble(Funcoes.DbNull(dr, "Estoque"));
                        prod.reservadoVenda = Convert.ToDouble(Funcoes.DbNull(dr, "ReservadosVenda"));
                        prod.reservadoLocado = Convert.ToDouble(Funcoes.DbNull(dr, "ReservadosLocação"));
                        prod.pedido = Convert.ToDouble(Funcoes.DbNull(dr, "Pedido"));
                        prod.requisicoes = Convert.ToDouble(Funcoes.DbNull(dr, "Requisições"));
                        // Projected balance: stock plus incoming orders minus both reservations;
                        // requisições is not included. Example: stock 3, order 10, reservations 2
                        // and 1 give 10.
                        prod.saldoVirtual = prod.estoque + prod.pedido - (prod.reservadoVenda + prod.reservadoLocado);
                        // Every row already has physical stock below minimum, so the colour shows
                        // whether the projected balance is still short (Red), exactly at the
                        // minimum (Yellow) or covers it (Green). Example: balance 10 against
                        // minimum 5 gives Green.
                        if (prod.saldoVirtual < prod.minimo)
                        {
                            prod.icone = "Red";
                        }
                        else if (prod.saldoVirtual == prod.minimo)
                        {
                            prod.icone = "Yellow";
                        }
                        else
                        {
                            prod.icone = "Green";
                        }

                        produtosMinimo.Add(prod);
                    }
                }
            }
        }

        return produtosMinimo;
    }

    /// <summary>
    /// Builds the same company and unit filters as listaProdutosAbaixo, then counts products in
    /// three stock bands instead of listing them. It returns three entries in order: below minimum,
    /// within minimum and maximum, and above maximum.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndicadoresMinimoEstoque(List<ASObject> conciliadoras)
    {

        List<IndicadoresGraficos> indicadores = new List<IndicadoresGraficos>();

        string Conciliadas = Funcoes.retornaConciliadas(conciliadoras);

        string unidade = "0";

        foreach (ASObject empresa in conciliadoras)
        {

            if (Convert.ToBoolean(((Dictionary<string, object>)empresa)["selected"]))
            {
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt32(((Dictionary<string, object>)empresa)["codEmpresa"]), false));
                if (unidade.Equals(string.Empty))
                {
                    unidade = codUnidade.ToString();
                }
                else
                {
                    unidade = unidade + ", " + codUnidade;
                }
            }

        }

        // All three queries share this connection. Each reader is disposed before the next command
        // runs, because a connection without multiple active result sets allows only one open
        // reader.
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();

            IndicadoresGraficos indicador = new IndicadoresGraficos();

            indicador.indicador = "Abaixo do mínimo";
            indicador.valor = 0;

            using (SqlCommand comm = new SqlCommand())
            {
                // Uses the same below-minimum HAVING condition as listaProdutosAbaixo, without the
                // reservation subqueries.
                comm.CommandText =
                "Select LocalizaProdutos.CodProduto From LocalizaProdutos Inner Join Produtos On LocalizaProdutos.CodProduto=Produtos.CodProduto Where CodEmpresa In " + Conciliadas + " And TipoEstoque=1 And ISNULL(Cancelado,0)=0 And CodUnidade in(" + unidade + @") Group By LocalizaProdutos.CodProduto Having Sum(LocalizaProdutos.Estoque)<Min(LocalizaProdutos.Minimo) ";
                comm.Connection = conn;
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The query returns one row per qualifying product, so counting reads
                        // gives the band size; three rows give valor 3.
                        indicador.valor++;
                    }
                }
            }

            indicadores.Add(indicador);

            indicador = new IndicadoresGraficos();

            indicador.indicador = "Dentro do Estoque";
            indicador.valor = 0;

            using (SqlCommand comm = new SqlCommand())
            {
                // A product counts here when its summed stock is at least the smallest minimum and
                // no more than the largest maximum.
                comm.CommandText =
                "Select LocalizaProdutos.CodProduto From LocalizaProdutos Inner Join Produtos On LocalizaProdutos.CodProduto=Produtos.CodProduto Where CodEmpresa In " + Conciliadas + " And TipoEstoque=1 And ISNULL(Cancelado,0)=0 And CodUnidade in(" + unidade + @") Group By LocalizaProdutos.CodProduto Having Sum(LocalizaProdutos.Estoque)>=Min(LocalizaProdutos.Minimo) And Sum(LocalizaProdutos.Estoque)<=Max(LocalizaProdutos.Maximo) ";
                comm.Connection = conn;
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        indicador.valor++;
                    }
                }
            }

            indicadores.Add(indicador);

            indicador = new IndicadoresGraficos();

            indicador.indicador = "Acima do Estoque Máximo";
            indicador.valor = 0;

            using (SqlCommand comm = new SqlCommand())
            {
                // A product counts here when its summed stock reaches the minimum and exceeds the
                // largest maximum, so it never overlaps the previous band.
                comm.CommandText =
                "Select LocalizaProdutos.CodProduto From LocalizaProdutos Inner Join Produtos On LocalizaProdutos.CodProduto=Produtos.CodProduto Where CodEmpresa In " + Conciliadas + " And TipoEstoque=1 And ISNULL(Cancelado,0)=0 And CodUnidade in(" + unidade + @") Group By LocalizaProdutos.CodProduto Having Sum(LocalizaProdutos.Estoque)>=Min(LocalizaProdutos.Minimo) And Sum(LocalizaProdutos.Estoque)>Max(LocalizaProdutos.Maximo) ";
                comm.Connection = conn;
                using (SqlDataReader dr = comm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        indicador.valor++;
                    }
                }
            }

            indicadores.Add(indicador);
        }

        return indicadores;
    }
}
