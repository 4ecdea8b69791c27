/*
 * Reads, saves and deletes a prospect's contact rows in the ProspectsContatos SQL Server table,
 * mapping each row onto the public fields of ProspectContato. Each static method opens its own
 * connection from Funcoes.ConnString(false) and disposes it before returning, so calls share no
 * state and need no set order. Listing returns up to twenty of a prospect's contacts at a time,
 * with an optional name filter. Saving inserts when codContatoProspect is zero and updates
 * otherwise, and deletion is refused while rows in Orçamentos or ProspectsAçãoVendas still point
 * at the contact. Failures are rethrown as a plain Exception built from the original message; all
 * methods except the single-contact lookup log them through LogHandler first.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using WebApiServiceMobile.Handlers;
using System.Data.SqlClient;
using System.Data;

namespace WebApiServiceMobile.Models.V2
{
    public class ProspectContato
    {
        /// <summary>
        /// Key of the contact row; zero marks a contact not yet stored, which makes GravarContatos
        /// insert instead of update.
        /// </summary>
        public int codContatoProspect;
        /// <summary>
        /// Owning prospect; GravarContatos writes it only on insert, so saving an existing contact
        /// never moves it to another prospect.
        /// </summary>
        public int codProspect;
        public string nome;

        public string fone1;
        public string fone2;
        public string celular;

        public string fax;
        public string email;

        public string skype;
        public string outros;
        /// <summary>
        /// When saving, DateTime.MinValue stands for no birth date and is stored as NULL.
        /// </summary>
        public DateTime dataNascimento;
        public string setorEmpresa;
        public string cargo;
        /// <summary>
        /// Written with the NText type rather than NVarChar.
        /// </summary>
        public string observacoes;

        /// <summary>
        /// Returns at most 20 contacts of one prospect. paginacao is the number of rows to skip,
        /// counted in CodContato order, and the value 9999 turns skipping off. A non-empty filtro
        /// keeps only names that contain it, ignoring case and accents.
        /// </summary>
        public static List<ProspectContato> ListarContatos(int codProspect, int paginacao = 9999, string filtro = "")
        {
            List<ProspectContato> list = new List<ProspectContato>();
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlCon.Open();
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        // The inner query numbers the prospect's matching rows by ascending
                        // CodContato in r_n_n so the outer query can page over that numbering; the
                        // numbering is applied after the name filter, so pages count only matching
                        // contacts.
                        string sqlQuery = @"
                            SELECT TOP 20 * 
                            FROM (  
                                SELECT 
                                    CodContato, 
                                    CodProspect, 
                                    Nome, 
                                    Fone1, 
                                    Fone2, 
                                    Celular, 
                                    Fax, 
                                    Email, 
                                    Skype, 
                                    Outros, 
                                    Nascimento, 
                                    Setor, 
                                    Função, 
                                    Observações,
                                    ROW_NUMBER() OVER (ORDER BY CodContato ASC) AS r_n_n
                                FROM ProspectsContatos
                                WHERE CodProspect = @CodProspect ";

                        if (!string.IsNullOrEmpty(filtro))
                        {
                            sqlQuery += " AND Nome LIKE @filtro COLLATE Latin1_General_CI_AI ";
                        }

                        sqlQuery += ") AS xx ";

                        // Example: paginacao 20 keeps rows with r_n_n of 21 or more, and TOP 20
                        // then caps the page, giving rows 21 to 40; paginacao 0 starts at row 1.
                        // With 9999 no rows are skipped and only the cap applies, so a prospect
                        // with 25 contacts yields 20 of them.
                        if (paginacao != 9999)
                        {
                            sqlQuery += " WHERE r_n_n >= (@paginacao + 1)";
                        }

                        sqlCmd.CommandText = sqlQuery;
                        sqlCmd.Connection = sqlCon;
                        // All three parameters are bound on every call, whether or not the built
                        // text refers to @paginacao or @filtro.
                        sqlCmd.Parameters.Add("@CodProspect", SqlDbType.Int).Value = codProspect;
                        sqlCmd.Parameters.Add("@paginacao", SqlDbType.Int).Value = paginacao;
                        // Wrapping the value in % on both sides lets LIKE match the filter
                        // anywhere in the name.
                        sqlCmd.Parameters.Add("@filtro", SqlDbType.NVarChar).Value = "%" + filtro + "%";
                        using (SqlDataReader sqlDR = sqlCmd.ExecuteReader())
                        {
                            while (sqlDR.Read())
                            {
                                ProspectContato contatoProspect = new ProspectContato();
                                contatoProspect.codContatoProspect = Convert.ToInt32(sqlDR["CodContato"]);
                                contatoProspect.codProspect = Convert.ToInt32(sqlDR["CodProspect"]);
                                // ToString turns a NULL column (DBNull) into an empty string, so
                                // the text fields read here are never null, which GravarContatos
                                // needs because it trims them.
                                contatoProspect.nome = sqlDR["Nome"].ToString();
                                contatoProspect.fone1 = sqlDR["Fone1"].ToString();
                                contatoProspect.fone2 = sqlDR["Fone2"].ToString();
                                contatoProspect.celular = sqlDR["Celular"].ToString();
                                contatoProspect.fax = sqlDR["Fax"].ToString();
                                contatoProspect.email = sqlDR["Email"].ToString();
                                contatoProspect.skype = sqlDR["Skype"].ToString();
                                contatoProspect.outros = sqlDR["Outros"].ToString();
                                contatoProspect.dataNascimento = Convert.ToDateTime(Funcoes.DbNull(sqlDR, "Nascimento"));
                                contatoProspect.setorEmpresa = sqlDR["Setor"].ToString();
                                contatoProspect.cargo = sqlDR["Função"].ToString();
                                contatoProspect.observacoes = sqlDR["Observações"].ToString();

                                list.Add(contatoProspect);
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception err)
            {
                LogHandler.WriteErrorLog("ListarContatos", string.Format("{0}", err.Message), "ProspectContatos");
                // The log entry is written first; the new exception carries only the original
                // message and source as text.
                throw new Exception(err.Message + " - " + err.Source);
            }
        }


        /// <summary>
        /// Inserts the contact when codContatoProspect is 0 and otherwise updates the row with that
        /// key. Returns the verb for what was done, cadastrou or alterou. The result depends only
        /// on that key test, so an update whose key matches no row still returns alterou.
        /// </summary>
        public static string GravarContatos(ProspectContato contato)
        {
            try
            {
                string acao = "";

                using (SqlConnection sqlConnection1 = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlConnection1.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        if (contato.codContatoProspect == 0)
                        {
                            acao = "cadastrou";
                            cmd.CommandText = "INSERT INTO ProspectsContatos (Nome, Fone1, Fone2, Celular, Fax, Email, Skype, Outros, Nascimento, Setor, Função, Observações, CodProspect) VALUES (@Nome, @Fone1, @Fone2, @Celular, @Fax, @Email, @Skype, @Outros, @DataNascimento, @SetorEmpresa, @Cargo, @Observacoes, @CodProspect)";
                        }
                        else
                        {
                            acao = "alterou";
                            cmd.CommandText = "UPDATE ProspectsContatos SET Nome=@Nome, Fone1=@Fone1, Fone2=@Fone2, Celular=@Celular, Fax=@Fax, Email=@Email, Skype=@Skype, Outros=@Outros, Nascimento=@DataNascimento, Setor=@SetorEmpresa, Função=@Cargo, Observações=@Observacoes WHERE CodContato=@CodContato";
                            // The key parameter is needed only for the update; the INSERT omits
                            // CodContato and leaves its value to the database.
                            cmd.Parameters.AddWithValue("@CodContato", contato.codContatoProspect);
                        }
                        cmd.Connection = sqlConnection1;

                        // Nome, email, skype, outros, setorEmpresa, cargo and observacoes are
                        // trimmed and must not be null, or Trim throws; the phone and fax fields
                        // are passed as they are, with null written as a database NULL.
                        cmd.Parameters.Add("@Nome", System.Data.SqlDbType.NVarChar).Value = contato.nome.Trim();
                        cmd.Parameters.Add("@Fone1", SqlDbType.NVarChar).Value = (object)contato.fone1 ?? DBNull.Value;
                        cmd.Parameters.Add("@Fone2", SqlDbType.NVarChar).Value = (object)contato.fone2 ?? DBNull.Value;
                        cmd.Parameters.Add("@Celular", SqlDbType.NVarChar).Value = (object)contato.celular ?? DBNull.Value;
                        cmd.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = (object)contato.fax ?? DBNull.Value;
                        cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = contato.email.Trim();
                        cmd.Parameters.Add("@Skype", SqlDbType.NVarChar).Value = contato.skype.Trim();
                        cmd.Parameters.Add("@Outros", SqlDbType.NVarChar).Value = contato.outros.Trim();
                        // dataNascimento is always written; an unset DateTime is
                        // DateTime.MinValue, which lies outside the SQL DateTime range and is
                        // therefore written as NULL.
                        cmd.Parameters.Add("@DataNascimento", SqlDbType.DateTime).Value = contato.dataNascimento == DateTime.MinValue ? (object)DBNull.Value : contato.dataNascimento;
                        cmd.Parameters.Add("@SetorEmpresa", SqlDbType.NVarChar).Value = contato.setorEmpresa.Trim();
                        cmd.Parameters.Add("@Cargo", SqlDbType.NVarChar).Value = contato.cargo.Trim();
                        cmd.Parameters.Add("@Observacoes", SqlDbType.NText).Value = contato.observacoes.Trim();

                        // CodProspect is bound only for the insert, matching the INSERT text; the
                        // UPDATE text has no such parameter.
                        if (contato.codContatoProspect == 0)
                        {
                            cmd.Parameters.Add("@CodProspect", SqlDbType.Int).Value = contato.codProspect;
                        }

                        // The count of affected rows is not checked.
                        cmd.ExecuteNonQuery();
                    }
                }

                return acao;
            }
            catch (Exception err)
            {
                LogHandler.WriteErrorLog("GravarContatos", string.Format("{0}", err.Message), "ProspectContatos");
                throw new Exception(err.Message + " - " + err.Source);
            }
        }

        /// <summary>
        /// Deletes one contact unless rows in Orçamentos or ProspectsAçãoVendas still point at it;
        /// either check throws with a Portuguese message, which is logged and rethrown. Returns
        /// true on success and never false, so refusals and failures reach the caller only as
        /// exceptions, and a key with no row still returns true.
        /// </summary>
        public static Boolean ExcluirContatos(int codContato)
        {
            try
            {
                using (SqlConnection sqlConnection1 = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlConnection1.Open();

                    // Verificar se tem orçamentos
                    int hasOrcamentos = Convert.ToInt32(Funcoes.DCount("CodInterno", "Orçamentos", "CodContato=" + codContato));

                    if (hasOrcamentos != 0)
                    {
                        throw new Exception("O contato possui orçamentos!");
                    }

                    // Verificar se tem ações
                    int hasAcoes = Convert.ToInt32(Funcoes.DCount("CodAção", "ProspectsAçãoVendas", "Contato=" + codContato));

                    if (hasAcoes != 0)
                    {
                        throw new Exception("O contato possui ações!");
                    }

                    // Reached only when both counts are zero.
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = "DELETE From ProspectsContatos WHERE CodContato=@CodContato";
                        cmd.Connection = sqlConnection1;
                        cmd.Parameters.AddWithValue("@CodContato", codContato);
                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception err)
            {
                LogHandler.WriteErrorLog("ExcluirContatos", string.Format("{0}", err.Message), "ProspectContatos");
                // Unlike the other methods, only the message is kept, so a refusal text such as
                // the one for linked orçamentos reaches the caller unchanged.
                throw new Exception(err.Message);
            }
        }

        /// <summary>
        /// Returns the prospect's contact with the highest CodContato, mapped the same way as in
        /// ListarContatos, or null when the prospect has no contacts.
        /// </summary>
        public static ProspectContato ListarContatoPadraoProspect(int codProspect)
        {
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(Funcoes.ConnString(false)))
                {
                    sqlCon.Open();
                    using (SqlCommand sqlCmd = new SqlCommand())
                    {
                        string sqlQuery = @"
                            SELECT TOP 1 
                                    CodContato, 
                                    CodProspect, 
                                    Nome, 
                                    Fone1, 
                                    Fone2, 
                                    Celular, 
                                    Fax, 
                                    Email, 
                                    Skype, 
                                    Outros, 
                                    Nascimento, 
                                    Setor, 
                                    Função, 
                                    Observações
                                FROM ProspectsContatos
                                WHERE CodProspect = @CodProspect ORDER BY CodContato DESC";

                        sqlCmd.CommandText = sqlQuery;
                        sqlCmd.Connection = sqlCon;
                        sqlCmd.Parameters.Add("@CodProspect", SqlDbType.Int).Value = codProspect;
                        using (SqlDataReader sqlDR = sqlCmd.ExecuteReader())
                        {
                            if (sqlDR.Read())
                            {
                                // Returning inside the using blocks still disposes the reader,
                                // command and connection.
                                return new ProspectContato
                                {
                                    codContatoProspect = Convert.ToInt32(sqlDR["CodContato"]),
                                    codProspect = Convert.ToInt32(sqlDR["CodProspect"]),
                                    nome = sqlDR["Nome"].ToString(),
                                    fone1 = sqlDR["Fone1"].ToString(),
                                    fone2 = sqlDR["Fone2"].ToString(),
                                    celular = sqlDR["Celular"].ToString(),
                                    fax = sqlDR["Fax"].ToString(),
                                    email = sqlDR["Email"].ToString(),
                                    skype = sqlDR["Skype"].ToString(),
                                    outros = sqlDR["Outros"].ToString(),
                                    dataNascimento = Convert.ToDateTime(Funcoes.DbNull(sqlDR, "Nascimento")),
                                    setorEmpresa = sqlDR["Setor"].ToString(),
                                    cargo = sqlDR["Função"].ToString(),
                                    observacoes = sqlDR["Observações"].ToString()
                                };
                            }
                        }
                    }
                    return null;
                }
            }
            catch (Exception err)
            {
                // This catch writes no log entry, unlike the other three methods.
                throw new Exception(err.Message + " - " + err.Source);
            }
        }

    }
}
