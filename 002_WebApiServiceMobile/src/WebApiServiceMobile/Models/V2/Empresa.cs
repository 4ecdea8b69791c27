/*
 * Looks up which companies a system user may work with, the companies of one unit, and the company
 * of a service order, all over SqlConnection. BuscarEmpresas collects the user's home unit and
 * extra units, then lists the companies in those units minus those restricted for the user. It
 * also sets usaGR from a per-unit setting and keeps only companies whose unit passes the
 * sales-module check. The two static methods each run a single query.
 */
using MyApp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
	public class Empresa
	{
		public int codEmpresa;

		public int codUnidade;

		public int conciliadora;

		public string nomeEmpresa;

		public bool usaGR;

		public Empresa()
		{
		}

		public List<Empresa> BuscarEmpresas(string usuario)
		{
			List<Empresa> empresas;
			try
			{
				// The first unit in the list is the one of the user's home company, found through
				// Senhas.Empresa and then Empresas.Unidade. The units listed for the user in
				// SenhasUnidades are appended after it.
				int num = Convert.ToInt32(Funcoes.Pesquisa("Empresa", "Senhas", string.Concat("Usuário='", usuario?.Replace("'", "''"), "'"), false));
				List<string> strs = new List<string>();
				strs.Add(Convert.ToString(Funcoes.Pesquisa("Unidade", "Empresas", string.Concat("CodEmpresa=", num), false)));
				List<Empresa> empresas1 = new List<Empresa>();
				using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
				{
					sqlConnection.Open();
					using (SqlCommand sqlCommand = new SqlCommand())
					{
						sqlCommand.CommandText = "SELECT * FROM SenhasUnidades WHERE Usuário=@usuario ORDER BY Unidade";
						sqlCommand.Parameters.Add("@usuario", System.Data.SqlDbType.NChar).Value = usuario;
						sqlCommand.Connection = sqlConnection;
						using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
						{
							while (sqlDataReader.Read())
							{
								strs.Add(Convert.ToString(Funcoes.DbNull(sqlDataReader, "Unidade")));
							}
						}
						// Builds the comma-separated text for the IN clause: units '3', '5' and
						// '7' give '3, 5, 7'. While the text is still blank, an entry replaces it
						// instead of being appended.
						string empty = string.Empty;
						for (int i = 0; i < strs.Count; i++)
						{
							empty = (string.IsNullOrEmpty(empty.Trim()) ? strs[i] : string.Concat(empty, ", ", strs[i]));
						}
						// The command object is reused, so the @usuario parameter added for the
						// first query stays bound and feeds the EmpresasRestritas subquery.
						sqlCommand.CommandText = string.Concat("SELECT \r\n\t                                            E.CodEmpresa, E.Fantasia, E.Unidade, E.Conciliadora, U.ModLib\r\n                                            FROM Empresas E\r\n                                            INNER JOIN Unidades U ON U.CodUnidade = E.Unidade \r\n                                            WHERE E.Unidade IN (", empty, ")\r\n                                                AND E.CodEmpresa NOT IN (\r\n                                                    SELECT Empresa \r\n                                                    FROM EmpresasRestritas \r\n                                                    WHERE Usuário=@usuario) \r\n                                            ORDER BY E.CodEmpresa");
						using (SqlDataReader sqlDataReader1 = sqlCommand.ExecuteReader())
						{
							while (sqlDataReader1.Read())
							{
								Empresa empresa = new Empresa()
								{
									codEmpresa = Convert.ToInt32(Funcoes.DbNull(sqlDataReader1, "CodEmpresa")),
									codUnidade = Convert.ToInt32(Funcoes.DbNull(sqlDataReader1, "Unidade")),
									nomeEmpresa = Convert.ToString(Funcoes.DbNull(sqlDataReader1, "Fantasia")).ToUpper(),
									conciliadora = Convert.ToInt32(Funcoes.DbNull(sqlDataReader1, "Conciliadora"))
								};
								// A missing setting becomes '0' through Funcoes.Nz. The text
								// 'False' and the number 0 both give false; any other integer
								// gives true.
								string str = Convert.ToString(Funcoes.Nz(Funcoes.Pesquisa("Codigo", "DadosEntidades", string.Concat("CodEntidade=139 And Descreve='UsaGR' And Unidade=", empresa.codUnidade), false), "0")).Trim();
								if (str == "False")
								{
									empresa.usaGR = false;
								}
								else if (Convert.ToInt32(str) == 0)
								{
									empresa.usaGR = false;
								}
								else
								{
									empresa.usaGR = true;
								}
								// A company whose unit's ModLib value fails the sales-module check
								// is left out, even though it has already been read and built.
								if (LiberacaoModuloUtil.validaModuloVendas(Convert.ToString(Funcoes.DbNull(sqlDataReader1, "ModLib")), empresa.codUnidade))
								{
									empresas1.Add(empresa);
								}
							}
						}
					}
				}
				empresas = empresas1;
			}
			catch (Exception exception)
			{
				// Callers get a plain Exception whose message is the original message, a hyphen
				// and the source; nothing is logged here.
				throw new Exception(string.Concat(exception.Message, "-", exception.Source));
			}
			return empresas;
		}

		/// <summary>
		/// Only the three codes are filled, each through AppExtensions.DefaultInt with 0 as the
		/// default. nomeEmpresa stays null, usaGR stays false, and no restriction or module filter
		/// applies.
		/// </summary>
		public static List<Empresa> BuscarEmpresasUnidade(long codigoUnidade)
		{
			List<Empresa> empresas;
			try
			{
				List<Empresa> empresas1 = new List<Empresa>();
				using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
				{
					sqlConnection.Open();
					using (SqlCommand sqlCommand = new SqlCommand())
					{
						sqlCommand.CommandText = "\r\n                            SELECT\r\n                                CodEmpresa,\r\n                                Unidade,\r\n                                Conciliadora\r\n                            FROM Empresas WHERE Unidade = @CodigoUnidade\r\n                        ";
						sqlCommand.Parameters.AddWithValue("@CodigoUnidade", codigoUnidade);
						sqlCommand.Connection = sqlConnection;
						using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
						{
							while (sqlDataReader.Read())
							{
								Empresa empresa = new Empresa()
								{
									codEmpresa = AppExtensions.DefaultInt(sqlDataReader["CodEmpresa"], 0),
									codUnidade = AppExtensions.DefaultInt(sqlDataReader["Unidade"], 0),
									conciliadora = AppExtensions.DefaultInt(sqlDataReader["Conciliadora"], 0)
								};
								empresas1.Add(empresa);
							}
						}
					}
				}
				empresas = empresas1;
			}
			catch (Exception exception)
			{
				// The log entry names the method with the unit code, for example
				// 'BuscarEmpresasUnidade(12)'.
				LogHandler.WriteErrorLog(string.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, codigoUnidade), exception.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
				throw exception;
			}
			return empresas;
		}

		/// <summary>
		/// Returns the Empresa of the first OSs row whose Planílha matches. planilhaOs is a string
		/// bound to an Int parameter, so it has to hold an integer.
		/// </summary>
		public static int BuscaEmpresaOS(string planilhaOs)
		{
			int item;
			using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
			{
				sqlConnection.Open();
				using (SqlCommand sqlCommand = new SqlCommand())
				{
					sqlCommand.CommandText = "SELECT Empresa FROM OSs WHERE Planílha=@Planilha";
					sqlCommand.Parameters.Add("@Planilha", System.Data.SqlDbType.Int).Value = planilhaOs;
					sqlCommand.Connection = sqlConnection;
					using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
					{
						sqlDataReader.Read();
						item = Convert.ToInt32(Funcoes.DbNull(sqlDataReader, "Empresa"));
					}
				}
			}
			return item;
		}
	}
}
