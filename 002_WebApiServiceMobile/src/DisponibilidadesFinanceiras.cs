/*
 * Builds a cash-availability dashboard for one base date from a SQL Server database. It returns
 * account balances with cheque adjustments and a total, a 31-point projected balance curve,
 * average sale, purchase and stock terms, a minimum-cash figure, and current-month forecast versus
 * actual revenue and expense. All of it comes from a single call to listaContasCaixa. That method
 * reads accounts over one open connection and makes every other lookup through Funcoes.Pesquisa.
 * The running value ssaldo carries the compensated balance from the account and cheque steps into
 * the daily projection, so those steps must run first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using FluorineFx;


 /// <summary>
 /// The FluorineFx RemotingService attribute exposes the public methods to AMF remoting clients,
 /// which is why the input arrives as ASObject items.
 /// </summary>
 [RemotingService()]
 public class DisponibilidadesFinanceiras
 {
    /// <summary>
    /// One row of the account list; besides the database accounts the method appends rows for
    /// received cheques, emitted cheques and the total.
    /// </summary>
    public struct ContasCaixa
    {
        /// <summary>
        /// Database CodCaixa for real accounts; 9990, 9992 and 9999 for the received-cheque,
        /// emitted-cheque and total rows.
        /// </summary>
        public long codCaixa;
        public string nomeConta;
        /// <summary>
        /// A leading digit followed by a label: 1 cash, 2 checking, 3 investment, 4 received
        /// cheques, 5 emitted cheques, 9 total.
        /// </summary>
        public string tipoConta;
        /// <summary>
        /// For database accounts this is rounded to two decimals before pending cheques are added.
        /// </summary>
        public double saldoAtual;
    }

    public struct RetornoDisponibilidades
    {
        public List<ContasCaixa> listaContas;
        /// <summary>
        /// 31 daily points starting at the base date; valor is the projected balance and valorExtra
        /// the minimum cash.
        /// </summary>
        public List<IndicadoresGraficos> listaEvolucao;
        /// <summary>
        /// Two items, Receitas and Despesas, for the current calendar month.
        /// </summary>
        public List<IndicadoresGraficos> listaPrevisao;

        /// <summary>
        /// Average days, taken from documents in the 365 days before today.
        /// </summary>
        public long prazoVenda;
        public long prazoCompra;
        public long prazoEstoque;

        /// <summary>
        /// Sale plus stock minus purchase term, returned unclamped, so it can be negative.
        /// </summary>
        public long diasCapitalGiro;

        /// <summary>
        /// Average daily outflow over the last 90 days.
        /// </summary>
        public double mediaDia;
        public double minimoCaixa;
        /// <summary>
        /// Same value as the Saldo Atual row, rounded.
        /// </summary>
        public double caixaAtual;
    }

    public RetornoDisponibilidades listaContasCaixa(List<ASObject> conciliadoras, DateTime dataBase)
    {
        List<ContasCaixa> listaContas = new List<ContasCaixa>();
        List<IndicadoresGraficos> listaEvolucao = new List<IndicadoresGraficos>();
        // conciliadas is placed right after "Empresa In" in every query, so it must already be a
        // parenthesized SQL list.
        string conciliadas = Funcoes.retornaConciliadas(conciliadoras);
        // Seeded with "0" so the IN list is never empty; selecting units 3 and 5 gives "0, 3, 5".
        string unidadesSelecionadas = "0";

        foreach (ASObject unidadeCT in conciliadoras)
        {
            if (Convert.ToBoolean(unidadeCT["selected"]))
            {
                long codUnidade = Convert.ToInt64(unidadeCT["unidade"]);
                if (unidadesSelecionadas.Equals(string.Empty))
                {
                    unidadesSelecionadas = codUnidade.ToString();
                }
                else
                {
                    unidadesSelecionadas = unidadesSelecionadas + ", " + codUnidade.ToString();
                }
            }
        }

        // Month-first format for the SQL date literals; it is reassigned for each day inside the
        // projection loop.
        string Data = string.Format("{0:MM/dd/yyyy}", dataBase);

        double totalSaldoAtual = 0;
        double ssaldo = 0;
        SqlDataReader DR;
        ContasCaixa caixa;

        using (SqlConnection sqlConnection1 = new SqlConnection(Funcoes.ConnString(false)))
        {
            sqlConnection1.Open();
            using (SqlCommand CMD = new SqlCommand())
            {
                // Per account, SaldoAtual sums Entrada minus Saída of non-eliminated CX movements
                // up to Data for the selected companies. For checking accounts (ContaCorrente
                // nonzero) only compensated movements count; other accounts take every movement.
                // Accounts with Unidade 0 appear for any selection.
                CMD.CommandText = "Select CodCaixa, Descreve, ContaCorrente, Aplicação, " +
                    "(Select Sum (Entrada-Saída) From MovimentoCaixa " +
                    "Where Caixa=ContasCaixa.CodCaixa And Movimento<='" + Data + "' And  Origem='CX' And Eliminado=0 " +
                    "And Empresa In " + conciliadas + " And (Case ISNULL(ContasCaixa.ContaCorrente,0) When 0 Then 1 " +
                    "Else ISNULL(Compensado,0) End)<>0) As SaldoAtual From ContasCaixa " +
                    "Where (Unidade=0 Or Unidade in(" + unidadesSelecionadas + ")) Order By CodCaixa";
                CMD.Connection = sqlConnection1;
                using (DR = CMD.ExecuteReader())
                {
                    while (DR.Read())
                    {
                        caixa = new ContasCaixa();
                        caixa.codCaixa = Convert.ToInt32(Funcoes.DbNull(DR, "CodCaixa"));
                        caixa.nomeConta = "(+) " + Convert.ToString(Funcoes.DbNull(DR, "Descreve")).Trim();

                        string tipo = "";
                        // ContaCorrente takes precedence over Aplicação when both are set.
                        if (Convert.ToInt32(Funcoes.DbNull(DR, "ContaCorrente")) != 0)
                        {
                            tipo = "2ContaCorrente";
                        }
                        else
                        if (Convert.ToInt32(Funcoes.DbNull(DR, "Aplicação")) != 0)
                        {
                            tipo = "3Aplicação";
                        }
                        else tipo = "1Caixa";

                        caixa.tipoConta = tipo;

                        caixa.saldoAtual = Math.Round(Convert.ToDouble(Funcoes.DbNull(DR, "SaldoAtual")), 2);

                        // Pending (status P) cheques emitted from this account by Data are added
                        // back onto its balance.
                        caixa.saldoAtual += Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesEmitidos",
                            "ContaCaixa=" + caixa.codCaixa + " And Emitido<='" + Data + "' And Status='P' And Empresa In " + conciliadas, false));

                        totalSaldoAtual += caixa.saldoAtual;
                        listaContas.Add(caixa);
                    }
                }
            }
        }

        // ssaldo starts from the same total and becomes the compensated balance that seeds the
        // projection, while totalSaldoAtual stays the displayed total.
        ssaldo = totalSaldoAtual;

        //Adiciona CHEQUES A COMPENSAR
        caixa = new ContasCaixa();
        caixa.codCaixa = 9990;
        caixa.nomeConta = "(+) Cheques Recebidos";
        caixa.tipoConta = "4ChequesE";
        // All received cheques in status A, D or P up to Data; this row is not added to
        // totalSaldoAtual.
        caixa.saldoAtual = Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesRecebidos",
           "(Status='A' Or Status='D' Or Status='P') And Recebido<='" + Data + "' And Empresa In " + conciliadas, false));
        listaContas.Add(caixa);
        // Together with the next step this removes from ssaldo only the received cheques not yet
        // compensated by Data: 1000 received and 600 compensated lower it by 400.
        ssaldo -= caixa.saldoAtual;

        ssaldo += Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesRecebidos",
            "(Status='A' Or Status='D' Or Status='P') And CompensaEm<='" + Data + "' And Recebido<='" + Data + "' And Empresa In " + conciliadas, false));

        //Necessário por causa dos cheques recebidos da matriz passarem para as outras filiais.
        for (int c = 0; c < listaContas.Count; c++)
        {
            // ContasCaixa is a struct, so aux is a copy and must be written back to the list for
            // the change to stick.
            ContasCaixa aux = listaContas[c];
            if (aux.codCaixa == 1)
            {
                // Taking the cheque total off account 1 keeps the rows summing to the displayed
                // total, because the cheque row shows the same amount. Only the first account with
                // code 1 changes, and nothing changes if there is none.
                aux.saldoAtual -= caixa.saldoAtual;
                listaContas[c] = aux;
                break;
            }
        }

        //Adiciona CHEQUES EMITIDOS
        caixa = new ContasCaixa();
        caixa.codCaixa = 9992;
        caixa.nomeConta = "(-) Cheques Emitidos";
        caixa.tipoConta = "5ChequesS";
        // Open (status A) emitted cheques up to Data; the row shows a positive amount under a (-)
        // label and is subtracted from the total.
        caixa.saldoAtual = Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesEmitidos",
            "Status='A' And Emitido<='" + Data + "' And Empresa In " + conciliadas, false));
        totalSaldoAtual -= caixa.saldoAtual;
        listaContas.Add(caixa);

        // Only the emitted cheques compensating by Data reduce ssaldo; the rest come off on their
        // compensation day inside the loop.
        ssaldo -= Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesEmitidos",
            "Status='A' And CompensaEm<='" + Data + "' And Emitido<='" + Data + "' And Empresa In " + conciliadas, false));

        //Add Saldo Atual
        caixa = new ContasCaixa();
        caixa.codCaixa = 9999;
        caixa.nomeConta = "(=) Saldo Atual";
        caixa.tipoConta = "9Saldo";
        // Equals the account rows after the account 1 adjustment, plus received cheques, minus
        // emitted cheques.
        caixa.saldoAtual = totalSaldoAtual;
        listaContas.Add(caixa);

        //Calcular previsão para adicionar com a evolução diária abaixo.
        DateTime DataRetroativa = new DateTime();
        // Look-back windows are measured from today, not from dataBase.
        DataRetroativa = DateTime.Now.AddDays(-365);
        string DataRetro = string.Format("{0:MM/dd/yyyy}", DataRetroativa);

        //CALCULA PRAZO MÉDIO DE VENDA
        long prazoVenda = Convert.ToInt32(Funcoes.Pesquisa("Avg(DATEDIFF(d, DataEmissão, VencimentoOriginal))", "ContasReceber", "Empresa In " + conciliadas +
            " And DataEmissão>='" + DataRetro + "'", false));

        //CALCULA PRAZO MÉDIO DE COMPRA
        long prazoCompra = Convert.ToInt32(Funcoes.Pesquisa("Avg(DATEDIFF(d, DataEmissão, Vencimento))", "ContasPagar", "Empresa In " + conciliadas +
            " And DataEmissão>='" + DataRetro + "'", false));

        //CALCULA PRAZO MEDIO ESTOQUE
        long prazoEstoque = Convert.ToInt32(Funcoes.Pesquisa("Avg(DATEDIFF(d, Movimento, BaixadoEm))", "Pedidos", "Isnull(Baixado,0)<>0" +
                           " And Empresa In " + conciliadas + " And BaixadoEm>='" + DataRetro + "'", false));

        //CALCULA CAPITAL EM GIRO
        long diasCapitalGiro = prazoVenda + prazoEstoque - prazoCompra;
        // With terms 30 + 20 - 40 the cycle is 10 days. With a purchase term of 60 it is -10,
        // which is kept here for the result while the clamped 0 feeds the minimum.
        long diasCapitalGiroAux = diasCapitalGiro;
        if (diasCapitalGiro < 0)
        {
            diasCapitalGiro = 0;
        }

        //CALCULA MINIMO EM CAIXA
        DateTime DataRetroativaCaixa = new DateTime();
        // 90 days back from today for the outflow average.
        DataRetroativaCaixa = DateTime.Now.AddDays(-90);
        string DataRetroCaixa = string.Format("{0:MM/dd/yyyy}", DataRetroativaCaixa);
        // Sums outflows of non-eliminated CX movements whose cost center has Rateia set.
        double mediaDia = Convert.ToDouble(Funcoes.Pesquisa("Sum(Saída)", "MovimentoCaixa Inner Join SubContas On MovimentoCaixa.CentroResultados = SubContas.CodInterno Inner Join CentroResultados On SubContas.CentroResultados = CentroResultados.CodInterno", "Origem='CX' And Eliminado = 0 And CentroResultados.Rateia<>0 And MovimentoCaixa.Movimento>='" + DataRetroCaixa + "' And Empresa In " + conciliadas, false));
        // Daily average: 90000 over 90 days gives 1000.
        mediaDia = mediaDia / 90;

        // Minimum cash covers the cycle days at the daily outflow: 1000 times 10 days gives 10000.
        double minimo = Math.Round(mediaDia * diasCapitalGiro, 2);

        // Value of receivables fully paid (Saldo 0) within the last 365 days.
        double saldoReceber = Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorDuplicata)", "ContasReceber", "Saldo=0 And DataPagamento Is Not Null And Empresa In " + conciliadas +
            " And DataPagamento>='" + DataRetro + "'", false));

        // Share of that value paid on or before the original due date: 80000 on time out of 100000
        // gives 0.8. It discounts expected receipts throughout the projection.
        double percentual = (Convert.ToDouble(Funcoes.Pesquisa("Sum(Case When DataPagamento>VencimentoOriginal Then 0 Else ValorDuplicata End)", "ContasReceber", "Saldo=0 And DataPagamento Is Not Null And Empresa In " + conciliadas +
            " And DataPagamento>='" + DataRetro + "'", false)) / saldoReceber);

        // ADICIONA SALDO DISPONIVEL.
        //Titulos de acordo com data da previsão
        double valorTitulosRecebidos = Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasReceber", "Empresa In " + conciliadas + " And Vencimento='" + Data + "'", false));
        // Only titles due exactly on Data count here, unlike the cumulative cheque filters.
        double valorTitulosPagos = Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasPagar", "Empresa In " + conciliadas + " And Vencimento='" + Data + "'", false));

        //Adicionando evolução somatória
        valorTitulosRecebidos = valorTitulosRecebidos * percentual;
        ssaldo += valorTitulosRecebidos;

        ssaldo -= valorTitulosPagos;

        IndicadoresGraficos dados = new IndicadoresGraficos();
        // Label is day/month without padding, e.g. 5/3 for 5 March.
        dados.indicador = dataBase.Day + "/" + dataBase.Month;
        dados.valor = Math.Round(ssaldo, 2);
        // The minimum cash is repeated on every point.
        dados.valorExtra = minimo;

        listaEvolucao.Add(dados);

        //ADICIONA UM INDICADOR DE EVOLUÇÃO DIÁRIA
        for (int loop = 0; loop < 30; loop++)
        {
            // DateTime is a value type, so advancing dataBase does not affect the caller; 30 steps
            // plus the base point give 31 points.
            dataBase = dataBase.AddDays(1);
            Data = string.Format("{0:MM/dd/yyyy}", dataBase);

            // Cheques match CompensaEm exactly here, so each one is counted once on its own day on
            // top of the cumulative ssaldo.
            ssaldo += Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesRecebidos",
              "(Status='A' Or Status='D' Or Status='P') And CompensaEm='" + Data + "' And Recebido<='" + Data + "' And Empresa In " + conciliadas, false));
            ssaldo -= Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorCheque)", "ChequesEmitidos",
              "Status='A' And CompensaEm='" + Data + "' And Emitido<='" + Data + "' And Empresa In " + conciliadas, false));

            valorTitulosRecebidos = Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasReceber", "Empresa In " + conciliadas + " And Vencimento='" + Data + "'", false));

            // Receipts due that day are scaled by the same on-time share.
            ssaldo += (valorTitulosRecebidos * percentual);

            ssaldo -= Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasPagar", "Empresa In " + conciliadas + " And Vencimento='" + Data + "'", false));

            dados = new IndicadoresGraficos();
            dados.indicador = dataBase.Day + "/" + dataBase.Month;
            dados.valor = Math.Round(ssaldo, 2);
            dados.valorExtra = minimo;

            listaEvolucao.Add(dados);
        }

        //Monar o grafico de previsão
        List<IndicadoresGraficos> listaPrevisao = new List<IndicadoresGraficos>();

        IndicadoresGraficos receitas = new IndicadoresGraficos();
        receitas.indicador = "Receitas";
        // Forecast for revenue cost centers in the current month and year taken from
        // DateTime.Today, regardless of dataBase.
        receitas.quantidade = Math.Round(Convert.ToDouble(Funcoes.Pesquisa("Sum(Previsto)", "CentroResultadosPrevisõesMensais Inner Join CentroResultados On CentroResultados.CodInterno=CentroResultadosPrevisõesMensais.CentroResultados",
            "ReceitaDespesa='R' And Empresa In " + conciliadas + " And Mês=" + DateTime.Today.Month + " And Ano=" + DateTime.Today.Year, false)), 2);
        // Receivables due in the current month.
        receitas.valorExtra = Math.Round(Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorDuplicata)", "ContasReceber",
            "Empresa In " + conciliadas + " And Month(Vencimento)=" + DateTime.Today.Month + " And Year(Vencimento)=" + DateTime.Today.Year, false)), 2);
        // Actual net cash (Entrada minus Saída) this month on revenue cost centers.
        receitas.valor = Math.Round(Convert.ToDouble(Funcoes.Pesquisa("Sum(Entrada-Saída)", "MovimentoCaixa Inner Join SubContas On SubContas.CodInterno=MovimentoCaixa.CentroResultados Inner Join CentroResultados On SubContas.CentroResultados=CentroResultados.CodInterno",
            "Empresa In " + conciliadas + " And Month(Movimento)=" + DateTime.Today.Month + " And Year(Movimento)=" + DateTime.Today.Year + " And Isnull(Eliminado,0)=0 And Origem='CX' And CentroResultados.ReceitaDespesa='R'", false)), 2);

        listaPrevisao.Add(receitas);

        IndicadoresGraficos despesas = new IndicadoresGraficos();
        despesas.indicador = "Despesas";
        despesas.quantidade = Math.Round(Convert.ToDouble(Funcoes.Pesquisa("Sum(Previsto)", "CentroResultadosPrevisõesMensais Inner Join CentroResultados On CentroResultados.CodInterno=CentroResultadosPrevisõesMensais.CentroResultados",
           "ReceitaDespesa='D' And Empresa In " + conciliadas + " And Mês=" + DateTime.Today.Month + " And Ano=" + DateTime.Today.Year, false)), 2);

        despesas.valorExtra = Math.Round(Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorDuplicata)", "ContasPagar",
            "Empresa In " + conciliadas + " And Month(Vencimento)=" + DateTime.Today.Month + " And Year(Vencimento)=" + DateTime.Today.Year, false)), 2);
        // Saída minus Entrada, so expenses come out positive.
        despesas.valor = Math.Round(Convert.ToDouble(Funcoes.Pesquisa("Sum(Saída-Entrada)", "MovimentoCaixa Inner Join SubContas On SubContas.CodInterno=MovimentoCaixa.CentroResultados Inner Join CentroResultados On SubContas.CentroResultados=CentroResultados.CodInterno",
           "Empresa In " + conciliadas + " And Month(Movimento)=" + DateTime.Today.Month + " And Year(Movimento)=" + DateTime.Today.Year + " And Isnull(Eliminado,0)=0 And Origem='CX' And CentroResultados.ReceitaDespesa='D'", false)), 2);

        listaPrevisao.Add(despesas);

        RetornoDisponibilidades retorno = new RetornoDisponibilidades();
        retorno.listaContas = listaContas;
        retorno.listaEvolucao = listaEvolucao;
        retorno.listaPrevisao = listaPrevisao;

        retorno.prazoVenda = prazoVenda;
        retorno.prazoCompra = prazoCompra;
        retorno.prazoEstoque = prazoEstoque;

        // The unclamped cycle days; the minimum was computed with the clamped value.
        retorno.diasCapitalGiro = diasCapitalGiroAux;

        retorno.mediaDia = Math.Round(mediaDia, 2);
        retorno.minimoCaixa = Math.Round(minimo, 2);
        retorno.caixaAtual = Math.Round(totalSaldoAtual, 2);

        return retorno;
    }
 }
