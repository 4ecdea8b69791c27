/*
 * Adds missing tables and columns to the application's SQL Server database. Each entry point names
 * a table, a column and a SQL type, and passes them to a private helper. The helper wraps an ALTER
 * TABLE in a check against INFORMATION_SCHEMA, so running it again does nothing once the column
 * exists. Entry points either reuse a caller's command, whose connection must already be open, or
 * open and dispose their own connection from Funcoes.ConnString(false). The helpers overwrite
 * CommandText on every call, so one command can be reused for many columns in sequence.
 * AtualizaTabelaDB and several entry points log failures through LogHandler and rethrow them,
 * while the token, notification and social-link table creators return false instead.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using WebApiServiceMobile.Handlers;

namespace WebApiServiceMobile.Models.Util
{
	public class AtualizaBancoScripts
	{
		/// <summary>
		/// The caller's command must already have an open connection. The helper replaces its
		/// CommandText, so any text previously on cmd is lost.
		/// </summary>
		public static bool AdicionaObservacoesTecnicasCliente(SqlCommand cmd)
		{
			return AtualizaTabelaDB(cmd, "Clientes", "ObservacoesTecnicas", "ntext");
		}

		public static bool AdicionaDistanciaMaximaPermitidaAtendimento(SqlCommand cmd)
		{
			return AtualizaTabelaDB(cmd, "Unidades", "DistanciaMaximaAtendimento", "real");
		}

		public static bool AdicionaCheckListOsManutencao(SqlCommand cmd)
		{
			return AtualizaTabelaDB(cmd, "Unidades", "OSMobileSolicitaChecklistManutVei", "bit");
		}

		public static bool AdicionaEscondeTelefoneOS(SqlCommand cmd)
		{
			return AtualizaTabelaDB(cmd, "Senhas", "EscondeTelefoneOS", "bit");
		}

		/// <summary>
		/// Opens and disposes its own connection. The command starts with empty text, which
		/// AtualizaTabelaDB replaces before executing.
		/// </summary>
		public static bool AdicionaTempoBloqueioCentralSigma()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();
				using (SqlCommand sql = new SqlCommand(string.Format(""), conn))
				{
					return AtualizaTabelaDB(sql, "Unidades", "TempoBloqueioCentralSigma", "real");
				}
			}
		}

		public static bool AdicionaControleCriticaOS(SqlCommand cmd)
		{
			return AtualizaTabelaDB(cmd, "Senhas", "OSMobileNaoEnviaCritica", "bit");
		}

		/// <summary>
		/// The helper's boolean result is discarded, so only an exception tells the caller that
		/// something went wrong.
		/// </summary>
		internal static void adicionaPKEvbetor(SqlCommand cmd)
		{
			AtualizaTabelaDB(cmd, "OSs", "EvbetorPK", "nVarchar(150)");
		}

		/// <summary>
		/// Adds three nVarchar(600) columns one after another on the same command. Returns true
		/// whenever none of them throws, whatever each helper call returned; a failure on an
		/// earlier column stops the later ones from running.
		/// </summary>
		public static bool AdicionaMensagemPgtoCartaoPortal(SqlCommand cmd)
		{
			AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConPor_MensagemSMSConfirmacaoPgto", "nVarchar(600)");
			AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConPor_AssuntoEmailConfirmacaoPgto", "nVarchar(600)");
			AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConPor_MensagemEmailConfirmacaoPgto", "nVarchar(600)");
			return true;
		}

		public static bool AdicionaControlaRastreabilidade(SqlCommand sql)
		{
			return AtualizaTabelaDB(sql, "Senhas", "ControlaRastreabilidade", "bit");
		}

		/// <summary>
		/// Adds the column with default(0) through AtualizaTabelaDBComValor, on a connection this
		/// method opens itself rather than on the command passed in.
		/// </summary>
		internal static void AdicionaUsaDistanciaSupervisor(SqlCommand sql)
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDBComValor(cmd, "Unidades", "UsaDistanciaSupervisor", "bit", 0);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as AdicionaUsaDistanciaSupervisor: it adds a bit column
		/// defaulting to 0 to Clientes on its own connection.
		/// </summary>
		internal static void AdicionaValicaoDistanciaCheckIn(SqlCommand sql)
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDBComValor(cmd, "Clientes", "NãoValidaDistancia", "bit", 0);
				}
			}
		}

		public static bool AdicionaAcessoEtapaOS(SqlCommand sql)
		{
			return AtualizaTabelaDB(sql, "Senhas", "OSMobileAlteraEtapa", "bit");
		}

		/// <summary>
		/// Makes sure KmRota exists and then makes sure it has the type numeric(18,3). The same
		/// command is reused for the add, the type lookup and the possible alter.
		/// </summary>
		public static bool AdicionaKmRoteirizacaoOS(SqlCommand sql)
		{
			// This result only reflects the add step. It is returned only when the type already
			// matches.
			bool retorno = AtualizaTabelaDB(sql, "OSsRotas", "KmRota", "numeric (18, 3)");
			// BuscarTipoColunaDB reports the type without spaces: precision 18 and scale 3 become
			// "numeric(18,3)". An existing column of numeric(18,2) therefore fails this test and
			// is altered in place. The reader is disposed before the next command runs on this
			// connection.
			if (BuscarTipoColunaDB(sql, "OSsRotas", "KmRota") != "numeric(18,3)")
			{
				return AtualizaTabelaDBColunaExistente(sql, "OSsRotas", "KmRota", "numeric (18, 3)");
			}
			else
			{
				return retorno;
			}
		}


		/// <summary>
		/// Errors are logged here again after AtualizaTabelaDB has logged them, and then rethrown
		/// to the caller.
		/// </summary>
		public static void MigrationsRoteirizacaoOSHorus()
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
				{
					conn.Open();

					using (SqlCommand cmd = new SqlCommand())
					{
						// The command is built with neither text nor connection, so the connection
						// must be attached before any helper executes it.
						cmd.Connection = conn;

						AtualizaTabelaDB(cmd, "RoteirizacaoOS", "CaminhoRota", "varchar(MAX)");
						AtualizaTabelaDB(cmd, "RoteirizacaoOS", "DataCadastro", "datetime");
						AtualizaTabelaDB(cmd, "OSsRotas", "Ordenacao", "int");
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name,ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw ex;
			}
		}

		/// <summary>
		/// Adds the portal configuration columns one by one on a single command. The first column
		/// that throws stops the rest, and the error is logged and rethrown.
		/// </summary>
		public static void MigrationConfigPortalBanco()
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
				{
					conn.Open();

					using (SqlCommand cmd = new SqlCommand())
					{
						cmd.Connection = conn;
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalAceite", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalOS", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalSAC", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalNFE", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalContrato", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalBoleto", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalEventos", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalRastreamento", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalDadosConta", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalCartaoCredito", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalFoneUtil", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalDocumentoUtil", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalViagem", "char(1)");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "VisualizaDetalhesContrato", "char(1)");
						// The type argument is appended verbatim after the column name, so it can
						// carry NOT NULL and DEFAULT clauses. SQL Server needs such a default to
						// add a NOT NULL column to a table that already has rows.
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "LimiteDiasVisualizaCritica", "INT NOT NULL DEFAULT 0");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalListaChave", "BIT NOT NULL DEFAULT 0");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalValidaCartaoCredito", "BIT NOT NULL DEFAULT 1");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalVisualizaFaturaCartaoVencida", "BIT NOT NULL DEFAULT 0");
						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalTema", "text");
						// Opens a second connection of its own while this one is still open, so
						// LimiteDataRetroativa is added outside this command.
						AdicionarColunaLimiteDataRetroativa();
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw ex;
			}
		}

		/// <summary>
		/// Returns the column's type as DATA_TYPE followed by precision and scale in parentheses,
		/// using the caller's open command.
		/// </summary>
		static private string BuscarTipoColunaDB(SqlCommand cmd, string tabela, string coluna)
		{
			try
			{
				// CONCAT treats NULL as empty text. A numeric(18,3) column gives "numeric(18,3)",
				// an int gives "int(10,0)", and an nvarchar, which has no numeric precision, gives
				// "nvarchar(,)".
				cmd.CommandText = string.Format(@"
                    SELECT
	                    CONCAT(
		                    DATA_TYPE,
		                    '(',
		                    NUMERIC_PRECISION,
		                    ',',
		                    NUMERIC_SCALE,
		                    ')'
	                    ) Tipo
                    FROM INFORMATION_SCHEMA.COLUMNS 
                    WHERE 
	                    TABLE_NAME = '{0}' 
	                    AND COLUMN_NAME = '{1}'", tabela, coluna);

				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					string tipo = string.Empty;

					// If no row matches, the empty string is returned. If the table name exists in
					// more than one schema, the last row read wins.
					while (dr.Read())
					{
						tipo = dr["Tipo"].ToString();
					}

					return tipo;
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Adds a column only if INFORMATION_SCHEMA.COLUMNS has no entry for that table and column
		/// name. The match is made on the names alone, without a schema. On failure it logs the
		/// error and throws a plain Exception holding only the message, so callers never see the
		/// original SqlException.
		/// </summary>
		static private bool AtualizaTabelaDB(SqlCommand cmd, string tabela, string coluna, string tipo)
		{
			try
			{
				// For ("Senhas", "FeedbackUsuario", "bit") the batch runs "ALTER TABLE Senhas ADD
				// FeedbackUsuario bit;" only when the column is absent. The table name fills both
				// the lookup and the ALTER.
				cmd.CommandText = string.Format(@"IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{0}' AND COLUMN_NAME = '{1}')
	                                    ALTER TABLE {2} ADD {3} {4};", tabela, coluna, tabela, coluna, tipo);

				// The result is the row count from ExecuteNonQuery compared with zero. Several
				// callers discard it and rely only on exceptions.
				return cmd.ExecuteNonQuery() > 0;
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// The counterpart of AtualizaTabelaDB for existing columns: it changes the type only when
		/// the column is present, and logs and rethrows in the same way.
		/// </summary>
		static private bool AtualizaTabelaDBColunaExistente(SqlCommand cmd, string tabela, string coluna, string tipo)
		{
			try
			{
				cmd.CommandText = string.Format(@"IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{0}' AND COLUMN_NAME = '{1}')
	                                    ALTER TABLE {2} ALTER COLUMN {3} {4};", tabela, coluna, tabela, coluna, tipo);

				return cmd.ExecuteNonQuery() > 0;
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}



		/// <summary>
		/// Runs the login-related column additions in this order on the caller's command. The first
		/// helper that throws stops the remaining ones.
		/// </summary>
		internal static void AdicionaTabelasLogin(SqlCommand cmd)
		{
			AdicionaDistanciaMaximaPermitidaAtendimento(cmd);
			AdicionaCheckListOsManutencao(cmd);
			AdicionaEscondeTelefoneOS(cmd);
			AdicionaAcessoEtapaOS(cmd);
			AdicionaControlaRastreabilidade(cmd);
			// These last two open their own connections instead of using cmd.
			AdicionaUsaDistanciaSupervisor(cmd);
			AdicionaValicaoDistanciaCheckIn(cmd);
		}

		/// <summary>
		/// Writes the guarded ALTER inline instead of going through AtualizaTabelaDB. Returns true
		/// once the batch runs without error, whether or not the column was actually added.
		/// </summary>
		public static bool AdicionaInformacaoBateria(SqlCommand cmd)
		{
			try
			{
				cmd.CommandText = @"IF NOT EXISTS
                                        (
	                                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'OSNotificações' AND COLUMN_NAME = 'InfoBateria'
                                        )
		                                        ALTER TABLE OSNotificações ADD InfoBateria nVarchar(30);";

				cmd.ExecuteNonQuery();

				return true;
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Same as AdicionaInformacaoBateria, but for the GeoLocalização table.
		/// </summary>
		public static bool AdicionaInformacaoBateriaGeolocalizacao(SqlCommand cmd)
		{
			try
			{
				cmd.CommandText = @"IF NOT EXISTS
                                        (
	                                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'GeoLocalização' AND COLUMN_NAME = 'InfoBateria'
                                        )
		                                        ALTER TABLE GeoLocalização ADD InfoBateria nVarchar(30);";

				cmd.ExecuteNonQuery();

				return true;
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Adds the bit column UsuarioLogado to DispositivosMobile when it is absent. Failures are
		/// logged and rethrown with the message only.
		/// </summary>
		public static void AdicionaCampoUsuario(SqlCommand cmd)
		{
			try
			{
				cmd.CommandText = @"IF NOT EXISTS
                                        (
	                                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'DispositivosMobile' AND COLUMN_NAME = 'UsuarioLogado'
                                        )
		                                        ALTER TABLE DispositivosMobile ADD UsuarioLogado bit;";

				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Both columns go through the same command, so a failure on the first prevents the second.
		/// The error is logged once by the helper and again here.
		/// </summary>
		public static bool AdicionaColunasDistrato(SqlCommand cmd)
		{
			try
			{
				AtualizaTabelaDB(cmd, "RemetenteAceiteBravezaico", "AssuntoDistrato", "nVarchar(MAX)");
				AtualizaTabelaDB(cmd, "RemetenteAceiteBravezaico", "TextoEmailDistrato", "nVarchar(MAX)");

				return true;
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw new Exception(ex.Message);
			}
		}

		public static void AdicionaCampoCodigoDistrato()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "AceiteDigital", "Distrato_Codigo", "int");
				}
			}
		}

		public static void AdicionaCampoCodigoPostoServico()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "AceiteDigital", "Posto_Servico_Codigo", "numeric");
				}
			}
		}

		/// <summary>
		/// Errors are rethrown as a plain Exception holding the message. The logging happens inside
		/// AtualizaTabelaDB.
		/// </summary>
		public static void AdicionaColunasAutorizadoAssina()
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
				{
					conn.Open();

					using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
					{
						AtualizaTabelaDB(cmd, "OSEntregas", "AutorizadoApp", "bit");
						AtualizaTabelaDB(cmd, "OSEntregas", "AssinaMobile", "bit");
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}

		}

		public static void AdicionaCampoFeedbackUsuario()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "Senhas", "FeedbackUsuario", "bit");
				}
			}
		}

		static internal void AdicionaCampoOrigemSistema()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					// A char type with no length gives a one-character column in SQL Server.
					AtualizaTabelaDB(cmd, "Prospects", "OrigemSistema", "char");
				}
			}
		}

		static internal void AdicionaAlteraSenhaPadrao()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDBComValor(cmd, "Clientes", "AlteroSenhaPadrao", "BIT", 0);
				}
			}
		}

		internal static void AdicionaCampoProdutoARetirar()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					// This bit column defaults to 1, unlike the other defaulted bit columns in
					// this class.
					AtualizaTabelaDBComValor(cmd, "ProdutosRastreioMobile", "ProdutoARetirar", "BIT", 1);
				}
			}
		}

		internal static void AdicionarTabelasSLA()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "OSs", "SLAAtendimento", "DateTime");
					AtualizaTabelaDB(cmd, "OSs", "SLAFechamento", "DateTime");
				}
			}
		}

		/// <summary>
		/// Like AtualizaTabelaDB, but appends a DEFAULT constraint built from valorDefault. Without
		/// a try block, any SqlException reaches the caller without being logged here.
		/// </summary>
		private static bool AtualizaTabelaDBComValor(SqlCommand cmd, string tabela, string coluna, string tipo, object valorDefault)
		{
			// For ("ProdutosRastreioMobile", "ProdutoARetirar", "BIT", 1) this builds "ALTER TABLE
			// ProdutosRastreioMobile ADD ProdutoARetirar BIT default(1);". The default is inserted
			// through the object's string form.
			cmd.CommandText = string.Format(@"IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{0}' AND COLUMN_NAME = '{1}')
	                                ALTER TABLE {2} ADD {3} {4} default({5});", tabela, coluna, tabela, coluna, tipo, valorDefault);

			return cmd.ExecuteNonQuery() > 0;
		}

		/// <summary>
		/// Runs CREATE TABLE with no existence check, so callers must call it only when the table
		/// is absent. An error from the server propagates unhandled.
		/// </summary>
		public static bool AdicionarTabelaProdutosRastreioMobile()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand sqlS = new SqlCommand(@"
                                                        CREATE TABLE ProdutosRastreioMobile(
	                                                        CodInterno NUMERIC (18,0) IDENTITY(1,1) NOT NULL,
	                                                        CodRastreio NUMERIC (18,0),
	                                                        CodOrdem NUMERIC (18,0),
	                                                        CodProduto NUMERIC (18,0),
	                                                        RegistroData DATETIME,
                                                            ProdutoARetirar BIT,
	                                                        CONSTRAINT PK_ProdutosRastreioMobile PRIMARY KEY (CodInterno)
                                                        );
                ", conn))
				{


					return sqlS.ExecuteNonQuery() > 0;
				}
			}
		}

		/// <summary>
		/// Creates the table and seeds it with one row of empty strings in the same batch. Any
		/// exception, including one from opening the connection, is swallowed and turned into false
		/// without logging.
		/// </summary>
		public static bool AdicionarTabelaLinksRedesSociaisPortal()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				try
				{
					conn.Open();

					using (SqlCommand sqlS = new SqlCommand(@"
                        CREATE TABLE 
                            ConfiguracoesPortalLinksRedesSociais(
                            CodInterno NUMERIC (18,0) IDENTITY(1,1),
                            ConPorLinkFacebook NVARCHAR(200),
                            ConPorLinkWhatsapp NVARCHAR(200),
                            ConPorLinkInstagram NVARCHAR(200),
                            ConPorLinkTelegram NVARCHAR(200),
                            ConPorLinkLinkedin NVARCHAR(200),
                            ConPorLinkTiktok NVARCHAR(200),
                            ConPorLinkYoutube NVARCHAR(200),
                            ConPorPhone NVARCHAR(200));
                        INSERT INTO ConfiguracoesPortalLinksRedesSociais(
	                        ConPorLinkFacebook,
                            ConPorLinkWhatsapp,
                            ConPorLinkInstagram,
                            ConPorLinkTelegram,
                            ConPorLinkLinkedin,
                            ConPorLinkTiktok,
                            ConPorLinkYoutube,
                            ConPorPhone
                        ) Values ('', '', '', '', '', '', '', '');", conn))
					{
						sqlS.ExecuteNonQuery();
						return true;
					}
				}
				catch
				{
					return false;
				}
			}
		}

		public static void AtualizarBancoLoginPortal()
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
				{
					conn.Open();

					using (SqlCommand cmd = new SqlCommand())
					{
						cmd.Connection = conn;

						AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalListaChave", "BIT NOT NULL DEFAULT 0");
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				throw ex;
			}
		}

		/// <summary>
		/// The TABLES check makes this safe to repeat: true is returned whether the table was just
		/// created or already existed. Errors are logged and reported as false.
		/// </summary>
		public static bool AdicionarTabelaTokensNotificacao()
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
				{
					conn.Open();

					using (SqlCommand cmd = new SqlCommand(@"", conn))
					{
						cmd.Connection = conn;
						cmd.CommandText = @"
                            IF NOT EXISTS (
                                SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                                WHERE TABLE_NAME = 'ClienteTokenNotificacaoPortal'
                            )
                            BEGIN
                            CREATE TABLE ClienteTokenNotificacaoPortal(
                                CodInterno NUMERIC (18,0) IDENTITY(1,1),
                                TokenDispositivo NVARCHAR(MAX),
                                CodCliente NUMERIC (18,0),
                                RecebeNotificacao BIT,
                                DataCadastro DATETIME
                            )
                            END
                        ";

						cmd.ExecuteNonQuery();

						return true;
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				return false;
			}
		}

		/// <summary>
		/// Same guarded pattern as AdicionarTabelaTokensNotificacao, for the
		/// ClienteNotificacoesPortal table.
		/// </summary>
		public static bool AdicionarTabelaNotificacao()
		{
			try
			{
				using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
				{
					conn.Open();

					using (SqlCommand cmd = new SqlCommand(@"", conn))
					{
						cmd.Connection = conn;
						cmd.CommandText = @"
                            IF NOT EXISTS (
                                SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                                WHERE TABLE_NAME = 'ClienteNotificacoesPortal'
                            )
                            BEGIN
                            CREATE TABLE ClienteNotificacoesPortal(
                                CodInterno NUMERIC (18,0) IDENTITY(1,1),
                                Title NVARCHAR(50),
                                Body NVARCHAR(MAX),
                                Screen NVARCHAR(MAX),
                                CodCliente NUMERIC (18,0),
                                DataEnvio DATETIME
                            )
                            END
                        ";

						cmd.ExecuteNonQuery();

						return true;
					}
				}
			}
			catch (Exception ex)
			{
				LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message, MethodInfo.GetCurrentMethod().DeclaringType.Name);
				return false;
			}
		}

		internal static void AdicionarColunaMotivoNaoAutoriza()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "OsEntregas", "MotivoNãoAutoriza", "NVARCHAR(255)");
				}
			}
		}

		internal static void AdicionarColunaConfigPortalBloqueiaInativos()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigPortalBloqueiaInativos", "BIT NOT NULL DEFAULT 0");
				}
			}
		}

		/// <summary>
		/// Opens its own connection, so it can be called on its own or from inside
		/// MigrationConfigPortalBanco.
		/// </summary>
		internal static void AdicionarColunaLimiteDataRetroativa()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "LimiteDataRetroativa", "datetime");
				}
			}
		}

		internal static void AdicionarColunaConfigPortalLinksRedesSociaisUnidade()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "ConfiguracoesPortalLinksRedesSociais", "Unidade", "int");
				}
			}
		}

		internal static void AdicionarColunaConfigPortalVisualizaBoletosAssessoria()
		{
			using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand(string.Format(""), conn))
				{
					AtualizaTabelaDB(cmd, "ConfiguracoesPortal", "ConfigBoletosAssessoria", "BIT NOT NULL DEFAULT 0");
				}
			}
		}
	}
}
