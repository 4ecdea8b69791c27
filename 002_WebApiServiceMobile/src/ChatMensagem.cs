/*
 * Stores and reads instant chat messages in the MensagensInstantâneas table, and the FluorineFx
 * remoting attribute exposes them to remote clients. gravaMensagem either stamps pending messages
 * as received or inserts a new row. mensagensDia renders one conversation for the current day as
 * an HTML fragment, then marks the incoming messages as read. Each method opens its own connection
 * and rethrows any failure as a plain Exception that carries only the original message and source.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using FluorineFx;

[RemotingService]
public class ChatMensagem
{
    public int codInterno;
    public string origem = "";
    public string destino = "";
    public string mensagem = "";
    public DateTime recebidaEm = DateTime.Now;

    public ChatMensagem()
    { 
    }
    public bool gravaMensagem(string origem, string destino, string mensagem, bool recebido)
    {
        try
        {
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            using (SqlCommand cmd = new SqlCommand())
            {
                con.Open();
                cmd.Connection = con;
                int retorno = 0;
                // When recebido is true, the method first stamps every unreceived message from
                // origem to destino. For example, two pending rows make retorno 2, and no insert
                // happens.
                if (recebido)
                {
                    cmd.CommandText = "Update MensagensInstantâneas Set RecebidaEm=GetDate() Where Origem=@Origem And Destino=@Destino And RecebidaEm Is Null";
                    cmd.Parameters.Add("@Origem", System.Data.SqlDbType.NVarChar).Value = origem ?? string.Empty;
                    cmd.Parameters.Add("@Destino", System.Data.SqlDbType.NVarChar).Value = destino ?? string.Empty;
                    retorno = cmd.ExecuteNonQuery();
                    // Empties the list so the insert below binds only its own three parameters,
                    // not the update's ones as well.
                    cmd.Parameters.Clear();
                }
                // retorno is 0 in two cases: recebido was false, so the update never ran, or no
                // pending row matched. Either way a new message row is inserted.
                if (retorno == 0)
                {
                    if (recebido)
                    {
                        // A received message inserted directly gets RecebidaEm stamped at once.
                        // The other form leaves RecebidaEm null.
                        cmd.CommandText = "INSERT INTO MensagensInstantâneas (Origem, Destino, Mensagem, RecebidaEm) VALUES (@Origem, @Destino, @Mensagem, GetDate())";
                    }
                    else
                    {
                        cmd.CommandText = "INSERT INTO MensagensInstantâneas (Origem, Destino, Mensagem) VALUES (@Origem, @Destino, @Mensagem)";
                    }
                    cmd.Parameters.Add("@Origem", System.Data.SqlDbType.NVarChar).Value = origem;
                    cmd.Parameters.Add("@Destino", System.Data.SqlDbType.NVarChar).Value = destino;
                    cmd.Parameters.Add("@Mensagem", System.Data.SqlDbType.NText).Value = mensagem;
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }
    public String mensagensDia(string origem, string destino)
    {
        try
        {
            String retorno = "";
            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            using (SqlCommand cmd = new SqlCommand())
            {
                con.Open();
                cmd.Connection = con;
                // Selects unread or today-received messages from origem to destino, plus today's
                // messages sent the other way, ordered by EnviadaEm. The day bounds are built as
                // MM/dd/yyyy text from the server's current date.
                cmd.CommandText = "Select * From MensagensInstantâneas Where (Destino=@Destino And Origem=@Origem And (LidaEm Is Null Or RecebidaEm Between '" + DateTime.Now.ToString("MM/dd/yyyy") + " 00:00:00' And '" + DateTime.Now.ToString("MM/dd/yyyy") + " 23:59:59')) Or (Destino=@Origem And Origem=@Destino And EnviadaEm Between '" + DateTime.Now.ToString("MM/dd/yyyy") + " 00:00:00' And '" + DateTime.Now.ToString("MM/dd/yyyy") + " 23:59:59') Order By EnviadaEm";
                cmd.Parameters.Add("@Origem", System.Data.SqlDbType.NVarChar).Value = origem ?? string.Empty;
                cmd.Parameters.Add("@Destino", System.Data.SqlDbType.NVarChar).Value = destino ?? string.Empty;
                using (SqlDataReader leitura = cmd.ExecuteReader())
                    while (leitura.Read())
                    {
                        string o = Convert.ToString(leitura["Origem"]).ToUpper();
                        // Origem is uppercased and then compared case-sensitively with origem as
                        // passed in. A row gets the first colour only when the caller's origem is
                        // already upper case.
                        if (origem.Equals(o))
                            retorno += "<font color='#000099'>";
                        else
                            retorno += "<font color='#FF0000'>";
                        retorno += "<b>[" + HttpUtility.HtmlEncode(o) + " " + Convert.ToDateTime(leitura["EnviadaEm"]).ToString("HH:mm") + "] </b>" + HttpUtility.HtmlEncode(Convert.ToString(leitura["Mensagem"])) + "</font><br>";
                    }
                // Runs after the reader's using block has closed the reader and reuses the same
                // @Origem and @Destino values, so only the incoming direction is marked read.
                cmd.CommandText = "Update MensagensInstantâneas Set LidaEm=GetDate() Where LidaEm Is Null And Destino=@Destino And Origem=@Origem";
                cmd.ExecuteNonQuery();
            }
            return retorno;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }
}
