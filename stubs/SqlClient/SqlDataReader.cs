// Stand-in for System.Data.SqlClient.SqlDataReader (SQL Server client): reads the rows of a SQLite command and
// gives each value the CLR type that SqlClient returns for the column's declared SQL Server type (int -> Int32,
// bit -> Boolean, money/decimal -> Decimal with the column's scale, datetime -> DateTime, ...); expressions
// are typed by their value (integers -> Int32, so COUNT(*) casts to int; reals -> Decimal; stored dates -> DateTime).
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : DbDataReader
    {
        SqliteCommand comando;
        SqliteDataReader leitor;
        readonly int afetados;
        readonly SqlConnection fecharConexao;
        Type[] tipos;
        int[] escalas;
        bool fechado, temLinhas;

        internal SqlDataReader(SqliteCommand comando, SqliteDataReader leitor, int afetados, SqlConnection fecharConexao)
        {
            this.comando = comando;
            this.leitor = leitor;
            this.afetados = afetados;
            this.fecharConexao = fecharConexao;
            temLinhas = leitor != null && leitor.HasRows;
        }

        void Tipos()
        {
            if (tipos != null) return;
            int n = FieldCount;
            tipos = new Type[n];
            escalas = new int[n];
            for (int i = 0; i < n; i++) tipos[i] = TSqlFuncoes.Tipo(leitor.GetDataTypeName(i), out escalas[i]);
        }

        // The stored value, read the way its storage class allows (SQLite keeps what it was given).
        object Bruto(int i)
        {
            var tipo = tipos[i];
            if (tipo == null || tipo == typeof(string) || tipo == typeof(byte[])) return leitor.GetValue(i);
            try
            {
                if (tipo == typeof(DateTime) || tipo == typeof(TimeSpan) || tipo == typeof(Guid)) return leitor.GetString(i);
                return tipo == typeof(decimal) || tipo == typeof(double) || tipo == typeof(float) ? (object)leitor.GetDouble(i) : leitor.GetInt64(i);
            }
            catch (InvalidCastException)
            {
                try { return leitor.GetInt64(i); } catch (InvalidCastException) { }
                try { return leitor.GetDouble(i); } catch (InvalidCastException) { }
                return leitor.GetString(i);
            }
        }

        public override object GetValue(int ordinal)
        {
            Tipos();
            if (leitor.IsDBNull(ordinal)) return DBNull.Value;
            return TSqlFuncoes.ParaClr(Bruto(ordinal), tipos[ordinal], escalas[ordinal]);
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool Read()
        {
            if (leitor == null) return false;
            try { return leitor.Read(); }
            catch (SqliteException e) { throw SqlCommand.Erro(e, ""); }
        }

        public override bool NextResult()
        {
            tipos = null;
            bool r = leitor != null && leitor.NextResult();
            temLinhas = r && leitor.HasRows;
            return r;
        }

        public override void Close()
        {
            if (fechado) return;
            fechado = true;
            leitor?.Close();
            comando?.Dispose();
            fecharConexao?.Close();
        }

        public override bool IsClosed => fechado;
        public override int RecordsAffected => afetados < 0 ? -1 : afetados + (leitor?.RecordsAffected ?? 0);
        public override bool HasRows => temLinhas;      // as SqlClient: still true once the rows are read
        public override int FieldCount => leitor?.FieldCount ?? 0;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetName(int ordinal) => leitor.GetName(ordinal);

        public override int GetOrdinal(string name)
        {
            int i = leitor == null ? -1 : leitor.GetOrdinal(name);
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }

        public override string GetDataTypeName(int ordinal) => leitor.GetDataTypeName(ordinal);
        /// <summary>
        /// For an expression column (one with no declared type) this gives typeof(object), while
        /// GetValue gives an int, decimal, DateTime or string; SqlClient reports the expression's
        /// own type.
        /// </summary>
        public override Type GetFieldType(int ordinal) { Tipos(); return tipos[ordinal] ?? typeof(object); }
        public override bool IsDBNull(int ordinal) => leitor.IsDBNull(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        /// <summary>
        /// This always returns null here; SqlClient's GetSchemaTable gives a DataTable that
        /// describes each result column.
        /// </summary>
        public override DataTable GetSchemaTable() => null;

        /// <summary>
        /// The typed getters convert the value with Convert, so GetInt32 on a bigint or decimal
        /// column succeeds here. SqlClient throws InvalidCastException when the column's type is
        /// not the getter's.
        /// </summary>
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        /// <summary>
        /// On a NULL column the cast throws InvalidCastException, where SqlClient throws
        /// SqlNullValueException.
        /// </summary>
        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var b = (byte[])GetValue(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - dataOffset));
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var s = GetString(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }
}
