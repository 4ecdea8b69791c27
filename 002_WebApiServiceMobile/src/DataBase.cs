/*
 * Static helpers for SQL Server: they run single-value SELECT queries, build INSERT and UPDATE
 * text from the table catalog and an object's public fields, bind those fields as parameters, and
 * end transactions. Each pesquisa overload composes "Select campo As Dado From tabela [Where
 * filtro]". It runs either on a new connection from Funcoes.ConnString(false) or on the caller's
 * connection and transaction, and returns the first row's Dado value. montaSql names its
 * placeholders through converteColunaToAtributo and addParametros names parameters after field
 * names, so the two line up only when given the same object. Many methods rewrap failures in a
 * plain Exception that keeps only the message plus context text.
 */
using WebApiServiceMobile.Models.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;

/// <summary>
/// Descri豫o resumida de DataBase
/// </summary>
public class DataBase
{
    /// <summary>
    /// Every member is static, so an instance carries no state.
    /// </summary>
    public DataBase()
    {
    }

    /// <summary>
    /// Cria os parametros de uma instrucao sql caso os parametros nao ja existam
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="sql"></param>
    /// <param name="parametros"></param>
    public static void createParametersFromString(SqlCommand cmd, string sql, Array parametros)
    {
        try
        {
            Regex reg = new Regex(@"[@]+[A-z0-9]*");
            Match m = reg.Match(sql);
            // Values are taken from parametros by position, one per new distinct name. With "A =
            // @a And B = @b Or C = @a" and {1, 2}, @a gets 1 and @b gets 2, and the second @a
            // consumes nothing.
            int index = 0;

            while (m.Success == true)
            {
                // Names already on the command, whether added by the caller or earlier in this
                // loop, use no array element. More new names than elements makes GetValue throw,
                // which is rewrapped below.
                if (!existeParametro(cmd.Parameters, m.Value))
                {
                    cmd.Parameters.AddWithValue(m.Value, parametros.GetValue(index));
                    index += 1;
                }
                m = m.NextMatch();
            }
        }
        catch (Exception e)
        {
            // The original exception type and stack trace are dropped; only its message survives,
            // tagged with class and function.
            throw new Exception(e.Message + "\nClass: DataBase Function: createParametersFromString");
        }
    }

