/*
 * Lists, saves and deletes the access entries of one central in the dbAcesso table through two
 * sets of overloads. One set opens the connection from unidade and empresaSigma and e-mails a
 * notice after a save or delete; the other opens it from unidade alone and sends no e-mail. Each
 * write method runs all its statements on one connection and one SqlCommand, then rereads the
 * central's list through the matching listaAcessosCentral overload, so the caller receives the
 * state after the change. Updates and deletes first insert a Log row, read back Max(ID) and copy
 * the current dbAcesso row into dbAcesso_Log under that id; plain inserts write no log. An empty
 * connection string skips all database work, and errors are written through LogHandler before
 * being rethrown.
 */
using FluorineFx;
using MyApp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using static Funcoes;

/// <summary>
/// Exposed through FluorineFx remoting; the public fields carry one entry both ways, as the acesso
/// argument of the write methods and as each item of the returned lists.
/// </summary>
[RemotingService]
public class AcessoSigma
{

    // relacionada ao banco dbAcesso
    public int cdAcesso;
    /// <summary>
    /// Central the entry belongs to; saves store it in CD_Cliente, write it as the Log central_id
    /// and use it to reload the list afterwards.
    /// </summary>
    public int cdCliente;
    /// <summary>
    /// Saved as an Int parameter and shown in the notice e-mails.
    /// </summary>
    public int idAcesso;
    /// <summary>
    /// Key into Funcao.CD_Funcao; the list queries inner-join on it, so an entry whose ID_Funcao
    /// has no Funcao row is not returned.
    /// </summary>
    public int idFuncao;
    /// <summary>
    /// Filled only on read from the joined Funcao name; saves never write it, but the notice
    /// e-mails include it.
    /// </summary>
    public string descFuncao;
    /// <summary>
    /// Trimmed on read; saved as an empty string when null, and also used as entity_string and
    /// central_name of the Log row.
    /// </summary>
    public string nome;
    /// <summary>
    /// Stored in NU_Telefone; a null value is saved as an empty string.
    /// </summary>
    public string fone;
    public string obs;

        /// <summary>
        /// Lista todos os Acessos de uma central com validação do EmpresaSigma
        /// </summary>
        /// <returns>A lista de Acessos da Central realizada</returns>
        public List<AcessoSigma> listaAcessosCentral(int unidade, int idCentral, int empresaSigma)
    {
        List<AcessoSigma> acessos = new List<AcessoSigma>();

        // The connection depends on both unidade and empresaSigma; an empty string makes the
        // method return the empty list without touching the database.
        string connStr = connStringSigma(unidade, empresaSigma);

        if (!connStr.Equals(""))
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        // Numeric ID_Acesso values sort by their number, non-numeric ones sort as
                        // 0 ahead of them, and Nome breaks ties; for IDs "10", "2" and "A" the
                        // order is A, 2, 10, where a text sort would give 10, 2, A.
                        command.CommandText = "Select dbAcesso.*, NM_FUNCAO from dbAcesso Inner Join Funcao On dbAcesso.ID_Funcao=Funcao.CD_Funcao Where Cd_Cliente=" + idCentral + " Order By CASE ISNUMERIC(ID_Acesso) When 0 Then 0 Else CAST(ID_Acesso AS Numeric) END, Nome";
                        command.Connection = conn;
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                AcessoSigma obj = new AcessoSigma();
                                obj.cdAcesso = Convert.ToInt32(DbNull(dr, "CD_Acesso"));
                                obj.cdCliente = Convert.ToInt32(DbNull(dr, "CD_Cliente"));
                                // A non-numeric ID_Acesso is read as 0, as the ORDER BY above
                                // treats such values.
                                int idAcessoLido;
                                obj.idAcesso = int.TryParse(Convert.ToString(DbNull(dr, "ID_Acesso")), out idAcessoLido) ? idAcessoLido : 0;
                                obj.idFuncao = Convert.ToInt32(DbNull(dr, "ID_Funcao"));
                                // NM_Funcao comes from the Funcao join; every text column is
                                // trimmed, so stored trailing spaces never reach the caller.
                                obj.descFuncao = Convert.ToString(DbNull(dr, "NM_Funcao")).Trim();
                                obj.nome = Convert.ToString(DbNull(dr, "Nome")).Trim();
                                obj.fone = Convert.ToString(DbNull(dr, "NU_Telefone")).Trim();
                                obj.obs = Convert.ToString(DbNull(dr, "Obs")).Trim();
                                acessos.Add(obj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method and class names with the message, then throws a new Exception
                // whose message is the original message plus ex.Source; callers see neither the
                // original exception type nor its stack trace.
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new System.Exception(ex.Message + " - " + ex.Source);
            }
        }

