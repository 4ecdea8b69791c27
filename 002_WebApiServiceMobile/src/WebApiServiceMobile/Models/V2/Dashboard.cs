/*
 * Loads the sales dashboard data for one seller: sales actions, registered prospects and budgets,
 * each kept when its month falls inside a window of months. A public entry method opens one
 * SqlConnection, creates a fresh Dashboard and runs the three private loaders in turn on that same
 * connection. Each loader replaces one of the three list fields on that new object, which is then
 * returned. The first entry point uses the six months before a reference date up to that date's
 * month, while the V2 entry point takes an explicit start and end, and any failure is logged and
 * rethrown as a plain Exception.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.V2
{
	public class Dashboard
	{
		/// <summary>
		/// Null until getAcoesVendas or getAcoesVendasV2 runs on this instance; each run assigns a
		/// new list rather than appending to the old one.
		/// </summary>
		public List<DashboardAcaoDeVenda> acaoDeVenda;

		/// <summary>
		/// Filled by getProspects or getProspectsV2 in the same replace-not-append way as
		/// acaoDeVenda.
		/// </summary>
		public List<DashboardProspect> prospect;

		/// <summary>
		/// Filled by getOrcamentos or getOrcamentosV2 in the same replace-not-append way as
		/// acaoDeVenda.
		/// </summary>
		public List<DashboardOrcamentos> orcamentos;

		public Dashboard()
		{
		}

		/// <summary>
		/// Fills a new Dashboard rather than this instance, so only the returned object carries the
		/// lists. The three loaders share the open connection, and each one disposes its reader
		/// before returning, so the next command never starts while a reader is still open on it.
		/// </summary>
		public Dashboard retornaDadosDashboard(DateTime data, int codVendedor)
		{
			Dashboard dashboard = new Dashboard();
			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
				{
					sqlConnection.Open();
					dashboard.getAcoesVendas(sqlConnection, data, codVendedor);
					dashboard.getProspects(sqlConnection, data, codVendedor);
					dashboard.getOrcamentos(sqlConnection, data, codVendedor);
				}
			}
			catch (Exception exception)
			{
				// Callers get a plain Exception whose message is the original message, a hyphen
				// and the exception source; the original type and the inner exception are not
				// carried along.
				LogHandler.WriteErrorLog("retornaDadosDashboard", string.Format("{0}", exception.Message), "Dashboard");
				throw new Exception(string.Concat(exception.Message, "-", exception.Source));
			}
			return dashboard;
		}

		private void getAcoesVendas(SqlConnection con, DateTime data, int codVendedor)
		{
			// Style 20 renders a date as yyyy-mm-dd hh:mi:ss, and nvarchar(7) keeps only the
			// yyyy-MM part. The row's month is then compared as text with the parameters;
			// zero-padded year-month strings sort in calendar order, so the text BETWEEN is an
			// inclusive month range.
			string str = "SELECT Data, Hora \r\n                    FROM ProspectsAçãoVendas \r\n                    WHERE Vendedor = @codVendedor \r\n                        AND CONVERT(nvarchar(7), data, 20) BETWEEN @dataInicial AND @dataFinal";
			using (SqlCommand sqlCommand = new SqlCommand(str, con))
			{
				// The window starts six months back: a date in month 03 of year Y gives 'Y-1' plus
				// '-09' through 'Y-03', which is seven calendar months inclusive. The day of the
				// month plays no part.
				sqlCommand.Parameters.Add("@dataInicial", System.Data.SqlDbType.NVarChar).Value = data.AddMonths(-6).ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@dataFinal", System.Data.SqlDbType.NVarChar).Value = data.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
				// Assigned before the query runs, so the field holds an empty list rather than
				// null when no rows match.
				acaoDeVenda = new List<DashboardAcaoDeVenda>();
				using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
				{
					while (sqlDataReader.Read())
					{
						// Data and Hora are read from separate columns and both converted to
						// DateTime.
						DashboardAcaoDeVenda item = new DashboardAcaoDeVenda()
						{
							data = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Data")),
							hora = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Hora"))
						};
						acaoDeVenda.Add(item);
					}
				}
			}
		}

		private void getProspects(SqlConnection con, DateTime data, int codVendedor)
		{
			// Uses the same month filter as the sales actions, applied to the registration date
			// DataCadastro.
			string str = "SELECT DataCadastro \r\n                    FROM Prospects \r\n                    WHERE Vendedor = @codVendedor AND \r\n                        CONVERT(nvarchar(7), DataCadastro, 20) BETWEEN @dataInicial AND @dataFinal";
			using (SqlCommand sqlCommand = new SqlCommand(str, con))
			{
				sqlCommand.Parameters.Add("@dataInicial", System.Data.SqlDbType.NVarChar).Value = data.AddMonths(-6).ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@dataFinal", System.Data.SqlDbType.NVarChar).Value = data.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
				prospect = new List<DashboardProspect>();
				using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
				{
					while (sqlDataReader.Read())
					{
						DashboardProspect item = new DashboardProspect()
						{
							dataCadastro = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "DataCadastro"))
						};
						prospect.Add(item);
					}
				}
			}
		}

		private void getOrcamentos(SqlConnection con, DateTime data, int codVendedor)
		{
			// A budget is returned when either its emission month or its closing month is inside
			// the window, so one emitted earlier but closed in range still appears.
			// totalRecorrentes adds the sum of ValorServiço over OrçamentosServiçosAdicionais rows
			// with the same Planílha (0 through ISNULL when there are none) to ValorMonitoramento
			// and ValorComodato. ISNULL wraps only the subquery, so by SQL rules a NULL in either
			// of the other two columns makes the total NULL.
			string str = "SELECT\r\n                                                CodInterno,\r\n                                                Emissão,\r\n                                                Status,\r\n                                                TotalProdutos,\r\n                                                TotalServiços,\r\n                                                Fechamento,\r\n                                                (\r\n                                                    ISNULL(\r\n                                                    (\r\n                                                        SELECT \r\n                                                            SUM(ValorServiço)\r\n                                                        FROM OrçamentosServiçosAdicionais\r\n                                                            WHERE Planílha = Orçamentos.Planílha\r\n                                                    ),0) + ValorMonitoramento + ValorComodato\r\n                                                ) AS totalRecorrentes\r\n                                    FROM Orçamentos \r\n                                    WHERE Vendedor = @codVendedor AND   \r\n                                          (CONVERT(nvarchar(7), Emissão, 20) BETWEEN @dataInicial AND \r\n                                          @dataFinal OR CONVERT(nvarchar(7), Fechamento, 20) BETWEEN @dataInicial AND @dataFinal)";
			using (SqlCommand sqlCommand = new SqlCommand(str, con))
			{
				sqlCommand.Parameters.Add("@dataInicial", System.Data.SqlDbType.NVarChar).Value = data.AddMonths(-6).ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@dataFinal", System.Data.SqlDbType.NVarChar).Value = data.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
				orcamentos = new List<DashboardOrcamentos>();
				using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
				{
					while (sqlDataReader.Read())
					{
						// Columns are looked up by name, including the accented ones and the
						// totalRecorrentes alias, so renaming a column or alias in the query means
						// changing the matching line here.
						DashboardOrcamentos item = new DashboardOrcamentos()
						{
							codInterno = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "CodInterno")),
							emissao = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Emissão")),
							fechamento = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Fechamento")),
							status = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Status")),
							totalProdutos = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "TotalProdutos")),
							totalServicos = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "TotalServiços")),
							totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "totalRecorrentes"))
						};
						orcamentos.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Follows the same flow as retornaDadosDashboard, but the window runs from the month of
		/// dataInicio to the month of dataFim, inclusive. Only the year and month of each bound
		/// matter, and a start month later than the end month matches nothing, so all three lists
		/// come back empty.
		/// </summary>
		public Dashboard retornaDadosDashboardV2(DateTime dataInicio, DateTime dataFim, int codVendedor)
		{
			Dashboard dashboard = new Dashboard();
			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
				{
					sqlConnection.Open();
					dashboard.getAcoesVendasV2(sqlConnection, dataInicio, dataFim, codVendedor);
					dashboard.getProspectsV2(sqlConnection, dataInicio, dataFim, codVendedor);
					dashboard.getOrcamentosV2(sqlConnection, dataInicio, dataFim, codVendedor);
				}
			}
			catch (Exception exception)
			{
				LogHandler.WriteErrorLog("retornaDadosDashboard", string.Format("{0}", exception.Message), "Dashboard");
				throw new Exception(string.Concat(exception.Message, "-", exception.Source));
			}
			return dashboard;
		}

		private void getAcoesVendasV2(SqlConnection con, DateTime dataInicio, DateTime dataFim, int codVendedor)
		{
			string str = "SELECT Data, Hora \r\n                    FROM ProspectsAçãoVendas \r\n                    WHERE Vendedor = @codVendedor \r\n                        AND CONVERT(nvarchar(7), data, 20) BETWEEN @dataInicial AND @dataFinal";
			using (SqlCommand sqlCommand = new SqlCommand(str, con))
			{
				// For dataInicio in month 01 and dataFim in month 12 of year Y, the bounds are
				// 'Y-01' and 'Y-12', which covers the whole year.
				sqlCommand.Parameters.Add("@dataInicial", System.Data.SqlDbType.NVarChar).Value = dataInicio.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@dataFinal", System.Data.SqlDbType.NVarChar).Value = dataFim.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
				acaoDeVenda = new List<DashboardAcaoDeVenda>();
				using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
				{
					while (sqlDataReader.Read())
					{
						DashboardAcaoDeVenda item = new DashboardAcaoDeVenda()
						{
							data = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Data")),
							hora = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Hora"))
						};
						acaoDeVenda.Add(item);
					}
				}
			}
		}

		private void getProspectsV2(SqlConnection con, DateTime dataInicio, DateTime dataFim, int codVendedor)
		{
			// Uses the same query as getProspects; only the way the bounds are built differs.
			string str = "SELECT DataCadastro \r\n                    FROM Prospects \r\n                    WHERE Vendedor = @codVendedor AND \r\n                        CONVERT(nvarchar(7), DataCadastro, 20) BETWEEN @dataInicial AND @dataFinal";
			using (SqlCommand sqlCommand = new SqlCommand(str, con))
			{
				sqlCommand.Parameters.Add("@dataInicial", System.Data.SqlDbType.NVarChar).Value = dataInicio.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@dataFinal", System.Data.SqlDbType.NVarChar).Value = dataFim.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
				prospect = new List<DashboardProspect>();
				using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
				{
					while (sqlDataReader.Read())
					{
						DashboardProspect item = new DashboardProspect()
						{
							dataCadastro = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "DataCadastro"))
						};
						prospect.Add(item);
					}
				}
			}
		}

		private void getOrcamentosV2(SqlConnection con, DateTime dataInicio, DateTime dataFim, int codVendedor)
		{
			// Uses the same query and OR on emission or closing month as getOrcamentos, with the
			// caller's explicit bounds.
			string str = "SELECT\r\n                                                CodInterno,\r\n                                                Emissão,\r\n                                                Status,\r\n                                                TotalProdutos,\r\n                                                TotalServiços,\r\n                                                Fechamento,\r\n                                                (\r\n                                                    ISNULL(\r\n                                                    (\r\n                                                        SELECT \r\n                                                            SUM(ValorServiço)\r\n                                                        FROM OrçamentosServiçosAdicionais\r\n                                                            WHERE Planílha = Orçamentos.Planílha\r\n                                                    ),0) + ValorMonitoramento + ValorComodato\r\n                                                ) AS totalRecorrentes\r\n                                    FROM Orçamentos \r\n                                    WHERE Vendedor = @codVendedor AND   \r\n                                          (CONVERT(nvarchar(7), Emissão, 20) BETWEEN @dataInicial AND \r\n                                          @dataFinal OR CONVERT(nvarchar(7), Fechamento, 20) BETWEEN @dataInicial AND @dataFinal)";
			using (SqlCommand sqlCommand = new SqlCommand(str, con))
			{
				sqlCommand.Parameters.Add("@dataInicial", System.Data.SqlDbType.NVarChar).Value = dataInicio.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@dataFinal", System.Data.SqlDbType.NVarChar).Value = dataFim.ToString("yyyy-MM");
				sqlCommand.Parameters.Add("@codVendedor", System.Data.SqlDbType.Int).Value = codVendedor;
				orcamentos = new List<DashboardOrcamentos>();
				using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
				{
					while (sqlDataReader.Read())
					{
						DashboardOrcamentos item = new DashboardOrcamentos()
						{
							codInterno = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "CodInterno")),
							emissao = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Emissão")),
							fechamento = Convert.ToDateTime(Funcoes.DbNull(sqlDataReader, "Fechamento")),
							status = Convert.ToString(Funcoes.DbNull(sqlDataReader, "Status")),
							totalProdutos = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "TotalProdutos")),
							totalServicos = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "TotalServiços")),
							totalRecorrentes = Convert.ToDecimal(Funcoes.DbNull(sqlDataReader, "totalRecorrentes"))
						};
						orcamentos.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Each item is a value type, so reading one out of a list gives a copy; changing a field
		/// on that copy does not alter the entry stored in the list.
		/// </summary>
		public struct DashboardAcaoDeVenda
		{
			public DateTime data;

			public DateTime hora;
		}

		public struct DashboardOrcamentos
		{
			public int codInterno;

			public DateTime emissao;

			public DateTime fechamento;

			public string status;

			public decimal totalProdutos;

			public decimal totalServicos;

			/// <summary>
			/// The recurring total is computed in SQL as the budgets query describes.
			/// </summary>
			public decimal totalRecorrentes;
		}

		public struct DashboardProspect
		{
			public DateTime dataCadastro;
		}
	}
}
