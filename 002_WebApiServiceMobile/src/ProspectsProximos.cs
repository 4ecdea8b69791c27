using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

/// <summary>
/// The FluorineFx RemotingService attribute exposes the public methods to AMF remoting callers,
/// which pass filter objects in as ASObject dictionaries.
/// </summary>
[RemotingService()]
public class ProspectsProximos
{
    /// <summary>
    /// The public fields hold one result row of listaProspects. Each field is filled from the
    /// reader column with the matching meaning.
    /// </summary>
    public long codProspect;
    public String nomeProspect;
    public long vendedor;
    public String nomeVendedor;
    public DateTime dataCadastro;
    /// <summary>
    /// Holds the DataAção column. That column is the latest action's Data plus Hora plus 2, not the
    /// raw action date.
    /// </summary>
    public DateTime ultimaAcao;
    /// <summary>
    /// Probability of the prospect's most recent action. In listaProspects it is always at least
    /// the requested percentual.
    /// </summary>
    public double probabilidade;
    /// <summary>
    /// Returns active prospects (Status 'A') in the selected units whose latest-action probability
    /// is at least percentual, ordered by DataAção ascending. inativo = true also includes
    /// prospects flagged inactive. vendedor and gerente narrow the result by seller unless they are
    /// 0.
    /// </summary>
    public List<ProspectsProximos> listaProspects(List<ASObject> conciliadoras, int percentual, bool inativo, int vendedor, int gerente)
    {
        List<ProspectsProximos> lstProspect = new List<ProspectsProximos>();

        // Called on the list before the selected and codEmpresa keys are read, so the loop sees
        // the list as that call leaves it.
        Funcoes.retornaConciliadas(conciliadoras);
        // Starts as "0" so the IN list is never empty. If the selected companies map to units 3
        // and 5, the string becomes "0, 3, 5". If nothing is selected it stays "0".
        string empresas = "0";
        foreach (ASObject conciliadora in conciliadoras)
        {
            if (Convert.ToBoolean(conciliadora["selected"]))
            {
                // The unit code is the value Funcoes.Pesquisa returns for the Empresas row
                // matching this entry's codEmpresa. One lookup runs per selected entry.
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas",
                "CodEmpresa=" + Convert.ToInt64(conciliadora["codEmpresa"]), false));
                if (empresas.Equals(String.Empty))
                {
                    empresas = codUnidade.ToString();
                }
                else
                {
                    empresas = empresas + ", " + codUnidade.ToString();
                }
            }
        }

        String condVendedor = "";
        // 0 means every seller. Any other value keeps only prospects assigned to that seller code.
        if (vendedor != 0)
        {
            condVendedor = " AND Vendedor=" + vendedor + " ";
        }
        String condGerente = "";
        // Restricts prospects to sellers whose Gecom equals gerente, whose Tipo is 'V' in any case
        // and who are not marked inactive. 0 skips this filter.
        if (gerente != 0)
        {
            condGerente = " AND Vendedor IN (SELECT CodCliente "
                                            + "FROM Clientes "
                                            + "WHERE Gecom = " + gerente 
                                            + " AND UPPER(Tipo) = 'V' "
                                            + "AND Inativo <> 'true') ";
        }

        using (var conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (var cmd = new SqlCommand())
            {
                // Two correlated subqueries find each prospect's most recent ProspectsAçãoVendas
                // row (Top 1 by Data, Hora descending). One reads its Probabilidade and the other
                // reads Data+Hora+2 as DataAção. The same subquery appears again in the WHERE
                // clause for the percentual threshold. A prospect with no action gets NULL there,
                // fails the >= test and is left out. When inativo is false, the added
                // "isnull(inativo, 0) = 0 And" keeps only rows whose inativo is null or 0.
                cmd.CommandText = "Select CodProspect, Nome, Vendedor, (Select Nome From Clientes Where CodCliente=Prospects.Vendedor) As NomeVendedor, DataCadastro, (Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)) As Probabilidade, (Select P2.Data+P2.Hora+2 From ProspectsAçãoVendas As P2 Where P2.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)) As DataAção From Prospects Where Unidade in(" + empresas + ") And Status='A' And " + (inativo ? "" : "isnull(inativo, 0) = 0 And") + " (Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc))>=" + percentual + " "+ condVendedor + condGerente + "Order By DataAção";
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // Each row becomes a new ProspectsProximos, so the returned objects share no
                    // state with the service instance.
                    while (rd.Read())
                    {
                        ProspectsProximos prospectProximo = new ProspectsProximos();
                        // The values go through Convert.ToInt32 before being stored in the long
                        // fields.
                        prospectProximo.codProspect = Convert.ToInt32(Funcoes.DbNull(rd, "CodProspect"));
                        prospectProximo.nomeProspect = Convert.ToString(Funcoes.DbNull(rd, "Nome"));
                        prospectProximo.vendedor = Convert.ToInt32(Funcoes.DbNull(rd, "Vendedor"));
                        prospectProximo.nomeVendedor = Convert.ToString(Funcoes.DbNull(rd, "NomeVendedor"));
                        prospectProximo.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(rd, "DataCadastro"));
                        prospectProximo.ultimaAcao = Convert.ToDateTime(Funcoes.DbNull(rd, "DataAção"));
                        prospectProximo.probabilidade = Convert.ToDouble(Funcoes.DbNull(rd, "Probabilidade"));
                        lstProspect.Add(prospectProximo);
                    }
                }
            }
        }
        return lstProspect;
    }

    /// <summary>
    /// Counts the prospects of the selected units in five probability buckets. The result always
    /// has five IndicadoresGraficos entries, in the order they are added below. The inativo,
    /// vendedor and gerente filters work as in listaProspects.
    /// </summary>
    public List<IndicadoresGraficos> retornaIndicadores (List<ASObject> conciliadoras, bool inativo, int vendedor, int gerente)
    {
        List<IndicadoresGraficos> lstIndicadorsGraf = new List<IndicadoresGraficos>();

        Funcoes.retornaConciliadas(conciliadoras);
        // Builds the same "0, unit, unit" IN list as listaProspects.
        string empresas = "0";
        foreach (ASObject conciliadora in conciliadoras)
        {
            if (Convert.ToBoolean(conciliadora["selected"]))
            {
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas",
                "CodEmpresa=" + Convert.ToInt64(conciliadora["codEmpresa"]), false));
                if (empresas.Equals(String.Empty))
                {
                    empresas = codUnidade.ToString();
                }
                else
                {
                    empresas = empresas + ", " + codUnidade.ToString();
                }
            }
        }

        String condVendedor = "";
        if (vendedor != 0)
        {
            condVendedor = " AND Vendedor=" + vendedor + " ";
        }
        String condGerente = "";
        if (gerente != 0)
        {
            condGerente = " AND Vendedor IN (SELECT CodCliente "
                                            + "FROM Clientes "
                                            + "WHERE Gecom = " + gerente
                                            + " AND UPPER(Tipo) = 'V' "
                                            + "AND Inativo <> 'true') ";
        }

        // All five count queries run one after another on this single connection. Each reader is
        // disposed before the next command executes, because SqlClient allows only one open reader
        // per connection unless multiple active result sets are enabled.
        using (var conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            // A new IndicadoresGraficos is created per bucket and starts at 0 before its count is
            // added.
            IndicadoresGraficos indGraf = new IndicadoresGraficos();
            indGraf.indicador = "Não Iniciados (Sem Ação)";
            indGraf.valor = 0;
            using (var cmd = new SqlCommand())
            {
                // Not started: the prospect is neither Status 'C' nor 'X', and the latest-action
                // probability is NULL. This covers prospects with no action at all.
                cmd.CommandText = "Select Count(CodProspect) As Qtdade From Prospects Where Status<>'C' And " + (inativo ? "" : "isnull(inativo, 0) = 0 And") + " Status<>'X' And Unidade in(" + empresas + ") And (Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)) Is Null " + condVendedor + condGerente ;
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // COUNT returns exactly one row, so this loop adds the count once to the
                        // starting 0.
                        indGraf.valor = indGraf.valor + Convert.ToInt32(Funcoes.DbNull(rd, "Qtdade"));
                    }
                }
            }
            lstIndicadorsGraf.Add(indGraf);

            indGraf = new IndicadoresGraficos();
            indGraf.indicador = "Venda Perdida";
            indGraf.valor = 0;
            using (var cmd = new SqlCommand()) 
            {
                // Lost sale: the latest-action probability is exactly 0. Prospects without actions
                // compare as NULL and are not counted here.
                cmd.CommandText = "Select Count(CodProspect) As Qtdade From Prospects Where Status<>'C' And " + (inativo ? "" : "isnull(inativo, 0) = 0 And") + " Status<>'X' And Unidade in(" + empresas + ") And (Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc))=0 "+condVendedor+condGerente;
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        indGraf.valor = indGraf.valor + Convert.ToInt32(Funcoes.DbNull(rd, "Qtdade"));
                    }
                }
            }
            lstIndicadorsGraf.Add(indGraf);

            indGraf = new IndicadoresGraficos();
            indGraf.indicador = "Em Andamento (1 a 80% prob)";
            indGraf.valor = 0;
            using (var cmd = new SqlCommand()) 
            {
                // ISNULL turns a missing probability into 0, so prospects with no action fall
                // outside 1–80 and are counted only in the first bucket.
                cmd.CommandText = "Select Count(CodProspect) As Qtdade From Prospects Where Status<>'C' And " + (inativo ? "" : "isnull(inativo, 0) = 0 And") + " Status<>'X' And Unidade in (" + empresas + ") And Isnull((Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)),0) Between 1 And 80 " + condVendedor + condGerente;
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        indGraf.valor = indGraf.valor + Convert.ToInt32(Funcoes.DbNull(rd, "Qtdade"));
                    }
                }
            }
            lstIndicadorsGraf.Add(indGraf);

            indGraf = new IndicadoresGraficos();
            indGraf.indicador = "Venda Provável (81 a 99% prob)";
            indGraf.valor = 0;
            using (var cmd = new SqlCommand()) 
            {
                // Same as the previous bucket but for probabilities 81 to 99. A probability of 85
                // is counted here, not in 1–80.
                cmd.CommandText = "Select Count(CodProspect) As Qtdade From Prospects Where Status<>'C' And " + (inativo ? "" : "isnull(inativo, 0) = 0 And") + " Status<>'X' And Unidade in(" + empresas + ") And Isnull((Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)),0) Between 81 And 99 " + condVendedor + condGerente;
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        indGraf.valor = indGraf.valor + Convert.ToInt32(Funcoes.DbNull(rd, "Qtdade"));
                    }
                }
            }
            lstIndicadorsGraf.Add(indGraf);

            indGraf = new IndicadoresGraficos();
            indGraf.indicador = "Vendidos";
            indGraf.valor = 0;
            using (var cmd = new SqlCommand()) 
            {
                // Sold differs from the other buckets. It does not exclude Status 'X' and counts a
                // prospect when its latest probability is at least 100 or its Status is 'X'. An
                // 'X' prospect with probability 50 therefore counts here and in no other bucket,
                // because the other four exclude 'X'.
                cmd.CommandText = "Select Count(CodProspect) As Qtdade From Prospects Where Status<>'C' And " + (inativo ? "" : "isnull(inativo, 0) = 0 And") + " Unidade in(" + empresas + ") And (Isnull((Select P1.Probabilidade From ProspectsAçãoVendas As P1 Where P1.CodAção=(Select Top 1 CodAção From ProspectsAçãoVendas Where CodProspect=Prospects.CodProspect Order By Data Desc, Hora Desc)),0)>=100 Or Status='X') " + condVendedor + condGerente;
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        indGraf.valor = indGraf.valor + Convert.ToInt32(Funcoes.DbNull(rd, "Qtdade"));
                    }
                }
            }
            lstIndicadorsGraf.Add(indGraf);
        }
        // The list order matches the bucket order above.
        return lstIndicadorsGraf;
    }

    public List<Vendedores> listarVendedores(List<ASObject> conciliadoras){
        List<Vendedores> lstVendedores = new List<Vendedores>();
        Funcoes.retornaConciliadas(conciliadoras);
        string empresas = "0";
        foreach (ASObject conciliadora in conciliadoras)
        {
            if (Convert.ToBoolean(conciliadora["selected"]))
            {
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas",
                "CodEmpresa=" + Convert.ToInt64(conciliadora["codEmpresa"]), false));
                if (empresas.Equals(String.Empty))
                {
                    empresas = codUnidade.ToString();
                }
                else
                {
                    empresas = empresas + ", " + codUnidade.ToString();
                }
            }
        }
        Vendedores vend = new Vendedores();
        vend.codigo = 0;
        vend.nome = "TODOS";
        lstVendedores.Add(vend);

        using (var conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (var cmd = new SqlCommand())
            {
                // Compares Tipo to 'V' directly and applies no Inativo condition, so inactive
                // sellers of the selected units are listed too.
                cmd.CommandText = @"SELECT CodCliente, Nome    
                                    FROM Clientes 
                                    WHERE Tipo='V'
                                        AND Unidade IN (" + empresas + @")
                                    ORDER BY Nome";
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        vend = new Vendedores();
                        vend.codigo = Convert.ToInt32(Funcoes.DbNull(rd, "CodCliente"));
                        // Names are trimmed so padded values do not carry trailing spaces to the
                        // client.
                        vend.nome = Convert.ToString(Funcoes.DbNull(rd, "Nome")).Trim();
                        lstVendedores.Add(vend);
                    }
                }
            }
        }
        return lstVendedores;
    }

    public List<ProspectsProximos.Vendedores> listarGerentes(List<ASObject> conciliadoras)
    {
        List<ProspectsProximos.Vendedores> lstGerentes = new List<ProspectsProximos.Vendedores>();
        Funcoes.retornaConciliadas(conciliadoras);
        string empresas = "0";
        foreach (ASObject conciliadora in conciliadoras)
        {
            if (Convert.ToBoolean(conciliadora["selected"]))
            {
                long codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas",
                "CodEmpresa=" + Convert.ToInt64(conciliadora["codEmpresa"]), false));
                if (empresas.Equals(String.Empty))
                {
                    empresas = codUnidade.ToString();
                }
                else
                {
                    empresas = empresas + ", " + codUnidade.ToString();
                }
            }
        }
        Vendedores gerent = new Vendedores();
        gerent.codigo = 0;
        gerent.nome = "TODOS";
        lstGerentes.Add(gerent);

        using (var conn = new SqlConnection(Funcoes.ConnString(false)))
        {
            conn.Open();
            using (var cmd = new SqlCommand())
            {
                // The inner query keeps active 'V' clients that have any Gecom. The outer query
                // then requires the same client to be active and in one of the selected units.
                cmd.CommandText = @"SELECT CodCliente, Nome    
                                    FROM Clientes
                                    WHERE CodCliente IN (
	                                        SELECT CodCliente
	                                        FROM clientes
	                                        WHERE UPPER(Tipo) = 'V'
		                                        AND Inativo <> 'true'
		                                        AND Gecom IS NOT NULL
                                        ) 
                                        AND Inativo <> 'true'
                                        AND Unidade IN (" + empresas + @")
                                    ORDER BY Nome";
                cmd.Connection = conn;
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        gerent = new ProspectsProximos.Vendedores();
                        gerent.codigo = Convert.ToInt32(Funcoes.DbNull(rd, "CodCliente"));
                        gerent.nome = Convert.ToString(Funcoes.DbNull(rd, "Nome")).Trim();
                        lstGerentes.Add(gerent);
                    }
                }
            }
        }
        return lstGerentes;
    }

    public struct Vendedores{
        public int codigo;
        public String nome;
    }

}
