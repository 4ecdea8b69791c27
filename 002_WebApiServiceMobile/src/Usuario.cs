/*
 * Checks logins against the Senhas and PortalContatos tables and returns one of the message
 * constants, with LOGIN_OK meaning success, so callers compare the returned string.
 * ValidarUsuario, ValidarUsuarioHorus and ValidarAdmin first call ValidarInativacao, which throws
 * for an inactive user. Each then applies its own ordered checks: holiday and working-hours
 * limits, the user's units and contracted segment, and the stored password. Each time, a '@' in
 * the text decides whether the user is matched by e-mail or by user name. Errors are written with
 * LogHandler and rethrown, so inactivation and database failures reach callers as exceptions
 * rather than messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FluorineFx;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web.Security;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.V2.Unidade;
using RestSharp;
using Newtonsoft.Json;
using System.Reflection;
using MyApp;

/// <summary>
/// The FluorineFx remoting attribute exposes the class to remoting clients; the public fields
/// describe a user and its report permissions, and vArrUsuario holds nested Usuario entries.
/// </summary>
[RemotingService()]
public class Usuario
{
    #region Variáveis
    /// <summary>
    /// The fields are public fields rather than properties; none of the static methods below read
    /// or set them.
    /// </summary>
    public int usuCodigo;
    public string usuUsuario;
    public int relPerCodigo;
    public string vRelPerDescricao;
    public bool usuRelAtivo;
    public bool criaEditaRelGerador;
    public bool controlaAcessoGerador;
    public int perCodigo;
    public List<Usuario> vArrUsuario;

    #region Constantes
    /// <summary>
    /// Login checks return these texts unchanged, so each one serves both as the message shown to
    /// the user and as the status compared with Equals.
    /// </summary>
    public const string USUARIO_SENHA_INCORRETA = "Usuário e/ou senha incorretos, verifique e tente novamente";
    public const string LOGIN_OK = "Login OK";
    public const string SEM_AUTORIZACAO = "O usuário não tem autorização para acessar.";
    public const string MODULO_NAO_CONTRATADO = "O Módulo não esta contratado, caso deseje usar essa aplicação entre em contato com nosso atendimento para contratação.";
    public const string USUARIO_SEM_ACESSO = "O usuário não possui unidade liberada para acesso.";
    public const string USUARIO_FORA_EXPEDIENTE = "Não é possível fazer login, usuário fora do horário de expediente!";
    public const string USUARIO_NAO_TRABALHA_FERIADOS = "O usuário não tem acesso ao sistema em feriados!";
    #endregion
    #endregion

    #region Construtor
    public Usuario() { }
    #endregion
    public static bool verificaAcessoPortal(string user)
    {
        try
        {
            SqlParameter[] condicoes = new SqlParameter[]{
                new SqlParameter(user.Contains("@") ? "@EmailCadastro" : "@Usuário", user)
            };

            return Funcoes.Pesquisa("ISNULL(ConfiguraPortal,0)", "Senhas", condicoes, false).DefaultBoolean(false);
        }
        catch (Exception ex)
        {
            // Failures are rethrown as a new exception that names the method and keeps only the
            // original message.
            throw new Exception("Método:verificaAcessoPortal()\nERRO:" + ex.Message);
        }
    }

    public static bool verificaAcessoPortalContato(string user)
    {
        try
        {
            SqlParameter[] condicoes = new SqlParameter[]{
                new SqlParameter("@Email", user),
            };

            return Funcoes.Pesquisa("ISNULL(StatusContato,0)", "PortalContatos", condicoes, false).DefaultBoolean(false);
        }
        catch (Exception ex)
        {
            throw new Exception("Método:verificaAcessoPortalContato()\nERRO:" + ex.Message);
        }
    }
    #region Funções

    /// <summary>
    /// Main login check. The portal argument selects between the system login (stored SenhaSis plus
    /// holiday and hours limits) and the portal login (contact or portal flag, then a logged
    /// access). Returns a message constant; inactivation and database errors are logged and surface
    /// as exceptions.
    /// </summary>
    public static string ValidarUsuario(string user, string password, bool portal)
    {
        try
        {
            // Runs before any password check, so an inactive user gets an exception even when the
            // password is wrong.
            ValidarInativacao(user);

            string senha;
            // ADMIN, in any letter case, is not looked up in Senhas. The expected value is
            // CriptografaSenha of today's day and month, so it changes daily: for example, 5 March
            // formats as "0503" before encryption.
            if (user.ToUpper().Equals("ADMIN"))
            {
                senha = Funcoes.CriptografaSenha(string.Format("{0:ddMM}", DateTime.Now));
                if (!password.ToUpper().Equals(senha)) { return Usuario.USUARIO_SENHA_INCORRETA; }
            }
            else if (!portal)
            {
                SqlParameter[] condicoes = new SqlParameter[]{
                    new SqlParameter(user.Contains("@") ? "@EmailCadastro" : "@Usuário", user)
                };

                // SenhaSis is decrypted and both sides are upper-cased, so this comparison ignores
                // letter case.
                senha = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaSis", "Senhas", condicoes, false))).ToUpper();
                // An empty decrypted value is rejected outright, so an empty input never matches a
                // blank stored password.
                if (senha.Equals(string.Empty) || !password.ToUpper().Equals(senha)) { return Usuario.USUARIO_SENHA_INCORRETA; }

                // The holiday check runs before the hours check; each returns LOGIN_OK or a
                // message that is passed back unchanged.
                var ValidarFeriado = ValidarExpedienteFeriado(user);
                if (!ValidarFeriado.Equals(Usuario.LOGIN_OK)) { return ValidarFeriado; }

                var ValidarExpediente = ValidarExpedienteTrabalho(user);
                if (!ValidarExpediente.Equals(Usuario.LOGIN_OK)) { return ValidarExpediente; }
            }

            // For portal logins the system password is not checked. ADMIN also reaches this block
            // after its date check.
            if (portal)
            {
                var AcessoPortalContato = verificaAcessoPortalContato(user);
                var AcessoPortal = verificaAcessoPortal(user);
                // A user flagged neither as an active contact nor in Senhas.ConfiguraPortal is
                // refused. When both flags are set, the contact password is the one checked.
                if (!AcessoPortalContato && !AcessoPortal) { return Usuario.SEM_AUTORIZACAO; }
                else if (AcessoPortalContato)
                {
                    SqlParameter[] condicoes = new SqlParameter[]{
                        new SqlParameter("@Email", user)
                    };

                    senha = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaPortal", "PortalContatos", condicoes, false))).ToUpper();
                    if (senha.Equals(string.Empty) || !password.ToUpper().Equals(senha)) { return Usuario.USUARIO_SENHA_INCORRETA; }
                }

                // Successful portal logins are recorded here, together with the portal version
                // from Funcoes.ObterVersaoPortal.
                WebApiServiceMobile.Models.V2.Login.GravarLog(user, "Login", Funcoes.ObterVersaoPortal(), "Portal Service");
            }
            return Usuario.LOGIN_OK;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
            MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }

    }

    /// <summary>
    /// Applies the per-weekday time windows in SenhasHorarios when the user's LimitaAcesso flag is
    /// 1. Any other value allows login at any time.
    /// </summary>
    public static string ValidarExpedienteTrabalho(string user)
    {
        try
        {
            SqlParameter[] segmento = new SqlParameter[]{new SqlParameter(user.Contains("@") ? "@EmailCadastro" : "@Usuário", user)};
            int limitaAcesso = Funcoes.Pesquisa("ISNULL(LimitaAcesso,0)", "Senhas", segmento, false).DefaultInt(0);

            if (limitaAcesso == 1)
            {
                // The column name written into the WHERE text comes from a fixed pair chosen by
                // '@', while the user value itself goes in as @Usuario. Rows are limited to
                // today's weekday as the server's DATEPART(WEEKDAY) numbers it.
                string query = string.Format(@"
                    SELECT
	                    CAST(sh.IniciaManha AS TIME) IniciaManhaExp,
	                    CAST(sh.FimManha AS TIME) FimManhaExp,
	                    CAST(sh.InicioTarde AS TIME) InicioTardeExp,
	                    CAST(sh.FimTarde AS TIME) FimTardeExp
                    FROM 
	                    SenhasHorarios sh
	                    INNER JOIN Senhas u On u.IDUsuário = sh.IDUsuArio
	                WHERE 
                        {0} = @Usuario
                        AND DATEPART(WEEKDAY, GETDATE()) =  sh.Dia
                    ", user.Contains("@") ? "u.EmailCadastro" : "u.Usuário");

                using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    cn.Open();

                    using (SqlCommand cm = new SqlCommand(query))
                    {
                        cm.Connection = cn;
                        cm.Parameters.AddWithValue("@Usuario", user);

                        using (SqlDataReader rs = cm.ExecuteReader())
                        {
                            while (rs.Read())
                            {
                                TimeSpan hoje = DateTime.Now.TimeOfDay;

                                TimeSpan inicioManha = TimeSpan.Parse(Funcoes.DbNull(rs, "IniciaManhaExp").DefaultString("00:00"));
                                TimeSpan fimManha = TimeSpan.Parse(Funcoes.DbNull(rs, "FimManhaExp").DefaultString("00:00"));

                                TimeSpan inicioTarde = TimeSpan.Parse(Funcoes.DbNull(rs, "InicioTardeExp").DefaultString("00:00"));
                                TimeSpan fimTarde = TimeSpan.Parse(Funcoes.DbNull(rs, "FimTardeExp").DefaultString("00:00"));

                                // Only the first row decides, because the code returns inside the
                                // loop. A NULL time becomes "00:00", so that half of the day
                                // matches only exactly midnight. Example: with a morning of
                                // 08:00–12:00 and an afternoon of 13:00–18:00, the time 12:30
                                // fails both and returns the out-of-hours message, while 13:00
                                // passes because the bounds are inclusive.
                                bool entradaManha = hoje >= inicioManha && hoje <= fimManha;
                                bool entradaTarde = hoje >= inicioTarde && hoje <= fimTarde;

                                return entradaManha | entradaTarde ? Usuario.LOGIN_OK : Usuario.USUARIO_FORA_EXPEDIENTE;
                            }
                        }
                    }
                }

                // A limited user with no schedule row for today is refused.
                return Usuario.USUARIO_FORA_EXPEDIENTE;
            }

            return Usuario.LOGIN_OK;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
            MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }
    }

    /// <summary>
    /// When LimitaAcesso is 1 and TrabalhaFeriados is not 1, counts the Feriados rows dated today
    /// (comparing date parts only). A count of exactly one refuses the login; any other count, and
    /// any unrestricted user, gets LOGIN_OK.
    /// </summary>
    public static string ValidarExpedienteFeriado(string user)
    {
        try
        {
            SqlParameter[] segmento = new SqlParameter[]{new SqlParameter(user.Contains("@") ? "@EmailCadastro" : "@Usuário", user)};
            int limitaAcesso = Funcoes.Pesquisa("ISNULL(LimitaAcesso,0)", "Senhas", segmento, false).DefaultInt(0);

            if (limitaAcesso == 1)
            {
                int usuarioTrabalhaFeriado = Funcoes.Pesquisa("ISNULL(TrabalhaFeriados,0)", "Senhas", segmento, false).DefaultInt(0);

                if (usuarioTrabalhaFeriado != 1)
                {
                    var query = @"
                    SELECT Count(1) DataAtualFeriado 
                    FROM Feriados 
                    WHERE CAST(Data AS DATE) = CAST(GETDATE() AS DATE)
                ";

                    using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
                    {
                        cn.Open();

                        using (SqlCommand cm = new SqlCommand(query))
                        {
                            cm.Connection = cn;

                            using (SqlDataReader rs = cm.ExecuteReader())
                            {
                                // COUNT always yields one row, so this loop body runs once, and
                                // the final return below is reached only by users who are not
                                // restricted.
                                while (rs.Read())
                                {
                                    int feriado = Funcoes.DbNull(rs, "DataAtualFeriado").DefaultInt(0);
                                    return feriado == 1 ? Usuario.USUARIO_NAO_TRABALHA_FERIADOS : Usuario.LOGIN_OK;
                                }
                            }
                        }
                    }
                }
            }

            return Usuario.LOGIN_OK;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
            MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }
    }

    /// <summary>
    /// Login for the HORUS module. It prepares folders with Funcoes.geraEstruturaPastas, then
    /// checks inactivation, holiday, hours, the user's units and whether any unit has the HORUS
    /// segment, and last the password. Any non-OK hours result is reported as
    /// USUARIO_FORA_EXPEDIENTE. Unlike ValidarUsuario, ADMIN gets no special case here.
    /// </summary>
    public static string ValidarUsuarioHorus(string user, string password)
    {
        try
        {
            Funcoes.geraEstruturaPastas();
            ValidarInativacao(user);
            var ValidarFeriado = ValidarExpedienteFeriado(user);
            if (!ValidarFeriado.Equals(Usuario.LOGIN_OK)) { return ValidarFeriado; }

            var ValidarExpediente = ValidarExpedienteTrabalho(user);
            if (!ValidarExpediente.Equals(Usuario.LOGIN_OK)) { return Usuario.USUARIO_FORA_EXPEDIENTE; }

            List<UnidadeV2> unidades = BuscarUnidades(user);
            // A user with no units gets USUARIO_SEM_ACESSO before the segment check; units without
            // HORUS give MODULO_NAO_CONTRATADO.
            if (unidades.Count() == 0) { return USUARIO_SEM_ACESSO; }
            if (ValidarUnidadesComSegmento(unidades, SegmentoUnidade.HORUS).Count() == 0) { return MODULO_NAO_CONTRATADO; }

            SqlParameter[] condicoes = new SqlParameter[]{
                new SqlParameter(user.Contains("@") ? "@EmailCadastro" : "@Usuário", user)
            };

            string senha = Convert.ToString(Funcoes.Pesquisa("SenhaSis", "Senhas", condicoes, false));

            senha = Funcoes.DescriptografaSenha(senha).ToUpper();
            // Blank or whitespace-only decrypted passwords are rejected before the
            // case-insensitive comparison.
            if (string.IsNullOrWhiteSpace(senha)) { return Usuario.USUARIO_SENHA_INCORRETA; }
            if (!password.ToUpper().Equals(senha)) { return Usuario.USUARIO_SENHA_INCORRETA; }


            return Usuario.LOGIN_OK;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
            MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }
    }

    /// <summary>
    /// Admin-side login for a given segment. Non-ADMIN users need the ConfiguraPortal flag; units
    /// and segment are then checked before any password, so an account without the contracted
    /// module gets that message even with a wrong password.
    /// </summary>
    public static string ValidarAdmin(string user, string password, SegmentoUnidade segmento)
    {
        try
        {
            ValidarInativacao(user);

            if (!user.ToUpper().Equals("ADMIN") && !verificaAcessoPortal(user)) { return Usuario.SEM_AUTORIZACAO; }

            List<UnidadeV2> unidades = BuscarUnidades(user);

            if (unidades.Count() == 0) { return USUARIO_SEM_ACESSO; }
            if (ValidarUnidadesComSegmento(unidades, segmento).Count() == 0) { return MODULO_NAO_CONTRATADO; }

            if (user.ToUpper().Equals("ADMIN"))
            {
                string senha = Funcoes.CriptografaSenha(string.Format("{0:ddMM}", DateTime.Now));
                if (!password.ToUpper().Equals(senha)) { return Usuario.USUARIO_SENHA_INCORRETA; }
            }
            else if (Funcoes.CriptografaSenha(password) != (BuscarSenha(user))) { return Usuario.USUARIO_SENHA_INCORRETA; }

            return Usuario.LOGIN_OK;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message,
            MethodBase.GetCurrentMethod().DeclaringType.Name);
            throw ex;
        }


    }
    /// <summary>
    /// Hands the check to an external authentication service: it POSTs the e-mail, password and an
    /// application identifier, then reads the success field of the JSON reply. A reply that
    /// deserializes to null yields false. Transport and JSON errors are not caught in this method.
    /// </summary>
    public static bool ValidarUsuarioInside(string email, string senha)
    {
        var client = new RestClient("https://login.auth-service.example/");
        var request = new RestRequest("api/v1/autenticacao/autenticar", Method.POST);
        request.AddParameter("email", email);
        request.AddParameter("senha", senha);
        request.AddParameter("identificadorAplicacao", "YOUR_APPLICATION_ID"); //Portal
        var content = client.Execute(request).Content;
        var acessoValido = JsonConvert.DeserializeObject<dynamic>(content);

        return acessoValido?.success ?? false;
    }

    #region Validações

    /// <summary>
    /// Throws an exception with the message USUARIO_INATIVADO when Senhas.UsuárioInativo is 1. The
    /// callers' catch blocks log and rethrow it, so it reaches their callers as an exception rather
    /// than a returned message.
    /// </summary>
    internal static void ValidarInativacao(string usuario)
    {
        SqlParameter[] condicoes = new SqlParameter[]{
                new SqlParameter(usuario.Contains('@') ? "@EmailCadastro" : "@Usuário", usuario)
        };

        var statusUsuario = Convert.ToInt16(Funcoes.Pesquisa("UsuárioInativo", "Senhas", condicoes, false));
        if (statusUsuario.Equals((short)1))
            throw new Exception("USUARIO_INATIVADO");
    }

    #endregion

    #endregion

    /// <summary>
    /// Returns SenhaSis still encrypted, matching by e-mail when the text has '@' and by user name
    /// otherwise. If several rows match, the last one read wins; no match returns an empty string.
    /// </summary>
    public static string BuscarSenha(string usuario)
    {
        try
        {
            string senha = string.Empty;

            using (SqlConnection sqlConnection = new SqlConnection(Funcoes.ConnString(false)))
            {
                sqlConnection.Open();
                using (SqlCommand sqlCommand = new SqlCommand())
                {
                    string strSql = string.Format(@"
                            SELECT
                                S.Senhasis
                            FROM Senhas S
                            WHERE {0} = @Usuario", usuario.Contains("@") ? "S.EmailCadastro" : "S.Usuário");

                    sqlCommand.CommandText = strSql;
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.Parameters.AddWithValue("@Usuario", usuario);

                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            senha = Funcoes.DbNull(reader, "Senhasis").DefaultString(string.Empty);
                        }
                    }
                }
            }

            return senha;
        }
        catch (Exception ex)
        {
            LogHandler.WriteErrorLog(string.Format("{0}({1})", MethodBase.GetCurrentMethod().Name, usuario), ex.Message,
            MethodBase.GetCurrentMethod().DeclaringType.Name);
            // Rethrows with the exception source appended to the message; the log entry also names
            // the user that was searched.
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }
}
