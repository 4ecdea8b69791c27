/*
 * Reads and writes the prospect-portal configuration held in SQL Server and registers prospects
 * coming from the portal. The two loaders read the configuration row and then, only while it is
 * active, the per-unit interest rows. They insert a default row when none exists, work out whether
 * the module is released from Unidades, and fill lookup lists from DadosEntidades.
 * GravarConfiguracoes writes an instance back, replacing every unit row inside one transaction.
 * Registration checks for an active prospect or client with the same CPF/CNPJ, then runs the
 * Prospect validation, save and hand-off steps, then sends a notification email. Most methods with
 * a catch block log the error and rethrow a plain Exception holding only the message, so callers
 * lose the original type and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using WebApiServiceMobile.Enums;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models;
using WebApiServiceMobile.Models.V2;

namespace PortalProspectConfig
{
    public class PortalProspect
    {
        /// <summary>
        /// A struct, so items read back from atividades are copies, and changing one does not
        /// change the list.
        /// </summary>
        public struct PortalProspectAtividade
        {
            public Entidade atividade;
        }

        /// <summary>
        /// One configured unit row: interesse carries the interest code and its description from
        /// DadosEntidades, but GravarConfiguracoes stores only interesse.codInterno.
        /// </summary>
        public struct PortalProspectUnidade
        {
            public Entidade interesse;
            public string descricao;
            public int unidade;
            public string email;
        }

        public bool ativo = false;
        public string descricao = string.Empty;
        /// <summary>
        /// Starts true, but both loaders overwrite it with the Unidades check before returning.
        /// </summary>
        public bool moduloLiberado = true;
        /// <summary>
        /// listaInteresse and listaAtividade are lookup lists (CodEntidade 68 and 6, limited to
        /// existing units or no unit). areaInteresse holds the configured unit rows and is the only
        /// list GravarConfiguracoes saves.
        /// </summary>
        public List<Entidade> listaInteresse = new List<Entidade>();
        public List<PortalProspectUnidade> areaInteresse = new List<PortalProspectUnidade>();
        public List<Entidade> listaAtividade = new List<Entidade>();

        /// <summary>
        /// Filled only by BuscarConfiguracoes, only while the configuration is active, and with
        /// every CodEntidade 6 entry without the unit filter.
        /// </summary>
        public List<PortalProspectAtividade> atividades = new List<PortalProspectAtividade>();

        /// <summary>
        /// Returns the ConPorPro_Ativo of the first row read and false when the table is empty. A
        /// NULL value makes Convert.ToBoolean throw, which ends in the log-and-rethrow path.
        /// </summary>
        public static bool PermiteCadastrarProspect()
        {
            try
            {
                using (SqlConnection strConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    strConn.Open();

                    using (SqlCommand cmd = new SqlCommand("SELECT ConPorPro_Ativo FROM ConfiguracoesPortalProspect", strConn))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                return Convert.ToBoolean(dr["ConPorPro_Ativo"]);
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds the full configuration for editing. The steps share one command and one
        /// connection, and each reader is disposed before the next command runs, because a
        /// connection without MARS allows only one open reader.
        /// </summary>
        public static PortalProspect BuscarConfiguracoes()
        {
            try
            {
                PortalProspect pp;
                using (SqlConnection strConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    strConn.Open();

                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM ConfiguracoesPortalProspect", strConn))
                    {
                        // Remembers whether the configuration row existed, so the default row can
                        // be inserted only after the first reader is closed.
                        bool existeDados = false;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                existeDados = true;
                                pp = new PortalProspect
                                {
                                    descricao = dr["ConPorPro_Descricao"].ToString(),
                                    ativo = Convert.ToBoolean(dr["ConPorPro_Ativo"]),
                                    areaInteresse = new List<PortalProspectUnidade>(),
                                    atividades = new List<PortalProspectAtividade>(),
                                };
                            }
                            else
                            {
                                pp = new PortalProspect
                                {
                                    descricao = "",
                                    ativo = false,
                                    areaInteresse = new List<PortalProspectUnidade>(),
                                    atividades = new List<PortalProspectAtividade>(),
                                };
                            }
                        }
                        // Uses the stored flag; an inactive configuration returns with
                        // areaInteresse and atividades empty.
                        if (pp.ativo)
                        {
                            // The LEFT JOIN keeps unit rows whose interest code has no
                            // DadosEntidades match; their Descreve is DBNull, and ToString turns
                            // it into an empty description.
                            cmd.CommandText = @"SELECT cpp.*, de.Descreve FROM ConfiguracoesPortalProspectUnidade cpp
                                                LEFT JOIN DadosEntidades de ON (de.CodInterno = cpp.ConPorProUni_CodInteresse)";
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var interesse = new Entidade();
                                    // A NULL ConPorProUni_CodInteresse or ConPorProUni_Unidade
                                    // makes Convert.ToInt32 throw and fails the whole load.
                                    interesse.codInterno = Convert.ToInt32(dr["ConPorProUni_CodInteresse"]);
                                    interesse.descreve = dr["Descreve"].ToString();
                                    pp.areaInteresse.Add(new PortalProspectUnidade
                                    {
                                        descricao = dr["ConPorProUni_Descricao"].ToString(),
                                        unidade = Convert.ToInt32(dr["ConPorProUni_Unidade"]),
                                        interesse = interesse,
                                        email = dr["ConPorProUni_Email"].ToString()
                                    });
                                }
                            }
                            // Não existe nenhuma unidade valida, desativa o portal prospect.
                            if (pp.areaInteresse.Count == 0)
                            {
                                // Only the returned object changes; the stored flag stays true.
                                // Activities below still load, so an active row with zero unit
                                // rows returns ativo false with atividades filled.
                                pp.ativo = false;
                            }

                            cmd.CommandText = @"SELECT de.CodInterno, de.Descreve
                                                FROM DadosEntidades de
                                                WHERE de.CodEntidade = 6";
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var atividade = new Entidade();
                                    atividade.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                    atividade.descreve = dr["Descreve"].ToString();
                                    pp.atividades.Add(new PortalProspectAtividade
                                    {
                                        atividade = atividade
                                    });
                                }
                            }
                        }
                        // Inserts an empty, inactive row, so the next call finds existeDados true.
                        // Reaching here means pp.ativo was already false.
                        if (!existeDados)
                        {
                            cmd.CommandText = "INSERT INTO ConfiguracoesPortalProspect (ConPorPro_Descricao, ConPorPro_Ativo) VALUES ('',0)";
                            cmd.ExecuteNonQuery();
                        }

                        cmd.Parameters.Clear();
                        // Counts units whose ModLib has 'A' as its tenth character. The X padding
                        // to 13 characters keeps short values comparable: 'ABC' becomes
                        // 'ABCXXXXXXXXXX', whose tenth character is 'X', so it is not counted.
                        // Under default concatenation settings a NULL ModLib yields NULL and is
                        // not counted either.
                        cmd.CommandText = @"SELECT COUNT(1)
                                FROM Unidades
                                WHERE SUBSTRING(LEFT(ModLib+'XXXXXXXXXXXXX',13),10,1) = 'A'";
                        pp.moduloLiberado = Convert.ToInt32(cmd.ExecuteScalar()) > 0;

                        // Loads CodEntidade 68 entries that belong to an existing unit or to no
                        // unit, ordered by description.
                        cmd.CommandText = "SELECT CodInterno, Descreve FROM DadosEntidades WHERE CodEntidade=68 AND (Unidade IN(SELECT CodUnidade FROM Unidades) OR Unidade IS NULL) ORDER BY Descreve";
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var interesse = new Entidade();
                                interesse.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                interesse.descreve = dr["Descreve"].ToString();
                                pp.listaInteresse.Add(interesse);
                            }
                        }

                        // Same filter and order as the interest list, but for CodEntidade 6 and
                        // into listaAtividade.
                        cmd.CommandText = "SELECT CodInterno, Descreve FROM DadosEntidades WHERE CodEntidade=6 AND (Unidade IN(SELECT CodUnidade FROM Unidades) OR Unidade IS NULL) ORDER BY Descreve";
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var atividade = new Entidade();
                                atividade.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                atividade.descreve = dr["Descreve"].ToString();
                                pp.listaAtividade.Add(atividade);
                            }
                        }
                    }
                }
                // pp is always assigned, because both branches of the first read create it.
                return pp;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as BuscarConfiguracoes, including the default-row insert and the
        /// moduloLiberado count. It does not load CodEntidade 6, so atividades and listaAtividade
        /// come back empty.
        /// </summary>
        public static PortalProspect BuscarConfiguracoesProspect()
        {
            try
            {
                PortalProspect pp;
                using (SqlConnection strConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    strConn.Open();

                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM ConfiguracoesPortalProspect", strConn))
                    {
                        bool existeDados = false;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                existeDados = true;
                                pp = new PortalProspect
                                {
                                    descricao = dr["ConPorPro_Descricao"].ToString(),
                                    ativo = Convert.ToBoolean(dr["ConPorPro_Ativo"]),
                                    areaInteresse = new List<PortalProspectUnidade>(),
                                    atividades = new List<PortalProspectAtividade>(),
                                };
                            }
                            else
                            {
                                pp = new PortalProspect
                                {
                                    descricao = "",
                                    ativo = false,
                                    areaInteresse = new List<PortalProspectUnidade>(),
                                    atividades = new List<PortalProspectAtividade>(),
                                };
                            }
                        }
                        if (pp.ativo)
                        {
                            cmd.CommandText = @"
                                SELECT cpp.*, de.Descreve 
                                FROM ConfiguracoesPortalProspectUnidade cpp
                                LEFT JOIN DadosEntidades de ON (de.CodInterno = cpp.ConPorProUni_CodInteresse)
                            ";
                            using (SqlDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var interesse = new Entidade();
                                    interesse.codInterno = Convert.ToInt32(dr["ConPorProUni_CodInteresse"]);
                                    interesse.descreve = dr["Descreve"].ToString();
                                    pp.areaInteresse.Add(new PortalProspectUnidade
                                    {
                                        descricao = dr["ConPorProUni_Descricao"].ToString(),
                                        unidade = Convert.ToInt32(dr["ConPorProUni_Unidade"]),
                                        interesse = interesse,
                                        email = dr["ConPorProUni_Email"].ToString()
                                    });
                                }
                                // Não existe nenhuma unidade valida, desativa o portal prospect.
                                if (pp.areaInteresse.Count == 0)
                                {
                                    // Checked inside the reader block here, with the same effect:
                                    // an active row with no unit rows is returned inactive while
                                    // the stored flag is left unchanged.
                                    pp.ativo = false;
                                }
                            }

                        }
                        // The same default-row insert as BuscarConfiguracoes; it runs only after
                        // the first reader has been disposed.
                        if (!existeDados)
                        {
                            cmd.CommandText = "INSERT INTO ConfiguracoesPortalProspect (ConPorPro_Descricao, ConPorPro_Ativo) VALUES ('',0)";
                            cmd.ExecuteNonQuery();
                        }
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"
                            SELECT COUNT(1)
                            FROM Unidades
                            WHERE SUBSTRING(LEFT(ModLib+'XXXXXXXXXXXXX',13),10,1) = 'A'
                        ";
                        // The same ModLib rule as BuscarConfiguracoes: true when at least one unit
                        // has 'A' at the tenth padded position.
                        pp.moduloLiberado = Convert.ToInt32(cmd.ExecuteScalar()) > 0;

                        // Only the interest lookup list is filled here; listaAtividade is not
                        // loaded.
                        cmd.CommandText = @"
                            SELECT CodInterno, Descreve 
                            FROM DadosEntidades 
                            WHERE 
                                CodEntidade=68 
                                AND (Unidade IN(SELECT CodUnidade FROM Unidades) OR Unidade IS NULL) 
                            ORDER BY Descreve
                        ";
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var interesse = new Entidade();
                                interesse.codInterno = Convert.ToInt32(dr["CodInterno"]);
                                interesse.descreve = dr["Descreve"].ToString();
                                pp.listaInteresse.Add(interesse);
                            }
                        }
                    }
                }
                return pp;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Saves this instance. The UPDATE has no WHERE clause, so it writes every configuration
        /// row. All unit rows are then deleted and rebuilt from areaInteresse. If any statement
        /// throws, Commit is never reached, and closing the connection at the end of the using
        /// block rolls the pending transaction back. An empty areaInteresse leaves no unit rows, so
        /// the next load reports ativo false even when true was saved.
        /// </summary>
        public bool GravarConfiguracoes()
        {
            try
            {
                using (SqlConnection strConn = new SqlConnection(Funcoes.ConnString(false)))
                {
                    strConn.Open();
                    SqlTransaction transaction = strConn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

                    using (SqlCommand cmd = new SqlCommand("UPDATE ConfiguracoesPortalProspect SET ConPorPro_Descricao = @descricao, ConPorPro_Ativo = @ativo", strConn, transaction))
                    {
                        cmd.Parameters.AddWithValue("@descricao", descricao);
                        cmd.Parameters.AddWithValue("@ativo", ativo);
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DELETE FROM ConfiguracoesPortalProspectUnidade";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "INSERT INTO ConfiguracoesPortalProspectUnidade (ConPorProUni_Descricao, ConPorProUni_Unidade, ConPorProUni_CodInteresse, ConPorProUni_Email) VALUES (@descricao, @unidade, @interesse, @email)";
                        // One command is reused for every insert. Clearing the parameters on each
                        // pass removes the UPDATE's parameters and the previous row's values,
                        // since adding the same names twice would fail.
                        areaInteresse.ForEach(c =>
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@descricao", c.descricao);
                            cmd.Parameters.AddWithValue("@unidade", c.unidade);
                            cmd.Parameters.AddWithValue("@interesse", c.interesse.codInterno);
                            cmd.Parameters.AddWithValue("@email", c.email);
                            cmd.ExecuteNonQuery();
                        });
                    }
                    transaction.Commit();
                    transaction.Dispose();
                }
                // Either returns true or throws; false is never returned.
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Empty or null input returns false without querying. Otherwise only active rows (Inativo
        /// NULL or 0) are matched, against the input as typed and against the input with '.', '-'
        /// and '/' removed. For example, "123.456.789-09" matches a stored "123.456.789-09" or
        /// "12345678909". Only the input is stripped, so an input of "12345678909" does not match a
        /// stored "123.456.789-09".
        /// </summary>
        public static bool ExisteProspectCliente(string cpf)
        {
            if (!String.IsNullOrEmpty(cpf))
            {
                // Doubling single quotes keeps the value inside the quoted literals of the filter
                // strings built below.
                cpf = cpf.Replace("'", "''");
                var countProspect = Convert.ToInt32(Funcoes.DCount("0", "Prospects", string.Format("ISNULL(Inativo, 0) = 0 AND (CPF = '{0}' OR CPF = '{1}')", cpf, cpf.Replace(".", "").Replace("-", "").Replace("/", ""))));
                var countCliente = Convert.ToInt32(Funcoes.DCount("0", "Clientes", string.Format("ISNULL(Inativo, 0) = 0 AND (CGCCPF = '{0}' OR CGCCPF = '{1}')", cpf, cpf.Replace(".", "").Replace("-", "").Replace("/", ""))));
                // Either lookup returning a count above zero is enough for true.
                if (countProspect > 0 || countCliente > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the "new prospect" notice and returns what Email.EnviarEmailPortal returns. Any
        /// exception yields false without being logged.
        /// </summary>
        public static bool EnviarEmailNovoProspect(Prospect prospect, string email)
        {
            try
            {
                // Name, phone and seller name are HTML-encoded before going into the HTML body.
                // When codVendedor is 0, the body carries a fixed notice in place of the seller
                // line.
                string corpo = string.Format(@"
                        Um novo prospect se cadastrou através do Portal do Cliente.
                        <br> Nome: {0}
                        <br> Telefone: {1}
                        <br> {2}
                    ", HttpUtility.HtmlEncode(prospect.nome), HttpUtility.HtmlEncode(prospect.fone), prospect.codVendedor != 0 ? string.Format("Repassado para {0}", HttpUtility.HtmlEncode(prospect.nomeVendedor)) : "Não houve o repasse para um vendedor, altere o cadastro do prospect no Service!");

                return Email.EnviarEmailPortal(prospect.codUnidade, email, "Novo Prospect cadastrado", corpo, "", AlteraTipoEmailPortal.DEFAULT);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs validation, save and seller hand-off in that order, with no duplicate check and no
        /// email. Exceptions propagate unlogged. Returns the same instance it was given.
        /// </summary>
        public static Prospect GravarProspect(Prospect prospect, string origemSistema)
        {
            Prospect.ValidDistribuicao(prospect);
            Prospect.GravarProspect(prospect, origemSistema, false, null);
            Prospect.AtualizaVendedorRepasse(prospect);

            return prospect;
        }

        /// <summary>
        /// Combines the duplicate check, the three Prospect steps and the email in one call, so a
        /// duplicate CPF/CNPJ stops the flow before anything is saved.
        /// </summary>
        public static Prospect gravarProspect(Prospect prospect, string email, string origemSistema)
        {
            try
            {                
                if (!String.IsNullOrEmpty(prospect.cpf))
                {
                    string cpf = prospect.cpf.Replace("'", "''");
                    // Uses the same matching rules as ExisteProspectCliente: active rows only,
                    // compared with both the typed and the stripped form.
                    var countProspect = Convert.ToInt32(Funcoes.DCount("0", "Prospects", string.Format("ISNULL(Inativo, 0) = 0 AND (CPF = '{0}' OR CPF = '{1}')", cpf, cpf.Replace(".", "").Replace("-", "").Replace("/", ""))));
                    var countCliente = Convert.ToInt32(Funcoes.DCount("0", "Clientes", string.Format("ISNULL(Inativo, 0) = 0 AND (CGCCPF = '{0}' OR CGCCPF = '{1}')", cpf, cpf.Replace(".", "").Replace("-", "").Replace("/", ""))));
                    if (countProspect > 0 || countCliente > 0)
                    {
                        // Caught by the outer catch, logged, and rethrown with the same message,
                        // so the caller receives this text.
                        throw new Exception("Já existe um cliente cadastrado com esse CPF/CNPJ, entre em contato com a empresa!");
                    }
                }
                Prospect.ValidDistribuicao(prospect);
                Prospect.GravarProspect(prospect, origemSistema, false, null);
                Prospect.AtualizaVendedorRepasse(prospect);

                // Built after the save steps, so it uses codVendedor and nomeVendedor as they
                // stand once those calls return.
                string corpo = string.Format(@"Um novo prospect se cadastrou através do Portal do Cliente.
                                    <br> Nome: {0}
                                    <br> Telefone: {1}
                                    <br> {2}", HttpUtility.HtmlEncode(prospect.nome), HttpUtility.HtmlEncode(prospect.fone), prospect.codVendedor != 0 ? string.Format("Repassado para {0}", HttpUtility.HtmlEncode(prospect.nomeVendedor)) : "Não houve o repasse para um vendedor, altere o cadastro do prospect no Service!");

                // The send result is ignored. An exception from sending still reaches the catch
                // and reports failure, although the prospect has already been saved by then.
                Email.EnviarEmailPortal(prospect.codUnidade, email, "Novo Prospect cadastrado", corpo, "", AlteraTipoEmailPortal.DEFAULT);
                return prospect;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(MethodBase.GetCurrentMethod().Name, ex.Message, MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }            
        }
    }


}
