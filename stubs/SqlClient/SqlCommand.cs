// Stand-in for System.Data.SqlClient.SqlCommand (SQL Server client): runs the command's T-SQL on the SQLite
// file of its SqlConnection, after TSql.Traduzir has rewritten it; IF blocks and OUTPUT ... INTO run here,
// the plain statements go to SQLite together, as one command; a stored procedure runs as the body that the
// database keeps for it (table "StandIn.Procedimentos").
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Every execution runs synchronously on the connection's SQLite database, so the
    /// ExecuteReaderAsync overloads return an already finished task and ignore their token, whereas
    /// SqlClient runs the command asynchronously and can cancel it through the token.
    /// </summary>
    public sealed class SqlCommand : DbCommand
    {
        readonly SqlParameterCollection parametros = new SqlParameterCollection();

        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) : this(cmdText) { Connection = connection; }
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection) { Transaction = transaction; }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlConnection Connection { get; set; }
        public new SqlTransaction Transaction { get; set; }
        public new SqlParameterCollection Parameters => parametros;

        protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlConnection)value; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (SqlTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => parametros;
        public new SqlParameter CreateParameter() => new SqlParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();
        /// <summary>
        /// Cancel and Prepare do nothing here; in SqlClient, Cancel tries to stop a command that is
        /// running and Prepare makes a prepared form of the command on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new SqlDataReader ExecuteReader(CommandBehavior behavior) => Executar(behavior);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Executar(behavior);
        public new Task<SqlDataReader> ExecuteReaderAsync() => Task.FromResult(ExecuteReader());
        public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteReader());

        public override int ExecuteNonQuery()
        {
            using (var r = Executar(CommandBehavior.Default))
            {
                r.Close();
                // SET NOCOUNT ON is dropped in translation, so this returns the count of affected
                // rows even where SqlClient, under NOCOUNT ON, would return -1.
                return r.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (var r = Executar(CommandBehavior.Default))
                return r.Read() ? r.GetValue(0) : null;
        }

        // ---------- execution ----------

        SqlDataReader Executar(CommandBehavior comportamento)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            if (CommandType == CommandType.StoredProcedure)
                return Procedimento();
            var lote = TSql.Traduzir(CommandText);
            var pendentes = new List<Instrucao>();
            int afetados = 0;
            bool dml = false;
            try
            {
                if (lote.Catalogo) Connection.CriarCatalogo();
                Rodar(lote.Instrucoes, pendentes, ref afetados, ref dml);
                var fecharConexao = (comportamento & CommandBehavior.CloseConnection) != 0 ? Connection : null;
                if (pendentes.Count == 0) return new SqlDataReader(null, null, dml ? afetados : -1, fecharConexao);
                dml |= pendentes.Any(i => i.Dml);
                var comando = Comando(pendentes);
                try
                {
                    var leitor = comando.ExecuteReader();
                    return new SqlDataReader(comando, leitor, dml ? afetados : -1, fecharConexao);
                }
                catch { comando.Dispose(); throw; }
            }
            catch (SqliteException e) { throw Erro(e, CommandText, e.Message.Contains("FOREIGN KEY constraint failed") ? Chave(lote) : null); }
        }

        // SQLite's "FOREIGN KEY constraint failed" names no key; SQL Server's error 547 names the table and the column (the code
        // reads them): the batch runs again with the keys deferred, in a savepoint undone after it, and foreign_key_check gives
        // the key that a row breaks then and did not before.
        string Chave(Lote lote)
        {
            const string violacoes = "SELECT v.\"table\", v.rowid, v.parent, f.\"from\", f.\"to\" FROM pragma_foreign_key_check v JOIN pragma_foreign_key_list(v.\"table\") f ON f.id = v.fkid";
            Func<List<string[]>> ler = () =>
            {
                var r = new List<string[]>();
                using (var c = new SqliteCommand(violacoes, Connection.Sqlite))
                using (var l = c.ExecuteReader())
                    while (l.Read()) r.Add(Enumerable.Range(0, 5).Select(i => Convert.ToString(l.GetValue(i))).ToArray());
                return r;
            };
            try
            {
                var antes = ler().Select(v => string.Join("|", v)).ToList();
                using (var c = new SqliteCommand("SAVEPOINT tsql_chave; PRAGMA defer_foreign_keys = ON;", Connection.Sqlite)) c.ExecuteNonQuery();
                string[] k;
                try
                {
                    int afetados = 0;
                    bool dml = false;
                    var pendentes = new List<Instrucao>();
                    Rodar(lote.Instrucoes, pendentes, ref afetados, ref dml);
                    Descarregar(pendentes, ref afetados, ref dml);
                    k = ler().FirstOrDefault(v => !antes.Contains(string.Join("|", v)));
                }
                finally
                {
                    using (var c = new SqliteCommand("ROLLBACK TO tsql_chave; RELEASE tsql_chave; PRAGMA defer_foreign_keys = OFF;", Connection.Sqlite)) c.ExecuteNonQuery();
                }
                if (k == null) return null;
                string verbo = Regex.Match(CommandText, @"\b(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase).Value.ToUpperInvariant();
                return "The " + verbo + " statement conflicted with the " + (verbo == "DELETE" ? "REFERENCE" : "FOREIGN KEY") + " constraint \"FK_" + k[0] + "_" + k[2]
                    + "\". The conflict occurred in database \"" + Connection.Database + "\", table \"dbo." + (verbo == "DELETE" ? k[0] + "\", column '" + k[3] : k[2] + "\", column '" + k[4])
                    + "'.\r\nThe statement has been terminated.";
            }
            catch (SqliteException) { return null; }
        }

        // SQLite has no stored procedures: a procedure runs as the T-SQL body (Corpo) of its row in the database's
        // table "StandIn.Procedimentos" (Nome without [dbo]. and brackets), with the command's parameters; the
        // output parameters take the columns of the same name of the body's first row.
        SqlDataReader Procedimento()
        {
            string nome = Regex.Replace(CommandText.Replace("[", "").Replace("]", "").Trim(), @"^dbo\.", "", RegexOptions.IgnoreCase), corpo = null;
            try
            {
                using (var c = new SqliteCommand("SELECT Corpo FROM \"StandIn.Procedimentos\" WHERE Nome = @nome", Connection.Sqlite))
                {
                    c.Parameters.Add(new SqliteParameter("@nome", nome));
                    corpo = c.ExecuteScalar() as string;
                }
            }
            catch (SqliteException) { }
            if (corpo == null)
                throw new SqlException("Could not find stored procedure '" + CommandText + "'.", null);
            var comando = new SqlCommand(corpo, Connection, Transaction) { CommandTimeout = CommandTimeout };
            foreach (var p in parametros.Cast<SqlParameter>().Where(p => p.Direction != ParameterDirection.Output)) comando.Parameters.Add(p);
            using (var r = comando.ExecuteReader())
                if (r.Read())
                    foreach (var p in parametros.Cast<SqlParameter>().Where(p => p.Direction != ParameterDirection.Input))
                    {
                        var v = r[p.Nome.Substring(1)];     // in the parameter's type, as SqlClient gives it
                        p.Value = v != DBNull.Value && Enum.TryParse(p.DbType.ToString(), out TypeCode tipo) ? Convert.ChangeType(v, tipo) : v;
                    }
            return new SqlDataReader(null, null, -1, null);
        }

        // Runs IFs and OUTPUT ... INTO now; plain statements wait in pendentes, to be run together.
        void Rodar(List<Instrucao> lista, List<Instrucao> pendentes, ref int afetados, ref bool dml)
        {
            foreach (var ins in lista)
            {
                if (ins.Condicao != null)
                {
                    Descarregar(pendentes, ref afetados, ref dml);
                    object cond;
                    using (var c = Comando(new List<Instrucao> { new Instrucao { Sql = ins.Condicao, Parametros = ins.Parametros } })) cond = c.ExecuteScalar();
                    Rodar(Convert.ToInt64(cond) != 0 ? ins.Entao : ins.Senao, pendentes, ref afetados, ref dml);
                }
                else if (ins.Sql == null) Rodar(ins.Entao, pendentes, ref afetados, ref dml);
                else if (ins.SaidaPara != null)
                {
                    Descarregar(pendentes, ref afetados, ref dml);
                    var linhas = new List<object[]>();
                    using (var c = Comando(new List<Instrucao> { ins }))
                    using (var r = c.ExecuteReader())
                        while (r.Read()) { var v = new object[r.FieldCount]; r.GetValues(v); linhas.Add(v); }
                    foreach (var v in linhas)
                        using (var c = new SqliteCommand("INSERT INTO " + ins.SaidaPara + " VALUES (" + string.Join(",", v.Select((_, i) => "@p" + i)) + ")", Connection.Sqlite))
                        {
                            for (int i = 0; i < v.Length; i++) c.Parameters.Add(new SqliteParameter("@p" + i, TSqlFuncoes.ParaSqlite(v[i], null)));
                            c.ExecuteNonQuery();
                        }
                    afetados += linhas.Count;
                    dml = true;
                }
                else pendentes.Add(ins);
            }
        }

        void Descarregar(List<Instrucao> pendentes, ref int afetados, ref bool dml)
        {
            if (pendentes.Count == 0) return;
            using (var c = Comando(pendentes)) afetados += Math.Max(0, c.ExecuteNonQuery());
            dml |= pendentes.Any(i => i.Dml);
            pendentes.Clear();
        }

        SqliteCommand Comando(List<Instrucao> instrucoes)
        {
            var c = new SqliteCommand(string.Join(";\n", instrucoes.Select(i => i.Sql)), Connection.Sqlite)
            {
                // A CommandTimeout of 0 or less becomes 3600 seconds here, and anything above 3600
                // is cut to 3600; in SqlClient 0 means no time limit, and setting a negative value
                // throws.
                CommandTimeout = CommandTimeout <= 0 || CommandTimeout > 3600 ? 3600 : CommandTimeout
            };
            foreach (var nome in instrucoes.SelectMany(i => i.Parametros).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var p = parametros.Procurar(nome) ?? throw new SqlException("Must declare the scalar variable \"" + nome + "\".", null);
                if (p.Value == null)
                    throw new SqlException("The parameterized query expects the parameter '" + p.Nome + "', which was not supplied.", null);
                c.Parameters.Add(new SqliteParameter(nome, TSqlFuncoes.ParaSqlite(p.Value, p.TipoDefinido)));
            }
            return c;
        }

        // SQLite's message; a missing column or table, or a key's conflict (chave), as SQL Server words it (the code reads Number 207 and the name).
        internal static SqlException Erro(SqliteException e, string sql, string chave = null)
        {
            string msg = e.Message.Replace("SQLite error", "").Trim();
            sql = sql.Trim();
            // Each SQLite error is also written to standard error with up to 1000 characters of
            // the T-SQL; SqlClient writes nothing to the console.
            Console.Error.WriteLine("[SqlClient stand-in] " + msg + "\n  T-SQL: " + (sql.Length > 1000 ? sql.Substring(0, 1000) + " ..." : sql));
            if (chave != null) return new SqlException(chave, e, 547);
            var m = Regex.Match(Regex.Replace(msg, @"^table \S+ has no column named ", "no such column: "), @"no such (column|table): (?:\w+\.)?(.+)$");   // also an INSERT's column list
            if (!m.Success) return new SqlException(msg, e);
            bool coluna = m.Groups[1].Value == "column";
            return new SqlException((coluna ? "Invalid column name '" : "Invalid object name '") + m.Groups[2].Value.Trim() + "'.", e, coluna ? 207 : 208);
        }
    }
}
