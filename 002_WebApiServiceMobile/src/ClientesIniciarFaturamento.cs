/*
 * Lists clients of the chosen companies whose recurring billing has not begun yet. It also charts
 * how many batch-billed clients were registered per month over about the last year, with their
 * summed monthly value. Both public methods turn the companies list into an SQL list through
 * Funcoes.retornaConciliadas, open and dispose their own connection, and copy each reader row into
 * a new object. No state is kept between calls, so the instance fields matter only on the objects
 * placed in the returned list.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

[RemotingService]
public class ClientesIniciarFaturamento
{
    public long codCliente;
    public string cliente;
    public long empresa;
    public double valorMensal;
    public DateTime dataCadastro;
    public DateTime primeiroFaturamento;
    public DateTime contratoImpresso;
    public DateTime contratoAssinado;

    /// <summary>
    /// Selects clients with a positive monthly value and a nonzero FaturaLote whose billing is
    /// still pending. Pending means either neither DiaVencimento nor PrimeiroFaturamento is set, or
    /// PrimeiroFaturamento lies after the current server time. Rows come back ordered by name.
    /// </summary>
    public List<ClientesIniciarFaturamento> listaClientes(List<ASObject> conciliadoras)
    {
        List<ClientesIniciarFaturamento> clientes = new List<ClientesIniciarFaturamento>();
        string empresas = Funcoes.retornaConciliadas(conciliadoras);
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // Each ClientesContratos subquery must yield at most one row per client, since SQL
                // Server rejects a scalar subquery that returns several rows.
                cmd.CommandText = "Select Empresa, CodCliente, Nome, DataCadastro, ValorNF, PrimeiroFaturamento, Cast(TipoFaturamento As Nvarchar) + ' - ' + (Select TipoFaturamento From TiposFaturamento Where CodTipoFaturamento=Clientes.TipoFaturamento) As TpFatura, " +
                    "(Select Impressão From ClientesContratos Where CodCliente=Clientes.CodCliente) As ImpressãoContrato, (Select Assinatura From ClientesContratos Where CodCliente=Clientes.CodCliente) As AssinaturaContrato " +
                    "From Clientes Where Empresa In " + empresas +
                    " And ((Isnull(DiaVencimento,0)=0 And IsNull(PrimeiroFaturamento,0)=0) or PrimeiroFaturamento>GETDATE())" +
                    " And FaturaLote<>0" +
                    " And ValorNF>0 Order By Nome";
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        ClientesIniciarFaturamento cliente = new ClientesIniciarFaturamento();
                        cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                        cliente.cliente = Convert.ToString(Funcoes.DbNull(dr, "Nome"));
                        cliente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                        cliente.valorMensal = Convert.ToDouble(Funcoes.DbNull(dr, "ValorNF"));
                        cliente.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(dr, "DataCadastro"));
                        cliente.primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(dr, "PrimeiroFaturamento"));
                        cliente.contratoImpresso = Convert.ToDateTime(Funcoes.DbNull(dr, "ImpressãoContrato"));
                        cliente.contratoAssinado = Convert.ToDateTime(Funcoes.DbNull(dr, "AssinaturaContrato"));
                        clientes.Add(cliente);
                    }
            }
        }
        return clientes;
    }

    public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras)
    {
        List<IndicadoresGraficos> indicadores = new List<IndicadoresGraficos>();
        string empresas = Funcoes.retornaConciliadas(conciliadoras);

        // Builds a month-first string for day 1 of the current month one year back. In month 7 of
        // year N it becomes "7/01/N-1", so the window covers the current month plus the twelve
        // before it.
        string dataInicial = DateTime.Now.Month + "/01/" + (DateTime.Now.Year - 1);

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // Groups by registration month and year, so a month with no registrations yields
                // no entry and the list may have gaps.
                cmd.CommandText = "Select MONTH(DataCadastro) As Mês, YEAR(DataCadastro) As Ano, SUM(ValorNF) As Total, Count(CodCliente) As Quantidade From Clientes Where Empresa In " + empresas + " And Isnull(FaturaLote,0)<>0 And DataCadastro>='" + dataInicial + "' Group By MONTH(DataCadastro), YEAR(DataCadastro) Order By YEAR(DataCadastro), MONTH(DataCadastro)";
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        IndicadoresGraficos t = new IndicadoresGraficos();
                        // The label is the first three characters of the month name, a slash and
                        // the year. It needs nomeMes to return at least three characters, or
                        // Substring throws.
                        t.indicador = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        t.valor = Convert.ToDouble(Funcoes.DbNull(dr, "Total"));
                        t.quantidade = Convert.ToDouble(Funcoes.DbNull(dr, "Quantidade"));
                        indicadores.Add(t);
                    }
            }
        }

        return indicadores;
    }
}
