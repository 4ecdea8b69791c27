using FluorineFx;
using MyApp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using static Funcoes;

[RemotingService]
public class AcoesVendas
{
	// DTO recebido pelo App para listar a Ações de Vendas
	public string interesse;
	public string acao;
	public long quantidade;

	// DTO enviado ao App com a lista de ações e o total de ações de vendas realizadas no período
	public struct Vendedor
	{
		public long codVendedor;
		public string nomeVendedor;
		public List<AcoesVendas> acoes;
		public long quantAcoes;
	}

	/// <summary>
	/// Builds one Vendedor per seller, each holding its interest/action counts and their total for
	/// the period.
	/// </summary>
	public List<Vendedor> listaAcoes(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal, int vendedor, int gerente)
	{
		List<Vendedor> vendedores = new List<Vendedor>();

		retornaConciliadas(conciliadoras);

		// The dates are written as MM/dd/yyyy literals and read by SQL Server under its session
		// date format.
		string dtInicial = string.Format("{0:MM/dd/yyyy}", dataInicial);
		string dtFinal = string.Format("{0:MM/dd/yyyy}", dataFinal);

		// Montando a lista de unidades conciliadas com o combo do relatório
		string filtroEmpresas = "0";
		foreach (ASObject item in conciliadoras)
		{
			if (Convert.ToBoolean(item["selected"]))
			{
				// Each selected company maps to its unit; the list ends up as, for example, "0, 3,
				// 7".
				long codUnidade = Convert.ToInt32(Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt64(item["codEmpresa"]), false));
				if (filtroEmpresas.Equals(string.Empty))
					filtroEmpresas = codUnidade.ToString();
				else
					filtroEmpresas = filtroEmpresas + ", " + codUnidade.ToString();
			}
		}

		// Início do filtro de vendedor
		Vendedor vendedorLista = new Vendedor();
		vendedorLista.codVendedor = 0;
		vendedorLista.acoes = new List<AcoesVendas>();
		vendedorLista.quantAcoes = 0;

		string filtroVendedor = "";
		//Verifica se o vendedor está selecionado
		if (vendedor != 0)
		{
			filtroVendedor = " AND av.Vendedor=" + vendedor + " ";
		}

		// Início do filtro de gerente
		string filtroGerente = "";
		//Verifica se o gerente está selecionado
		if (gerente != 0)
		{
			// This manager filter matches on GeCom, as does the one in retornaIndicadores.
			filtroGerente = " AND av.Vendedor IN (SELECT CodCliente FROM Clientes WHERE GeCom = " + gerente + " AND UPPER(Tipo) = 'V' AND Inativo <> 'true') ";
		}

		using (SqlConnection conn = new SqlConnection(ConnString(false)))
		{
			conn.Open();
			using (SqlCommand command = new SqlCommand())
			{
				// Busca as ações de vendas agrupadas por vendedor, interesse e ação
				command.CommandText = string.Format(@"SELECT av.Vendedor, c.Nome as NomeVendedor, interesse.descreve Interesse, acao.descreve Ação, Count(av.CodAção) Quantidade
                        FROM ProspectsAçãoVendas av
                        INNER JOIN Clientes c ON (c.CodCliente = av.Vendedor)
                        INNER JOIN DadosEntidades as interesse ON (interesse.CodInterno = av.Interesse)
                        INNER JOIN DadosEntidades as acao ON (acao.CodInterno = av.Ação)
                        INNER JOIN Prospects p ON (p.CodProspect = av.CodProspect)
                        WHERE p.Unidade in  ({0})  AND av.Data Between '{1}' And '{2}' {3} {4} 
                        Group By av.Vendedor, c.Nome, interesse.descreve, acao.descreve
                        ORDER BY c.Nome, interesse.descreve, acao.descreve", filtroEmpresas, dtInicial, dtFinal, filtroVendedor, filtroGerente);
				command.Connection = conn;
				using (SqlDataReader dr = command.ExecuteReader())
				{
					while (dr.Read())
					{
						// TRAZ O COD DO VENDEDOR VAI AGRUPAR TUDO POR VENDEDOR
						if (vendedorLista.codVendedor == 0)
						{
							vendedorLista.codVendedor = Convert.ToInt32(DbNull(dr, "Vendedor"));
							vendedorLista.nomeVendedor = Convert.ToString(DbNull(dr, "NomeVendedor"));
						}
						// GRAVA O VENDEDOR E SUAS AÇÕES E LIMPA AS VARIAVEIS PARA INICIAR NOVAMENTE
						if (vendedorLista.codVendedor != Convert.ToInt32(DbNull(dr, "Vendedor")))
						{
							vendedores.Add(vendedorLista);

							vendedorLista = new Vendedor();
							// The value is assigned to the same field twice, which has no further
							// effect.
							vendedorLista.codVendedor = vendedorLista.codVendedor = Convert.ToInt32(DbNull(dr, "Vendedor"));
							vendedorLista.nomeVendedor = Convert.ToString(DbNull(dr, "NomeVendedor"));
							vendedorLista.acoes = new List<AcoesVendas>();
							vendedorLista.quantAcoes = 0;
						}
						AcoesVendas acoesVendas = new AcoesVendas();
						acoesVendas.interesse = Convert.ToString(DbNull(dr, "Interesse"));
						acoesVendas.acao = Convert.ToString(DbNull(dr, "Ação"));
						acoesVendas.quantidade = Convert.ToInt32(DbNull(dr, "Quantidade"));

						vendedorLista.acoes.Add(acoesVendas);
						vendedorLista.quantAcoes += acoesVendas.quantidade;
					}
				}
			}
		}
		// GRAVA AS AÇÕES DO ÚLTIMO VENDEDOR
		if (vendedorLista.codVendedor != 0)
			vendedores.Add(vendedorLista);

		return vendedores;
	}

