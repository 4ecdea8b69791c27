/*
 * Ranks customers by their number of calls (Chamados) in a period, shares the period's travel
 * expense among them, and splits them into four Pareto groups. retornaAnaliticoParetoDeslocamentos
 * first collects the sub-accounts whose result center has TpRateio 2. It then sums call quantities
 * per customer of the companies' unit and divides the cash outflow on those sub-accounts by the
 * total number of calls to get a cost per call. That cost is multiplied back per customer.
 * Customers sorted by call count are cut into quarters A to D with group totals, and the result
 * also carries the cost per call and the latest call date for the unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class ParetoDeslocamento
{
    
    /// <summary>
    /// One customer's line: call count, travel cost share and the Pareto group letter assigned
    /// later.
    /// </summary>
    public class ParetoClientes
    {
        public int cliCodigo;
        public String cliNome;
        public int cliQuantidade;
        public Decimal cliTotalDeslocamentos;
        public String cliGrupo;
    }

    /// <summary>
    /// Totals of calls and cost for one of the groups A, B, C or D.
    /// </summary>
    public class ParetoGrupos
    {
        public String gruCodigo;
        public int gruQuantidade;
        public decimal gruValor;
    }

    public List<ParetoClientes> parDesClientes = new List<ParetoClientes>();
    public List<ParetoGrupos> parDesGrupos = new List<ParetoGrupos>();
    public String parDesUltimaAtualizacao;
    public Decimal parDesValorCombustivel;

    /// <summary>
    /// Builds and returns a new ParetoDeslocamento; the fields of the instance it is called on are
    /// left untouched. Any failure is rethrown with the method name prefixed to the message.
    /// </summary>
    public ParetoDeslocamento retornaAnaliticoParetoDeslocamentos(List<ASObject> conciliadoras, DateTime dataInicio, DateTime dataFim)
    {
        ParetoDeslocamento parDes = new ParetoDeslocamento();
        ParetoGrupos parGru = new ParetoGrupos();
        parDes.parDesClientes = new List<ParetoClientes>();
        parDes.parDesGrupos = new List<ParetoGrupos>();
        string filtroCtasDesp = string.Empty;
        decimal valorDespesasDeslocamentos = 0;
        int qtdeChamados = 0;

        try
        {
            string conciliadorasOS = Funcoes.retornaConciliadas(conciliadoras);
            // One unit number is taken for the whole company set and used to filter both customers
            // and calls.
            int Unidade = Convert.ToInt32(Funcoes.Nz(Funcoes.Pesquisa("Unidade", "Empresas", "CodEmpresa in " + conciliadorasOS), "0"));

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
            {
                conn.Open();
                // Builds an OR list of matching sub-accounts; for example, accounts 10 and 12 give
                // "(CentroResultados=10 Or CentroResultados=12)".
                using (SqlCommand cmd1 = new SqlCommand("SELECT SubContas.CodInterno AS Conta FROM SubContas INNER JOIN CentroResultados ON SubContas.CentroResultados = CentroResultados.CodInterno WHERE CentroResultados.TpRateio = 2", conn))
                {
                    using (SqlDataReader dr1 = cmd1.ExecuteReader())
                    {
                        while (dr1.Read())
                        {
                            if (filtroCtasDesp.Equals(string.Empty))
                            {
                                filtroCtasDesp = "CentroResultados=" + Funcoes.DbNull(dr1, "Conta");
                            }
                            else
                            {
                                filtroCtasDesp = filtroCtasDesp + " Or CentroResultados=" + Funcoes.DbNull(dr1, "Conta");
                            }
                        }
                        // The parentheses are added even when no row was read, which leaves "()";
                        // the check further down relies on that exact text.
                        filtroCtasDesp = "(" + filtroCtasDesp + ")";
                    }
                }

                // Sums call quantities per customer; calls are matched to customers through Chaves
                // on key, partition, company and unit, and dates are compared as yyyy-MM-dd text.
                using (SqlCommand cmd2 = new SqlCommand(
                        "SELECT Clientes.CodCliente, " +
                                "Clientes.Nome, " +
                                "Sum(Chamados.Quantidade) As Quantidade " +
                          "FROM Clientes" +
                               " INNER JOIN Chaves ON Clientes.CodCliente = Chaves.CodCliente" +
                               " INNER JOIN Chamados ON Chamados.Chave = Chaves.Chave" +
                                   " AND Chamados.Partição = Chaves.Partição" +
                                   " AND Chamados.EmpresaSigma=Chaves.EmpresaSigma" +
                                   " AND Clientes.Unidade = Chamados.Unidade" +
                         " WHERE Clientes.Unidade = " + Unidade +
                         " AND Chamados.Data >= '" + dataInicio.ToString("yyyy-MM-dd") + "'" +
                         " AND Chamados.Data <= '" + dataFim.ToString("yyyy-MM-dd") + "'" +
                         " GROUP BY Clientes.CodCliente, Clientes.Nome" +
                         " ORDER BY Quantidade DESC", conn))
                {
                    using (SqlDataReader dr2 = cmd2.ExecuteReader())
                    {
                        while (dr2.Read())
                        {
                            var oResult = new ParetoClientes();
                            oResult.cliCodigo = Convert.ToInt32(Funcoes.DbNull(dr2, "CodCliente"));
                            oResult.cliNome = Funcoes.DbNull(dr2, "Nome").ToString();
                            oResult.cliQuantidade = Convert.ToInt32(Funcoes.DbNull(dr2, "Quantidade"));
                            oResult.cliTotalDeslocamentos = 0;
                            parDes.parDesClientes.Add(oResult);
                            // The grand total of calls, used below as the divisor for the cost per
                            // call.
                            qtdeChamados += oResult.cliQuantidade;
                        }
                    }
                }
            }

            // Without any qualifying sub-account there is no expense to share, and the cost per
            // call stays 0.
            if (!filtroCtasDesp.Equals("()"))
            {
                string filtroConciliadoras = Funcoes.retornaConciliadas(conciliadoras);
                decimal somaMovimento = Convert.ToDecimal(Funcoes.Nz(Funcoes.dSUM("Saída", "MovimentoCaixa", "Origem= 'CX' And Eliminado = 0 And " + filtroCtasDesp + " And MovimentoCaixa.Movimento>='" + dataInicio.ToString("yyyy-MM-dd") + "' And MovimentoCaixa.Movimento<='" + dataFim.ToString("yyyy-MM-dd") + "' And Empresa In " + filtroConciliadoras), "0"));
                // Both values must be nonzero: this avoids dividing by zero, and a zero sum would
                // only give a zero cost.
                if (somaMovimento != 0 && qtdeChamados != 0)
                {
                    // Example: outflows of 1000 over 400 calls give 2.5 per call.
                    valorDespesasDeslocamentos = somaMovimento / qtdeChamados;
                }
            }
            
            // Only a positive cost per call is spread; otherwise every customer keeps a travel
            // total of 0.
            if (valorDespesasDeslocamentos > 0)
            {
                foreach (var cliente in parDes.parDesClientes)
                {
                    // Continuing the example, a customer with 30 calls gets 2.5 × 30 = 75.00.
                    cliente.cliTotalDeslocamentos = Math.Round(valorDespesasDeslocamentos * cliente.cliQuantidade, 2);
                }
            }
            //Ordena a cascada do cliente para calcular o Pareto
            parDes.parDesClientes = parDes.parDesClientes.OrderByDescending(c => c.cliQuantidade).ToList();

            // "Pareto" do Deslocamento
            int div4 = parDes.parDesClientes.Count / 4;
            // Quarter sizes use integer division, so group D takes the remainder. With 10
            // customers, div4 is 2: A gets indexes 0–1, B 2–3, C 4–5 and D 6–9. With fewer than 4
            // customers, all of them go to D.
            int A = div4;
            int B = div4 * 2;
            int C = div4 * 3;
            int D = parDes.parDesClientes.Count;
            parGru = new ParetoGrupos();
            parGru.gruCodigo = "A";
            for (int c = 0; c < A; c++)
            {
                parDes.parDesClientes[c].cliGrupo = "A";
                parGru.gruQuantidade += parDes.parDesClientes[c].cliQuantidade;
                parGru.gruValor += parDes.parDesClientes[c].cliTotalDeslocamentos;
            }
            // All four groups are added even when empty, so the list always holds A, B, C and D in
            // that order.
            parDes.parDesGrupos.Add(parGru);
            parGru = new ParetoGrupos();
            parGru.gruCodigo = "B";
            for (int c = A; c < B; c++)
            {
                parDes.parDesClientes[c].cliGrupo = "B";
                parGru.gruQuantidade += parDes.parDesClientes[c].cliQuantidade;
                parGru.gruValor += parDes.parDesClientes[c].cliTotalDeslocamentos;
            }
            parDes.parDesGrupos.Add(parGru);
            parGru = new ParetoGrupos();
            parGru.gruCodigo = "C";
            for (int c = B; c < C; c++)
            {
                parDes.parDesClientes[c].cliGrupo = "C";
                parGru.gruQuantidade += parDes.parDesClientes[c].cliQuantidade;
                parGru.gruValor += parDes.parDesClientes[c].cliTotalDeslocamentos;
            }
            parDes.parDesGrupos.Add(parGru);
            parGru = new ParetoGrupos();
            parGru.gruCodigo = "D";
            for (int c = C; c < D; c++)
            {
                parDes.parDesClientes[c].cliGrupo = "D";
                parGru.gruQuantidade += parDes.parDesClientes[c].cliQuantidade;
                parGru.gruValor += parDes.parDesClientes[c].cliTotalDeslocamentos;
            }
            parDes.parDesGrupos.Add(parGru);

            // The cost per call itself is returned alongside the totals.
            parDes.parDesValorCombustivel = valorDespesasDeslocamentos;
            // Keeps the first ten characters of the latest call date's text; PadLeft first makes
            // shorter text ten characters long, so Substring cannot run past its end.
            parDes.parDesUltimaAtualizacao = Funcoes.dMax("Data", "Chamados", "Unidade=" + Unidade).ToString().PadLeft(10, ' ').Substring(0,10);
            return parDes;
        }
        catch (Exception ex)
        {
            // Only the message is kept, prefixed with the class and method name; the original
            // exception is not attached as an inner exception.
            throw new Exception("ParetoDeslocamento - retornaAnaliticoParetoDeslocamentos()\n" + ex.Message);
        }
    }
}
