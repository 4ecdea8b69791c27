/*
 * Lists, saves and deletes the contacts of a prospect as a FluorineFx remoting service, with the
 * public fields carrying each contact to and from the client. Saving chooses insert or update from
 * the contact code and reports which one ran as a string. Deletion is refused while the contact is
 * referenced by a quotation or by a sales action; sales actions use this contact code in their
 * Contato column.
 */
using FluorineFx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

[RemotingService]
public class ProspectsContatos
{
    /// <summary>
    /// Primary key of the contact. On a contact passed to gravarContatos, zero selects an insert
    /// and any other value selects an update of that row.
    /// </summary>
    public int codContatoProspect;
    public int codProspect;
    public string nome;
    public string fone1;
    public string fone2;
    public string celular;
    public string fax;
    public string email;
    public string skype;
    public string msn;
    public string outros;
    public DateTime dataNascimento;
    public string setorEmpresa;
    public string cargo;
    public string observacoes;

    public ProspectsContatos() { }

    /// <summary>
    /// Returns the prospect's contacts sorted ascending by CodContato, or an empty list when the
    /// prospect has none. Text columns are read with ToString, so a NULL text column arrives as an
    /// empty string because DBNull converts to an empty string.
    /// </summary>
    public List<ProspectsContatos> listarContatos(int codProspect)
    {
        List<ProspectsContatos> contatos = new List<ProspectsContatos>();

        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = "SELECT * FROM ProspectsContatos Where CodProspect=@CodProspect ORDER BY CodContato";
                    cmd.Connection = conn;
                    cmd.Parameters.AddWithValue("@CodProspect", codProspect);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ProspectsContatos contato = new ProspectsContatos();
                            contato.codContatoProspect = Convert.ToInt32(reader["CodContato"]);
                            contato.codProspect = Convert.ToInt32(reader["CodProspect"]);
                            contato.nome = reader["Nome"].ToString();
                            contato.fone1 = reader["Fone1"].ToString();
                            contato.fone2 = reader["Fone2"].ToString();
                            contato.celular = reader["Celular"].ToString();
                            contato.fax = reader["Fax"].ToString();
                            contato.email = reader["Email"].ToString();
                            contato.skype = reader["Skype"].ToString();
                            contato.msn = reader["MSN"].ToString();
                            contato.outros = reader["Outros"].ToString();
                            contato.dataNascimento = Convert.ToDateTime(Funcoes.DbNull(reader, "Nascimento"));
                            contato.setorEmpresa = reader["Setor"].ToString();
                            contato.cargo = reader["Função"].ToString();
                            contato.observacoes = reader["Observações"].ToString();
                            contatos.Add(contato);
                        }
                    }
                }
            }

            return contatos;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Returns "cadastrou" after an insert and "alterou" after an update. An update whose code
    /// matches no row still returns "alterou".
    /// </summary>
    public String gravarContatos(ProspectsContatos contato)
    {
        try
        {
            String retorno = "";

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    if (contato.codContatoProspect == 0)
                    {
                        retorno = "cadastrou";
                        cmd.CommandText = "INSERT INTO ProspectsContatos " +
                    "(Nome, Fone1, Fone2, Celular, Fax, Email, Skype, MSN, Outros, Nascimento, Setor, Função, Observações, CodProspect) VALUES " +
                    "(@Nome, @Fone1, @Fone2, @Celular, @Fax, @Email, @Skype, @MSN, @Outros, @DataNascimento, @SetorEmpresa, @Cargo, @Observacoes, @CodProspect)";
                    }
                    else
                    {
                        retorno = "alterou";
                        cmd.CommandText = "UPDATE ProspectsContatos " +
                            "SET Nome=@Nome, Fone1=@Fone1, Fone2=@Fone2, Celular=@Celular, Fax=@Fax, Email=@Email, Skype=@Skype, MSN=@MSN, Outros=@Outros, Nascimento=@DataNascimento, Setor=@SetorEmpresa, Função=@Cargo, Observações=@Observacoes WHERE " +
                            "CodContato=@CodContato";

                        cmd.Parameters.AddWithValue("@CodContato", contato.codContatoProspect);
                    }

                    cmd.Connection = conn;
                    // Nome, Email, Skype, MSN, Outros, Setor, Função and Observações are trimmed,
                    // so each of these must be non-null or Trim throws. The phone and fax fields
                    // are written exactly as given.
                    cmd.Parameters.Add("@Nome", SqlDbType.NVarChar).Value = contato.nome.Trim();
                    cmd.Parameters.Add("@Fone1", SqlDbType.NVarChar).Value = contato.fone1;
                    cmd.Parameters.Add("@Fone2", SqlDbType.NVarChar).Value = contato.fone2;
                    cmd.Parameters.Add("@Celular", SqlDbType.NVarChar).Value = contato.celular;
                    cmd.Parameters.Add("@Fax", SqlDbType.NVarChar).Value = contato.fax;
                    cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = contato.email.Trim();
                    cmd.Parameters.Add("@Skype", SqlDbType.NVarChar).Value = contato.skype.Trim();
                    cmd.Parameters.Add("@MSN", SqlDbType.NVarChar).Value = contato.msn.Trim();
                    cmd.Parameters.Add("@Outros", SqlDbType.NVarChar).Value = contato.outros.Trim();
                    // The birth date is written with no local-time conversion, unlike the action
                    // dates; a date below the column's range is stored as NULL.
                    cmd.Parameters.Add("@DataNascimento", SqlDbType.DateTime).Value = contato.dataNascimento < System.Data.SqlTypes.SqlDateTime.MinValue.Value ? (object)DBNull.Value : contato.dataNascimento;
                    cmd.Parameters.Add("@SetorEmpresa", SqlDbType.NVarChar).Value = contato.setorEmpresa.Trim();
                    cmd.Parameters.Add("@Cargo", SqlDbType.NVarChar).Value = contato.cargo.Trim();
                    cmd.Parameters.Add("@Observacoes", SqlDbType.NText).Value = contato.observacoes.Trim();

                    // CodProspect is bound only on insert, because the update statement never
                    // changes which prospect owns the contact.
                    if (contato.codContatoProspect == 0)
                    {
                        cmd.Parameters.Add("@CodProspect", SqlDbType.Int).Value = contato.codProspect;
                    }

                    cmd.ExecuteNonQuery();
                }
            }

            return retorno;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Checks first that no row in Orçamentos references the contact, then that no action in
    /// ProspectsAçãoVendas does. The row is deleted only when both counts are zero. Either refusal
    /// throws its message, which the catch below rewraps with the source appended, so callers see
    /// the message followed by a suffix rather than the bare text.
    /// </summary>
    public Boolean excluirContatos(int codContato)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();

                // The opened connection is used only by the delete. The two counts go through
                // Funcoes.DCount, which is not given this connection.
                if (Convert.ToInt32(Funcoes.DCount("CodInterno", "Orçamentos", "CodContato=" + codContato)) == 0)
                {
                    if (Convert.ToInt32(Funcoes.DCount("CodAção", "ProspectsAçãoVendas", "Contato=" + codContato)) == 0)
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.CommandText = "DELETE From ProspectsContatos WHERE CodContato=@CodContato";
                            cmd.Connection = conn;
                            cmd.Parameters.AddWithValue("@CodContato", codContato);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        throw new Exception("O contato possui ações!");
                    }
                }
                else
                {
                    throw new Exception("O contato possui orçamentos!");
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }
}
