/*
 * Builds sales dashboard figures for a set of companies by running SQL aggregates over the
 * Orçamentos tables and a sales-forecast table. Each public method turns the company list into a
 * filter with Funcoes.retornaConciliadas, looks up those companies' Unidade, and picks one of two
 * filter rules depending on whether that unit lies in 302..310. retornaValorPercentual returns one
 * object for a single figure with this month's total, a rise-over-last-month flag and percent of
 * target; retornaValorPercentualFull calls it for both supported kinds, and retornaVendasMes
 * returns one object per seller from a single grouped query. The class is both the remoting
 * service and its result type: results are new Widgets instances whose public fields carry the
 * values, and no state is kept between calls.
 */
using System;
using System.Data.SqlClient;
using FluorineFx;

namespace WebApiServiceMobile
{
    /// <summary>
    /// The FluorineFx attribute exposes the public methods to remoting clients, and the returned
    /// Widgets objects travel back to them with their public fields.
    /// </summary>
    [RemotingService]
    public class Widgets
    {
        /// <summary>
        /// Current-month total: installation or monthly-service sum in retornaValorPercentual, and
        /// a seller's installation sum in retornaVendasMes.
        /// </summary>
        public decimal widValor;
        public decimal widPercent;
        public decimal widMeta;
        /// <summary>
        /// Seller code, filled only by retornaVendasMes.
        /// </summary>
        public int widVendedor;
        /// <summary>
        /// Per-seller monthly amount from the view, which already includes TotalServAd; filled only
        /// by retornaVendasMes.
        /// </summary>
        public decimal widValorMensal;
        /// <summary>
        /// The seller's own Monitoramento and Vendas forecast for the current month; filled only by
        /// retornaVendasMes.
        /// </summary>
        public decimal widMetaMonitoramento;
        public decimal widMetaVendas;

