/*
 * Reads database settings from Config.ini or AppSettings.config in a folder, decodes them, and
 * opens an ADO connection over the SQLOLEDB provider. OpenConnService also points the shared
 * static LogArquivo path at that folder. Because of that, GeraLogExcecao writes beside the config
 * files once OpenConnService has run, and to the current directory before then. Nz and IIf support
 * the parsing, and Decryp decodes the Config.ini values.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using ADODB;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using ExceptionError = System.Exception;

namespace Inside.Service.Docs
{
    public class Functions
    {
        /// <summary>
        /// The path is relative, so it resolves against the process working directory until
        /// OpenConnService replaces it; the field is static and shared by every caller.
        /// </summary>
        private static string LogArquivo = "LogDll.txt";

        public static void GeraLogExcecao(string text)
        {
            // Each entry is the local time, a colon and the text, ended with CR LF; AppendAllText
            // creates the file when it is missing.
            File.AppendAllText(LogArquivo, DateTime.Now.ToString() + ": " + (text + Microsoft.VisualBasic.Constants.vbCrLf));
        }

        /// <summary>
        /// Shifts each character's ASCII code down by 23 and turns it back into a char; for
        /// example, a byte of 100 becomes 77.
        /// </summary>
        public static string Decryp(string texto)
        {
            string decryp = "";
            try
            {
                for (int i = 0, loopTo = texto.Length - 1; i <= loopTo; i++)
                {
                    // GetBytes on one character yields its ASCII byte, and characters outside
                    // ASCII become 63. Bytes below 23 give a negative code, which makes
                    // Convert.ToChar throw.
                    int codigoASCII = checked(Convert.ToInt32(System.Text.Encoding.ASCII.GetBytes(texto.Substring(i, 1))[0]) - 23);
                    decryp += Conversions.ToString(Convert.ToChar(codigoASCII));
                }
                return decryp;
            }
            catch (ExceptionError ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds and opens a connection from the first config file found, using the current
        /// directory when the argument is empty.
        /// </summary>
        public static ADODB.Connection OpenConnService(string pastaArquivoConfiguracao = "")
        {
            string servidor = "";
            string banco = "";
            string usuario = "";
            string senha = "";
            string txt;
            try
            {
                // Creates the ADO Connection COM object from its class id, so ADO must be
                // registered on the machine.
                ADODB.Connection con = (ADODB.Connection)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00000514-0000-0010-8000-00AA006D2EA4")));
                string config_delimitado = "Config.ini";
                string config_xml = "AppSettings.config";

                StreamReader objReader;
                // IIf returns object, hence the conversions back to string.
                string pastaArquivoConfiguracaoTmp = Conversions.ToString(Functions.IIf(pastaArquivoConfiguracao.Length > 0, pastaArquivoConfiguracao, Directory.GetCurrentDirectory()));
                // Adds a trailing backslash only when one is missing: C:\App becomes C:\App\,
                // while C:\App\ stays as it is.
                pastaArquivoConfiguracaoTmp = Conversions.ToString(Operators.AddObject(pastaArquivoConfiguracaoTmp, Functions.IIf(pastaArquivoConfiguracaoTmp.EndsWith("\\"), "", "\\")));
                // Set before any file is read, so later log calls land in the config folder even
                // if reading fails.
                LogArquivo = pastaArquivoConfiguracaoTmp + "LogDll.txt";


                // Config.ini takes precedence when both files exist; AppSettings.config is read
                // only in the else branch.
                if (Directory.EnumerateFiles(pastaArquivoConfiguracaoTmp, config_delimitado).Count() > 0)
                {
                    objReader = new StreamReader(pastaArquivoConfiguracaoTmp + config_delimitado, System.Text.Encoding.Default);
                    txt = objReader.ReadLine();
                    // Nz turns end of file into "", so the loop stops at end of file or at the
                    // first empty line; settings after a blank line are not read.
                    while (Operators.ConditionalCompareObjectNotEqual(Functions.Nz(txt, ""), "", false))
                    {
                        // Keys match by case-sensitive prefix, and a later line with the same key
                        // overwrites an earlier one. Each value is trimmed before it is decoded.
                        if (txt.StartsWith("Servidor=$#"))
                        {
                            servidor = Functions.Decryp(txt.Replace("Servidor=$#", "").Trim());
                        }

                        if (txt.StartsWith("Banco=$#"))
                        {
                            banco = Functions.Decryp(txt.Replace("Banco=$#", "").Trim());
                        }

                        if (txt.StartsWith("Usuário=$#"))
                        {
                            usuario = Functions.Decryp(txt.Replace("Usuário=$#", "").Trim());
                        }

                        if (txt.StartsWith("Senha=$#"))
                        {
                            senha = Functions.Decryp(txt.Replace("Senha=$#", "").Trim());
                        }

                        txt = objReader.ReadLine();
                    }
                }
                else if (Directory.EnumerateFiles(pastaArquivoConfiguracaoTmp, config_xml).Count() > 0)
                {
                    objReader = new StreamReader(pastaArquivoConfiguracaoTmp + config_xml, System.Text.Encoding.Default);
                    txt = objReader.ReadLine();
                    while (Operators.ConditionalCompareObjectNotEqual(Functions.Nz(txt, ""), "", false))
                    {
                        // Strips the add-element markup, so that an entry like <add key="database"
                        // value="X" /> becomes databaseX, leaving the key name fused to its value.
                        txt = txt.Replace("<add key=\"", "").Replace("\" value=\"", "").Replace("\" />", "").Trim();

                        if (txt.StartsWith("servidor"))
                        {
                            servidor = txt.Replace("servidor", "").Trim();
                        }

                        if (txt.StartsWith("database"))
                        {
                            banco = txt.Replace("database", "").Trim();
                        }

                        if (txt.StartsWith("usuarioBanco"))
                        {
                            // The user and password values are Base64 of ASCII bytes; invalid
                            // Base64 throws a FormatException out of the method.
                            usuario = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(txt.Replace("usuarioBanco", "").Trim()));
                        }

                        if (txt.StartsWith("senhaBanco"))
                        {
                            senha = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(txt.Replace("senhaBanco", "").Trim()));
                        }

                        txt = objReader.ReadLine();
                    }
                }
                else
                    throw new System.Exception($"Não foi possível localizar o arquivo {config_delimitado} ou {config_xml} na pasta do projeto.");

                // Keys missing from the file leave empty strings here, and the builder quotes
                // values that contain separators such as semicolons.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = servidor;
                builder.InitialCatalog = banco;
                builder.UserID = usuario;
                builder.Password = senha;
                builder.PersistSecurityInfo = true;

                con.ConnectionString = "Provider=SQLOLEDB;" + builder.ToString();
                // Empty arguments make Open use the ConnectionString just assigned; a failure to
                // open propagates to the caller.
                con.Open("", "", "", -1);
                return con;
            }
            catch (ExceptionError ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Treats both null and DBNull as missing: Nz(DBNull.Value, "") returns "", while any other
        /// value, including an empty string, is returned as is.
        /// </summary>
        public static object Nz(object value, object defaultReturn)
        {
            if (value == null || value == System.DBNull.Value == true)
                return defaultReturn;
            else
                return value;
        }

        /// <summary>
        /// Unlike the ?: operator, both branch values are evaluated by the caller before this runs.
        /// </summary>
        public static object IIf(bool expr, object seTrue, object seFalse)
        {
            try
            {
                if (expr)
                    return seTrue;
                else
                    return seFalse;
            }
            catch (ExceptionError ex)
            {
                return seFalse;
            }
        }

        /// <summary>
        /// Returns the text from the last dot to the end, dot included, so C:\docs\file.pdf gives
        /// .pdf. With no dot, LastIndexOf returns -1 and Substring throws.
        /// </summary>
        public static string getExtensionFile(string pathFile)
        {
            return pathFile.Substring(pathFile.LastIndexOf("."), pathFile.Length - pathFile.LastIndexOf("."));
        }
    }
}