	/// <summary>
	/// One chart point per seller: the name and the total actions in the period, using the same
	/// unit, seller and manager filters.
	/// </summary>
	public List<IndicadoresGraficos> retornaIndicadores(List<ASObject> conciliadoras, DateTime dataInicial, DateTime dataFinal, int vendedor, int gerente)
	{
		List<IndicadoresGraficos> indicadores = new List<IndicadoresGraficos>();

		retornaConciliadas(conciliadoras);

		string dtInicial = string.Format("{0:MM/dd/yyyy}", dataInicial);
		string dtFinal = string.Format("{0:MM/dd/yyyy}", dataFinal);

		// Montando a lista de unidades conciliadas com o combo do relatório
		string filtroEmpresas = "0";
		foreach (ASObject item in conciliadoras)
		{
			if (Convert.ToBoolean(item["selected"]))
			{
				long codUnidade = Convert.ToInt32(Pesquisa("Unidade", "Empresas", "CodEmpresa=" + Convert.ToInt64(item["codEmpresa"]), false));
				if (filtroEmpresas.Equals(string.Empty))
					filtroEmpresas = codUnidade.ToString();
				else
					filtroEmpresas = filtroEmpresas + ", " + codUnidade.ToString();
			}
		}

		// Início do filtro de vendedor
		//Verifica se o vendedor está selecionado
		string filtroVendedor = "";
		if (vendedor != 0)
		{
			filtroVendedor = " AND av.Vendedor=" + vendedor + " ";
		}

		// Início do filtro de gerente
		string filtroGerente = "";
		//Verifica se o gerente está selecionado
		if (gerente != 0)
		{
			filtroGerente = " AND av.Vendedor IN (SELECT CodCliente FROM Clientes WHERE GeCom = " + gerente + " AND UPPER(Tipo) = 'V' AND Inativo <> 'true') ";
		}

		using (SqlConnection conn = new SqlConnection(ConnString(false)))
		{
			conn.Open();
			using (SqlCommand command = new SqlCommand())
			{
				// Busca a quantidade de ações de vendas por vendedor
				command.CommandText = string.Format(@"Select c.Nome As NomeVendedor, 
                        COUNT(av.CodAção) As Quantidade 
                    FROM ProspectsAçãoVendas av
                    INNER JOIN Clientes c ON (c.CodCliente=av.Vendedor)
                    INNER JOIN Prospects p ON (p.CodProspect = av.CodProspect)
                    WHERE 
	                    Data Between '{0}' And '{1}' And 
                        p.Unidade in({2}) {3} {4}
                    GROUP BY av.Vendedor , c.nome
                    ORDER BY c.Nome", dtInicial, dtFinal, filtroEmpresas, filtroVendedor, filtroGerente);
				command.Connection = conn;
				using (SqlDataReader dr = command.ExecuteReader())
				{
					while (dr.Read())
					{
						IndicadoresGraficos ind = new IndicadoresGraficos();
						ind.indicador = Convert.ToString(DbNull(dr, "NomeVendedor"));
						ind.quantidade = Convert.ToDouble(DbNull(dr, "Quantidade"));
						indicadores.Add(ind);
					}
				}
			}
		}

		return indicadores;
	}

}