        /// <summary>
        /// tipo selects the figure: "servicoMensal" or "instalacao". Any other value returns a
        /// fresh object with default fields, so widTipo stays empty and widMaior stays true.
        /// </summary>
        public Widgets retornaValorPercentual(string tipo, System.Collections.Generic.List<ASObject> empCodigos)
        {
            // Results go into a new instance; the fields of the service object itself are not
            // touched.
            Widgets r = new Widgets();
            decimal vlrMaior = 0;
            decimal vlrMenor = 0;
            decimal vlrMeta = 0;
            try
            {
                // The returned string is placed right after "In" in every query, so it is the
                // company filter for all sums below.
                string vwConciliadas = Funcoes.retornaConciliadas(empCodigos);
                // The "0" given to Nz is the fallback passed on to the integer conversion, so
                // iUnidade ends up 0 when no unit is returned.
                int iUnidade = Convert.ToInt32(Funcoes.Nz(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa in " + vwConciliadas), "0"));
                // Inclusive range check: units 302 through 310 use the stricter rule (status L, F
                // or E, an entry in OSImportação or OSs, dated by liberação), and every other
                // unit, including 0, uses status not A or C dated by Fechamento.
                bool comparaVendas = iUnidade >= 302 && iUnidade <= 310;
                switch (tipo)
                {
                    // Monthly figure: monitoring plus comodato from Orçamentos, plus the
                    // separately summed ValorServiço of additional services, for this month
                    // (maior) and last month (menor). Last month comes from AddMonths(-1), so in
                    // January both month and year roll back, for example to 12 of the prior year.
                    case "servicoMensal":
                        // Both branches use the same target: the sum of Monitoramento in
                        // PrevisãoVendas for this month over sellers whose Clientes.Unidade equals
                        // iUnidade. Only the order filter and its date column differ.
                        if (comparaVendas)
                        {
                            //maior
                            vlrMaior = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(ValorMonitoramento,0)+Isnull(ValorComodato,0)", "Orçamentos", "Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha),0)>0 Or Isnull((Select CodInterno From OSs Where Planílha=Orçamentos.Planílha),0)>0) And  Empresa In " + vwConciliadas + " And Month(liberação)=" + DateTime.Now.Month + " And Year(liberação)=" + DateTime.Now.Year), "0"));
                            //menor
                            vlrMenor = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(ValorMonitoramento,0)+Isnull(ValorComodato,0)", "Orçamentos", "Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha),0)>0 Or Isnull((Select CodInterno From OSs Where Planílha=Orçamentos.Planílha),0)>0) And  Empresa In " + vwConciliadas + " And Month(liberação)=" + DateTime.Now.AddMonths(-1).Month + " And Year(liberação)=" + DateTime.Now.AddMonths(-1).Year), "0"));
                            //Incluir serviço adicional atual //maior
                            vlrMaior = vlrMaior + Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(ValorServiço)", "OrçamentosServiçosAdicionais Inner Join Orçamentos On Orçamentos.Planílha=OrçamentosServiçosAdicionais.Planílha", "Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha),0)>0 Or Isnull((Select CodInterno From OSs Where Planílha=Orçamentos.Planílha),0)>0) And  Empresa In " + vwConciliadas + " And Month(liberação)=" + DateTime.Now.Month + " And Year(liberação)=" + DateTime.Now.Year), "0"));
                            //Incluir serviço adicional anterior //menor
                            vlrMenor = vlrMenor + Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(ValorServiço)", "OrçamentosServiçosAdicionais Inner Join Orçamentos On Orçamentos.Planílha=OrçamentosServiçosAdicionais.Planílha", "Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha),0)>0 Or Isnull((Select CodInterno From OSs Where Planílha=Orçamentos.Planílha),0)>0) And  Empresa In" + vwConciliadas + " And Month(liberação)=" + DateTime.Now.AddMonths(-1).Month + " And Year(liberação)=" + DateTime.Now.AddMonths(-1).Year), "0"));
                            //meta
                            vlrMeta = Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(Monitoramento)", "PrevisãoVendas", "Mês=" + DateTime.Now.Month + " And Ano=" + DateTime.Now.Year + " And (Select Unidade From Clientes Where CodCliente=PrevisãoVendas.Vendedor)=" + iUnidade), "0"));
                        }
                        else
                        {
                            //maior
                            vlrMaior = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(ValorMonitoramento,0)+Isnull(ValorComodato,0)", "Orçamentos", "Status Not In('A','C') And  Empresa In " + vwConciliadas + " And Month(Fechamento)=" + DateTime.Now.Month + " And Year(Fechamento)=" + DateTime.Now.Year), "0"));
                            //menor
                            vlrMenor = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(ValorMonitoramento,0)+Isnull(ValorComodato,0)", "Orçamentos", "Status Not In('A','C') And  Empresa In " + vwConciliadas + " And Month(Fechamento)=" + DateTime.Now.AddMonths(-1).Month + " And Year(Fechamento)=" + DateTime.Now.AddMonths(-1).Year), "0"));
                            //Incluir serviço adicional atual //maior
                            vlrMaior = vlrMaior + Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(ValorServiço)", "OrçamentosServiçosAdicionais Inner Join Orçamentos On Orçamentos.Planílha=OrçamentosServiçosAdicionais.Planílha", "Status Not In('A','C') And  Empresa In " + vwConciliadas + " And Month(Fechamento)=" + DateTime.Now.Month + " And Year(Fechamento)=" + DateTime.Now.Year), "0"));
                            //Incluir serviço adicional anterior //menor
                            vlrMenor = vlrMenor + Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(ValorServiço)", "OrçamentosServiçosAdicionais Inner Join Orçamentos On Orçamentos.Planílha=OrçamentosServiçosAdicionais.Planílha", "Status Not In('A','C') And  Empresa In " + vwConciliadas + " And Month(Fechamento)=" + DateTime.Now.AddMonths(-1).Month + " And Year(Fechamento)=" + DateTime.Now.AddMonths(-1).Year), "0"));
                            //META
                            vlrMeta = Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(Monitoramento)", "PrevisãoVendas", "Mês=" + DateTime.Now.Month + " And Ano=" + DateTime.Now.Year + " And (Select Unidade From Clientes Where CodCliente=PrevisãoVendas.Vendedor)=" + iUnidade), "0"));
                        }
                        break;
                    // Installation figure: products, services and ValorCrea summed for this month
                    // and last month. No additional-service amounts are added here, and the target
                    // is the Vendas column instead of Monitoramento.
                    case "instalacao":
                        if (comparaVendas)
                        {
                            //maior
                            vlrMaior = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(TotalProdutos,0)+Isnull(TotalServiços,0)+Isnull(ValorCrea,0)", "Orçamentos", "Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha),0)>0 Or Isnull((Select CodInterno From OSs Where Planílha=Orçamentos.Planílha),0)>0) And  Empresa In " + vwConciliadas + " And Month(liberação)=" + DateTime.Now.Month + " And Year(liberação)=" + DateTime.Now.Year), "0"));
                            //menor
                            vlrMenor = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(TotalProdutos,0)+Isnull(TotalServiços,0)+Isnull(ValorCrea,0)", "Orçamentos", "Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha),0)>0 Or Isnull((Select CodInterno From OSs Where Planílha=Orçamentos.Planílha),0)>0) And  Empresa In " + vwConciliadas + " And Month(liberação)=" + DateTime.Now.AddMonths(-1).Month + " And Year(liberação)=" + DateTime.Now.AddMonths(-1).Year), "0"));
                            //meta
                            vlrMeta = Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(Vendas)", "PrevisãoVendas", "Mês=" + DateTime.Now.Month + " And Ano=" + DateTime.Now.Year + " And (Select Unidade From Clientes Where CodCliente=PrevisãoVendas.Vendedor)=" + iUnidade), "0"));
                        }
                        else
                        {
                            //maior
                            vlrMaior = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(TotalProdutos,0)+Isnull(TotalServiços,0)+Isnull(ValorCrea,0)", "Orçamentos", "Status Not In('A','C') And  Empresa In " + vwConciliadas + " And Month(Fechamento)=" + DateTime.Now.Month + " And Year(Fechamento)=" + DateTime.Now.Year), "0"));
                            //menor
                            vlrMenor = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Isnull(TotalProdutos,0)+Isnull(TotalServiços,0)+Isnull(ValorCrea,0)", "Orçamentos", "Status Not In('A','C') And  Empresa In " + vwConciliadas + " And Month(Fechamento)=" + DateTime.Now.AddMonths(-1).Month + " And Year(Fechamento)=" + DateTime.Now.AddMonths(-1).Year), "0"));
                            //META
                            vlrMeta = Convert.ToDecimal(Funcoes.Nz(Funcoes.Pesquisa("Sum(Vendas)", "PrevisãoVendas", "Mês=" + DateTime.Now.Month + " And Ano=" + DateTime.Now.Year + " And (Select Unidade From Clientes Where CodCliente=PrevisãoVendas.Vendedor)=" + iUnidade), "0"));
                        }
                        break;
                    default:
                        // Unknown tipo values return before any comparison or percentage is set,
                        // and no exception is raised.
                        return r;
                }
                // Only a strictly higher current total counts as a rise; equal totals give false.
                r.widMaior = vlrMaior > vlrMenor;
                // A zero target gives 0 instead of a DivideByZeroException. Otherwise, for example
                // 7500 against a target of 10000 gives 75. Math.Round on a decimal rounds halves
                // to even, so 62.5 becomes 62 and 63.5 becomes 64.
                r.widPercent = (vlrMeta == 0) ? 0 : Math.Round((vlrMaior / vlrMeta) * 100, 0);
                r.widValor = vlrMaior;
                r.widTipo = tipo;
                r.widMeta = vlrMeta;
                return r;
            }
            catch (Exception e)
            {
                // Only the message of the caught exception is kept, under this method-name prefix.
                throw new Exception("Widgets - retornaValorPercentual()\n" + e.Message);
            }
        }

        /// <summary>
        /// Always returns the monthly-service result first and the installation result second.
        /// There is no catch here, so an exception from either call propagates and no partial list
        /// comes back.
        /// </summary>
        public System.Collections.Generic.List<Widgets> retornaValorPercentualFull(System.Collections.Generic.List<ASObject> empCodigos)
        {
            System.Collections.Generic.List<Widgets> wl = new System.Collections.Generic.List<Widgets>();
            // mensalidade
            Widgets w = new Widgets();
            w = this.retornaValorPercentual("servicoMensal", empCodigos);
            wl.Add(w);
            // instalacao
            w = new Widgets();
            w = this.retornaValorPercentual("instalacao", empCodigos);
            wl.Add(w);
            return wl;
        }

        /// <summary>
        /// These fields are filled only by retornaValorPercentual; widMaior starts as true, so
        /// objects from retornaVendasMes and the default case always report true.
        /// </summary>
        public string widTipo = string.Empty;
        public string widNome = string.Empty;
        public bool widMaior = true;
        
        /// <summary>
        /// Returns one object per seller for the current calendar month, in ascending order of
        /// installation sum. An empty list means no matching orders, not an error.
        /// </summary>
        public System.Collections.Generic.List<Widgets> retornaVendasMes(System.Collections.Generic.List<ASObject> empCodigos)
        {
            System.Collections.Generic.List<Widgets> listW = new System.Collections.Generic.List<Widgets>();
            try
            {
                string vwConciliadas = Funcoes.retornaConciliadas(empCodigos);
                int iUnidade = Convert.ToInt32(Funcoes.Nz(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa in " + vwConciliadas), "0"));
                // Same unit rule as in retornaValorPercentual, so the two methods agree on which
                // orders count.
                bool comparaVendas = iUnidade >= 302 && iUnidade <= 310;
                string SQLPesquisa = string.Empty;

                // Both queries read View_OrçamentosServAD grouped by Vendedor. The Vendas and
                // Monitoramento targets and Nome come from correlated subqueries with top 1, so a
                // seller with no forecast row for this month gets NULL in those columns.
                if (comparaVendas)
                {
                    // The month window runs from day 1 at 00:00:00 to the last day at 23:59:59
                    // taken from DaysInMonth. For February 2024 that is 02/01/2024 00:00:00 to
                    // 02/29/2024 23:59:59, applied here to Liberação. Ties in installation sum are
                    // broken by seller code.
                    SQLPesquisa = "SELECT Vendedor, SUM(Isnull(TotalProdutos,0) + Isnull(TotalServiços,0) + Isnull(ValorCrea,0)) As Valor, SUM(Isnull(ValorMonitoramento,0) + Isnull(ValorComodato,0) + TotalServAd) As ValorMensal, " +
                                  "(Select top 1 Vendas From PrevisãoVendas WHERE Vendedor = View_OrçamentosServAD.Vendedor and Mês = " + DateTime.Now.Month + " and Ano = " + DateTime.Now.Year + ") As Vendas, " +
                                  "(Select top 1 Monitoramento From PrevisãoVendas WHERE Vendedor = View_OrçamentosServAD.Vendedor and Mês = " + DateTime.Now.Month + " and Ano = " + DateTime.Now.Year + ") As Monitoramento, " +
                                  "(Select top 1 Nome From Clientes WHERE CodCliente = View_OrçamentosServAD.Vendedor) As Nome " +
                                  "FROM View_OrçamentosServAD WHERE Status In ('L', 'F', 'E') And (Isnull((Select Count(CodInterno) From OSImportação Where PlanílhaOrçamento = View_OrçamentosServAD.Planílha),0) > 0 Or Isnull((Select CodInterno From OSs Where Planílha=View_OrçamentosServAD.Planílha),0) >0 ) " +
                                  "And Empresa In " + vwConciliadas + " And Liberação Between '" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("MM/dd/yyyy") + " 00:00:00' And '" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, System.DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)).ToString("MM/dd/yyyy") + " 23:59:59' " +
                                  "GROUP BY Vendedor ORDER BY SUM(Isnull(TotalProdutos,0) + Isnull(TotalServiços,0) + Isnull(ValorCrea,0)), Vendedor";
                }
                else
                {
                    // The same window is applied to Fechamento, with orders sorted by Valor and
                    // then ValorMensal instead of by seller code.
                    SQLPesquisa = "SELECT Vendedor, SUM(Isnull(TotalProdutos,0) + Isnull(TotalServiços,0) + Isnull(ValorCrea,0)) As Valor, SUM(Isnull(ValorMonitoramento,0) + Isnull(ValorComodato,0) + TotalServAd) As ValorMensal, " +
                                  "(Select top 1 Vendas From PrevisãoVendas WHERE Vendedor = View_OrçamentosServAD.Vendedor and Mês = " + DateTime.Now.Month + " and Ano = " + DateTime.Now.Year + ") As Vendas, " +
                                  "(Select top 1 Monitoramento From PrevisãoVendas WHERE Vendedor = View_OrçamentosServAD.Vendedor and Mês = " + DateTime.Now.Month + " and Ano = " + DateTime.Now.Year + ") As Monitoramento, " +
                                  "(Select top 1 Nome From Clientes WHERE CodCliente = View_OrçamentosServAD.Vendedor) As Nome " +
                                  "FROM View_OrçamentosServAD WHERE Status Not In('A','C') And Empresa In " + vwConciliadas + " And Fechamento Between '" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("MM/dd/yyyy") + " 00:00:00' And '" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, System.DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)).ToString("MM/dd/yyyy") + " 23:59:59' " +
                                  "GROUP BY Vendedor ORDER BY Valor, ValorMensal";
                }

                // The connection, command and reader are disposed by the using blocks even when
                // reading throws, and the catch below wraps the error.
                using (SqlConnection _con = new SqlConnection(Funcoes.ConnString()))
                {
                    _con.Open();
                    using (SqlCommand _cmd = new SqlCommand(SQLPesquisa, _con))
                    {
                        using (SqlDataReader _dr = _cmd.ExecuteReader())
                        {
                            // Each row becomes a new Widgets object, so list order follows the SQL
                            // ORDER BY.
                            while (_dr.Read())
                            {
                                Widgets w = new Widgets();
                                // Each column goes through Funcoes.DbNull before conversion, which
                                // is what handles NULL targets from the subqueries.
                                w.widVendedor = Convert.ToInt32(Funcoes.DbNull(_dr, "Vendedor"));
                                w.widValor = Convert.ToDecimal(Funcoes.DbNull(_dr, "Valor"));
                                w.widValorMensal = Convert.ToDecimal(Funcoes.DbNull(_dr, "ValorMensal"));
                                w.widMetaMonitoramento = Convert.ToDecimal(Funcoes.DbNull(_dr, "Monitoramento"));
                                w.widMetaVendas = Convert.ToDecimal(Funcoes.DbNull(_dr, "Vendas"));
                                w.widNome = Convert.ToString(Funcoes.DbNull(_dr, "Nome"));
                                listW.Add(w);
                            }
                        }
                    }
                }
                return listW;
            }
            catch (Exception e)
            {
                // The prefix in this message is the text callers see when anything in
                // retornaVendasMes fails.
                throw new Exception("Widgets - retornaVendaEquipamentoMes()\n" + e.Message);
            }
        }
    }
}
