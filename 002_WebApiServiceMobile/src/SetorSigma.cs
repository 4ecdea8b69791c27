/*
 * Reads and edits the zone rows of a central (CD_Cliente) in the dbEvento table of a database
 * picked by Funcoes.connStringSigma, and lists the products a zone can be tied to. There are two
 * families of overloads. Those taking empresaSigma filter products to active ones, sort zone IDs
 * numerically and send a mail after a save or delete. Those without it work from the unit alone,
 * sort plainly and send no mail. Updates and deletes first write a Log row, read back its ID and
 * copy the current dbEvento row into dbEvento_Log under it, and only then change the row. Every
 * write method ends by re-reading the central's zone list and returning it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using FluorineFx;
using Handlers = WebApiServiceMobile.Handlers;

/// <summary>
/// Each instance serves both as the carrier for one dbEvento row and as the service object whose
/// methods return lists of new instances; the class is marked as a FluorineFx remoting service.
/// </summary>
[RemotingService()]
public class SetorSigma {
    #region Variáves
    /// <summary>
    /// Primary key of the dbEvento row. gravaSetorSigma treats 0 as a new zone to insert and any
    /// other value as the row to update.
    /// </summary>
    public int cdEvento;
    /// <summary>
    /// List methods fill this from their idCentral argument. The write methods use it as central_id
    /// in the Log row and to re-read the list afterwards.
    /// </summary>
    public int cdCliente;
    /// <summary>
    /// Zone identifier kept as text; the empresaSigma list puts numeric values first when sorting.
    /// </summary>
    public string idEvento;
    public int cdProduto;
    /// <summary>
    /// Filled from the product join on read only; the write methods never send it back to the
    /// database.
    /// </summary>
    public string descProduto;
    public string descricao;
    /// <summary>
    /// A null value is stored as an empty string on save.
    /// </summary>
    public string obs;

    #endregion


    #region Métodos
    /// <summary>
    /// Returns every zone of central idCentral. If no connection string is found for the unit and
    /// company, it returns an empty list without touching the database.
    /// </summary>
    public List<SetorSigma> listaSetoresCentral(int unidade, int idCentral, int empresaSigma) {
        List<SetorSigma> lstSetores = new List<SetorSigma>();

        string connString = Funcoes.connStringSigma(unidade, empresaSigma);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        // The active-product test sits in the LEFT JOIN's ON clause, so a zone
                        // whose product is inactive or absent is still returned, only with
                        // DS_Produto null. Sorting puts numeric IDs first, then shorter before
                        // longer, then by text: "10", "2" and "A1" come back as "2", "10", "A1".
                        cmd.CommandText = @"SELECT 
	                                            CD_Evento,
	                                            ID_Evento,
	                                            dbEvento.CD_Produto,
	                                            DS_Produto,
	                                            Descricao,
	                                            Obs 
                                            FROM dbEvento 
	                                            LEFT JOIN Produto ON (dbEvento.CD_Produto=Produto.CD_Produto AND ISNULL(Produto.FG_ATIVO,0) =1)
                                            WHERE Cd_Cliente = @cliente ORDER BY  ISNUMERIC(ID_Evento) DESC , LEN(ID_Evento), ID_Evento";
                        cmd.Connection = conn;
                        cmd.Parameters.Add("@cliente", SqlDbType.Int).Value = idCentral;
                        using (SqlDataReader msgErr = cmd.ExecuteReader()) {
                            while (msgErr.Read()) {
                                SetorSigma setor = new SetorSigma();
                                setor.cdEvento = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Evento"));
                                // Not read from the row but copied from the argument, which the
                                // WHERE clause has already matched.
                                setor.cdCliente = idCentral;
                                setor.idEvento = Convert.ToString(Funcoes.DbNull(msgErr, "ID_Evento"));
                                setor.cdProduto = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Produto"));
                                setor.descProduto = Convert.ToString(Funcoes.DbNull(msgErr, "DS_Produto")).Trim();
                                setor.descricao = Convert.ToString(Funcoes.DbNull(msgErr, "Descricao")).Trim();
                                setor.obs = Convert.ToString(Funcoes.DbNull(msgErr, "Obs")).Trim();
                                lstSetores.Add(setor);
                            }
                        }
                    }
                }
            } catch (Exception e) {
                // Logs the method name, message and class name, then throws a plain Exception
                // holding only the message and source, so callers never see the original exception
                // type.
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return lstSetores;
    }

    /// <summary>
    /// Inserts the zone when setor.cdEvento is 0; otherwise it audits and updates it. It then mails
    /// the address configured for the unit and returns the central's refreshed zone list. With no
    /// connection string, nothing is written or mailed and the returned list is empty.
    /// </summary>
    public List<SetorSigma> gravaSetorSigma(int unidade, SetorSigma setor, string usuario, int empresaSigma, string chave, string particao, string usuarioService) {
        string connString = Funcoes.connStringSigma(unidade, empresaSigma);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = conn;

                        // New rows get no audit trail; only the update path below writes to Log
                        // and dbEvento_Log.
                        if (setor.cdEvento == 0) {
                            // NU_TOLERANCIA_X7 is stored as NULL through @tolerancia.
                            cmd.CommandText = @"Insert Into dbEvento (CD_Cliente, ID_Evento, CD_Produto, Descricao, Obs, NU_TOLERANCIA_X7 ) Values (@CdCliente, @IDEvento, @CdProduto, @Descricao, @Obs, @tolerancia)";
                        }
                        else {

                            // log_timestamp is milliseconds since 1970-01-01, counted from UtcNow:
                            // 1.5 s after that instant gives 1500.
                            DateTime dtOrigem = new DateTime(1970, 1, 1);
                            // Log_Operation 1 marks this entry as an update; the delete methods
                            // write 2.
                            cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.Zona', " +
                                                Convert.ToInt64(DateTime.UtcNow.Subtract(dtOrigem).TotalSeconds * 1000) + ", 9999, 0, " + setor.cdCliente + ", @EntityString, 1, 0, @UserName, @EntityString)";
                            cmd.Parameters.AddWithValue("@EntityString", setor.descricao ?? "");
                            cmd.Parameters.AddWithValue("@UserName", usuario ?? "");
                            cmd.ExecuteNonQuery();

                            // The highest Log ID is taken as the row just inserted, and it links
                            // the snapshot below to that row.
                            cmd.CommandText = "Select Max(ID) From Log";
                            long maxID = Convert.ToInt64(cmd.ExecuteScalar());
                            // The snapshot copies the row before the Update runs, so dbEvento_Log
                            // keeps the old values. Run after the Update, it would store the new
                            // ones.
                            cmd.CommandText = "Insert Into dbEvento_Log (Log_ID, Log_Operation, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto) (Select " + maxID + ", 1, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto From dbEvento Where CD_Evento=" + setor.cdEvento + ")";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = @"Update dbEvento Set CD_Cliente=@CdCliente, ID_Evento=@IDEvento, CD_Produto=@CdProduto, Descricao=@Descricao, Obs=@Obs Where CD_Evento=@CdEvento";
                            cmd.Parameters.AddWithValue("@CdEvento", setor.cdEvento);

                        }
                        // These are added after the branch, so one set of values feeds either the
                        // Insert or the Update. On the update path the command still carries
                        // @EntityString and @UserName as well.
                        cmd.Parameters.Add("@CdCliente", SqlDbType.Int).Value = setor.cdCliente;
                        // A null idEvento throws here. On the insert path nothing has been saved
                        // yet; on the update path the Log and dbEvento_Log rows are already
                        // written. Either way the catch logs and rethrows.
                        cmd.Parameters.Add("@IDEvento", SqlDbType.VarChar).Value = setor.idEvento.ToString();
                        cmd.Parameters.Add("@CdProduto", SqlDbType.Int).Value = setor.cdProduto;
                        cmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = setor.descricao;
                        cmd.Parameters.Add("@Obs", SqlDbType.VarChar).Value = (setor.obs == null ? "" : setor.obs);
                        cmd.Parameters.Add("@tolerancia", SqlDbType.Int).Value = DBNull.Value;
                        cmd.ExecuteNonQuery();
                    }
                }

                // Looks up the mail recipient for this unit. Convert.ToString turns a null result
                // into "", which skips the mail.
                string destinatario = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade, false));

                if (destinatario != "") {
                    // With chave "123", particao "1" and empresaSigma 5, the subject ends in
                    // "Central 123-1/5".
                    string tituloEmail = "Alteração no zoneamento da Central " + chave + "-" + particao + "/" + empresaSigma;
                    string msgEmail = "O Técnico " + usuarioService + " realizou as seguintes alterações no Cliente/Chave:  " + chave + "-" + particao +
                                            "<br> Zona: " + setor.idEvento + " - " + setor.descricao + "<br> Observação: " + setor.obs;

                    // The mail goes out only after the database work has finished. A mail failure
                    // lands in the same catch and surfaces as an exception even though the change
                    // is already saved.
                    Email.enviarEmailMailer(usuarioService, destinatario, tituloEmail, msgEmail, "");
                }

            } catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        // Re-reads through the empresaSigma overload, so the list comes from the same database
        // with the same sort order as the write.
        return listaSetoresCentral(unidade, setor.cdCliente, empresaSigma);
    }

    /// <summary>
    /// Audits and deletes zone setor.cdEvento, mails the unit's configured address, and returns the
    /// zones that remain for setor.cdCliente.
    /// </summary>
    public List<SetorSigma> excluiSetorSigma(int unidade, SetorSigma setor, string usuario, int empresaSigma, string chave, string particao, string usuarioService) {
        string connString = Funcoes.connStringSigma(unidade, empresaSigma);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = conn;

                        // Uses the same epoch-millisecond timestamp as the update path, but with
                        // Log_Operation 2.
                        DateTime dtOrigem = new DateTime(1970, 1, 1);
                        cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.Zona', " +
                                            Convert.ToInt64(DateTime.UtcNow.Subtract(dtOrigem).TotalSeconds * 1000) + ", 9999, 0, " + setor.cdCliente + ", @EntityString, 2, 0, @UserName, @EntityString)";
                        cmd.Parameters.AddWithValue("@EntityString", setor.descricao ?? "");
                        cmd.Parameters.AddWithValue("@UserName", usuario ?? "");
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "Select Max(ID) From Log";
                        long maxID = Convert.ToInt64(cmd.ExecuteScalar());
                        // The snapshot must run before the Delete; once the row is gone, the
                        // Select would copy nothing.
                        cmd.CommandText = "Insert Into dbEvento_Log (Log_ID, Log_Operation, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto) (Select " + maxID + ", 2, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto From dbEvento Where CD_Evento=" + setor.cdEvento + ")";
                        cmd.ExecuteNonQuery();

                        // If cdEvento matches no row, both the snapshot and the Delete affect
                        // nothing, yet the Log row is still written.
                        cmd.CommandText = @"Delete From dbEvento Where CD_Evento=@CdEvento";
                        cmd.Parameters.AddWithValue("@CdEvento", setor.cdEvento);
                        cmd.ExecuteNonQuery();
                    }
                }
                // The recipient lookup and mail follow the same rule as in gravaSetorSigma, with a
                // removal subject instead.
                string destinatario = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade, false));

                if (destinatario != "") {
                    string tituloEmail = "Remoção do zoneamento da Central " + chave + "-" + particao + "/" + empresaSigma;
                    string msgEmail = "O Técnico " + usuarioService + " removeu o seguinte setor no Cliente/Chave:  " + chave + "-" + particao +
                                            "<br> Zona: " + setor.idEvento + " - " + setor.descricao + "<br> Observação: " + setor.obs;

                    Email.enviarEmailMailer(usuarioService, destinatario, tituloEmail, msgEmail, "");
                }
            } catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return listaSetoresCentral(unidade, setor.cdCliente, empresaSigma);
    }

    /// <summary>
    /// Product code and name pair returned by the product lists.
    /// </summary>
    public struct ProdutoSigma {
        public int cdProduto;
        public string descricao;
    }

    /// <summary>
    /// Lists only active products (FG_ATIVO of 1, with NULL counted as 0), sorted by name. These
    /// match the product names the empresaSigma zone list can show.
    /// </summary>
    public List<ProdutoSigma> listaProdutosSigma(int unidade, int empresaSigma) {
        List<ProdutoSigma> lstProdutos = new List<ProdutoSigma>();

        string connString = Funcoes.connStringSigma(unidade, empresaSigma);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = conn;
                        cmd.CommandText = @"SELECT CD_Produto, DS_Produto FROM Produto WHERE ISNULL(FG_ATIVO,0) =1 ORDER BY DS_Produto";
                        using (SqlDataReader msgErr = cmd.ExecuteReader()) {
                            while (msgErr.Read()) {
                                ProdutoSigma produto = new ProdutoSigma();
                                produto.cdProduto = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Produto"));
                                produto.descricao = Convert.ToString(Funcoes.DbNull(msgErr, "DS_Produto")).Trim();
                                lstProdutos.Add(produto);
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return lstProdutos;
    }

    /// <summary>
    /// Resolves a central by company, central ID and partition to its CD_Cliente, then returns that
    /// client's zones.
    /// </summary>
    public List<SetorSigma> listaSetorCentralSigma(int unidade, string central, string particao, int empresaSigma) {
        int idCentral = 0;

        string connString = Funcoes.connStringSigma(unidade, empresaSigma);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.CommandText = @"SELECT CD_Cliente FROM dbCentral 
                                          WHERE ID_Empresa=@EmpresaSigma AND ID_Central=@Central AND Particao=@Particao";
                        cmd.Parameters.AddWithValue("@EmpresaSigma", empresaSigma);
                        cmd.Parameters.AddWithValue("@Central", central);
                        cmd.Parameters.AddWithValue("@Particao", particao);
                        cmd.Connection = conn;
                        using (SqlDataReader msgErr = cmd.ExecuteReader()) {
                            // If several rows match, the last one read wins. If none match,
                            // idCentral stays 0 and the zone list is requested for client 0.
                            while (msgErr.Read()) {
                                idCentral = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Cliente"));
                            }
                        }
                        // Called while this connection is still open; listaSetoresCentral opens a
                        // second connection of its own.
                        return listaSetoresCentral(unidade, idCentral, empresaSigma);
                    }
                }
            }
            catch (Exception e) {
                // This catch writes no error log and keeps only the message, so the source is
                // dropped as well.
                throw new Exception(e.Message);
            }
        }
        // Reached only when no connection string exists for the unit and company.
        return new List<SetorSigma>();
    }

    /// <summary>
    /// Overload keyed by unit alone. The join does not check FG_ATIVO, and IDs sort purely as text,
    /// so "10" comes before "2".
    /// </summary>
    public List<SetorSigma> listaSetoresCentral(int unidade, int idCentral) {
        List<SetorSigma> lstSetores = new List<SetorSigma>();

        string connString = Funcoes.connStringSigma(unidade);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.CommandText = @"select CD_Evento, ID_Evento, dbEvento.CD_Produto, DS_Produto, Descricao, Obs from dbEvento Left Join Produto On dbEvento.CD_Produto=Produto.CD_Produto where Cd_Cliente=" + idCentral + " Order By ID_Evento";
                        cmd.Connection = conn;
                        using (SqlDataReader msgErr = cmd.ExecuteReader()) {
                            while (msgErr.Read()) {
                                SetorSigma setor = new SetorSigma();
                                setor.cdEvento = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Evento"));
                                setor.cdCliente = idCentral;
                                setor.idEvento = Convert.ToString(Funcoes.DbNull(msgErr, "ID_Evento"));
                                setor.cdProduto = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Produto"));
                                setor.descProduto = Convert.ToString(Funcoes.DbNull(msgErr, "DS_Produto")).Trim();
                                setor.descricao = Convert.ToString(Funcoes.DbNull(msgErr, "Descricao")).Trim();
                                setor.obs = Convert.ToString(Funcoes.DbNull(msgErr, "Obs")).Trim();
                                lstSetores.Add(setor);
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return lstSetores;
    }

    /// <summary>
    /// Unit-only counterpart of gravaSetorSigma. It follows the same insert, or audit-then-update,
    /// sequence, but has no NU_TOLERANCIA_X7 column and sends no mail; the refreshed list comes
    /// from the unit-only listaSetoresCentral.
    /// </summary>
    public List<SetorSigma> gravaSetorSigma(int unidade, SetorSigma setor, string usuario) {
        string connString = Funcoes.connStringSigma(unidade);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = conn;

                        if (setor.cdEvento == 0) {
                            cmd.CommandText = @"Insert Into dbEvento (CD_Cliente, ID_Evento, CD_Produto, Descricao, Obs) Values (@CdCliente, @IDEvento, @CdProduto, @Descricao, @Obs)";
                        }
                        else {

                            DateTime dtOrigem = new DateTime(1970, 1, 1);
                            cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.Zona', " +
                                                Convert.ToInt64(DateTime.UtcNow.Subtract(dtOrigem).TotalSeconds * 1000) + ", 9999, 0, " + setor.cdCliente + ", @EntityString, 1, 0, @UserName, @EntityString)";
                            cmd.Parameters.AddWithValue("@EntityString", setor.descricao ?? "");
                            cmd.Parameters.AddWithValue("@UserName", usuario ?? "");
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Select Max(ID) From Log";
                            long maxID = Convert.ToInt64(cmd.ExecuteScalar());
                            // As in the other overload, the snapshot must come before the Update
                            // to capture the old values.
                            cmd.CommandText = "Insert Into dbEvento_Log (Log_ID, Log_Operation, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto) (Select " + maxID + ", 1, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto From dbEvento Where CD_Evento=" + setor.cdEvento + ")";
                            cmd.ExecuteNonQuery();

                            // Reuses the command, so @EntityString and @UserName from the Log
                            // insert remain attached alongside the parameters added below.
                            cmd.CommandText = @"Update dbEvento Set CD_Cliente=@CdCliente, ID_Evento=@IDEvento, CD_Produto=@CdProduto, Descricao=@Descricao, Obs=@Obs Where CD_Evento=@CdEvento";
                            cmd.Parameters.AddWithValue("@CdEvento", setor.cdEvento);

                        }
                        cmd.Parameters.Add("@CdCliente", SqlDbType.Int).Value = setor.cdCliente;
                        cmd.Parameters.Add("@IDEvento", SqlDbType.VarChar).Value = setor.idEvento.ToString();
                        cmd.Parameters.Add("@CdProduto", SqlDbType.Int).Value = setor.cdProduto;
                        cmd.Parameters.Add("@Descricao", SqlDbType.VarChar).Value = setor.descricao;
                        cmd.Parameters.Add("@Obs", SqlDbType.VarChar).Value = (setor.obs==null?"": setor.obs);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return listaSetoresCentral(unidade, setor.cdCliente);
    }

    /// <summary>
    /// Unit-only delete: the same audit-then-delete order as the other overload, without the mail.
    /// </summary>
    public List<SetorSigma> excluiSetorSigma(int unidade, SetorSigma setor, string usuario) {
        string connString = Funcoes.connStringSigma(unidade);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = conn;

                        DateTime dtOrigem = new DateTime(1970, 1, 1);
                        cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.Zona', " +
                                            Convert.ToInt64(DateTime.UtcNow.Subtract(dtOrigem).TotalSeconds * 1000) + ", 9999, 0, " + setor.cdCliente + ", @EntityString, 2, 0, @UserName, @EntityString)";
                        cmd.Parameters.AddWithValue("@EntityString", setor.descricao ?? "");
                        cmd.Parameters.AddWithValue("@UserName", usuario ?? "");
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "Select Max(ID) From Log";
                        long maxID = Convert.ToInt64(cmd.ExecuteScalar());
                        // Must run before the Delete below, or the row it copies would already be
                        // gone.
                        cmd.CommandText = "Insert Into dbEvento_Log (Log_ID, Log_Operation, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto) (Select " + maxID + ", 2, CD_Evento, ID_Evento, Descricao, Obs, CD_Produto From dbEvento Where CD_Evento=" + setor.cdEvento + ")";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"Delete From dbEvento Where CD_Evento=@CdEvento";
                        cmd.Parameters.AddWithValue("@CdEvento", setor.cdEvento);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return listaSetoresCentral(unidade, setor.cdCliente);
    }

    /// <summary>
    /// Lists every product regardless of FG_ATIVO, sorted by name.
    /// </summary>
    public List<ProdutoSigma> listaProdutosSigma(int unidade) {
        List<ProdutoSigma> lstProdutos = new List<ProdutoSigma>();

        string connString = Funcoes.connStringSigma(unidade);

        if (!connString.Equals("")) {
            try {
                using (SqlConnection conn = new SqlConnection(connString)) {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand()) {
                        cmd.Connection = conn;
                        cmd.CommandText = @"Select CD_Produto, DS_Produto From Produto Order By DS_Produto";
                        using (SqlDataReader msgErr = cmd.ExecuteReader()) {
                            while (msgErr.Read()) {
                                ProdutoSigma produto = new ProdutoSigma();
                                produto.cdProduto = Convert.ToInt32(Funcoes.DbNull(msgErr, "CD_Produto"));
                                produto.descricao = Convert.ToString(Funcoes.DbNull(msgErr, "DS_Produto")).Trim();
                                lstProdutos.Add(produto);
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                Handlers.LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, e.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(e.Message + " - " + e.Source);
            }
        }
        return lstProdutos;
    }

    #endregion
}