        // Empty when the connection string was empty or no row matched idCentral.
        return acessos;
    }

        /// <summary>
        /// Atualiza o acesso com validação do EmpresaSigma
        /// </summary>
        /// <returns>A lista de Acessos da Central realizada</returns>
        public List<AcessoSigma> gravaAcessoCentral(int unidade, AcessoSigma acesso, string usuario, int empresaSigma, String chave, String particao, String usuarioService)
    {
        // Same connection choice as the listaAcessosCentral overload that takes empresaSigma.
        string connStr = connStringSigma(unidade, empresaSigma);

        if (!connStr.Equals(""))
        {
            try
            {

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = conn;
                        // A cdAcesso of 0 marks a new entry and takes the plain Insert; any other
                        // value is taken as an existing CD_Acesso to update, with an audit trail
                        // written first.
                        if (acesso.cdAcesso == 0)
                            command.CommandText = "Insert Into dbAcesso (CD_Cliente, ID_Acesso, ID_Funcao, Nome, Obs, NU_Telefone) Values (@CdCliente, @IdAcesso, @IdFuncao, @Nome, @Obs, @Telefone)";
                        else
                        {
                            DateTime initialDate = new DateTime(1970, 1, 1);
                            // Log row for the update, with Log_Operation 1; log_timestamp is
                            // milliseconds since the Unix epoch in UTC, so 1.5 seconds after the
                            // epoch gives 1500.
                            command.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaAcesso', " + Convert.ToInt64(DateTime.UtcNow.Subtract(initialDate).TotalSeconds * 1000) + ", 9999, 0, " + acesso.cdCliente + ", @LogNome, 1, 0, @LogUsuario, @LogNome)";
                            command.Parameters.AddWithValue("@LogNome", acesso.nome ?? "");
                            command.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                            command.ExecuteNonQuery();
                            // Empties the parameter collection so the statements that follow on
                            // this same command carry only the parameters added for them.
                            command.Parameters.Clear();

                            command.CommandText = "Select Max(ID) From Log";
                            // The highest Log ID is taken as the id of the row just inserted and
                            // links the snapshot below to it.
                            long logId = Convert.ToInt64(command.ExecuteScalar());

                            // Copies the entry's current values into dbAcesso_Log before the
                            // Update replaces them; when no row has this CD_Acesso nothing is
                            // copied and no error arises.
                            command.CommandText = "Insert Into dbAcesso_Log (Log_ID, Log_Operation, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao) (Select " + logId + ", 1, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao From dbAcesso Where CD_Acesso=" + acesso.cdAcesso + ")";
                            command.ExecuteNonQuery();

                            command.CommandText = "Update dbAcesso Set CD_Cliente=@CdCliente, ID_Acesso=@IdAcesso, ID_Funcao=@IdFuncao, Nome=@Nome, Obs=@Obs, NU_Telefone=@Telefone Where CD_Acesso=@CdAcesso";
                            // Only the Update needs @CdAcesso; the parameters bound after this
                            // block serve both the Insert and the Update.
                            command.Parameters.AddWithValue("@CdAcesso", acesso.cdAcesso);
                        }
                        // Bound after the branch, so the Insert and the Update take the same
                        // values from acesso.
                        command.Parameters.Add("@CdCliente", System.Data.SqlDbType.Int).Value = acesso.cdCliente;
                        command.Parameters.Add("@IdAcesso", System.Data.SqlDbType.Int).Value = acesso.idAcesso;
                        command.Parameters.Add("@IDFuncao", System.Data.SqlDbType.Int).Value = acesso.idFuncao;
                        command.Parameters.Add("@Nome", System.Data.SqlDbType.VarChar).Value = acesso.nome == null ? "" : acesso.nome;
                        command.Parameters.Add("@Obs", System.Data.SqlDbType.VarChar).Value = acesso.obs == null ? "" : acesso.obs;
                        command.Parameters.Add("@Telefone", System.Data.SqlDbType.VarChar).Value = acesso.fone == null ? "" : acesso.fone;
                        // Runs either the Insert or the Update; no transaction wraps these
                        // statements, so the Log and snapshot rows stay even if this one fails.
                        command.ExecuteNonQuery();
                    }
                }

                // Looks up the notice recipient for the unit after the connection has closed; an
                // empty value skips the e-mail.
                string destino = Convert.ToString(Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade, false));

                if (!destino.Equals(""))
                {
                    // With chave 123, particao 1 and empresaSigma 2 the subject ends in "Central
                    // 123-1/2".
                    string assunto = "Alteração no acesso da Central " + chave + "-" + particao + "/" + empresaSigma;
                    // User-supplied text is HTML-encoded because the body uses <br> tags for its
                    // line breaks; idAcesso is numeric and goes in as is.
                    string mensagem = "O Técnico " + System.Net.WebUtility.HtmlEncode(usuarioService) + " realizou as seguintes alterações no Cliente/Chave:  " + System.Net.WebUtility.HtmlEncode(chave) + "-" + System.Net.WebUtility.HtmlEncode(particao) + "<br> Acesso: " + acesso.idAcesso + " - " + System.Net.WebUtility.HtmlEncode(acesso.nome) + "<br> Função: " + System.Net.WebUtility.HtmlEncode(acesso.descFuncao);

                    Email.enviarEmailMailer(usuarioService, destino, assunto, mensagem, "");
                }
            }
            catch (Exception ex)
            {
                // Also reached when the recipient lookup or the e-mail send fails, and by then the
                // database changes have already run.
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new System.Exception(ex.Message + " - " + ex.Source);
            }
        }

        // Rereads with empresaSigma so the caller gets the central's list after the change; when
        // the connection string was empty this call looks it up again.
        return listaAcessosCentral(unidade, acesso.cdCliente, empresaSigma);
    }

        /// <summary>
        /// Exclui um acesso Sigma com validação do EmpresaSigma
        /// </summary>
        /// <returns>A lista de Acessos da Central realizada</returns>
        public List<AcessoSigma> excluiAcessoSigma(int unidade, AcessoSigma acesso, string usuario, int empresaSigma, String chave, String particao, String usuarioService)
    {
        // Same connection choice as the other methods that take empresaSigma.
        string connStr = connStringSigma(unidade, empresaSigma);

        if (!connStr.Equals(""))
        {
            try
            {

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = conn;

                        DateTime initialDate = new DateTime(1970, 1, 1);
                        // Log_Operation is 2 here against 1 in the save path; the timestamp is
                        // computed the same way.
                        command.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaAcesso', " + Convert.ToInt64(DateTime.UtcNow.Subtract(initialDate).TotalSeconds * 1000) + ", 9999, 0, " + acesso.cdCliente + ", @LogNome, 2, 0, @LogUsuario, @LogNome)";
                        command.Parameters.AddWithValue("@LogNome", acesso.nome ?? "");
                        command.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                        command.ExecuteNonQuery();
                        // Leaves the collection empty for the statements below, which add their
                        // own parameters.
                        command.Parameters.Clear();

                        command.CommandText = "Select Max(ID) From Log";
                        long logId = Convert.ToInt64(command.ExecuteScalar());

                        // Must run before the Delete, since afterwards the Select would find no
                        // row to copy.
                        command.CommandText = "Insert Into dbAcesso_Log (Log_ID, Log_Operation, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao) (Select " + logId + ", 2, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao From dbAcesso Where CD_Acesso=" + acesso.cdAcesso + ")";
                        command.ExecuteNonQuery();

                        // Removes the entry; if cdAcesso matches nothing, the Log row is still
                        // written and no error arises.
                        command.CommandText = "Delete From dbAcesso Where CD_Acesso=@CdAcesso";
                        command.Parameters.AddWithValue("@CdAcesso", acesso.cdAcesso);
                        command.ExecuteNonQuery();

                    }
                }

                // Same recipient lookup as the save path, here for a removal notice.
                string destino = Convert.ToString(Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade, false));

                if (!destino.Equals(""))
                {
                    string assunto = "Remoção do acesso da Central " + chave + "-" + particao + "/" + empresaSigma;
                    string mensagem = "O Técnico " + System.Net.WebUtility.HtmlEncode(usuarioService) + " removeu o seguinte acesso no Cliente/Chave:  " + System.Net.WebUtility.HtmlEncode(chave) + "-" + System.Net.WebUtility.HtmlEncode(particao) + "<br> Acesso: " + acesso.idAcesso + " - " + System.Net.WebUtility.HtmlEncode(acesso.nome) + "<br> Função: " + System.Net.WebUtility.HtmlEncode(acesso.descFuncao);

                    Email.enviarEmailMailer(usuarioService, destino, assunto, mensagem, "");
                }
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // Also reached when the e-mail step fails, after the row has already been deleted.
                throw new System.Exception(ex.Message + " - " + ex.Source);
            }
        }

        // The reloaded list no longer holds the removed entry.
        return listaAcessosCentral(unidade, acesso.cdCliente, empresaSigma);
    }

        /// <summary>
        /// Lista os acessos de uma central
        /// </summary>
        /// <returns>A lista de acessos da central</returns>
        public List<AcessoSigma> listaAcessosCentral(int unidade, int idCentral)
    {
        List<AcessoSigma> acessos = new List<AcessoSigma>();

        // Connection chosen from unidade alone, unlike the overload that also takes empresaSigma.
        string connStr = connStringSigma(unidade);

        if (!connStr.Equals(""))
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        // Unlike the overload with empresaSigma, this orders by Nome only, so
                        // ID_Acesso plays no part in the order.
                        command.CommandText = "Select dbAcesso.*, NM_FUNCAO from dbAcesso Inner Join Funcao On dbAcesso.ID_Funcao=Funcao.CD_Funcao Where Cd_Cliente=" + idCentral + " Order By Nome";
                        command.Connection = conn;
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                AcessoSigma obj = new AcessoSigma();
                                obj.cdAcesso = Convert.ToInt32(DbNull(dr, "CD_Acesso"));
                                obj.cdCliente = Convert.ToInt32(DbNull(dr, "CD_Cliente"));
                                int idAcessoLido;
                                obj.idAcesso = int.TryParse(Convert.ToString(DbNull(dr, "ID_Acesso")), out idAcessoLido) ? idAcessoLido : 0;
                                obj.idFuncao = Convert.ToInt32(DbNull(dr, "ID_Funcao"));
                                obj.descFuncao = Convert.ToString(DbNull(dr, "NM_Funcao")).Trim();
                                obj.nome = Convert.ToString(DbNull(dr, "Nome")).Trim();
                                obj.fone = Convert.ToString(DbNull(dr, "NU_Telefone")).Trim();
                                obj.obs = Convert.ToString(DbNull(dr, "Obs")).Trim();
                                acessos.Add(obj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new System.Exception(ex.Message + " - " + ex.Source);
            }
        }

        return acessos;
    }

        /// <summary>
        /// Grava um acesso da central
        /// </summary>
        /// <returns>A lista de Acessos da Central realizada</returns>
        public List<AcessoSigma> gravaAcessoCentral(int unidade, AcessoSigma acesso, string usuario)
    {
        // Same insert-or-update sequence as the overload with empresaSigma, but no notice e-mail
        // follows.
        string connStr = connStringSigma(unidade);

        if (!connStr.Equals(""))
        {
            try
            {

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = conn;
                        // Here too a cdAcesso of 0 takes the Insert, which writes no Log or
                        // snapshot rows.
                        if (acesso.cdAcesso == 0)
                            command.CommandText = "Insert Into dbAcesso (CD_Cliente, ID_Acesso, ID_Funcao, Nome, Obs, NU_Telefone) Values (@CdCliente, @IdAcesso, @IdFuncao, @Nome, @Obs, @Telefone)";
                        else
                        {
                            DateTime initialDate = new DateTime(1970, 1, 1);
                            command.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaAcesso', " + Convert.ToInt64(DateTime.UtcNow.Subtract(initialDate).TotalSeconds * 1000) + ", 9999, 0, " + acesso.cdCliente + ", @LogNome, 1, 0, @LogUsuario, @LogNome)";
                            command.Parameters.AddWithValue("@LogNome", acesso.nome ?? "");
                            command.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();

                            command.CommandText = "Select Max(ID) From Log";
                            long logId = Convert.ToInt64(command.ExecuteScalar());

                            // Snapshot of the values before the Update, linked to the Log row read
                            // just above.
                            command.CommandText = "Insert Into dbAcesso_Log (Log_ID, Log_Operation, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao) (Select " + logId + ", 1, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao From dbAcesso Where CD_Acesso=" + acesso.cdAcesso + ")";
                            command.ExecuteNonQuery();

                            command.CommandText = "Update dbAcesso Set CD_Cliente=@CdCliente, ID_Acesso=@IdAcesso, ID_Funcao=@IdFuncao, Nome=@Nome, Obs=@Obs, NU_Telefone=@Telefone Where CD_Acesso=@CdAcesso";
                            command.Parameters.AddWithValue("@CdAcesso", acesso.cdAcesso);
                        }
                        command.Parameters.Add("@CdCliente", System.Data.SqlDbType.Int).Value = acesso.cdCliente;
                        command.Parameters.Add("@IdAcesso", System.Data.SqlDbType.Int).Value = acesso.idAcesso;
                        command.Parameters.Add("@IDFuncao", System.Data.SqlDbType.Int).Value = acesso.idFuncao;
                        command.Parameters.Add("@Nome", System.Data.SqlDbType.VarChar).Value = acesso.nome == null ? "" : acesso.nome;
                        command.Parameters.Add("@Obs", System.Data.SqlDbType.VarChar).Value = acesso.obs == null ? "" : acesso.obs;
                        command.Parameters.Add("@Telefone", System.Data.SqlDbType.VarChar).Value = acesso.fone == null ? "" : acesso.fone;
                        // Runs the Insert or the Update with the parameters bound just above.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new System.Exception(ex.Message + " - " + ex.Source);
            }
        }

        // Reloads through the overload without empresaSigma, matching the connection used here.
        return listaAcessosCentral(unidade, acesso.cdCliente);
    }

        /// <summary>
        /// Exclui o acesso da central desejado
        /// </summary>
        /// <returns>A lista de Acessos da Central realizada</returns>
        public List<AcessoSigma> excluiAcessoSigma(int unidade, AcessoSigma acesso, string usuario)
    {
        // Same Log, snapshot and delete sequence as the other excluiAcessoSigma, without the
        // notice e-mail.
        string connStr = connStringSigma(unidade);

        if (!connStr.Equals(""))
        {
            try
            {

                using (SqlConnection conn = new SqlConnection(connStr))
                {
                    conn.Open();
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.Connection = conn;

                        DateTime initialDate = new DateTime(1970, 1, 1);
                        command.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaAcesso', " + Convert.ToInt64(DateTime.UtcNow.Subtract(initialDate).TotalSeconds * 1000) + ", 9999, 0, " + acesso.cdCliente + ", @LogNome, 2, 0, @LogUsuario, @LogNome)";
                        command.Parameters.AddWithValue("@LogNome", acesso.nome ?? "");
                        command.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();

                        command.CommandText = "Select Max(ID) From Log";
                        long logId = Convert.ToInt64(command.ExecuteScalar());

                        // Copied before the Delete below, which would otherwise leave nothing to
                        // copy.
                        command.CommandText = "Insert Into dbAcesso_Log (Log_ID, Log_Operation, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao) (Select " + logId + ", 2, CD_Acesso, ID_Acesso, Nome, NU_Telefone, ID_Funcao From dbAcesso Where CD_Acesso=" + acesso.cdAcesso + ")";
                        command.ExecuteNonQuery();

                        command.CommandText = "Delete From dbAcesso Where CD_Acesso=@CdAcesso";
                        command.Parameters.AddWithValue("@CdAcesso", acesso.cdAcesso);
                        command.ExecuteNonQuery();

                    }
                }
            }
            catch (Exception ex)
            {
                WebApiServiceMobile.Handlers.LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new System.Exception(ex.Message + " - " + ex.Source);
            }
        }

        // Returns the central's list as it stands after the delete.
        return listaAcessosCentral(unidade, acesso.cdCliente);
    }
}
