/*
 * Loads a unit's pre-written e-mail texts (Texto rows marked 'PEmail', sorted by title) and turns
 * each one into a subject and a plain-text body.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web;

namespace WebApiServiceMobile.Models.V2
{
    public class TextoEmail
    {
        public string assunto { get; set; }

        public string texto { get; set; }

        public TextoEmail(string assunto, string texto)
        {
            this.assunto = assunto;
            this.texto = texto;
        }

        public static List<TextoEmail> buscarTextoPreGravadoEmail(int codUnidade)
        {
            try
            {
                List<TextoEmail> lista = new List<TextoEmail>();
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.CommandText = @"SELECT
	                                                Texto,
	                                                Título
                                                FROM Texto
                                                WHERE Identifica = 'PEmail' AND Unidade = @unidade
	                                                ORDER BY Título";
                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = codUnidade;
                        cmd.Connection = conn;
                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                // The title becomes the subject. In the body, exact uppercase <BR>
                                // becomes a line break first, then HTML entities are decoded, and
                                // only after that are the remaining tags removed by the lazy
                                // pattern. So an encoded "&lt;b&gt;Hi&lt;/b&gt;" ends as "Hi". A
                                // lowercase <br> is not caught by the case-sensitive Replace and
                                // is removed without a line break.
                                lista.Add(new TextoEmail(Convert.ToString(Funcoes.DbNull(rd, "Título")),
                                    Regex.Replace(
                                        HttpUtility.HtmlDecode(Convert.ToString(Funcoes.DbNull(rd, "Texto")).Replace("<BR>", Environment.NewLine)),
                                        "<.*?>", string.Empty)));
                            }
                        }
                    }
                }
                return lista;
            }
            catch (Exception ex)
            {
                // Unlike the Supervisor methods, this does not log. Only the message is kept in
                // the rethrown exception, so the source and stack trace are lost.
                throw new Exception(ex.Message);
            }
        }
    }
}
