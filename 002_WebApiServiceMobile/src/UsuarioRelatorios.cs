/*
 * Reads and replaces the custom reports each Senhas user may open, together with that user's two
 * report-generator flags. The same class serves both as a user entry, with its reports in
 * vArrUsuarioRelatorios, and as a report entry that carries only relPerCodigo and
 * vRelPerDescricao. retornaUsuarioMenus builds that nested list, salvaMenusUsuario writes one such
 * user back inside a transaction, and efetuaLogin is a separate login check that returns numeric
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using FluorineFx;
using System.Data;
using System.Data.SqlClient;
using MyApp;

/// <summary>
/// Exposed through FluorineFx remoting. Unlike Usuario, the methods here are instance methods, so
/// callers need an instance even though no method reads its own fields.
/// </summary>
[RemotingService()]
public class UsuarioRelatorios
{
    #region Variáveis
    /// <summary>
    /// retornaUsuarioMenus sets usuCodigo to 0 on user entries and leaves usuRelAtivo at its
    /// default.
    /// </summary>
    public int usuCodigo;
    public string usuUsuario;
    public int relPerCodigo;
    public string vRelPerDescricao;
    public bool usuRelAtivo;
    public bool criaEditaRelGerador;
    public bool controlaAcessoGerador;
    public List<UsuarioRelatorios> vArrUsuarioRelatorios;
    #endregion

    #region Construtor
    public UsuarioRelatorios()
    { }
    #endregion

    #region Funções
    /// <summary>
    /// An empty usuario lists every Senhas user. Any other value, null included, adds a filter on
    /// Usuário, with null sent as an empty string. Users are read in full and the reader closed
    /// first, because the same connection and command are then reused for one report query per
    /// user.
    /// </summary>
    public List<UsuarioRelatorios> retornaUsuarioMenus(string usuario)
    {
        try
        {
            List<UsuarioRelatorios> losUsuarios = new List<UsuarioRelatorios>();
            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();

                string sqlUsuarios = "SELECT Usuário,CriaEditaRelGerador ,controlaAcessoGerador FROM Senhas ";
                if (!(usuario == ""))
                {
                    sqlUsuarios = sqlUsuarios + "WHERE Usuário = @usuario";
                }
                // The inner join with RelatoriosPersonalizados supplies the description, so an
                // assignment whose code has no matching report is left out.
                string sqlUsuarioRelatorios = "SELECT us.*, rp.RelPer_Descricao FROM UsuarioRelatorios us INNER JOIN RelatoriosPersonalizados rp ON (us.relPer_Codigo = rp.relPer_Codigo) WHERE us.Usu_Usuario = @usuUsuario";
                using (SqlCommand cm = new SqlCommand(sqlUsuarios, cn))
                {
                    cm.Parameters.AddWithValue("@usuario", usuario ?? string.Empty);

                    using (SqlDataReader r = cm.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            UsuarioRelatorios NewUsario = new UsuarioRelatorios();
                            NewUsario.usuCodigo = 0;
                            NewUsario.usuUsuario = r["Usuário"].ToString();
                            NewUsario.criaEditaRelGerador = r["CriaEditaRelGerador"].DefaultBoolean(false);
                            NewUsario.controlaAcessoGerador = r["controlaAcessoGerador"].DefaultBoolean(false);
                            losUsuarios.Add(NewUsario);
                        }
                    }

                    foreach (UsuarioRelatorios user in losUsuarios)
                    {
                        user.vArrUsuarioRelatorios = new System.Collections.Generic.List<UsuarioRelatorios>();
                        cm.CommandText = sqlUsuarioRelatorios;
                        // Parameters are cleared before each reuse so the command never carries
                        // the previous query's parameters.
                        cm.Parameters.Clear();
                        cm.Parameters.AddWithValue("@usuUsuario", user.usuUsuario);

                        using (SqlDataReader RSMENU = cm.ExecuteReader())
                        {
                            while (RSMENU.Read())
                            {
                                UsuarioRelatorios NewMENUS = new UsuarioRelatorios();
                                // Nested entries carry only the report code and description; their
                                // other fields keep default values.
                                NewMENUS.relPerCodigo = Convert.ToInt32(RSMENU["relPer_Codigo"]);
                                NewMENUS.vRelPerDescricao = RSMENU["RelPer_Descricao"].ToString();
                                user.vArrUsuarioRelatorios.Add(NewMENUS);
                            }
                        }
                    }
                }
            }
            return losUsuarios;
        }
        catch (Exception ex)
        {
            throw new Exception("Método:retornaUsuarioMenus()\nERRO:" + ex.Message);
        }
    }

    /// <summary>
    /// Lists every user-report assignment with its description, one entry per row, so a report
    /// given to three users appears three times. The user name is not copied into the entries.
    /// </summary>
    public List<UsuarioRelatorios> retornaCodigoRelatorios()
    {
        try
        {
            List<UsuarioRelatorios> newListRelatorios = new System.Collections.Generic.List<UsuarioRelatorios>();

            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();
                //sql que lista os campos que ira preencher no grid
                string sqlUsuarios = "SELECT us.*, " +
                                     "rp.RelPer_Descricao " +
                                     "FROM UsuarioRelatorios us " +
                                     "INNER JOIN RelatoriosPersonalizados rp ON (us.relPer_Codigo = rp.relPer_Codigo) ";

                using (SqlCommand cm = new SqlCommand(sqlUsuarios, cn))
                {
                    using (SqlDataReader r = cm.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            UsuarioRelatorios NewRelatorio = new UsuarioRelatorios();
                            NewRelatorio.relPerCodigo = Convert.ToInt32(r["relPer_Codigo"]);
                            NewRelatorio.vRelPerDescricao = r["RelPer_Descricao"].ToString();
                            newListRelatorios.Add(NewRelatorio);
                        }
                    }
                }
            }
            return newListRelatorios;
        }
        catch (Exception ex)
        {
            throw new Exception("Método:retornaUsuarioMenus()\nERRO:" + ex.Message);
        }
    }

    /// <summary>
    /// Replaces one user's assignments as a unit: it deletes all of the user's rows, inserts one
    /// row per entry in vArrUsuarioRelatorios, then updates the two generator flags in Senhas. An
    /// empty list leaves the user with no reports. Any failure inside the transaction, including a
    /// null list reaching the foreach, rolls everything back and returns false instead of throwing.
    /// </summary>
    public bool salvaMenusUsuario(UsuarioRelatorios usuario)
    {
        try
        {
            List<UsuarioRelatorios> listMenus = new List<UsuarioRelatorios>();

            using (SqlConnection cn = new SqlConnection(Funcoes.ConnString(false)))
            {
                cn.Open();

                //sql que deleta os usuarios de acordo com o combo selecionado
                string sqlDeleteUsuRelatorios = "DELETE FROM UsuarioRelatorios WHERE Usu_Usuario = @usuUsuario";

                //sql que grava os relatorios
                string sqlInsertRelUsuario = "INSERT INTO UsuarioRelatorios (Usu_Usuario,RelPer_Codigo) VALUES (@usuUsuario,@relPerCodigo)";

                //update de criação do relatorio
                string sqlUpdateUsuario = "UPDATE Senhas SET criaEditaRelGerador=@criaEditaRelGerador,controlaAcessoGerador=@controlaAcessoGerador WHERE Usuário = @usuUsuario";

                // The command is created with this transaction, and reusing cm below keeps the
                // transaction attached for the inserts and the update.
                SqlTransaction sqlTransaction = cn.BeginTransaction(IsolationLevel.ReadUncommitted);
                try
                {

                    using (SqlCommand cm = new SqlCommand(sqlDeleteUsuRelatorios, cn, sqlTransaction))
                    {
                        cm.Parameters.Add("@usuUsuario", SqlDbType.NVarChar).Value = usuario.usuUsuario ?? string.Empty;
                        cm.ExecuteNonQuery();

                        foreach (UsuarioRelatorios usuarioMenu in usuario.vArrUsuarioRelatorios)
                        {
                            cm.CommandText = sqlInsertRelUsuario;
                            cm.Parameters.Clear();
                            cm.Parameters.Add("@usuUsuario", SqlDbType.NVarChar).Value = usuario.usuUsuario;
                            cm.Parameters.Add("@relPerCodigo", SqlDbType.Int).Value = usuarioMenu.relPerCodigo;
                            cm.ExecuteNonQuery();
                        }

                        // Cleared so that only the three update parameters are sent with the
                        // UPDATE.
                        cm.Parameters.Clear();
                        cm.CommandText = sqlUpdateUsuario;
                        cm.Parameters.Add("@criaEditaRelGerador", SqlDbType.Bit).Value = usuario.criaEditaRelGerador;
                        cm.Parameters.Add("@controlaAcessoGerador", SqlDbType.Bit).Value = usuario.controlaAcessoGerador;
                        cm.Parameters.Add("@usuUsuario", SqlDbType.NVarChar).Value = usuario.usuUsuario ?? string.Empty;
                        cm.ExecuteNonQuery();
                    }

                    sqlTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // The exception is discarded after the rollback; callers see only false.
                    sqlTransaction.Rollback();
                    return false;
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            throw new Exception("Método:salvaMenusUsuario()\nERRO:" + ex.Message);
        }
    }
    //função para efetuar o login
    public int efetuaLogin(string usuario, string senha)
    {
        // Returns 1 for a correct login, -1 for a wrong password and -2 when the stored SenhaSis
        // decrypts to an empty string. ADMIN is checked against the encrypted day and month, as in
        // Usuario.ValidarUsuario. Other users are matched only by user name, never by e-mail, and
        // compared case-insensitively after decryption. No inactivation, holiday or hours check is
        // made here.
        try
        {
            #region CriaPastas
            // The folder structure is prepared before any check, so it runs even for failed
            // logins.
            Funcoes.geraEstruturaPastas();
            #endregion

            string senhacBanco;

            if (usuario.ToUpper().Equals("ADMIN"))
            {
                senhacBanco = Funcoes.CriptografaSenha(string.Format("{0:ddMM}", DateTime.Now));
                if (!senha.ToUpper().Equals(senhacBanco))
                {
                    //senha incorreta
                    return -1;
                }
            }
            else
            {

                SqlParameter[] condicoes = new SqlParameter[]{
                    new SqlParameter("@Usuário", usuario)
                };

                senhacBanco = Funcoes.DescriptografaSenha(Convert.ToString(Funcoes.Pesquisa("SenhaSis", "Senhas", condicoes, false))).ToUpper();
                if (senhacBanco.Equals(""))
                {
                    //usuário incorreto
                    return -2;
                }
                if (!senha.ToUpper().Equals(senhacBanco))
                {
                    //senha incorreta
                    return -1;
                }
            }
            //loginCorreto
            return 1;
        }
        catch (Exception ex)
        {
            // Errors come back as a wrapped exception rather than as a negative code.
            throw new Exception("Método:efetuaLogin()\nERRO:" + ex.Message);
        }
    }
    #endregion
}
