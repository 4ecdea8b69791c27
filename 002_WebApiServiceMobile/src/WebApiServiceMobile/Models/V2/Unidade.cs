/*
 * Loads business-unit (Unidade) settings and related per-unit configuration from SQL Server
 * through ADO.NET. Each database lookup opens its own connection from Funcoes.ConnString(), runs
 * one query and turns the rows into the structs declared here. The four lookups that return a full
 * unit hand their first row to MapToModel, which needs every aliased column those queries select.
 * Many per-unit settings live in DadosEntidades rows keyed by CodEntidade and Unidade and are read
 * from their Codigo or Descreve column. BuscarUnidadeProspectOS chains lookups: it first resolves
 * a unit code, then calls BuscarUnidade. Failures are either logged through LogHandler and
 * rethrown, or rethrown as a new Exception that carries the original message and source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.V2.HorusModels;
using static MyApp.AppDefaults;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// Static container with no fields, so calls share no state other than the database. The nested
    /// structs carry the results, and the callers own them.
    /// </summary>
    public static class Unidade
    {
        /// <summary>
        /// Lightweight unit row. BuscarUnidades produces it, and the UnidadeV2 overload of
        /// ValidarUnidadesComSegmento and ValidarUnidades pass it through.
        /// </summary>
        public struct UnidadeV2
        {
            /// <summary>
            /// Filled through Convert.ToInt32, so a value outside the int range throws while
            /// reading, even though the field is a long.
            /// </summary>
            public long codigo;
            public string nome;
            /// <summary>
            /// BuscarUnidades wraps both address columns in ISNULL, so this field and the next hold
            /// an empty string rather than null when the column is NULL.
            /// </summary>
            public string enderecoExterno;
            public string enderecoInterno;
        }

        /// <summary>
        /// Members are cast to int and passed to Funcoes.ValidaSegmento by
        /// ValidarUnidadesComSegmento. The numbers are what reach the database check, so they must
        /// stay unchanged if a member is renamed.
        /// </summary>
        public enum SegmentoUnidade
        {
            CONTROLE_FROTA = 15,
            PORTAL_CLIENTE = 19,
            PROSPECT_MOBILE = 23,
            OS_MOBILE = 24,
            OS_SUPERVISOR = 25,
            HORUS = 27
        }

        /// <summary>
        /// Full unit settings. MapToModel fills every field, while BuscarCodigosUnidades fills only
        /// the code, the name, S3Ativo, both addresses and UsaDescAlternativaOrcamento. The lookups
        /// return a struct with CodUnidade 0 when the unit is not found.
        /// </summary>
        public struct UnidadeModel
        {
            #region Properties
            public int CodUnidade;
            public string Nome;
            /// <summary>
            /// Read with Convert.ToBoolean from the S3Ativo column of Unidades.
            /// </summary>
            public bool S3Ativo;
            public string EnderecoInternoIntegra;
            public string EnderecoExternoIntegra;
            /// <summary>
            /// True when the first DadosEntidades Codigo with CodEntidade 215 for the unit is
            /// non-zero.
            /// </summary>
            public bool UtilizaOrcamentoPersonalizado;
            /// <summary>
            /// True when the first CodEntidade 149 Codigo for the unit is non-zero.
            /// </summary>
            public bool OcultarRodapeOrcamento;
            /// <summary>
            /// True when the OSsOcultarProdEstZero column of Unidades is non-zero. The queries map
            /// NULL to 0, giving false.
            /// </summary>
            public bool OcultarProdutosEstoqueZerado;
            /// <summary>
            /// True when the OcultaDadosZeradosOrçamento column is non-zero. The queries expose it
            /// under the alias OcultaProdutosPrecoZerados.
            /// </summary>
            public bool OcultarProdutosPrecoZerado;
            /// <summary>
            /// Taken from the OrcDll column. The queries map NULL to '0', which gives false.
            /// </summary>
            public bool UtilizaDLLOrcamento;
            /// <summary>
            /// True when the first CodEntidade 174 Codigo for the unit is non-zero.
            /// </summary>
            public bool ExibeDescontoOrcamento;
            /// <summary>
            /// Read with Convert.ToBoolean from UsaDescAlterOrc, not with the non-zero test used by
            /// the other flags.
            /// </summary>
            public bool UsaDescAlternativaOrcamento;
            #endregion
        }

        /// <summary>
        /// S3 settings of one unit, taken from the UrlAmbienteS3, ChaveAcessoS3 and ChaveSecretS3
        /// columns of Unidades.
        /// </summary>
        public struct DadosArmazenamentoS3
        {
            public string UrlAmbiente;
            public string ChaveAcesso;
            public string ChaveSecret;
        }

        /// <summary>
        /// Lists units as UnidadeV2 rows. A blank user name, or ADMIN in any letter case, gets
        /// every unit. Any other value is matched against Senhas.EmailCadastro, and only units
        /// linked to that login through SenhasUnidades are returned.
        /// </summary>
        public static List<UnidadeV2> BuscarUnidades(string usuario)
        {
            try
            {
                List<UnidadeV2> unidades = new List<UnidadeV2>();
                // The using block closes the connection even when reading throws. The catch below
                // therefore runs after the connection is already disposed.
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    // The base text ends right after FROM Unidades, because the user filter below
                    // is appended directly to it as joins plus a WHERE clause.
                    string query = @"
                        SELECT
                            Unidades.CodUnidade as CodigoUnidade,
                            ISNULL(Unidades.EndereçoExternoIntegra, '') EndereçoExternoIntegra,
                            ISNULL(Unidades.EndereçoInternoIntegra, '') EndereçoInternoIntegra,
                            ISNULL(Unidades.Unidade,'') as NomeUnidade
                        FROM Unidades
                        ";

                    // The command copies the base text when it is created. Later concatenation
                    // onto the query string does not reach it, which is why CommandText is set
                    // again when the filter is added.
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        // ToUpper makes the ADMIN check case-insensitive: 'admin' and 'Admin' both
                        // skip the filter and return all units.
                        if (!string.IsNullOrWhiteSpace(usuario) && !usuario.ToUpper().Equals("ADMIN"))
                        {
                            // There is no DISTINCT here. A unit linked twice to the same login, or
                            // linked to several Senhas rows with that email, comes back once per
                            // matching join row.
                            query += @"
                                INNER JOIN SenhasUnidades su ON su.Unidade = Unidades.CodUnidade
                                INNER JOIN Senhas s ON s.Usuário = su.Usuário
                            WHERE s.EmailCadastro = @Usuario";

                            cmd.CommandText = query;
                            // Bound as a parameter, so the email text is never spliced into the
                            // SQL.
                            cmd.Parameters.AddWithValue("@Usuario", usuario);
                        }

                        // Every row is read and mapped in order. With no matching rows, the method
                        // returns an empty list, not null.
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                UnidadeV2 unidade = new UnidadeV2();
                                // Funcoes.Nz is given "0" as its fallback before Convert.ToInt32,
                                // so the code is converted from that result.
                                unidade.codigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dr, "CodigoUnidade"), "0"));
                                unidade.nome = Funcoes.DbNull(dr, "NomeUnidade").ToString();
                                unidade.enderecoExterno = Funcoes.DbNull(dr, "EndereçoExternoIntegra").ToString();
                                unidade.enderecoInterno = Funcoes.DbNull(dr, "EndereçoInternoIntegra").ToString();

                                unidades.Add(unidade);
                            }
                        }
                    }
                }

                return unidades;
            }
            catch (Exception ex)
            {
                // Logs with the method and class names obtained by reflection, then rethrows the
                // same exception object to the caller.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the full settings of one unit. A code of 0 or less returns default without
        /// touching the database. An unknown code also yields a struct with CodUnidade 0, so
        /// callers can treat 0 as "not found".
        /// </summary>
        public static UnidadeModel BuscarUnidade(long codUnidade)
        {
            try
            {
                if (codUnidade <= 0) return default;
                // Stays the default struct unless the reader returns a row.
                UnidadeModel values = new UnidadeModel();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Each of the three subqueries takes the first DadosEntidades Codigo for
                        // entity 215, 149 or 174 of this unit, and MapToModel turns a non-zero
                        // value into true. The column aliases must match the names MapToModel
                        // reads.
                        cmd.CommandText = @"
                            SELECT u.CodUnidade,
                                   u.Unidade,
                                   u.S3Ativo,
                                   u.EndereçoInternoIntegra,
                                   u.EndereçoExternoIntegra,
                                   ISNULL(u.OrcDll,'0') OrcDll,
                                   ISNULL(u.OSsOcultarProdEstZero, 0) OSsOcultarProdEstZero,
                                   ISNULL(u.OcultaDadosZeradosOrçamento, 0) OcultaProdutosPRecoZerados,
                                   ISNULL(u.OcultaDadosZeradosOrçamento, 0) OcultaProdutosPRecoZerados,
                                   u.UsaDescAlterOrc,
                                (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 215 AND de.Unidade = @CodUnidade) UtilizaOrcamentoPersonalizado,
                                (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 149 AND de.Unidade = @CodUnidade) OcultarRodapeOrcamento,
                                (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 174 AND de.Unidade = @CodUnidade) ExibeDescontoOrcamento
                            FROM Unidades u
                            WHERE CodUnidade = @CodUnidade";

                        // This one parameter serves both the outer WHERE and all three subqueries.
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        // The command was created without a connection, so it is attached here
                        // before ExecuteReader.
                        cmd.Connection = connection;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first row is mapped. If no row is returned, the default
                            // struct from above is kept.
                            if (dr.Read())
                            {
                                values = MapToModel(dr);
                            }
                        }
                    }
                }
                return values;
            }
            catch (Exception e)
            {
                // Rethrown as a new Exception whose message is the original message, a dash and
                // the source name. The original exception is not attached as an inner exception.
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Busca por unidades
        /// </summary>
        /// <param name="codEmpresa">Código da empresa que deseja buscar a unidade</param>
        /// <returns></returns>
        public static UnidadeModel BuscarUnidadePorEmpresa(int codEmpresa)
        {
            // Finds the unit a company belongs to by joining Empresas.Unidade to Unidades, then
            // maps it the same way as BuscarUnidade. An unknown company, or one whose unit is
            // missing from Unidades, returns a struct with CodUnidade 0.
            try
            {
                var unidade = new UnidadeModel();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    // The derived table u re-selects only the Unidades columns the outer list
                    // uses, so a new column for MapToModel must be added in both places. The
                    // subqueries use e.Unidade, which the join makes equal to u.CodUnidade.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT 
                            u.Unidade,
                            u.CodUnidade,
                            u.S3Ativo,
                            u.EndereçoInternoIntegra,
                            u.EndereçoExternoIntegra,
                            u.UsaDescAlterOrc,
                            ISNULL(u.OrcDll,'0') OrcDll, ISNULL(u.OSsOcultarProdEstZero, 0) OSsOcultarProdEstZero, ISNULL(u.OcultaDadosZeradosOrçamento, 0) OcultaProdutosPRecoZerados,
                            (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 215 AND de.Unidade = e.Unidade) UtilizaOrcamentoPersonalizado,
                            (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 149 AND de.Unidade = e.Unidade) OcultarRodapeOrcamento,
                            (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 174 AND de.Unidade = e.Unidade) ExibeDescontoOrcamento
                        FROM Empresas e
                        INNER JOIN (Select uu.CodUnidade, uu.Unidade, uu.OrcDll, uu.S3Ativo, uu.EndereçoInternoIntegra, uu.EndereçoExternoIntegra, uu.OSsOcultarProdEstZero, uu.OcultaDadosZeradosOrçamento, uu.UsaDescAlterOrc From Unidades uu) u On u.CodUnidade = e.Unidade 
                        WHERE e.CodEmpresa= @CodEmpresa", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodEmpresa", codEmpresa);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                unidade = MapToModel(dr);
                            }
                        }
                    }
                }

                return unidade;
            }
            catch (Exception e)
            {
                // In this method and the ones below, the new message puts the source first, then "
                // - ", then the original message.
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca a unidade pelo código do cliente
        /// </summary>
        /// <param name="codCliente">Código do cliente no qual deseja buscar a unidade</param>
        /// <returns></returns>
        public static UnidadeModel BuscarUnidadePorCliente(int codCliente)
        {
            // Same flow as BuscarUnidadePorEmpresa, but it starts from the Unidade column of the
            // given client. A missing client returns a struct with CodUnidade 0.
            try
            {
                var unidade = new UnidadeModel();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    // Here the subqueries key on u.CodUnidade instead of c.Unidade; the join makes
                    // the two equal.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT 
                            u.Unidade,
                            u.CodUnidade,
                            u.S3Ativo,
                            u.EndereçoInternoIntegra,
                            u.EndereçoExternoIntegra,
                            u.UsaDescAlterOrc,
                            ISNULL(u.OrcDll,'0') OrcDll, ISNULL(u.OSsOcultarProdEstZero, 0) OSsOcultarProdEstZero, ISNULL(u.OcultaDadosZeradosOrçamento, 0) OcultaProdutosPRecoZerados,
                            (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 215 AND de.Unidade = u.CodUnidade) UtilizaOrcamentoPersonalizado,
                            (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 149 AND de.Unidade = u.CodUnidade) OcultarRodapeOrcamento,
                            (SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 174 AND de.Unidade = u.CodUnidade) ExibeDescontoOrcamento
                        FROM Clientes c
                        INNER JOIN (Select uu.CodUnidade, uu.Unidade, uu.OrcDll, uu.S3Ativo, uu.EndereçoInternoIntegra, uu.EndereçoExternoIntegra, uu.OSsOcultarProdEstZero, uu.UsaDescAlterOrc, uu.OcultaDadosZeradosOrçamento From Unidades uu) u On u.CodUnidade = c.Unidade 
                        WHERE c.CodCliente= @CodCliente", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodCliente", codCliente);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                unidade = MapToModel(dr);
                            }
                        }
                    }
                }

                return unidade;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca a unidade pelo código do aceite digital
        /// </summary>
        /// <param name="codAceite">Código do aceite digital no qual deseja buscar a unidade</param>
        /// <returns></returns>
        public static UnidadeModel BuscarUnidadePorAceiteDigital(int codAceite)
        {
            // Resolves the unit in two hops: AceiteDigital.Cli_Codigo to the client, then the
            // client's Unidade to Unidades. Unlike the three lookups above, each DadosEntidades
            // subquery here is wrapped in ISNULL(..., 0), so a unit without those rows maps to
            // false flags.
            try
            {
                var unidade = new UnidadeModel();

                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    // The derived table c keeps only Unidade and CodCliente from Clientes. An
                    // acceptance whose client or unit does not exist drops out of the inner joins,
                    // and the method returns the default struct.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT 
                            u.Unidade,
                            u.CodUnidade,
                            u.S3Ativo,
                            u.EndereçoInternoIntegra,
                            u.EndereçoExternoIntegra,
                            u.UsaDescAlterOrc,
                            ISNULL(u.OrcDll,'0') OrcDll, ISNULL(u.OSsOcultarProdEstZero, 0) OSsOcultarProdEstZero, ISNULL(u.OcultaDadosZeradosOrçamento, 0) OcultaProdutosPrecoZerados,
                            ISNULL((SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 215 AND de.Unidade = c.Unidade), 0) UtilizaOrcamentoPersonalizado,
                            ISNULL((SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 149 AND de.Unidade = c.Unidade), 0) OcultarRodapeOrcamento,
                            ISNULL((SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 174 AND de.Unidade = c.Unidade), 0) ExibeDescontoOrcamento
                        FROM AceiteDigital a
                        INNER JOIN (Select cc.Unidade, cc.CodCliente From Clientes cc) c On a.Cli_Codigo = c.CodCliente 
                        INNER JOIN (Select uu.Unidade, uu.CodUnidade, uu.OrcDll, uu.S3Ativo, uu.EndereçoInternoIntegra, uu.EndereçoExternoIntegra, uu.OSsOcultarProdEstZero, uu.UsaDescAlterOrc, uu.OcultaDadosZeradosOrçamento From Unidades uu) u On u.CodUnidade = c.Unidade 
                        WHERE a.Ace_Codigo= @CodAceite", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodAceite", codAceite);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                unidade = MapToModel(dr);
                            }
                        }
                    }
                }

                return unidade;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca por unidade a partir do código da OS (Prospect)
        /// </summary>
        /// <param name="codProspect">Código da OS (prospect localDB) no qual deseja buscar a unidade</param>
        /// <returns></returns>
        public static UnidadeModel BuscarUnidadeProspectOS(string codProspect)
        {
            // Finds the unit for a prospect, OS or budget code and returns its full settings
            // through BuscarUnidade. The incoming code is logged first, so it is on record even
            // when the parsing below throws.
            LogHandler.WriteAlertLog($"Buscando a unidade do prospect: {codProspect}", nameof(BuscarUnidadeProspectOS));
            try
            {
                int codUnidade;

                // The check for "OS" runs before the check for "ORC", so a code containing both
                // takes this branch. For these two kinds, the last eight characters are parsed
                // with Convert.ToInt64; for example, 'OS00001234' gives Planílha 1234. A code
                // shorter than eight characters makes Substring throw, and a non-numeric suffix
                // throws FormatException before any lookup.
                if (codProspect.Contains("OS"))
                {
                    // Passes "Empresa", "OSs" and the Planílha condition to Funcoes.Pesquisa and
                    // converts the result to a company code. BuscarUnidadePorEmpresa then supplies
                    // CodUnidade, which costs one query before BuscarUnidade runs another.
                    codUnidade = BuscarUnidadePorEmpresa(Convert.ToInt32(Funcoes.Pesquisa("Empresa", "OSs", $"Planílha = {Convert.ToInt64(codProspect.Substring(codProspect.Length - 8))}"))).CodUnidade;
                }
                else if (codProspect.Contains("ORC"))
                {
                    // Same path as the OS branch, but the Planílha condition is sent with the
                    // Orçamentos table.
                    codUnidade = BuscarUnidadePorEmpresa(Convert.ToInt32(Funcoes.Pesquisa("Empresa", "Orçamentos", $"Planílha = {Convert.ToInt64(codProspect.Substring(codProspect.Length - 8))}"))).CodUnidade;
                }
                else
                {
                    // Any other code must parse whole as a long, used as CodProspect. The Unidade
                    // value comes straight from Prospects without going through a company.
                    codUnidade = Convert.ToInt32(Funcoes.Pesquisa("Unidade", "Prospects", $"CodProspect = {Convert.ToInt64(codProspect)}"));
                }

                // When BuscarUnidadePorEmpresa finds no company, codUnidade is 0. BuscarUnidade
                // then returns the default struct without a query.
                return BuscarUnidade(codUnidade);
            }
            catch (Exception ex)
            {
                // Unlike the other wrappers in this class, this one keeps the original exception
                // as the inner exception.
                LogHandler.WriteErrorLog(nameof(BuscarUnidadeProspectOS), $"Erro: {ex.Message}", System.Reflection.MethodBase.GetCurrentMethod()?.Name);
                throw new Exception(ex.Source + " - " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Busca os dados de acesso do S3 para a unidade informada
        /// </summary>
        /// <param name="codUnidade">Código da unidade na qual deseja buscar os dados </param>
        /// <returns></returns>
        public static DadosArmazenamentoS3 BuscarDadosArmazenamentoS3(int codUnidade)
        {

            // Reads the S3 URL and key pair for one unit. An unknown unit leaves all three struct
            // fields null, because nothing is assigned when Read returns false.
            try
            {
                DadosArmazenamentoS3 dados = new DadosArmazenamentoS3();
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = connection;
                        cmd.CommandText = @"
                            SELECT UrlAmbienteS3, ChaveAcessoS3, ChaveSecretS3 
                            FROM Unidades 
                            WHERE CodUnidade = @CodUnidade";

                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);

                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                // Convert.ToString turns whatever Funcoes.DbNull returns into a
                                // string; a null object becomes an empty string.
                                dados.UrlAmbiente = Convert.ToString(Funcoes.DbNull(dr, "UrlAmbienteS3"));
                                dados.ChaveAcesso = Convert.ToString(Funcoes.DbNull(dr, "ChaveAcessoS3"));
                                dados.ChaveSecret = Convert.ToString(Funcoes.DbNull(dr, "ChaveSecretS3"));
                            }
                        }
                    }
                }

                return dados;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "-" + e.Source);
            }
        }

        /// <summary>
        /// Busca todas as Unidades do banco
        /// </summary>
        /// <returns></returns>
        public static List<UnidadeModel> BuscarCodigosUnidades()
        {
            // Lists every unit with no filter and no ORDER BY, so the row order is whatever SQL
            // Server returns.
            try
            {
                var unidades = new List<UnidadeModel>();
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    // The query selects the whole MapToModel column set, but the loop below reads
                    // only six columns. UtilizaOrcamentoPersonalizado and the other budget flags
                    // stay false in every returned model.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT u.CodUnidade, u.Unidade, u.S3Ativo, u.EndereçoInternoIntegra, u.EndereçoExternoIntegra, u.UsaDescAlterOrc,
                            ISNULL(u.OrcDll,'0') OrcDll, ISNULL(u.OSsOcultarProdEstZero, 0) OSsOcultarProdEstZero, ISNULL(u.OcultaDadosZeradosOrçamento, 0) OcultaProdutosPrecoZerados,
                            ISNULL((SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 215 AND de.Unidade = u.CodUnidade), 0) UtilizaOrcamentoPersonalizado,
                            ISNULL((SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 149 AND de.Unidade = u.CodUnidade), 0) OcultarRodapeOrcamento,
                            ISNULL((SELECT TOP 1 de.Codigo From DadosEntidades de WHERE de.CodEntidade = 174 AND de.Unidade = u.CodUnidade), 0) ExibeDescontoOrcamento
                        FROM Unidades u", connection))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Only the columns selected here: MapToModel needs every column of the unit.
                                unidades.Add(new UnidadeModel()
                                {
                                    CodUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade")),
                                    Nome = Convert.ToString(Funcoes.DbNull(dr, "Unidade")),
                                    S3Ativo = Convert.ToBoolean(Funcoes.DbNull(dr, "S3Ativo")),
                                    EnderecoInternoIntegra = Convert.ToString(Funcoes.DbNull(dr, "EndereçoInternoIntegra")),
                                    EnderecoExternoIntegra = Convert.ToString(Funcoes.DbNull(dr, "EndereçoExternoIntegra")),
                                    UsaDescAlternativaOrcamento = Convert.ToBoolean(Funcoes.DbNull(dr, "UsaDescAlterOrc"))
                                });
                            }
                        }
                    }
                }

                return unidades;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca o diretório dos contratos de acordo com a unidade informada
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns>Diretório</returns>
        public static string BuscarDiretorioContratos(int codUnidade)
        {
            // Returns the Descreve of the CodEntidade 76 row for the unit, exactly as stored, or
            // an empty string when there is none. If several rows match, only the first one read
            // is used.
            try
            {
                var diretorio = string.Empty;
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($"SELECT Descreve FROM DadosEntidades WHERE CodEntidade = 76 And Unidade = @CodUnidade", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                diretorio = Convert.ToString(Funcoes.DbNull(dr, "Descreve"));
                            }
                        }
                    }
                }

                return diretorio;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca o diretório de modelos dos orçamentos de acordo com a unidade informada
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns>Diretório</returns>
        public static string BuscarDiretorioModelosOrcamento(int codUnidade)
        {
            // Reads the same CodEntidade 215 Descreve as BuscarModeloOrcamento, but keeps only the
            // folder part, in forward-slash form.
            try
            {
                var diretorio = string.Empty;
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($"SELECT Descreve FROM DadosEntidades WHERE CodEntidade = 215 And Unidade = @CodUnidade", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                diretorio = Convert.ToString(Funcoes.DbNull(dr, "Descreve"));
                            }
                        }
                    }
                }

                // Cuts at the last backslash to drop the file name, so 'C:\Modelos\orc.docx'
                // becomes 'C:\Modelos'. A value with no backslash, or whose last backslash is at
                // index 0, is kept whole.
                var pasta = string.IsNullOrWhiteSpace(diretorio) ? string.Empty : diretorio.LastIndexOf(@"\") > 0 ? diretorio.Substring(0, diretorio.LastIndexOf(@"\")) : diretorio;
                // Backslashes become forward slashes and a trailing slash is appended, so the
                // example gives 'C:/Modelos/'. An empty setting returns just '/'.
                return $"{pasta.Replace(@"\", "/")}/";
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca o nome do padrão do arquivo a ser utilizado no envio por email
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns>Template do orçamento</returns>
        public static string BuscarModeloOrcamento(int codUnidade)
        {
            // Returns the CodEntidade 215 Descreve unchanged, path and file name included.
            // BuscarDiretorioModelosOrcamento derives its folder from this same value, so changing
            // the storage format affects both.
            try
            {
                var diretorio = string.Empty;
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($"SELECT Descreve FROM DadosEntidades WHERE CodEntidade = 215 And Unidade = @CodUnidade", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                diretorio = Convert.ToString(Funcoes.DbNull(dr, "Descreve"));
                            }
                        }
                    }
                }

                return diretorio;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca o diretório de gravação da foto de assinatura de OS
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns></returns>
        public static string BuscarDiretorioFotos(int codUnidade)
        {
            // Takes the Descreve of the first CodEntidade 172 row the server returns, using TOP 1
            // with no ORDER BY. Returns an empty string when no such row exists.
            try
            {
                var diretorio = string.Empty;
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($"SELECT Top 1 Descreve FROM DadosEntidades WHERE CodEntidade = 172", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                diretorio = Convert.ToString(Funcoes.DbNull(dr, "Descreve"));
                            }
                        }
                    }
                }

                return diretorio;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }


        /// <summary>
        /// Busca o código do cliente Consumidor de acordo com a unidade informada
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns></returns>
        public static int BuscarClientePadrao(int codUnidade)
        {
            // Finds the unit's consumer client: a Clientes row whose Consumidor is neither NULL
            // nor 0. Returns 0 when the unit has none; when several exist, the first row read is
            // used.
            try
            {
                int codCliente = 0;
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($"SELECT CodCliente FROM Clientes WHERE ISNULL(Consumidor, 0) <> 0 And Unidade = @CodUnidade", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                codCliente = Convert.ToInt32(Funcoes.DbNull(dr, "CodCliente"));
                            }
                        }
                    }
                }

                return codCliente;
            }
            catch (Exception e)
            {
                throw new Exception(e.Source + " - " + e.Message);
            }
        }

        /// <summary>
        /// Busca o diretório de arquivos do prospect de acordo com a unidade informada
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns></returns>
        public static string BuscarDiretorioArquivosProspect(int codUnidade)
        {
            // Reads the CodEntidade 87 Descreve for the unit and returns an empty string when
            // there is no row.
            try
            {
                var caminho = string.Empty;

                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();
                    using (SqlCommand cmd = new SqlCommand($@"SELECT Descreve FROM DadosEntidades WHERE CodEntidade = 87 And Unidade = @CodUnidade", conexao))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read() && dr.HasRows)
                            {
                                caminho = Convert.ToString(Funcoes.DbNull(dr, "Descreve"));
                            }
                        }
                    }
                }

                return caminho;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Verifica se existe telefones da unidade especificada
        /// </summary>
        /// <param name="codUnidade"> Código da unidade</param>
        /// <returns>Lista de telefones</returns>
        public static List<Portal.TelefoneUtil> BuscaTelefonesUteis(int codUnidade = 0)
        {
            // Lists useful phone numbers ordered by unit. With codUnidade 0 (the default) or any
            // negative value, every row of TelefonesUteisPortal is returned.
            try
            {
                var lista = new List<Portal.TelefoneUtil>();

                using (SqlConnection conexao = new SqlConnection(Funcoes.ConnString()))
                {
                    conexao.Open();
                    // For codUnidade 5, the query text gains WHERE Unidade = 5. For 0 or less, no
                    // WHERE clause is added.
                    using (SqlCommand cmd = new SqlCommand($@"
                        SELECT * 
                        FROM TelefonesUteisPortal 
                            {(codUnidade > 0 ? $"WHERE Unidade = {codUnidade}" : string.Empty)}
                        Order By Unidade", conexao))
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Portal.TelefoneUtil util = new Portal.TelefoneUtil();
                                util.descricao = Convert.ToString(Funcoes.DbNull(dr, "descricao"));
                                util.telefone = Convert.ToString(Funcoes.DbNull(dr, "telefone"));
                                // Pads the unit code to four digits, so 7 becomes '0007'. A code
                                // already four or more characters long is left as it is.
                                util.unidade = Convert.ToString(Funcoes.DbNull(dr, "unidade")).PadLeft(4, '0');

                                lista.Add(util);
                            }
                        }
                    }
                }

                return lista;
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the source and the original exception are not
                // included.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Busca o valor da multa pelo CodUnidade
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns>Valor da multa</returns>
        public static decimal BuscarMultaDuplicata(int codUnidade)
        {
            // Reads the fine setting from the Codigo of the CodEntidade 85 row for the unit. No
            // row returns 0, while a row with an empty or blank Codigo throws the message asking
            // the user to contact the finance team.
            try
            {
                var EntidadeMulta = 0m;

                using (SqlConnection connec = new SqlConnection(Funcoes.ConnString()))
                {
                    connec.Open();
                    using (SqlCommand cmd = new SqlCommand($@"
                    Select Codigo
                    From DadosEntidades
                    Where 
                        CodEntidade = 85
                        And Unidade = @CodUnidade
                ", connec))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                // Dots become commas before parsing, so '2.5' becomes '2,5', which
                                // Convert.ToDecimal reads as 2.5 under a current culture that uses
                                // a comma as the decimal separator. A NULL Codigo becomes an empty
                                // string here and takes the error branch.
                                var multaEntidade = Convert.ToString(dr["Codigo"]).Replace('.', ',');

                                if (string.IsNullOrWhiteSpace(multaEntidade))
                                {
                                    // Caught by the outer catch and rethrown with " - " and the
                                    // source appended, so callers see this text at the start of
                                    // the message.
                                    throw new Exception("Configuração de Multa da unidade não informada, contate o financeiro");
                                }

                                // A value that is not a number in the current culture throws
                                // FormatException, which is wrapped the same way.
                                EntidadeMulta = Convert.ToDecimal(multaEntidade);
                            }
                        }
                    }
                }

                return EntidadeMulta;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Busca o valor da mora pelo CodUnidade
        /// </summary>
        /// <param name="codUnidade">Código da unidade</param>
        /// <returns>valor da mora</returns>
        public static decimal BuscarMoraDuplicata(int codUnidade)
        {
            // Reads the daily interest setting from Descreve (not Codigo) of the CodEntidade 18
            // row whose Codigo is 'MoraDia'. It follows the same dot-to-comma parsing,
            // zero-when-missing and blank-value error rules as BuscarMultaDuplicata.
            try
            {
                var EntidadeMora = 0m;
                using (SqlConnection connec = new SqlConnection(Funcoes.ConnString()))
                {
                    connec.Open();
                    using (SqlCommand cmd = new SqlCommand($@"
                    Select Descreve
                    From DadosEntidades
                    Where 
                        CodEntidade = 18
                        And Codigo = 'MoraDia'
                        And Unidade = @CodUnidade
                ", connec))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                var moraEntidade = Convert.ToString(dr["Descreve"]).Replace('.', ',');
                                if (string.IsNullOrWhiteSpace(moraEntidade))
                                {
                                    throw new Exception("Configuração de Mora da unidade não informada, contate o financeiro");
                                }
                                EntidadeMora = Convert.ToDecimal(moraEntidade);
                            }
                        }
                    }
                }

                return EntidadeMora;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Busca a unidade no banco a partir de um endereço externo
        /// </summary>
        /// <param name="enderecoExterno">Endereço externo</param>
        /// <returns></returns>
        public static int BuscarUnidadePorEnderecoExterno(string enderecoExterno)
        {
            // Returns the first unit whose external or internal integration address contains the
            // given text, or 0 when no unit matches.
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($@"SELECT TOP 1 CodUnidade 
                                   FROM Unidades 
                                   WHERE EndereçoExternoIntegra LIKE '%' + @EnderecoExterno + '%'
                                      OR EndereçoInternoIntegra LIKE '%' + @EnderecoExterno + '%'", connection))
                    {
                        // LIKE with wildcards on both sides is a substring match, so 'host:80'
                        // also matches 'host:8080'. A null argument becomes an empty string,
                        // giving the pattern '%%', which matches any unit with a non-NULL address.
                        cmd.Parameters.AddWithValue("@EnderecoExterno", enderecoExterno ?? string.Empty);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                return Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade"));
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Busca o endereço externo da unidade a partir do código da unidade
        /// </summary>
        /// <param name="codigoUnidade">Código da unidade</param>
        /// <returns></returns>
        public static string BuscarEnderecoExterno(int codigoUnidade)
        {
            // Returns the unit's external integration address as stored, or an empty string when
            // the code is unknown.
            try
            {
                using (SqlConnection connection = new SqlConnection(Funcoes.ConnString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand($"Select EndereçoExternoIntegra From Unidades Where CodUnidade = @CodUnidade", connection))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codigoUnidade);
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                return Convert.ToString(Funcoes.DbNull(dr, "EndereçoExternoIntegra"));
                            }

                            return string.Empty;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + " - " + e.Source);
            }
        }

        /// <summary>
        /// Busca todas as atividades dos clientes da unidade informada
        /// </summary>
        /// <param name="unidades">Código da unidade</param>
        /// <returns></returns>
        public static List<AtividadesCliente> BuscarAtividades(List<int> unidades)
        {
            // Lists activity entries (CodEntidade 6) for the given units plus entries without a
            // unit, ordered by Descreve, with descriptions upper-cased.
            try
            {
                LogHandler.WriteAlertLog(nameof(BuscarAtividades), nameof(Unidade));
                // The 0 appended next goes into the caller's own list. The caller sees it
                // afterwards, and each call on the same list adds another 0.
                var atividades = new List<AtividadesCliente>();
                // Para considerar possíveis cadastros sem unidade, vou adicionar o '0' na lista de pesquisa
                unidades.Add(0);

                using (var conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        // Unit codes are joined into the IN list, so [3, 8] plus the added 0 gives
                        // IN (3,8,0). ISNULL maps a NULL Unidade to 0, so rows with no unit match
                        // as well.
                        cmd.CommandText = $@"
                            SELECT CodInterno, Descreve 
                            FROM DadosEntidades 
                            WHERE
                                CodEntidade = 6 
                                AND ISNULL(Unidade,0) IN ({string.Join(",", unidades)}) 
                            Order By Descreve
                            ";
                        cmd.Connection = conn;

                        using (DataTable dt = new DataTable())
                        {
                            // All rows are loaded into the DataTable before any mapping happens.
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow row in dt.Rows)
                            {
                                // DefaultInt and DefaultString are given 0 and an empty string as
                                // fallbacks.
                                atividades.Add(new AtividadesCliente
                                {
                                    codAtividade = DefaultInt(row["CodInterno"], 0),
                                    descricao = DefaultString(row["Descreve"], "").ToUpper()
                                });
                            }
                        }
                    }
                }

                return atividades;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(nameof(BuscarAtividades), ex.Message, nameof(Unidade));
                throw ex;
            }
        }

        /// <summary>
        /// Busca todos os defeitos possíveis da unidade informada
        /// </summary>
        /// <param name="unidades">Código da unidade</param>
        /// <returns></returns>
        public static List<DefeitoOS> BuscarDefeitosOS(List<int> unidades)
        {
            // Lists distinct defect entries (Entidade 'D') from EntidadesSigma for the given
            // units, ordered by CodSigma. Rows whose Ativo is 0 are skipped; a NULL Ativo counts
            // as active.
            try
            {
                LogHandler.WriteAlertLog(nameof(BuscarDefeitosOS), nameof(Unidade));
                var defeitos = new List<DefeitoOS>();

                using (var conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        // Unlike BuscarAtividades, no 0 is added, so rows without a unit appear
                        // only if the caller includes 0. The list must hold at least one code,
                        // because an empty list leaves IN () in the SQL.
                        cmd.CommandText = $@"
                            SELECT Distinct 
                                CodSigma, DescricaoSigma 
                            FROM EntidadesSigma 
                            WHERE 
                                Entidade = 'D' 
                            AND ISNULL(Unidade,0) IN ({string.Join(",", unidades)}) 
                            AND ISNULL(Ativo, 1) = 1
                            ORDER BY CodSigma";
                        cmd.Connection = conn;

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow row in dt.Rows)
                            {
                                defeitos.Add(new DefeitoOS
                                {
                                    codSigma = DefaultInt(row["CodSigma"], 0),
                                    descricao = DefaultString(row["DescricaoSigma"], string.Empty).ToUpper()
                                });
                            }
                        }
                    }
                }

                return defeitos;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(nameof(BuscarDefeitosOS), ex.Message, nameof(Unidade));
                throw ex;
            }
        }

        /// <summary>
        /// Busca todas as modalidades cadastradas na tabela DadosEntidades
        /// </summary>
        /// <returns>Lista de todas as modalidades</returns>
        public static List<ModalidadeOs> BuscarModalidadesOS()
        {
            // Lists the CodEntidade 52 entries for all units, with Codigo and Descreve
            // right-trimmed and the list ordered by Descreve.
            try
            {
                LogHandler.WriteAlertLog(nameof(BuscarModalidadesOS), nameof(Unidade));
                var modalidades = new List<ModalidadeOs>();

                using (var conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand())
                    {
                        cmd.CommandText = $@"SELECT RTRIM(Codigo) AS Codigo, RTRIM(Descreve) AS Descreve FROM DadosEntidades WHERE (CodEntidade = 52) ORDER BY RTRIM(Descreve)";
                        cmd.Connection = conn;
                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow row in dt.Rows)
                            {
                                // Descreve holds a four-character code followed by a label. For
                                // '0012 Revisão', the first four characters '0012' go to
                                // DefaultInt with fallback 0, descricao becomes 'REVISÃO', and
                                // Codigo becomes tipo. A Descreve shorter than four characters
                                // makes Substring throw, which aborts the whole list.
                                modalidades.Add(new ModalidadeOs
                                {
                                    codigo = DefaultInt(DefaultString(row["Descreve"], string.Empty).Substring(0, 4), 0),
                                    descricao = DefaultString(row["Descreve"], string.Empty).Substring(4).Trim().ToUpper(),
                                    tipo = DefaultString(row["Codigo"], string.Empty)
                                });
                            }
                        }
                    }
                }

                return modalidades;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(nameof(BuscarModalidadesOS), ex.Message, nameof(Unidade));
                throw ex;
            }
        }

        /// <summary>
        /// Busca todas as empresas que não foram restritas para o usuário e que pertensam as unidades informadas 
        /// pelo parametro
        /// </summary>
        /// <param name="usuario">O usuario de login da rota</param>
        /// <param name="unidades">Lista de codigos das unidades</param>
        /// <returns>Retorna uma lista de empresas transformadas em modelos</returns>
        public static List<EmpresaV2> BuscarEmpresasLiberadas(string usuario, List<int> unidades)
        {
            // Lists the companies of the given units, minus those listed in EmpresasRestritas for
            // this user, ordered by CodEmpresa.
            try
            {
                // The log entry carries the unit codes, for example BuscarEmpresasLiberadas(3,8).
                LogHandler.WriteAlertLog($"{nameof(BuscarEmpresasLiberadas)}({string.Join(",", unidades)})", nameof(Unidade));
                var empresas = new List<EmpresaV2>();

                using (var conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    // Município and Uf are aliased to Cidade and Estado, and the mapping below
                    // reads them by those aliases. The unit list is joined into the SQL text, so
                    // it must not be empty.
                    using (var cmd = new SqlCommand($@"
                        SELECT 
                            CodEmpresa, Fantasia, RazãoSocial, Unidade, 
                            Endereço, Bairro, Município Cidade, Uf Estado, Cep
                        FROM Empresas
                        WHERE 
                            Unidade In ({string.Join(",", unidades)})
                            And CodEmpresa NOT IN (SELECT er.Empresa FROM EmpresasRestritas er WHERE er.Usuário = @Usuário)
                        ORDER BY CodEmpresa ASC", conn))
                    {
                        // The user is bound as a parameter. A user with no EmpresasRestritas rows
                        // keeps every company of the listed units.
                        cmd.Parameters.AddWithValue("Usuário", usuario);

                        using (DataTable dt = new DataTable())
                        {
                            dt.Load(cmd.ExecuteReader());

                            foreach (DataRow row in dt.Rows)
                            {
                                var empresa = new EmpresaV2();
                                empresa.codigo = DefaultInt(row["CodEmpresa"], 0);
                                empresa.codigoUnidade = DefaultInt(row["Unidade"], 0);
                                empresa.nome = DefaultString(row["RazãoSocial"], string.Empty);
                                empresa.fantasia = DefaultString(row["Fantasia"], string.Empty);
                                // RazãoSocial is passed to MapCompanyToModel as its last argument,
                                // besides being stored in nome.
                                empresa.endereco = HorusModels.Endereco.MapCompanyToModel(Convert.ToString(Funcoes.DbNull(row, "Endereço")),
                                                                              Convert.ToString(Funcoes.DbNull(row, "Bairro")),
                                                                              Convert.ToString(Funcoes.DbNull(row, "Cidade")),
                                                                              Convert.ToString(Funcoes.DbNull(row, "Estado")),
                                                                              Convert.ToString(Funcoes.DbNull(row, "Cep")),
                                                                              Convert.ToString(Funcoes.DbNull(row, "RazãoSocial"))
                                                                             );

                                empresas.Add(empresa);
                            }
                        }
                    }

                    // Returned from inside the using block, so the connection is disposed on the
                    // way out.
                    return empresas;
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(nameof(BuscarEmpresasLiberadas), ex.Message, nameof(Unidade));
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the units for which Funcoes.ValidaSegmento accepts the segment, plus any unit
        /// whose version from Funcoes.ObterVersao equals PREMIUM in any letter case. The result is
        /// a new list, and the input is enumerated once.
        /// </summary>
        public static IEnumerable<Portal.UnidadePortal> ValidarUnidadesComSegmento(IEnumerable<Portal.UnidadePortal> unidades, SegmentoUnidade segmento)
        {
            try
            {
                List<Portal.UnidadePortal> ret = new List<Portal.UnidadePortal>();

                foreach (Portal.UnidadePortal unidade in unidades)
                {
                    // ObterVersao gets the code padded to four digits ('0027' for 27), while
                    // ValidaSegmento gets it unpadded ('27'). The version is looked up for every
                    // unit, even when the segment check alone would admit it.
                    string versao = Funcoes.ObterVersao(unidade.codigoUnidade.ToString().PadLeft(4, '0')).ToUpper();

                    if (Funcoes.ValidaSegmento((int)segmento, unidade.codigoUnidade.ToString()) || versao.Equals("PREMIUM"))
                    {
                        ret.Add(unidade);
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // After logging, only the message is passed on in a new Exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same filter for UnidadeV2 rows, such as the list from BuscarUnidades, using codigo as
        /// the unit code.
        /// </summary>
        public static IEnumerable<UnidadeV2> ValidarUnidadesComSegmento(IEnumerable<UnidadeV2> unidades, SegmentoUnidade segmento)
        {
            try
            {
                var lstUnidades = new List<UnidadeV2>();
                foreach (var unidade in unidades)
                {
                    string versao = Funcoes.ObterVersao(unidade.codigo.ToString().PadLeft(4, '0')).ToUpper();
                    if (Funcoes.ValidaSegmento((int)segmento, unidade.codigo.ToString()) || versao.Equals("PREMIUM"))
                    {
                        lstUnidades.Add(unidade);
                    }
                }

                return lstUnidades;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Copies every unit into a new list in the same order, with no filtering, so the result no
        /// longer depends on the source enumerable.
        /// </summary>
        public static IEnumerable<UnidadeV2> ValidarUnidades(IEnumerable<UnidadeV2> unidades)
        {
            try
            {
                var lstUnidades = new List<UnidadeV2>();
                foreach (var unidade in unidades)
                {
                    lstUnidades.Add(unidade);
                }

                return lstUnidades;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }


        #region Funcoes SUPORTE

        /// <summary>
        /// Maps the current reader row into a UnidadeModel. The reader must already be positioned
        /// by Read() and must expose all twelve column names read here. Integer flags become true
        /// when non-zero, so OrcDll '0' gives false and '1' gives true, while S3Ativo and
        /// UsaDescAlterOrc go through Convert.ToBoolean.
        /// </summary>
        private static UnidadeModel MapToModel(SqlDataReader dr)
        {
            return new UnidadeModel()
            {
                CodUnidade = Convert.ToInt32(Funcoes.DbNull(dr, "CodUnidade")),
                Nome = Convert.ToString(Funcoes.DbNull(dr, "Unidade")),
                S3Ativo = Convert.ToBoolean(Funcoes.DbNull(dr, "S3Ativo")),
                EnderecoInternoIntegra = Convert.ToString(Funcoes.DbNull(dr, "EndereçoInternoIntegra")),
                EnderecoExternoIntegra = Convert.ToString(Funcoes.DbNull(dr, "EndereçoExternoIntegra")),
                UtilizaOrcamentoPersonalizado = Convert.ToInt32(Funcoes.DbNull(dr, "UtilizaOrcamentoPersonalizado")) != 0,
                OcultarRodapeOrcamento = Convert.ToInt32(Funcoes.DbNull(dr, "OcultarRodapeOrcamento")) != 0,
                UtilizaDLLOrcamento = Convert.ToInt32(Funcoes.DbNull(dr, "OrcDll")) != 0,
                ExibeDescontoOrcamento = Convert.ToInt32(Funcoes.DbNull(dr, "ExibeDescontoOrcamento")) != 0,
                OcultarProdutosEstoqueZerado = Convert.ToInt32(Funcoes.DbNull(dr, "OSsOcultarProdEstZero")) != 0,
                OcultarProdutosPrecoZerado = Convert.ToInt32(Funcoes.DbNull(dr, "OcultaProdutosPrecoZerados")) != 0,
                UsaDescAlternativaOrcamento = Convert.ToBoolean(Funcoes.DbNull(dr, "UsaDescAlterOrc"))
            };
        }

        #endregion
    }
}
