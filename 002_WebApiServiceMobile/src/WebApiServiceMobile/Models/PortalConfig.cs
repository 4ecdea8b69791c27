/*
 * Reads and writes a unit's customer-portal settings, kept in the ConfiguracoesPortal table and a
 * few related tables. It also maintains two files under the application's PortalService folder:
 * the theme variables in css/config.css and the icon list in manifest.json. Most database methods
 * open their own SqlConnection from Funcoes.ConnString, run parameterized SQL and map the columns
 * into the nested structs or into Portal.ConfiguracoesPortal. No state is shared between calls
 * apart from the database and those files. Several readers answer an error that names a missing
 * column by running AtualizaBancoScripts.MigrationConfigPortalBanco and calling themselves again.
 * Themes travel as JSON in ConfigPortalTema: saving one unit's theme copies it to the units that
 * share its external integration address, and reading a theme overrides the unit code and origin
 * marker carried in that JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Web.Helpers;
using WebApiServiceMobile.Handlers;
using WebApiServiceMobile.Models.PortalDoCliente;
using WebApiServiceMobile.Models.Util;
using WebApiServiceMobile.Models.V2;
using static WebApiServiceMobile.Models.PortalConfig;

namespace WebApiServiceMobile.Models
{
    /// <summary>
    /// Has no instance state: every method is static and works only on its arguments, the database
    /// and files under AppDomain.CurrentDomain.BaseDirectory, so concurrent callers share nothing
    /// but those outside resources.
    /// </summary>
    public class PortalConfig
    {
        /// <summary>
        /// Overdue-payment settings of a unit, filled by BuscarConfiguracoesInadimplencia from one
        /// DadosEntidades row; a fresh instance holds false and 0, which is also what the caller
        /// gets when no row exists.
        /// </summary>
        public struct ConfiguracoesService
        {

            /// <summary>
            /// Taken from the trimmed Codigo column through an integer, so "1" gives true and "0"
            /// gives false; any nonzero integer counts as true.
            /// </summary>
            public bool pedeLiberacaoInadimplente;
            /// <summary>
            /// Taken from the Descreve column; a value that Convert.ToInt32 cannot convert makes
            /// the whole read throw.
            /// </summary>
            public int limiteDiasInadimplente;
        }

        /// <summary>
        /// Service-order options of a unit, a subset of the ConfiguracoesPortal columns that
        /// RetornaConfiguracoesUnidade also reads, along with many more.
        /// </summary>
        public struct ConfiguracoesOsPortal
        {
            /// <summary>
            /// Unit the row was read for; after a call with unit 0 it shows which unit was picked
            /// in its place.
            /// </summary>
            public int codigoUnidade;
            public bool limitaOs;
            public bool enviarAvisoAberturaOs;
            public string emailOs;
            public bool exibirOsFechadas;
            public bool abrirOsSemFaturamento;
            public bool osSemTecnico;
            public bool empresaPadraoOS;
            /// <summary>
            /// Filled from ComPor_OSEmpresaPadrao with ToString alone, and paired with the
            /// empresaPadraoOS switch.
            /// </summary>
            public string osEmpresaPadrao;
            public bool exibeMensagemAbrirOs;
            /// <summary>
            /// Text shown together with exibeMensagemAbrirOs; when no row matches it stays null.
            /// </summary>
            public string mensagemAberturaOs;
        }
        /// <summary>
        /// On/off switches for portal sections. BuscarLiberacoesPortal sets eleven of them from
        /// integer columns, where only 1 means on. It never assigns indicarProspect,
        /// atualizaAutomaticoCartao, aceiteDigital or seguro, so those four stay false in its
        /// result.
        /// </summary>
        public struct ConfiguracoesLiberacoesPortal
        {
            public bool boleto;
            public bool os;
            public bool sac;
            public bool notaFiscal;
            /// <summary>
            /// Read from ConfigPortalEventos; GravarConfiguracao writes that same column from the
            /// monitoramento field of liberacoesPortal, a type this struct does not match.
            /// </summary>
            public bool evento;
            public bool rastreamento;
            public bool viagem;
            public bool cartao;
            public bool telefonesUteis;
            public bool indicarProspect;
            public bool atualizaAutomaticoCartao;
            public bool aceiteDigital;
            public bool dadosConta;
            public bool seguro;
            /// <summary>
            /// Mirrors ConfigPortalListaChave, the same column RetornaConfiguracoesUnidade maps to
            /// enviaListaChave.
            /// </summary>
            public bool enviaLista;
        }

        public struct ConfiguracoesTema
        {
            public string mainColor;
            public string borderMenu;
            public string bgMenu;
            public string bgSearchButton;
            public string loginColor;
            public string menuColor;
            public string buttonSave;
            public string buttonCancel;
            public string iconMenu;
            public string atention;
            public string bgBody;
            public string imageLogo;
            public string bgLogin;
            public string bgHome;
            public string selectMenu;
            public string heigthLogo;
            public string imagemAbertura;
            public string imagemAviso;
            public bool exibeAbertura;
            public bool exibeAviso;
        }
        /// <summary>
        /// Theme stored as JSON in ConfigPortalTema. Json.Encode writes each public field under its
        /// own name and Json.Decode maps keys back by name, so renaming or removing a field makes
        /// stored themes lose that value.
        /// </summary>
        public struct ConfiguracoesTemaV2
        {
            /// <summary>
            /// Overwritten on every database read with the requested unit, because replicated JSON
            /// still carries the code of the unit it was saved from.
            /// </summary>
            public int codigoUnidade;
            public string mainColor;
            public string loginColor;
            public string menuColor;
            public string buttonSave;
            public string imageLogo;
            public string bgLogin;
            /// <summary>
            /// Origin marker set by the readers. It is "css" when parsed from config.css,
            /// "primeirotema" when read from the database for unit 0, and "bancodados" for any
            /// other unit. It stays null when no stored theme was found.
            /// </summary>
            public string fonte;
            /// <summary>
            /// These three label and icon colors have no matching variable in
            /// BuscarVariaveisConfigCSS, so they come only from stored JSON or from the caller.
            /// </summary>
            public string loginFieldsLabelColor;
            public string loginFieldsValueColor;
            public string loginSocialMediasImgColor;


        }

        /// <summary>
        /// One entry of the icons array in manifest.json; the field names equal the JSON keys.
        /// </summary>
        public struct Icon
        {
            public string src;
            public string sizes;
            public string type;
        }

        /// <summary>
        /// Shape used by TrocarImagemIcone to read and rewrite manifest.json. Field names match the
        /// manifest keys, including the underscored ones, because Json.Decode and Json.Encode map
        /// by name. A key in the file with no field here is not written back when the manifest is
        /// saved.
        /// </summary>
        public struct ManifestPortal
        {
            public string background_color;
            public string display;
            public string lang;
            public string name;
            public string short_name;
            public string start_url;
            public string theme_color;
            public string orientation;
            /// <summary>
            /// TrocarImagemIcone reads the type of entries 0, 1 and 2, then replaces the whole list
            /// with three new entries.
            /// </summary>
            public List<Icon> icons;
        }

        /// <summary>
        /// Reads a unit's overdue-payment rule from the DadosEntidades row whose CodEntidade is
        /// 173. Only the first row is read; when none matches, the returned struct keeps false and
        /// 0. Any failure is logged under PortalConfigs and rethrown, including a Codigo that is
        /// not an integer.
        /// </summary>
        public static ConfiguracoesService BuscarConfiguracoesInadimplencia(int uniCodigo)
        {
            try
            {
                var obj = new ConfiguracoesService();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Codigo and Descreve are aliased to the struct's field names, and Codigo
                        // is trimmed before it reaches the integer conversion.
                        cmd.CommandText = @"
                            SELECT 
                                LTRIM(RTRIM(Codigo)) pedeLiberacaoInadimplente,
                                Descreve limiteDiasInadimplente
                            FROM DadosEntidades 
                            WHERE Unidade = @Unidade AND CodEntidade = @CodEntidade
                        ";
                        cmd.Connection = conn;
                        cmd.Parameters.AddWithValue("@Unidade", uniCodigo);
                        cmd.Parameters.AddWithValue("@CodEntidade", 173);

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            if (dtr.Read())
                            {
                                // Two-step conversion: the value becomes an int first, then that
                                // int becomes a bool. For example "1" → 1 → true and "0" → 0 →
                                // false.
                                obj.pedeLiberacaoInadimplente = Convert.ToBoolean(Convert.ToInt32(Funcoes.DbNull(dtr, "pedeLiberacaoInadimplente")));
                                obj.limiteDiasInadimplente = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dtr, "limiteDiasInadimplente"), "0"));
                            }
                        }
                    }
                }

                return obj;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("BuscarConfiguracoesInadimplencia", string.Format("{0}", ex.Message), "PortalConfigs");
                // Callers receive a plain Exception whose message is the original message, " - ",
                // then its source; the original exception type is not kept.
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads a unit's service-order options from ConfiguracoesPortal. Unit 0 is replaced by a
        /// unit code looked up in the same table, so a caller without a unit still gets one row's
        /// settings. The reader looks up column names exactly as written, ConPor_ and ComPor_
        /// prefixes alike. A missing row yields a default struct.
        /// </summary>
        public static ConfiguracoesOsPortal BuscarConfiguracoesOrdemServico(int uniCodigo)
        {
            try
            {
                var obj = new ConfiguracoesOsPortal();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    // The looked-up code feeds the @Unidade parameter below. Example: a call with
                    // 0 where Funcoes.Pesquisa returns 12 reads unit 12 and reports codigoUnidade
                    // 12.
                    if (uniCodigo == 0)
                    {
                        uniCodigo = Convert.ToInt32(Funcoes.Pesquisa("Top 1 ISNULL(Uni_Codigo,0)", "ConfiguracoesPortal", "", false));
                    }
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "SELECT * FROM ConfiguracoesPortal WHERE Uni_Codigo = @Unidade";
                        cmd.Parameters.AddWithValue("@Unidade", uniCodigo);

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            if (dtr.Read())
                            {
                                obj.codigoUnidade = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dtr, "Uni_Codigo"), "0"));
                                obj.limitaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_LimitaOs"), "false"));
                                obj.emailOs = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EmailOs"), "").ToString();
                                obj.enviarAvisoAberturaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EnviarAvisoAberturaOs"), "false"));
                                obj.exibirOsFechadas = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ExibirOsFechadas"), "false"));
                                obj.abrirOsSemFaturamento = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_AbrirOsSemFaturamento"), "false"));
                                obj.osSemTecnico = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_OsSemTecnico"), "false"));

                                obj.osEmpresaPadrao = Funcoes.DbNull(dtr, "ComPor_OSEmpresaPadrao").ToString();
                                obj.empresaPadraoOS = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_EmpresaPadraoOS"), "false"));
                                obj.exibeMensagemAbrirOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ExibeMensagemAberturaOS"), "false"));
                                obj.mensagemAberturaOs = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_MensagemAberturaOS"), "").ToString();

                            }
                        }
                    }
                }

                // Also reached when no row matched: codigoUnidade is then 0, every flag false and
                // the strings null.
                return obj;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("BuscarConfiguracoesOrdemServico", string.Format("{0}", ex.Message), "PortalConfigs");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Reads a unit's section switches. Each column is an integer flag where 1 turns the
        /// section on and any other value leaves it off. The loop visits every matching row, so
        /// when a unit has several rows the last row read decides each flag. When it has none, all
        /// flags stay false.
        /// </summary>
        public static ConfiguracoesLiberacoesPortal BuscarLiberacoesPortal(int unidade)
        {

            ConfiguracoesLiberacoesPortal ConfigPortal = new ConfiguracoesLiberacoesPortal();
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT 
                            ConfigPortalOS,
                            ConfigPortalSAC, 
                            ConfigPortalNFE, 
                            ConfigPortalBoleto,
                            ConfigPortalViagem,
                            ConfigPortalEventos, 
                            ConfigPortalRastreamento,
                            ConfigPortalDadosConta,
                            ConfigPortalCartaoCredito,
                            ConfigPortalFoneUtil,
                            ConfigPortalListaChave
                        FROM ConfiguracoesPortal 
                        WHERE Uni_Codigo = @Unidade", conn))
                    {
                        cmd.Parameters.AddWithValue("@Unidade", unidade);

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            while (dtr.Read())
                            {
                                // Worked case: ConfigPortalBoleto 1 gives true, while 0 or 2 gives
                                // false.
                                ConfigPortal.boleto = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalBoleto")) == 1;
                                ConfigPortal.evento = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalEventos")) == 1;
                                ConfigPortal.rastreamento = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalRastreamento")) == 1;
                                ConfigPortal.notaFiscal = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalNFE")) == 1;
                                ConfigPortal.os = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalOS")) == 1;
                                ConfigPortal.sac = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalSAC")) == 1;
                                ConfigPortal.viagem = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalViagem")) == 1;
                                ConfigPortal.telefonesUteis = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalFoneUtil")) == 1;
                                ConfigPortal.dadosConta = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalDadosConta")) == 1;
                                ConfigPortal.cartao = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalCartaoCredito")) == 1;
                                ConfigPortal.enviaLista = Convert.ToInt32(Funcoes.DbNull(dtr, "ConfigPortalListaChave")) == 1;
                            }
                        }
                    }
                }
                return ConfigPortal;
            }
            catch (SqlException ex)
            {
                // A SqlException whose message names one of these columns triggers the schema
                // migration and a fresh call with the same unit. Any other SqlException is
                // rethrown without logging.
                if (ex.Message.Contains("ConfigPortalValidaCartaoCredito")
                    || ex.Message.Contains("ConfigPortalVisualizaFaturaCartaoVencida")
                    || ex.Message.Contains("ConfigPortalTema")
                    )
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return BuscarLiberacoesPortal(unidade);
                }
                throw ex;
            }
            catch (Exception ex)
            {
                // Other failures, such as a value Convert.ToInt32 cannot convert, are logged under
                // this method and class name before being rethrown.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a theme from the CSS custom properties in PortalService/css/config.css rather
        /// than from the database; codUnidade is only copied into the result. Each line is scanned
        /// on its own, so a declaration must keep its name, colon, value and semicolon on one line.
        /// Any read or parse error is logged and rethrown.
        /// </summary>
        public static ConfiguracoesTemaV2 BuscarVariaveisConfigCSS(int codUnidade)
        {
            try
            {
                var fileName = AppDomain.CurrentDomain.BaseDirectory + "PortalService/css/config.css";
                var obj = new ConfiguracoesTemaV2();
                // Marks the origin so callers can tell this result apart from a stored theme,
                // whose fonte is "primeirotema" or "bancodados".
                obj.fonte = "css";
                obj.codigoUnidade = codUnidade;

                using (StreamReader file = new StreamReader(fileName))
                {
                    string line = String.Empty;
                    while ((line = file.ReadLine()) != null)
                    {
                        // Only lines where "--" occurs after the first character are parsed, which
                        // fits indented declarations inside a rule. A line that begins with "--"
                        // at column zero, or has no "--", is ignored.
                        if (line.IndexOf("--") > 0)
                        {
                            // The value is the text between the first ':' and the first ';',
                            // trimmed. Example: in "  --MAIN-COLOR: #1a2b3c;" the ':' is at 14 and
                            // the ';' at 23, so Substring(15, 8) gives " #1a2b3c" and Trim gives
                            // "#1a2b3c". A parsed line with no ';' gives a negative length and
                            // throws, which the catch logs and rethrows.
                            string value = line.Substring(line.IndexOf(":") + 1, (line.IndexOf(";") - line.IndexOf(":") - 1)).Trim();

                            // The key runs from "--" up to the colon without trimming, so matching
                            // is exact and case-sensitive. For instance "--MAIN-COLOR :" with a
                            // space before the colon matches no case. Unknown keys are skipped.
                            switch (line.Substring(line.IndexOf("--"), (line.IndexOf(":")) - line.IndexOf("--")))
                            {
                                case "--MAIN-COLOR":
                                    obj.mainColor = value;
                                    break;

                                case "--LOGIN-TITLE-COLOR":
                                    obj.loginColor = value;
                                    break;

                                case "--MENU-ITEM-COLOR":
                                    obj.menuColor = value;
                                    break;

                                case "--BUTTON-SAVE-COLOR":
                                    obj.buttonSave = value;
                                    break;

                                // Logo and login background are kept exactly as written after the
                                // colon, in whatever CSS syntax the file uses.
                                case "--IMAGE-LOGO":
                                    obj.imageLogo = value;
                                    break;
                                case "--BACKGROUND-LOGIN":
                                    obj.bgLogin = value;
                                    break;
                            }
                        }
                    }
                    file.Close();
                }

                return obj;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw ex;
            }
        }

        /// <summary>
        /// Returns a unit's stored theme, decoded from the JSON in ConfigPortalTema. Rows whose
        /// theme is NULL or empty are filtered out in SQL. A unit with no saved theme therefore
        /// gets a struct with only codigoUnidade set and fonte null. When the column itself is
        /// missing, the migration runs and the method calls itself again; other errors are logged
        /// and rethrown.
        /// </summary>
        public static ConfiguracoesTemaV2 BuscarConfiguracoesTema(int codUnidade)
        {
            try
            {
                var objeto = new ConfiguracoesTemaV2();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Converting to NVarchar(MAX) before ISNULL makes NULL and '' both count
                        // as having no theme.
                        var sql = @"
                            SELECT ConfigPortalTema FROM ConfiguracoesPortal
                            WHERE ISNULL(Convert(NVarchar(MAx), ConfigPortalTema), '') <> '' 
                            And Uni_Codigo = @CodUnidade
                        ";

                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            if (dtr.Read())
                            {
                                var tema = Funcoes.DbNull(dtr, "ConfigPortalTema")?.ToString();
                                // A second guard before decoding: a null or whitespace-only value
                                // falls through to the default result instead of reaching
                                // Json.Decode.
                                if (tema != null && !string.IsNullOrWhiteSpace(tema))
                                {
                                    // Decoding replaces the whole struct, so every field comes
                                    // from the JSON and any field missing from it stays default.
                                    objeto = Json.Decode<ConfiguracoesTemaV2>(tema);
                                    // The JSON may have been replicated from another unit and
                                    // carry that unit's code, hence the overwrite. Example: a
                                    // theme saved for unit 5 and copied to unit 8 is returned for
                                    // unit 8 with codigoUnidade 8 and fonte "bancodados".
                                    objeto.codigoUnidade = codUnidade;
                                    objeto.fonte = codUnidade == 0 ? "primeirotema" : "bancodados";
                                    return objeto;
                                }
                            }
                        }
                        objeto.codigoUnidade = codUnidade;
                        return objeto;
                    }
                }
            }
            catch (Exception ex)
            {
                // SQL Server names the column in an invalid-column error, so a message mentioning
                // ConfigPortalTema is handled as a schema without that column.
                if (ex.Message.Contains("ConfigPortalTema"))
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return BuscarConfiguracoesTema(codUnidade);
                }
                else
                {
                    LogHandler.WriteErrorLog("BuscarConfiguracoesTema", string.Format("{0}", ex.Message), "api/portal/tema");
                    throw new Exception(ex.Message + " - " + ex.Source);
                }
            }
        }

        /// <summary>
        /// Writes a theme over the ConfigPortalTema of the unit's existing rows, then copies it to
        /// sibling units. The whole struct is serialized, codigoUnidade and fonte included. Returns
        /// true when at least one row was updated. With no row for the unit nothing is inserted and
        /// false is returned, although replication still runs.
        /// </summary>
        public static bool GravarConfiguracoesTema(ConfiguracoesTemaV2 tema)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        const string sql = @"
                            UPDATE ConfiguracoesPortal 
                            SET ConfigPortalTema = @Tema 
                            Where ISNULL(Uni_Codigo, 0) = @CodUnidade";
                        var jsonTema = Json.Encode(tema);

                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("@Tema", jsonTema);
                        cmd.Parameters.AddWithValue("@CodUnidade", tema.codigoUnidade);
                        cmd.Connection = conn;
                        // ExecuteReader is used for an UPDATE so RecordsAffected can be read after
                        // the command has run.
                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            // Replication runs before the result is returned, and its own result
                            // is not used here. If it throws, the exception reaches the catch
                            // below and the save is reported as failed, even though the UPDATE has
                            // already run outside any transaction.
                            ReplicarConfiguracoesTema(tema);
                            return dtr.RecordsAffected > 0;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("GravarConfiguracoesTema", string.Format("{0}", ex.Message), "PortalConfigs");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Copies a theme to every other unit whose EndereçoExternoIntegra equals that of
        /// tema.codigoUnidade, as returned by V2.Unidade.BuscarEnderecoExterno. The source unit is
        /// excluded by its code, and only units that already have a ConfiguracoesPortal row are
        /// touched. Updating zero rows is logged but not raised: the method returns false.
        /// </summary>
        public static bool ReplicarConfiguracoesTema(ConfiguracoesTemaV2 tema)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        // Both sides compare through ISNULL, so a NULL address counts as ''. When
                        // the looked-up address is '', every unit without an address except the
                        // source receives the theme.
                        const string sql = @"
                            UPDATE ConfiguracoesPortal
                            SET ConfigPortalTema = @Tema 
                            WHERE                                
                                ISNULL(Uni_Codigo, 0) <> @CodUnidade
                                And ISNULL(Uni_Codigo, 0) In (
                                    Select UU.CodUnidade 
                                    FROM Unidades UU 
                                    WHERE ISNULL(UU.EndereçoExternoIntegra, '') = @EnderecoExternoIntegra)";

                        var jsonTema = Json.Encode(tema);
                        // The address comes from a separate call made at save time, so later
                        // changes to a unit's address affect only later saves.
                        var enderecoExterno = V2.Unidade.BuscarEnderecoExterno(tema.codigoUnidade);

                        cmd.Connection = conn;
                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("@Tema", jsonTema);
                        cmd.Parameters.AddWithValue("@CodUnidade", tema.codigoUnidade);
                        cmd.Parameters.AddWithValue("@EnderecoExternoIntegra", enderecoExterno);

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            // This happens when no other unit with the same address has a
                            // configuration row. It is written to the error log, and the method
                            // returns false instead of throwing.
                            if (dtr.RecordsAffected <= 0)
                            {
                                LogHandler.WriteErrorLog("ReplicaConfiguracoesTema", "Não foi possível replicar o tema nas demais unidades com mesmo integra", "POST api/portal/tema");

                            }

                            return dtr.RecordsAffected > 0;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LogHandler.WriteErrorLog("ReplicaConfiguracoesTema", string.Format("{0}", ex.Message), "POST api/portal/tema");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Makes sure PortalService/img exists under the application base directory before
        /// TrocarImagemIcone searches it for the logo.
        /// </summary>
        public static void ValidaPastaImg()
        {
            var diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PortalService", "img");

            // Check if the directory already exists
            if (!Directory.Exists(diretorio))
            {
                Directory.CreateDirectory(diretorio);
            }
        }

        /// <summary>
        /// Regenerates the web app manifest icons from the newest logo file and points
        /// manifest.json at them. The manifest is read first, because its entries 0, 1 and 2 supply
        /// the MIME type of the new ones, so it must already list at least three icons or the
        /// indexing throws. Three resized PNGs are written under PortalService\img, and the
        /// manifest is overwritten with paths relative to PortalService. Exceptions are not caught
        /// here.
        /// </summary>
        public static void TrocarImagemIcone()
        {
            var caminhoManifest = AppDomain.CurrentDomain.BaseDirectory + "PortalService\\manifest.json";
            var json = File.ReadAllText(caminhoManifest);
            ManifestPortal objeto = Json.Decode<ManifestPortal>(json);


            ValidaPastaImg();

            // The newest file matching "logo" in PortalService/img is the source for all three
            // icon sizes.
            var ultimoArquivo = ArquivoPortal.ObterUltimoArquivo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PortalService", "img"), "logo");

            // The loaded image is the single source for all three resizes below.
            Image image = Image.FromFile(ultimoArquivo);

            // The name without extension becomes the prefix of every generated file. Example:
            // img\logo_v2.jpg yields logo_v2_144x144.png, logo_v2_192x192.png and
            // logo_v2_512x512.png.
            var nomeSemExtensao = Path.GetFileNameWithoutExtension(ultimoArquivo);
            List<Icon> icons = new List<Icon>();

            // Relative to the application base directory; Path.Combine below joins it with
            // BaseDirectory.
            var caminhoCriacao = @"PortalService\img\";
            // The manifest src is relative to the PortalService folder, while the files are
            // written under the application base directory.
            var caminhoManifestPath = @"img//";

            // Each size has a disk path and a manifest src built from the same file name, so the
            // two must change together.
            var novaImgPath = caminhoCriacao + nomeSemExtensao + "_144x144.png";
            var novaDirManifest = caminhoManifestPath + nomeSemExtensao + "_144x144.png";

            var novaImgPath2 = caminhoCriacao + nomeSemExtensao + "_192x192.png";
            var novaDirManifest2 = caminhoManifestPath + nomeSemExtensao + "_192x192.png";

            var novaImgPath3 = caminhoCriacao + nomeSemExtensao + "_512x512.png";
            var novaDirManifest3 = caminhoManifestPath + nomeSemExtensao + "_512x512.png";


            //Salvando em 144x144
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, novaImgPath);
            ArquivoPortal.CreateResizedImage(image, new Size(144, 144), fileName);

            //Salvando em 192x192
            string fileName2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, novaImgPath2);
            ArquivoPortal.CreateResizedImage(image, new Size(192, 192), fileName2);

            //Salvando em 512x512
            string fileName3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, novaImgPath3);
            ArquivoPortal.CreateResizedImage(image, new Size(512, 512), fileName3);


            // Each new entry copies the type of the old entry at the same position, so the sizes
            // map to positions 0, 1 and 2 in that order.
            icons.Add(new Icon
            {
                src = novaDirManifest,
                sizes = "144x144",
                type = objeto.icons[0].type
            });

            icons.Add(new Icon
            {
                src = novaDirManifest2,
                sizes = "192x192",
                type = objeto.icons[1].type
            });

            icons.Add(new Icon
            {
                src = novaDirManifest3,
                sizes = "512x512",
                type = objeto.icons[2].type
            });

            // Replacing the list drops any icons beyond the three generated here; the manifest is
            // then rewritten in full from the struct.
            objeto.icons = icons;
            var jsonSaida = Json.Encode(objeto);
            File.WriteAllText(caminhoManifest, jsonSaida);
        }

        /// <summary>
        /// Adds a new ConfiguracoesPortal row holding only the theme JSON and the unit code, then
        /// replicates the theme to sibling units as GravarConfiguracoesTema does. The other columns
        /// get whatever the table supplies for omitted columns. Nothing here checks for an existing
        /// row of the unit. Returns true when the INSERT added a row.
        /// </summary>
        public static bool GravarPrimeiraConfiguracaoTema(ConfiguracoesTemaV2 tema)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand())
                    {
                        var jsonTema = Json.Encode(tema);
                        cmd.CommandText = @"INSERT INTO ConfiguracoesPortal (ConfigPortalTema, Uni_Codigo) VALUES (@Tema, @CodUnidade)";
                        cmd.Parameters.AddWithValue("@Tema", jsonTema);
                        cmd.Parameters.AddWithValue("@CodUnidade", tema.codigoUnidade);
                        cmd.Connection = conn;

                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            ReplicarConfiguracoesTema(tema);
                            // Replication starts while the reader is still open, and its result is
                            // ignored; the return value reflects only the INSERT.
                            return dtr.RecordsAffected > 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the name GravarConfiguracoesTemaPadrao rather than this method's
                // name, which matters when searching the log.
                LogHandler.WriteErrorLog("GravarConfiguracoesTemaPadrao", string.Format("{0}", ex.Message), "PortalConfigs");
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        /// <summary>
        /// Loads a unit's full portal configuration into Portal.ConfiguracoesPortal. It first runs
        /// three column-adding scripts so the later column reads find their columns. Then it reads
        /// the unit joined with its ConfiguracoesPortal row and fills the object, calling other
        /// methods for payment forms, card availability and section switches. A failure naming one
        /// of three late-added columns runs the migration and retries; anything else is logged and
        /// rethrown with its message only.
        /// </summary>
        public static Portal.ConfiguracoesPortal RetornaConfiguracoesUnidade(int codUnidade)
        {
            try
            {
                AtualizaBancoScripts.AdicionarColunaConfigPortalBloqueiaInativos();
                AtualizaBancoScripts.AdicionarColunaLimiteDataRetroativa();
                AtualizaBancoScripts.AdicionarColunaConfigPortalVisualizaBoletosAssessoria();

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();
                    // The LEFT JOIN from Unidades means a unit without a configuration row still
                    // yields one row. CodigoUnidade and Uni_Unidade are set, and every
                    // ConfiguracoesPortal column is NULL. Because of the ISNULL, Uni_Unidade
                    // itself is never NULL.
                    using (SqlCommand cmd = new SqlCommand(@"
                        SELECT
                            Unidades.CodUnidade as CodigoUnidade,
                            ISNULL(Unidade,'') as Uni_Unidade, 
                            ConfiguracoesPortal.* 
                        FROM Unidades
	                       LEFT JOIN ConfiguracoesPortal ON (Unidades.CodUnidade = ConfiguracoesPortal.Uni_Codigo)
                        WHERE
                            Unidades.CodUnidade = @CodUnidade", conn))
                    {
                        cmd.Parameters.AddWithValue("@CodUnidade", codUnidade);
                        using (SqlDataReader dtr = cmd.ExecuteReader())
                        {
                            // Only the first row is used: the return inside the loop ends the
                            // method. The throw after the loop runs only when the query returned
                            // no row, which means the unit code does not exist in Unidades.
                            while (dtr.Read())
                            {
                                Portal.ConfiguracoesPortal config = new Portal.ConfiguracoesPortal();

                                config.conPorCodigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Codigo"), "0"));
                                config.uniCodigo = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dtr, "CodigoUnidade"), "0"));
                                config.uniUnidade = Funcoes.DbNull(dtr, "Uni_Unidade").ToString();
                                config.servidorSmtp = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Servidor"), "").ToString();
                                config.email = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Email"), "").ToString();
                                config.nome = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Nome"), "").ToString();
                                config.autentica = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Autentica"), "false"));
                                config.usuario = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Usuario"), "").ToString();
                                // The stored password is decrypted here and encrypted again by
                                // Funcoes.CriptografaSenha in GravarConfiguracao, so this object
                                // carries it in decrypted form.
                                config.senha = Funcoes.DescriptografaSenha(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Senha"), "").ToString());
                                config.porta = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Porta"), "").ToString();
                                config.ssl = Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_SSL"), "0"));
                                config.leitura = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Leitura"), "false"));
                                config.copia = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_Copia"), "false"));
                                config.enviaEmailViagem = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EnviaEmailViagem"), "false"));
                                config.emailViagem = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EmailViagem"), "").ToString();
                                config.limitaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_LimitaOs"), "false"));
                                config.bolEntradaConfirmada = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_BolEntradaConfirmada"), "false"));
                                config.nfsOcultarInfos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_NfsOcultarInfos"), "false"));
                                config.nfsOcultarLink = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_NfsOcultarLink"), "false"));
                                config.bolExibeOriginal = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_BolExibeOriginal"), "false"));
                                config.exibeAlteracaoCadastro = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ExibeAlteracaoCadastro"), "false"));
                                config.emailAlteracaoCadastro = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EmailAlteracaoCadastro"), "").ToString();
                                config.emailSac = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EmailSac"), "").ToString();
                                config.exibeAlteracaoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ExibeAlteracaoCartao"), "false"));
                                config.emailAlteracaoCartao = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EmailAlteracaoCartao"), "").ToString();
                                config.exibeChavesAvisoViagem = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ExibeChavesAvisoViagem"), "false"));
                                config.emailOs = Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EmailOs"), "").ToString();
                                config.enviarAvisoAberturaOs = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_EnviarAvisoAberturaOs"), "false"));
                                config.exibirOsFechadas = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ExibirOsFechadas"), "false"));
                                config.abrirOsSemFaturamento = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_AbrirOsSemFaturamento"), "false"));
                                config.osSemTecnico = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_OsSemTecnico"), "false"));
                                config.bolOcultaFormasPgto = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_BolOcultaFormasPgto"), "false"));


                                // The visible list is the full list from
                                // Portal.buscaFormasPagamento minus the hidden ones, compared by
                                // codigo. Example: all forms {1, 2, 3} and hidden {2} give
                                // formasPagamento {1, 3}.
                                config.formasPagamentoOcultas = Portal.buscaFormasPagamentoOcultas(config.uniCodigo);
                                config.formasPagamento = Portal.buscaFormasPagamento()
                                    .Where(fp => !config.formasPagamentoOcultas.Any(fpo => fpo.codigo == fp.codigo))
                                    .ToList();

                                // Same subtraction for forms excluded from boleto updates, using a
                                // second call to buscaFormasPagamento. When nothing is excluded,
                                // formasPagamentoAtualiza is the full list.
                                config.formasPagamentoNaoAtualiza = Portal.buscaFormasPagamentoNaoAtualiza(config.uniCodigo);
                                config.formasPagamentoAtualiza = Portal.buscaFormasPagamento()
                                    .Where(fp => !config.formasPagamentoNaoAtualiza.Any(fpo => fpo.codigo == fp.codigo))
                                    .ToList();


                                config.empresaPadraoOS = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_EmpresaPadraoOS"), "false"));
                                config.osEmpresaPadrao = Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_OSEmpresaPadrao"), "").ToString();
                                config.bolAtualizaBoletos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_BolAtualizaBoletos"), "false"));

                                config.chaveResidencia = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_ChaveResidenciaViagem"), "true"));

                                // Card payment counts as allowed when
                                // possuiFormaPagamentoCartaoUnidade returns any item for the unit.
                                // Otherwise pagamentoCartaoAtivo is forced to false, whatever
                                // ComPor_PagamentoCartaoAtivo holds.
                                config.permitePagamentoCartao = PortalDoCliente.PagamentoCartao.possuiFormaPagamentoCartaoUnidade(config.uniCodigo).Any();
                                config.pagamentoCartaoAtivo = config.permitePagamentoCartao
                                        ? Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ComPor_PagamentoCartaoAtivo"), "false"))
                                        : false;

                                config.exibeMensagemAbrirOs = Convert.ToBoolean(Funcoes.DbNull(dtr, "ConPor_ExibeMensagemAberturaOS"));
                                config.mensagemAberturaOs = Convert.ToString(Funcoes.DbNull(dtr, "ConPor_MensagemAberturaOS"));

                                config.atualizaAutomaticoCartao = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConPor_AlteraFormaPgtoAutomatico"), "false"));

                                config.mensagemSMSConfirmacaoPgto = Convert.ToString(Funcoes.DbNull(dtr, "ConPor_MensagemSMSConfirmacaoPgto"));
                                config.assuntoEmailConfirmacaoPgto = Convert.ToString(Funcoes.DbNull(dtr, "ConPor_AssuntoEmailConfirmacaoPgto"));
                                config.mensagemEmailConfirmacaoPgto = Convert.ToString(Funcoes.DbNull(dtr, "ConPor_MensagemEmailConfirmacaoPgto"));
                                config.enviaListaChave = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConfigPortalListaChave"), "false"));

                                config.validaCartaoCredito = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConfigPortalValidaCartaoCredito"), "true"));
                                config.visualizaFaturaCartaoVencida = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConfigPortalVisualizaFaturaCartaoVencida"), "true"));

                                // Section switches come from
                                // Clientes.RetornaConfigLiberacoesPortal, keyed by unit and
                                // configuration code, not from this reader's columns.
                                config.liberacoesPortal = Clientes.RetornaConfigLiberacoesPortal(config.uniCodigo, config.conPorCodigo);
                                // VisualizaDetalhesContrato is an integer flag where only 1 means
                                // true.
                                config.visualizaDetalhesContrato = Convert.ToInt32(Funcoes.DbNull(dtr, "VisualizaDetalhesContrato")) == 1;
                                config.limiteDiasVisualizaCritica = Convert.ToInt32(Funcoes.DbNull(dtr, "LimiteDiasVisualizaCritica"));


                                config.bloqueiaInativos = Convert.ToBoolean(Funcoes.Nz(Funcoes.DbNull(dtr, "ConfigPortalBloqueiaInativos"), "false"));
                                // DateTime.MinValue stands for no limit and becomes null in
                                // limiteDataRetroativa; GravarConfiguracao writes that null back
                                // as DBNull.
                                DateTime limiteTemp = Convert.ToDateTime(Funcoes.DbNull(dtr, "LimiteDataRetroativa"));
                                config.ocultaBoletosAssessoria = (Convert.ToBoolean(Funcoes.DbNull(dtr, "ConfigBoletosAssessoria")));

                                config.limiteDataRetroativa = (limiteTemp != DateTime.MinValue) ? limiteTemp : (DateTime?)null;



                                return config;
                            }
                            // The message pads the unit code to four digits, so unit 7 reads
                            // "unidade 0007". The catch below logs it and rethrows it with the
                            // same message.
                            throw new Exception(string.Format("Nenhuma configuração localizada para a unidade {0}", codUnidade.ToString().PadLeft(4, '0')));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                // A message naming one of these columns is handled as a schema that lacks it:
                // MigrationConfigPortalBanco runs and the method calls itself with the same unit.
                // The error has already been logged before the retry.
                if (ex.Message.Contains("VisualizaDetalhesContrato")
                    || ex.Message.Contains("ConfigPortalContrato")
                    || ex.Message.Contains("LimiteDiasVisualizaCritica"))
                {
                    AtualizaBancoScripts.MigrationConfigPortalBanco();
                    return RetornaConfiguracoesUnidade(codUnidade);
                }
                // Other errors are rethrown as a plain Exception with the same message, without
                // the original type.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Saves a unit's whole configuration in one transaction. A positive conPorCodigo updates
        /// the row with that code. Otherwise every ConfiguracoesPortal row of the unit is deleted
        /// and a new one is inserted. After that, the unit's two payment-form lists are rebuilt
        /// from scratch. Returns true after Commit; any failure is logged and rethrown before
        /// Commit is reached.
        /// </summary>
        public static bool GravarConfiguracao(Portal.ConfiguracoesPortal config)
        {
            try
            {
                // These scripts run before the transaction opens, so the UPDATE and INSERT below
                // can name the columns they add.
                AtualizaBancoScripts.AdicionarColunaConfigPortalBloqueiaInativos();
                AtualizaBancoScripts.AdicionarColunaLimiteDataRetroativa();
                AtualizaBancoScripts.AdicionarColunaConfigPortalVisualizaBoletosAssessoria();

                string strSQL;

                using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
                {
                    conn.Open();

                    // Every statement below shares this transaction through the command. If
                    // anything throws before Commit, the pending work is rolled back when the
                    // connection is disposed.
                    SqlTransaction trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

                    if (config.conPorCodigo > 0)
                    {
                        // The UPDATE finds the row by ConPor_Codigo and never changes Uni_Codigo,
                        // so @unidade plays no part in it. It also writes ConfigPortalContrato,
                        // which the INSERT does not list.
                        strSQL = @"UPDATE ConfiguracoesPortal SET
	                                ConPor_Servidor = @servidor,
	                                ConPor_Email = @email,
	                                ConPor_Nome = @nome,
	                                ConPor_Autentica = @autentica,
	                                ConPor_Usuario = @usuario,
	                                ConPor_Senha = @senha,
	                                ConPor_Porta = @porta,
	                                ConPor_SSL = @ssl,
	                                ConPor_Leitura = @leitura,
	                                ConPor_Copia = @copia,
                                    ConPor_EnviaEmailViagem = @enviaViagem,
                                    ConPor_EmailViagem = @emailViagem,
                                    ConPor_LimitaOs = @limitaOs,
                                    ConPor_BolEntradaConfirmada = @entradaConfirmada,
                                    ConPor_NfsOcultarInfos = @ocultarInfos,
                                    ConPor_NfsOcultarLink = @ocultarLink,
                                    ConPor_BolExibeOriginal = @exibeBoletoOriginal,
                                    ConPor_ExibeAlteracaoCadastro = @exibeAlteracaoCadastro,
                                    ConPor_EmailAlteracaoCadastro = @emailAlteracaoCadastro,
                                    ConPor_EmailSac = @emailSac,
                                    ConPor_ExibeAlteracaoCartao = @exibeAlteracaoCartao,
                                    ConPor_EmailAlteracaoCartao = @emailAlteracaoCartao,
                                    ConPor_ExibeChavesAvisoViagem = @exibeChavesAvisoViagem,
                                    ConPor_EnviarAvisoAberturaOs = @enviarAvisoAberturaOs,
                                    ConPor_EmailOs = @emailOs,
                                    ConPor_ExibirOsFechadas = @exibirOsFechadas,
                                    ConPor_AbrirOsSemFaturamento = @abrirOsSemFaturamento,
                                    ComPor_OsSemTecnico = @ComPor_OsSemTecnico,
                                    ComPor_BolOcultaFormasPgto = @ComPor_BolOcultaFormasPgto,
                                    ComPor_OSEmpresaPadrao = @ComPor_OSEmpresaPadrao,
                                    ComPor_BolAtualizaBoletos = @ComPor_BolAtualizaBoletos,
                                    ComPor_EmpresaPadraoOS = @ComPor_EmpresaPadraoOS,
                                    ConPor_ChaveResidenciaViagem = @ConPor_ChaveResidenciaViagem,
                                    ComPor_PagamentoCartaoAtivo = @ComPor_PagamentoCartaoAtivo,
                                    ConPor_ExibeMensagemAberturaOS = @ConPor_ExibeMensagemAberturaOS,
                                    ConPor_MensagemAberturaOS = @ConPor_MensagemAberturaOS,
                                    ConPor_AlteraFormaPgtoAutomatico = @ConPor_AlteraFormaPgtoAutomatico,
                                    ConPor_MensagemSMSConfirmacaoPgto = @ConPor_MensagemSMSConfirmacaoPgto,
                                    ConPor_AssuntoEmailConfirmacaoPgto = @ConPor_AssuntoEmailConfirmacaoPgto,
                                    ConPor_MensagemEmailConfirmacaoPgto = @ConPor_MensagemEmailConfirmacaoPgto,
                                    ConfigPortalOS = @ConfigPortalOS,
                                    ConfigPortalSAC = @ConfigPortalSAC,
                                    ConfigPortalContrato = @ConfigPortalContrato,
                                    ConfigPortalNFE = @ConfigPortalNFE,
                                    ConfigPortalBoleto = @ConfigPortalBoleto,
                                    ConfigPortalViagem = @ConfigPortalViagem,
                                    ConfigPortalEventos = @ConfigPortalEventos, 
                                    ConfigPortalAceite = @ConfigPortalAceite, 
                                    ConfigPortalRastreamento = @ConfigPortalRastreamento, 
                                    ConfigPortalDadosConta = @ConfigPortalDadosConta,
                                    ConfigPortalCartaoCredito = @ConfigPortalCartaoCredito,
                                    ConfigPortalFoneUtil = @ConfigPortalFoneUtil,
                                    ConfigPortalListaChave = @ConfigPortalListaChave,
                                    ConfigPortalValidaCartaoCredito = @ConfigPortalValidaCartaoCredito,
                                    ConfigPortalVisualizaFaturaCartaoVencida = @ConfigPortalVisualizaFaturaCartaoVencida,
                                    VisualizaDetalhesContrato = @VisualizaDetalhesContrato,
                                    LimiteDiasVisualizaCritica = @LimiteDiasVisualizaCritica,
                                    ConfigPortalBloqueiaInativos = @ConfigPortalBloqueiaInativos,
                                    LimiteDataRetroativa = @LimiteDataRetroativa,
                                    ConfigBoletosAssessoria = @ConfigBoletosAssessoria
                                WHERE ConPor_Codigo = @codigo";
                    }
                    else
                    {
                        // The INSERT sets ConPor_StyleExibeAbertura and ConPor_StyleExibeAviso to
                        // 0 and takes Uni_Codigo from @unidade. ConfigPortalContrato is not
                        // listed, so @ConfigPortalContrato plays no part on this path.
                        strSQL = @"INSERT INTO ConfiguracoesPortal 
                                    (
                                        ConPor_Servidor,ConPor_Email,ConPor_Nome,ConPor_Autentica,ConPor_Usuario,ConPor_Senha,ConPor_Porta,ConPor_SSL,ConPor_Leitura,ConPor_Copia, 
                                        Uni_Codigo,ConPor_EnviaEmailViagem,ConPor_EmailViagem,ConPor_LimitaOs, ConPor_BolEntradaConfirmada, ConPor_NfsOcultarInfos, ConPor_NfsOcultarLink,
                                        ConPor_BolExibeOriginal, ConPor_StyleExibeAbertura, ConPor_StyleExibeAviso, ConPor_ExibeAlteracaoCadastro, ConPor_EmailAlteracaoCadastro, ConPor_EmailSac, 
                                        ConPor_ExibeAlteracaoCartao, ConPor_EmailAlteracaoCartao, ConPor_ExibeChavesAvisoViagem, ConPor_EnviarAvisoAberturaOs , ConPor_EmailOs, 
                                        ConPor_ExibirOsFechadas, ConPor_AbrirOsSemFaturamento, ComPor_OsSemTecnico, ComPor_BolOcultaFormasPgto, ComPor_OSEmpresaPadrao,ComPor_BolAtualizaBoletos, ComPor_EmpresaPadraoOS,
                                        ConPor_AlteraFormaPgtoAutomatico, ConPor_ChaveResidenciaViagem,
                                        ComPor_PagamentoCartaoAtivo,
                                        ConPor_ExibeMensagemAberturaOS, ConPor_MensagemAberturaOS, ConPor_MensagemSMSConfirmacaoPgto, ConPor_AssuntoEmailConfirmacaoPgto, ConPor_MensagemEmailConfirmacaoPgto,
                                        ConfigPortalListaChave, ConfigPortalValidaCartaoCredito, ConfigPortalVisualizaFaturaCartaoVencida, 
                                        ConfigPortalOS, ConfigPortalSAC, ConfigPortalNFE, ConfigPortalBoleto, ConfigPortalViagem, ConfigPortalEventos, ConfigPortalRastreamento, ConfigPortalDadosConta, ConfigPortalCartaoCredito, ConfigPortalFoneUtil,
                                        VisualizaDetalhesContrato, LimiteDiasVisualizaCritica, ConfigPortalAceite, ConfigPortalBloqueiaInativos, LimiteDataRetroativa, ConfigBoletosAssessoria
                                    )
                                   VALUES 
                                    (
                                        @servidor, @email, @nome, @autentica, @usuario, @senha, @porta, @ssl, @leitura, @copia,
                                        @unidade, @enviaViagem, @emailViagem,@limitaOs, @entradaConfirmada, @ocultarInfos, 
                                        @ocultarLink,@exibeBoletoOriginal, 0, 0, @exibeAlteracaoCadastro, @emailAlteracaoCadastro, @emailSac,
                                        @exibeAlteracaoCartao, @emailAlteracaoCartao, @exibeChavesAvisoViagem, @enviarAvisoAberturaOs, @emailOs, 
                                        @exibirOsFechadas, @abrirOsSemFaturamento, @ComPor_OsSemTecnico, @ComPor_BolOcultaFormasPgto, @ComPor_OSEmpresaPadrao, @ComPor_BolAtualizaBoletos, @ComPor_EmpresaPadraoOS,
                                        @ConPor_AlteraFormaPgtoAutomatico, @ConPor_ChaveResidenciaViagem,
                                        @ComPor_PagamentoCartaoAtivo,
                                        @ConPor_ExibeMensagemAberturaOS, @ConPor_MensagemAberturaOS, @ConPor_MensagemSMSConfirmacaoPgto, @ConPor_AssuntoEmailConfirmacaoPgto, @ConPor_MensagemEmailConfirmacaoPgto,
                                        @ConfigPortalListaChave, @ConfigPortalValidaCartaoCredito, @ConfigPortalVisualizaFaturaCartaoVencida, 
                                        @ConfigPortalOS, @ConfigPortalSAC, @ConfigPortalNFE, @ConfigPortalBoleto, @ConfigPortalViagem, @ConfigPortalEventos, @ConfigPortalRastreamento, @ConfigPortalDadosConta, @ConfigPortalCartaoCredito, @ConfigPortalFoneUtil,
                                        @VisualizaDetalhesContrato, @LimiteDiasVisualizaCritica, @ConfigPortalAceite, @ConfigPortalBloqueiaInativos, @LimiteDataRetroativa, @ConfigBoletosAssessoria
                                   )";
                    }

                    // A single command bound to the transaction is reused for every statement;
                    // only CommandText, and inside the loops the parameters, change between
                    // executions.
                    using (SqlCommand cmd = new SqlCommand(string.Empty, conn, trans))
                    {

                        AtualizaBancoScripts.AdicionaMensagemPgtoCartaoPortal(cmd);

                        cmd.Parameters.Add("@servidor", SqlDbType.NVarChar).Value = config.servidorSmtp;
                        cmd.Parameters.Add("@email", SqlDbType.NVarChar).Value = config.email;
                        cmd.Parameters.Add("@nome", SqlDbType.NVarChar).Value = config.nome;
                        cmd.Parameters.Add("@autentica", SqlDbType.Bit).Value = config.autentica;
                        cmd.Parameters.Add("@usuario", SqlDbType.NVarChar).Value = config.usuario;
                        // Encrypted on the way in, matching Funcoes.DescriptografaSenha in
                        // RetornaConfiguracoesUnidade.
                        cmd.Parameters.Add("@senha", SqlDbType.NVarChar).Value = Funcoes.CriptografaSenha(config.senha);
                        cmd.Parameters.Add("@porta", SqlDbType.NVarChar).Value = config.porta;
                        cmd.Parameters.Add("@ssl", SqlDbType.Int).Value = config.ssl;
                        cmd.Parameters.Add("@leitura", SqlDbType.Bit).Value = config.leitura;
                        cmd.Parameters.Add("@copia", SqlDbType.Bit).Value = config.copia;
                        cmd.Parameters.Add("@enviaViagem", SqlDbType.Bit).Value = config.enviaEmailViagem;
                        cmd.Parameters.Add("@emailViagem", SqlDbType.NVarChar).Value = config.emailViagem;
                        cmd.Parameters.Add("@limitaOs", SqlDbType.Bit).Value = config.limitaOs;
                        cmd.Parameters.Add("@entradaConfirmada", SqlDbType.Bit).Value = config.bolEntradaConfirmada;
                        cmd.Parameters.Add("@ocultarInfos", SqlDbType.Bit).Value = config.nfsOcultarInfos;
                        cmd.Parameters.Add("@ocultarLink", SqlDbType.Bit).Value = config.nfsOcultarLink;
                        cmd.Parameters.Add("@exibeBoletoOriginal", SqlDbType.Bit).Value = config.bolExibeOriginal;
                        // @codigo exists only on the UPDATE path. @unidade is added on both paths
                        // because the DELETE statements below need it.
                        if (config.conPorCodigo > 0)
                        {
                            cmd.Parameters.Add("@codigo", SqlDbType.Int).Value = config.conPorCodigo;
                        }
                        cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = config.uniCodigo;
                        cmd.Parameters.Add("@exibeAlteracaoCadastro", SqlDbType.Bit).Value = config.exibeAlteracaoCadastro;
                        // These three e-mail fields are turned from null into "" before saving.
                        cmd.Parameters.Add("@emailAlteracaoCadastro", SqlDbType.NVarChar).Value = config.emailAlteracaoCadastro == null ? "" : config.emailAlteracaoCadastro;
                        cmd.Parameters.Add("@emailSac", SqlDbType.NVarChar).Value = config.emailSac == null ? "" : config.emailSac;
                        cmd.Parameters.Add("@exibeAlteracaoCartao", SqlDbType.Bit).Value = config.exibeAlteracaoCartao;
                        cmd.Parameters.Add("@emailAlteracaoCartao", SqlDbType.NVarChar).Value = config.emailAlteracaoCartao == null ? "" : config.emailAlteracaoCartao;
                        cmd.Parameters.Add("@exibeChavesAvisoViagem", SqlDbType.Bit).Value = config.exibeChavesAvisoViagem;
                        cmd.Parameters.Add("@enviarAvisoAberturaOs", SqlDbType.Bit).Value = config.enviarAvisoAberturaOs;
                        cmd.Parameters.Add("@emailOs", SqlDbType.NVarChar).Value = config.emailOs;
                        cmd.Parameters.Add("@exibirOsFechadas", SqlDbType.Bit).Value = config.exibirOsFechadas;
                        cmd.Parameters.Add("@abrirOsSemFaturamento", SqlDbType.Bit).Value = config.abrirOsSemFaturamento;
                        cmd.Parameters.Add("@ComPor_OsSemTecnico", SqlDbType.Bit).Value = config.osSemTecnico;
                        cmd.Parameters.Add("@ComPor_BolOcultaFormasPgto", SqlDbType.Bit).Value = config.bolOcultaFormasPgto;
                        cmd.Parameters.Add("@ComPor_OSEmpresaPadrao", SqlDbType.NVarChar).Value = config.osEmpresaPadrao;
                        cmd.Parameters.Add("@ComPor_BolAtualizaBoletos", SqlDbType.Bit).Value = config.bolAtualizaBoletos;
                        cmd.Parameters.Add("@ComPor_EmpresaPadraoOS", SqlDbType.Bit).Value = config.empresaPadraoOS;
                        cmd.Parameters.Add("@ConPor_ChaveResidenciaViagem", SqlDbType.Bit).Value = config.chaveResidencia;
                        cmd.Parameters.Add("@ComPor_PagamentoCartaoAtivo", SqlDbType.Bit).Value = config.pagamentoCartaoAtivo;

                        cmd.Parameters.Add("@ConPor_ExibeMensagemAberturaOS", SqlDbType.Bit).Value = config.exibeMensagemAbrirOs;
                        cmd.Parameters.Add("@ConPor_MensagemAberturaOS", SqlDbType.NVarChar).Value = config.mensagemAberturaOs ?? string.Empty;

                        cmd.Parameters.Add("@ConPor_AlteraFormaPgtoAutomatico", SqlDbType.Bit).Value = config.atualizaAutomaticoCartao;

                        cmd.Parameters.Add("@ConPor_MensagemSMSConfirmacaoPgto", SqlDbType.NVarChar).Value = config.mensagemSMSConfirmacaoPgto ?? string.Empty;
                        cmd.Parameters.Add("@ConPor_AssuntoEmailConfirmacaoPgto", SqlDbType.NVarChar).Value = config.assuntoEmailConfirmacaoPgto ?? string.Empty;
                        cmd.Parameters.Add("@ConPor_MensagemEmailConfirmacaoPgto", SqlDbType.NVarChar).Value = config.mensagemEmailConfirmacaoPgto ?? string.Empty;

                        // Section switches are stored as 1 or 0 through NVarChar parameters.
                        // ConfigPortalEventos is written from monitoramento, and
                        // BuscarLiberacoesPortal reads that column back into evento.
                        cmd.Parameters.Add("@ConfigPortalAceite", SqlDbType.NVarChar).Value = config.liberacoesPortal.aceiteDigital ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalOS", SqlDbType.NVarChar).Value = config.liberacoesPortal.os ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalSAC", SqlDbType.NVarChar).Value = config.liberacoesPortal.sac ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalNFE", SqlDbType.NVarChar).Value = config.liberacoesPortal.notaFiscal ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalBoleto", SqlDbType.NVarChar).Value = config.liberacoesPortal.boleto ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalViagem", SqlDbType.NVarChar).Value = config.liberacoesPortal.viagem ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalRastreamento", SqlDbType.NVarChar).Value = config.liberacoesPortal.rastreamento ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalContrato", SqlDbType.NVarChar).Value = config.liberacoesPortal.contrato ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalEventos", SqlDbType.NVarChar).Value = config.liberacoesPortal.monitoramento ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalDadosConta", SqlDbType.NVarChar).Value = config.liberacoesPortal.dadosConta ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalCartaoCredito", SqlDbType.NVarChar).Value = config.liberacoesPortal.cartao ? 1 : 0;
                        cmd.Parameters.Add("@ConfigPortalFoneUtil", SqlDbType.NVarChar).Value = config.liberacoesPortal.telefonesUteis ? 1 : 0;
                        cmd.Parameters.Add("@VisualizaDetalhesContrato", SqlDbType.NVarChar).Value = config.visualizaDetalhesContrato ? 1 : 0;
                        cmd.Parameters.Add("@LimiteDiasVisualizaCritica", SqlDbType.NVarChar).Value = config.limiteDiasVisualizaCritica;
                        cmd.Parameters.Add("@ConfigPortalListaChave", SqlDbType.Bit).Value = config.enviaListaChave;
                        cmd.Parameters.Add("@ConfigPortalValidaCartaoCredito", SqlDbType.Bit).Value = config.validaCartaoCredito;
                        cmd.Parameters.Add("@ConfigPortalVisualizaFaturaCartaoVencida", SqlDbType.Bit).Value = config.visualizaFaturaCartaoVencida;

                        cmd.Parameters.Add("@ConfigPortalBloqueiaInativos", SqlDbType.Bit).Value = config.bloqueiaInativos;
                        // A null limit is stored as DBNull; RetornaConfiguracoesUnidade turns a
                        // DateTime.MinValue read back into null.
                        cmd.Parameters.Add("@LimiteDataRetroativa", SqlDbType.DateTime).Value = config.limiteDataRetroativa ?? (object)DBNull.Value;
                        // ocultaBoletosAssessoria is nullable, and null is saved as false.
                        cmd.Parameters.Add("@ConfigBoletosAssessoria", SqlDbType.Bit).Value = config.ocultaBoletosAssessoria ?? false;


                        // For a new configuration, the unit's existing rows are removed first so
                        // the INSERT leaves exactly one row for it. Example: unit 4 with two old
                        // rows and conPorCodigo 0 ends with one new row.
                        if (config.conPorCodigo == 0)
                        {
                            cmd.CommandText = @"DELETE FROM ConfiguracoesPortal WHERE Uni_Codigo = @unidade";
                            cmd.ExecuteNonQuery();
                        }

                        cmd.CommandText = strSQL;
                        cmd.ExecuteNonQuery();

                        // The list is always cleared, then refilled only when bolAtualizaBoletos
                        // is on and a list was given. Turning the flag off therefore empties
                        // ConfiguracoesPortalFormasPagtoNaoAtualiza for the unit.
                        cmd.CommandText = @"DELETE FROM ConfiguracoesPortalFormasPagtoNaoAtualiza WHERE Unidade = @unidade";
                        cmd.ExecuteNonQuery();

                        if (config.bolAtualizaBoletos && config.formasPagamentoNaoAtualiza != null)
                        {
                            config.formasPagamentoNaoAtualiza.ForEach(fp =>
                            {
                                // Clearing and re-adding on each pass leaves exactly
                                // @CodFormaPagto and @unidade on the command. The DELETE after the
                                // loop needs only @unidade, which is still present.
                                cmd.Parameters.Clear();
                                cmd.CommandText = @"INSERT INTO ConfiguracoesPortalFormasPagtoNaoAtualiza (Unidade, CodFormaPagto) VALUES (@unidade, @CodFormaPagto)";
                                cmd.Parameters.AddWithValue("@CodFormaPagto", fp.codigo);
                                cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = config.uniCodigo;
                                cmd.ExecuteNonQuery();
                            });
                        }

                        // Same clear-and-refill rule for hidden forms, controlled by
                        // bolOcultaFormasPgto.
                        cmd.CommandText = @"DELETE FROM ConfiguracoesPortalFormasPagto WHERE Unidade = @unidade";
                        cmd.ExecuteNonQuery();

                        if (config.bolOcultaFormasPgto && config.formasPagamentoOcultas != null)
                        {
                            config.formasPagamentoOcultas.ForEach(fp =>
                            {
                                cmd.Parameters.Clear();
                                cmd.CommandText = @"INSERT INTO ConfiguracoesPortalFormasPagto (Unidade, CodFormaPagto) VALUES (@unidade, @CodFormaPagto)";
                                cmd.Parameters.AddWithValue("@CodFormaPagto", fp.codigo);
                                cmd.Parameters.Add("@unidade", SqlDbType.Int).Value = config.uniCodigo;
                                cmd.ExecuteNonQuery();
                            });
                        }
                    }

                    // Commit makes the configuration row and both payment-form lists visible
                    // together.
                    trans.Commit();
                    trans.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends a fixed test message through Email.EnviarEmailSemUsuarioService, with the
        /// configured address passed as both the recipient and the next argument. Returns that
        /// call's result, or false without sending when the address is the empty string.
        /// </summary>
        public static bool EnviarEmailTestePortal(Portal.ConfiguracoesTestarEmail testarEmail)
        {

            string para = string.Empty;
            string email = testarEmail.email;
            bool copia = testarEmail.copia;
            string assunto = "Teste de Envio de Email - Portal do Cliente";
            string mensagem = "Olá<br>Seu remetente de e-mail foi configurado com sucesso!<b><b>";
            para = email;
            string nome = testarEmail.nome;

            if (copia)
            {
                para = email;
            }
            if (email != "")
            {
                // nome is trimmed here, so the request must carry a non-null name.
                return Email.EnviarEmailSemUsuarioService(para, email, assunto, mensagem, nome.Trim());
            }

            return false;
        }

        /// <summary>
        /// Checks that the given company code exists for the unit by counting Empresas rows through
        /// Funcoes.Pesquisa with the two parameters; any count above zero returns true.
        /// </summary>
        public static bool ValidaEmpresaPadrao(int uniCodigo, string empresaPadrao)
        {
            var parms = new SqlParameter[] {
                new SqlParameter("@CodEmpresa", empresaPadrao),
                new SqlParameter("@Unidade", uniCodigo)
            };

            if (Convert.ToInt32(Funcoes.Pesquisa("COUNT(1)", "Empresas", parms, false)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tells whether the customer has an open service order created through the portal. Orders
        /// whose observation starts with the travel-notice prefix are not counted. Query errors are
        /// not caught here.
        /// </summary>
        public static bool VerificaPossuiOsAbertaPortal(int codigoCliente)
        {
            using (SqlConnection conn = new SqlConnection(Funcoes.ConnString()))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand())
                {
                    // In SQL Server, SUBSTRING with start 0 returns one character fewer than the
                    // length, here the first 19. That is exactly the length of 'Aviso de viagem
                    // de:'. A row with NULL Observações makes the <> test unknown, so it is left
                    // out of the count.
                    cmd.CommandText = @"
                        SELECT COUNT(1) Qntd
                        FROM OSs 
                        WHERE 
                            Cliente = @CodCliente 
                            And Usuário = 'Portal'
                            And Status = 'A'
                            And SUBSTRING(Observações,0,20) <> 'Aviso de viagem de:'
                    ";
                    cmd.Connection = conn;
                    cmd.Parameters.AddWithValue("@CodCliente", codigoCliente);
                    using (SqlDataReader dtr = cmd.ExecuteReader())
                    {
                        if (dtr.Read())
                        {
                            // COUNT(1) without GROUP BY returns one row even when nothing matches,
                            // so the answer comes from this branch: 0 gives false and 3 gives
                            // true.
                            return Convert.ToInt32(Funcoes.Nz(Funcoes.DbNull(dtr, "Qntd"), "0")) > 0;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }


    }
}
