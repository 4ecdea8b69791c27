/*
 * Reads and maintains the contact rows in dbProvidencia that belong to one client or central,
 * using a database picked per unit and, in some methods, per company. It also lists the active
 * Funcao rows a contact can be assigned to. Every method gets its connection string from
 * Funcoes.connStringSigma and skips all database work when that string is empty. Updates and
 * deletes run on one shared command in a fixed order: insert a Log row, read its ID back with
 * Max(ID), copy the current dbProvidencia row into dbProvidencia_Log under that ID, and only then
 * change or remove the row. The company-aware write methods then email a summary, and every write
 * method returns a fresh contact list by calling the matching listaContatosCentral overload.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;
using FluorineFx;
using WebApiServiceMobile.Handlers;
namespace WebApiServiceMobile
{
    /// <summary>
    /// RemotingService from FluorineFx exposes the public methods of this class to remoting
    /// callers. The same class is both the service and the contact record it returns. The shown
    /// methods never read the instance's own fields, so they can be called on any instance.
    /// </summary>
    [RemotingService()]
    public class ContatoSigma
    {
        /// <summary>
        /// Key of the dbProvidencia row. gravaContatoCentral treats 0 as a new contact and inserts
        /// it. Any other value updates that row, and that row is also the one copied into
        /// dbProvidencia_Log.
        /// </summary>
        public int cdProvidencia;
        /// <summary>
        /// CD_Cliente of the client the contact belongs to. The write methods put it in the audit
        /// Log row as central_id and use it to reload the list afterwards.
        /// </summary>
        public int cdCliente;
        /// <summary>
        /// ID_Funcao, which matches CD_Funcao in Funcao. descFuncao is filled from the join on
        /// reads; on writes it is only used in the email text and is never stored.
        /// </summary>
        public int idFuncao;
        public int lista;
        public string descFuncao;
        /// <summary>
        /// These are trimmed on read, so trailing padding from the columns is removed. On save, a
        /// null fone2 becomes an empty string, while nome and fone1 are passed to the database
        /// unchanged.
        /// </summary>
        public string nome, fone1, fone2;
        /// <summary>
        /// Flags read from and written back to the Violacao, Panico, Medica and Incendio columns.
        /// </summary>
        public Boolean violacao, panico, medica, incendio;
        /// <summary>
        /// Mapped to NU_PRIORIDADE_NIVEL2, not NU_PRIORIDADE. Inserts always set NU_PRIORIDADE to
        /// 1, and only this field varies.
        /// </summary>
        public int prioridade;

        /// <summary>
        /// Loads every contact of one client (Cd_Cliente = idCentral) from the company-specific
        /// database, joined with Funcao to get the function name. It returns an empty list when the
        /// connection string is empty or no rows match. Database errors are logged and rethrown as
        /// a plain Exception whose message has ex.Source appended, so the original exception type
        /// is lost.
        /// </summary>
        public List<ContatoSigma> listaContatosCentral(int unidade, int idCentral, int empresaSigma)
        {
            List<ContatoSigma> listaContatos = new List<ContatoSigma> { };
            string sConnStringSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))
                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            // The Inner Join leaves out contacts whose ID_Funcao has no Funcao
                            // row. Casting the priority columns to Numeric makes the sort numeric
                            // whatever their stored type: priorities 2 and 10 come out as 2 then
                            // 10, where a text sort would put "10" before "2". Nome breaks ties.
                            cmd.CommandText = "Select dbProvidencia.*, NM_FUNCAO from dbProvidencia Inner Join Funcao On dbProvidencia.ID_Funcao=Funcao.CD_Funcao Where Cd_Cliente=" + idCentral + " Order By Cast(NU_PRIORIDADE_NIVEL2 As Numeric), Cast(Nu_Prioridade As Numeric), Nome";
                            cmd.Connection = cnx;
                            using (SqlDataReader r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    var c = new ContatoSigma();
                                    // Each column goes through Funcoes.DbNull first, and the
                                    // Convert call then turns the returned value into the field's
                                    // type.
                                    c.cdProvidencia = Convert.ToInt32(Funcoes.DbNull(r, "CD_Providencia"));
                                    c.cdCliente = Convert.ToInt32(Funcoes.DbNull(r, "CD_Cliente"));
                                    c.idFuncao = Convert.ToInt32(Funcoes.DbNull(r, "ID_Funcao"));
                                    c.descFuncao = Convert.ToString(Funcoes.DbNull(r, "NM_Funcao")).Trim();
                                    c.nome = Convert.ToString(Funcoes.DbNull(r, "Nome")).Trim();
                                    c.fone1 = Convert.ToString(Funcoes.DbNull(r, "Fone1")).Trim();
                                    c.fone2 = Convert.ToString(Funcoes.DbNull(r, "Fone2")).Trim();
                                    c.violacao = Convert.ToBoolean(Funcoes.DbNull(r, "Violacao"));
                                    c.panico = Convert.ToBoolean(Funcoes.DbNull(r, "Panico"));
                                    c.medica = Convert.ToBoolean(Funcoes.DbNull(r, "Medica"));
                                    c.incendio = Convert.ToBoolean(Funcoes.DbNull(r, "Incendio"));
                                    // prioridade comes from NU_PRIORIDADE_NIVEL2, the first sort
                                    // key, so the returned list is ordered by this field.
                                    c.prioridade = Convert.ToInt32(Funcoes.DbNull(r, "NU_PRIORIDADE_NIVEL2"));

                                    listaContatos.Add(c);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            return listaContatos;
        }
        /// <summary>
        /// Turns a central identifier and partition into a client code and returns that client's
        /// contacts. The lookup also filters on ID_Empresa = empresaSigma, so the same central and
        /// partition under another company does not match.
        /// </summary>
        public List<ContatoSigma> listaContatosCentralSigma(int unidade, string central, string particao, int empresaSigma)
        {
            int id_empresa = empresaSigma;
            int idCentral = 0;
            string sConnStringSigma = Funcoes.connStringSigma(unidade, id_empresa);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))
                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.CommandText = "Select CD_Cliente From dbCentral Where ID_Empresa=" + id_empresa + " And ID_Central=@Central And Particao=@Particao";
                            // A null central or particao becomes an empty string, so both
                            // parameters always carry a value.
                            cmd.Parameters.AddWithValue("@Central", central ?? "");
                            cmd.Parameters.AddWithValue("@Particao", particao ?? "");
                            cmd.Connection = cnx;
                            using (SqlDataReader r = cmd.ExecuteReader())
                            {
                                // If several rows match, the last one read wins. If none match,
                                // idCentral stays 0 and the contact query runs for client code 0.
                                while (r.Read()) { idCentral = Convert.ToInt32(Funcoes.DbNull(r, "CD_Cliente")); }

                            }
                        }
                        // The nested call opens a second connection while cnx is still open,
                        // because the return happens inside the using block. cnx is closed when
                        // the return leaves that block.
                        var C = new ContatoSigma();
                        // Calls the overload that takes empresaSigma, so the contacts come from the
                        // same company database and are sorted by priority.
                        return C.listaContatosCentral(unidade, idCentral, empresaSigma);
                    }
                }
                catch (Exception ex) { throw new Exception(ex.Message); }
            }
            // Reached only when the connection string is empty. Failures inside the try are
            // rethrown with just the original message and are not written to the error log here.
            return new List<ContatoSigma> { };
        }

        /// <summary>
        /// Inserts or updates one contact in the company database, emails a summary when the unit
        /// has a notification address, and returns the client's refreshed contact list sorted by
        /// priority. chave and particao only feed the email text. usuario goes into the audit rows.
        /// usuarioService is the email sender and the name shown in the body.
        /// </summary>
        public List<ContatoSigma> gravaContatoCentral(int unidade, ContatoSigma contato, String usuario, int empresaSigma, string chave, string particao, string usuarioService)
        {
            string sConnStringSigma = Funcoes.connStringSigma(unidade,empresaSigma);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))

                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnx;
                            // A cdProvidencia of 0 selects the plain Insert, which writes no audit
                            // rows; any other value takes the audited update path.
                            if (contato.cdProvidencia == 0)
                            {
                                cmd.CommandText = "Insert Into dbProvidencia (CD_Cliente, ID_Funcao, Nome, Fone1, Fone2, Violacao, Panico, Medica, Incendio, NU_PRIORIDADE, NU_PRIORIDADE_NIVEL2) " +
                                    "Values (@CDCliente, @IDFuncao, @Nome, @Fone1, @Fone2, @Violacao, @Panico, @Medica, @Incendio, 1, @Prioridade)";
                            }
                            else
                            {
                                // The log timestamp is the number of milliseconds from this epoch
                                // to UTC now. For example, 12.3456 elapsed seconds becomes
                                // 12345.6, which Convert.ToInt64 rounds to 12346.
                                DateTime firstGregorian = new DateTime(1970, 01, 01);
                                cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaChamado', "
                                    + (Convert.ToInt64((DateTime.UtcNow.Subtract(firstGregorian).TotalSeconds) * 1000))
                                    + ", 9999, 0, " + contato.cdCliente + ", @LogNome, 1, 0, @LogUsuario, @LogNome)";
                                cmd.Parameters.AddWithValue("@LogNome", contato.nome ?? "");
                                cmd.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                                cmd.ExecuteNonQuery();
                                // Max(ID) is taken as the ID of the Log row just inserted, and the
                                // snapshot below is linked to it through Log_ID.
                                cmd.CommandText = "Select Max(ID) From Log";
                                Int64 nIdLog = Convert.ToInt64(cmd.ExecuteScalar());
                                // Copies the row as it stands before the Update, so this statement
                                // must stay ahead of the Update. If no row has that
                                // CD_Providencia, nothing is copied and no error is raised.
                                cmd.CommandText = "Insert Into dbProvidencia_Log (Log_ID, Log_Operation, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao) (Select " + nIdLog + ", 1, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao From dbProvidencia Where CD_Providencia=" + contato.cdProvidencia + ")";
                                cmd.ExecuteNonQuery();

                                // The Update reuses cmd, so @LogNome and @LogUsuario are still in
                                // its Parameters collection. The shared parameters are added after
                                // the branch so that both the Insert and the Update receive them.
                                cmd.CommandText = "Update dbProvidencia Set CD_Cliente=@CDCliente, ID_Funcao=@IDFuncao, Nome=@Nome, Fone1=@Fone1, Fone2=@Fone2, Violacao=@Violacao, Panico=@Panico, Medica=@Medica, Incendio=@Incendio, NU_PRIORIDADE_NIVEL2=@Prioridade Where CD_Providencia=@CdProvidencia";
                                cmd.Parameters.AddWithValue("@CdProvidencia", contato.cdProvidencia);
                            }
                            // These parameters use AddWithValue, so their SQL types are inferred
                            // from the .NET values, with strings sent as NVarChar.
                            cmd.Parameters.AddWithValue("@CdCliente", contato.cdCliente);
                            cmd.Parameters.AddWithValue("@IDFuncao", contato.idFuncao);
                            cmd.Parameters.AddWithValue("@Nome", contato.nome);
                            cmd.Parameters.AddWithValue("@Fone1", contato.fone1);
                            // Only fone2 gets a default; a null nome or fone1 is handed to
                            // SqlClient as a null value.
                            cmd.Parameters.AddWithValue("@Fone2", contato.fone2 != null ? contato.fone2 : "");
                            cmd.Parameters.AddWithValue("@Violacao", contato.violacao);
                            cmd.Parameters.AddWithValue("@Panico", contato.panico);
                            cmd.Parameters.AddWithValue("@Medica", contato.medica);
                            cmd.Parameters.AddWithValue("@Incendio", contato.incendio);
                            cmd.Parameters.AddWithValue("@Prioridade", contato.prioridade);
                            // This single ExecuteNonQuery runs either the Insert or the Update,
                            // whichever text the branch left in cmd.
                            cmd.ExecuteNonQuery();

                        }
                    }

                    // The recipient is looked up for the unit after the connection has closed.
                    // Convert.ToString turns a null result into an empty string, so a null or
                    // empty address skips the email.
                    var email = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade));

                    // If sending fails, the exception reaches the catch and is rethrown even
                    // though the database changes have already run.
                    if (email != "")
                    {
                        var assunto = "Alteração no contato da Central " + chave + "-" + particao + "/" + empresaSigma;
                        // User-entered text is HTML-encoded because the body uses <br> markup.
                        // prioridade is an int and is concatenated as is. The subject is plain
                        // text and is not encoded.
                        var corpo = "O Técnico " + HttpUtility.HtmlEncode(usuarioService) + " realizou as seguintes alterações no Cliente/Chave:  " + HttpUtility.HtmlEncode(chave) + "-" + HttpUtility.HtmlEncode(particao) + "<br> Contato: " + contato.prioridade + " - " + HttpUtility.HtmlEncode(contato.nome) + "<br> Função: " + HttpUtility.HtmlEncode(contato.descFuncao) + "<br> Telefone: " + HttpUtility.HtmlEncode(contato.fone1) + "<br> Telefone 2: " + HttpUtility.HtmlEncode(contato.fone2);
                        Email.enviarEmailMailer(usuarioService, email, assunto, corpo);
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            // Also runs when the connection string was empty, in which case the list comes from
            // the same per-company lookup.
            return listaContatosCentral(unidade, contato.cdCliente,empresaSigma);
        }
        /// <summary>
        /// Deletes one contact after writing the same two audit rows as an update, then emails and
        /// returns the refreshed list the way gravaContatoCentral does. Only cdProvidencia and
        /// cdCliente drive the database work; nome, descFuncao, the phones and prioridade feed the
        /// log and the email.
        /// </summary>
        public List<ContatoSigma> excluiContatoSigma(int unidade, ContatoSigma contato, String usuario, int empresaSigma, string chave, string particao, string usuarioService)
        {
            string sConnStringSigma = Funcoes.connStringSigma(unidade,empresaSigma);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))

                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnx;
                            DateTime firstGregorian = new DateTime(1970, 01, 01);
                            // The Log row here uses operation code 2, and the dbProvidencia_Log
                            // copy below uses the same code; the update path writes 1 to both.
                            cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaChamado', "
                                + (Convert.ToInt64((DateTime.UtcNow.Subtract(firstGregorian).TotalSeconds) * 1000))
                                + ", 9999, 0, " + contato.cdCliente + ", @LogNome, 2, 0, @LogUsuario, @LogNome)";
                            cmd.Parameters.AddWithValue("@LogNome", contato.nome ?? "");
                            cmd.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "Select Max(ID) From Log";
                            Int64 nIdLog = Convert.ToInt64(cmd.ExecuteScalar());
                            // The snapshot must be taken before the Delete, because afterwards the
                            // Select finds no row and copies nothing.
                            cmd.CommandText = "Insert Into dbProvidencia_Log (Log_ID, Log_Operation, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao) (Select " + nIdLog + ", 2, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao From dbProvidencia Where CD_Providencia=" + contato.cdProvidencia + ")";
                            cmd.ExecuteNonQuery();

                            // Deleting a cdProvidencia that does not exist affects no rows and
                            // raises no error, but the Log row above has already been written.
                            cmd.CommandText = "Delete From dbProvidencia Where CD_Providencia=@CdProvidencia";
                            cmd.Parameters.AddWithValue("@CdProvidencia", contato.cdProvidencia);
                            cmd.ExecuteNonQuery();

                        }
                    }

                    var email = Convert.ToString(Funcoes.Pesquisa("OSMobileEmailAlteraçãoCentral", "Unidades", "CodUnidade=" + unidade));
                    if (email!="")
                    {
                        var assunto = "Remoção do contato da Central " + chave + "-" + particao + "/" + empresaSigma;
                        var corpo = "O Técnico " + HttpUtility.HtmlEncode(usuarioService) + " removeu o seguinte contato da central Cliente/Chave:  " + HttpUtility.HtmlEncode(chave) + "-" + HttpUtility.HtmlEncode(particao) + "<br> Contato: " + contato.prioridade + " - " + HttpUtility.HtmlEncode(contato.nome) + "<br> Função: " + HttpUtility.HtmlEncode(contato.descFuncao) + "<br> Telefone: " + HttpUtility.HtmlEncode(contato.fone1) + "<br> Telefone 2: " + HttpUtility.HtmlEncode(contato.fone2);
                        Email.enviarEmailMailer(usuarioService, email, assunto, corpo);
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            return listaContatosCentral(unidade, contato.cdCliente,empresaSigma);
        }
        /// <summary>
        /// Lists the active functions (FG_Ativo not zero) from the company database, ordered by
        /// name, as the choices for a contact's ID_Funcao. The list is empty when the connection
        /// string is empty.
        /// </summary>
        public List<FuncaoSigma> listaFuncoesSigma(int unidade, int empresaSigma)
        {
            List<FuncaoSigma> listaFunc = new List<FuncaoSigma> { };
            string sConnStringSigma = Funcoes.connStringSigma(unidade, empresaSigma);
            if (!sConnStringSigma.Equals(""))
            {

                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))
                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnx;
                            cmd.CommandText = "Select CD_Funcao, NM_Funcao From Funcao Where FG_Ativo<>0 Order By NM_Funcao";
                            using (SqlDataReader r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    FuncaoSigma f = new FuncaoSigma();
                                    f.codigo = Convert.ToInt32(Funcoes.DbNull(r, "CD_Funcao"));
                                    f.descricao = Convert.ToString(Funcoes.DbNull(r, "NM_Funcao")).Trim();
                                    listaFunc.Add(f);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            return listaFunc;
        }

        /// <summary>
        /// Variant of listaContatosCentral that picks the connection from the unit alone and sorts
        /// only by Nome. The write overloads without empresaSigma reload their list through it.
        /// </summary>
        public List<ContatoSigma> listaContatosCentral(int unidade, int idCentral)
        {
            List<ContatoSigma> listaContatos = new List<ContatoSigma> { };
            string sConnStringSigma = Funcoes.connStringSigma(unidade);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))
                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            // Same join and columns as the company overload, so contacts without a
                            // matching Funcao row are also left out; only the ordering differs.
                            cmd.CommandText = "Select dbProvidencia.*, NM_FUNCAO from dbProvidencia Inner Join Funcao On dbProvidencia.ID_Funcao=Funcao.CD_Funcao Where Cd_Cliente=" + idCentral + " Order By Nome";
                            cmd.Connection = cnx;
                            using (SqlDataReader r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    var c = new ContatoSigma();
                                    c.cdProvidencia = Convert.ToInt32(Funcoes.DbNull(r, "CD_Providencia"));
                                    c.cdCliente = Convert.ToInt32(Funcoes.DbNull(r, "CD_Cliente"));
                                    c.idFuncao = Convert.ToInt32(Funcoes.DbNull(r, "ID_Funcao"));
                                    c.descFuncao = Convert.ToString(Funcoes.DbNull(r, "NM_Funcao")).Trim();
                                    c.nome = Convert.ToString(Funcoes.DbNull(r, "Nome")).Trim();
                                    c.fone1 = Convert.ToString(Funcoes.DbNull(r, "Fone1")).Trim();
                                    c.fone2 = Convert.ToString(Funcoes.DbNull(r, "Fone2")).Trim();
                                    c.violacao = Convert.ToBoolean(Funcoes.DbNull(r, "Violacao"));
                                    c.panico = Convert.ToBoolean(Funcoes.DbNull(r, "Panico"));
                                    c.medica = Convert.ToBoolean(Funcoes.DbNull(r, "Medica"));
                                    c.incendio = Convert.ToBoolean(Funcoes.DbNull(r, "Incendio"));
                                    c.prioridade = Convert.ToInt32(Funcoes.DbNull(r, "NU_PRIORIDADE_NIVEL2"));

                                    listaContatos.Add(c);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            return listaContatos;
        }

        /// <summary>
        /// Inserts or updates like the company overload, but on the unit-level database and without
        /// sending email. The shared parameters declare an explicit SqlDbType, so strings go as
        /// non-Unicode VarChar and flags as Bit.
        /// </summary>
        public List<ContatoSigma> gravaContatoCentral(int unidade, ContatoSigma contato, String usuario)
        {
            string sConnStringSigma = Funcoes.connStringSigma(unidade);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))

                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnx;
                            // Same rule as the company overload: 0 means insert, with
                            // NU_PRIORIDADE fixed at 1.
                            if (contato.cdProvidencia == 0) { cmd.CommandText = "Insert Into dbProvidencia (CD_Cliente, ID_Funcao, Nome, Fone1, Fone2, Violacao, Panico, Medica, Incendio, NU_PRIORIDADE, NU_PRIORIDADE_NIVEL2) Values (@CDCliente, @IDFuncao, @Nome, @Fone1, @Fone2, @Violacao, @Panico, @Medica, @Incendio, 1, @Prioridade)"; }
                            else
                            {
                                DateTime firstGregorian = new DateTime(1970, 01, 01);
                                cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaChamado', "
                                    + (Convert.ToInt64((DateTime.UtcNow.Subtract(firstGregorian).TotalSeconds) * 1000))
                                    + ", 9999, 0, " + contato.cdCliente + ", @LogNome, 1, 0, @LogUsuario, @LogNome)";
                                cmd.Parameters.AddWithValue("@LogNome", contato.nome ?? "");
                                cmd.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "Select Max(ID) From Log";
                                Int64 nIdLog = Convert.ToInt64(cmd.ExecuteScalar());
                                // As in the company overload, the snapshot is taken from the row
                                // before the Update below changes it.
                                cmd.CommandText = "Insert Into dbProvidencia_Log (Log_ID, Log_Operation, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao) (Select " + nIdLog + ", 1, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao From dbProvidencia Where CD_Providencia=" + contato.cdProvidencia + ")";
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = "Update dbProvidencia Set CD_Cliente=@CDCliente, ID_Funcao=@IDFuncao, Nome=@Nome, Fone1=@Fone1, Fone2=@Fone2, Violacao=@Violacao, Panico=@Panico, Medica=@Medica, Incendio=@Incendio, NU_PRIORIDADE_NIVEL2=@Prioridade Where CD_Providencia=@CdProvidencia";
                                cmd.Parameters.AddWithValue("@CdProvidencia", contato.cdProvidencia);
                            }
                            // Explicit types replace inference from the values. A null nome or
                            // fone1 is still assigned as null, while fone2 falls back to an empty
                            // string.
                            cmd.Parameters.Add("@CdCliente", System.Data.SqlDbType.Int).Value = contato.cdCliente;
                            cmd.Parameters.Add("@IDFuncao", System.Data.SqlDbType.Int).Value = contato.idFuncao;
                            cmd.Parameters.Add("@Nome", System.Data.SqlDbType.VarChar).Value = contato.nome;
                            cmd.Parameters.Add("@Fone1", System.Data.SqlDbType.VarChar).Value = contato.fone1;
                            cmd.Parameters.Add("@Fone2", System.Data.SqlDbType.VarChar).Value = contato.fone2 != null ? contato.fone2 : "";
                            cmd.Parameters.Add("@Violacao", System.Data.SqlDbType.Bit).Value = contato.violacao;
                            cmd.Parameters.Add("@Panico", System.Data.SqlDbType.Bit).Value = contato.panico;
                            cmd.Parameters.Add("@Medica", System.Data.SqlDbType.Bit).Value = contato.medica;
                            cmd.Parameters.Add("@Incendio", System.Data.SqlDbType.Bit).Value = contato.incendio;
                            cmd.Parameters.Add("@Prioridade", System.Data.SqlDbType.Int).Value = contato.prioridade;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            // The returned list is ordered by Nome, not by priority.
            return listaContatosCentral(unidade, contato.cdCliente);
        }
        /// <summary>
        /// Audited delete on the unit-level database, without email; returns the client's remaining
        /// contacts ordered by name.
        /// </summary>
        public List<ContatoSigma> excluiContatoSigma(int unidade, ContatoSigma contato, String usuario)
        {
            string sConnStringSigma = Funcoes.connStringSigma(unidade);
            if (!sConnStringSigma.Equals(""))
            {
                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))

                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnx;
                            DateTime firstGregorian = new DateTime(1970, 01, 01);
                            cmd.CommandText = "Insert Into Log (entity_name, log_timestamp, user_id, permission_group_id, central_id, entity_string, Log_Operation, entity_id, user_name, central_name) Values ('br.com.segware.pojo.PessoaChamado', "
                                + (Convert.ToInt64((DateTime.UtcNow.Subtract(firstGregorian).TotalSeconds) * 1000))
                                + ", 9999, 0, " + contato.cdCliente + ", @LogNome, 2, 0, @LogUsuario, @LogNome)";
                            cmd.Parameters.AddWithValue("@LogNome", contato.nome ?? "");
                            cmd.Parameters.AddWithValue("@LogUsuario", usuario ?? "");
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "Select Max(ID) From Log";
                            Int64 nIdLog = Convert.ToInt64(cmd.ExecuteScalar());
                            // The copy is made under the Log ID read just above, before the Delete
                            // removes the row.
                            cmd.CommandText = "Insert Into dbProvidencia_Log (Log_ID, Log_Operation, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao) (Select " + nIdLog + ", 2, CD_Providencia, Nome, Fone1, Fone2, ID_Funcao From dbProvidencia Where CD_Providencia=" + contato.cdProvidencia + ")";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Delete From dbProvidencia Where CD_Providencia=@CdProvidencia";
                            cmd.Parameters.AddWithValue("@CdProvidencia", contato.cdProvidencia);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            return listaContatosCentral(unidade, contato.cdCliente);
        }
        /// <summary>
        /// Returns the same active-function list as the company overload, but from the unit-level
        /// connection.
        /// </summary>
        public List<FuncaoSigma> listaFuncoesSigma(int unidade)
        {
            List<FuncaoSigma> listaFunc = new List<FuncaoSigma> { };
            string sConnStringSigma = Funcoes.connStringSigma(unidade);
            if (!sConnStringSigma.Equals(""))
            {

                try
                {
                    using (SqlConnection cnx = new SqlConnection(sConnStringSigma))
                    {
                        cnx.Open();
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnx;
                            cmd.CommandText = "Select CD_Funcao, NM_Funcao From Funcao Where FG_Ativo<>0 Order By NM_Funcao";
                            using (SqlDataReader r = cmd.ExecuteReader())
                            {
                                while (r.Read())
                                {
                                    FuncaoSigma f = new FuncaoSigma();
                                    f.codigo = Convert.ToInt32(Funcoes.DbNull(r, "CD_Funcao"));
                                    f.descricao = Convert.ToString(Funcoes.DbNull(r, "NM_Funcao")).Trim();
                                    listaFunc.Add(f);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                { LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name); throw new Exception(ex.Message + " - " + ex.Source); }
            }
            return listaFunc;
        }


        /// <summary>
        /// Value type for one Funcao row: codigo comes from CD_Funcao and descricao from the
        /// trimmed NM_Funcao. codigo is the value that goes into a contact's idFuncao.
        /// </summary>
        public struct FuncaoSigma
        {
            public int codigo;
            public string descricao;
        }
    }
}
