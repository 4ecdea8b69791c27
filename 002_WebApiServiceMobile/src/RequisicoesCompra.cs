/*
 * Serves purchase requisition data to AMF remoting clients through FluorineFx's RemotingService
 * attribute. Both methods take the client's list of ASObject companies and turn the selected ones
 * into a comma list of unit codes via Funcoes.Pesquisa. They insert that list, together with the
 * codes from Funcoes.retornaConciliadas, into SQL text run on a connection from
 * Funcoes.ConnString. listaRequisicoes returns open requisitions with stock, reserved and ordered
 * quantities per product. retornaIndicadoresRequisicoes returns the ten most requisitioned
 * products since a given number of days ago.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

[RemotingService]
public class RequisicoesCompra
{
    /// <summary>
    /// One row of the open-requisitions list. Its text fields are upper-cased when filled, and
    /// icone is set to "Yellow" for every row.
    /// </summary>
    public struct Requisicao
    {
        public long codProduto;
        public string produto;
        public double quantidade;
        public DateTime data;
        public string usuario;
        public string motivo;
        public double estoque;
        public double reservadoVenda;
        public double reservadoLocado;
        public double pedido;
        public string icone;
    }

    /// <summary>
    /// Reads every requisition that has no quotation, has not been imported, is not cancelled and
    /// belongs to a selected unit, ordered by request date and then product.
    /// </summary>
    public List<Requisicao> listaRequisicoes(List<ASObject> conciliadoras)
    {
        string cods = Funcoes.retornaConciliadas(conciliadoras);
        // locais starts as "0", and each selected company's unit is appended after ", ". With
        // units 3 and 5 selected it becomes "0, 3, 5". With none selected the IN list still holds
        // 0, so the SQL stays valid.
        string locais = "0";
        foreach (ASObject conciliadora in conciliadoras)
        {
            if (Convert.ToBoolean(conciliadora["selected"]))
            {
                long codEmpresaSelecionada;
                // An unparseable codEmpresa leaves codEmpresaSelecionada at 0, and that 0 is still
                // used in the lookup.
                long.TryParse(Convert.ToString(conciliadora["codEmpresa"]), out codEmpresaSelecionada);
                long codEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresaSelecionada, false));
                if (locais.Equals(string.Empty))
                    locais = codEmpresa.ToString();
                else
                    locais = locais + ", " + codEmpresa.ToString();
            }
        }
        List<Requisicao> requisicoes = new List<Requisicao>();

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // cods follows In without parentheses in the four subqueries, so the string from
                // retornaConciliadas must already carry them; locais is wrapped in in(...)
                // instead. Estoque sums type-1 stock and has no ISNULL, so it is NULL for a
                // product with no stock rows. The reservation columns sum undelivered quantity on
                // service-order items not marked 'Direta': ReservadoVenda where CobraCliente is
                // nonzero, ReservadoLocação where it is zero. Pedidos sums quantity not yet
                // received on orders with Baixado nonzero.
                cmd.CommandText = string.Format(
                    "SELECT " +
                    "Requisições.CodProduto, " +
                    "Descriçao As Produto,\r\n" +
                    "Requisições.Quantidade, " +
                    "Requisições.DataRequisição, " +
                    "Requisições.UsuárioRequisição, " +
                    "Requisições.Observações," +
                    "(SELECT SUM(Estoque) FROM LocalizaProdutos \r\n" +
                    "   WHERE TipoEstoque=1 \r\n" +
                    "       AND CodProduto=Requisições.CodProduto \r\n" +
                    "       AND CodEmpresa In {0}) As Estoque,\r\n" +
                    "ISNULL((SELECT Sum(Quantidade-Entregue) " +
                    "   FROM OSProdutos " +
                    "       INNER JOIN OSs On OSs.Planílha=OSProdutos.Planílha \r\n" +
                    "       WHERE ISNULL(OSProdutos.CobraCliente,0)<>0 \r\n" +
                    "           AND OSProdutos.Motivo<>'Direta' \r\n" +
                    "           AND OSs.Empresa In {1} \r\n" +
                    "           AND Quantidade>Entregue \r\n" +
                    "           AND CodProduto=Requisições.CodProduto),0) As ReservadoVenda, \r\n" +
                    "ISNULL((SELECT SUM(Quantidade-Entregue) \r\n" +
                    "FROM OSProdutos \r\n" +
                    "INNER JOIN OSs On OSs.Planílha=OSProdutos.Planílha \r\n" +
                    "WHERE ISNULL(OSProdutos.CobraCliente,0)=0 \r\n" +
                    "   AND OSProdutos.Motivo<>'Direta' \r\n" +
                    "   AND OSs.Empresa In {2} \r\n" +
                    "   AND Quantidade>Entregue \r\n" +
                    "   AND CodProduto=Requisições.CodProduto),0) As ReservadoLocação, \r\n" +
                    "ISNULL((SELECT SUM(Quantidade-QuantidadeRecebida) \r\n" +
                    "FROM DadosPedidos \r\n" +
                    "INNER JOIN Pedidos On Pedidos.CodPedido=DadosPedidos.CodPedido \r\n" +
                    "WHERE Pedidos.Empresa In {3} \r\n" +
                    "   AND ISNULL(Pedidos.Baixado,0)<>0 \r\n" +
                    "   AND DadosPedidos.CodProduto=Requisições.CodProduto),0) As Pedidos \r\n" +
                    "FROM Requisições \r\n" +
                    "INNER JOIN Produtos On Requisições.CodProduto=Produtos.CodProduto \r\n" +
                    "WHERE ISNULL(CodCotação,0)=0 AND DataImportação Is Null \r\n" +
                    "   AND Requisições.Unidade in({4}) \r\n" +
                    "   AND ISNULL(Requisições.Cancelada, 0) = 0\r\n" +
                    "ORDER BY DataRequisição, Produto", cods, cods, cods, cods, locais);
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        Requisicao req = new Requisicao();

                        // Each column passes through Funcoes.DbNull before it is converted.
                        req.codProduto = Convert.ToInt32(Funcoes.DbNull(rd, "CodProduto"));
                        req.produto = Convert.ToString(Funcoes.DbNull(rd, "Produto")).ToUpper();
                        req.quantidade = Convert.ToDouble(Funcoes.DbNull(rd, "Quantidade"));
                        req.data = Convert.ToDateTime(Funcoes.DbNull(rd, "DataRequisição"));
                        req.usuario = Convert.ToString(Funcoes.DbNull(rd, "UsuárioRequisição")).ToUpper();
                        req.motivo = Convert.ToString(Funcoes.DbNull(rd, "Observações")).ToUpper();

                        req.estoque = Convert.ToDouble(Funcoes.DbNull(rd, "Estoque"));
                        req.reservadoVenda = Convert.ToDouble(Funcoes.DbNull(rd, "ReservadoVenda"));
                        req.reservadoLocado = Convert.ToDouble(Funcoes.DbNull(rd, "ReservadoLocação"));
                        req.pedido = Convert.ToDouble(Funcoes.DbNull(rd, "Pedidos"));

                        req.icone = "Yellow";
                        requisicoes.Add(req);
                    }
                }
            }
        }
        return requisicoes;
    }
    
    /// <summary>
    /// Counts requisitions per product since dias days before now in the selected units and returns
    /// the ten highest counts. Unlike listaRequisicoes, it does not filter on quotation, import or
    /// cancellation.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndicadoresRequisicoes(List<ASObject> conciliadoras, long dias)
    {
        try
        {
            List<IndicadoresGraficos> indi = new List<IndicadoresGraficos>();

            string cods = Funcoes.retornaConciliadas(conciliadoras);
            string locais = "0";
            foreach (ASObject conciliadora in conciliadoras)
            {
                if (!Convert.ToBoolean(conciliadora["selected"]))
                    continue;
                long codEmpresaSelecionada;
                long.TryParse(Convert.ToString(conciliadora["codEmpresa"]), out codEmpresaSelecionada);
                long codEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresaSelecionada, false));
                if (locais.Equals(string.Empty))
                    locais = codEmpresa.ToString();
                else
                    locais = locais + ", " + codEmpresa.ToString();
            }


            DateTime data = default(DateTime);
            data = DateTime.Now.AddDays(-dias);
            // The cutoff goes into the SQL literal month first (MM/dd/yyyy) and without a time.
            // With dias 7 it is the date seven days before today, so every requisition from that
            // whole day onward is counted.
            string dater = String.Format("{0:MM/dd/yyyy}", data);
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // Produto falls back to '' when no Produtos row matches the code.
                    cmd.CommandText = "SELECT Top 10 CodProduto, Isnull((SELECT Descriçao FROM Produtos WHERE CodProduto=Requisições.CodProduto),'') As Produto, Count(CodProduto) As Requisições, SUM(Quantidade) As Unidades FROM Requisições WHERE DataRequisição>='" + dater + "' AND Unidade in(" + locais + ") Group By CodProduto Order By Count(CodProduto) Desc";
                    cmd.Connection = conn;
                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            IndicadoresGraficos ic = new IndicadoresGraficos();
                            // The label is code-description plus a second line with the total
                            // units. For example, product 42 named X with 3 requisitions totalling
                            // 15 units gives "42-X\nUnidades: 15" and valor 3.
                            ic.indicador = Convert.ToInt32(Funcoes.DbNull(rd, "CodProduto")) + "-" + Convert.ToString(Funcoes.DbNull(rd, "Produto"));
                            ic.indicador = ic.indicador + "\nUnidades: " + Convert.ToDouble(Funcoes.DbNull(rd, "Unidades"));
                            ic.valor = Convert.ToInt32(Funcoes.DbNull(rd, "Requisições"));
                            indi.Add(ic);
                        }
                    }
                }
            }
            return indi;
        }
        catch (Exception e)
        {
            // Any failure is rethrown as a plain Exception whose message joins the original
            // message and its source.
            throw new Exception("ERRO :" + e.Message + " | " + e.Source);
        }

    }

}
