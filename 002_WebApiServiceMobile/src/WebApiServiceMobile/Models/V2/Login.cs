/*
 * Signs mobile app users in and out against the Senhas table. It keeps one DispositivosMobile row
 * per user, app package and device GUID. LoginUsuarioMobile validates the credentials, loads the
 * user with BuscarUsuario, and keeps only units that have the segment chosen from the package
 * name. It then registers the device, reads per-user and per-unit app settings, and loads the
 * unit's entities. One SqlCommand is reused across those steps, so its parameters are cleared
 * between them. Logout, feedback, active-user, version and terms checks are separate calls, each
 * with its own connection. GravarLog sends login and logout events to LogMetrics.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.Util;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Sign-in of the mobile apps (OS, supervisor and sales), their devices (DispositivosMobile)
    /// and the login/logout log of every app.
    /// </summary>
    public class Login
    {
        /// <summary>
        /// The signed-in user as the app keeps it. The quote parameters (fatorDivisor and the
        /// minimum values) are the app's own settings, sent back with each quote.
        /// </summary>
        public class Usuario
        {
            public int codUsuario;
            public string usuario;
            public string email;
            public int codFuncionario;
            public string nome;
            public int codEmpresa;
            public int codUnidade;
            /// <summary>
            /// Read from NívelLiberação as a 64-bit value.
            /// </summary>
            public long nivelLiberacao;
            public bool feedbackUsuario;
            /// <summary>
            /// Result of RegistraDispositivo for this device. False means the user signed in on a
            /// phone not enabled for this app.
            /// </summary>
            public bool dispositivoHabilitado;
            public bool escondeTelefoneOS;
            public bool controlaRastreabilidade;
            public bool alteraEtapaOS;
            public bool naoEnviaCritica;
            /// <summary>
            /// Comes from the chosen unit's DistanciaMaximaAtendimento. It stays 0 when that value
            /// is NULL or the unit is not found.
            /// </summary>
            public double distanciaMaximaAtendimento;
            public bool solicitaChecklistManutencaoVeiculo;
            public bool usaDistanciaSupervisor;
            /// <summary>
            /// Holds only the units that passed ValidarUnidadesComSegmento for the app's segment.
            /// </summary>
            public List<Unidade.UnidadeV2> unidades;
            public List<Entidade> entidades;

            public bool usaCustoPadrao;
            public bool somaServicos;
            public decimal fatorDivisor;
            public bool preencheFator;
            public decimal valorMinimoComodato;
            public decimal valorMinimoMonitoramento;
            public decimal baseValorMinimo;
            public bool usaIndiceComodato;
            public int valorIndiceComodato;
            public List<IndiceComodato> indiceComodato;
        }

        public class IndiceComodato
        {
            public int indice;
            public double valorIndice;
        }

        /// <summary>
        /// The fields mirror the parameters of LoginUsuarioMobile. sincronizaUsuario stands for
        /// sincronizandoUsuario, and there is no field for novaSenha.
        /// </summary>
        public class DadosLogin
        {
            public string user;
            public string password;
            public string guiId;
            public string idFcm;
            public string idPacote;
            public bool liberaDispositivo;
            public int unidade;
            public int empresa;
            public bool sincronizaUsuario;
            public string appVersion;
        }

        public class ErroLogin
        {
            public string titulo;
            public string mensagem;

            public ErroLogin(string titulo, string mensagem)
            {
                this.titulo = titulo;
                this.mensagem = mensagem;
            }
        }

        /// <summary>
        /// Checks user and password (Usuario.ValidarUsuario), the app's module on the user's units,
        /// and binds the device: a new device of the user for the same app is only enabled when
        /// liberaDispositivo is set or the user has no enabled device for that app yet. A
        /// synchronisation (sincronizandoUsuario) only reloads the data.
        /// novaSenha is not used by the callers (always empty).
        /// </summary>
        public static async Task<Usuario> LoginUsuarioMobile(string user, string password, string novaSenha, string guiId, string idFcm, string idPacote,
            bool liberaDispositivo, int unidade, int empresa, bool sincronizandoUsuario, string appVersion)
        {
            try
            {
                // global:: reaches the top-level Usuario class, since the plain name would resolve
                // to the nested Login.Usuario.
                string validacao = global::Usuario.ValidarUsuario(user, password, false);
                if (!validacao.Equals(global::Usuario.LOGIN_OK))
                    throw new Exception(validacao);

                // Runs before BuscarUsuario, whose query reads S.FeedbackUsuario. atualizaFeedback
                // makes the same call before writing that column.
                AtualizaBancoScripts.AdicionaCampoFeedbackUsuario();
                // Returns null only when no Senhas row matches by e-mail (input containing "@") or
                // by user name. That case is reported as a wrong user or password.
                Usuario usuario = BuscarUsuario(user);
                if (usuario == null)
                    throw new Exception(global::Usuario.USUARIO_SENHA_INCORRETA);

                // Units are looked up by the user's e-mail, so a user without units fails before
                // the module check.
                List<Unidade.UnidadeV2> unidades = Unidade.BuscarUnidades(usuario.email);
                if (unidades.Count == 0)
                    throw new Exception(global::Usuario.USUARIO_SEM_ACESSO);
                // SegmentoDoAplicativo picks the segment from idPacote. If no unit has that
                // segment, the module counts as not contracted.
                usuario.unidades = Unidade.ValidarUnidadesComSegmento(unidades, SegmentoDoAplicativo(idPacote)).ToList();
                if (usuario.unidades.Count == 0)
                    throw new Exception(global::Usuario.MODULO_NAO_CONTRATADO);

                // empresa replaces the user's own company and its unit, and a positive unidade
                // then overrides the unit. For example, empresa 3 and unidade 7 give codEmpresa 3
                // with codUnidade 7, not the unit of company 3.
                if (empresa > 0)
                {
                    usuario.codEmpresa = empresa;
                    usuario.codUnidade = Funcoes.RetornaCodUnidade(empresa);
                }
                if (unidade > 0)
                    usuario.codUnidade = unidade;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    await conn.OpenAsync();
                    // The same command is reused for the schema calls, device registration and the
                    // settings query. That is why its parameters are cleared before each new set
                    // is added.
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        AtualizaBancoScripts.AdicionaTabelasLogin(cmd);
                        AtualizaBancoScripts.AdicionaCampoUsuario(cmd);
                        cmd.Parameters.Clear();
                        // RegistraDispositivo adds its own parameters, including @IDUsuario. The
                        // settings query adds @IDUsuario again only after the next clear.
                        usuario.dispositivoHabilitado = RegistraDispositivo(cmd, usuario.codUsuario, guiId, idFcm, idPacote, appVersion, liberaDispositivo, sincronizandoUsuario);

                        cmd.Parameters.Clear();
                        // Unidades is joined on the parameter, not on a Senhas column, so the row
                        // carries the chosen unit's settings. An unknown unit leaves the U columns
                        // NULL, and an unknown user leaves every flag at its default.
                        cmd.CommandText = @"SELECT S.EscondeTelefoneOS, S.ControlaRastreabilidade, S.OSMobileAlteraEtapa, S.OSMobileNaoEnviaCritica,
                                                   U.DistanciaMaximaAtendimento, U.OSMobileSolicitaChecklistManutVei, U.UsaDistanciaSupervisor
                                            FROM Senhas S LEFT JOIN Unidades U ON U.CodUnidade = @CodUnidade
                                            WHERE S.IDUsuário = @IDUsuario";
                        cmd.Parameters.Add("@CodUnidade", SqlDbType.Int).Value = usuario.codUnidade;
                        cmd.Parameters.Add("@IDUsuario", SqlDbType.Int).Value = usuario.codUsuario;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                usuario.escondeTelefoneOS = Convert.ToBoolean(Funcoes.DbNull(dr, "EscondeTelefoneOS"));
                                usuario.controlaRastreabilidade = Convert.ToBoolean(Funcoes.DbNull(dr, "ControlaRastreabilidade"));
                                usuario.alteraEtapaOS = Convert.ToBoolean(Funcoes.DbNull(dr, "OSMobileAlteraEtapa"));
                                usuario.naoEnviaCritica = Convert.ToBoolean(Funcoes.DbNull(dr, "OSMobileNaoEnviaCritica"));
                                usuario.distanciaMaximaAtendimento = Convert.ToDouble(Funcoes.DbNull(dr, "DistanciaMaximaAtendimento"));
                                usuario.solicitaChecklistManutencaoVeiculo = Convert.ToBoolean(Funcoes.DbNull(dr, "OSMobileSolicitaChecklistManutVei"));
                                usuario.usaDistanciaSupervisor = Convert.ToBoolean(Funcoes.DbNull(dr, "UsaDistanciaSupervisor"));
                            }
                        }
                    }
                }

                // Entities depend on the final codUnidade, so this call must follow the overrides
                // above.
                usuario.entidades = Entidade.retornaEntidadesLogin(usuario.codUnidade);

                // A synchronisation reloads the data without recording a new login event.
                if (!sincronizandoUsuario)
                    GravarLog(usuario.usuario, "Login", appVersion, idPacote, usuario.codUnidade);

                return usuario;
            }
            catch (Exception ex)
            {
                // Every failure is logged under "Login" and rethrown as a plain Exception carrying
                // only the message. Callers therefore receive the texts thrown above, such as the
                // global Usuario constants.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, "Login");
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Marks the user as logged out on the device (or on every device of the app when no
        /// device id is given) and logs the logout.
        /// </summary>
        public static bool LogoffUsuarioMobile(int codUsuario, string idPacote, string myGuid, string appVersao, int unidade)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        AtualizaBancoScripts.AdicionaCampoUsuario(cmd);
                        // Without myGuid, every device of the user for this package is marked
                        // logged out; with it, only that device is. Habilitado is left unchanged.
                        cmd.CommandText = "UPDATE DispositivosMobile SET UsuarioLogado = 0 WHERE IDUsuário = @IDUsuario AND IDPacote = @IDPacote"
                                          + (string.IsNullOrEmpty(myGuid) ? "" : " AND GUID = @GUID");
                        cmd.Parameters.Add("@IDUsuario", SqlDbType.Int).Value = codUsuario;
                        cmd.Parameters.Add("@IDPacote", SqlDbType.NVarChar).Value = idPacote ?? "";
                        // @GUID is added only when the query text contains the GUID clause.
                        if (!string.IsNullOrEmpty(myGuid))
                            cmd.Parameters.Add("@GUID", SqlDbType.NVarChar).Value = myGuid;
                        cmd.ExecuteNonQuery();
                    }
                }

                // The user name is looked up only for the log entry, with the where clause built
                // by concatenating the integer code.
                string usuario = Convert.ToString(Funcoes.Pesquisa("Usuário", "Senhas", "IDUsuário = " + codUsuario, false));
                GravarLog(usuario, "Logout", appVersao, idPacote, unidade);
                return true;
            }
            catch (Exception ex)
            {
                // A failure in the update, the lookup or GravarLog is logged and reported as false
                // instead of thrown.
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, "Login");
                return false;
            }
        }

        /// <summary>
        /// Records that the user has answered the feedback request of the app.
        /// </summary>
        public static bool atualizaFeedback(int codUsuario)
        {
            AtualizaBancoScripts.AdicionaCampoFeedbackUsuario();
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("UPDATE Senhas SET FeedbackUsuario = 1 WHERE IDUsuário = @IDUsuario", conn))
                {
                    cmd.Parameters.Add("@IDUsuario", SqlDbType.Int).Value = codUsuario;
                    // False when no Senhas row has this IDUsuário.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Empty when the user exists and is active, else the reason.
        /// </summary>
        public static string ValidaUsuarioAtivo(int codUsuario)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(UsuárioInativo, 0) AS Inativo, DataDesativação FROM Senhas WHERE IDUsuário = @IDUsuario", conn))
                {
                    cmd.Parameters.Add("@IDUsuario", SqlDbType.Int).Value = codUsuario;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (!dr.Read())
                            return "Usuário não encontrado.";

                        object desativacao = Funcoes.DbNull(dr, "DataDesativação");
                        // Counting as inactive needs both the flag and a deactivation date that is
                        // NULL or already reached. A flagged user whose DataDesativação is still
                        // in the future is reported active until that moment.
                        if (Convert.ToBoolean(Funcoes.DbNull(dr, "Inativo")) && (desativacao == null || Convert.ToDateTime(desativacao) <= DateTime.Now))
                            return "Usuário inativo.";
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// False when a newer version of the same app has already signed in (the highest
        /// VersãoApp recorded for the package in DispositivosMobile).
        /// </summary>
        public static bool ValidaUsuarioVersao(string idPacote, string appVersion)
        {
            int versaoApp = Funcoes.ConverteVersaoInteiro(appVersion);
            // Stays 0 when no version is recorded, so any appVersion passes when the package has
            // no recorded version.
            int versaoMaior = 0;
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT VersãoApp FROM DispositivosMobile WHERE IDPacote = @IDPacote AND VersãoApp IS NOT NULL", conn))
                {
                    cmd.Parameters.Add("@IDPacote", SqlDbType.NVarChar).Value = idPacote ?? "";
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string versao = Convert.ToString(Funcoes.DbNull(dr, "VersãoApp"));
                            // Values with no digit at all are skipped instead of being converted.
                            if (versao.Any(char.IsDigit))
                                versaoMaior = Math.Max(versaoMaior, Funcoes.ConverteVersaoInteiro(versao));
                        }
                    }
                }
            }
            // Equal versions pass, and only an appVersion that converts lower than the highest
            // recorded one fails. Devices of every user of the package count, not just those of
            // the signing-in user.
            return versaoApp >= versaoMaior;
        }

        /// <summary>
        /// Sends a login or logout of any app to the access metrics (LogMetrics); a failure there
        /// is only logged.
        /// </summary>
        public static void GravarLog(string usuario, string acao, string versao, string plataforma, int unidade = 0)
        {
            // plataforma receives idPacote from the callers in this class. The e-mail lookup
            // parameter is named @EmailCadastro when usuario contains "@" and @Usuário otherwise,
            // the same split BuscarUsuario uses.
            var parametros = new LogMetrics.MetricsRegisterParams
            {
                app = plataforma,
                versao = versao,
                usuario = usuario,
                unidade = unidade,
                email = Convert.ToString(Funcoes.Pesquisa("EmailCadastro", "Senhas",
                    new SqlParameter[] { new SqlParameter((usuario ?? "").Contains("@") ? "@EmailCadastro" : "@Usuário", usuario ?? "") }, false))
            };

            // The comparison ignores case, and any action other than "Logout" is sent as a login.
            if (string.Equals(acao, "Logout", StringComparison.OrdinalIgnoreCase))
                LogMetrics.RegisterLogout(parametros, "Login");
            else
                LogMetrics.RegisterLogin(parametros, "Login");
        }

        /// <summary>
        /// Whether the staff member with this e-mail accepted the terms of the application
        /// (TermosAceiteLGPD of his own customer record).
        /// </summary>
        public static bool ValidaTermosAplicativo(string emailCadastro, string aplicativo)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // Terms rows are keyed by customer code and reached through Senhas.Funcionário,
                // the same code BuscarUsuario joins to Clientes. One or more matching rows count
                // as accepted.
                using (SqlCommand cmd = new SqlCommand(@"SELECT COUNT(1) FROM TermosAceiteLGPD T
                                                         INNER JOIN Senhas S ON S.Funcionário = T.CodCliente
                                                         WHERE S.EmailCadastro = @Email AND T.Aplicativo = @Aplicativo", conn))
                {
                    cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = emailCadastro;
                    cmd.Parameters.Add("@Aplicativo", SqlDbType.NVarChar).Value = aplicativo;
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
        }

        private static Unidade.SegmentoUnidade SegmentoDoAplicativo(string idPacote)
        {
            // Checks lower-cased substrings, and "mobvendas" wins over "mobossuper" when both
            // appear. Null, empty or unrecognised packages fall back to OS_MOBILE.
            string pacote = (idPacote ?? "").ToLower();
            if (pacote.Contains("mobvendas"))
                return Unidade.SegmentoUnidade.PROSPECT_MOBILE;
            if (pacote.Contains("mobossuper"))
                return Unidade.SegmentoUnidade.OS_SUPERVISOR;
            return Unidade.SegmentoUnidade.OS_MOBILE;
        }

        private static Usuario BuscarUsuario(string user)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                // Only the column name is interpolated, and it is one of two fixed names; the user
                // value itself goes in as @Usuario. The LEFT JOINs keep a user that has no
                // Clientes or Empresas row; that user's nome then reads empty and codUnidade reads
                // 0.
                using (SqlCommand cmd = new SqlCommand($@"SELECT S.IDUsuário, S.Usuário, S.EmailCadastro, S.Funcionário, S.Empresa, S.NívelLiberação, S.FeedbackUsuario,
                                                                C.Nome, E.Unidade
                                                         FROM Senhas S
                                                         LEFT JOIN Clientes C ON C.CodCliente = S.Funcionário
                                                         LEFT JOIN Empresas E ON E.CodEmpresa = S.Empresa
                                                         WHERE {(user.Contains("@") ? "S.EmailCadastro" : "S.Usuário")} = @Usuario", conn))
                {
                    cmd.Parameters.Add("@Usuario", SqlDbType.NVarChar).Value = user;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is used, even when several rows share the
                        // same login value.
                        if (!dr.Read())
                            return null;
                        return new Usuario
                        {
                            codUsuario = Convert.ToInt32(Funcoes.DbNull(dr, "IDUsuário")),
                            usuario = Convert.ToString(Funcoes.DbNull(dr, "Usuário")),
                            email = Convert.ToString(Funcoes.DbNull(dr, "EmailCadastro")),
                            codFuncionario = Convert.ToInt32(Funcoes.DbNull(dr, "Funcionário")),
                            nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")),
                            codEmpresa = Convert.ToInt32(Funcoes.DbNull(dr, "Empresa")),
                            codUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "Unidade")),
                            nivelLiberacao = Convert.ToInt64(Funcoes.DbNull(dr, "NívelLiberação")),
                            feedbackUsuario = Convert.ToBoolean(Funcoes.DbNull(dr, "FeedbackUsuario"))
                        };
                    }
                }
            }
        }

        /// <summary>
        /// A device is one app (IDPacote) on one phone (GUID) of one user. Returns whether it is
        /// enabled.
        /// </summary>
        private static bool RegistraDispositivo(SqlCommand cmd, int codUsuario, string guiId, string idFcm, string idPacote, string appVersion, bool liberaDispositivo, bool sincronizando)
        {
            // All parameters are added once, up front, and shared by every statement below. The
            // command must therefore arrive without leftover parameters of the same names.
            cmd.Parameters.Add("@IDUsuario", SqlDbType.Int).Value = codUsuario;
            cmd.Parameters.Add("@IDPacote", SqlDbType.NVarChar).Value = idPacote ?? "";
            cmd.Parameters.Add("@GUID", SqlDbType.NVarChar).Value = guiId ?? "";
            cmd.Parameters.Add("@IDFcm", SqlDbType.NVarChar).Value = (object)idFcm ?? DBNull.Value;
            cmd.Parameters.Add("@VersaoApp", SqlDbType.NVarChar).Value = (object)appVersion ?? DBNull.Value;
            // Uses the server's local clock.
            cmd.Parameters.Add("@Agora", SqlDbType.DateTime).Value = DateTime.Now;

            cmd.CommandText = "SELECT Habilitado FROM DispositivosMobile WHERE IDUsuário = @IDUsuario AND IDPacote = @IDPacote AND GUID = @GUID";
            // null here means there is no row for this device. DBNull means a row whose Habilitado
            // is NULL, which takes the update path below.
            object habilitado = cmd.ExecuteScalar();

            cmd.CommandText = "SELECT COUNT(1) FROM DispositivosMobile WHERE IDUsuário = @IDUsuario AND IDPacote = @IDPacote AND GUID <> @GUID AND Habilitado = 1";
            bool outroHabilitado = Convert.ToInt32(cmd.ExecuteScalar()) > 0;

            // A device is enabled when forced, when no other device of the user is enabled for
            // this package, or when it already was. For example, suppose phone A is enabled and
            // phone B logs in for the first time without liberaDispositivo. Then habilitado is
            // null and outroHabilitado is true, so B is inserted disabled and logged out. With
            // liberaDispositivo, B is enabled and A is disabled.
            bool habilita = liberaDispositivo || !outroHabilitado || (habilitado != null && habilitado != DBNull.Value && Convert.ToBoolean(habilitado));
            if (liberaDispositivo)
            {
                // Disables and logs out every other device of the user for this package, leaving
                // this device as the only one enabled by this call.
                cmd.CommandText = "UPDATE DispositivosMobile SET Habilitado = 0, UsuarioLogado = 0 WHERE IDUsuário = @IDUsuario AND IDPacote = @IDPacote AND GUID <> @GUID";
                cmd.ExecuteNonQuery();
            }

            cmd.Parameters.Add("@Habilitado", SqlDbType.Bit).Value = habilita;
            // A new device stores habilita as both Habilitado and UsuarioLogado. During a
            // synchronisation, an existing device only gets UltimoAcesso updated, and its flags
            // and FCM id stay as they were. Otherwise all of these values are refreshed.
            if (habilitado == null)
                cmd.CommandText = @"INSERT INTO DispositivosMobile (IDUsuário, GUID, IDFcm, IDPacote, Habilitado, UltimoAcesso, UsuarioLogado, VersãoApp)
                                    VALUES (@IDUsuario, @GUID, @IDFcm, @IDPacote, @Habilitado, @Agora, @Habilitado, @VersaoApp)";
            else if (sincronizando)
                cmd.CommandText = "UPDATE DispositivosMobile SET UltimoAcesso = @Agora WHERE IDUsuário = @IDUsuario AND IDPacote = @IDPacote AND GUID = @GUID";
            else
                cmd.CommandText = @"UPDATE DispositivosMobile SET IDFcm = @IDFcm, Habilitado = @Habilitado, UltimoAcesso = @Agora, UsuarioLogado = @Habilitado, VersãoApp = @VersaoApp
                                    WHERE IDUsuário = @IDUsuario AND IDPacote = @IDPacote AND GUID = @GUID";
            cmd.ExecuteNonQuery();

            // The computed flag is returned even during a synchronisation, where it is not written
            // to the row.
            return habilita;
        }
    }
}
