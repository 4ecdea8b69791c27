/*
 * Produces chart series of IndicadoresGraficos for collection indicators, read from ContasReceber
 * in the main database and filtered by the company list from Funcoes.retornaConciliadas.
 * retornaPagosAtraso builds one entry per month of late-paid duplicates, fills three further sums
 * into those entries by matching month labels, and ends with a percentage. retornaInadimplencia
 * lists due amounts and open balances per month for one year and fills month gaps with zero
 * entries. retornaRecebimentoMes returns three fixed slices for a single month. Each method opens
 * its own connection and runs its queries one after another on it.
 */
using System;
using System.Data.SqlClient;
using FluorineFx;
using System.Collections.Generic;

[RemotingService()]
public class Cobranca
{


    /// <summary>
    /// The first query decides which months exist. The next three fill valorSemJuros,
    /// valorComDesconto and valorExtra only into months already present, so a month missing from
    /// the first result is dropped even if a later query returns it.
    /// </summary>
    public List<IndicadoresGraficos> retornaPagosAtraso(List<ASObject> conciliadoras, int diasAtraso)
    {
        List<IndicadoresGraficos> lista = new List<IndicadoresGraficos>();
        string ids = Funcoes.retornaConciliadas(conciliadoras);
        IndicadoresGraficos indicador;
        string mes, data;
        // Takes the month and the previous year of today plus diasAtraso, as M/01/yyyy. For
        // example, a date shifted into March gives "3/01/" followed by the year before.
        data = DateTime.Now.AddDays(diasAtraso).Month + "/01/" + (DateTime.Now.AddDays(diasAtraso).Year - 1);
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand("", conn))
            {
                // Sums ValorDuplicata of settled duplicates (Saldo = 0) paid more than diasAtraso
                // days after Vencimento, grouped by payment month.
                cmd.CommandText = "Select YEAR(DataPagamento) As Ano, MONTH(DataPagamento) As Mês, Sum(ValorDuplicata) As Valor From ContasReceber " + 
                                   "  Where Saldo=0 And Empresa In " + ids + " And DataPagamento>(Vencimento + " + diasAtraso + ") And DataPagamento>=" + $"'{ data }'" + " " +
                                   "  Group By YEAR(DataPagamento), MONTH(DataPagamento) " + 
                                   "  Order By YEAR(DataPagamento), MONTH(DataPagamento)";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        indicador.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "Valor")), 2);
                        lista.Add(indicador);
                    }
                }
                // Same set as the first query, but leaving out duplicates that have a
                // ContasMovimento row with juros = 0 and RecPag 'R'.
                cmd.CommandText = "Select YEAR(DataPagamento) As Ano, MONTH(DataPagamento) As Mês, Sum(ValorDuplicata) As ValorSemJuros " + 
                                   "  From ContasReceber " + 
                                   "  Where Saldo=0 And Empresa In " + ids + " " + 
                                   "  And DataPagamento>(Vencimento + " + diasAtraso + ") " + 
                                   "  And ( DataPagamento ) >=" + $"'{ data }'" + " " + 
                                   "  And CodInterno not in (select duplicata from ContasMovimento where juros = 0 and RecPag = 'R') " + 
                                   "  Group By YEAR(DataPagamento), MONTH(DataPagamento) " + 
                                   "  Order By YEAR(DataPagamento), MONTH(DataPagamento)";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        mes = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        for (int i = 0; i < lista.Count; i++)
                        {
                            indicador = lista[i];
                            if (indicador.indicador == mes)
                            {
                                indicador.valorSemJuros = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "ValorSemJuros")), 2);
                                lista[i] = indicador;
                                break;
                            }
                        }
                    }
                }
                // Same set as the first query, but keeping only duplicates that have a
                // ContasMovimento row with juros below zero and RecPag 'R'.
                cmd.CommandText = "Select YEAR(DataPagamento) As Ano, MONTH(DataPagamento) As Mês, Sum(ValorDuplicata) As ValorComDesconto " +
                                   "  From ContasReceber " +
                                   "  Where Saldo=0 And Empresa In " + ids + " " +
                                   "  And DataPagamento>(Vencimento + " + diasAtraso + ") " +
                                   "  And ( DataPagamento ) >=" + $"'{ data }'" + " " +
                                   "  And CodInterno in (select duplicata from ContasMovimento where juros < 0 and RecPag = 'R') " +
                                   "  Group By YEAR(DataPagamento), MONTH(DataPagamento) " +
                                   "  Order By YEAR(DataPagamento), MONTH(DataPagamento)";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        mes = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        for (int i = 0; i < lista.Count; i++)
                        {
                            indicador = lista[i];
                            if (indicador.indicador == mes)
                            {
                                indicador.valorComDesconto = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "ValorComDesconto")), 2);
                                lista[i] = indicador;
                                break;
                            }
                        }
                    }
                }
                // Keeps late-paid duplicates whose payment came at most 5 days after the client's
                // latest Cobrança entry on or before the payment date.
                cmd.CommandText = "Select YEAR(DataPagamento) As Ano, MONTH(DataPagamento) As Mês, Sum(ValorDuplicata) As Valor " +
                                   "From ContasReceber " + 
                                   "Where Saldo=0 And Empresa In " + ids + " And (Select DateDiff(d, Max(Cobrança), ContasReceber.DataPagamento) From Cobrança " + 
                                   " Where Cliente=ContasReceber.Cliente And Cobrança<=ContasReceber.DataPagamento)<=5 " +
                                   "And DataPagamento>(Vencimento + " + diasAtraso + ") And ( DataPagamento ) >=" + $"'{ data }'" + " " +
                                   "Group By YEAR(DataPagamento), MONTH(DataPagamento) " + 
                                   "Order By YEAR(DataPagamento), MONTH(DataPagamento)";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        mes = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        for (int i = 0; i < lista.Count; i++)
                        {
                            indicador = lista[i];
                            if (indicador.indicador == mes)
                            {
                                indicador.valorExtra = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "Valor")), 2);
                                lista[i] = indicador;
                                break;
                            }
                        }
                    }
                }
            }
        }
        // Appends valorExtra as a percentage of valor to the label and stores the same figure in
        // quantidade. For example, valor 1000 and valorExtra 250 give a " (25%)" suffix and
        // quantidade 25.
        for (int i = 0; i < lista.Count; i++)
        {
            indicador = lista[i];
            indicador.indicador = indicador.indicador + " (" + Math.Round(((indicador.valorExtra / indicador.valor) * 100),2) + "%)";
            indicador.quantidade = Math.Round(((indicador.valorExtra / indicador.valor) * 100),2);
            lista[i] = indicador;
        }
        return lista;
    }


    /// <summary>
    /// Returns ValorDuplicata and Saldo totals per month of VencimentoOriginal for one year. With
    /// atual, the year is the current one up to the current month; otherwise it is the year before
    /// today plus diasAtraso. Labels carry no year.
    /// </summary>
    public List<IndicadoresGraficos> retornaInadimplencia(List<ASObject> conciliadoras, bool atual, int diasAtraso)
    {
        List<IndicadoresGraficos> lista = new List<IndicadoresGraficos>();
        int mes = 0, auxiliar = 0;
        string ids = Funcoes.retornaConciliadas(conciliadoras);
        IndicadoresGraficos indicador;
        string nomeMes, ano;
        if (atual)
        {
            // This text is placed right after Year(VencimentoOriginal)= in the SQL, so it also
            // adds the month limit.
            ano = DateTime.Today.Year + " And Month(Vencimento)<=" + DateTime.Today.Month;
        }
        else
        {
            ano = (DateTime.Today.AddDays(diasAtraso).Year - 1).ToString();
        }
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand("", conn))
            {
                cmd.CommandText = "Select YEAR(VencimentoOriginal) As Ano, MONTH(VencimentoOriginal) As Mês, Sum(ValorDuplicata) As Valor, SUM(Saldo) As Inadimplente " + 
                                  " From ContasReceber " + 
                                  "Where Empresa In " + ids + " And Year(VencimentoOriginal)=" + ano + " " + 
                                  "Group By YEAR(VencimentoOriginal), MONTH(VencimentoOriginal) " + 
                                  "Order By YEAR(VencimentoOriginal), MONTH(VencimentoOriginal)";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // auxiliar holds the last month added, starting at 0. When rows jump, the
                        // months in between are filled with zero entries. For example, rows for
                        // months 1, 2 and 5 also produce zero entries for 3 and 4. Months after
                        // the last row are not added.
                        mes = Convert.ToInt32(Funcoes.DbNull(dr, "Mês"));
                        if (mes - 1 != auxiliar)
                        {
                            for (int i = auxiliar + 1; i < mes; i++)
                            {
                                nomeMes = Funcoes.nomeMes(i);
                                IndicadoresGraficos indicador2 = new IndicadoresGraficos();
                                indicador2.indicador = nomeMes.Substring(0, 3);
                                indicador2.valor = 0;
                                indicador2.valorExtra = 0;
                                lista.Add(indicador2);
                            }
                            auxiliar = mes - 1;
                        }
                        nomeMes = Funcoes.nomeMes(mes);
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = nomeMes.Substring(0, 3);
                        indicador.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "Valor")), 2);
                        indicador.valorExtra = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "Inadimplente")), 2);
                        lista.Add(indicador);
                        auxiliar = mes;
                    }
                }
            }
        }
        for (int i = 0; i < lista.Count; i++)
        {
            indicador = lista[i];
            // Rounds the ratio to two places before multiplying, so quantidade is a whole
            // percentage. For example, 1/3 becomes 0.33 and then 33. Months with valor 0 get 0.
            indicador.quantidade = indicador.valor == 0 ? 0 : (Math.Round(indicador.valorExtra / indicador.valor, 2)) * 100;
            lista[i] = indicador;
        }
        return lista;
    }


    /// <summary>
    /// Always returns three entries in a fixed order: paid 2 to 30 days late, paid more than 30
    /// days late, and on time. All are zero when the month has no settled payment.
    /// </summary>
    public List<IndicadoresGraficos> retornaRecebimentoMes(List<ASObject> conciliadoras, bool atual, int diasAtraso)
    {
        List<IndicadoresGraficos> lista = new List<IndicadoresGraficos>();
        string ids = Funcoes.retornaConciliadas(conciliadoras);
        IndicadoresGraficos indicador;
        // Uses the month of today plus diasAtraso. Without atual it steps back one month, wrapping
        // from January to December of the year before.
        Int32 mes = DateTime.Today.AddDays(diasAtraso).Month, ano = DateTime.Today.AddDays(diasAtraso).Year;
        if (!atual)
        {
            mes -= 1;
            if (mes == 0)
            {
                ano -= 1;
                mes = 12;
            }
        }
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand("", conn))
            {
                // The filters keep a single payment month, so at most one row comes back. Valor is
                // a separate subquery summing Debito of duplicates whose VencimentoOriginal falls
                // in that month and that were paid no later than diasAtraso days after it. The two
                // late columns compare DataPagamento with Vencimento plus diasAtraso, in days.
                cmd.CommandText = "Select YEAR(DataPagamento) As Ano, MONTH(DataPagamento) As Mês, " +
                                  "isnull((select sum(Debito) from ContasReceber WHERE Empresa in "+ids+ "and dataPagamento-"+diasAtraso+" <= VencimentoOriginal and Month(VencimentoOriginal) = "+mes+ " AND Year(VencimentoOriginal) = "+ano+ ") ,0) As Valor, " +
                                  "SUM(Case When DateDiff(d, (Vencimento + "+diasAtraso+ ") , DataPagamento) Between 2 And 30 Then ValorDuplicata Else 0 End) As ValorMês, " +
                                  "SUM(Case When DateDiff(d, (Vencimento + "+ diasAtraso + "), DataPagamento)>30 Then ValorDuplicata Else 0 End) As ValorAtraso " +
                                  "From ContasReceber " +
                                  "Where Saldo=0 And Empresa In " + ids + " And Month(DataPagamento)=" + mes + " And Year(DataPagamento)=" + ano + " " +
                                  "Group By YEAR(DataPagamento), MONTH(DataPagamento) " +
                                  "Order By YEAR(DataPagamento), MONTH(DataPagamento)";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // Only one Read is needed because the query yields at most one row.
                    if (dr.Read())
                    {
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = "Vencidos em 30 dias";
                        indicador.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "ValorMês")), 2);
                        lista.Add(indicador);
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = "Vencidos a mais de 30 dias";
                        indicador.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "ValorAtraso")), 2);
                        lista.Add(indicador);
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = "Recebidos em Dia";
                        indicador.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(dr, "Valor")), 2);
                        lista.Add(indicador);
                    }
                    else
                    {
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = "Vencidos em 30 dias";
                        indicador.valor = 0;
                        lista.Add(indicador);
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = "Vencidos a mais de 30 dias";
                        indicador.valor = 0;
                        lista.Add(indicador);
                        indicador = new IndicadoresGraficos();
                        indicador.indicador = "Recebidos em Dia";
                        indicador.valor = 0;
                        lista.Add(indicador);
                    }
                }
            }
        }
        return lista;
    }



}
