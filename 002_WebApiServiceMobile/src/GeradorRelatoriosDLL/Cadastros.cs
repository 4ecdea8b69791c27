/*
 * Data access for the report catalogue: report groups, saved reports and the links between filter
 * lookup tables. Every method opens its own SqlConnection from the given connection string, runs
 * parameterised commands and closes it. The methods read no instance fields, so the object a
 * method is called on need not be the one being saved or listed. Save methods insert when the code
 * is zero or less and update otherwise; list methods match descriptions with LIKE around the
 * filter. VinculoFiltro.retornaGrupoVinculosDLL builds on retornaVinculosDLL, with one query per
 * table, to keep the links whose two ends are both in a given set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace GeradorRelatoriosDLL
{
    /// <summary>
    /// Groups the reports are filed under (table GrupoRelatorios).
    /// </summary>
    public class GrupoRelatorios
    {
        /// <summary>
        /// Identity code of the group; zero or less means the group is not saved yet.
        /// </summary>
        public int gruRelCodigo;
        public string gruRelDescricao;

        public int gravarGrupoRelatoriosDLL(string connString, GrupoRelatorios objGrupoRelatorios)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("", conn))
                {
                    // A null description is stored as an empty string.
                    cmd.Parameters.AddWithValue("@descricao", objGrupoRelatorios.gruRelDescricao ?? "");
                    cmd.Parameters.AddWithValue("@codigo", objGrupoRelatorios.gruRelCodigo);
                    // A positive code runs the update and returns that same code, even when no row
                    // has it; otherwise the row is inserted.
                    if (objGrupoRelatorios.gruRelCodigo > 0)
                    {
                        cmd.CommandText = "UPDATE GrupoRelatorios SET GruRel_Descricao = @descricao WHERE GruRel_Codigo = @codigo";
                        cmd.ExecuteNonQuery();
                        return objGrupoRelatorios.gruRelCodigo;
                    }
                    // SCOPE_IDENTITY returns the code this insert generated in this scope, as a
                    // decimal, hence Convert.ToInt32.
                    cmd.CommandText = "INSERT INTO GrupoRelatorios (GruRel_Descricao) VALUES (@descricao); SELECT SCOPE_IDENTITY();";
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Groups whose description contains filtro (all when it is empty).
        /// </summary>
        public List<GrupoRelatorios> listarGrupoRelatoriosDLL(string connString, String filtro)
        {
            List<GrupoRelatorios> lista = new List<GrupoRelatorios>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("SELECT GruRel_Codigo, GruRel_Descricao FROM GrupoRelatorios WHERE GruRel_Descricao LIKE @filtro ORDER BY GruRel_Descricao", conn))
                {
                    // The filter is wrapped as %filtro%, so a null or empty filter matches every
                    // non-null description, and any % or _ inside it acts as a wildcard.
                    cmd.Parameters.AddWithValue("@filtro", "%" + filtro + "%");
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(new GrupoRelatorios { gruRelCodigo = Convert.ToInt32(dr["GruRel_Codigo"]), gruRelDescricao = dr["GruRel_Descricao"].ToString() });
                        }
                    }
                }
            }
            return lista;
        }

        public GrupoRelatorios retornaGrupoRelatoriosDLL(string connString, String filtro)
        {
            // Returns the first group in description order whose description contains filtro,
            // which is not necessarily an exact match; returns null when none does.
            return listarGrupoRelatoriosDLL(connString, filtro).FirstOrDefault();
        }

        public bool excluirGrupoRelatoriosDLL(string connString, int gruRelCodigo)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("DELETE FROM GrupoRelatorios WHERE GruRel_Codigo = @codigo", conn))
                {
                    cmd.Parameters.AddWithValue("@codigo", gruRelCodigo);
                    // True when at least one row was deleted.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
    }

    /// <summary>
    /// The saved reports as the menus and the reports grid list them (table RelatoriosPersonalizados).
    /// </summary>
    public class RelatoriosPersonalizados
    {
        public int relPerCodigo;
        public string relPerDescricao;
        public int gruRelCodigo;
        /// <summary>
        /// Filled only by the listings, from the join with the groups; it is empty when the report
        /// has no group.
        /// </summary>
        public string vGruRelDescricao;
        /// <summary>
        /// New reports are saved active unless this is set to false before gravarDLL.
        /// </summary>
        public bool relPerAtivo = true;

        public int gravarDLL(string connString, RelatoriosPersonalizados objRelatorio)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("", conn))
                {
                    cmd.Parameters.AddWithValue("@descricao", objRelatorio.relPerDescricao ?? "");
                    cmd.Parameters.AddWithValue("@grupo", objRelatorio.gruRelCodigo);
                    cmd.Parameters.AddWithValue("@ativo", objRelatorio.relPerAtivo);
                    cmd.Parameters.AddWithValue("@codigo", objRelatorio.relPerCodigo);
                    // Follows the same insert-or-update rule as gravarGrupoRelatoriosDLL: a
                    // positive code updates that row and is returned; otherwise the new identity
                    // is returned.
                    if (objRelatorio.relPerCodigo > 0)
                    {
                        cmd.CommandText = "UPDATE RelatoriosPersonalizados SET RelPer_Descricao = @descricao, GruRel_Codigo = @grupo, RelPer_Ativo = @ativo WHERE RelPer_Codigo = @codigo";
                        cmd.ExecuteNonQuery();
                        return objRelatorio.relPerCodigo;
                    }
                    cmd.CommandText = "INSERT INTO RelatoriosPersonalizados (RelPer_Descricao, GruRel_Codigo, RelPer_Ativo) VALUES (@descricao, @grupo, @ativo); SELECT SCOPE_IDENTITY();";
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// The active reports whose description contains filtro.
        /// </summary>
        public List<RelatoriosPersonalizados> listarRelatoriosDLL(string connString, String filtro)
        {
            // Returns active reports only; listaRelatoriosGridDLL also returns inactive ones.
            return listar(connString, filtro, true);
        }

        /// <summary>
        /// All reports whose description contains filtro, with their group's description.
        /// </summary>
        public List<RelatoriosPersonalizados> listaRelatoriosGridDLL(string connString, String filtro)
        {
            return listar(connString, filtro, false);
        }

        public bool ativaDesativaRelatorioDLL(string connString, RelatoriosPersonalizados objRelatorio, bool status)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("UPDATE RelatoriosPersonalizados SET RelPer_Ativo = @ativo WHERE RelPer_Codigo = @codigo", conn))
                {
                    cmd.Parameters.AddWithValue("@ativo", status);
                    // Only the code is read from objRelatorio; status alone decides the new flag.
                    cmd.Parameters.AddWithValue("@codigo", objRelatorio.relPerCodigo);
                    // True when a row was changed.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        private static List<RelatoriosPersonalizados> listar(string connString, string filtro, bool somenteAtivos)
        {
            List<RelatoriosPersonalizados> lista = new List<RelatoriosPersonalizados>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // The active-only clause is appended as fixed text, never from input. The LEFT
                // JOIN keeps reports that have no group or point to a missing one.
                string sql = "SELECT rp.RelPer_Codigo, rp.RelPer_Descricao, rp.GruRel_Codigo, rp.RelPer_Ativo, gr.GruRel_Descricao " +
                             "FROM RelatoriosPersonalizados rp LEFT JOIN GrupoRelatorios gr ON (gr.GruRel_Codigo = rp.GruRel_Codigo) " +
                             "WHERE rp.RelPer_Descricao LIKE @filtro" + (somenteAtivos ? " AND rp.RelPer_Ativo = 1" : "") + " ORDER BY rp.RelPer_Descricao";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@filtro", "%" + filtro + "%");
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A null group reads as 0 and a null active flag as false. A null
                            // GruRel_Descricao from the join becomes an empty string, because
                            // DBNull's ToString returns one.
                            lista.Add(new RelatoriosPersonalizados
                            {
                                relPerCodigo = Convert.ToInt32(dr["RelPer_Codigo"]),
                                relPerDescricao = dr["RelPer_Descricao"].ToString(),
                                gruRelCodigo = dr["GruRel_Codigo"] == DBNull.Value ? 0 : Convert.ToInt32(dr["GruRel_Codigo"]),
                                relPerAtivo = dr["RelPer_Ativo"] != DBNull.Value && Convert.ToBoolean(dr["RelPer_Ativo"]),
                                vGruRelDescricao = dr["GruRel_Descricao"].ToString()
                            });
                        }
                    }
                }
            }
            return lista;
        }
    }

    /// <summary>
    /// A link between two lookup tables of the filters (table VinculoFiltro): the rows of
    /// tabelaFilha whose campoFilha holds the code of tabelaPai's campoPai, e.g. the cities of a state.
    /// </summary>
    public class VinculoFiltro
    {
        public string tabelaPai;
        public string campoPai;
        public string tabelaFilha;
        public string campoFilha;

        public List<VinculoFiltro> verificaVinculoDLL(string connString, String tabelaFilha, String tabelaPai)
        {
            // Returns only links going directly from tabelaPai to tabelaFilha.
            return listar(connString, "Vin_TabelaFilha = @tabelaFilha AND Vin_TabelaPai = @tabelaPai", tabelaFilha, tabelaPai);
        }

        public List<VinculoFiltro> retornaVinculosDLL(string connString, String tabela)
        {
            // Returns any link where the table is on either side, as parent or as child.
            return listar(connString, "Vin_TabelaFilha = @tabelaFilha OR Vin_TabelaPai = @tabelaPai", tabela, tabela);
        }

        /// <summary>
        /// The links among the given tables, each as tabelaPai, campoPai, tabelaFilha, campoFilha.
        /// </summary>
        public List<Dictionary<String, Object>> retornaGrupoVinculosDLL(string connString, List<String> arrTabelas)
        {
            List<Dictionary<String, Object>> lista = new List<Dictionary<String, Object>>();
            // Each table is tried as the child, and only links whose parent is also in the list
            // are kept. For example, for Estados and Cidades with a link Estados→Cidades, the
            // Estados pass finds the link but drops it because its child differs, and the Cidades
            // pass keeps it once. A table listed twice yields its links twice, and names compare
            // case-sensitively.
            foreach (string filha in arrTabelas)
            {
                foreach (VinculoFiltro vinculo in retornaVinculosDLL(connString, filha).Where(v => v.tabelaFilha == filha && arrTabelas.Contains(v.tabelaPai)))
                {
                    lista.Add(new Dictionary<String, Object>
                    {
                        { "tabelaPai", vinculo.tabelaPai }, { "campoPai", vinculo.campoPai },
                        { "tabelaFilha", vinculo.tabelaFilha }, { "campoFilha", vinculo.campoFilha }
                    });
                }
            }
            return lista;
        }

        private static List<VinculoFiltro> listar(string connString, string condicao, string tabelaFilha, string tabelaPai)
        {
            List<VinculoFiltro> lista = new List<VinculoFiltro>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // condicao is always one of the two fixed conditions above. Both parameters are
                // always added, so either condition can use them.
                using (SqlCommand cmd = new SqlCommand("SELECT Vin_TabelaPai, Vin_CampoPai, Vin_TabelaFilha, Vin_CampoFilha FROM VinculoFiltro WHERE " + condicao, conn))
                {
                    cmd.Parameters.AddWithValue("@tabelaFilha", tabelaFilha);
                    cmd.Parameters.AddWithValue("@tabelaPai", tabelaPai);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lista.Add(new VinculoFiltro
                            {
                                tabelaPai = dr["Vin_TabelaPai"].ToString(),
                                campoPai = dr["Vin_CampoPai"].ToString(),
                                tabelaFilha = dr["Vin_TabelaFilha"].ToString(),
                                campoFilha = dr["Vin_CampoFilha"].ToString()
                            });
                        }
                    }
                }
            }
            return lista;
        }
    }
}
