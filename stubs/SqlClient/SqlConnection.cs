// Stand-in for System.Data.SqlClient.SqlConnection, SqlTransaction and SqlException (SQL Server client):
// a connection to a SQLite file through Mono.Data.Sqlite. The connection string's "Data Source" names the
// file; a relative path is taken from the application's base directory (the web root).
// SQLite has one writer at a time, SQL Server locks rows: so a connection opened while another connection of the
// same request (on any thread) holds a transaction on that file shares its SQLite connection (it sees that
// transaction's rows, as NOLOCK does, and its own BeginTransaction is a SAVEPOINT); otherwise it gets its own.
// WAL mode: readers and one writer at a time, the others wait (busy timeout).
// Compiled into the project as source, so these types win over the framework's (warning CS0436).
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        string connectionString = "";
        Fisica fisica;
        internal SqlTransaction Transacao;

        // One SQLite connection, used by one or more SqlConnections; Transacoes: BEGIN, then SAVEPOINTs.
        internal sealed class Fisica
        {
            public SqliteConnection Sqlite;
            public string Arquivo;
            public object Fluxo;
            public int Usos;
            public readonly List<SqlTransaction> Transacoes = new List<SqlTransaction>();
        }

        // The SQLite connections that hold a transaction; Fluxo (an AsyncLocal, so it follows an async request from
        // thread to thread while its transaction is open) tells the requests apart.
        static readonly List<Fisica> emTransacao = new List<Fisica>();
        static readonly AsyncLocal<object> fluxo = new AsyncLocal<object>();
        internal SqliteConnection Sqlite => fisica?.Sqlite;

        public SqlConnection() { }
        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get => connectionString;
            set => connectionString = value ?? "";
        }

        // "key=value" pairs split by ';', with any whitespace or line breaks around them.
        string Chave(params string[] nomes)
        {
            foreach (var parte in connectionString.Split(';'))
            {
                int i = parte.IndexOf('=');
                if (i < 0) continue;
                string chave = string.Join(" ", parte.Substring(0, i).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                if (nomes.Any(n => n.Equals(chave, StringComparison.OrdinalIgnoreCase))) return parte.Substring(i + 1).Trim();
            }
            return "";
        }

        public override string DataSource => Chave("Data Source", "Server", "Address", "Addr", "Network Address");
        public override string Database => Chave("Initial Catalog", "Database");
        public override string ServerVersion => "12.00.2000";
        public override ConnectionState State => fisica != null ? ConnectionState.Open : ConnectionState.Closed;

        string Arquivo
        {
            get
            {
                string f = DataSource.Replace('\\', '/');
                return Path.IsPathRooted(f) ? f : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f);
            }
        }

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            string arquivo = Arquivo;
            if (DataSource == "" || !File.Exists(arquivo))
                throw new SqlException("Cannot open database \"" + Database + "\" requested by the login: the database file " + arquivo + " does not exist.", null);
            lock (emTransacao)
            {
                emTransacao.RemoveAll(f => f.Transacoes.Count == 0);
                fisica = emTransacao.LastOrDefault(f => f.Arquivo == arquivo && f.Fluxo == fluxo.Value);
            }
            if (fisica == null)
            {
                // Mono.Data.Sqlite sets the journal mode named here at each open (by default DELETE, which waits for the others)
                var sqlite = new SqliteConnection("Data Source=" + arquivo + ";Version=3;Journal Mode=WAL");
                sqlite.Open();
                TSqlFuncoes.Registrar(sqlite);
                using (var c = new SqliteCommand("PRAGMA busy_timeout=30000; PRAGMA foreign_keys=ON;", sqlite)) c.ExecuteNonQuery();   // keys enforced, as SQL Server does
                fisica = new Fisica { Sqlite = sqlite, Arquivo = arquivo };
                Grafias();
            }
            fisica.Usos++;
        }

        public override void Close()
        {
            if (fisica == null) return;
            if (Transacao != null) Transacao.Rollback();
            if (--fisica.Usos == 0) fisica.Sqlite.Dispose();
            fisica = null;
        }

        static readonly Dictionary<string, long> versoes = new Dictionary<string, long>();

        // Tells the rewriter how the database spells its names, and its columns' types, again after each change of the schema.
        void Grafias()
        {
            var nomes = new List<string>();
            var colunas = new List<(string, string, string)>();
            using (var c = new SqliteCommand("PRAGMA schema_version", fisica.Sqlite))
            {
                long versao = Convert.ToInt64(c.ExecuteScalar());
                lock (versoes)
                {
                    if (versoes.TryGetValue(fisica.Arquivo, out var v) && v == versao) return;
                    versoes[fisica.Arquivo] = versao;
                }
            }
            try
            {
                using (var c = new SqliteCommand("SELECT m.name, p.name, p.type FROM sqlite_master m LEFT JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view')", fisica.Sqlite))
                using (var r = c.ExecuteReader())
                    while (r.Read())
                    {
                        nomes.Add(r.GetString(0));
                        if (!r.IsDBNull(1)) { nomes.Add(r.GetString(1)); colunas.Add((r.GetString(0), r.GetString(1), r.GetString(2))); }
                    }
            }
            catch (SqliteException) { }                  // a view over a missing table
            TSql.Grafias(nomes, colunas);
        }

        // BEGIN IMMEDIATE (takes the write lock now, waiting for the other writers), or a SAVEPOINT inside a shared one.
        internal void Iniciar(SqlTransaction t)
        {
            int nivel = fisica.Transacoes.Count;
            Executar(nivel == 0 ? "BEGIN IMMEDIATE" : "SAVEPOINT tsql" + nivel);
            fisica.Transacoes.Add(t);
            if (nivel > 0) return;
            fisica.Fluxo = fluxo.Value ?? (fluxo.Value = new object());
            lock (emTransacao) emTransacao.Add(fisica);
        }

        // Ends t and the transactions begun after it on the same SQLite connection.
        internal void Concluir(SqlTransaction t, bool confirmar)
        {
            var f = fisica;
            int nivel = f.Transacoes.IndexOf(t);
            if (nivel < 0) return;                       // already ended by the transaction it was inside
            f.Transacoes.RemoveRange(nivel, f.Transacoes.Count - nivel);
            Executar(nivel == 0 ? (confirmar ? "COMMIT" : "ROLLBACK") : confirmar ? "RELEASE tsql" + nivel : "ROLLBACK TO tsql" + nivel + "; RELEASE tsql" + nivel);
        }

        void Executar(string sql)
        {
            try { using (var c = new SqliteCommand(sql, fisica.Sqlite)) c.ExecuteNonQuery(); }
            catch (SqliteException e) { throw SqlCommand.Erro(e, sql); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException("ChangeDatabase");

        public new SqlTransaction BeginTransaction() => BeginTransaction(IsolationLevel.ReadCommitted);
        public new SqlTransaction BeginTransaction(IsolationLevel iso)
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("Invalid operation. The connection is closed.");
            if (Transacao != null) throw new InvalidOperationException("SqlConnection does not support parallel transactions.");
            return Transacao = new SqlTransaction(this, iso);
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel iso) => BeginTransaction(iso);

        public new SqlCommand CreateCommand() => new SqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        // The INFORMATION_SCHEMA and sys views that the code's catalog queries read, made when missing (a rollback drops them).
        internal void CriarCatalogo()
        {
            const string colunas = "FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite%'";
            var sql = new List<string>
            {
                "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_COLUMNS AS SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, " +
                "p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE WHEN p.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
                "TSQL_TIPO(p.type, 0) COLLATE NOCASE AS DATA_TYPE, TSQL_TIPO(p.type, 1) AS CHARACTER_MAXIMUM_LENGTH, TSQL_TIPO(p.type, 2) AS NUMERIC_PRECISION, TSQL_TIPO(p.type, 3) AS NUMERIC_SCALE " + colunas,
                "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_TABLES AS SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, " +
                "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite%'",
                "CREATE TEMP VIEW IF NOT EXISTS INFORMATION_SCHEMA_DOMAINS AS SELECT NULL AS DOMAIN_NAME, NULL AS DATA_TYPE WHERE 0",
                "CREATE TEMP VIEW IF NOT EXISTS sys_COLUMNS AS SELECT m.name COLLATE NOCASE AS object_id, p.name COLLATE NOCASE AS name, TSQL_TIPO(p.type, 0) AS system_type_id, " +
                "TSQL_TIPO(p.type, 0) AS user_type_id, p.pk = 1 AND upper(p.type) = 'INTEGER' AS is_identity, 1 - p.\"notnull\" AS is_nullable " + colunas,
                "CREATE TEMP VIEW IF NOT EXISTS sys_TYPES AS SELECT DISTINCT system_type_id, user_type_id, system_type_id AS name FROM sys_COLUMNS",
                "CREATE TEMP VIEW IF NOT EXISTS sys_SYSTYPES AS SELECT NULL AS xtype, NULL AS name WHERE 0",
            };
            using (var c = new SqliteCommand(string.Join(";", sql), Sqlite)) c.ExecuteNonQuery();
        }
    }

    public sealed class SqlTransaction : DbTransaction
    {
        SqlConnection conexao;
        readonly IsolationLevel nivel;

        internal SqlTransaction(SqlConnection conexao, IsolationLevel nivel)
        {
            this.nivel = nivel;                                 // SQLite has one level: serializable
            conexao.Iniciar(this);
            this.conexao = conexao;
        }

        public new SqlConnection Connection => conexao;
        protected override DbConnection DbConnection => conexao;
        public override IsolationLevel IsolationLevel => nivel;

        public override void Commit() { Concluir(true); }
        public override void Rollback() { Concluir(false); }

        void Concluir(bool confirmar)
        {
            if (conexao == null) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
            var c = conexao;
            c.Transacao = null;
            conexao = null;
            c.Concluir(this, confirmar);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && conexao != null) Rollback();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(string message, Exception inner, int number = 0) : base(message, inner) { Number = number; }

        /// <summary>207 invalid column, 208 invalid object, 547 a foreign key's conflict; 0 for the other errors.</summary>
        public int Number { get; }
    }
}
