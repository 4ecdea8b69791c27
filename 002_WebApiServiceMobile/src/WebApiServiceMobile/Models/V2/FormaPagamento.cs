/*
 * Reads payment methods and their payment conditions from SQL Server for the mobile API, and
 * prices a quote's conditions. ListaFormasPagto loads each payment method enabled for quotes,
 * optionally limited by company, and fills its conditions through the static
 * listaCondicoesPagamento, which opens a separate connection for each method. listaCondicoesPagto
 * works from an Orcamento instead: it picks which conditions apply, then computes installment and
 * final values with VisualBasic Financial.Pmt. Each method opens and disposes its own connections,
 * and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
    public class FormaPagamento
    {
        public int codFormaPagamento;
        public string descreve;
        public decimal limiteDescontoProduto;
        public decimal limiteDescontoServico;
        public decimal minPercentualEntrada;
        /// <summary>
        /// Filled by listaCondicoesPagamento, so only codCondicao, descricao, juroDiario and
        /// quantidadeParcela are set on these entries.
        /// </summary>
        public List<CondicoesPagamento> condicoes;

        public FormaPagamento()
        {

        }

        /// <summary>
        /// A value of 0 for either argument means no filter. codCondicao restricts only the nested
        /// conditions, not the methods; codEmpresa restricts the methods.
        /// </summary>
        public List<FormaPagamento> ListaFormasPagto(int codCondicao = 0, int codEmpresa = 0)
        {
            try
            {
                var list = new List<FormaPagamento>();

                var filtro = "";
                var condEmpresa = "";
                // Not applied to the method query; it is handed to listaCondicoesPagamento for
                // each row.
                if (codCondicao > 0) filtro = " AND CodCondição = " + codCondicao;
                // The company code is zero-padded to four digits, so 7 becomes '0007' and is
                // searched anywhere inside EmpresasLiberadas. A null or empty EmpresasLiberadas
                // keeps the method visible to every company.
                if (codEmpresa > 0) condEmpresa = string.Format(" AND (ISNULL(EmpresasLiberadas, '') = '' OR EmpresasLiberadas LIKE '%{0}%')", codEmpresa.ToString().PadLeft(4, '0'));

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = string.Format(@"SELECT FormaPagto,CodFormaPagto, LimiteDesconto, 
                                                   LimiteDescontoServ, MínimoEntrada 
                                            FROM FormasPagto 
                                            WHERE ISNULL(Orçamento, 0) <> 0 
                                              {0}
                                            Order By FormaPagto", condEmpresa);
                        cmd.Connection = conn;

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var item = new FormaPagamento();
                                item.codFormaPagamento = Convert.ToInt32(Funcoes.DbNull(rdr, "CodFormaPagto"));
                                item.descreve = Convert.ToString(Funcoes.DbNull(rdr, "FormaPagto")).Trim().ToUpper();
                                item.limiteDescontoProduto = Convert.ToDecimal(Funcoes.DbNull(rdr, "LimiteDesconto"));
                                item.limiteDescontoServico = Convert.ToDecimal(Funcoes.DbNull(rdr, "LimiteDescontoServ"));
                                // The condition query runs on its own connection while this reader
                                // is still open, so every method row costs one extra round trip.
                                item.condicoes = listaCondicoesPagamento(Convert.ToInt32(Funcoes.DbNull(rdr, "CodFormaPagto")), filtro);
                                item.minPercentualEntrada = Convert.ToDecimal(Funcoes.DbNull(rdr, "MínimoEntrada"));

                                list.Add(item);
                            }
                        }
                    }
                }

                return list;
            }
            catch (Exception erro)
            {
                // Logs only codCondicao, then rethrows a new exception that carries just the
                // message and source of the original.
                LogHandler.WriteErrorLog(string.Format("ListaFormasPagto(codCondicao:{0})", codCondicao), $"{erro.Message}", nameof(FormaPagamento));

                throw new Exception(erro.Message + "-" + erro.Source);
            }
        }

        /// <summary>
        /// Returns the active conditions of one payment method. filtro is raw SQL appended to the
        /// WHERE clause, and codCondicoes adds an IN list after it. With none given, every active
        /// condition of the method is returned.
        /// </summary>
        public static List<CondicoesPagamento> listaCondicoesPagamento(int formaPagto, string filtro = "", params int[] codCondicoes)
        {
            List<CondicoesPagamento> condPagto = new List<CondicoesPagamento>();

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                try
                {

                    if (codCondicoes.Length > 0)
                    {

                        // Builds the IN list piece by piece. {3, 5} yields " AND CodCondição IN(3,
                        // 5 ) ", and {3} alone yields " AND CodCondição IN(3) ", because the first
                        // and last steps can both run on one element.
                        for (int i = 0; i < codCondicoes.Length; i++)
                        {
                            if (i == 0)
                            {
                                filtro += string.Format(" AND CodCondição IN({0}", codCondicoes[i]);
                            }
                            else
                            {
                                filtro += string.Format(", {0} ", codCondicoes[i]);
                            }

                            if ((i + 1) == codCondicoes.Length)
                            {
                                filtro += string.Format(") ", codCondicoes[i]);
                            }

                        }
                    }
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {

                        cmd.CommandText = "SELECT * FROM CondiçõesPagto WHERE Isnull(CondInativa,0)=0 And CodFormaPagto= @formaPagto" + filtro
                            + " Order By Entrada Desc, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, Data11, Data12, JuroDiário";

                        cmd.Connection = conn;
                        cmd.Parameters.Add("@formaPagto", SqlDbType.Int).Value = formaPagto;


                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                CondicoesPagamento item = new CondicoesPagamento();
                                // The description starts with the Entrada code, and each non-empty
                                // DataN is appended after a slash. Entrada "e" with Data1 "30" and
                                // Data2 "60" gives "E/30/60", and quantidadeParcela becomes 2.
                                item.descricao = Convert.ToString(Funcoes.DbNull(rdr, "Entrada")).Trim().ToUpper();
                                for (int i = 1; i <= 12; i++)
                                {
                                    if (Convert.ToString(Funcoes.DbNull(rdr, "Data" + i)) != "")
                                    {
                                        item.descricao += "/" + Convert.ToString(Funcoes.DbNull(rdr, "Data" + i));
                                        item.quantidadeParcela++;

                                    }
                                }
                                // JuroDiário and CodCondição are converted without the DbNull
                                // helper, so a null in either column makes Convert throw, and the
                                // catch below rewraps that exception.
                                item.descricao += " " + Convert.ToDecimal(rdr["JuroDiário"]) + "% a.d.";
                                item.codCondicao = Convert.ToInt32(rdr["CodCondição"]);
                                item.juroDiario = Convert.ToDecimal(rdr["JuroDiário"]);
                                
                                condPagto.Add(item);
                            }
                        }
                    }
                    return condPagto;

                }
                catch (Exception erro)
                {
                    throw new Exception(erro.Message + " - " + erro.Source);
                }
                finally
                {
                    // The using block also disposes the connection; this explicit Close runs on
                    // both the success path and the error path.
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the quote's conditions priced against its total. onlyProducts limits the total
        /// to products, and isWord leaves the tab-separated currency columns out of the
        /// description.
        /// </summary>
        public List<CondicoesPagamento> listaCondicoesPagto(Orcamento orc, bool isWord = false, bool onlyProducts = false)
        {
            try
            {
                //Calcula o Total:
                decimal total = 0;

                if (onlyProducts)
                {
                    total = orc.totalProdutos;
                }
                else
                {
                    // Adds ValorCrea, read from Orçamentos for this planilha, to products plus
                    // services.
                    total = orc.totalProdutos + orc.totalServicos + Convert.ToDecimal(Funcoes.Pesquisa("ValorCrea", "Orçamentos", "planílha =" + orc.planilha.ToString(), false));
                }


                List<int> condicoes = new List<int>();
                foreach (CondicoesPagamento item in orc.condicoesPagamento)
                {
                    condicoes.Add(item.codCondicao);
                }

                string condPagto = "";
                for (int i = 0; i < condicoes.Count; i++)
                {
                    if (i > 0)
                        condPagto += ", " + condicoes[i];
                    else
                        condPagto += condicoes[i];
                }

                // An empty list becomes "0", so the IN clause stays valid SQL and matches no
                // condition when no code 0 exists.
                if (condPagto == "")
                {
                    condPagto = "0";
                }

                List<CondicoesPagamento> arrayCondicoes = new List<CondicoesPagamento>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // A CodInterno of 0 means no condition is stored for this planilha in
                        // OrçamentosCondições. Status "A" then lists every active condition of the
                        // quote's method, and any other status uses the codes already on orc. When
                        // stored rows exist, the join returns them without the CondInativa filter.
                        if (Convert.ToInt32(Funcoes.Pesquisa("CodInterno", "OrçamentosCondições", "planílha =" + orc.planilha, false)) == 0)
                        {
                            if (orc.status == "A")
                                cmd.CommandText = "SELECT * FROM CondiçõesPagto WHERE Isnull(CondInativa,0)=0 And CodFormaPagto = " + orc.formaPagamento + " Order By Entrada Desc, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, JuroDiário";
                            else
                                cmd.CommandText = "SELECT * FROM CondiçõesPagto WHERE Isnull(CondInativa,0)=0 And CodCondição  IN(" + condPagto + ") Order By Entrada Desc, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, JuroDiário";
                        }
                        else
                            cmd.CommandText = "SELECT * FROM CondiçõesPagto Inner Join OrçamentosCondições On OrçamentosCondições.Condição=CondiçõesPagto.CodCondição Where Planílha= " + orc.planilha + " Order By Entrada Desc, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, Data9, Data10, JuroDiário";

                        cmd.Connection = conn;
                        string forma = "";
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var parcelas = 0;
                                // Three trailing spaces, plus four spaces for each empty DataN,
                                // keep the description columns aligned for text output.
                                forma = rdr["Entrada"].ToString().Trim().ToUpper() + "   ";
                                // Data1 to Data12 are read here, as in
                                // listaCondicoesPagamento.
                                for (int i = 1; i <= 12; i++)
                                {

                                    if (Convert.ToString(Funcoes.DbNull(rdr, "Data" + i)) != "")
                                    {
                                        forma += " " + Convert.ToString(Funcoes.DbNull(rdr, "Data" + i));
                                        parcelas++;
                                    }
                                    else
                                    {
                                        forma += "    ";
                                    }
                                }

                                // Turns the daily percentage into a monthly rate fraction. A
                                // JuroDiário of 0.1 gives 0.1 * 30 / 100 = 0.03 per period for
                                // Pmt.
                                decimal percent = Convert.ToDecimal(rdr["JuroDiário"]) * 30 / 100;

                                double r;
                                double fin;

                                if (rdr["Entrada"].ToString().Trim().ToUpper() == "E")
                                {
                                    // With entrada "E" the down payment is total divided by
                                    // (parcelas + 1), rounded to 2 places; e.g. total 1000 and
                                    // three dated installments give a down payment of 250.00 and
                                    // 750 left to finance.
                                    decimal v = Math.Round((total / (parcelas + 1)), 2);
                                    decimal x = total - v;
                                    // The present value is passed as a negative number so Pmt
                                    // returns a positive installment for x over parcelas periods.
                                    r = Microsoft.VisualBasic.Financial.Pmt(Convert.ToDouble(percent), parcelas, Convert.ToDouble(-x));

                                    fin = r * parcelas + Convert.ToDouble(v);
                                    // r becomes the average over all parcelas + 1 payments, down
                                    // payment included. With a zero rate and the 1000 example, Pmt
                                    // gives 250, fin is 1000, and r is 250.00.
                                    r = Math.Round(fin / (parcelas + 1), 2);
                                }
                                else
                                {

                                    if (parcelas > 0)
                                    {
                                        // Without a down payment the whole total is financed. For
                                        // example, a zero rate with two dates on a 1000 total
                                        // gives r = 500 and fin = 1000.
                                        r = Microsoft.VisualBasic.Financial.Pmt(Convert.ToDouble(percent), parcelas, Convert.ToDouble(-total));
                                        fin = Math.Round(r * parcelas, 2);
                                    }
                                    else
                                    {
                                        // A condition with no dates is a single payment of the
                                        // whole total, with no interest.
                                        r = Convert.ToDouble(total);
                                        fin = Convert.ToDouble(total);
                                    }
                                }

                                if (!isWord)
                                {
                                    // C2 formats with the current culture's currency symbol and
                                    // separators.
                                    forma = forma + "\t" + r.ToString("C2") + "\t" + fin.ToString("C2");
                                }

                                CondicoesPagamento item = new CondicoesPagamento();
                                item.codCondicao = Convert.ToInt32(rdr["CodCondição"]);
                                // A condition whose text begins "S0" once spaces are removed (no
                                // down payment, first date 0) is shown as "A VISTA". Otherwise
                                // every "S" is replaced with "SEM ENTRADA", and if there is no S,
                                // every "E" is replaced with "ENTRADA".
                                item.descricao = (forma.Replace(" ", "").Contains("S0")) ? "A VISTA" : (forma.Contains("S")) ? forma.Replace("S", "SEM ENTRADA") : forma.Replace("E", "ENTRADA");
                                // Only codCondicao, descricao, valorParcela and valorFinal are set
                                // here; juroDiario and quantidadeParcela are left at zero.
                                item.valorParcela = Convert.ToDecimal(r);
                                item.valorFinal = Convert.ToDecimal(fin);

                                arrayCondicoes.Add(item);
                            }
                        }
                    }
                }

                return arrayCondicoes;
            }
            catch (Exception erro)
            {

                // Unlike ListaFormasPagto, this method rethrows without logging, keeping only the
                // message and source.
                throw new Exception(erro.Message + "-" + erro.Source);
            }
        }

        /// <summary>
        /// A value type shared by both condition readers. Each reader fills a different subset of
        /// its fields, and the fields it skips keep their default values.
        /// </summary>
        public struct CondicoesPagamento
        {
            public int codCondicao;
            public string descricao;
            public decimal juroDiario;
            public decimal valorFinal;
            public decimal valorParcela;
            public int quantidadeParcela;
        }
    }
}
