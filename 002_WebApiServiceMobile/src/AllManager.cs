/*
 * Builds dashboard summaries of finance, sales and service orders for one unit. It runs many
 * aggregate SQL queries and packs the results into the nested structs at the bottom of the class.
 * Each of the five query methods first turns the unidade argument into a company filter. That
 * filter is either the companies whose Empresas.Unidade matches it or, when none match, the value
 * itself taken as a single company code. Scalar figures come from Funcoes.Pesquisa calls, one
 * round trip per figure, while list figures open their own SqlConnection and read rows one by one.
 * dadosFinanceiros calls listaContasReceber and listaContasPagar for its two chart lists, and all
 * date windows use the database server's GetDate().
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FluorineFx;

/// <summary>
/// FluorineFx's RemotingService attribute marks this class as a remoting service, so the structs
/// returned by its public methods are what remote callers receive.
/// </summary>
[RemotingService]
public class AllManager
{

    /// <summary>
    /// The class holds no fields, so each call builds its results from fresh queries and instances
    /// carry no state between calls.
    /// </summary>
    public AllManager() { }

    /// <summary>
    /// Gathers the financial snapshot: three cash balances, four due-date buckets each for open
    /// receivables, open payables and unconfirmed forecast payables, plus two chart lists. Each
    /// scalar is a separate query through Funcoes.Pesquisa, and all of them share the same company
    /// filter built from codigoUnidade.
    /// </summary>
    public DadosFinanceiro dadosFinanceiros(long unidade)
    {
        DadosFinanceiro result = new DadosFinanceiro();
        // Zero means the filters below use the subquery over Empresas; a positive value is placed
        // directly in every Empresa IN(...) clause as the single company code.
        long codigoUnidade = 0;

        // Example: unidade 5 with rows in Empresas whose Unidade is 5 leaves codigoUnidade at 0,
        // so filters read Empresa IN(Select CodEmpresa From Empresas Where Unidade = 5). Unidade
        // 12 with no such rows sets codigoUnidade to 12, so filters read Empresa IN(12). The value
        // 9999 skips the count and takes the subquery form. A zero or negative unidade that
        // matches nothing also ends in the subquery form, because the later test is codigoUnidade
        // > 0.
        if (unidade != 9999 && System.Convert.ToInt32(Funcoes.DCount("Unidade", "Empresas", "Unidade = " + unidade)) == 0)
        {
            codigoUnidade = unidade;
        }

        // Cash balance is entries minus exits of non-deleted CX-origin movements dated up to the
        // start of today, for accounts flagged neither as current account nor as investment. Style
        // 101 renders today as mm/dd/yyyy, and the appended ' 00:00:00' pins the cut-off at
        // midnight.
        result.cxCaixas = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Entrada-Saída)", "MovimentoCaixa Inner Join ContasCaixa On MovimentoCaixa.Caixa=ContasCaixa.CodCaixa", "Movimento<=Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Origem='CX' And Eliminado=0 And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")  And ContasCaixa.ContaCorrente=0 And ContasCaixa.Aplicação=0", false));

        // Current-account balance counts only movements with a nonzero Compensado. An account with
        // both ContaCorrente and Aplicação nonzero falls in none of the three cx figures.
        result.cxContasCorrentes = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Entrada-Saída)", "MovimentoCaixa Inner Join ContasCaixa On MovimentoCaixa.Caixa=ContasCaixa.CodCaixa", "Movimento<=Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Origem='CX' And Eliminado=0 And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")  And ContasCaixa.ContaCorrente<>0 And ISNULL(Compensado,0)<>0 And ContasCaixa.Aplicação=0", false));

        // Investment balance takes accounts with Aplicação set and ContaCorrente zero, with no
        // Compensado condition.
        result.cxAplicacoes = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Entrada-Saída)", "MovimentoCaixa Inner Join ContasCaixa On MovimentoCaixa.Caixa=ContasCaixa.CodCaixa", "Movimento<=Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Origem='CX' And Eliminado=0 And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")  And ContasCaixa.ContaCorrente=0 And ContasCaixa.Aplicação<>0", false));

        // listaContasReceber repeats the unidade lookup on its own before building the chart list.
        result.crGrafico = this.listaContasReceber(unidade);

        // The four receivable buckets split open balance (Saldo) by due date without overlap:
        // before today, exactly today, tomorrow through day 7, and day 8 through day 15. Example:
        // run on the 10th, cr7 covers the 11th at 00:00:00 to the 17th at 23:59:59, and cr15
        // covers the 18th to the 25th. Anything due after the 25th is in none of them.
        result.crVencidas = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasReceber", "Vencimento<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // Hoje tests equality with today's date at midnight, so only Vencimento values without a
        // time part can match.
        result.crHoje = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasReceber", "Vencimento=Cast(Convert(nvarchar(10), GetDate(),  101) As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.cr7 = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasReceber", "Vencimento Between Cast(Convert(nvarchar(10), GetDate()+1,  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate()+7,  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.cr15 = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasReceber", "Vencimento Between Cast(Convert(nvarchar(10), GetDate()+8,  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate()+15,  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.cpGrafico = this.listaContasPagar(unidade);

        // Payables use the same four windows as receivables, summed over ContasPagar.Saldo.
        result.cpVencidas = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasPagar", "Vencimento<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.cpHoje = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasPagar", "Vencimento=Cast(Convert(nvarchar(10), GetDate(),  101) As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.cp7 = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasPagar", "Vencimento Between Cast(Convert(nvarchar(10), GetDate()+1,  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate()+7,  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.cp15 = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(Saldo)", "ContasPagar", "Vencimento Between Cast(Convert(nvarchar(10), GetDate()+8,  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate()+15,  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // Forecast payables sum ValorPrevisto from ContasPagarPrevisão only for rows whose
        // Efetivado is null or zero, in the same four windows.
        result.pvVencidas = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorPrevisto)", "ContasPagarPrevisão", "Isnull(Efetivado,0)=0 And Vencimento<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.pvHoje = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorPrevisto)", "ContasPagarPrevisão", "Isnull(Efetivado,0)=0 And Vencimento=Cast(Convert(nvarchar(10), GetDate(),  101) As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.pv7 = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorPrevisto)", "ContasPagarPrevisão", "Isnull(Efetivado,0)=0 And Vencimento Between Cast(Convert(nvarchar(10), GetDate()+1,  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate()+7,  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.pv15 = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorPrevisto)", "ContasPagarPrevisão", "Isnull(Efetivado,0)=0 And Vencimento Between Cast(Convert(nvarchar(10), GetDate()+8,  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate()+15,  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        return result;
    }

    /// <summary>
    /// Totals ValorDuplicata per SubContas description for receivables due in the server's current
    /// calendar month. There is no filter on Saldo. It returns one item per description in
    /// alphabetical order. The inner join drops receivables whose CentroResultados has no matching
    /// SubContas.CodInterno.
    /// </summary>
    public List<IndicadoresGraficos> listaContasReceber(long unidade)
    {
        List<IndicadoresGraficos> result = new List<IndicadoresGraficos>();
        long codigoUnidade = 0;

        if (unidade != 9999 && System.Convert.ToInt32(Funcoes.DCount("Unidade", "Empresas", "Unidade = " + unidade)) == 0)
        {
            codigoUnidade = unidade;
        }

        // Connection, command and reader are each disposed by their using blocks, so the
        // connection closes even when a read throws.
        using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand())
            {
                command.CommandText = "Select SubContas.Descrição, Sum(ValorDuplicata) As SomaDuplicatas "
                                    + "From ContasReceber Inner Join SubContas On ContasReceber.CentroResultados=SubContas.CodInterno "
                                    + "Where MONTH(Vencimento)=MONTH(GETDATE()) And YEAR(Vencimento)=YEAR(GETDATE()) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ") "
                                    + "Group By SubContas.Descrição Order By SubContas.Descrição";
                command.Connection = connection;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IndicadoresGraficos item = new IndicadoresGraficos();

                        item.indicador = System.Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
                        // Each total is rounded to two decimals with .NET's default to-even
                        // midpoint rule; for example, 1234.5678 becomes 1234.57.
                        item.valor = System.Math.Round(System.Convert.ToDouble(Funcoes.DbNull(reader, "SomaDuplicatas")), 2);

                        result.Add(item);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same shape as listaContasReceber, but over ContasPagar and grouped by the Tipo of the result
    /// center reached through SubContas. The chart therefore has one slice per Tipo rather than per
    /// subaccount.
    /// </summary>
    public List<IndicadoresGraficos> listaContasPagar(long unidade)
    {
        List<IndicadoresGraficos> result = new List<IndicadoresGraficos>();
        long codigoUnidade = 0;

        if (unidade != 9999 && System.Convert.ToInt32(Funcoes.DCount("Unidade", "Empresas", "Unidade = " + unidade)) == 0)
        {
            codigoUnidade = unidade;
        }

        using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
        {
            connection.Open();

            using (SqlCommand command = new SqlCommand())
            {
                // Two inner joins link payable to subaccount and subaccount to result center.
                // Payables missing either link are left out, and all subaccounts sharing a Tipo
                // are summed together.
                command.CommandText = "Select CentroResultados.Tipo, Sum(ValorDuplicata) As SomaDuplicatas "
                                    + "From ContasPagar Inner Join SubContas On ContasPagar.CentroResultados=SubContas.CodInterno "
                                    + "Inner Join CentroResultados On SubContas.CentroResultados=CentroResultados.CodInterno "
                                    + "Where MONTH(Vencimento)=MONTH(GETDATE()) And YEAR(Vencimento)=YEAR(GETDATE()) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ") "
                                    + "Group By CentroResultados.Tipo Order By CentroResultados.Tipo";
                command.Connection = connection;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IndicadoresGraficos item = new IndicadoresGraficos();

                        // The label is the raw Tipo value, so the client sees whatever code
                        // CentroResultados stores.
                        item.indicador = System.Convert.ToString(Funcoes.DbNull(reader, "Tipo"));
                        item.valor = System.Math.Round(System.Convert.ToDouble(Funcoes.DbNull(reader, "SomaDuplicatas")), 2);

                        result.Add(item);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Collects sales indicators for a period: new contracts, product and service totals,
    /// cancellations, and a chart of new contracts by modality. Both optional dates default to
    /// DateTime's zero value, which selects the last 30 days. Every query except the
    /// pending-cancellation one uses that same window through filtroData.
    /// </summary>
    public DadosVenda dadosVendas(long unidade, System.DateTime filtroInicial = new DateTime(), System.DateTime filtroFinal = new DateTime())
    {
        DadosVenda result = new DadosVenda();
        string filtroData = "";

        // Only filtroInicial is tested. With the default, the window runs from 30 days before
        // today at 00:00:00 through today at 23:59:59 on the server clock.
        if (filtroInicial.Date == new DateTime().Date)
        {
            filtroData = "Cast(Convert(nvarchar(10), GetDate() - 30, 101) + ' 00:00:00' As DateTime) AND Cast(Convert(nvarchar(10), GetDate(), 101) + ' 23:59:59' As DateTime)";
        }
        else
        {
            // With explicit dates, the window is literal text from filtroInicial at midnight to
            // filtroFinal at 23:59:00, formatted on the web server. filtroFinal has no fallback
            // here, so callers setting filtroInicial must set it too.
            filtroData = "'" + filtroInicial.ToString("yyyy-MM-dd 00:00:00") + "' AND '" + filtroFinal.ToString("yyyy-MM-dd 23:59:00") + "'";
        }

		long codigoUnidade = 0;

		if (unidade != 9999 && System.Convert.ToInt32(Funcoes.DCount("Unidade", "Empresas", "Unidade = " + unidade)) == 0)
		{
			codigoUnidade = unidade;
		}

		// Both lists are created before any query, so the returned struct carries empty lists
		// rather than null when no rows match.
		result.listaCancelados = new List<AMClientesCancelados>();
        result.grafNovosTipo = new List<IndicadoresGraficos>();

        // A new contract is a budget in Orçamentos with ClienteNovo set and a positive sum of
        // valormonitoramento, valorcomodato and its additional services. Its first linked OS, the
        // one with the lowest OSImportação.CodInterno, must also have been opened inside the
        // window. A budget with no linked OS gets a null opening date, fails BETWEEN and is
        // excluded. Count(Cliente) skips rows whose Cliente is null.
        result.novosQtdade = System.Convert.ToInt32(Funcoes.Pesquisa("Count(Cliente)", "Orçamentos",
            "((IsNull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais\r\n                Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) \r\n                And (Select DataAbertura From OSs\r\n                Where Planílha=(Select Top 1 PlanílhaOS\r\n                From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN " + filtroData + " And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // Product and service totals use only the OS-opening window and the company filter. They
        // therefore include budgets that are not for new clients or have no recurring value.
        result.vendaProdutos = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(TotalProdutos)", "Orçamentos",
            "(Select DataAbertura From OSs\r\n                 Where Planílha=(Select Top 1 PlanílhaOS From OSImportação\r\n                 Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN " + filtroData + " And  Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.vendaServicos = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(TotalServiços)", "Orçamentos",
            "(Select DataAbertura From OSs\r\n                Where Planílha=(Select Top 1 PlanílhaOS From OSImportação\r\n                Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno))  BETWEEN " + filtroData + " And  Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // These cancellations are clients with FaturaLote null or zero whose Cancelamento falls in
        // the window. The pending requests appended to listaCancelados later are not part of this
        // count or of canceladosValor.
        result.canceladosQtdade = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodCliente)", "Clientes",
            "Isnull(FaturaLote,0)=0 And Cancelamento  BETWEEN " + filtroData + " And  Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

		result.canceladosValor = System.Convert.ToDouble(Funcoes.Pesquisa("Sum(ValorNF)", "Clientes",
			"Isnull(FaturaLote,0)=0 And Cancelamento  BETWEEN " + filtroData + " And  Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

		// Per-modality running totals and contract counts are filled by the last query and turned
		// into chart items after the connection closes.
		double graficoVenda = 0;
		double graficoLocacao = 0;
		double graficoRastreamento = 0;

		int graficoVendaContratos = 0;
		int graficoLocacaoContratos = 0;
		int graficoRastreamentoContratos = 0;

		// novosValor is summed row by row in the loop below, over the same filter as novosQtdade.
		result.novosValor = 0;

		using (SqlConnection connection = new SqlConnection(Funcoes.ConnString(false)))
		{
			connection.Open();

			using (SqlCommand command = new SqlCommand())
			{
				// Repeats the new-contract filter but returns each contract's recurring value.
				// novosValor therefore covers the same rows as novosQtdade whenever Cliente is not
				// null.
				command.CommandText = "Select isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0) As Valor From Orçamentos Where ((IsNull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And (Select DataAbertura From OSs Where Planílha=(Select Top 1 PlanílhaOS From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN " + filtroData + "And  Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")";
				command.Connection = connection;

				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// One command object serves four queries in turn. Each reader is disposed
						// before the next ExecuteReader, because without MARS a connection cannot
						// open a second reader while one is still open.
						result.novosValor += System.Convert.ToDouble(Funcoes.DbNull(reader, "Valor"));
					}
				}

				// The first part of listaCancelados is clients cancelled in the window, oldest
				// first.
				command.CommandText = "Select CodCliente, Nome, ValorNF, Cancelamento, MotivoCancelamento From Clientes Where Isnull(FaturaLote,0)=0 And Cancelamento BETWEEN " + filtroData + " And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ") Order By Cancelamento";

				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						AMClientesCancelados item = new AMClientesCancelados();

						item.codCliente = System.Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
						item.nome = System.Convert.ToString(Funcoes.DbNull(reader, "Nome"));
						item.valor = System.Convert.ToDouble(Funcoes.DbNull(reader, "ValorNF"));
						item.dataEvento = System.Convert.ToDateTime(Funcoes.DbNull(reader, "Cancelamento"));
						// X marks rows taken from Clientes, setting them apart from the P and V
						// statuses read from ClientesCancelamentos below.
						item.status = "X";
						item.motivo = System.Convert.ToString(Funcoes.DbNull(reader, "MotivoCancelamento"));

						result.listaCancelados.Add(item);
					}
				}

				// The second part appends cancellation requests with status P or V, ordered by
				// DataComunicação and not limited by the date window. The combined list is two
				// ordered runs, not one sequence sorted by dataEvento.
				command.CommandText = "Select Clientes.CodCliente, Nome, ValorNF, DataComunicação, StatusCancelamento, ClientesCancelamentos.Observações From ClientesCancelamentos Inner Join Clientes On Clientes.CodCliente = ClientesCancelamentos.CodCliente Where StatusCancelamento In('P', 'V') And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ") Order By DataComunicação";

				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						AMClientesCancelados item = new AMClientesCancelados();
						item.codCliente = System.Convert.ToInt32(Funcoes.DbNull(reader, "CodCliente"));
						item.nome = System.Convert.ToString(Funcoes.DbNull(reader, "Nome"));
						item.valor = System.Convert.ToDouble(Funcoes.DbNull(reader, "ValorNF"));
						item.dataEvento = System.Convert.ToDateTime(Funcoes.DbNull(reader, "DataComunicação"));
						item.status = System.Convert.ToString(Funcoes.DbNull(reader, "StatusCancelamento"));
						item.motivo = System.Convert.ToString(Funcoes.DbNull(reader, "Observações"));
						result.listaCancelados.Add(item);
					}
				}

				// Reads the same new-contract rows again, now with Modalidade, to split value and
				// contract count by type.
				command.CommandText = "Select Modalidade, isnull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0) As Valores From Orçamentos Where ((IsNull(valormonitoramento,0)+isnull([valorcomodato],0)+isnull((Select Sum(ValorServiço) From OrçamentosServiçosAdicionais Where Planílha=Orçamentos.Planílha),0))>0 And Isnull(ClienteNovo,0)<>0 ) And (Select DataAbertura From OSs Where Planílha=(Select Top 1 PlanílhaOS From OSImportação Where PlanílhaOrçamento=Orçamentos.Planílha Order By CodInterno)) BETWEEN " + filtroData + " And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")";

				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Example: rows V 100, L 50 and an unknown modality 30 give Venda 130 with
						// 2 contracts, Locação 50 with 1, and no Rastreamento item.
						string td = System.Convert.ToString(Funcoes.DbNull(reader, "Modalidade"));
						switch (td)
						{
							case "V":
								graficoVenda += System.Convert.ToDouble(Funcoes.DbNull(reader, "Valores"));
								graficoVendaContratos++;
								break;
							case "L":
								graficoLocacao += System.Convert.ToDouble(Funcoes.DbNull(reader, "Valores"));
								graficoLocacaoContratos++;
								break;
							case "R":
								graficoRastreamento += System.Convert.ToDouble(Funcoes.DbNull(reader, "Valores"));
								graficoRastreamentoContratos++;
								break;
							// Any modality other than V, L or R is counted as Venda.
							default:
								graficoVenda += System.Convert.ToDouble(Funcoes.DbNull(reader, "Valores"));
								graficoVendaContratos++;
								break;
						}
					}
				}
			}
		}
		// An item is added only for a positive total. Every row read has a positive value because
		// of the query's filter, so a modality appears exactly when it has at least one contract.
		// Items keep the fixed order Venda, Locação, Rastreamento.
		if (graficoVenda > 0)
		{
			IndicadoresGraficos item = new IndicadoresGraficos();
			item.indicador = "Venda";
			item.valor = graficoVenda;
			item.quantidade = graficoVendaContratos;
			result.grafNovosTipo.Add(item);
		}

		if (graficoLocacao > 0)
		{
			IndicadoresGraficos item = new IndicadoresGraficos();
			item.indicador = "Locação";
			item.valor = graficoLocacao;
			item.quantidade = graficoLocacaoContratos;
			result.grafNovosTipo.Add(item);
		}

		if (graficoRastreamento > 0)
		{
			IndicadoresGraficos item = new IndicadoresGraficos();
			item.indicador = "Rastreamento";
			item.valor = graficoRastreamento;
			item.quantidade = graficoRastreamentoContratos;
			result.grafNovosTipo.Add(item);
		}

		return result;
    }

    /// <summary>
    /// Counts service orders of six types (Tipo M, V, P, A, R and I) in six states each. It then
    /// splits recently closed orders of all types by whether they met their deadline. The opened,
    /// closed and cancelled windows start 30 days before today at midnight. The three due-date
    /// states look at orders still open (Status A), whatever their age.
    /// </summary>
    public DadosOS dadosOSs(long unidade)
    {
        DadosOS result = new DadosOS();

		long codigoUnidade = 0;

		if (unidade != 9999 && System.Convert.ToInt32(Funcoes.DCount("Unidade", "Empresas", "Unidade = " + unidade)) == 0)
		{
			codigoUnidade = unidade;
		}

		// Abertas counts every order of the type opened in the window, whatever its current
		// status, so it can overlap with Fechadas and Canceladas.
		result.corretivaAbertas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='M' And DataAbertura >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // Fechadas accepts status B or F and filters on DataFechamento, not on the opening date.
        result.corretivaFechadas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='M' And Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // The three due-date counts split open orders into disjoint ranges: DataEntrega before
        // today, during today, and after today. Example: run on the 10th, an order due on the 9th
        // is Vencida, one due on the 10th at 15:00 is Vencendo, and one due on the 11th is Vencer.
        // An open order with null DataEntrega is in none of them.
        result.corretivaVencidas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='M' And Status='A' And DataEntrega<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.corretivaVencendo = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='M' And Status='A' And DataEntrega Between Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.corretivaVencer = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='M' And Status='A' And DataEntrega > Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // Canceladas requires status C and a DataCancelamento inside the window.
        result.corretivaCanceladas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='M' And Status='C' And DataCancelamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));


        // Tipo V repeats the same six queries. Only the Tipo letter changes in each block below.
        result.instalaAbertas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='V' And DataAbertura >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.instalaFechadas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='V' And Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.instalaVencidas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='V' And Status='A' And DataEntrega<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.instalaVencendo = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='V' And Status='A' And DataEntrega Between Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.instalaVencer = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='V' And Status='A' And DataEntrega > Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.instalaCanceladas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='V' And Status='C' And DataCancelamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));


        result.preventAbertas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='P' And DataAbertura >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.preventFechadas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='P' And Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.preventVencidas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='P' And Status='A' And DataEntrega<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.preventVencendo = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='P' And Status='A' And DataEntrega Between Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.preventVencer = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='P' And Status='A' And DataEntrega > Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.preventCanceladas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='P' And Status='C' And DataCancelamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));


        result.ampliaAbertas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='A' And DataAbertura >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.ampliaFechadas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='A' And Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.ampliaVencidas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='A' And Status='A' And DataEntrega<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.ampliaVencendo = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='A' And Status='A' And DataEntrega Between Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.ampliaVencer = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='A' And Status='A' And DataEntrega > Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.ampliaCanceladas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='A' And Status='C' And DataCancelamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.retAbertas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='R' And DataAbertura >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.retFechadas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='R' And Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.retVencidas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='R' And Status='A' And DataEntrega<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.retVencendo = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='R' And Status='A' And DataEntrega Between Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.retVencer = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='R' And Status='A' And DataEntrega > Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.retCanceladas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='R' And Status='C' And DataCancelamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.intAbertas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='I' And DataAbertura >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.intFechadas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='I' And Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.intVencidas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='I' And Status='A' And DataEntrega<Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.intVencendo = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='I' And Status='A' And DataEntrega Between Cast(Convert(nvarchar(10), GetDate(),  101)+' 00:00:00' As DateTime) And Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.intVencer = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='I' And Status='A' And DataEntrega > Cast(Convert(nvarchar(10), GetDate(),  101)+' 23:59:59' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        result.intCanceladas = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Tipo='I' And Status='C' And DataCancelamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));

        // The closing chart covers all order types together and holds two items, on time first and
        // late second.
        result.grafFechamento = new List<IndicadoresGraficos>();

        IndicadoresGraficos grda = new IndicadoresGraficos();
		grda.indicador = "Dentro do Prazo";
		// On time means the closing date plus HoraFechamento plus two days is not after
		// DataEntrega. Example: with DataEntrega on the 13th, an order closed on the 10th is on
		// time. One closed on the 12th reaches the 14th and is late.
		grda.quantidade = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And DataFechamento+HoraFechamento+2<=DataEntrega And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));
		result.grafFechamento.Add(grda);

        IndicadoresGraficos grfp = new IndicadoresGraficos();
        grfp.indicador = "Fora do Prazo";
        // Late uses the strict opposite test, so each closed order in the window lands in one
        // count. If any of the three date fields is null, the comparison is unknown and the order
        // is counted in neither.
        grfp.quantidade = System.Convert.ToInt32(Funcoes.Pesquisa("Count(CodInterno)", "OSs", "Status In ('B', 'F') And DataFechamento >= Cast(Convert(nvarchar(10), GetDate()-30,  101)+' 00:00:00' As DateTime) And DataFechamento+HoraFechamento+2>DataEntrega And Empresa IN(" + (codigoUnidade > 0 ? codigoUnidade.ToString() : "Select CodEmpresa From Empresas Where Unidade = " + unidade) + ")", false));
        result.grafFechamento.Add(grfp);



        return result;
    }

    /// <summary>
    /// One entry of the cancellation list. dataEvento is Cancelamento for status X rows and
    /// DataComunicação for P or V rows. motivo likewise comes from MotivoCancelamento or from
    /// Observações.
    /// </summary>
    public struct AMClientesCancelados
    {
        /// <summary>
        /// Filled through Convert.ToInt32, so a code beyond Int32's range throws an
        /// OverflowException before reaching this long.
        /// </summary>
        public long codCliente;
        public string nome;
        public double valor;
        public System.DateTime dataEvento;
        public string motivo;
        public string status;
    }

    /// <summary>
    /// Result of dadosFinanceiros. The cx fields are movement balances per account kind, cr and cp
    /// are open receivable and payable balances, and pv are unconfirmed forecast payables. The
    /// Vencidas, Hoje, 7 and 15 suffixes name the due-date windows computed there.
    /// </summary>
    public struct DadosFinanceiro
    {
        public double cxCaixas;
        public double cxContasCorrentes;
        public double cxAplicacoes;
        public double crVencidas;
        public double crHoje;
        public double cr7;
        public double cr15;
        /// <summary>
        /// Holds the per-description monthly totals from listaContasReceber; cpGrafico holds the
        /// per-Tipo totals from listaContasPagar.
        /// </summary>
        public List<IndicadoresGraficos> crGrafico;
        public double cpVencidas;
        public double cpHoje;
        public double cp7;
        public double cp15;
        public List<IndicadoresGraficos> cpGrafico;
        public double pvVencidas;
        public double pvHoje;
        public double pv7;
        public double pv15;
    }

    /// <summary>
    /// Counts filled by dadosOSs, six per order type in the order Abertas, Fechadas, Vencidas,
    /// Vencendo, Vencer, Canceladas. The prefixes corretiva, instala, prevent, amplia, ret and int
    /// correspond to Tipo M, V, P, A, R and I.
    /// </summary>
    public struct DadosOS
    {
        public long corretivaAbertas;
        public long corretivaFechadas;
        public long corretivaVencidas;
        public long corretivaVencendo;
        public long corretivaVencer;
        public long corretivaCanceladas;
        public long instalaAbertas;
        public long instalaFechadas;
        public long instalaVencidas;
        public long instalaVencendo;
        public long instalaVencer;
        public long instalaCanceladas;
        public long preventAbertas;
        public long preventFechadas;
        public long preventVencidas;
        public long preventVencendo;
        public long preventVencer;
        public long preventCanceladas;
        public long ampliaAbertas;
        public long ampliaFechadas;
        public long ampliaVencidas;
        public long ampliaVencendo;
        public long ampliaVencer;
        public long ampliaCanceladas;
        public long retAbertas;
        public long retFechadas;
        public long retVencidas;
        public long retVencendo;
        public long retVencer;
        public long retCanceladas;
        public long intAbertas;
        public long intFechadas;
        public long intVencidas;
        public long intVencendo;
        public long intVencer;
        public long intCanceladas;
        /// <summary>
        /// Two items, on time and late, with indicador and quantidade set and valor left unset.
        /// </summary>
        public List<IndicadoresGraficos> grafFechamento;
    }

    /// <summary>
    /// Result of dadosVendas. novosQtdade and novosValor describe the same new contracts.
    /// canceladosQtdade and canceladosValor cover only the status X cancellations, while
    /// listaCancelados also holds the pending P and V requests.
    /// </summary>
    public struct DadosVenda
    {
        public long novosQtdade;
        public double novosValor;
        public long canceladosQtdade;
        public double canceladosValor;
        public double vendaProdutos;
        public double vendaServicos;
        /// <summary>
        /// Holds zero to three items, one per modality with a positive total, in the order Venda,
        /// Locação, Rastreamento.
        /// </summary>
        public List<IndicadoresGraficos> grafNovosTipo;
        public List<AMClientesCancelados> listaCancelados;
    }
}
