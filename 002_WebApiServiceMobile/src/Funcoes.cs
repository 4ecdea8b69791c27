/*
 * Static helpers that the rest of the web API calls: accent and digit filtering, date truncation,
 * check digits, reversible character-shift encodings, single-value SQL lookups, sequential number
 * allocation, schema upgrades, folder resolution and calls to remote version endpoints. Every
 * method here that opens its own SqlConnection gets the string from ConnString, which reads the
 * Web.config app settings on each call and rewrites them on first use, so even a plain lookup can
 * cause a config save. The lookup family (Pesquisa, dSUM, DCount, dMax) returns the requested
 * expression as a column named Dado and reads it from the first row through DbNull, which turns
 * SQL NULL into a C# null. The number allocators read a counter kept in DadosEntidades, step past
 * values already in use and write the result back. Overloads that take a connection and
 * transaction do all of this inside the caller's transaction, so it commits or rolls back with the
 * caller's work.
 */
using System;
using FluorineFx;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using WebApiServiceMobile;
using WebApiServiceMobile.Constants;
using WebApiServiceMobile.Handlers;
using System.Configuration;
using System.Reflection;
using System.Web.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Drawing;
using System.Net;
using System.Globalization;
using ICSharpCode.SharpZipLib.Zip;
using RestSharp;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.VisualBasic;
using WebApiServiceMobile.Models;
using static WebApiServiceMobile.Models.OSOrdemServico;
using System.Text.RegularExpressions;

/// <summary>
/// The RemotingService attribute from FluorineFx marks the class for remoting. Every method is
/// static and no static fields are declared, so calls share state only through the config files and
/// the database they touch.
/// </summary>
[RemotingService]
public class Funcoes
{
    /// <summary>
    /// Replaces each accented character in comAcentos with the character at the same index in
    /// semAcentos, one Replace pass per pair. For example, "Ação" becomes "Acao". Characters not in
    /// the list, such as "ñ", pass through unchanged. A null texto throws NullReferenceException on
    /// the first Replace.
    /// </summary>
    public static string removeAcentos(string texto)
    {
        // Both strings are 46 characters long and are matched by position. Adding a character to
        // one string without adding its counterpart at the same index in the other shifts every
        // later mapping, or makes semAcentos[i] throw.
        string comAcentos = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
        string semAcentos = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

        for (int i = 0; i < comAcentos.Length; i++)
        {
            texto = texto.Replace(comAcentos[i].ToString(), semAcentos[i].ToString());
        }
        return texto;
    }

    /// <summary>
    /// Builds a System.Drawing image from raw bytes, such as a photo read from the database. Any
    /// failure, including a null array or bytes that are not a supported image format, is logged
    /// and turned into a null return, so callers must check for null.
    /// </summary>
    public static System.Drawing.Image ConverteArrayParaImage(byte[] array)
    {
        try
        {
            // The MemoryStream is not disposed here because GDI+ keeps reading from the stream for
            // the lifetime of an image loaded with Image.FromStream.
            MemoryStream ms = new MemoryStream(array);
            return System.Drawing.Image.FromStream(ms);
        }
        catch (Exception ex)
        {
            // Logs under this method's name and declaring type through LogHandler, then swallows
            // the exception.
            LogHandler.WriteErrorLog(MethodInfo.GetCurrentMethod().Name, ex.Message,
                MethodInfo.GetCurrentMethod().DeclaringType.Name);
            return null;
        }
    }

    /// <summary>
    /// Turns a date into a text bound for a SQL range filter: inicial true gives the start of the
    /// day, false gives its last whole second. For example, 2024-03-05 14:10 with inicial false
    /// gives "2024/03/05 23:59:59". The time part of data is always discarded.
    /// </summary>
    public static string truncarData(DateTime data, bool inicial)
    {
        try
        {
            if (inicial)
            {
                // In a custom .NET format string, "/" is the current culture's date separator, so
                // under a culture that uses "-" or "." the output changes to match.
                return string.Format("{0:yyyy/MM/dd}", data) + " 00:00:00";
            }
            else
            {
                return string.Format("{0:yyyy/MM/dd}", data) + " 23:59:59";
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + "\ntruncarData");
        }
    }

    /// <summary>
    /// Same as the DateTime overload, but a null data formats as an empty string, so the result is
    /// just " 00:00:00" or " 23:59:59".
    /// </summary>
    public static string truncarData(DateTime? data, bool inicial)
    {
        try
        {
            if (inicial)
            {
                return string.Format("{0:yyyy/MM/dd}", data) + " 00:00:00";
            }
            else
            {
                return string.Format("{0:yyyy/MM/dd}", data) + " 23:59:59";
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + "\ntruncarData");
        }
    }

    /// <summary>
    /// Keeps the time part, e.g. "2024/03/05 14:10:00", and returns an empty string for null. The
    /// "/" is the culture's date separator, as in the other overloads.
    /// </summary>
    public static string truncarData(DateTime? data)
    {
        return string.Format("{0:yyyy/MM/dd HH:mm:ss}", data);
    }

    /// <summary>
    /// DateTime version of truncarData: gives either midnight or the last whole second of the same
    /// day. Kind is preserved because both results start from data.Date.
    /// </summary>
    public static DateTime TruncarDateTime(DateTime data, bool inicial)
    {
        try
        {
            if (inicial)
            {
                return data.Date;
            }
            else
            {
                // 863,990,000,000 ticks of 100 ns are 86,399 s. Added to midnight, this gives
                // 23:59:59.0, the same end time the string overload writes.
                return data.Date.AddTicks(863990000000);
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + "\ntruncarDateTime");
        }
    }

    /// <summary>
    /// Maps 1–12 to the Portuguese month name. Any other value, including 0 or 13, returns an empty
    /// string, not an exception.
    /// </summary>
    public static string nomeMes(int mes)
    {
        string nomeMes = "";

        switch (mes)
        {
            case 1:
                nomeMes = "Janeiro";
                break;
            case 2:
                nomeMes = "Fevereiro";
                break;
            case 3:
                nomeMes = "Março";
                break;
            case 4:
                nomeMes = "Abril";
                break;
            case 5:
                nomeMes = "Maio";
                break;
            case 6:
                nomeMes = "Junho";
                break;
            case 7:
                nomeMes = "Julho";
                break;
            case 8:
                nomeMes = "Agosto";
                break;
            case 9:
                nomeMes = "Setembro";
                break;
            case 10:
                nomeMes = "Outubro";
                break;
            case 11:
                nomeMes = "Novembro";
                break;
            case 12:
                nomeMes = "Dezembro";
                break;
        }

        return nomeMes;
    }

    /// <summary>
    /// Reads the BloquearProdutosSemAtualização flag with a company-over-unit priority. A non-null
    /// value on the Empresas row wins even when it is 0. Only when that row is missing or its
    /// column is NULL is the Unidades row consulted, and 0 is returned when both are absent.
    /// </summary>
    public static int GetConfigBloquearProdutos(int codEmpresa, int codUnidade)
    {
        object bloquearPeloClienteObject = Pesquisa("BloquearProdutosSemAtualização", "Empresas", $"codEmpresa={codEmpresa}");

        if (bloquearPeloClienteObject != null && bloquearPeloClienteObject != DBNull.Value)
        {
            return Convert.ToInt32(bloquearPeloClienteObject);
        }

        // Pesquisa returns null both for a missing row and for SQL NULL, so this fallback runs in
        // either case.
        object bloquearPelaUnidadeObject = Pesquisa("BloquearProdutosSemAtualização", "Unidades", $"codUnidade={codUnidade}");

        if (bloquearPelaUnidadeObject != null && bloquearPelaUnidadeObject != DBNull.Value)
        {
            return Convert.ToInt32(bloquearPelaUnidadeObject);
        }

        return 0;
    }

    /// <summary>
    /// Runs SELECT SUM over the given expression, table and WHERE text, and returns the total, or
    /// null when no row matches. An empty filtro leaves a bare WHERE, which SQL Server rejects, so
    /// callers must always pass a condition.
    /// </summary>
    public static object dSUM(string campo, string tabela, string filtro)
    {
        SqlConnection con;
        SqlCommand com;
        SqlDataReader rd;
        object funcRet = null;
        string sql;

        sql = "SELECT SUM(" + campo + ") As Dado FROM " + tabela + " WHERE " + filtro;
        try
        {
            using (con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (com = new SqlCommand("", con))
                {
                    com.CommandText = sql;
                    using (rd = com.ExecuteReader())
                    {
                        // An aggregate without GROUP BY always yields exactly one row, so Read is
                        // called without checking HasRows. SUM over zero rows gives NULL, which
                        // DbNull turns into null.
                        rd.Read();
                        funcRet = DbNull(rd, "Dado");
                    }
                }
            }
            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Allocates the next budget number, shared by every company with the same Conciliadora. The
    /// counter is kept as text in the DadosEntidades row with CodEntidade 12 whose Descreve holds
    /// that conciliadora code. It is incremented, skipped past numbers already present in
    /// Orçamentos for those companies, and then written back.
    /// </summary>
    public static int addNumOrcamento(int empresa)
    {
        try
        {
            // Convert.ToInt32 turns a null result (no company row or NULL column) into 0, so the
            // counter lookup then searches for Descreve '0'.
            int codconcilidora = Convert.ToInt32(Pesquisa("Conciliadora", "Empresas", "CodEmpresa=" + empresa));
            // When the counter row is missing, Pesquisa returns null and ToString throws. That
            // exception surfaces through the catch below with the message and source joined.
            int numorcamento = Convert.ToInt32(Pesquisa("Codigo", "DadosEntidades", "CodEntidade=12 And Descreve='" + codconcilidora + "'").ToString().Trim());
            numorcamento++;
            bool esteNumeroExiste = false;
            // The loop ends at the first free number: Pesquisa returns null when no budget
            // matches, and Convert.ToInt32(null) is 0. For example, if the counter holds 41 and
            // budgets 42 and 43 exist, the result is 44.
            while (!esteNumeroExiste)
            {
                if (Convert.ToInt32(Pesquisa("CodInterno", "Orçamentos", "NumOrçamento=" + numorcamento + " And Empresa In (Select CodEmpresa From Empresas Where Conciliadora=" + codconcilidora + ")")) == 0)
                    esteNumeroExiste = true;
                else
                    numorcamento++;
            }

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand sqlCmd = new SqlCommand())
                {
                    sqlCmd.Connection = con;
                    // Writes the chosen number back as text, so the next call starts after it.
                    // This update uses a separate connection from the lookups above, and no
                    // transaction is involved.
                    sqlCmd.CommandText = "Update DadosEntidades Set Codigo='" + numorcamento + "' Where CodEntidade=12 And Descreve='" + codconcilidora + "'";
                    sqlCmd.ExecuteNonQuery();
                }
            }

            return numorcamento;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Returns the Unidade of the given company. ExecuteScalar yields null when no company matches,
    /// and Convert.ToInt32 turns that into 0, so an unknown company reads as unit 0 instead of
    /// throwing.
    /// </summary>
    public static int RetornaCodUnidade(int CodEmpresa)
    {
        try
        {
            int codUnidade = 0;
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                codUnidade = Convert.ToInt32(new SqlCommand("SELECT Unidade FROM Empresas WHERE CodEmpresa=" + CodEmpresa, con).ExecuteScalar());
            }
            return codUnidade;
        }
        catch (Exception x)
        {
            throw new Exception(x.Source + " - " + x.Message);
        }
    }

    /// <summary>
    /// Substitutes valorNulo only for a C# null. A DBNull.Value passes through unchanged, so values
    /// coming straight from a reader need DbNull first. The lookups here already return null for
    /// SQL NULL.
    /// </summary>
    public static object Nz(object valor, string valorNulo)
    {
        return (valor == null ? valorNulo : valor);
    }

    /// <summary>
    /// Remove os acentos
    /// </summary>
    /// <param name="text">Texto com acentos</param>
    /// <returns>Texto sem os acentos</returns>

    public static string RemoveDiacriticsAndSpecialChars(string text)
    {
        // Decomposing to FormD splits an accented letter into its base letter plus a combining
        // mark. Dropping NonSpacingMark characters then leaves the base letter: "ç" becomes "c"
        // and "ã" becomes "a".
        string normalizedText = text.Normalize(NormalizationForm.FormD);
        StringBuilder stringBuilder = new StringBuilder();

        foreach (char c in normalizedText)
        {
            UnicodeCategory category = char.GetUnicodeCategory(c);
            if (category != UnicodeCategory.NonSpacingMark)
            {
                stringBuilder.Append(c);
            }
        }

        // After the marks are gone, only letters, digits and the plain space survive. Punctuation,
        // tabs and line breaks are removed rather than turned into spaces, so "São-Paulo, SP"
        // becomes "SaoPaulo SP". The result stays in decomposed form, without the marks.
        string result = new string(
            stringBuilder.ToString()
                .Where(c => char.IsLetterOrDigit(c) || c == ' ')
                .Select(c => char.IsLetterOrDigit(c) ? c : ' ')
                .ToArray()
        );

        return result;
    }

