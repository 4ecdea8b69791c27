/*
 * Builds a per-salesperson commercial performance report for a date range and a set of selected
 * units, and exposes it through a FluorineFx remoting service. listaVendedores first loads the
 * eligible salespeople into a list with every metric at zero. It then runs a series of aggregate
 * SQL queries, one connection each, and adds each result row into the list entry whose codVendedor
 * matches the row's Vendedor. Most queries come in pairs: one dates a budget by the OS sharing its
 * Planílha, the other by the first OS linked through OSImportação. A final pass drops salespeople
 * with no activity and computes the totals and goal percentages.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;


/// <summary>
/// FluorineFx uses this attribute to make the class callable as a remote service, so the public
/// fields below are also the shape of each returned report row.
/// </summary>
[RemotingService]
public class DesempenhoComercial {
    
    public Int64 codVendedor;
    public String vendedor;
    public DateTime dataCadastro;
    /// <summary>
    /// Whole months from DataCadastro to the server's current date, as computed by DateDiff(Month,
    /// ...) in the first query.
    /// </summary>
    public Int64 tempoMeses;
    /// <summary>
    /// Count of qualifying new-client budgets with Modalidade 'V', summed over both OS dating
    /// routes; qualifying means monitoring plus comodato plus additional services is above zero and
    /// ClienteNovo is nonzero.
    /// </summary>
    public Int64 clientesVenda;
    /// <summary>
    /// Same count as clientesVenda, but for budgets whose Modalidade is anything other than 'V'.
    /// </summary>
    public Int64 clientesComodato;
    /// <summary>
    /// Monthly monitoring plus comodato value of qualifying 'V' budgets, plus their
    /// additional-service totals, accumulated over both dating routes.
    /// </summary>
    public Double monitoraVenda;
    public Double monitoraComodato;
    /// <summary>
    /// Set only in the final pass, as monitoraVenda plus monitoraComodato.
    /// </summary>
    public Double monitoraTotal;
    /// <summary>
    /// Products, services and ValorCrea of qualifying budgets in status L, E or F, plus products
    /// and services of finished OSs that have no budget.
    /// </summary>
    public Double equipamentoVenda;
    /// <summary>
    /// Products, services and ValorCrea of budgets in status L, E or F that fail the new-client
    /// test, meaning the recurring value is zero or ClienteNovo is zero.
    /// </summary>
    public Double equipamentoVendaDireta;
    /// <summary>
    /// TotalLíquido of products with CobraLocado=0 on budgets whose Modalidade is not 'V'.
    /// </summary>
    public Double equipamentoComodato;
    /// <summary>
    /// Set only in the final pass, as the sum of the three equipment fields.
    /// </summary>
    public Double equipamentoTotal;
    /// <summary>
    /// Sales goal summed from PrevisãoVendas.Vendas for months inside the range; metaClientes comes
    /// the same way from the Monitoramento column.
    /// </summary>
    public Double metaVenda;
    public Double metaClientes;
    /// <summary>
    /// equipamentoTotal as a percentage of metaVenda, or 100 when there is no goal;
    /// percentualMetaClientes does the same with monitoraTotal and metaClientes.
    /// </summary>
    public Double percentualMetaVenda;
    public Double percentualMetaClientes;
    
    /// <summary>
    /// Returns one entry per salesperson with activity or goals in the range, in name order. A
    /// nonzero vendedor narrows the report to that salesperson. A nonzero gerente narrows it to
    /// that manager's clients and budgets. When both are nonzero, the salesperson list keeps anyone
    /// matching either filter, but the budget queries filter by the manager only.
    /// </summary>
    public List<DesempenhoComercial> listaVendedores(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal, Int32 vendedor, Int32 gerente) {
        List<DesempenhoComercial> lista = new List<DesempenhoComercial>();
        // This text is concatenated directly after every "Empresa In" below, so it must already
        // form a valid SQL list.
        String codConciliadoras = Funcoes.retornaConciliadas(conciliadoras);
        
        // Both bounds become month-first literals; every query appends 00:00:00 to di and 23:59:59
        // to df, so the whole final day is included.
        String di = String.Format("{0:MM/dd/yyyy}", dataInicial);
        String df = String.Format("{0:MM/dd/yyyy}", dataFinal);
              
        // Unit codes for the Clientes.Unidade IN filter. The string starts as "0", so with
        // selected entries whose lookups return 3 and 7 it becomes "0, 3, 7".
        String empresas = "0";
        foreach (ASObject usr in conciliadoras) {
            // Only entries flagged selected contribute, and each one's codEmpresa is turned into
            // the value Funcoes.Pesquisa returns for Unidade from Empresas.
            Boolean selected = Convert.ToBoolean(usr["selected"]);
            if (selected) {
                Int64 codEmpresa = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt64(usr["codEmpresa"]), false));
                if (empresas.Equals(String.Empty)) {
                    empresas = codEmpresa.ToString();
                }
                else {
                    empresas += ", " + codEmpresa.ToString();
                }
            }
        }
        
        String whereGerente = "";
        String whereGerenteOrcamento = "";            
        // Two filters are built here. whereGerente restricts the Clientes query, and
        // whereGerenteOrcamento restricts most of the Orçamentos queries. Both stay empty when
        // vendedor and gerente are zero, so no restriction is added.
        if (vendedor != 0 || gerente != 0) {
            if (vendedor != 0) {
                // Example: vendedor 5 and gerente 0 give " AND (CodCliente=5 ) " and " AND
                // Orçamentos.Vendedor = 5 ".
                whereGerente = "CodCliente=" + vendedor + " ";
                whereGerenteOrcamento = " AND Orçamentos.Vendedor = " + vendedor + " ";
            }
            if (gerente != 0) {
                // When vendedor is also set, the manager conditions are ORed onto the salesperson
                // condition, which widens the list rather than narrowing it.
                if (whereGerente != "") {
                    whereGerente += " OR ";
                }                            
                // Admits the manager's own clients, and also anyone who was the Vendedor on one of
                // the manager's budgets in the selected companies whose OS opened inside the date
                // range.
                whereGerente += "CodCliente IN (SELECT CodCliente FROM Clientes WHERE GeCom = " + gerente + ") OR (CodCliente IN" +
                    " (SELECT Vendedor FROM Orçamentos WHERE GeCom = " + gerente + " AND Orçamentos.Empresa In " + codConciliadoras + "And(Select DataAbertura From OSs Where Planílha = Orçamentos.Planílha) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59'))";
                // This assignment replaces any vendedor clause, so with both arguments set the
                // budget queries filter only by GeCom.
                whereGerenteOrcamento = " AND Orçamentos.GeCom = " + gerente + " ";
            }                  
            // Wrapping in parentheses keeps the ORs from escaping the preceding AND conditions.
            whereGerente = " AND (" + whereGerente + ") ";
        }
        
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Salespeople are Clientes rows with Tipo 'V' that are not inactive. The Order By
                // Nome sets the order of the returned list, because the later removals keep
                // relative order.
                comm.CommandText = "Select CodCliente, Nome, DataCadastro, DateDiff(Month, DataCadastro, GetDate()) As TempoCadastro From Clientes Where Tipo='V' AND ISNULL(Inativo,0) = 0 AND Unidade in(" + empresas + ") " + whereGerente + " Order By Nome";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        DesempenhoComercial item = new DesempenhoComercial();
                        item.codVendedor = Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
                        item.vendedor = Convert.ToString(Funcoes.DbNull(reader, "Nome"));
                        item.dataCadastro = Convert.ToDateTime(Funcoes.DbNull(reader, "DataCadastro"));
                        item.tempoMeses = Convert.ToInt32(Funcoes.DbNull(reader, "TempoCadastro"));
                        // Metrics start at zero so that every later query can accumulate with +=
                        // across paired queries.
                        item.clientesVenda = 0;
                        item.clientesComodato = 0;
                        item.monitoraVenda = 0;
                        item.monitoraComodato = 0;
                        item.monitoraTotal = 0;
                        item.metaClientes = 0;
                        item.percentualMetaClientes = 0;
                        item.equipamentoVenda = 0;
                        item.metaVenda = 0;
                        item.percentualMetaVenda = 0;
                        item.equipamentoComodato = 0;
                        lista.Add(item);
                    }
                }
            }
        }
                                        
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Per salesperson, this counts qualifying new-client budgets split by Modalidade
                // 'V' versus other, and sums their monitoring plus comodato by the same split.
                // Each budget is dated by the DataAbertura of the OS with the same Planílha.
                comm.CommandText = "Select Vendedor, Sum(Case Modalidade When 'V' Then 1 Else 0 End) As Vendidos, Sum(Case Modalidade When 'V' Then 0 Else 1 End) As Locados, Sum(Case Modalidade When 'V' Then isnull(valormonitoramento,0)+isnull([valorcomodato],0) Else 0 End) As VendidosMensal, Sum(Case Modalidade When 'V' Then 0 Else isnull(valormonitoramento,0)+isnull([valorcomodato],0) End) As LocadosMensal From Orçamentos Where ( (isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Planílha=Orçamentos.Planílha) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        // A row updates only the first list entry with a matching code; rows for
                        // salespeople outside the list are ignored. This also covers the queries
                        // that lack the vendedor or company filters.
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.clientesVenda += Convert.ToInt32(Funcoes.DbNull(reader, "Vendidos"));
                                item.clientesComodato += Convert.ToInt32(Funcoes.DbNull(reader, "Locados"));
                                item.monitoraVenda += Convert.ToInt32(Funcoes.DbNull(reader, "VendidosMensal"));
                                item.monitoraComodato += Convert.ToInt32(Funcoes.DbNull(reader, "LocadosMensal"));
                                break;
                            }
                        }
                    }
                }
            }
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Returns one ungrouped row per qualifying budget that has additional services.
                // Each row's service total is added to the 'V' or non-'V' monitoring field, so
                // these totals come on top of the recurring values added just before.
                comm.CommandText = "Select Vendedor, Modalidade, Isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0) As TAdionais From Orçamentos Where ( (isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Planílha=Orçamentos.Planílha) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "And Isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0)>0";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                if (Convert.ToString(Funcoes.DbNull(reader, "Modalidade")) == "V") {
                                    item.monitoraVenda += Convert.ToInt32(Funcoes.DbNull(reader, "TAdionais"));
                                }
                                else {
                                    item.monitoraComodato += Convert.ToInt32(Funcoes.DbNull(reader, "TAdionais"));
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {                                
                // Same aggregates as the first budget query, but the OS date comes from the first
                // OSImportação link for the budget (lowest CodInterno). The results add into the
                // same fields.
                comm.CommandText = "Select Vendedor, Sum(Case Modalidade When 'V' Then 1 Else 0 End) As Vendidos, Sum(Case Modalidade When 'V' Then 0 Else 1 End) As Locados, Sum(Case Modalidade When 'V' Then isnull(valormonitoramento,0)+isnull([valorcomodato],0) Else 0 End) As VendidosMensal, Sum(Case Modalidade When 'V' Then 0 Else isnull(valormonitoramento,0)+isnull([valorcomodato],0) End) As LocadosMensal From Orçamentos Where ((IsNull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Planílha=(Select Top 1 PlanílhaOS From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.clientesVenda += Convert.ToInt32(Funcoes.DbNull(reader, "Vendidos"));
                                item.clientesComodato += Convert.ToInt32(Funcoes.DbNull(reader, "Locados"));
                                item.monitoraVenda += Convert.ToInt32(Funcoes.DbNull(reader, "VendidosMensal"));
                                item.monitoraComodato += Convert.ToInt32(Funcoes.DbNull(reader, "LocadosMensal"));
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Additional-service counterpart of the query above, using the same OSImportação
                // dating.
                comm.CommandText = "Select Vendedor, Modalidade, isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0) As TAdionais From Orçamentos Where ((IsNull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Planílha=(Select Top 1 PlanílhaOS From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "And isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0)>0";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                if (Convert.ToString(Funcoes.DbNull(reader, "Modalidade")) == "V") {
                                    item.monitoraVenda += Convert.ToInt32(Funcoes.DbNull(reader, "TAdionais"));
                                }
                                else {
                                    item.monitoraComodato += Convert.ToInt32(Funcoes.DbNull(reader, "TAdionais"));
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Equipment sales from qualifying new-client budgets in status L, E or F. The
                // dating OS must not have Tipo 'R'.
                comm.CommandText = "Select Vendedor, Sum(TotalProdutos+TotalServiços+ValorCrea) As VlrVendas From Orçamentos Where ( (isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And (Status='L' Or Status='E' Or Status='F') And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Tipo<>'R' And Planílha=Orçamentos.Planílha) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoVenda += Convert.ToInt32(Funcoes.DbNull(reader, "VlrVendas"));
                                break;
                            }
                        }
                    }
                }
            }
        }        

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Same equipment sum, dated through the first OSImportação link, and also added
                // into equipamentoVenda.
                comm.CommandText = "Select Vendedor, Sum(TotalProdutos+TotalServiços+ValorCrea) As VlrVendas From Orçamentos Where ( (isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And (Status='L' Or Status='E' Or Status='F') And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Tipo<>'R' And Planílha=(Select Top 1 PlanílhaOS From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoVenda += Convert.ToInt32(Funcoes.DbNull(reader, "VlrVendas"));
                                break;
                            }
                        }
                    }
                }
            }
        }        

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // The complementary budget condition selects budgets with no recurring value or no
                // new client. Their totals go to equipamentoVendaDireta instead of
                // equipamentoVenda.
                comm.CommandText = "Select Vendedor, Sum(TotalProdutos+TotalServiços+ValorCrea) As VlrVendas From Orçamentos Where ((IsNull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))=0 Or Isnull(ClienteNovo,0)=0 ) And (Status='L' Or Status='E' Or Status='F') And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Tipo<>'R' And Planílha=Orçamentos.Planílha) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoVendaDireta += Convert.ToInt32(Funcoes.DbNull(reader, "VlrVendas"));
                                break;
                            }
                        }
                    }
                }
            }
        }        

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Complementary direct-sale sum, dated through the first OSImportação link.
                comm.CommandText = "Select Vendedor, Sum(TotalProdutos+TotalServiços+ValorCrea) VlrVendas From Orçamentos Where ((isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))=0 Or Isnull(ClienteNovo,0)=0 ) And (Status='L' Or Status='E' Or Status='F') And Empresa In " + codConciliadoras + " And (Select DataAbertura From OSs Where Tipo<>'R' And Planílha=(Select Top 1 PlanílhaOS From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' " + whereGerenteOrcamento + "Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoVendaDireta += Convert.ToInt32(Funcoes.DbNull(reader, "VlrVendas"));
                                break;
                            }
                        }
                    }
                }
            }
        }        
                        
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Sums net product value on non-'V' budgets where CobraLocado is zero, grouped by
                // the budget's Vendedor and dated by the OS sharing the Planílha.
                comm.CommandText = @"Select Vendedor, Sum(TotalLíquido) As Comodato 
                                        From OrçamentosProdutos 
                                        Inner Join Orçamentos On Orçamentos.Planílha=OrçamentosProdutos.Planílha AND Orçamentos.Modalidade <> 'V'
                                    Where CobraLocado=0 " + whereGerenteOrcamento + " And " +
                                        " (Status='L' Or Status='E' Or Status='F') And Empresa In " + codConciliadoras + " And " +
                                        "(Select DataAbertura " +
                                            "From OSs " +
                                            "Where Tipo<>'R' And Planílha=Orçamentos.Planílha) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoComodato += Convert.ToInt32(Funcoes.DbNull(reader, "Comodato"));
                                break;
                            }
                        }
                    }
                }
            }
        }        
        
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Same comodato equipment sum, dated through the first OSImportação link for each
                // budget.
                comm.CommandText = @"Select Vendedor, Sum(TotalLíquido) As Comodato 
                                        From OrçamentosProdutos 
                                        Inner Join Orçamentos On Orçamentos.Planílha=OrçamentosProdutos.Planílha AND Orçamentos.Modalidade <> 'V'
                                    Where CobraLocado=0 " + whereGerenteOrcamento + " And (Status='L' Or Status='E' Or Status='F') And Empresa In " + codConciliadoras + " And " +
                                        "(Select DataAbertura " +
                                            "From OSs " +
                                           "Where Tipo<>'R' And " +
                                                "Planílha=(Select Top 1 PlanílhaOS " +
                                                            "From OSImportação " +
                                                            "Where PlanílhaOrçamento=Orçamentos.Planílha " +
                                                            "Order By CodInterno)) BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' Group By Vendedor";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoComodato += Convert.ToInt32(Funcoes.DbNull(reader, "Comodato"));
                                break;
                            }
                        }
                    }
                }
            }
        }        
        
        //BUSCA OS VENDA DIRETA DAS OS
        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Finished OSs without a budget that have product or service totals add both
                // totals to equipamentoVenda. The date filter uses the OS's own DataAbertura.
                comm.CommandText = @"SELECT Vendedor, Sum(TotalProdutos) As Produtos, Sum(TotalServiços) As Servicos FROM OSs WHERE Orçamento IS NULL AND
                (TotalProdutos > 0 OR TotalServiços > 0) AND Status = 'F' AND Empresa In " + codConciliadoras + (gerente != 0 ? " AND Gecom = @Gerente" : "") + " AND DataAbertura BETWEEN '" + di + " 00:00:00' And '" + df + " 23:59:59' GROUP BY Vendedor";
                // The parameter is always added, but it is referenced only when gerente is nonzero
                // and the GeCom clause is present in the text.
                comm.Parameters.AddWithValue("@Gerente", gerente);

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.equipamentoVenda += Convert.ToInt32(Funcoes.DbNull(reader, "Produtos"));
                                item.equipamentoVenda += Convert.ToInt32(Funcoes.DbNull(reader, "Servicos"));
                                break;
                            }
                        }
                    }
                }
            }
        }        

        using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
            conn.Open();                        
            using (SqlCommand comm = new SqlCommand()) {
                // Goal rows store month and year separately; the month-first string Mês/01/Ano
                // places each goal on its month's first day for the range check. Only groups with
                // a positive Vendas or Monitoramento sum are returned, and there is no company or
                // manager filter.
                comm.CommandText = "Select Vendedor, Sum(Vendas) As Vendas, Sum(Monitoramento) As Monitoramento From PrevisãoVendas Where Cast(Cast(Mês As nvarchar)+'/01/'+Cast(Ano As nvarchar) As DateTime) Between '" + di + " 00:00:00' And '" + df + " 23:59:59' Group By Vendedor Having Sum(Vendas)>0 Or Sum(Monitoramento)>0";

                comm.Connection = conn;
                using (SqlDataReader reader = comm.ExecuteReader()) {
                    while (reader.Read()) {
                        foreach (DesempenhoComercial item in lista) {
                            if (item.codVendedor == Convert.ToInt32(Funcoes.DbNull(reader, "Vendedor"))) {
                                item.metaVenda += Convert.ToInt32(Funcoes.DbNull(reader, "Vendas"));
                                item.metaClientes += Convert.ToInt32(Funcoes.DbNull(reader, "Monitoramento"));
                                break;
                            }
                        }
                    }
                }
            }
        }        

        for (int i = 0; i < lista.Count; i++) {
            DesempenhoComercial item = lista[i];
            // An entry is kept only if at least one collected metric is positive. Totals and
            // percentages are computed only for kept entries.
            if (item.clientesVenda > 0 || item.clientesComodato > 0 || item.monitoraVenda > 0 || item.monitoraComodato > 0 || item.equipamentoVenda > 0 || item.equipamentoVendaDireta > 0 || item.equipamentoComodato > 0 || item.metaVenda > 0 || item.metaClientes > 0) {
                item.monitoraTotal = item.monitoraVenda+item.monitoraComodato;
                item.equipamentoTotal = item.equipamentoVenda+item.equipamentoVendaDireta+item.equipamentoComodato;

                if (item.metaVenda > 0) {
                    // Example: equipamentoTotal 15000 against metaVenda 20000 gives 75; a result
                    // above 100 means the goal was exceeded.
                    item.percentualMetaVenda = (item.equipamentoTotal/item.metaVenda)*100;
                }
                else {
                   // With no sales goal, the percentage is reported as fully met.
                   item.percentualMetaVenda = 100; 
                }
                if (item.metaClientes > 0) {
                    item.percentualMetaClientes = (item.monitoraTotal/item.metaClientes)*100;
                }
                else {
                    item.percentualMetaClientes = 100;
                }
            }
            else {
                // Setting i to -1 restarts the scan at index 0 after the loop's increment. Entries
                // already processed are recomputed with identical results, because totals and
                // percentages are assigned rather than accumulated.
                lista.RemoveAt(i);
                i = -1;
            }
        }                        
                
        return lista;
    }
}
