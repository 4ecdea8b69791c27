/*
 * Serves accounts-payable chart data to FluorineFx remoting clients. Each method works out a
 * due-date window from today's date and gets the company filter text from
 * Funcoes.retornaConciliadas. It then runs one aggregate query over ContasPagar and turns each
 * result row into an IndicadoresGraficos. The methods share no state, and each opens and disposes
 * its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using FluorineFx;

[RemotingService]
public class ContasPagar {

	/// <summary>
	/// Sums payables due in a single month, grouped by result-center type. With mesAtual true it
	/// uses the current month; with false it uses the previous month. For example, January of year
	/// Y with mesAtual false gives mes 0, which wraps to December of Y-1.
	/// </summary>
	public List<IndicadoresGraficos> contasGrupo(List<ASObject> conciliadoras, bool mesAtual)
    {
        int mes = DateTime.Today.Month;
        int ano = DateTime.Today.Year;
        if (!mesAtual)
        {
            mes -= 1;
            if (mes == 0)
            {
                ano -= 1;
                mes = 12;
            }
        }

        List<IndicadoresGraficos> grupos = new List<IndicadoresGraficos>();

        // The text is placed straight after "Empresa In" in the SQL, so it must already be a
        // parenthesised SQL list of company codes.
        string empresas = Funcoes.retornaConciliadas(conciliadoras);
        string w_nInterno = "0";
        foreach (Dictionary<string, object> conciliar in conciliadoras)
        {
            if (Convert.ToBoolean(conciliar["selected"]))
            {
                long codEmpresa = Convert.ToInt64(conciliar["codEmpresa"]);
                long nEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa, false));
                if (w_nInterno.Equals(string.Empty))
                    w_nInterno = nEmpresa.ToString();
                else
                    w_nInterno += ", " + nEmpresa.ToString();
            }
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // Payables reach CentroResultados.Tipo through SubContas. The inner joins leave
                // out any payable without a matching subaccount and result center. The result has
                // one row per Tipo, ordered by Tipo.
                cmd.CommandText = "Select CentroResultados.Tipo, Sum(ValorDuplicata) As SomaDuplicatas From ContasPagar " +
                                "Inner Join SubContas On ContasPagar.CentroResultados=SubContas.CodInterno " +
                                "Inner Join CentroResultados On SubContas.CentroResultados=CentroResultados.CodInterno " +
                                "Where Month(Vencimento)=" + mes + " And Year(Vencimento)=" + ano + " And " +
                                "Empresa In " + empresas + " Group By CentroResultados.Tipo Order By CentroResultados.Tipo";
                cmd.Connection = conn;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IndicadoresGraficos grupo = new IndicadoresGraficos();
                        grupo.indicador = Convert.ToString(Funcoes.DbNull(reader, "Tipo"));
                        // Each group total is rounded to two decimal places before it goes to the
                        // client.
                        grupo.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(reader, "SomaDuplicatas")), 2);
                        grupos.Add(grupo);
                    }
                }
            }
        }

        return grupos;
    }

    /// <summary>
    /// Builds one row per month across a window that starts on the first day of this month a year
    /// ago and ends on the last day of this month. That window covers up to thirteen calendar
    /// months. Months with no payables return no row, so the list can have gaps.
    /// </summary>
    public List<IndicadoresGraficos> contasAno(List<ASObject> conciliadoras)
    {
        string dataIni = Funcoes.truncarData(new DateTime(DateTime.Now.Year - 1, DateTime.Now.Month, 1), true);
        DateTime dataFim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        // Moving to the first of next month and stepping back one day gives the month's last day.
        // For example, in March of year Y this yields 31 March Y, and the window starts on 1 March
        // Y-1.
        dataFim = dataFim.AddMonths(1);
        dataFim = dataFim.AddDays(-1);
        string dataFimStr = Funcoes.truncarData(dataFim, false);

        List<IndicadoresGraficos> grupos = new List<IndicadoresGraficos>();

        string empresas = Funcoes.retornaConciliadas(conciliadoras);
        string w_nInterno = "0";
        foreach (Dictionary<string, object> conciliar in conciliadoras)
        {
            if (Convert.ToBoolean(conciliar["selected"]))
            {
                long codEmpresa = Convert.ToInt64(conciliar["codEmpresa"]);
                long nEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa, false));
                if (w_nInterno.Equals(string.Empty))
                    w_nInterno = nEmpresa.ToString();
                else
                    w_nInterno += ", " + nEmpresa.ToString();
            }
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (SqlCommand cmd = new SqlCommand())
            {
                // SomaDuplicatas totals the face value and SomaSaldo totals the open balances.
                // PagoDia counts the face value only of fully settled rows whose payment date is
                // on or after the due date. Rows are ordered chronologically by year, then month.
                cmd.CommandText = "Select Month(Vencimento) As Mês, Year(Vencimento) As Ano, " +
                                "Sum(ValorDuplicata) As SomaDuplicatas, SUM(Saldo) As SomaSaldo, " +
                		        "Sum(Case When Saldo=0 And Vencimento<=DataPagamento Then ValorDuplicata Else 0 End) As PagoDia " +
                                "From ContasPagar Where Vencimento>='" + dataIni + "' And Vencimento<='" + dataFimStr + "' And " +
                                "Empresa In " + empresas + " Group By Year(Vencimento), Month(Vencimento) Order By Year(Vencimento), Month(Vencimento)";
                cmd.Connection = conn;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IndicadoresGraficos grupo = new IndicadoresGraficos();
                        // The label is the first three characters of the month name, then a slash
                        // and the year. For example, month 3 of year Y becomes the first three
                        // characters of nomeMes(3) followed by "/Y".
                        string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(reader, "Mês"))).Substring(0, 3);
                        mes = mes + "/" + Convert.ToInt32(Funcoes.DbNull(reader, "Ano"));
                        grupo.indicador = mes;
                        grupo.valor = Math.Round(Convert.ToDouble(Funcoes.DbNull(reader, "SomaDuplicatas")), 2);
                        // quantidade carries the open-balance sum and valorExtra carries the
                        // PagoDia sum, whatever their names suggest.
                        grupo.quantidade = Math.Round(Convert.ToDouble(Funcoes.DbNull(reader, "SomaSaldo")), 2);
                        grupo.valorExtra = Math.Round(Convert.ToDouble(Funcoes.DbNull(reader, "PagoDia")), 2);
                        grupos.Add(grupo);
                    }
                }
            }
        }

        return grupos;
    }
}
