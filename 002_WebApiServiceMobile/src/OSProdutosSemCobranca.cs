using System;
using System.Collections.Generic;
using FluorineFx;
using System.Data.SqlClient;
using System.Data.SqlTypes;

[RemotingService]
public class OSProdutosSemCobranca
{
	public long planilha;
	public long empresa;
	public long ordem;
	public long cliente;
	public String clienteNome;
	public string modalidade;
	public DateTime dataFechamento;
	public long tecnico;
	public String tecnicoNome;
	public String textoAbertura;
	public String textoFechamento;
	public Double custoOS;
	public Double totalOS;
	/// <summary>
	/// Filled only by listaProdutos, one entry per product row of this order.
	/// </summary>
	public List<ProdutosSemCobrar> items = new List<ProdutosSemCobrar>();

	public struct ProdutosSemCobrar
	{
		public long codProduto;
		public string produto;
		public Double quantidade;
		public Double custo;
		/// <summary>
		/// Comes from the query as Quantidade*Custo; it is not computed here.
		/// </summary>
		public Double custoTotal;
		public Double unitario;
		public Double total;
		public string motivo;
	}

	/// <summary>
	/// The client's empresa, order and date columns are resolved by Funcoes.retornaConciliadas and
	/// the SQL; operacao must not be null, because Equals is called on it.
	/// </summary>
	public List<OSProdutosSemCobranca> listaProdutos(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal, string operacao)
	{
		List<OSProdutosSemCobranca> lista = new List<OSProdutosSemCobranca>();
		string empresas = Funcoes.retornaConciliadas(conciliadoras);
		// Both dates become MM/dd/yyyy strings, and the query pads them with 00:00:00 and 23:59:59
		// so that both whole end days are included.
		String strDataInicial = string.Format("{0:MM/dd/yyyy}", dataInicial);
		String strDataFinal = string.Format("{0:MM/dd/yyyy}", dataFinal);

		// This empty object has planilha 0, which marks that no order has been started yet.
		OSProdutosSemCobranca os = new OSProdutosSemCobranca();
		using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
		{
			conn.Open();
			using (SqlCommand cmd = new SqlCommand())
			{
				// The Order By keeps rows from one order next to each other, because the loop
				// starts a new object every time Planílha changes. The operation filter is added
				// only when operacao is not empty.
				cmd.CommandText = "Select OSs.Planílha, Empresa, Ordem, Cliente, (Select Nome From Clientes Where CodCliente=OSs.Cliente) As NomeCliente, " +
					"Case (Select Modalidade From Clientes Where CodCliente=OSs.Cliente) When 'L' Then 'Locado' Else 'Vendido' End As Modalidade, " +
					"DataFechamento+HoraFechamento+2 As Fechamento, Técnico, (Select Nome From Clientes Where CodCliente=OSs.Técnico) As NomeTécnico, Observações, " +
					"ObservaçõesFechamento, CodProduto, Tipo, Descrição, Motivo, Quantidade, Custo, Quantidade*Custo As CustoTotal, Unitário, Total " +
					"From OSProdutos Inner Join OSs On OSProdutos.Planílha=OSs.Planílha " +
					"Where Isnull(CobraCliente,0)=0 And OSs.Empresa In " + empresas + " And Status<>'A' And Status<>'C' And DataFechamento " +
					"Between '" + strDataInicial + " 00:00:00' And '" + strDataFinal + " 23:59:59' And OSs.Tipo='M' And Motivo<>'Direta' " +
					(operacao.Equals("") ? "" : "And Tipo=@operacao ") + "Order By DataFechamento, Ordem, OSs.Planílha";

				if (!operacao.Equals(""))
				{
					cmd.Parameters.AddWithValue("@operacao", operacao);
				}

				cmd.Connection = conn;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// A changed Planílha closes the current order. The empty starting object
						// is skipped because its planilha is still 0.
						if (os.planilha != Convert.ToInt32(Funcoes.DbNull(reader, "Planílha")))
						{
							if (os.planilha != 0)
							{
								lista.Add(os);
							}

							os = new OSProdutosSemCobranca();
							os.planilha = Convert.ToInt32(Funcoes.DbNull(reader, "Planílha"));
							os.empresa = Convert.ToInt32(Funcoes.DbNull(reader, "Empresa"));
							os.ordem = Convert.ToInt32(Funcoes.DbNull(reader, "Ordem"));
							os.cliente = Convert.ToInt32(Funcoes.DbNull(reader, "Cliente"));
							os.clienteNome = Convert.ToString(Funcoes.DbNull(reader, "NomeCliente"));
							os.modalidade = Convert.ToString(Funcoes.DbNull(reader, "Modalidade"));
							os.dataFechamento = Convert.ToDateTime(Funcoes.DbNull(reader, "Fechamento"));
							os.tecnico = Convert.ToInt32(Funcoes.DbNull(reader, "Técnico"));
							os.tecnicoNome = Convert.ToString(Funcoes.DbNull(reader, "NomeTécnico"));
							os.textoAbertura = Convert.ToString(Funcoes.DbNull(reader, "Observações"));
							os.textoFechamento = Convert.ToString(Funcoes.DbNull(reader, "ObservaçõesFechamento"));
						}

						ProdutosSemCobrar n = new ProdutosSemCobrar();
						n.codProduto = Convert.ToInt32(Funcoes.DbNull(reader, "CodProduto"));
						n.produto = Convert.ToString(Funcoes.DbNull(reader, "Descrição"));
						n.motivo = Convert.ToString(Funcoes.DbNull(reader, "Motivo"));
						n.quantidade = Convert.ToDouble(Funcoes.DbNull(reader, "Quantidade"));
						n.custo = Convert.ToDouble(Funcoes.DbNull(reader, "Custo"));
						n.custoTotal = Convert.ToDouble(Funcoes.DbNull(reader, "CustoTotal"));
						n.unitario = Convert.ToDouble(Funcoes.DbNull(reader, "Unitário"));
						n.total = Convert.ToDouble(Funcoes.DbNull(reader, "Total"));

						// These running sums add up custoTotal and total over all items of the
						// order. With two items whose custoTotal values are 3 and 5, custoOS ends
						// at 8.
						os.custoOS += n.custoTotal;
						os.totalOS += n.total;

						os.items.Add(n);
					}
				}
			}
		}

		// The last order has no following row to close it, so it is added here. With no rows at
		// all, planilha is still 0 and the list stays empty.
		if (os.planilha != 0)
		{
			lista.Add(os);
		}

		return lista;
	}

	/// <summary>
	/// Returns one chart point per month that has uncharged products. quantidade holds the summed
	/// cost and valor holds the summed total.
	/// </summary>
	public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras)
	{
		List<IndicadoresGraficos> lista = new List<IndicadoresGraficos>();
		string empresas = Funcoes.retornaConciliadas(conciliadoras);
		string lstUnidades = "0";

        foreach (ASObject emp in conciliadoras)
		{
			if (Convert.ToBoolean(((Dictionary<string, Object>)emp)["selected"]))
			{
				long unidadeId = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Empresas",
					"CodEmpresa=" + Convert.ToInt64(((Dictionary<string, Object>)emp)["codEmpresa"]), false));

				if (lstUnidades.Equals(string.Empty))
				{
					lstUnidades = unidadeId.ToString();
				}
				else
				{
					lstUnidades = (lstUnidades + ", " + unidadeId.ToString());
				}
			}
		}

		// This builds the first day of the current month one year back, in M/01/yyyy form. For
		// month 3 of year Y it gives "3/01/" followed by Y-1.
		string dataInicial = DateTime.Now.Month + "/01/" + (DateTime.Now.Year - 1);

		using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
		{
			conn.Open();
			using (SqlCommand cmd = new SqlCommand())
			{
				cmd.CommandText = "Select Month(DataFechamento) As Mês, Year(DataFechamento) As Ano, " +
					"Cast(Sum(Quantidade*Custo) As Numeric(16,2)) As CustoTotal, Cast(Sum(Total) As Numeric(16,2)) As Total " +
					"From OSProdutos Inner Join OSs On OSProdutos.Planílha=OSs.Planílha " +
					"Where Isnull(CobraCliente,0)=0 And OSs.Empresa In " + empresas + " And Status<>'A' And Status<>'C' And " +
					"DataFechamento>='" + dataInicial + " 00:00:00' And OSs.Tipo='M' And Motivo<>'Direta' " +
					"Group By Year(DataFechamento), Month(DataFechamento) " +
					"Order By Year(DataFechamento), Month(DataFechamento)";

				cmd.Connection = conn;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						IndicadoresGraficos n = new IndicadoresGraficos();

						string mes = Funcoes.nomeMes(Convert.ToInt32(Funcoes.DbNull(reader, "Mês")));
						// The label is the first three letters of the month name from
						// Funcoes.nomeMes, a slash and the year.
						n.indicador = mes.Substring(0, 3) + "/" + Convert.ToInt32(Funcoes.DbNull(reader, "Ano"));
						n.quantidade = Convert.ToDouble(Funcoes.DbNull(reader, "CustoTotal"));
						n.valor = Convert.ToDouble(Funcoes.DbNull(reader, "Total"));
						lista.Add(n);
					}
				}
			}
		}

		return lista;
	}

	public struct Operacao
	{
		public string codigo;
		public string descricao;
	}

	public List<Operacao> retornaOperacoes()
	{
		List<Operacao> lista = new List<Operacao>();
		Operacao o = new Operacao();

		// The codes are right-trimmed, so a selected code can be compared by equality in the Tipo
		// filter of listaProdutos.
		string SQL = "SELECT RTRIM(Codigo) AS Codigo, RTRIM(Descreve) AS Descreve " +
					 "FROM DadosEntidades WHERE (CodEntidade = 52) ORDER BY RTRIM(Descreve)";

		o.codigo = "";
		o.descricao = "Todos";
		lista.Add(o);

		using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
		{
			conn.Open();
			using (SqlCommand cmd = new SqlCommand(SQL, conn))
			{
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						o = new Operacao();
						o.codigo = Funcoes.DbNull(reader, "Codigo").ToString();
						o.descricao = Funcoes.DbNull(reader, "Descreve").ToString();

						lista.Add(o);
					}
				}
			}
		}

		return lista;
	}
}
