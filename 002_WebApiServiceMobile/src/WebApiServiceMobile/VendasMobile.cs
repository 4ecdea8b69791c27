/*
 * Data access for the sales app, where each call opens its own SQL connection from
 * Funcoes.ConnString(false) and disposes it on return, so no state is shared between calls.
 * registraGeocoder inserts one row into GeoLocalização. BuscarDadosEntidades turns a free-text or
 * field=value filter into parameterized WHERE conditions on Clientes and maps up to 100 rows,
 * ordered by Nome, into Entidade objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace WebApiServiceMobile
{
    /// <summary>
    /// Calls of the sales app: the position log and the customer (entity) search.
    /// </summary>
    public class VendasMobile
    {
        /// <summary>
        /// One search hit: codigo from CodCliente, cpf_cnpj from CGCCPF, nome from Nome and
        /// nomePropriedade from Fantasia.
        /// </summary>
        public class Entidade
        {
            public int codigo;
            public string cpf_cnpj;
            public string nome;
            public string nomePropriedade;
        }

        /// <summary>
        /// Records a position of the salesman; an empty or unreadable dataEvento is stored as now.
        /// Returns the number of rows written.
        /// </summary>
        public static int registraGeocoder(int codCliente, string latitude, string longitude, int atividade, string precisao, string dataEvento)
        {
            DateTime data;
            if (!DateTime.TryParse(dataEvento, out data))
                data = DateTime.Now;

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    // The optional Precisão column and its parameter hang on the same test
                    // (precisao not the empty string), so the column list and value list always
                    // have the same length.
                    cmd.CommandText = $@"Insert Into GeoLocalização (CodCliente, DataEvento, Latitude, Longitude, Atividade {(precisao != "" ? ",Precisão" : "")})
                                         Values (@CodCliente, @DataEvento, @Latitude, @Longitude, @Atividade {(precisao != "" ? ",@Precisao" : "")})";
                    cmd.Parameters.Add("@CodCliente", SqlDbType.Int).Value = codCliente;
                    cmd.Parameters.Add("@DataEvento", SqlDbType.DateTime).Value = data;
                    cmd.Parameters.Add("@Latitude", SqlDbType.Float).Value = latitude;
                    cmd.Parameters.Add("@Longitude", SqlDbType.Float).Value = longitude;
                    cmd.Parameters.Add("@Atividade", SqlDbType.Int).Value = atividade;
                    if (precisao != "")
                        cmd.Parameters.Add("@Precisao", SqlDbType.Float).Value = precisao;
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Searches customers. filtro is one value, matched against code, CPF/CNPJ, name and
        /// fantasy name, or a list "campo=valor;campo=valor" (optionally in parentheses) with
        /// campo one of codigo, cpf_cnpj, nome, nomepropriedade; all pairs must match.
        /// </summary>
        public List<Entidade> BuscarDadosEntidades(string filtro)
        {
            var lista = new List<Entidade>();
            // Spaces go first, then every leading '(' and trailing ')', so "(nome=Ana)" and
            // "nome=Ana" parse alike; a null filter becomes empty and adds no condition.
            filtro = (filtro ?? "").Trim().TrimStart('(').TrimEnd(')');

            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString(false)))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    var condicoes = new List<string>();
                    // Any '=' switches to the pair syntax, so a single plain value that contains
                    // '=' is read as a pair.
                    if (filtro.Contains("="))
                    {
                        // The counter rises for every piece that has an '=', unknown fields
                        // included, so @Filtro0, @Filtro1 and so on never repeat.
                        int i = 0;
                        foreach (string par in filtro.Split(';'))
                        {
                            // Splitting at the first '=' only keeps later '=' in the value:
                            // "nome=a=b" gives field nome and value "a=b".
                            string[] campoValor = par.Split(new[] { '=' }, 2);
                            // Pieces without '=', such as the empty one after a trailing ';', are
                            // skipped.
                            if (campoValor.Length < 2)
                                continue;
                            string nomeParam = "@Filtro" + i++;
                            string valor = campoValor[1].Trim();
                            switch (campoValor[0].Trim().ToLower())
                            {
                                case "codigo":
                                    // The code is compared as text so that every parameter can be
                                    // passed as a string.
                                    condicoes.Add("CAST(CodCliente AS NVARCHAR(20)) = " + nomeParam);
                                    break;
                                case "cpf_cnpj":
                                    condicoes.Add("CGCCPF = " + nomeParam);
                                    break;
                                case "nome":
                                    condicoes.Add("Nome LIKE " + nomeParam);
                                    // Name matches are substring searches; the % wildcards go into
                                    // the parameter value, not into the SQL text.
                                    valor = "%" + valor + "%";
                                    break;
                                case "nomepropriedade":
                                    condicoes.Add("Fantasia LIKE " + nomeParam);
                                    valor = "%" + valor + "%";
                                    break;
                                default:
                                    // An unknown field is ignored: continue skips the AddWithValue
                                    // below, so neither a condition nor a parameter is added for
                                    // it.
                                    continue;
                            }
                            cmd.Parameters.AddWithValue(nomeParam, valor);
                        }
                    }
                    else if (filtro != "")
                    {
                        // The single value is tried on all four columns at once: @Filtro for an
                        // exact code or CPF/CNPJ, @FiltroLike for a part of the name or fantasy
                        // name.
                        condicoes.Add("(CAST(CodCliente AS NVARCHAR(20)) = @Filtro OR CGCCPF = @Filtro OR Nome LIKE @FiltroLike OR Fantasia LIKE @FiltroLike)");
                        cmd.Parameters.AddWithValue("@Filtro", filtro);
                        cmd.Parameters.AddWithValue("@FiltroLike", "%" + filtro + "%");
                    }

                    // With no conditions (empty filter, or only unknown or malformed pairs) the
                    // first 100 customers by Nome are returned.
                    cmd.CommandText = "SELECT TOP 100 CodCliente, CGCCPF, Nome, Fantasia FROM Clientes"
                                      + (condicoes.Count > 0 ? " WHERE " + string.Join(" AND ", condicoes) : "")
                                      + " ORDER BY Nome";

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(new Entidade
                            {
                                codigo = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente")),
                                cpf_cnpj = Convert.ToString(Funcoes.DbNull(dr, "CGCCPF")),
                                nome = Convert.ToString(Funcoes.DbNull(dr, "Nome")),
                                nomePropriedade = Convert.ToString(Funcoes.DbNull(dr, "Fantasia"))
                            });
                        }
                    }
                }
            }
            return lista;
        }
    }
}
