/*
 * Lists batch-billed clients that should already be billed but have no billing receivable in a
 * given period. It also totals billed receivables per month of a chosen year. Both methods read
 * ContasReceber and ContasReceberAgrupadas and combine them. listaClientes requires zero matches
 * in both tables and takes the later of their last emission dates. retornaIndicadores adds both
 * tables' monthly sums into one twelve-entry list. Every SqlConnection here is opened and disposed
 * inside a single method.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class ClientesSemFaturamento
{
    public Int64 codCliente;
    public string cliente;
    public Int64 empresa;
    public double valorMensal;
    public DateTime primeiroFaturamento;
    public DateTime ultimoFaturamento;
    public string tipoFaturamento;
    public bool temBonificacoes;

    /// <summary>
    /// Lists a client when all of these hold: its first billing date is before dataInicial, its
    /// value is positive, it is a master or standalone client, and it has no deactivation without
    /// reactivation. No receivable whose Operação starts with "Fat" may have been issued or
    /// originally due between the two dates in either receivable table.
    /// </summary>
    public List<ClientesSemFaturamento> listaClientes(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal)
    {
        List<ClientesSemFaturamento> clientes = new List<ClientesSemFaturamento>();
        string empresas = Funcoes.retornaConciliadas(conciliadoras);
        // Both bounds are compared with the date columns as month-first strings, so the server
        // must read them as month/day/year.
        string dt_i = string.Format("{0:MM/dd/yyyy}", dataInicial);
        string dt_f = string.Format("{0:MM/dd/yyyy}", dataFinal);

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select Empresa, CodCliente, Nome, ValorNF, PrimeiroFaturamento, Cast(TipoFaturamento As Nvarchar) + ' - ' + (Select TipoFaturamento From TiposFaturamento Where CodTipoFaturamento=Clientes.TipoFaturamento) As TpFatura " + 
                    "From Clientes Where Empresa In " + empresas + 
                    " And Isnull(PrimeiroFaturamento,0)>0" +
                    " And FaturaLote<>0" +
                    " And ValorNF>0" +
                    " And ((Select Count(CodInterno) From ContasReceber Where Cliente=Clientes.CodCliente and left(operação,3)='Fat' And ((DataEmissão>='" + dt_i + "' And DataEmissão<='" + dt_f + "') OR (VencimentoOriginal>='" + dt_i + "' And VencimentoOriginal<='" + dt_f + "')))" +
                    "+(Select Count(CodInterno) From ContasReceberAgrupadas Where Cliente=Clientes.CodCliente and left(operação,3)='Fat' And ((DataEmissão>='" + dt_i + "' And DataEmissão<='" + dt_f + "') OR (VencimentoOriginal>='" + dt_i + "' And VencimentoOriginal<='" + dt_f + "')))) =0" +
                    " And PrimeiroFaturamento<'" + dt_i + "'" +
                    " And (Isnull(ClienteMestre,0)=0 Or Isnull(ClienteMestre,0)=CodCliente) " +
                    " And CodCliente not in (Select Cliente From FaturamentoDesativação where isnull(Reativação, 0) = 0) Order By Nome";
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        ClientesSemFaturamento cliente = new ClientesSemFaturamento();
                        cliente.codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                        cliente.cliente = Convert.ToString(Funcoes.DbNull(dr, "Nome"));
                        cliente.empresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
                        cliente.valorMensal = Convert.ToDouble(Funcoes.DbNull(dr, "ValorNF"));
                        cliente.primeiroFaturamento = Convert.ToDateTime(Funcoes.DbNull(dr, "PrimeiroFaturamento"));
                        // Each listed client triggers three more lookups through Funcoes.Pesquisa,
                        // so the cost grows with the number of rows. The last billing date is the
                        // later of the newest emission dates in the two tables: if d2 from the
                        // grouped table is after d1, d2 is kept.
                        DateTime d1 = Convert.ToDateTime(Funcoes.Pesquisa("Max(DataEmissão)", "ContasReceber", "Cliente=" + cliente.codCliente + " And Left(Operação,3)='Fat'"));
                        DateTime d2 = Convert.ToDateTime(Funcoes.Pesquisa("Max(DataEmissão)", "ContasReceberAgrupadas", "Cliente=" + cliente.codCliente + " And Left(Operação,3)='Fat'"));
                        if (d2 > d1)
                            d1 = d2;
                        cliente.ultimoFaturamento = d1;
                        cliente.tipoFaturamento = Convert.ToString(Funcoes.DbNull(dr, "TpFatura"));
                        // The bonus period bounds go through truncarData, with true for the start
                        // and false for the end, and are sent as year-month-day strings. Any bonus
                        // record in that range marks the client.
                        cliente.temBonificacoes = Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "ClientesBonificações",
                                                  "CodCliente=" + cliente.codCliente + " And Data>='" + string.Format("{0:yyyy-MM-dd}", Funcoes.truncarData(dataInicial, true)) + "'" +
                                                  " And Data<='" + string.Format("{0:yyyy-MM-dd}", Funcoes.truncarData(dataFinal, false)) + "'")) > 0;
                        clientes.Add(cliente);
                    }
            }
        }
        return clientes;
    }

    public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras, int ano)
    {
        List<IndicadoresGraficos> indicadores = new List<IndicadoresGraficos>();
        string empresas = Funcoes.retornaConciliadas(conciliadoras);

        // Pre-fills one zero entry per month name, so all twelve months appear in calendar order
        // even when a month has no billing.
        for (int i = 1; i < 13; i++)
        {
            IndicadoresGraficos t = new IndicadoresGraficos();
            t.indicador = Funcoes.nomeMes(i);
            t.valor = 0;
            indicadores.Add(t);
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select MONTH(VencimentoOriginal) As Mês, YEAR(VencimentoOriginal) As Ano, SUM(ValorDuplicata) As Total From ContasReceber Where Empresa In " + empresas + " And LEFT(Operação,3)='Fat' And Year(VencimentoOriginal)=" + ano + " Group By MONTH(VencimentoOriginal), YEAR(VencimentoOriginal) Order By YEAR(VencimentoOriginal), MONTH(VencimentoOriginal)";
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        // Matches rows to entries by month name, so nomeMes must return the same
                        // text here as when the list was filled.
                        foreach (IndicadoresGraficos ind in indicadores)
                            if (ind.indicador == mes)
                            {
                                ind.valor += Convert.ToDouble(Funcoes.DbNull(dr, "Total"));
                                break;
                            }
                    }
            }
        }

        // This second pass over the grouped receivables adds onto the same entries. If month 3 had
        // 100 in ContasReceber and 50 here, its valor ends at 150.
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandText = "Select MONTH(VencimentoOriginal) As Mês, YEAR(VencimentoOriginal) As Ano, SUM(ValorDuplicata) As Total From ContasReceberAgrupadas Where Empresa In " + empresas + " And LEFT(Operação,3)='Fat' And Year(VencimentoOriginal)=" + ano + " Group By MONTH(VencimentoOriginal), YEAR(VencimentoOriginal) Order By YEAR(VencimentoOriginal), MONTH(VencimentoOriginal)";
                cmd.Connection = conn;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        foreach (IndicadoresGraficos ind in indicadores)
                            if (ind.indicador == mes)
                            {
                                ind.valor += Convert.ToDouble(Funcoes.DbNull(dr, "Total"));
                                break;
                            }
                    }
            }
        }

        return indicadores;
    }
}