    /// <summary>
    /// Verifica se o parametro existe em uma coleção
    /// </summary>
    /// <param name="parametros"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    private static bool existeParametro(SqlParameterCollection parametros, string name)
    {
        try
        {
            foreach (SqlParameter p in parametros)
            {
                // Exact, case-sensitive comparison, so "@Id" and "@id" count as different
                // parameters.
                if (p.ParameterName == name)
                {
                    return true;
                }
            }

            return false;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + "\nClass: DataBase Function: existeParametro");
        }
    }

    /// <summary>
    /// Commita ou realiza rollback de uma transacao
    /// </summary>
    /// <param name="transacao"></param>
    /// <param name="commit"></param>
    public static void gerenciarTransacao(SqlTransaction transacao, bool commit)
    {
        try
        {
            // A SqlTransaction's Connection becomes null once it has been committed or rolled
            // back, so a second call for the same transaction does nothing.
            if (transacao != null)
                if (transacao.Connection != null)
                {
                    if (commit == true)
                    {
                        // The connection stays open and remains the caller's to close.
                        transacao.Commit();
                        transacao.Dispose();
                    }
                    else
                    {
                        transacao.Rollback();
                        transacao.Dispose();
                    }
                }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Commita ou realiza rollback de uma transacao
    /// </summary>
    /// <param name="transacao"></param>
    /// <param name="commit"></param>
    /// <param name="con"></param>
    public static void gerenciarTransacao(SqlTransaction transacao, SqlConnection con, bool commit)
    {
        try
        {
            // Unlike the other overload, this one does not check Connection, so an already
            // finished transaction makes Commit or Rollback throw. In that case the Dispose calls
            // below are skipped. A null transaction leaves con untouched.
            if (transacao != null)
            {
                if (commit == true)
                {
                    transacao.Commit();
                    transacao.Dispose();
                    con.Dispose();
                }
                else
                {
                    transacao.Rollback();
                    transacao.Dispose();
                    con.Dispose();
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Retorna o primeiro valor do select para o campo desejado
    /// </summary>
    /// <param name="campo"></param>
    /// <param name="tabela"></param>
    /// <param name="filtro"></param>
    /// <returns></returns>
    public static object pesquisa(string campo, string tabela, string filtro, SqlParameterCollection parametros)
    {
        try
        {
            string sql = "";
            object ret = null;

            // The pieces are joined verbatim. For campo "Nome", tabela "Cliente" and filtro "Id =
            // @id", the text is "Select Nome As Dado From Cliente Where Id = @id". The alias Dado
            // is the column read back below.
            if (!string.IsNullOrEmpty(filtro))
                sql = "Select " + campo + " As Dado From " + tabela + " Where " + filtro;
            else
                sql = "Select " + campo + " As Dado From " + tabela;

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = con;

                    // Parameters are copied by name and value into new ones because a SqlParameter
                    // cannot belong to two collections. The type is re-inferred by AddWithValue,
                    // so any type set on the originals is lost.
                    foreach (SqlParameter p in parametros)
                    {
                        cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
                    }

                    using (SqlDataReader rs = cmd.ExecuteReader())
                    {
                        // Only the first row is read. An empty result returns null.
                        if (rs.HasRows == true)
                        {
                            rs.Read();
                            ret = Funcoes.DbNull(rs, "Dado");
                        }
                    }
                }
            }

            return ret;
        }
        catch (Exception e)
        {
            // Only Message and Source of the original exception are kept.
            throw new Exception(e.Message + " - " + e.Source);
        }
    }

    /// <summary>
    /// Retorna o primeiro valor do select para o campo desejado
    /// </summary>
    /// <param name="campo"></param>
    /// <param name="tabela"></param>
    /// <param name="filtro"></param>
    /// <returns></returns>
    public static object pesquisa(string campo, string tabela, string filtro)
    {
        // No parameters are bound here, so filtro must not contain @placeholders.
        try
        {
            string sql = "";
            object ret = null;

            if (!string.IsNullOrEmpty(filtro))
                sql = "Select " + campo + " As Dado From " + tabela + " Where " + filtro;
            else
                sql = "Select " + campo + " As Dado From " + tabela;

            using (SqlConnection con = new SqlConnection(Funcoes.ConnString(false)))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = con;

                    using (SqlDataReader rs = cmd.ExecuteReader())
                    {
                        if (rs.HasRows == true)
                        {
                            rs.Read();
                            ret = Funcoes.DbNull(rs, "Dado");
                        }
                    }
                }
            }

            return ret;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }

    /// <summary>
    /// Efetua o select passando os parametros, utilizando transação
    /// </summary>
    /// <param name="campo"></param>
    /// <param name="tabela"></param>
    /// <param name="filtro"></param>
    /// <param name="parametros"></param>
    /// <param name="con"></param>
    /// <param name="trans"></param>
    /// <returns></returns>
    public static object pesquisa(string campo, string tabela, string filtro, SqlParameterCollection parametros, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            string sql = "";
            object ret = null;

            if (!string.IsNullOrEmpty(filtro))
                sql = "Select " + campo + " As Dado From " + tabela + " Where " + filtro;
            else
                sql = "Select " + campo + " As Dado From " + tabela;


            // Runs on the caller's connection, which must already be open with trans belonging to
            // it. Neither is closed here.
            using (SqlCommand cmd = new SqlCommand(sql, con, trans))
            {

                foreach (SqlParameter p in parametros)
                    cmd.Parameters.AddWithValue(p.ParameterName, p.Value);

                using (SqlDataReader rs = cmd.ExecuteReader())
                {
                    if (rs.HasRows == true)
                    {
                        rs.Read();
                        ret = Funcoes.DbNull(rs, "Dado");
                    }
                }
            }


            return ret;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }

    /// <summary>
    /// Same query as the overloads above, with parameter values supplied as a positional array
    /// instead of a named collection.
    /// </summary>
    public static object pesquisa(string campo, string tabela, string filtro, Array parametros, SqlConnection con, SqlTransaction trans)
    {
        try
        {
            string sql = "";
            object ret = null;

            if (!string.IsNullOrEmpty(filtro))
                sql = "Select " + campo + " As Dado From " + tabela + " Where " + filtro;
            else
                sql = "Select " + campo + " As Dado From " + tabela;


            using (SqlCommand cmd = new SqlCommand(sql, con, trans))
            {

                // Placeholders are found in the full built text, including any in campo or tabela,
                // and receive the array values in order of first appearance.
                createParametersFromString(cmd, sql, parametros);

                using (SqlDataReader rs = cmd.ExecuteReader())
                {
                    if (rs.HasRows == true)
                    {
                        rs.Read();
                        ret = Funcoes.DbNull(rs, "Dado");
                    }
                }
            }


            return ret;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message + " - " + e.Source);
        }
    }

    /// <summary>
    /// Returns statement text only. The caller must bind values, usually with addParametros on the
    /// same object, before executing on con and transacao.
    /// </summary>
    public static string montaSql(string tabela, bool update, object objOperacao, string where, SqlConnection con, SqlTransaction transacao)
    {
        string sql = "";
        // Lists the table's non-identity columns ordered by column name, resolving user-defined
        // types to their base type. Only Coluna is used below. The table is matched by name alone.
        string columns = @"SELECT DISTINCT OBJECT_NAME(object_id) AS Tabela, c.name AS Coluna, ISNULL(st.type, t.name) AS TipoDados
                         FROM sys.COLUMNS c
                              INNER JOIN sys.types t ON t.system_type_id = c.system_type_id 
                              LEFT JOIN 
                                    (
                                    select t.system_type_id, sd.DATA_TYPE AS type
                                    from sys.systypes st
                                    inner join sys.types t on t.system_type_id = st.xtype and t.system_type_id != t.user_type_id
                                    inner join INFORMATION_SCHEMA.DOMAINS sd on sd.domain_name = st.name
                                    ) st ON st.system_type_id=c.system_type_id
                        WHERE is_identity = 'false' AND OBJECT_NAME(object_id) = @tabela AND t.name <> 'sysname'
                        ORDER BY Tabela, Coluna";
        string values = "VALUES (";


        using (SqlCommand cmd = new SqlCommand(columns, con, transacao))
        {
            // A null table name is sent as DBNull and matches no rows.
            cmd.Parameters.AddWithValue("@tabela", (object)tabela ?? DBNull.Value);

            using (SqlDataReader rs = cmd.ExecuteReader())
            {

                if (update == false)
                    sql = "INSERT INTO " + tabela + "(";
                else
                    sql = "UPDATE " + tabela + " SET ";

                while (rs.Read())
                {
                    // A column is written only when the object has a public field with the
                    // converted name, so the object decides which columns appear.
                    if (existeAtributo(rs["Coluna"].ToString(), objOperacao))
                    {
                        if (update == false)
                        {
                            sql += rs["Coluna"].ToString() + ", ";
                            values += "@" + converteColunaToAtributo(rs["Coluna"].ToString()) + ", ";
                        }
                        else
                        {
                            // where is split on whitespace, and a column that appears as a
                            // separate token is kept out of SET. "Id_Cliente = @idCliente"
                            // excludes Id_Cliente, but "Id_Cliente=@idCliente" forms a single
                            // token and leaves it in SET.
                            string[] splitWhere = where.Split();

                            bool contemNaQuery = false;
                            foreach (string s in splitWhere)
                            {
                                if (s == rs["Coluna"].ToString())
                                {
                                    contemNaQuery = true;
                                    break;
                                }
                            }
                            if (!contemNaQuery)
                            {
                                sql += rs["Coluna"].ToString() + " = @" + converteColunaToAtributo(rs["Coluna"].ToString()) + ", ";
                            }
                        }

                    }
                }
            }
            // Drops the trailing comma. If no column matched, there is no comma, LastIndexOf
            // returns -1 and Remove throws.
            sql = sql.Remove(sql.LastIndexOf(','), 1);
            // With columns Id_Cidade and Nome_Cli, the result is "INSERT INTO Cliente(Id_Cidade,
            // Nome_Cli ) VALUES (@idCidade, @nomeCli )". An update gives "UPDATE Cliente SET
            // Nome_Cli = @nomeCli  WHERE " followed by where.
            if (update == false)
            {
                values = values.Remove(values.LastIndexOf(','), 1);
                sql += ") " + values + ")";
            }
            else
                sql += " WHERE " + where;

            return sql;
        }
    }

    public static string converteColunaToAtributo(string nomeNoBanco)
    {
        // Lowercases only the first character and removes every underscore after it.
        // "Nome_Cliente" becomes "nomeCliente" and "ID_CLI" becomes "iDCLI". An empty name makes
        // Substring throw.
        return nomeNoBanco.Substring(0, 1).ToLower() + nomeNoBanco.Remove(0, 1).Replace("_", "");
    }

    public static bool existeAtributo(string campo, object objeto)
    {
        // Only public fields are searched; properties are ignored, and the name match is
        // case-sensitive.
        System.Reflection.FieldInfo[] fields = objeto.GetType().GetFields();
        foreach (var f in fields)
        {
            if (f.Name == converteColunaToAtributo(campo))
                return true;
        }

        return false;
    }

    public static void addParametros(SqlCommand cmd, object objeto, bool assumirValorNulo)
    {
        System.Reflection.FieldInfo[] fields = objeto.GetType().GetFields();
        foreach (var f in fields)
        {
            // Each public field becomes "@" plus the field name, matching the placeholders
            // montaSql builds for the same object.
            var p = cmd.CreateParameter();
            try
            {
                p.SqlDbType = GetDBType(f.FieldType); //pega o tipo do objeto baseado no tipo dele na classe
            }
            catch
            {
                // Fields whose type GetDBType cannot map are skipped silently, so they get no
                // parameter.
                continue;
            }
            p.ParameterName = "@" + f.Name;
            if (f.FieldType == new WebApiServiceMobile.Models.Util.Tempo().GetType())
            {
                if (f.GetValue(objeto) == null)
                {
                    p.Value = DBNull.Value;
                }
                else
                {
                    // Tempo values are bound as whatever convertTempo returns, with a null field
                    // sent as DBNull.
                    p.Value = ((Tempo)f.GetValue(objeto)).convertTempo(); //Esse objeto eh personalizado e nao da para setar com DbType. Nesse caso eh passado apenas o valor responsavel pelo tempo, sendo que eh multiplicado depois
                }
            }
            else
            {
                p.Value = f.GetValue(objeto);
            }

            cmd.Parameters.Add(p);
        }

        // This pass covers every parameter on the command, including ones the caller added
        // earlier. Null or empty-text values always become DBNull.
        foreach (SqlParameter p in cmd.Parameters)
        {
            if (p.Value == null)
                p.Value = DBNull.Value;
            else if (p.Value.ToString() == String.Empty)
                p.Value = DBNull.Value;
            else if (p.SqlDbType == SqlDbType.Int)
            {
                // With assumirValorNulo true, an Int field holding 0 is sent as NULL. With false,
                // it stays 0.
                if (assumirValorNulo == true && Convert.ToInt32(p.Value) == 0)
                    p.Value = DBNull.Value;
            }
            else if (p.SqlDbType == SqlDbType.Decimal)
            {
                if (assumirValorNulo == true && Convert.ToDecimal(p.Value) == 0.0M)
                    p.Value = DBNull.Value;
            }
            else if (p.SqlDbType == SqlDbType.DateTime || p.SqlDbType == SqlDbType.Date)
            {
                // Dates become NULL, whatever the flag, when the value after Funcoes.zerarTime is
                // DateTime.MinValue or earlier than 1 January 1906.
                if (Funcoes.zerarTime(Convert.ToDateTime(p.Value)) == DateTime.MinValue)
                    p.Value = DBNull.Value;
                else if (Funcoes.zerarTime(Convert.ToDateTime(p.Value)) < new DateTime(1906, 1, 1))
                    p.Value = DBNull.Value;
            }
        }
    }

    /// <summary>
    /// Maps a field's CLR type to the SqlDbType used by addParametros; a Tempo field maps to Time.
    /// </summary>
    public static SqlDbType GetDBType(Type theType)
    {
        if (theType == new WebApiServiceMobile.Models.Util.Tempo().GetType())
            return SqlDbType.Time;

        SqlParameter p = null;
        TypeConverter tc = null;
        p = new SqlParameter();
        // The DbType converter parses the CLR type's short name. "Int32" gives DbType.Int32, which
        // the SqlParameter turns into SqlDbType.Int, and "String" gives NVarChar. A name with no
        // DbType member, such as "Nullable`1" or a custom class, makes ConvertFrom throw, and
        // addParametros catches that to skip the field.
        tc = TypeDescriptor.GetConverter(p.DbType);
        if (tc.CanConvertFrom(theType))
        {
            p.DbType = (DbType)tc.ConvertFrom(theType.Name);
        }
        else
        {
            p.DbType = (DbType)tc.ConvertFrom(theType.Name);
        }
        return p.SqlDbType;
    }
}
