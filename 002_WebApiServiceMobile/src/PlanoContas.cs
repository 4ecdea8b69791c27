/*
 * Serves the chart-of-accounts screens: a tree of result centers as nested node text, and revenue
 * and expense totals for half a year. retornarMenus reads every distinct (ReceitaDespesa, Ordem,
 * Tipo) group. It then reuses one command to fetch each group's centers and appends them under a
 * Receita or Despesa branch. retornaDadosPlanoConta looks up whether each requested center is
 * revenue or expense and sums its cash movements per month of the chosen semester and year. It
 * returns the monthly figures for each side plus one overall total for each.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class PlanoContas
{
    /// <summary>
    /// One distinct group key read by retornarMenus; each key later drives a query for the centers
    /// in that group.
    /// </summary>
    public struct CentroResultados
    {
        public string receitaDespesa;
        public string ordem;
        public string tipo;
    }
    /// <summary>
    /// Returns nested node text: Menu, then Receita and Despesa, then one node per Tipo, then one
    /// leaf per center labelled by Descrição with CodInterno as id. Any exception gives an empty
    /// string instead.
    /// </summary>
    public string retornarMenus()
    {
        string Resultado = string.Empty;
        string itemMenuD = string.Empty;
        string itemMenuD2 = string.Empty;
        string itemMenuR = string.Empty;
        string itemMenuR2 = string.Empty;
        var lResult = new List<CentroResultados>();
        CentroResultados oResult;

        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
            {
                conn.Open();
                // The first reader is closed by its using block before the loop, because the same
                // connection and command are reused for each group's query.
                using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT ReceitaDespesa, Ordem, Tipo FROM CentroResultados ORDER BY Ordem, Tipo", conn))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            oResult = new CentroResultados();
                            oResult.receitaDespesa = Funcoes.DbNull(dr, "ReceitaDespesa").ToString();
                            oResult.ordem = Funcoes.DbNull(dr, "Ordem").ToString();
                            oResult.tipo = Funcoes.DbNull(dr, "Tipo").ToString();
                            lResult.Add(oResult);
                        }
                    }
                    for (int x = 0; x < lResult.Count; x++)
                    {
                        // Parameters are cleared on every pass so the command never carries more
                        // than one @tipo.
                        cmd.CommandText = "SELECT * FROM CentroResultados WHERE Tipo = @tipo AND Ordem = " + lResult[x].ordem + " ORDER BY Ordem, Descrição";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@tipo", lResult[x].tipo);
                        // Groups whose ReceitaDespesa is neither "D" nor "R" are skipped and never
                        // appear in the tree.
                        switch (lResult[x].receitaDespesa)
                        {
                            case "D":
                                using (SqlDataReader dr = cmd.ExecuteReader())
                                {
                                    // The HasRows check stops an empty Tipo node from being
                                    // written.
                                    if (dr.HasRows)
                                    {
                                        // The Tipo node uses the Tipo text as both label and id.
                                        itemMenuD = itemMenuD + "<node label=\"" + lResult[x].tipo + "\" id=\"" + lResult[x].tipo + "\">";
                                        while (dr.Read())
                                        {
                                            // Resetting the buffer keeps each leaf separate before
                                            // it is appended to the branch.
                                            itemMenuD2 = string.Empty;
                                            itemMenuD2 = itemMenuD2 + "<node label=\"" + Funcoes.DbNull(dr, "Descrição").ToString() + "\" id=\"" + Funcoes.DbNull(dr, "CodInterno").ToString() + "\"/>";
                                            itemMenuD = itemMenuD + itemMenuD2;
                                        }
                                        itemMenuD = itemMenuD + "</node>";
                                    }
                                }
                                break;
                            case "R":
                                using (SqlDataReader dr = cmd.ExecuteReader())
                                {
                                    if (dr.HasRows)
                                    {
                                        itemMenuR = itemMenuR + "<node label=\"" + lResult[x].tipo + "\" id=\"" + lResult[x].tipo + "\">";
                                        while (dr.Read())
                                        {
                                            itemMenuR2 = string.Empty;
                                            itemMenuR2 = itemMenuR2 + "<node label=\"" + Funcoes.DbNull(dr, "Descrição").ToString() + "\" id=\"" + Funcoes.DbNull(dr, "CodInterno").ToString() + "\"/>";
                                            itemMenuR = itemMenuR + itemMenuR2;
                                        }
                                        itemMenuR = itemMenuR + "</node>";
                                    }
                                }
                                break;
                        }

                    }
                }
            }
                // Receita is always written before Despesa, and each branch is present even when
                // it is empty.
                Resultado += "<node label=\"Menu\">";
                Resultado += "<node label=\"Receita\" id=\"receita\">";
                Resultado += itemMenuR;
                Resultado += "</node>";
                Resultado += "<node label=\"Despesa\" id=\"despesa\">";
                Resultado += itemMenuD;
                Resultado += "</node>";
            Resultado += "</node>";
            return Resultado;
        }
        catch (Exception)
        {
            // An empty string, rather than a thrown exception, is what the caller gets on any
            // failure.
            return string.Empty;
        }
    }

    public struct PlanoContasTipos
    {
        public string tipo;
        public decimal valor;
    }
    /// <summary>
    /// One month's net value for a side; mes holds the month number as text, for example "7".
    /// </summary>
    public struct PlanoContasTiposMes
    {
        public string tipo;
        public decimal valor;
        public string mes;
    }

    /// <summary>
    /// arrPlanoContaTipo gets the two overall totals; the D and R lists get the monthly rows for
    /// expense and revenue.
    /// </summary>
    public List<PlanoContasTipos> arrPlanoContaTipo = new List<PlanoContasTipos>();
    public List<PlanoContasTiposMes> arrPlanoContaTipoMesD = new List<PlanoContasTiposMes>();
    public List<PlanoContasTiposMes> arrPlanoContaTipoMesR = new List<PlanoContasTiposMes>();
    /// <summary>
    /// lstContas holds CentroResultados codes; semestre 1 selects months 1–6 and any other value
    /// selects 7–12. Each code gets its own connection and query.
    /// </summary>
    public PlanoContas retornaDadosPlanoConta(List<int> lstContas, int semestre, int ano, List<ASObject> empresas)
    {
        PlanoContas plano = new PlanoContas();
        plano.arrPlanoContaTipo = new List<PlanoContasTipos>();
        plano.arrPlanoContaTipoMesR = new List<PlanoContasTiposMes>();
        plano.arrPlanoContaTipoMesD = new List<PlanoContasTiposMes>();
        string tipo = string.Empty;
        string conciliadorasOS = Funcoes.retornaConciliadas(empresas);
        decimal totalReceita = 0;
        decimal totalDespesa = 0;

        try
        {
            foreach (int i in lstContas)
            {
                // A center is treated as revenue only when ReceitaDespesa is "R"; any other value,
                // including an empty one, counts as expense.
                tipo = Funcoes.Nz(Funcoes.Pesquisa("ReceitaDespesa", "CentroResultados", "CodInterno = " + i.ToString()), "").ToString();
                // Revenue nets Entrada minus Saída and expense nets Saída minus Entrada. For
                // example, entries of 500 and outflows of 200 give 300 for a revenue center.
                String sqlTotaseMes = "SELECT "+
                                        "MONTH(MovimentoCaixa.Movimento) AS Mes, " +
                                        (tipo.Equals("R") ? "SUM(Entrada) - SUM(Saída) AS Total " : "SUM(Saída) - SUM(Entrada) AS Total ")+
                              "FROM MovimentoCaixa" +
                                    " INNER JOIN SubContas ON MovimentoCaixa.CentroResultados = SubContas.CodInterno" +
                                    " INNER JOIN CentroResultados ON SubContas.CentroResultados = CentroResultados.CodInterno" +
                              " WHERE Origem = 'CX' AND Eliminado = 0 AND CentroResultados.CodInterno = "+i+" AND "+
                                    (semestre == 1 ? "MONTH(MovimentoCaixa.Movimento) >= 1 AND " : "MONTH(MovimentoCaixa.Movimento) > =7 AND ") +   
                                    (semestre == 1 ? "MONTH(MovimentoCaixa.Movimento) <= 6 AND " : "MONTH(MovimentoCaixa.Movimento) <= 12 AND " ) +
                                    "YEAR(MovimentoCaixa.Movimento) = " + ano + " AND "+
                                    "MovimentoCaixa.Empresa in "+conciliadorasOS+
                              "GROUP BY month(MovimentoCaixa.Movimento) "+
                              "ORDER BY month(MovimentoCaixa.Movimento)";
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(sqlTotaseMes,conn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Rows are not merged by month: two centers with values in the
                                // same month add two entries to the same list.
                                if (tipo.Equals("R"))
                                {
                                    totalReceita += Convert.ToDecimal(Funcoes.DbNull(dr, "Total"));

                                    PlanoContasTiposMes oResultMes;
                                    oResultMes = new PlanoContasTiposMes();
                                    oResultMes.mes = Funcoes.DbNull(dr, "Mes").ToString();
                                    oResultMes.tipo = "Receita";
                                    oResultMes.valor = Convert.ToDecimal(Funcoes.DbNull(dr, "Total"));
                                    plano.arrPlanoContaTipoMesR.Add(oResultMes);
                                }
                                else
                                {
                                    totalDespesa += Convert.ToDecimal(Funcoes.DbNull(dr, "Total"));
                                    
                                    PlanoContasTiposMes oResultMes;
                                    oResultMes = new PlanoContasTiposMes();
                                    oResultMes.mes = Funcoes.DbNull(dr, "Mes").ToString();
                                    oResultMes.tipo = "Despesa";
                                    oResultMes.valor = Convert.ToDecimal(Funcoes.DbNull(dr, "Total"));
                                    plano.arrPlanoContaTipoMesD.Add(oResultMes);
                                }
                            }
                        }
                    }
                }
            }

            // Both totals are always returned, Receita first, even when they are 0 or lstContas is
            // empty.
            PlanoContasTipos oResult;
            oResult = new PlanoContasTipos();
            oResult.tipo = "Receita";
            oResult.valor = totalReceita;
            plano.arrPlanoContaTipo.Add(oResult);
            oResult = new PlanoContasTipos();
            oResult.tipo = "Despesa";
            oResult.valor = totalDespesa;
            plano.arrPlanoContaTipo.Add(oResult);

            return plano;
        }
        catch (Exception ex)
        {
            // Only the message is kept, prefixed with the class and method name.
            throw new Exception("PlanoContas - retornaDadosPlanoConta\n"+ex.Message);
        }
    }
}
