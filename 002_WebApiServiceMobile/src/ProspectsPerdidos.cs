/*
 * Reports active prospects taken as lost, meaning those whose most recent sales action has a
 * closing probability of zero. One method lists them filtered by date, vendor and manager, and the
 * other gives monthly counts for a chart. Both turn the client's selected companies into a
 * comma-separated list of units for an IN clause and build their SQL text directly from strings.
 * In every query, the latest action is the one first by Data and then by Hora, both descending.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

[RemotingService]
public class ProspectsPerdidos
{
    public long codProspect;
    public string nomeProspect;
    public long vendedor;
    public string nomeVendedor;
    public DateTime dataCadastro;
    /// <summary>
    /// Filled from the DataAção column, which the SQL computes from the latest action's Data and
    /// Hora plus a constant.
    /// </summary>
    public DateTime ultimaAcao;

    /// <summary>
    /// dataInicial and dataFinal are formatted as MM/dd/yyyy and widened to run from the start of
    /// the first day to the last second of the final day. A vendedor or gerente of zero means that
    /// filter is not applied. When both are non-zero, both conditions must hold.
    /// </summary>
    public List<ProspectsPerdidos> listaProspects(List<FluorineFx.ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal, int vendedor, int gerente)
    {
        string dataInicialSql = String.Format("{0:MM/dd/yyyy}", dataInicial);
        string dataFinalSql = String.Format("{0:MM/dd/yyyy}", dataFinal);
        List<ProspectsPerdidos> p = new List<ProspectsPerdidos>();
        // Funcoes.retornaConciliadas is called on the list before the selected flags are read from
        // it.
        Funcoes.retornaConciliadas(conciliadoras);
        // The unit list starts from "0", so the IN clause is never empty. Selecting companies
        // whose units are 3 and 5 yields "0, 3, 5".
        string unidade = "0";

        foreach (ASObject a in conciliadoras)
        {
            if (Convert.ToBoolean(a["selected"]))
            {
                long codEmpresa = Convert.ToInt64(a["codEmpresa"]);
                // One lookup runs per selected company. Two companies in the same unit add that
                // unit twice, which an IN list accepts.
                long unid = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa));

                if (unidade.Equals(String.Empty))
                {
                    unidade = unid.ToString();
                }
                else
                {
                    unidade += ", " + unid.ToString();
                }
            }
        }

        string vendCond = "";
        if (vendedor != 0)
        {
            vendCond = " AND Vendedor=" + vendedor + " ";
        }

        if (gerente != 0)
        {
            // The manager filter keeps vendors whose GeCom equals gerente, whose Tipo is V in
            // either case, and who are not flagged inactive.
            vendCond += String.Concat(" AND Vendedor IN (SELECT CodCliente FROM Clientes WHERE GeCom = ",gerente, " AND UPPER(Tipo) = 'V' AND Inativo <> 'true') ");
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();

            // Rows are ordered by DataAção, the computed latest action time. A prospect with no
            // actions is left out, because its probability subquery yields NULL and NULL never
            // equals zero.
            using (SqlCommand cmd = new SqlCommand())
            {
                //PREENCHE A LISTA DE PROSPECTS ATIVOS CUJA ÚLTIMA AÇÃO TEM PROBABILIDADE DE FECHAMENTO IGUAL A ZERO E DATA ENTRE AS DATAS INFORMADAS
                cmd.CommandText = "Select CodProspect, Nome, Vendedor, " +
                    "(Select Nome From Clientes Where CodCliente=Prospects.Vendedor) As NomeVendedor, DataCadastro, " +
                    "(Select P2.Data+P2.Hora+2 From ProspectsAçãoVendas As P2 Where P2.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)) As DataAção " +
                    "From Prospects Where Unidade in(" + unidade + ") And Status='A' And (Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc))=0 " +
                    "And (Select P2.Data+P2.Hora+2 From ProspectsAçãoVendas As P2 Where P2.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)) " +
                    "Between '" + dataInicialSql + " 00:00:00' And '" + dataFinalSql + " 23:59:59'" + vendCond +
                    "Order By DataAção";

                cmd.Connection = conn;

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ProspectsPerdidos pr = new ProspectsPerdidos();
                        pr.codProspect = Convert.ToInt32(Funcoes.DbNull(dr, "CodProspect"));
                        pr.nomeProspect = Convert.ToString(Funcoes.DbNull(dr, "Nome"));
                        pr.vendedor = Convert.ToInt32(Funcoes.DbNull(dr, "Vendedor"));
                        pr.nomeVendedor = Convert.ToString(Funcoes.DbNull(dr, "NomeVendedor"));
                        pr.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(dr, "DataCadastro"));
                        pr.ultimaAcao = Convert.ToDateTime(Funcoes.DbNull(dr, "DataAção"));
                        p.Add(pr);
                    }
                }
            }
        }

        return p;
    }

    //Popula lista de indicadores para o gráfico
    public List<IndicadoresGraficos> retornaIndicadores(List<FluorineFx.ASObject> conciliadoras)
    {
        // Counts lost prospects per month over roughly the last year, with one chart entry per
        // month that has any. The unit list is built the same way as in listaProspects.
        List<IndicadoresGraficos> indicadores = new List<IndicadoresGraficos>();
        Funcoes.retornaConciliadas(conciliadoras);
        string unidade = "0";

        foreach (ASObject a in conciliadoras)
        {
            if (Convert.ToBoolean(a["selected"]))
            {
                long codEmpresa = Convert.ToInt64(a["codEmpresa"]);
                long unid = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + codEmpresa));

                if (unidade.Equals(String.Empty))
                {
                    unidade = unid.ToString();
                }
                else
                {
                    unidade += ", " + unid.ToString();
                }
            }
        }

        //TRAZ RESULTADO DO ÚLTIMO ANO
        string dataMinimaSql = DateTime.Now.Month + "/01/" + (DateTime.Now.Year - 1);

        // The window starts on the first day of the current month one year back, written as
        // M/01/yyyy, so in month 7 of year Y it begins at 7/01/(Y-1). The filter uses the latest
        // action's Data column, while grouping and ordering use
        // dbo.fn_RetornaUltimaDataAcaoProspect.
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();

            using (SqlCommand cmd = new SqlCommand())
            {
                //TRAZ QUANTIDADE POR MÊS DE PROSPECTS ATIVOS CUJA ÚLTIMA AÇÃO TEM PROBABILIDADE DE FECHAMENTO IGUAL A ZERO
                cmd.CommandText = "Select Month(dbo.fn_RetornaUltimaDataAcaoProspect(Prospects.CodProspect)) As Mês, Year(dbo.fn_RetornaUltimaDataAcaoProspect(Prospects.CodProspect)) As Ano, COUNT(CodProspect) As Quantidade From Prospects " +
                    "Where Unidade in(" + unidade + ") And Status='A' And (Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc))=0 " +
                    "And (Select Data From ProspectsAçãoVendas Where CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc))>='" + dataMinimaSql + "' " +
                    "Group By Year(dbo.fn_RetornaUltimaDataAcaoProspect(Prospects.CodProspect)), Month(dbo.fn_RetornaUltimaDataAcaoProspect(Prospects.CodProspect)) Order By Year(dbo.fn_RetornaUltimaDataAcaoProspect(Prospects.CodProspect)), Month(dbo.fn_RetornaUltimaDataAcaoProspect(Prospects.CodProspect))";

                cmd.Connection = conn;

                //roda o comando SQL e guarda os dados na variavel dr
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        IndicadoresGraficos indicador = new IndicadoresGraficos();
                        string nomeMes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(dr, "Mês")));
                        // The label is the first three characters of the month name from
                        // Funcoes.nomeMes, then a slash and the year. The count is converted to
                        // double for the chart.
                        indicador.indicador = nomeMes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(dr, "Ano"));
                        indicador.quantidade = Convert.ToDouble(Funcoes.DbNull(dr, "Quantidade"));
                        indicadores.Add(indicador);
                    }
                }
            }
        }

        return indicadores;
    }
}