    /// <summary>
    /// Keeps every character for which char.IsDigit is true. This includes decimal digits from
    /// other Unicode scripts, which limpaLetras and RemoveCaracteresCPFCNPJ drop because they
    /// accept only ASCII 0–9. A null input throws on the foreach.
    /// </summary>
    public static string KeepDigits(string input)
    {
        StringBuilder result = new StringBuilder();

        foreach (char c in input)
        {
            if (char.IsDigit(c))
            {
                result.Append(c);
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Returns the main database connection string, built by validaConexaoCriptografada. When that
    /// returns an empty string, this method never returns: it refreshes the named config sections
    /// and throws, asking the user to log in again, or throws a support message when
    /// AppSettings.config is absent. multiplosDataReader ends up as MultipleActiveResultSets only
    /// in the string built from the split settings.
    /// </summary>
    public static string ConnString(bool multiplosDataReader = false)
    {
        string conexao = validaConexaoCriptografada(multiplosDataReader);
        if (conexao != "")
        {
            return conexao;
        }

        // The search uses FileExists, which treats the name as a pattern inside the application
        // base folder.
        if (FileExists(AppDomain.CurrentDomain.BaseDirectory, "AppSettings.config"))
        {
            // RefreshSection makes the next ConfigurationManager read go back to disk for each
            // named section, so values changed on disk are picked up on the retry that the
            // exception below asks for.
            ConfigurationManager.RefreshSection("OS");
            ConfigurationManager.RefreshSection("SAC");
            ConfigurationManager.RefreshSection("NFE");
            ConfigurationManager.RefreshSection("BOLETO");
            ConfigurationManager.RefreshSection("EVENTOS");
            ConfigurationManager.RefreshSection("RASTREAMENTO");
            ConfigurationManager.RefreshSection("COMUNICACAO");
            ConfigurationManager.RefreshSection("DADOS_CONTA");
            ConfigurationManager.RefreshSection("TELEFONES_UTEIS");
            ConfigurationManager.RefreshSection("DOCUMENTOS_UTEIS");
            ConfigurationManager.RefreshSection("Versao");
            ConfigurationManager.RefreshSection("pastaPDF");
            ConfigurationManager.RefreshSection("connString");
            throw new Exception("Estruturas de conexão com o banco de dados atualizados, tente realizar o login novamente");
        }
        else
        {
            throw new Exception("Não foi possível obter os dados da conexão com o banco. Arquivo AppSettings não pode ser encontrado. Entre em contato com o suporte!");
        }
    }

    /// <summary>
    /// Deletes one appSettings key and saves. The file is written only when the key was present, so
    /// calling this for an absent key is a no-op. ConfigurationManager.AppSettings is refreshed so
    /// later reads in this process no longer see the key.
    /// </summary>
    public static void RemoveTagAppSettings(string item, System.Configuration.Configuration config = null)
    {
        if (config == null)
        {
            // Without a config argument, this needs a live HTTP request, because the path comes
            // from HttpContext.Current. Outside a request, HttpContext.Current is null and this
            // line throws.
            config = WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request
                            .ApplicationPath);
        }
        if (config.AppSettings.Settings[item] != null)
        {
            config.AppSettings.Settings.Remove(item);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }

    /// <summary>
    /// Adds five firebasePortal* appSettings keys with the preset values shown, skipping any key
    /// that already exists, so existing values are never overwritten.
    /// </summary>
    public static void AdicionarAppSettingsFirebaseTags()
    {
        var config = WebConfigurationManager.OpenWebConfiguration(System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath);
        if (config.AppSettings.Settings["firebasePortalProjectId"] == null)
        {
            config.AppSettings.Settings.Add("firebasePortalProjectId", "<FIREBASE_PROJECT_ID>");
        }
        if (config.AppSettings.Settings["firebasePortalPrivateKeyId"] == null)
        {
            config.AppSettings.Settings.Add("firebasePortalPrivateKeyId", "<FIREBASE_PRIVATE_KEY_ID>");
        }
        if (config.AppSettings.Settings["firebasePortalPrivateKey"] == null)
        {
            config.AppSettings.Settings.Add("firebasePortalPrivateKey", "<FIREBASE_PRIVATE_KEY>");
        }
        if (config.AppSettings.Settings["firebasePortalClientEmail"] == null)
        {
            config.AppSettings.Settings.Add("firebasePortalClientEmail", "<FIREBASE_CLIENT_EMAIL>");
        }
        if (config.AppSettings.Settings["firebasePortalClientId"] == null)
        {
            config.AppSettings.Settings.Add("firebasePortalClientId", "<FIREBASE_CLIENT_ID>");
        }

        // Saves even when nothing was added. With ConfigurationSaveMode.Modified, only changed
        // settings are written, and the refresh makes ConfigurationManager see the new keys in
        // this process.
        config.Save(ConfigurationSaveMode.Modified);
        ConfigurationManager.RefreshSection("appSettings");
    }

    /// <summary>
    /// Resolves the connection string from appSettings and migrates the storage format on first
    /// use. When usuarioBanco and senhaBanco exist, it assembles the string from the split keys.
    /// Otherwise it takes the single connString value, replaces it with split keys holding a
    /// Base64-encoded user and password, saves the file and returns the original string. A missing
    /// connString key or one of the split keys throws NullReferenceException on .Value.
    /// </summary>
    private static string validaConexaoCriptografada(bool multiplosDataReader = false)
    {
        System.Configuration.Configuration appconfig = WebConfigurationManager.OpenWebConfiguration(System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath);
        // Runs on every call, so each connection request also removes a leftover pastaArquivos
        // key, which saves the config when that key is present.
        RemoveTagAppSettings("pastaArquivos", appconfig);
        // Both encoded keys must be present to use the split form. With only one of them, the
        // method takes the migration branch, which then needs the connString key.
        if (appconfig.AppSettings.Settings["usuarioBanco"] != null &&
            appconfig.AppSettings.Settings["senhaBanco"] != null)
        {
            // Verbatim string: the line breaks and indentation become part of the connection
            // string between the semicolons. {4} inserts the leftover options kept in
            // configDefault, and MultipleActiveResultSets formats the bool as True or False.
            var connString = string.Format(@"Data Source={0};
                                Initial Catalog={1};
                                User ID={2};
                                Password={3};
                                {4};
                                MultipleActiveResultSets={5}",
                appconfig.AppSettings.Settings["servidor"].Value,
                appconfig.AppSettings.Settings["database"].Value,
                descriptografaConexao(appconfig.AppSettings.Settings["usuarioBanco"].Value),
                descriptografaConexao(appconfig.AppSettings.Settings["senhaBanco"].Value),
                appconfig.AppSettings.Settings["configDefault"].Value,
                multiplosDataReader
            );
            return connString;
        }
        else
        {
            // Splitting on ';' assumes no value contains a semicolon; a password with one would be
            // cut at that point.
            var connArr = appconfig.AppSettings.Settings["connString"].Value.Split(';');
            // Each part is found by substring match, and its prefix is removed by exact text. Keys
            // must therefore be written as "User ID=", "Password=", "Data Source=" and "Initial
            // Catalog=" with no spaces around "=", otherwise the prefix remains in the stored
            // value. If any of the four parts is missing, First throws InvalidOperationException.
            string usuarioConBanco = connArr.First(x => x.Contains("User ID")).ToString().Replace("User ID=", "");
            string senhaConBanco = connArr.First(x => x.Contains("Password")).ToString().Replace("Password=", "");
            string servidorBanco = connArr.First(x => x.Contains("Data Source")).ToString().Replace("Data Source=", "");
            string databaseBanco = connArr.First(x => x.Contains("Initial Catalog")).ToString().Replace("Initial Catalog=", "");
            string initialConfig = appconfig.AppSettings.Settings["connString"].Value;
            // Everything that is not one of the four parts, such as timeouts or pooling options,
            // is kept, re-joined with ';' and stored as configDefault, so those options survive
            // the migration.
            var outrasConfig = connArr.Where(x => !x.Contains("User ID") && !x.Contains("Password") && !x.Contains("Data Source") && !x.Contains("Initial Catalog")).ToList();
            string outrasConfigString = string.Join(";", outrasConfig);
            // The old connString key is removed in the same save that adds the split keys. After
            // this call, the next call takes the split branch.
            appconfig.AppSettings.Settings.Remove("connString");
            appconfig.AppSettings.Settings.Add("servidor", servidorBanco);
            appconfig.AppSettings.Settings.Add("database", databaseBanco);
            appconfig.AppSettings.Settings.Add("usuarioBanco", criptografaConexao(usuarioConBanco));
            appconfig.AppSettings.Settings.Add("senhaBanco", criptografaConexao(senhaConBanco));
            appconfig.AppSettings.Settings.Add("configDefault", outrasConfigString);
            appconfig.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // The first call returns the unchanged original string, which carries whatever
            // MultipleActiveResultSets setting it had, not the multiplosDataReader argument.
            return initialConfig;
        }
    }

    /// <summary>
    /// Base64-decodes a stored value as ASCII and then turns each two-character sequence
    /// backslash-n into a real line break, so multi-line text can be kept on one config line.
    /// Invalid Base64 throws FormatException.
    /// </summary>
    public static string DescriptografarUtilitarios(string value)
    {
        byte[] b = Convert.FromBase64String(value);
        var retorno = System.Text.Encoding.ASCII.GetString(b).Replace("\\n", "\n");
        return retorno;
    }

    /// <summary>
    /// Stores a value as Base64 over its ASCII bytes; descriptografaConexao reverses it. Characters
    /// outside ASCII become '?' during encoding and cannot be recovered.
    /// </summary>
    private static string criptografaConexao(string conexao)
    {
        var resultado = Convert.ToBase64String(Encoding.ASCII.GetBytes(conexao));
        return resultado;
    }

    /// <summary>
    /// Inverse of criptografaConexao: Base64 to ASCII bytes to string. Invalid Base64 throws
    /// FormatException.
    /// </summary>
    private static string descriptografaConexao(string conexao)
    {
        byte[] b = Convert.FromBase64String(conexao);
        var resultado = System.Text.Encoding.ASCII.GetString(b);
        return resultado;
    }

    /// <summary>
    /// Reads a named column and returns null for DBNull.Value, so callers can use the null checks
    /// and Convert calls that treat null as 0 or empty.
    /// </summary>
    public static object DbNull(IDataReader reader, string column)
    {
        try
        {
            object value = reader[column];
            return value == DBNull.Value ? null : value;
        }
        catch (Exception x)
        {
            // Rethrows with only the message, so the original exception type, such as
            // IndexOutOfRangeException for an unknown column name, is lost to callers.
            throw new Exception(x.Message);
        }
    }

    /// <summary>
    /// DataRow version of the same mapping. An unknown column name raises an ArgumentException,
    /// which is rethrown with only its message.
    /// </summary>
    public static object DbNull(DataRow reader, string column)
    {
        try
        {
            object value = reader[column];
            return value == DBNull.Value ? null : value;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message);
        }
    }

    /// <summary>
    /// True when Convert.ToInt64 accepts the text: optional sign and surrounding whitespace, digits
    /// only, within the long range. Decimals, thousands separators, "" and overflowing values
    /// return false. Convert.ToInt64 returns 0 for a null string, so isNumeric(null) is true.
    /// </summary>
    public static Boolean isNumeric(string texto)
    {
        Boolean retorno = false;
        try
        {
            Convert.ToInt64(texto);
            retorno = true;
        }
        catch (Exception)
        {
            retorno = false;
        }

        return retorno;
    }

    /// <summary>
    /// Shifts every character's code up by 23 using the Visual Basic Asc and Chr functions;
    /// DescriptografaSenha shifts it back. For example, "Abc" (65, 98, 99) becomes "Xyz" (88, 121,
    /// 122). The string is rebuilt one character at a time, and the result is not limited to
    /// printable characters.
    /// </summary>
    public static string CriptografaSenha(String texto)
    {
        int ascii = 0;
        string Ret_Char = "";
        try
        {
            for (int i = 0; i != (texto.Length); i++)
            {
                // Strings.Asc reads characters through the system's ANSI code page when the code
                // is above 127, so the values for accented characters depend on that code page.
                ascii = Convert.ToInt32(Strings.Asc(texto.Substring(i, 1))) + 23;
                Ret_Char = Ret_Char + Strings.Chr(ascii).ToString();
            }

            return Ret_Char;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Inverse of CriptografaSenha: subtracts 23 from each character code. Decoding text that was
    /// not produced by CriptografaSenha can give codes below 0 or control characters.
    /// </summary>
    public static string DescriptografaSenha(String texto)
    {
        int ascii = 0;
        string Ret_Char = "";
        try
        {
            for (int i = 0; i != (texto.Length); i++)
            {
                ascii = Convert.ToInt32(Strings.Asc(texto.Substring(i, 1))) - 23;
                Ret_Char = Ret_Char + Strings.Chr(ascii).ToString();
            }

            return Ret_Char;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    private static string ObterCondicoes(SqlParameter[] parametros)
    {
        if (parametros == null || parametros.Length == 0)
        {
            return string.Empty;
        }

        string condicoes = string.Empty;

        foreach (var parametro in parametros)
        {
            // The first condition gets no separator, and each later one is preceded by " AND ".
            condicoes += string.IsNullOrWhiteSpace(condicoes) ? string.Empty : " AND ";

            condicoes += string.Format(
                "{0} = {1}",
                parametro.ParameterName.Replace("@", string.Empty),
                parametro.ParameterName
            );
        }

        return string.Format("WHERE {0}", condicoes);
    }

    /// <summary>
    /// Parameterised single-value lookup: selects campo aliased as Dado from tabela with the
    /// conditions built from the parameter names, and returns the first row's value. Null means no
    /// row matched or the value is SQL NULL. The NOLOCK hint reads without taking shared locks, so
    /// uncommitted data may be returned. Any failure is rethrown as a plain Exception carrying
    /// message and source.
    /// </summary>
    public static object Pesquisa(string campo, string tabela, SqlParameter[] parametros, bool timeoutMax = false)
    {
        try
        {
            object retorno = null;

            var sql = string.Format(
                "Select {0} As Dado From {1} WITH(NOLOCK) {2}", campo, tabela, ObterCondicoes(parametros)
            );

            using (var con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (var com = new SqlCommand(sql, con))
                {
                    if (parametros != null && parametros.Length != 0)
                    {
                        com.Parameters.AddRange(parametros);
                    }

                    if (timeoutMax)
                    {
                        // int.MaxValue as CommandTimeout is for long-running queries; the default
                        // timeout is 30 seconds.
                        com.CommandTimeout = int.MaxValue;
                    }

                    using (var reader = com.ExecuteReader())
                    {
                        // Returning here leaves the using blocks, which close the reader, command
                        // and connection.
                        if (!reader.HasRows)
                        {
                            return null;
                        }

                        reader.Read();
                        retorno = DbNull(reader, "Dado");
                    }

                    // A SqlParameter can belong to only one command's collection at a time.
                    // Clearing detaches the array's parameters so the caller can pass the same
                    // array to another command.
                    com.Parameters.Clear();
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
    /// Same lookup as the overload above, but it runs on the caller's open connection and inside
    /// its transaction. The connection is left open, so several lookups and updates can run in one
    /// unit of work. The SqlParameter objects stay attached to the disposed command.
    /// </summary>
    public static object Pesquisa(string campo, string tabela, SqlParameter[] parametros, SqlConnection con,
        SqlTransaction trans)
    {
        try
        {
            object retorno = null;

            string sql = string.Format(
                "Select {0} As Dado From {1} WITH(NOLOCK) {2}", campo, tabela, ObterCondicoes(parametros)
            );

            using (var com = new SqlCommand(sql, con, trans))
            {
                if (parametros != null && parametros.Length != 0)
                {
                    com.Parameters.AddRange(parametros);
                }

                using (var reader = com.ExecuteReader())
                {
                    if (!reader.HasRows)
                    {
                        return null;
                    }

                    reader.Read();
                    retorno = DbNull(reader, "Dado");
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
    /// Lookup with a raw SQL filter string, appended after WHERE as given. An empty or whitespace
    /// filtro selects with no WHERE. A null filtro throws on Trim, which is then rethrown like any
    /// other failure. Returns null for no row or SQL NULL.
    /// </summary>
    public static object Pesquisa(string campo, string tabela, string filtro = "", bool timeoutMax = false)
    {
        try
        {
            string sql = "";
            object funcRet = null;

            // The trailing and inner spaces keep the clauses apart, so the filter text needs no
            // leading space.
            sql = string.Format("Select {0} As Dado From {1} WITH(NOLOCK) {2} ",
                campo,
                tabela,
                !string.IsNullOrEmpty(filtro.Trim()) ? string.Format(" Where {0} ", filtro) : string.Empty
            );

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand(sql, con))
                {
                    if (timeoutMax)
                    {
                        com.CommandTimeout = int.MaxValue;
                    }

                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        if (rd.HasRows)
                        {
                            rd.Read();
                            funcRet = DbNull(rd, "Dado");
                        }
                    }
                }
            }
            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Raw-filter lookup on the caller's connection and transaction; the connection is not opened
    /// or closed here. It behaves like the overload above, except that a whitespace-only filtro
    /// still gets a WHERE and fails as invalid SQL.
    /// </summary>
    public static object Pesquisa(string campo, string tabela, string filtro, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            string sql = "";
            object funcRet = null;

            if (!String.IsNullOrEmpty(filtro))
                filtro = "Select " + campo + " As Dado From " + tabela + " WITH(NOLOCK) Where " + filtro;
            else
                filtro = "Select " + campo + " As Dado From " + tabela + " WITH(NOLOCK)";
            sql = filtro;
            using (SqlCommand com = new SqlCommand(sql, con, trans))
            {
                using (SqlDataReader rd = com.ExecuteReader())
                {
                    if (rd.HasRows)
                    {
                        rd.Read();
                        funcRet = DbNull(rd, "Dado");
                    }
                }
            }
            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Runs any SQL text and returns the first column of the first row as a string, or null when
    /// there are no rows. Unlike the other Pesquisa overloads, SQL NULL does not come back as null
    /// here.
    /// </summary>
    public static object Pesquisa(string sql)
    {
        SqlConnection con;
        SqlCommand com;
        SqlDataReader rd;
        object funcRet = null;

        try
        {
            using (con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (com = new SqlCommand(sql, con))
                {
                    using (rd = com.ExecuteReader())
                    {
                        if (rd.HasRows)
                        {
                            rd.Read();
                            // ToString on DBNull.Value gives "", so a NULL first column returns an
                            // empty string. Numbers and dates are formatted with the current
                            // culture.
                            funcRet = rd[0].ToString();
                        }
                    }
                }
            }
            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Runs any SQL text and returns one row's values as an object array, one element per column.
    /// DBNull.Value is kept as it is rather than turned into null.
    /// </summary>
    public static object[] PesquisaComMultiplasColunas(string sql)
    {
        try
        {
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand(sql, con))
                {
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        if (rd.HasRows)
                        {
                            int totalColunas = rd.FieldCount;
                            object[] retorno = new object[totalColunas];

                            // Each row overwrites the same array, so when the query returns
                            // several rows, the values of the last one are returned.
                            while (rd.Read())
                            {
                                for (int i = 0; i < totalColunas; i++)
                                {
                                    retorno[i] = rd.GetValue(i);
                                }
                            }

                            return retorno;
                        }
                    }
                }
            }
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }

        // Reached only when the query returned no rows; the caller gets an empty array, never
        // null.
        return new object[] { };
    }

    /// <summary>
    /// Raw-filter lookup on an already open connection, without a transaction and without the
    /// NOLOCK hint. If the connection has a pending local transaction, SqlClient rejects a command
    /// that is not enlisted in it, so use the transactional overload in that case.
    /// </summary>
    public static object Pesquisa(string campo, string tabela, string filtro, SqlConnection con)
    {
        try
        {
            string sql = "";
            object funcRet = null;

            if (!String.IsNullOrEmpty(filtro))
                filtro = "Select " + campo + " As Dado From " + tabela + " Where " + filtro;
            else
                filtro = "Select " + campo + " As Dado From " + tabela;
            sql = filtro;
            using (SqlCommand com = new SqlCommand(sql, con))
            {
                using (SqlDataReader rd = com.ExecuteReader())
                {
                    if (rd.HasRows)
                    {
                        rd.Read();
                        funcRet = DbNull(rd, "Dado");
                    }
                }
            }
            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Runs SELECT COUNT over the given expression and filter and returns the count as a boxed int.
    /// An empty filtro leaves a bare WHERE that SQL Server rejects.
    /// </summary>
    public static object DCount(string campo, string tabela, string filtro)
    {
        SqlConnection con;
        SqlCommand com;
        SqlDataReader rd;
        object funcRet = null;
        string sql;

        // Count(campo) skips rows where that expression is NULL. Pass "*" to count every matching
        // row.
        sql = "SELECT Count(" + campo + ") As Dado From " + tabela + " Where " + filtro;
        try
        {
            using (con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (com = new SqlCommand(sql, con))
                {
                    using (rd = com.ExecuteReader())
                    {
                        rd.Read();
                        funcRet = DbNull(rd, "Dado");
                    }
                }
            }

            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Builds an SQL IN list from the selected entries of a remoting payload. Each ASObject must
    /// carry "selected" and "codEmpresa". With 3 and 5 selected the result is "(3, 5)". "0" is the
    /// starting value, so none selected gives "(0)", which matches no company.
    /// </summary>
    public static string retornaConciliadas(List<ASObject> empresa)
    {
        string empresas = "0";
        foreach (ASObject empr in empresa)
        {
            if (Convert.ToBoolean(empr["selected"]))
            {
                if (empresas == "0")
                    empresas = empr["codEmpresa"].ToString();
                else
                    empresas = empresas + ", " + empr["codEmpresa"].ToString();
            }
        }

        empresas = "(" + empresas + ")";
        return empresas;
    }

    /// <summary>
    /// Builds an IN list of every company sharing this company's Conciliadora, with spaces inside
    /// the parentheses: [3, 7] gives "( 3, 7 )". An empty list gives "( )", unlike the "(0)"
    /// returned by the list overload above.
    /// </summary>
    public static string RetornaConciliadas(int empresa)
    {
        List<int> listaConciliadas = retornaEmpresasConcilidas(empresa);
        string empresas = "( ";
        for (int i = 0; i < listaConciliadas.Count; i++)
        {
            if (i > 0)
            {
                empresas += ", " + listaConciliadas[i];
            }
            else
            {
                empresas += listaConciliadas[i];
            }
        }

        empresas += " )";
        return empresas;
    }

    #region Planilha

    /// <summary>
    /// Allocates the next worksheet number from the counter row with CodEntidade 16, skipping
    /// numbers already found in ViewAgregaPlanílha, then writes the result back. This uses separate
    /// connections without a transaction. A missing counter row makes ToString on the null lookup
    /// throw, and that is rethrown.
    /// </summary>
    public static int addPlanilha()
    {
        try
        {
            int Planilha = Convert.ToInt32(Pesquisa("Codigo", "DadosEntidades", "CodEntidade=16").ToString().Trim());
            Planilha++;
            // Nz turns the null of a free number into "0", which ends the loop. For example, with
            // the counter at 9 and worksheets 10 and 11 already present, the result is 12.
            while (Convert.ToInt32(Nz(Pesquisa("Planílha", "ViewAgregaPlanílha", "Planílha=" + Planilha), "0").ToString().Trim()) != 0)
            {
                Planilha++;
            }

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand sqlCmd = new SqlCommand())
                {
                    sqlCmd.Connection = con;
                    sqlCmd.CommandText = "Update DadosEntidades Set Codigo='" + Planilha + "' Where CodEntidade=16";
                    sqlCmd.ExecuteNonQuery();
                }
            }

            return Planilha;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Transactional twin of addPlanilha: the lookups and the counter update use the caller's
    /// connection and transaction. A rollback by the caller therefore also undoes the counter
    /// change.
    /// </summary>
    public static int AddPlanilha(SqlConnection con, SqlTransaction trans)
    {
        try
        {
            int Planilha = Convert.ToInt32(Pesquisa("Codigo", "DadosEntidades", "CodEntidade=16", con, trans).ToString().Trim());
            Planilha++;
            while (Convert.ToInt32(Nz(Pesquisa("Planílha", "ViewAgregaPlanílha", "Planílha=" + Planilha, con, trans), "0").ToString().Trim()) != 0)
            {
                Planilha++;
            }

            using (SqlCommand sqlCmd = new SqlCommand("Update DadosEntidades Set Codigo='" + Planilha + "' Where CodEntidade=16", con, trans))
            {
                sqlCmd.ExecuteNonQuery();
            }

            return Planilha;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }
    #endregion

    #region Ordens de Servico
    /// <summary>
    /// Allocates the next service order number per unit, inside the caller's transaction. The
    /// counter is the DadosEntidades row with CodEntidade 51 for this unit. Numbers already used in
    /// OSs by any company of the unit are skipped, and the chosen number is stored back.
    /// </summary>
    public static int AddNumOrdemServico(int codUnidade,SqlConnection con, SqlTransaction trans)
    {
        try
        {
            // Returns an SQL IN list such as "(4, 9)" of the unit's companies, or "(0)" when the
            // unit has none.
            string listaEmpUnidade = retornaEmpresasUnidade( codUnidade,con, trans);
           
            #region Gerador de número
            bool esteNumeroExiste = false;
            // When there is no counter row for the unit, the lookup returns null, which
            // Convert.ToInt32 turns into 0. Numbering then starts at 1, and the UPDATE below
            // matches no row, so nothing is stored.
            int ordem = Convert.ToInt32(Pesquisa("Codigo", "DadosEntidades", "CodEntidade=51 AND Unidade = " + codUnidade, con, trans));
            ordem++;
            while (!esteNumeroExiste)
            {
                // Pesquisa returns null when no order has this number, and Convert.ToInt32(null)
                // is 0, which marks the number as free and ends the loop.
                if (Convert.ToInt32(Pesquisa("Ordem", "OSs", "Ordem = " + ordem + " AND Empresa In " + listaEmpUnidade, con, trans)) == 0)
                    esteNumeroExiste = true;
                else
                    ordem++;
            }
            using (SqlCommand cmd = new SqlCommand("", con, trans))
            {
                // Runs in the caller's transaction, so the new counter value becomes visible to
                // others only when the caller commits.
                cmd.CommandText = $"UPDATE DadosEntidades SET Codigo='{ordem}' WHERE CodEntidade = 51 AND Unidade = {codUnidade}";
                cmd.ExecuteNonQuery();
            }
            #endregion
            return ordem;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Builds an SQL IN list of the unit's company codes on the caller's connection and
    /// transaction. For example, companies 4 and 9 give "(4, 9)". A unit without companies gives
    /// "(0)".
    /// </summary>
    private static string retornaEmpresasUnidade(int codUnidade, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            string empresas = "0";
            using (SqlCommand cmd = new SqlCommand($"SELECT CodEmpresa FROM Empresas WHERE Unidade= {codUnidade}", con, trans))
            {
                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    // The query returns CodEmpresa but the loop reads "codEmpresa".
                    // SqlDataReader's name lookup falls back to a case-insensitive match, so this
                    // still finds the column.
                    while (rd.Read())
                    {
                        if (empresas == "0")
                            empresas = rd["codEmpresa"].ToString();
                        else
                            empresas = empresas + ", " + rd["codEmpresa"].ToString();
                    }
                }
            }

            return "(" + empresas + ")";
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    #endregion

    /// <summary>
    /// Resolves the folder for a unit's files and checks access to it. Unit 0, or a configured path
    /// that normalises to "/", falls back to an Arquivos folder under the site root. When the unit
    /// stores files on S3, the configured path is returned without any disk check. Otherwise the
    /// folder must exist and be listable, or this throws.
    /// </summary>
    public static string RetornaPastaArquivos(int unidade)
    {
        string caminho = NormalizaDiretorio(WebApiServiceMobile.Models.V2.Unidade.BuscarDiretorioArquivosProspect(unidade));

        // The fallback path uses backslashes and needs a live request, since it comes from
        // HttpContext.Current.Server.MapPath.
        if (unidade == 0 || string.Equals(caminho, "/"))
        {
            return HttpContext.Current.Server.MapPath("~") + "\\Arquivos\\";
        }

        try
        {
            // S3Ativo skips both the existence check and the access probe, because the path is
            // then not a local folder.
            bool aws = WebApiServiceMobile.Models.V2.Unidade.BuscarUnidade(unidade).S3Ativo;
            
            // A missing local folder raises an exception whose Source is this assembly, so the
            // catch below passes it on unchanged.
            if (!aws && !Directory.Exists(caminho))
            {
                throw new Exception("Diretório de arquivos não configurado para a unidade informada.");
            }

            // Mono has no ACLs (Directory.GetAccessControl is not supported there): listing the folder checks the same access.
            var directorySecurity = !aws ? Directory.GetFileSystemEntries(caminho) : null;
        }
        catch (Exception ex)
        {
            // Exceptions raised inside the core library, such as an access denial or an
            // unreachable share, are rewrapped with a message about the service lacking access to
            // the file server. The original message is kept at the end.
            if (ex.Source.Equals("mscorlib"))
            {
                throw new Exception(
                    string.Format("O Servidor IntegraService não possui acesso ao servidor de arquivos, entre em contato com o Suporte Exemplo Software. {0}", ex.Message)
                );
            }
            else
            {
                throw ex;
            }

        }

        return caminho;
    }

    /// <summary>
    /// Deletes the TempFiles folder under the application base with all its contents. A missing
    /// folder makes Directory.Delete throw DirectoryNotFoundException.
    /// </summary>
    public static void limpaPastaArquivosTemporarios()
    {
        Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "TempFiles\\", true);
    }

    /// <summary>
    /// Returns the TempRelatorios folder under the application base, creating it when missing. The
    /// path ends with a backslash, so callers can append a file name directly.
    /// </summary>
    public static string RetornaPastaPDF()
    {
        var caminho = AppDomain.CurrentDomain.BaseDirectory + "TempRelatorios\\";

        if (!Directory.Exists(caminho))
        {
            Directory.CreateDirectory(caminho);
        }
        return caminho;
    }

    /// <summary>
    /// Returns TempRelatorios\EspelhoNFSe under the application base, creating both levels if
    /// needed, since CreateDirectory creates missing parents. Unlike RetornaPastaPDF, the path has
    /// no trailing separator, so use Path.Combine.
    /// </summary>
    public static string RetornaPastaEspelhoPdf()
    {
        var caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "TempRelatorios", "EspelhoNFSe");

        if (!Directory.Exists(caminho))
        {
            Directory.CreateDirectory(caminho);
        }

        return caminho;
    }

    /// <summary>
    /// Returns the DiretorioNotasPdf configured for the company in ParametrosNFSe. A missing row or
    /// NULL value makes ToString throw NullReferenceException.
    /// </summary>
    public static string RetornaPastaPDFEspelhoNotasFiscais(int codEmpresa)
    {
        return Pesquisa("DiretorioNotasPdf", "ParametrosNFSe", "CodEmpresa=" + codEmpresa).ToString();
    }

    /// <summary>
    /// Converts backslashes to forward slashes and guarantees one trailing slash. For example,
    /// "C:\Arq" becomes "C:/Arq/" and "//srv/x/" stays unchanged. An empty string throws
    /// ArgumentOutOfRangeException from Substring.
    /// </summary>
    public static string NormalizaDiretorio(string diretorio)
    {
        diretorio = diretorio.Replace("\\", "/");

        if (!diretorio.Substring(diretorio.Length - 1).Equals("/"))
        {
            return diretorio + "/";
        }

        return diretorio;
    }

    /// <summary>
    /// Brings two appSettings into line. It sets Versao to the value in the code when it differs,
    /// and points pastaPDF at ~\TempRelatorios, creating that folder, when the configured folder
    /// does not exist. Both saves write Web.config through the current request's application path,
    /// so a live request is required.
    /// </summary>
    public static void geraEstruturaPastas()
    {
        try
        {
            string versao = "1.0.2";
            if (ConfigurationManager.AppSettings["Versao"] != versao)
            {
                System.Configuration.Configuration aConfig =
                    WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
                aConfig.AppSettings.Settings.Remove("Versao");
                aConfig.AppSettings.Settings.Add("Versao", versao);
                aConfig.Save();
            }
            // A missing pastaPDF key gives null, and Directory.Exists(null) is false, so an absent
            // key is treated the same as a missing folder.
            if (!System.IO.Directory.Exists(System.Configuration.ConfigurationManager.AppSettings["pastaPDF"]))
            {
                System.Configuration.Configuration aConfig =
                    WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
                aConfig.AppSettings.Settings.Remove("pastaPDF");
                aConfig.AppSettings.Settings.Add("pastaPDF", HttpContext.Current.Server.MapPath("~\\TempRelatorios"));
                aConfig.Save();
                if (!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath("~\\TempRelatorios")))
                {
                    System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~\\TempRelatorios"));
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message + " - " + ex.Source);
        }
    }

    /// <summary>
    /// Runs SELECT MAX over the given expression, with or without a filter. The result is null when
    /// no row matches or all values are NULL.
    /// </summary>
    public static object dMax(string campo, string tabela, string filtro)
    {
        try
        {
            string sql = "";
            object funcRet = null;

            if (!String.IsNullOrEmpty(filtro))
                filtro = "SELECT MAX(" + campo + ") AS Dado FROM " + tabela + " WHERE " + filtro;
            else
                filtro = "SELECT MAX(" + campo + ") AS Dado FROM " + tabela;
            sql = filtro;
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.CommandText = sql;
                    com.Connection = con;
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        rd.Read();
                        funcRet = DbNull(rd, "Dado");
                    }
                }
            }
            return funcRet;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Deletes rows from tabela matching the raw filter text. An empty or null filtro deletes every
    /// row of the table. Returns true whenever the statement ran, even when no row matched, and any
    /// failure is rethrown.
    /// </summary>
    public static bool Excluir(string tabela, string filtro)
    {
        try
        {
            string sql = "";
            if (!String.IsNullOrEmpty(filtro))
                filtro = "DELETE " + tabela + " WHERE " + filtro;
            else
                filtro = "DELETE " + tabela;
            sql = filtro;
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.CommandText = sql;
                    com.Connection = con;
                    com.ExecuteNonQuery();
                }
            }
            return true;
        }
        catch (Exception x)
        {
            throw new Exception(x.Message + " - " + x.Source);
        }
    }

    /// <summary>
    /// Left-pads the decimal form of number with zeros up to width: (7, 3) gives "007". A number
    /// already at least width long is unchanged. For a negative number, the zeros go before the
    /// sign: (-5, 3) gives "0-5".
    /// </summary>
    public static string PadLeft(int number, int width)
    {

        string text = number + "";
        while (text.Length < width)
            text = "0" + text;

        return text;
    }

    /// <summary>
    /// Modulo-11 check digit. Digits are weighted from the rightmost leftward, the weights cycle
    /// between 2 and baseCalculo, and the digit is 11 minus the remainder of the sum. A result of
    /// 10 or 11 is replaced by valorPadrao. codigo must contain only digits, or Convert.ToInt32
    /// throws FormatException.
    /// </summary>
    public static string digitoVerificador11(string codigo, Boolean aproveitamentoTotal, string valorPadrao, int baseCalculo, bool ordemAscendente)
    {
        string digitoVerificador = "";
        // Ascending order gives weights 2, 3, …, baseCalculo, then 2 again. Descending starts at
        // baseCalculo and counts down to 2.
        int pesoInicio = ordemAscendente ? 2 : baseCalculo;
        int pesoFim = ordemAscendente ? baseCalculo : 2;
        int peso = pesoInicio;
        int soma = 0;

        for (int i = codigo.Length - 1; i >= 0; i--)
        {

            soma = soma + (Convert.ToInt32(codigo[i].ToString()) * peso);

            // Example, "123" with baseCalculo 9 ascending: 3×2 + 2×3 + 1×4 = 16. Then 16 mod 11 =
            // 5, and 11 − 5 = 6, so the digit is "6".
            if (peso == pesoFim)
            {
                peso = pesoInicio;
            }
            else
            {
                if (ordemAscendente)
                {
                    peso++;
                }
                else
                {
                    peso--;
                }
            }
        }

        // soma % 11 ranges 0–10, so this yields 1–11. Remainder 0 or 1 gives 11 or 10, which the
        // check below replaces.
        digitoVerificador = (11 - (soma % 11)).ToString();
        if (digitoVerificador == "0" || Convert.ToInt32(digitoVerificador) > 9)
        {
            digitoVerificador = valorPadrao;
        }
        if (aproveitamentoTotal)
        {
            if (soma % 11 == 0 || soma % 11 == 1)
            {
                digitoVerificador = valorPadrao;
            }
        }


        return digitoVerificador;
    }

    /// <summary>
    /// Modulo-10 check digit. Starting from the rightmost digit, weights alternate 2, 1, 2, …; any
    /// product above 9 is replaced by the sum of its two digits. The result is how far the total is
    /// from the next multiple of 10. codigo must contain only digits.
    /// </summary>
    public static int digitoVerificador10(string codigo)
    {

        int peso = 2;
        int resto = 0;
        int soma =0;

        for (int i = codigo.Length - 1; i >= 0; i--)
        {

            resto = (Convert.ToInt32(codigo[i].ToString()) * peso);
            // A product above 9 can only be 10–18, since the weight is at most 2, so adding its
            // two digits gives 1–9. For example, 7×2 = 14 becomes 1 + 4 = 5.
            if (resto > 9)
            {
                resto = (Convert.ToInt32(resto.ToString()[0].ToString())) + (Convert.ToInt32(resto.ToString()[1].ToString()));
            }
            soma = soma + resto;

            if (peso == 2)
            {
                peso = 1;
            }
            else
            {
                peso = 2;
            }
        }

        // Example, "12": 2×2 + 1×1 = 5, and 5 + 10 − (15 mod 10) − 5 = 5, so the digit is 5. A
        // total that is already a multiple of 10, as for "123" (6 + 2 + 2 = 10), gives 0.
        if (soma % 10 != 0)
        {
            resto = soma + 10 - ((soma + 10) % 10) - soma;
        }
        else
        {
            resto = 0;
        }

        return resto;
    }

    /// <summary>
    /// Walks the public fields (not properties) of obj and replaces null string fields with "". For
    /// a struct passed in, the changes land on the boxed copy that is returned. The caller must use
    /// the return value, because the original struct variable is not touched.
    /// </summary>
    public static object RetiraParametrosNulos(object obj)
    {
        foreach (var propertyInfo in obj.GetType().GetFields())
        {
            if (propertyInfo.GetValue(obj) == null)
            {
                if (propertyInfo.FieldType.Name == TypeCode.String.ToString())
                {
                    propertyInfo.SetValue(obj, Convert.ToString(""));
                }
                else if (propertyInfo.FieldType.Name == TypeCode.Int32.ToString())
                {
                    propertyInfo.SetValue(obj, Convert.ToInt32(0));
                }
                else if (propertyInfo.FieldType.Name == TypeCode.Boolean.ToString())
                {
                    propertyInfo.SetValue(obj, Convert.ToBoolean(false));
                }
                else if (propertyInfo.FieldType.Name == TypeCode.Char.ToString())
                {
                    propertyInfo.SetValue(obj, Convert.ToChar(""));
                }
            }
        }
        return obj;
    }

    /// <summary>
    /// Builds an SQL-authentication connection string from the ConexãoSigma row for a unit. Any
    /// value of unidade at or below 0 takes the first row with no filter. The result is "" when no
    /// row is found, the server is empty, or any error occurs, so callers cannot tell these cases
    /// apart.
    /// </summary>
    public static string connStringSigma(int unidade)
    {
        try
        {
            string servidor = "";
            string banco = "";
            string usuario = "";
            string senha = "";

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    // TOP 1 without ORDER BY picks an unspecified row when a unit has several
                    // connections, so the loop below reads at most one row.
                    com.CommandText = "Select TOP 1 * From ConexãoSigma " + (unidade > 0 ? "Where Unidade=" + unidade : "");
                    com.Connection = con;
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            servidor = Convert.ToString(DbNull(rd, "Servidor"));
                            banco = Convert.ToString(DbNull(rd, "Banco"));
                            usuario = Convert.ToString(DbNull(rd, "Usuário"));
                            senha = Convert.ToString(DbNull(rd, "Senha"));
                        }
                    }
                }
            }

            // SqlConnectionStringBuilder quotes values that contain ';' or other special
            // characters, unlike plain concatenation. Its keywords are case-insensitive, so
            // "integrated Security" is accepted.
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb["Data Source"] = servidor;
            sb["integrated Security"] = false;
            sb["Initial Catalog"] = banco;
            sb["User ID"] = usuario;
            sb["Password"] = senha;

            // The builder always has keys set, so the server check decides whether a connection
            // was found.
            return servidor != "" ? sb.ConnectionString : "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Same as connStringSigma, but picks the ConexãoSigma row by its CodInterno key. It returns ""
    /// when the row is missing, the server is empty or any error occurs.
    /// </summary>
    public static string BuscarConexaoSigma(int codInterno)
    {
        try
        {
            string servidor = "";
            string banco = "";
            string usuario = "";
            string senha = "";

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.CommandText = $"SELECT TOP 1 * From ConexãoSigma Where CodInterno = {codInterno}";
                    com.Connection = con;
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            servidor = Convert.ToString(DbNull(rd, "Servidor"));
                            banco = Convert.ToString(DbNull(rd, "Banco"));
                            usuario = Convert.ToString(DbNull(rd, "Usuário"));
                            senha = Convert.ToString(DbNull(rd, "Senha"));
                        }
                    }
                }
            }

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb["Data Source"] = servidor;
            sb["integrated Security"] = false;
            sb["Initial Catalog"] = banco;
            sb["User ID"] = usuario;
            sb["Password"] = senha;

            return servidor != "" ? sb.ConnectionString : "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Same lookup as connStringSigma(int), but uses the row's BancoCorporativo column as the
    /// catalog instead of Banco, with the same server and credentials.
    /// </summary>
    public static string connStringSigmaBancoCorporativo(int unidade)
    {
        try
        {
            string servidor = "";
            string banco = "";
            string usuario = "";
            string senha = "";

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.CommandText = "SELECT TOP 1 * From ConexãoSigma " + (unidade > 0 ? "Where Unidade=" + unidade : "");
                    com.Connection = con;
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            servidor = Convert.ToString(DbNull(rd, "Servidor"));
                            // Only the catalog differs from connStringSigma; a NULL
                            // BancoCorporativo gives an empty Initial Catalog, so the login's
                            // default database is used.
                            banco = Convert.ToString(DbNull(rd, "BancoCorporativo"));
                            usuario = Convert.ToString(DbNull(rd, "Usuário"));
                            senha = Convert.ToString(DbNull(rd, "Senha"));
                        }
                    }
                }
            }

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb["Data Source"] = servidor;
            sb["integrated Security"] = false;
            sb["Initial Catalog"] = banco;
            sb["User ID"] = usuario;
            sb["Password"] = senha;

            return servidor != "" ? sb.ConnectionString : "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Lists every active ConexãoSigma row with TipoConexão 0 as code, database and IDSigma. Rows
    /// where TipoConexão is NULL are not matched here, unlike connStringSigma(int, int), which
    /// treats NULL as 0.
    /// </summary>
    public static List<EventosSigma.ConexaoSigmaDesk> BuscarConexoesSigmaDesk()
    {
        List<EventosSigma.ConexaoSigmaDesk> listaConexao = new List<EventosSigma.ConexaoSigmaDesk>();
        try
        {

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.CommandText = "SELECT * From ConexãoSigma Where Inativo = 0 and TipoConexão = 0";
                    com.Connection = con;
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // ConexaoSigmaDesk is filled field by field from a default value. A
                            // NULL CodInterno or IDSigma becomes 0, because DbNull yields null and
                            // Convert.ToInt32(null) is 0.
                            EventosSigma.ConexaoSigmaDesk conexao = default(EventosSigma.ConexaoSigmaDesk);
                            conexao.codigo = (Convert.ToInt32(DbNull(rd, "CodInterno")));
                            conexao.banco = (Convert.ToString(DbNull(rd, "Banco")));
                            conexao.idSigma = (Convert.ToInt32(DbNull(rd, "IDSigma")));
                            listaConexao.Add(conexao);
                        }
                    }
                }
            }

            return listaConexao;
        }
        catch
        {
            // On any error the rows read so far are returned, so a partial or empty list can mean
            // a failure as well as no data.
            return listaConexao;
        }
    }

    /// <summary>
    /// Connection string for one specific monitoring company of a unit: TipoConexão NULL or 0,
    /// matching Unidade and IDSigma. It returns "" when no row is found, the server is empty or any
    /// error occurs.
    /// </summary>
    public static string connStringSigma(int unidade, int empresaSigma)
    {
        try
        {
            string servidor = "";
            string banco = "";
            string usuario = "";
            string senha = "";

            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand com = new SqlCommand())
                {
                    com.CommandText =
                        "Select TOP 1 * From ConexãoSigma Where ISNULL(TipoConexão, 0) = 0 AND Unidade=" + unidade +
                        " And IDSigma=" + empresaSigma;
                    com.Connection = con;
                    using (SqlDataReader rd = com.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            servidor = Convert.ToString(DbNull(rd, "Servidor"));
                            banco = Convert.ToString(DbNull(rd, "Banco"));
                            usuario = Convert.ToString(DbNull(rd, "Usuário"));
                            senha = Convert.ToString(DbNull(rd, "Senha"));
                        }
                    }
                }
            }

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb["Data Source"] = servidor;
            sb["integrated Security"] = false;
            sb["Initial Catalog"] = banco;
            sb["User ID"] = usuario;
            sb["Password"] = senha;

            return servidor != "" ? sb.ConnectionString : "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Adds a repeating key to each character and keeps the low byte, so every output character is
    /// in 0–255. The key is upper-cased first, so key case does not matter. An empty key throws
    /// DivideByZeroException from the modulo. DescryptTextP reverses this when given the same key.
    /// </summary>
    public static string EncryptTextP(string strText, string strPwd)
    {
        int i, char1;
        string funcRet = "";
        strPwd = strPwd.ToUpper();
        for (i = 0; i < strText.Length; i++)
        {
            char1 = Convert.ToInt32(Char.Parse(strText.Substring(i, 1)));
            // The 1-based position expression reduces to a 0-based key index of (i + 1) mod key
            // length, so the key starts at its second character. With key "AB", text position 0
            // uses 'B', position 1 uses 'A', position 2 uses 'B' again.
            int ipos = (i + 1) % strPwd.Length + 1;
            char1 += Convert.ToInt32(Char.Parse(strPwd.Substring(ipos - 1, 1)));
            // The mask wraps the sum into 0–255. For example, 'a' (97) with key 'B' (66) gives
            // 163, and 200 + 90 = 290 wraps to 34.
            funcRet += Chr(char1 & 255);
        }
        return funcRet;
    }

    /// <summary>
    /// Inverse of EncryptTextP: subtracts the same key character at each position, using the same
    /// index rule, and masks to 0–255 so that negative differences wrap back.
    /// </summary>
    public static string DescryptTextP(string strText, string strPwd)
    {
        int i, char1;
        string funcRet = "";
        strPwd = strPwd.ToUpper();
        for (i = 0; i < strText.Length; i++)
        {
            // Strings.Asc reads through the ANSI code page, while EncryptTextP took the UTF-16
            // value. For codes 0–127 the two agree, so ASCII text round-trips.
            char1 = Strings.Asc(strText.Substring(i, 1));
            int ipos = ((i + 1) % strPwd.Length) + 1;
            char1 -= Strings.Asc(strPwd.Substring(ipos - 1, 1));
            funcRet += Chr(char1 & 255);
        }
        return funcRet;
    }

    /// <summary>
    /// Delegates to the Visual Basic Chr, which for codes 128–255 returns the character of the
    /// system ANSI code page, not the Unicode character with that number.
    /// </summary>
    public static char Chr(int n)
    {
        return Strings.Chr(n);
    }

    /// <summary>
    /// Keeps only the ASCII digits 0–9 and drops everything else, so "(81) 9-1234" becomes
    /// "8191234". A null texto throws on Length.
    /// </summary>
    public static string limpaLetras(string texto)
    {
        string retorno = "";
        string chars = "0123456789";
        int c = 0;

        for (c = 0; c < texto.Length; c++)
        {
            if (chars.IndexOf(texto.Substring(c, 1)) > -1)
                retorno = retorno + texto.Substring(c, 1);
        }

        return retorno;
    }

    /// <summary>
    /// Returns midnight of the same date. Unlike data.Date, the result always has
    /// DateTimeKind.Unspecified, whatever Kind the input had.
    /// </summary>
    public static DateTime zerarTime(DateTime data)
    {
        return new DateTime(data.Year, data.Month, data.Day);
    }

    /// <summary>
    /// Moves the appSettings and connectionStrings blocks out of Web.config into a new
    /// AppSettings.config file, once. It does nothing and returns false when that file already
    /// exists. The work is plain text surgery, so Web.config must contain the exact tags
    /// "&lt;appSettings&gt;" (without attributes) and "&lt;connectionStrings&gt;". Otherwise
    /// IndexOf returns -1 and Substring throws.
    /// </summary>
    public static bool criaAppSettings()
    {
        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "AppSettings.config"))
        {
            System.Configuration.Configuration wConfig = WebConfigurationManager.OpenWebConfiguration("~");
            string novoPath = AppDomain.CurrentDomain.BaseDirectory + "AppSettings.config";
            string path = AppDomain.CurrentDomain.BaseDirectory + "Web.config";
            // A copy of the original Web.config is written as Web.config.backup before anything
            // changes, replacing any earlier backup.
            System.IO.File.WriteAllText(path + ".backup", File.ReadAllText(path));
            string novoConfig = File.ReadAllText(path);
            // 14 is the length of "</appSettings>", so the cut includes the closing tag. Example:
            // opening tag at 100 and closing tag at 500 give a length of 514 − 100 = 414.
            var inicio = novoConfig.IndexOf("<appSettings>");
            var fim = (novoConfig.IndexOf("</appSettings>") + 14) - inicio;
            novoConfig = novoConfig.Substring(inicio, fim);
            string aux = File.ReadAllText(path);
            // 20 is the length of "</connectionStrings>", so aux spans the whole connectionStrings
            // block, including both tags.
            aux = aux.Substring(aux.IndexOf("<connectionStrings>"), aux.IndexOf("</connectionStrings>") - aux.IndexOf("<connectionStrings>") + 20);
            string path2 = File.ReadAllText(path);
            // The appSettings block is removed, and the connectionStrings block is replaced by an
            // appSettings element whose configSource points at the new file. The net effect is
            // that both sections now live in AppSettings.config.
            path2 = path2.Replace(novoConfig, "").Replace(aux, "<appSettings configSource=\"AppSettings.config\"/>");
            System.IO.File.WriteAllText(path, path2);
            // 19 is the length of "<connectionStrings>"; the substring starts right after it. Each
            // add element is turned into an appSettings entry by removing providerName and
            // renaming name= to key= and connectionString= to value=, so the connection becomes
            // the connString key that validaConexaoCriptografada reads.
            string connectionString = aux.Substring(19, aux.IndexOf("</connectionStrings>") - 20).Replace("providerName=\"System.Data.SqlClient\"", "");
            connectionString = connectionString.Replace("name=", "key=").Replace("connectionString=", "value=");
            // The converted entries go just before the closing tag, so they sit among the existing
            // appSettings.
            novoConfig = novoConfig.Replace("</appSettings>", "\t" + connectionString + "\r\n</appSettings>");
            novoConfig = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + novoConfig;
            // A configSource file must hold only the section element. The XML declaration above is
            // the one addition placed before it.
            System.IO.File.WriteAllText(novoPath, novoConfig);
            ConfigurationManager.RefreshSection("appSettings");
            wConfig.Save();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Creates UraIntegracao.config with empty SMTP settings and registers it in Web.config as the
    /// remetenteUra/uraintegracao section, once. It returns false when the file already exists.
    /// Web.config is backed up first, as in criaAppSettings.
    /// </summary>
    public static bool criaUraIntegracaoConfig()
    {
        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "UraIntegracao.config"))
        {
            System.Configuration.Configuration wConfig = WebConfigurationManager.OpenWebConfiguration("~");
            string novoPath = AppDomain.CurrentDomain.BaseDirectory + "UraIntegracao.config";
            string path = AppDomain.CurrentDomain.BaseDirectory + "Web.config";

            System.IO.File.WriteAllText(path + ".backup", File.ReadAllText(path));

            string novoConfig = File.ReadAllText(path);
            string novoConfig2 = File.ReadAllText(path);

            // The match is on the exact text with two leading spaces. If Web.config is indented
            // differently, Replace changes nothing, no section is declared, and the method still
            // writes the new file and returns true.
            novoConfig2 = novoConfig2.Replace(@"  <configSections>",
                @"  <configSections>" + "\n" +
                @"    <sectionGroup name=""remetenteUra"">" + "\n" +
                @"      <section name=""uraintegracao"" type=""WebApiServiceMobile.ConfigSection.RemetenteUraSection"" requirePermission=""false"" />" + "\n" +
                @"    </sectionGroup>" + "\n");
            // The section element is inserted just before system.web, again matched with exactly
            // two leading spaces. Its configSource points at the file written below.
            novoConfig2 = novoConfig2.Replace("  <system.web>",
                "  <remetenteUra>" + "\n" +
                "    <uraintegracao configSource=\"UraIntegracao.config\"/>" + "\n" +
                "  </remetenteUra>" + "\n" +
                "  <system.web>");

            System.IO.File.WriteAllText(path, novoConfig2);
            // The default values shown here are stored in the new file. tipoProtocolo 1 and
            // autenticacao 1 are preset, and the header comments in the file list the allowed
            // codes.
            novoConfig = @"<!-- Servidor do Remente --> " + "\n" +
                "<!-- Email do Remente --> " + "\n" +
                " <!-- Porta do Remente --> " + "\n" +
                " <!-- tipoProtocolo : 0 = Sem Autenticação | 1 = SSL | 2 = TLS (Tipo de protocolo utilizado pelo servidor de email) --> " + "\n" +
                " <!-- autenticacao : 0 = Não | 1 = SIM (Email necessita de auteneticação?) --> " + "\n" +
                " <!-- confirmaLeitura : 0 = Não | 1 = SIM ( Pede confirmação de leitura ao destinatário do email) --> " + "\n" +
                " <!-- copiaRemetente: 0 = Não | 1 = SIM ( Enviar cópia de email para remetente ao enviar email )--> " + "\n" +
                " <uraintegracao " + "\n" +
                " servidorSmtp=\"\" " + "\n" +
                " email=\"\" " + "\n" +
                " portaSmtp=\"\" " + "\n" +
                " tipoProtocolo=\"1\" " + "\n" +
                " autenticacao=\"1\" " + "\n" +
                " usuario=\"\" " + "\n" +
                " senha=\"\"" + "\n" +
                " confirmaLeitura=\"0\" " + "\n" +
                " copiaRemetente=\"1\" " + "\n" +
                " assunto=\"Boletos Integração URA\" " + "\n" +
                " mensagem=\"Segue em anexo os boletos conforme solicitado via telefone.\" " + "\n" +
                " nomeExibicao=\"\" > " + "\n" +
                "</uraintegracao>";

            System.IO.File.WriteAllText(novoPath, novoConfig);
            ConfigurationManager.RefreshSection("appSettings");
            // wConfig is unchanged (the section was written as text above): on .NET its Save writes nothing, while
            // Mono's rewrote Web.config from it, dropping appSettings and the new section.
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Adds TIMER_ENVIO_NOTIFICACAO with value 15 to Web.config. The key is not checked for first,
    /// so callers should invoke this only when the setting is absent. ConfigurationSaveMode.Minimal
    /// writes only values that differ from inherited ones.
    /// </summary>
    public static void criaConfiguradorNotificacao()
    {
        System.Configuration.Configuration wConfig = WebConfigurationManager.OpenWebConfiguration("~");
        wConfig.AppSettings.Settings.Add("TIMER_ENVIO_NOTIFICACAO", "15");
        wConfig.Save(ConfigurationSaveMode.Minimal);
    }

    /// <summary>
    /// Brings the database schema up to date at startup. It creates missing portal tables and adds
    /// missing ConfiguracoesPortal columns, then fills NULL ComPor_BolAtualizaBoletos values with
    /// TRUE, then runs the extra script in AtualizaBancoScripts. Every statement first checks
    /// INFORMATION_SCHEMA, so running it again changes nothing already in place.
    /// </summary>
    public static void verificaAtualizacoesBD()
    {

        // etapa records how far the method got. The catch uses it to tell a connection failure
        // ("{1}") from a failure in one of the scripts ("{3}" or "{4}").
        string etapa = "{0}";
        try
        {
            // Set before ConnString and Open, so a missing config, a decoding error or an
            // unreachable server all produce the communication message.
            etapa = "{1}";
            using (var con = new SqlConnection(ConnString()))
            {
                con.Open();
                etapa = "{2}";
                using (var cmd = new SqlCommand("", con))
                {
                    #region Verificacao_Tabela_ConfiguracoesPortal

                    // CREATE TABLE for ConfiguracoesPortal declares a foreign key to
                    // Unidades(CodUnidade), so the Unidades table must already exist.
                    cmd.CommandText = @" IF NOT EXISTS(
                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                        WHERE TABLE_NAME = 'ConfiguracoesPortal'
                    )
                    BEGIN
                    CREATE TABLE ConfiguracoesPortal (
	                    ConPor_Codigo int primary key identity(1,1),
	                    ConPor_Servidor NvarChar(300),
	                    ConPor_Email NvarChar(300),
	                    ConPor_Nome NvarChar(300),
	                    ConPor_Autentica bit,
	                    ConPor_Usuario NvarChar(50),
	                    ConPor_Senha NvarChar(50),
	                    ConPor_Porta NvarChar(10),
	                    ConPor_SSL bit,
	                    ConPor_Leitura bit,
	                    ConPor_Copia bit,
	                    ConPor_EnviaEmailViagem bit,
	                    ConPor_EmailViagem NvarChar(300),
	                    Uni_Codigo numeric(18,0),
	                    FOREIGN KEY (Uni_Codigo) references Unidades(CodUnidade)
                    )
                    END

                    IF NOT EXISTS(
                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                        WHERE TABLE_NAME = 'EventosSigmaOcultaPortal'
                    )
                    BEGIN
                    CREATE TABLE EventosSigmaOcultaPortal (
	                    ID_EVENTO nvarchar(6) primary key,
                        DESCRICAO nvarchar(350)
                    )
                    END";

                    // The column additions are appended to the same batch as the table creation,
                    // so ConfiguracoesPortal exists by the time they run. ConPor_SSL is converted
                    // from bit to integer only while it is still bit, which lets existing 0/1
                    // values carry over.
                    cmd.CommandText += @"
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_LimitaOs'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_LimitaOs bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_BolEntradaConfirmada'
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ADD ConPor_BolEntradaConfirmada bit;
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_NfsOcultarInfos'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_NfsOcultarInfos bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConfigPortalRastreamento'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConfigPortalRastreamento NVarChar(15)
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_NfsOcultarLink'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_NfsOcultarLink bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_BolExibeOriginal'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_BolExibeOriginal bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
	                        WHERE TABLE_NAME = 'TelefonesUteisPortal'
                        )
                        BEGIN
                             CREATE TABLE TelefonesUteisPortal(
		                        Descricao NvarChar(50),
		                        Telefone NvarChar(15),
		                        Unidade int)
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_StyleExibeAbertura'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_StyleExibeAbertura bit
                        END
                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                            WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_StyleExibeAviso'     
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ADD ConPor_StyleExibeAviso bit
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_ExibeAlteracaoCadastro'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_ExibeAlteracaoCadastro bit
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_EmailAlteracaoCadastro'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_EmailAlteracaoCadastro NVarChar(1000)
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_EmailSac'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_EmailSac NVarChar(1000)
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_ExibeAlteracaoCartao'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_ExibeAlteracaoCartao bit
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_EmailAlteracaoCartao'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_EmailAlteracaoCartao NVarChar(1000)
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_ExibeChavesAvisoViagem'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_ExibeChavesAvisoViagem bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_EnviarAvisoAberturaOs'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_EnviarAvisoAberturaOs bit
                        END
                       IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_EmailOs'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_EmailOs NVarChar(1000)
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_ExibirOsFechadas'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_ExibirOsFechadas bit
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_AbrirOsSemFaturamento'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_AbrirOsSemFaturamento bit
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES 
                            WHERE TABLE_NAME = 'LogAcessoPortal'
                        )
                        BEGIN
                            CREATE TABLE LogAcessoPortal (
                                Cliente numeric(18,0),
                                DataLogin DateTime
                            );
                        END
                        IF EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                            WHERE TABLE_NAME = 'ConfiguracoesPortal' 
	                        AND COLUMN_NAME = 'ConPor_SSL' 
	                        AND DATA_TYPE = 'bit'                    
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ALTER COLUMN ConPor_SSL integer;
                        END
                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'ConfiguracoesPortal' 
	                                AND COLUMN_NAME = 'ComPor_OsSemTecnico'     
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ADD ComPor_OsSemTecnico integer;
                        END
                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'ConfiguracoesPortal' 
	                                AND COLUMN_NAME = 'ComPor_BolOcultaFormasPgto'     
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ADD ComPor_BolOcultaFormasPgto bit;
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
	                        WHERE TABLE_NAME = 'ConfiguracoesPortalFormasPagto'
                        )
                        BEGIN
                             CREATE TABLE ConfiguracoesPortalFormasPagto(
		                        CodFormaPagto Numeric(18,0),
		                        Unidade numeric(18,0)
                        )
                        END
                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'ConfiguracoesPortal' 
	                                AND COLUMN_NAME = 'ComPor_OSEmpresaPadrao'     
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ADD ComPor_OSEmpresaPadrao NVARCHAR(4);
                        END
                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'ConfiguracoesPortal' 
	                                AND COLUMN_NAME = 'ComPor_BolAtualizaBoletos'     
                        )
                        BEGIN
	                        ALTER TABLE ConfiguracoesPortal 
	                        ADD ComPor_BolAtualizaBoletos bit;
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
	                        WHERE TABLE_NAME = 'ConfiguracoesPortalFormasPagtoNaoAtualiza'
                        )
                        BEGIN
                             CREATE TABLE ConfiguracoesPortalFormasPagtoNaoAtualiza(
		                        CodFormaPagto Numeric(18,0),
		                        Unidade numeric(18,0)
                        )
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal'
                                AND COLUMN_NAME = 'ComPor_EmpresaPadraoOS'     
                        )
                        BEGIN
                             ALTER TABLE ConfiguracoesPortal 
	                        ADD ComPor_EmpresaPadraoOS bit;
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal'
                                AND COLUMN_NAME = 'ComPor_PagamentoCartaoAtivo'     
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal 
	                        ADD ComPor_PagamentoCartaoAtivo bit;     
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_ExibeMensagemAberturaOS'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_ExibeMensagemAberturaOS bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_MensagemAberturaOS'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_MensagemAberturaOS NVarChar(1000)
                        END
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
	                        WHERE TABLE_NAME = 'PagamentoCartaoPortal'
                        )
                        BEGIN
                                CREATE TABLE PagamentoCartaoPortal(
	                                CodCliente numeric(18,0), 
	                                CodDuplicata numeric(18,0), 
	                                TokenCartao nvarchar(40), 
                                    Chave nvarchar(40), 
                                    Credencial nvarchar(40), 
	                                Tid nvarchar(30), 
	                                PrevisaoCredito DateTime, 
	                                Autorizacao nvarchar(30), 
	                                Autorizada bit, 
	                                CodigoToken nvarchar(40), 
	                                DataHoraTransacao DateTime, 
	                                Tarifa numeric(18,2), 
	                                TarifaAntecipacao numeric(18,2), 
	                                TarifaTransacao numeric(18,2), 
	                                Taxa numeric(18,2), 
	                                TidConciliacao nvarchar(40), 
	                                Valor numeric(18,2), 
	                                ValorLiquido numeric(18,2),
                                    Baixada bit
                                )
                        END
                        
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
	                        WHERE TABLE_NAME = 'CartaoCliente'
                        )
                        BEGIN
                            Create Table CartaoCliente (
	                            CodCliente numeric(18,0),
	                            Id integer primary key identity(1,1),
	                            Nome nvarchar(50),
	                            Vencimento char(7),
	                            Numero nvarchar(50),
	                            CCV nvarchar(10),
	                            Documento nvarchar(25),
	                            Telefone nvarchar(25),
	                            Token nvarchar(40),
	                            Email nvarchar(150)
                            )
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal' AND COLUMN_NAME = 'ConPor_AlteraFormaPgtoAutomatico'
                        )
                        BEGIN
                            ALTER TABLE ConfiguracoesPortal
                            ADD ConPor_AlteraFormaPgtoAutomatico bit
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.TABLES
	                        WHERE TABLE_NAME = 'LogCartaoCreditoPortal'
                        )
                        BEGIN
                            CREATE TABLE LogCartaoCreditoPortal(
	                            CodCliente numeric(18,0),
	                            Log nvarchar(200), 
                                DataHora DateTime
                            )
                        END

                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
	                        WHERE TABLE_NAME = 'ConfiguracoesPortal'
                                AND COLUMN_NAME = 'ConPor_ChaveResidenciaViagem'     
                        )
                        BEGIN
                             ALTER TABLE ConfiguracoesPortal 
	                        ADD ConPor_ChaveResidenciaViagem bit;
                        END

                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                            WHERE TABLE_NAME = 'ConfiguracoesPortalProspect'
                        )
                        BEGIN
                            Create Table ConfiguracoesPortalProspect (
	                            ConPorPro_Descricao nvarchar(50),
	                            ConPorPro_Ativo bit,
                            );
                        END

                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                            WHERE TABLE_NAME = 'ConfiguracoesPortalProspectUnidade'
                        )
                        BEGIN
                            Create Table ConfiguracoesPortalProspectUnidade (
                                ConPorProUni_CodInteresse numeric(18,0),
	                            ConPorProUni_Descricao nvarchar(50),
                                ConPorProUni_Email nvarchar(50),
	                            ConPorProUni_Unidade numeric(18,0),
	                            foreign key (ConPorProUni_Unidade) references Unidades(CodUnidade)
                            );
                        END

                        IF NOT EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                            WHERE TABLE_NAME = 'TermosAceiteLGPD'
                        )
                        BEGIN
                            CREATE TABLE TermosAceiteLGPD (
	                            CodInterno numeric(18,0) IDENTITY(1,1) PRIMARY KEY,
	                            CodCliente numeric(18,0),
	                            CodTestemunha numeric(18,0),
	                            DataAceite datetime,
	                            Aplicativo varchar(50),
	                            IdTermo int
                            )
                        END

                        IF NOT EXISTS (
                            SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                            WHERE TABLE_NAME = 'PortalContatos'
                        )
                        BEGIN
                            CREATE TABLE PortalContatos (
                                CodInterno INT IDENTITY(1,1) NOT NULL,
                                NomeContato VARCHAR(200) COLLATE Latin1_General_CI_AS NOT NULL,
                                ContatoCPF VARCHAR(11) COLLATE Latin1_General_CI_AS NOT NULL,
                                Email VARCHAR(200) COLLATE Latin1_General_CI_AS NOT NULL,
                                SenhaPortal VARCHAR(MAX) COLLATE Latin1_General_CI_AS NOT NULL,
                                Celular VARCHAR(11) COLLATE Latin1_General_CI_AS NOT NULL,
                                Funcao VARCHAR(100) COLLATE Latin1_General_CI_AS NULL,
                                Observacoes NVARCHAR(MAX) COLLATE Latin1_General_CI_AS NULL,
                                StatusContato BIT NOT NULL DEFAULT 1,
                                Unidade NUMERIC(18,0) NULL,
                                CONSTRAINT PK_PortalContatos PRIMARY KEY (CodInterno)
                            );
                        END
                        ";

                    #endregion

                    // The creation batch and the update below must stay separate executions. SQL
                    // Server compiles a whole batch before running it, so an UPDATE naming a
                    // column that the same batch adds fails with an invalid column name.
                    etapa = "{3}";
                    cmd.ExecuteNonQuery();

                    #region Atualiza_Parâmetros_Antigos

                    // IF EXISTS protects against a database where the column was never created.
                    // Only NULL values are set to TRUE, so values chosen later are kept on reruns.
                    cmd.CommandText =
                        @"IF EXISTS(
                            SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                                WHERE TABLE_NAME = 'ConfiguracoesPortal' 
	                                AND COLUMN_NAME = 'ComPor_BolAtualizaBoletos'     
                        )
                        BEGIN
                            UPDATE ConfiguracoesPortal SET ComPor_BolAtualizaBoletos = 'TRUE' WHERE ComPor_BolAtualizaBoletos IS NULL;
                        END";

                    #endregion
                    etapa = "{4}";
                    cmd.ExecuteNonQuery();

                    // Reuses the same open command. A failure inside it is reported with the "{4}"
                    // prefix, because etapa is not advanced again.
                    WebApiServiceMobile.Models.Util.AtualizaBancoScripts.AdicionaMensagemPgtoCartaoPortal(cmd);

                }
            }
        }
        catch (Exception ex)
        {
            // Apart from the connection case, the message is the literal step marker followed by
            // the database error, e.g. "{3} Invalid column name ...". etapa is passed as a format
            // argument, so its braces are kept as written.
            string mensagem = string.Empty;
            if (etapa == "{1}")
            {
                mensagem =
                    "Não foi possível realizar a comunicação com a base de dados, verifique e tente novamente!";
            }
            else
            {
                mensagem = string.Format("{0} {1}", etapa, ex.Message);
            }

            throw new Exception(mensagem);
        }
    }

    /// <summary>
    /// Checks for a file in one folder, without recursing. fileName is used as a search pattern, so
    /// * and ? act as wildcards, and matching follows the file system's case rules. A missing
    /// folder throws DirectoryNotFoundException.
    /// </summary>
    public static bool FileExists(string workingFolder, string fileName)
    {
        return Directory.GetFiles(workingFolder, fileName).FirstOrDefault() != null;
    }

    /// <summary>
    /// Returns every company whose Conciliadora equals this company's, the company itself included
    /// when it has one. A NULL Conciliadora matches nothing under SQL equality, so the list is then
    /// empty, and an unknown company also gives an empty list.
    /// </summary>
    public static List<int> retornaEmpresasConcilidas(int codEmpresa)
    {
        try
        {
            List<int> codEmpresas = new List<int>();
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    // The subquery must return at most one row; CodEmpresa identifies one company,
                    // so a single Conciliadora value is compared.
                    cmd.CommandText = "SELECT CodEmpresa FROM Empresas WHERE Conciliadora = (Select Conciliadora FROM Empresas WHERE CodEmpresa = @Empresa);";
                    cmd.Parameters.Add("@Empresa", SqlDbType.Int).Value = codEmpresa;
                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            codEmpresas.Add(Convert.ToInt32(rd[0]));
                        }
                    }
                }
            }

            return codEmpresas;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Source + " - " + ex.Message);
        }
    }

    /// <summary>
    /// Plain address record, with the street, number, neighbourhood, city, state and postal code
    /// held as strings.
    /// </summary>
    public struct ObjEndereco
    {
        public string endereco;
        public string numero;
        public string bairro;
        public string cidade;
        public string estado;
        public string cep;
    }

    #region Log de Alterações

    /// <summary>
    /// Adds the IdNotificacaoMobile VARCHAR(100) column to OSs when it is missing. The existence
    /// check lets it run on every start without repeating the change.
    /// </summary>
    public static void scriptAlteracoesBD()
    {
        try
        {
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    //Tratamento OSs
                    cmd.CommandText += @"
                        IF NOT EXISTS (
	                        SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS 
	                        WHERE TABLE_NAME = 'OSs' AND COLUMN_NAME = 'IdNotificacaoMobile'
                        )
                        BEGIN
                            ALTER TABLE OSs
                            ADD IdNotificacaoMobile VARCHAR(100)
                        END";
                    cmd.ExecuteNonQuery();

                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// One company entry as exchanged with the client: its code, unit, label and whether it is
    /// selected. retornaConciliadas reads the same codEmpresa and selected keys from ASObject
    /// payloads.
    /// </summary>
    public struct EmprConciliadora
    {
        public int codEmpresa;
        public int unidade;
        public bool selected;
        public string label;
    }

    /// <summary>
    /// Session data for a logged-in user: login company and unit, the companies sharing its
    /// Conciliadora, permission flags, liberation level, the units available to the login, and
    /// whether the device is enabled.
    /// </summary>
    public struct UsuarioLogado
    {
        public string usuario;
        public long empresaLogin;
        public string empresaLoginNome;
        public long unidadeLogin;
        public List<EmprConciliadora> conciliadoras;
        public long nivelLiberacao;
        public bool permiteLiberacao;
        public bool permiteFinanceiro;
        public bool permiteTecnica;
        public bool permiteVendas;
        public string xmlEmpresas;
        public bool dispositivoHabilitado;
        public List<UnidadesLogin> unidadesLogin;
    }

    /// <summary>
    /// One unit available to the login, as code and name.
    /// </summary>
    public struct UnidadesLogin
    {
        public long codUnidade;
        public string unidade;
    }
    /// <summary>
    /// Asks the remote API for the contract version used by a unit. An empty or missing body throws
    /// with a message that names the API host, so connectivity problems are visible to the user.
    /// </summary>
    public static string ObterVersao(string codUnidade)
    {
        RestClient restClient = new RestClient("https://api.vendor.example/");

        IRestRequest restRequest = new RestRequest("api/v1/integraservice/versaoFatCliente", Method.GET);
        restRequest.AddQueryParameter("unidade", codUnidade);

        IRestResponse response = restClient.Execute(restRequest);

        if (string.IsNullOrEmpty(response?.Content))
        {
            throw new Exception($"Não foi possível obter a versão de contrato." +
                     $" Por favor, entre em contato com o seu departamento de TI para verificar se há algum" +
                     $" bloqueio para a URL {"https://api.vendor.example"}");
        }

        // The body is expected to be a JSON string literal, such as "\"3\"". A bare number or an
        // object makes the deserializer throw.
        string versaoFatCliente = JsonConvert.DeserializeObject<string>(response?.Content);

        return versaoFatCliente;
    }

    /// <summary>
    /// Asks the remote KitMobile endpoint whether the unit uses the mobile kit. The body is
    /// deserialized as dynamic and converted to bool on return, so it must be a JSON boolean;
    /// anything else fails at run time with a binder exception.
    /// </summary>
    public static bool usaKitMobile(string codUnidade)
    {
        RestClient c = new RestClient("http://apiplus.vendor.example/api/KitMobile?unidade=" + codUnidade);
        var request = new RestRequest(Method.GET);
        IRestResponse consolidacaoResponse = c.Execute(request);
        var usoKit = JsonConvert.DeserializeObject<dynamic>(consolidacaoResponse.Content);
        return usoKit;
    }

    /// <summary>
    /// Downloads the text file holding the latest published version of this service and returns it
    /// with line breaks removed, e.g. "2.5.1". A null Content, for example after a network failure,
    /// makes Replace throw.
    /// </summary>
    public static async Task<string> RetornaVersaoIntegraAtual()
    {
        // ServicePointManager settings apply to the whole application domain. Forcing TLS 1.2 here
        // also affects every later outgoing HTTPS connection made through it.
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        var versaoAtualizacao = "IntegraServiceWebApiVersion.txt";

        var restClient = new RestClient("https://updates.vendor.example");

        var restRequest = new RestRequest($"/file/ftp-projetos-vendor/atualizador/integra-service-web-api/latest/{versaoAtualizacao}", Method.GET);

        var response = await restClient.ExecuteAsync(restRequest);

        // Both CR and LF are removed, so a file saved with Windows line endings still compares
        // equal to the local version string.
        return response.Content.Replace("\n", string.Empty).Replace("\r", string.Empty);
    }

    /// <summary>
    /// Reads the first line of the local version file in the application base. A present but empty
    /// file gives "0.0.0", while a missing file throws FileNotFoundException.
    /// </summary>
    public static string RetornaVersaoIntegraLocal()
    {
        using (var sr = new StreamReader(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "IntegraServiceWebApiVersion.txt")))
        {
            var line = sr.ReadLine();

            return line ?? "0.0.0";
        }
    }

    /// <summary>
    /// Downloads the latest published portal version text. Only line feeds are removed here, unlike
    /// the other version downloads, which also remove carriage returns.
    /// </summary>
    public static async Task<string> RetornaVersaoPortalAtual()
    {
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        var restClient = new RestClient("https://updates.vendor.example");

        var restRequest = new RestRequest($"/file/ftp-projetos-vendor/Projetos/PortalServiceNewVersion.txt", Method.GET);

        var response = await restClient.ExecuteAsync(restRequest);

        return response.Content.Replace("\n", string.Empty);
    }

    /// <summary>
    /// Downloads the latest published on-premises version and removes CR and LF. It sets the same
    /// process-wide TLS options as the other version calls.
    /// </summary>
    public static async Task<string> RetornaVersaoOnPremisesAtual()
    {
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        var restClient = new RestClient("https://updates.vendor.example");

        var restRequest = new RestRequest($"/file/ftp-projetos-vendor/atualizador/on-premises/latest/OnPremisesVersion.txt", Method.GET);

        var response = await restClient.ExecuteAsync(restRequest);

        return response.Content.Replace("\n", "").Replace("\r", "");
    }

    /// <summary>
    /// Asks a unit's on-premises API for its running version through the verificacaosaude endpoint.
    /// A blank URL, an empty body or any status other than 200 gives "0.0.0" instead of an
    /// exception.
    /// </summary>
    public static async Task<string> RetornaVersaoOnPremisesLocal(string apiOnPromises)
    {
        if (string.IsNullOrWhiteSpace(apiOnPromises))
        {
            return "0.0.0";
        }

        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        var restClient = new RestClient(apiOnPromises);

        var restRequest = new RestRequest("api/v1/verificacaosaude", Method.GET, DataFormat.Json);

        var response = await restClient.ExecuteAsync(restRequest);

        // The version is read only from a 200 response with a body. A body without a versao field
        // deserializes to a null version.
        if (string.IsNullOrWhiteSpace(response.Content) || response.StatusCode != HttpStatusCode.OK)
        {
            return "0.0.0";
        }

        var consultaVersao = JsonConvert.DeserializeObject<ApiUrlOnPremisesResult>(response.Content);

        return consultaVersao.versao;
    }

    /// <summary>
    /// Looks up a unit's on-premises indicator-panel URL through the remote API and drops its last
    /// path segment to get the API base. A blank URL gives an empty string.
    /// </summary>
    public static async Task<string> RetornaUrlOnPremises(int unidade)
    {
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        var restClient = new RestClient("http://api.vendor.example");

        var restRequest = new RestRequest("/api/v1/PainelIndicadores/urlAPI", Method.GET, DataFormat.Json);
        restRequest.AddParameter("unidade", unidade);

        var response = await restClient.ExecuteAsync(restRequest);

        var consultaUrl = JsonConvert.DeserializeObject<ApiUrlOnPremisesResult>(response.Content);
        string urlPainelIndicadores = consultaUrl.UrlApiPainelIndicadores;

        if (string.IsNullOrWhiteSpace(urlPainelIndicadores))
        {
            return string.Empty;
        }

        return urlPainelIndicadores.Substring(0, urlPainelIndicadores.LastIndexOf("/"));
    }

    /// <summary>
    /// Asks the remote API whether a segment is enabled for a unit. Only an explicit
    /// segmentoHabilitado value counts; a missing field reads as false.
    /// </summary>
    public static bool ValidaSegmento(int codSegmento, string unidade)
    {
        RestRequest request = new RestRequest("api/v1/existeSegmento", Method.GET);
        request.AddQueryParameter("unidade", unidade).AddQueryParameter("segmento", codSegmento.ToString());

        RestClient client = new RestClient("https://api.vendor.example/");
        var verificacaoSegmento = JsonConvert.DeserializeObject<dynamic>(client.Execute(request).Content);
        // With dynamic JSON, a missing property yields null, and the null-conditional plus ?? turn
        // both a null body object and a missing flag into false.
        bool hasSegment = verificacaoSegmento?.segmentoHabilitado ?? false;

        return hasSegment;
    }

    /// <summary>
    /// Returns the company's Conciliadora, or the company itself when that column is NULL or 0, or
    /// when no company row exists. Every company therefore resolves to a non-zero owner code,
    /// unless codEmpresa itself is 0.
    /// </summary>
    public static int retornaEmpresaConcilidora(int codEmpresa)
    {
        using (SqlConnection con = new SqlConnection(ConnString()))
        {
            try
            {
                int empresa = 0;
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    cmd.CommandText = "SELECT ISNULL(Conciliadora, 0) AS Conciliadora FROM Empresas WHERE CodEmpresa = @codEmpresa";
                    cmd.Parameters.Add("@codEmpresa", SqlDbType.Int).Value = codEmpresa;
                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            empresa = Convert.ToInt32(DbNull(rd, "Conciliadora"));
                        }
                    }
                }

                // Example: company 12 with Conciliadora 5 returns 5, while company 12 with NULL
                // Conciliadora returns 12.
                return empresa == 0 ? codEmpresa : empresa;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Source + " - " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Inserts one row per outside API call into LogChamadasAPIs, time-stamped with the server's
    /// local time. A failing insert is written to the error log instead of being thrown, so logging
    /// never stops the caller. A connection failure is raised before the try, so that one does
    /// reach the caller.
    /// </summary>
    public static void gravarLogAPI(string usuario, string integrador, string metodo,
        string url, string body, string response, string header, string retornoStatus)
    {
        using (SqlConnection con = new SqlConnection(ConnString()))
        {
            con.Open();
            try
            {
                using (SqlCommand cmd1 = new SqlCommand("", con))
                {
                    cmd1.CommandText = @"INSERT INTO 
	                                        LogChamadasAPIs
                                        (Usuário, DataEvento, Integrador, Método, URL, Body, Response, Headers, RetornoStatus)
	                                        VALUES
                                        (@usuario, @dataEvento, @integrador, @metodo, @url, @body, @response, @header, @retornoStatus);";

                    // A null argument here is passed as is. ADO.NET then treats the parameter as
                    // not supplied, the insert fails, and the catch below logs it. gravaEventoAPI
                    // maps such nulls to DBNull instead.
                    cmd1.Parameters.AddWithValue("@usuario", usuario);
                    cmd1.Parameters.AddWithValue("@dataEvento", DateTime.Now);
                    cmd1.Parameters.AddWithValue("@integrador", integrador);
                    cmd1.Parameters.AddWithValue("@metodo", metodo);
                    cmd1.Parameters.AddWithValue("@url", url);
                    cmd1.Parameters.AddWithValue("@body", body);
                    cmd1.Parameters.AddWithValue("@response", response);
                    cmd1.Parameters.AddWithValue("@header", header);
                    cmd1.Parameters.AddWithValue("@retornoStatus", retornoStatus);
                    cmd1.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The error log entry repeats every field of the failed row, so the lost data can
                // still be read from the file.
                LogHandler.WriteErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ex.Message + " - " + $@"{DateTime.Now} - Erro ao gravar log - {ex.Message} -Usuário - {usuario} -Integrador {integrador} -Metodo {metodo} -Url {url} -Body {body} -Response {response} -Header {header} -RetornoStatus {retornoStatus}",
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            }
            finally
            {
                // Closing here is followed by the using disposal, which is harmless because Close
                // may be called more than once.
                con.Close();
            }
        }
    }

    /// <summary>
    /// Checks INFORMATION_SCHEMA for a column in a table, with both names passed as parameters. Any
    /// error, including a failed connection, returns false, so false means either the column is
    /// absent or the check failed.
    /// </summary>
    public static bool ValidaExistenciaColunas(string coluna, string tabela)
    {
        try
        {
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    cmd.CommandText = @"SELECT 1
                                          FROM INFORMATION_SCHEMA.COLUMNS
                                         WHERE TABLE_NAME = @tabela
                                           AND COLUMN_NAME = @coluna;";

                    cmd.Parameters.Add("@tabela", SqlDbType.VarChar).Value = tabela;
                    cmd.Parameters.Add("@coluna", SqlDbType.VarChar).Value = coluna;

                    using (SqlDataReader rd = cmd.ExecuteReader())
                    {
                        // Read returns true exactly when at least one matching row exists.
                        return rd.Read();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// True when the unit's default ConexãoSigma row, the one with a non-zero ConexãoPadrão, has a
    /// TipoConexão equal to the SIGMA_CLOUD constant. No default row gives type 0 through
    /// Convert.ToInt32(null).
    /// </summary>
    public static bool usaSigmacloud(int unidade)
    {
        int tipoConexao = Convert.ToInt32(Pesquisa("TipoConexão", "ConexãoSigma", $"Isnull(ConexãoPadrão,0)<>0 AND Unidade={unidade}"));
        return tipoConexao == Aplicacoes.TipoMonitoramento.SIGMA_CLOUD;
    }

    /// <summary>
    /// Decides whether service-order notices are sent over WhatsApp for a unit, and returns the
    /// unit's API address and key through the out parameter. True only when the unit row and its
    /// DadosEntidades row with CodEntidade 280 both exist, both API values are non-empty, and that
    /// row's Codigo is 0.
    /// </summary>
    public static bool utilizaEnvioCriticaOSWhataspp(int unidade, out DadosSyvania dadosFotics)
    {
        dadosFotics = new DadosSyvania();
        using (SqlConnection con = new SqlConnection(ConnString()))
        {
            try
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("", con))
                {
                    // The inner join drops the unit when it has no DadosEntidades row with
                    // CodEntidade 280, so that case falls into the "no row" branch and returns
                    // false.
                    cmd.CommandText = $@"SELECT SyvaniaAPI, SyvaniaApiKey,  de.Codigo
                                            FROM Unidades 
                                            INNER JOIN DadosEntidades de ON (de.Unidade = @codUnidade AND CodEntidade = 280)
                                        WHERE  CodUnidade = @codUnidade";
                    cmd.Parameters.Add("@codUnidade", SqlDbType.Int).Value = unidade;

                    using (var rd = cmd.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            dadosFotics.syvaniaApi = Convert.ToString(DbNull(rd, "SyvaniaAPI"));
                            dadosFotics.syvaniaApiKey = Convert.ToString(DbNull(rd, "SyvaniaApiKey"));
                            // Codigo 0 means enabled. A NULL Codigo also counts as 0 through
                            // Convert.ToInt32(null), while non-numeric text throws and ends in the
                            // catch, returning false.
                            bool utilizaWhatsapp = Convert.ToBoolean(Convert.ToInt32(DbNull(rd, "Codigo")) == 0);

                            if (string.IsNullOrEmpty(dadosFotics.syvaniaApi)
                            || string.IsNullOrEmpty(dadosFotics.syvaniaApiKey)
                            || !utilizaWhatsapp)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // Also reached only after the three checks above passed. The out value stays
                // filled even when false is returned.
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{DateTime.Now} UtilizaEnvioCriticaOSWhataspp- {ex.Message}{ex.Source}");
                return false;
            }
        }
    }

    /// <summary>
    /// Downloads a URL into pastaDestino\nomeArquivo, overwriting any file of that name. Every
    /// failure, including a missing folder, an HTTP error or a bad URL, gives false with no detail.
    /// </summary>
    public static bool DownloadFile(string url, string pastaDestino, string nomeArquivo)
    {
        try
        {
            using (var client = new WebClient())
            {
                // This changes the allowed TLS versions for the whole application domain, not just
                // this download.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                client.DownloadFile(url, Path.Combine(pastaDestino, nomeArquivo));
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Joins all digits of a version text into one integer, e.g. "1.10.3" becomes 1103 and "v2.0"
    /// becomes 20. Text with no digits throws FormatException, and more than ten digits can
    /// overflow.
    /// </summary>
    public static int ConverteVersaoInteiro(string appVersion)
    {
        return Convert.ToInt32(new string(appVersion.Where(c => char.IsDigit(c)).ToArray()));
    }

    /// <summary>
    /// Inserts one API call record, including an error column, into LogChamadasAPIs. Failures are
    /// written to trace and then rethrown, unlike gravarLogAPI, which only logs them.
    /// </summary>
    public static void gravaEventoAPI(string usuario, string integrador, string metodo,
        string url, string body, string headers, string erro, string retornoStatus, string response)
    {
        try
        {
            using (SqlConnection con = new SqlConnection(ConnString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("Insert Into LogChamadasAPIs (Usuário, DataEvento, Integrador, Método, URL, Body, headers, erro, retornostatus, Response) Values ( @Usuario, @Data, @Integrador, @Metodo, @Url, @Body,@Headers, @Erro, @RetornoStatus, @response)", con))
                {
                    cmd.Parameters.AddWithValue("@Usuario", usuario);
                    cmd.Parameters.AddWithValue("@Data", DateTime.Now);
                    cmd.Parameters.AddWithValue("@Integrador", integrador);
                    cmd.Parameters.AddWithValue("@Metodo", metodo);
                    cmd.Parameters.AddWithValue("@Url", url);
                    // body, headers, erro and response may be null and are stored as SQL NULL.
                    // usuario, integrador, metodo, url and retornoStatus are passed as given, so a
                    // null in any of them makes the insert fail.
                    cmd.Parameters.AddWithValue("@Body", (object)body ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Headers", (object)headers ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Erro", (object)erro ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RetornoStatus", retornoStatus);
                    cmd.Parameters.AddWithValue("@response", (object)response ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{DateTime.Now} gravaEventoAPI- {ex}");
            throw new Exception(ex.Message + " - " + ex.Source);
        }

    }

    /// <summary>
    /// Keeps only the ASCII digits of a CPF or CNPJ, e.g. "123.456.789-09" becomes "12345678909". A
    /// null input throws ArgumentNullException.
    /// </summary>
    public static string RemoveCaracteresCPFCNPJ(string cpfCnpj)
    {
        return Regex.Replace(cpfCnpj, "[^0-9]", "");// Substituir caracteres especiais
    }

    /// <summary>
    /// Creates the folder when it is missing and marks it hidden, unless its path contains
    /// "arquivosaceitedigital" in any letter case. Folders that already exist keep their
    /// attributes.
    /// </summary>
    public static void ValidaDiretorio(string diretorio)
    {
        if (!Directory.Exists(diretorio))
        {
            DirectoryInfo di = Directory.CreateDirectory(diretorio);
            di.Attributes = FileAttributes.Directory;
            if (!diretorio.ToLower().Contains("arquivosaceitedigital"))
            {
                // Assigning Attributes replaces the whole attribute set, so the result is exactly
                // Hidden, not Hidden combined with the Directory value set above.
                di.Attributes = FileAttributes.Hidden;
            }
        }
    }

    /// <summary>
    /// Reads portalservice\PortalVersion.txt under the site root, which needs a live request for
    /// MapPath. Any error, including a missing file or no request, gives an empty string.
    /// </summary>
    public static string ObterVersaoPortal()
    {
        try
        {
            return File.ReadAllText(HttpContext.Current.Server.MapPath("~") + @"\portalservice\PortalVersion.txt");
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Joins the address columns of a row, adding each separator only when something already
    /// precedes it. For example: Endereço "Rua A", NumCasa "10", empty ComplEndereço, Bairro
    /// "Centro", Cidade "Recife", Estado "PE" and CEP "50000000" give "Rua A, 10 - Centro,
    /// Recife/PE - 50000000". DBNull reads as "" and is skipped, while a missing column throws
    /// ArgumentException.
    /// </summary>
    public static string FormataEndereco(DataRow dr)
    {
        string enderecoFormatado = "";

        if (!string.IsNullOrEmpty(dr["Endereço"].ToString()))
        {
            enderecoFormatado += dr["Endereço"].ToString();
        }

        if (!string.IsNullOrEmpty(dr["NumCasa"].ToString()))
        {
            enderecoFormatado += string.IsNullOrEmpty(enderecoFormatado) ? "" : ", ";
            enderecoFormatado += dr["NumCasa"].ToString();
        }

        if (!string.IsNullOrEmpty(dr["ComplEndereço"].ToString()))
        {
            enderecoFormatado += string.IsNullOrEmpty(enderecoFormatado) ? "" : " ";
            enderecoFormatado += dr["ComplEndereço"].ToString();
        }

        if (!string.IsNullOrEmpty(dr["Bairro"].ToString()))
        {
            enderecoFormatado += string.IsNullOrEmpty(enderecoFormatado) ? "" : " - ";
            enderecoFormatado += dr["Bairro"].ToString();
        }

        if (!string.IsNullOrEmpty(dr["Cidade"].ToString()))
        {
            enderecoFormatado += string.IsNullOrEmpty(enderecoFormatado) ? "" : ", ";
            enderecoFormatado += dr["Cidade"].ToString();
        }

        if (!string.IsNullOrEmpty(dr["Estado"].ToString()))
        {
            enderecoFormatado += string.IsNullOrEmpty(enderecoFormatado) ? "" : "/";
            enderecoFormatado += dr["Estado"].ToString();
        }

        if (!string.IsNullOrEmpty(dr["CEP"].ToString()))
        {
            enderecoFormatado += string.IsNullOrEmpty(enderecoFormatado) ? "" : " - ";
            enderecoFormatado += dr["CEP"].ToString();
        }

        return enderecoFormatado;
    }

    /// <summary>
    /// Returns the company of a client. An unknown client, or a client whose company row no longer
    /// exists (the LEFT JOIN then yields NULL), gives 0.
    /// </summary>
    public static int GetCodEmpresa(int codCliente)
    {
        using (SqlConnection con = new SqlConnection(ConnString()))
        {
            int empresaLogin = 0;

            string sql = @"SELECT E.CodEmpresa
                  FROM Clientes C
                  LEFT JOIN Empresas E ON (E.CodEmpresa = C.Empresa)
                  WHERE C.CodCliente = @codCliente";
            con.Open();
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.Add("@codCliente", SqlDbType.Int).Value = codCliente;

                using (SqlDataReader rd = cmd.ExecuteReader())
                {
                    if (rd.Read())
                    {
                        empresaLogin = Convert.ToInt32(DbNull(rd, "CodEmpresa"));
                    }
                }
            }
            return empresaLogin;
        }
    }

    /// <summary>
    /// Target for Json.NET when reading the on-premises endpoints. Field names match JSON
    /// properties case-insensitively, and a property missing from a response leaves the field null.
    /// </summary>
    private struct ApiUrlOnPremisesResult
    {
        public string UrlApiPainelIndicadores;
        public string versao;
    }
}
