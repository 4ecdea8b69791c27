/*
 * Finds the expense cost centres whose actual spending in one month is greater than their monthly
 * forecast, for a set of companies. One reader walks every CentroResultados row with
 * ReceitaDespesa 'D', ordered by Tipo and Descrição. For each row, separate aggregate lookups
 * through Funcoes.Pesquisa fetch the forecast and the two parts of the actual figure. Only the
 * rows over forecast reach the returned list of IndicadoresGraficos, in reader order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;
using GeradorRelatorios;

/// <summary>
/// Descrição resumida de AnaliseOrcamentaria
/// </summary>
[RemotingService]
public class AnaliseOrcamentaria
{
    /// <summary>
    /// Only the year and month of dataBase are used. The companies in conciliadoras are turned into
    /// SQL text once and reused in every lookup.
    /// </summary>
    public List<IndicadoresGraficos> retornaAnalise(List<ASObject> conciliadoras, DateTime dataBase)
    {     
        List<IndicadoresGraficos> retorno = new List<IndicadoresGraficos>();
        // The result is appended straight after the keyword In in each filter. So it must already
        // be text that SQL accepts there, such as a bracketed list.
        string conciliadas = Funcoes.retornaConciliadas(conciliadoras);
        using (SqlConnection OBJCONN = new SqlConnection(Funcoes.ConnString(false)))
        {
            OBJCONN.Open();

            using (SqlCommand COMM = new SqlCommand())
            {
                COMM.CommandText = "Select * from CentroResultados Where ReceitaDespesa='D' Order By Tipo, Descrição";

                COMM.Connection = OBJCONN;

                using (SqlDataReader REG = COMM.ExecuteReader())
                {
                    while (REG.Read())
                    {
                        IndicadoresGraficos ig = new IndicadoresGraficos();
                        ig.indicador = Convert.ToString(Funcoes.DbNull(REG, "Descrição"));
                        // quantidade holds the forecast: the sum of Previsto for this cost centre,
                        // month and year across the selected companies.
                        ig.quantidade = Convert.ToDouble(Funcoes.Pesquisa("Sum(Previsto)", "CentroResultadosPrevisõesMensais", "Empresa in" + conciliadas + " And Ano=" + dataBase.Year + " And Mês=" + dataBase.Month + " And CentroResultados=" + Convert.ToInt32(Funcoes.DbNull(REG, "CodInterno")), false));
                        // valor starts as cash outflow minus inflow for the month. It counts
                        // MovimentoCaixa rows with Origem 'CX' that are not eliminated and whose
                        // Planílha has no ContasMovimento row, reached through SubContas to this
                        // cost centre.
                        ig.valor = Convert.ToDouble(Funcoes.Pesquisa("Sum(Saída)-Sum(Entrada)", "MovimentoCaixa Inner Join SubContas On MovimentoCaixa.CentroResultados = SubContas.CodInterno Inner Join CentroResultados On SubContas.CentroResultados = CentroResultados.CodInterno", "Origem='CX' And  Eliminado=0 And CentroResultados.CodInterno="+Convert.ToInt32(Funcoes.DbNull(REG, "CodInterno"))+" And (select count(codinterno) From contasmovimento where planílhacaixa=movimentocaixa.planílha)=0  And month(MovimentoCaixa.Movimento)=" + dataBase.Month + " And Year(MovimentoCaixa.Movimento)=" + dataBase.Year + " And MovimentoCaixa.Empresa In " + conciliadas, false));

                        // Payables due in the same month and year for the same cost centre are
                        // added to the cash figure.
                        ig.valor += Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorDuplicata)", "ContasPagar Inner Join SubContas On SubContas.CodInterno=ContasPagar.CentroResultados Inner Join CentroResultados On CentroResultados.CodInterno=SubContas.CentroResultados", "ContasPagar.Empresa In " + conciliadas + " And CentroResultados.CodInterno=" + Convert.ToInt32(Funcoes.DbNull(REG, "CodInterno")) + " And Month(Vencimento)=" + dataBase.Month + " And Year(Vencimento)=" + dataBase.Year, false));
                        // The test is strict. Forecast 1000 with actual 1200 is kept, but 1000
                        // against 1000 is left out.
                        if (ig.quantidade < ig.valor)
                        {
                            retorno.Add(ig);
                        }

                    }

  
                }
            }

        }
        return retorno;
    }
}
