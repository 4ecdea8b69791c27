/*
 * Loads and checks an integration user's profile. processaDadosUsuario opens one connection and
 * one command bound to @usuario, reads the user's default company, unit, level and module flags
 * from Senhas, then builds the list of units with their allowed companies; both steps fill this
 * instance, which is returned. Exists, EmaiValid and UnidadeValida check the login, the registered
 * e-mail and the chosen Unidade, and UnidadeValida needs Unidades filled first.
 * AtualizarUsuarioFirebase sends a user and a unit as JSON in an HTTP PUT.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WebApiServiceMobile.Models.All_Manager {
	public class UsuarioAllManager {
		public struct EmpresaUsuario {
			public int codigo;
			public string fantasia;
		}

		/// <summary>
		/// One unit and the companies the user may use in it, grouped by
		/// preencheDadosUnidadeUsuario; idFirebase is an empty string when the unit has no stored
		/// document ID.
		/// </summary>
		public struct UnidadeUsuario {
			public int unidade;
			public List<EmpresaUsuario> empresas;
			public string idFirebase;
		}

		private const string X_ACCESS_TOKEN = "<X_ACCESS_TOKEN>";
		public string DisplayName { get; set; }
		public string Email { get; set; }
		public string UsuarioIntegracao { get; set; }
		public string SenhaIntegracao { get; set; }
		public int NivelGerencial { get; set; }
		public int Unidade { get; set; }
		public int EmpresaPadrao { get; set; }
		public int UnidadePadrao { get; set; }
		public bool AllFinanceiro { get; set; }
		public bool AllLiberacao { get; set; }
		public bool AllTecnica { get; set; }
		public bool AllVendas { get; set; }
		public List<UnidadeUsuario> Unidades { get; set; }

		/// <summary>
		/// With toUpdate, only a Senhas row for the login must exist, with quotes doubled for the
		/// SQL literal; otherwise the password must also validate, with Usuario.ValidarUsuario
		/// returning exactly "Login OK".
		/// </summary>
		public bool Exists(bool toUpdate) {
			if(toUpdate) {
				return Convert.ToInt32(Funcoes.DCount("1", "Senhas", $"Usuário = '{UsuarioIntegracao?.Replace("'", "''")}'")) > 0;
			}
			return Usuario.ValidarUsuario(UsuarioIntegracao, SenhaIntegracao, false) == "Login OK";
		}

		/// <summary>
		/// Compares ignoring case and outer spaces; a NULL EmailCadastro reads as an empty string,
		/// so it only matches an empty Email, and a null Email throws.
		/// </summary>
		public bool EmaiValid() {
			return Funcoes.Pesquisa("ISNULL(EmailCadastro,'')", "SENHAS", $"Usuário = '{UsuarioIntegracao?.Replace("'", "''")}'", false).ToString().ToLower().Trim() == Email.ToLower().Trim();
		}

		public bool UnidadeValida() {
			// FindIndex returns -1 when no unit matches; a null Unidades list throws.
			return Unidades.FindIndex(u => Unidade == u.unidade) > -1;
		}

		internal UsuarioAllManager processaDadosUsuario(bool toUpdate, bool admin) {
			try {
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false))) {
					conn.Open();

					using (SqlCommand cmd = new SqlCommand("", conn)) {
						cmd.Parameters.AddWithValue("@usuario", UsuarioIntegracao);
						preencheDadosUsuario(toUpdate, cmd);
						preencheDadosUnidadeUsuario(cmd);
					}
				}

				return this;
			} catch {
				throw new Exception("Internal Server Error!");
			}
		}

		/// <summary>
		/// A new HttpClient per call sends the token header and a body shaped like {user: ...,
		/// unidade: n}; a non-success status throws in EnsureSuccessStatusCode and is rethrown
		/// carrying only the message.
		/// </summary>
		public static async Task AtualizarUsuarioFirebase(UsuarioAllManager usuario, int unidade) {
			try {
				using (var client = new HttpClient()) {
					client.DefaultRequestHeaders.Add("x-access-token", X_ACCESS_TOKEN);
					var content = new StringContent(JsonConvert.SerializeObject(new { user = usuario, unidade }), Encoding.UTF8, "application/json");
					var response = await client.PutAsync("http://api.allmanager.example/users", content);
					response.EnsureSuccessStatusCode();
				}
			} catch (HttpRequestException e) {
				throw new HttpRequestException(e.Message);
			}
		}

		private EmpresaUsuario addEmpresa(SqlDataReader dr) {
			return new EmpresaUsuario {
				codigo = Convert.ToInt32(Funcoes.DbNull(dr, "CodEmpresa")),
				fantasia = Funcoes.DbNull(dr, "Fantasia").ToString()
			};
		}

		/// <summary>
		/// Starts a unit group from the current row, with that row's company as its first member.
		/// </summary>
		private UnidadeUsuario addUnidade(SqlDataReader dr) {
			return new UnidadeUsuario {
				unidade = Convert.ToInt32(Funcoes.DbNull(dr, "Unidade")),
				idFirebase = dr["idFirebase"].ToString(),
				empresas = new List<EmpresaUsuario> { addEmpresa(dr) }
			};
		}

		private void preencheDadosUsuario(bool toUpdate, SqlCommand cmd) {
			try {
				// toUpdate adds SenhaSis and EmailCadastro so the password and e-mail can be
				// loaded; a user qualifies when not inactive or when the deactivation date,
				// treated as far future if missing, is still ahead.
				cmd.CommandText = $@"SELECT u.Empresa, empresaPadrao.Unidade, u.NívelLiberação, 
                                                u.AllFinanceiro, u.AllLiberacao, u.AllTecnica, u.AllVendas, UsuárioInativo
                                                {(toUpdate ? ",u.SenhaSis, u.EmailCadastro" : "")}
                                            FROM Senhas u
                                            INNER JOIN Empresas empresaPadrao ON(u.Empresa = empresaPadrao.CodEmpresa)
                                            WHERE u.Usuário = @usuario AND
                                            (ISNULL(u.UsuárioInativo,0)  = 0 OR ISNULL(u.DataDesativação, '12/31/2100') > GETDATE())";

				using (SqlDataReader dr = cmd.ExecuteReader()) {
					// Only the first row is read; with no match every property keeps its previous
					// value.
					if(dr.Read()) {
						EmpresaPadrao = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa"));
						UnidadePadrao = Convert.ToInt32(Funcoes.DbNull(dr, "Unidade"));
						NivelGerencial = Convert.ToInt32(Funcoes.DbNull(dr, "NívelLiberação"));
						AllFinanceiro = Convert.ToBoolean(Funcoes.DbNull(dr, "AllFinanceiro"));
						AllLiberacao = Convert.ToBoolean(Funcoes.DbNull(dr, "AllLiberacao"));
						AllTecnica = Convert.ToBoolean(Funcoes.DbNull(dr, "AllTecnica"));
						AllVendas = Convert.ToBoolean(Funcoes.DbNull(dr, "AllVendas"));
						if(toUpdate) {
							// The stored password is decrypted, so SenhaIntegracao holds the plain
							// value.
							SenhaIntegracao = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.DbNull(dr, "SenhaSis")));
							Email = Funcoes.DbNull(dr, "EmailCadastro").ToString();
						}
					}
				}
			} catch {
				throw new Exception("Internal Server Error!");
			}
		}

		private void preencheDadosUnidadeUsuario(SqlCommand cmd) {
			try {
				// ORDER BY su.Unidade lets the loop below group consecutive rows; companies listed
				// in EmpresasRestritas for this user and unit are left out.
				cmd.CommandText = @"SELECT su.Unidade, e.CodEmpresa, e.Fantasia, ISNULL(u.DocumentIDFirebase,'') idFirebase
                                            FROM SenhasUnidades su
                                            INNER JOIN Unidades u ON (u.CodUnidade = su.Unidade)
                                            INNER JOIN Empresas e ON (e.Unidade = su.Unidade)
                                            WHERE su.Usuário = @usuario 
                                            AND e.CodEmpresa 
	                                            NOT IN ( 
		                                            SELECT er.Empresa 
		                                            FROM EmpresasRestritas er 
		                                            WHERE er.Usuário = su.Usuário 
			                                            AND er.Unidade = e.Unidade)
                                            ORDER BY su.Unidade";
				using (SqlDataReader dr = cmd.ExecuteReader()) {
					Unidades = new List<UnidadeUsuario>();
					while(dr.Read()) {
						if(Unidades.Any()) {
							// Last() returns a copy of the struct, but empresas is a shared List
							// reference, so the Add lands in the stored group. Example: rows
							// (1,A),(1,B),(2,C) give unit 1 with A and B, and unit 2 with C.
							if(Unidades.Last().unidade == Convert.ToInt32(dr["Unidade"])) {
								Unidades.Last().empresas.Add(addEmpresa(dr));
							} else {
								Unidades.Add(addUnidade(dr));
							}
						} else {
							Unidades.Add(addUnidade(dr));
						}
					}
				}
			} catch {
				throw new Exception("Internal Server Error!");
			}
		}
	}
}
