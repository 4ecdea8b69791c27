// Stand-in for System.Data.SqlClient.SqlParameter and SqlParameterCollection (SQL Server client), for the
// SQLite-backed SqlCommand of this folder. Names are matched case-insensitively, with or without the '@'.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter : DbParameter
    {
        string nome = "";
        SqlDbType? tipo;

        public SqlParameter() { }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
        public SqlParameter(string parameterName, SqlDbType dbType) { ParameterName = parameterName; SqlDbType = dbType; }
        public SqlParameter(string parameterName, SqlDbType dbType, int size) : this(parameterName, dbType) { Size = size; }

        public override string ParameterName
        {
            get => nome;
            set => nome = value ?? "";
        }

        /// <summary>The name as the SQL text uses it: with its '@'.</summary>
        internal string Nome => nome.StartsWith("@") ? nome : "@" + nome;

        /// <summary>The type the code set (null: taken from the value, as AddWithValue does).</summary>
        internal SqlDbType? TipoDefinido => tipo;

        public SqlDbType SqlDbType
        {
            // With no type set, this reports NVarChar whatever Value holds; SqlClient infers the
            // type from Value (an int gives Int).
            get => tipo ?? SqlDbType.NVarChar;
            set => tipo = value;
        }

        /// <summary>
        /// DbType is a separate field here and is not kept in step with SqlDbType. In SqlClient,
        /// setting either one changes the other.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { tipo = null; DbType = DbType.String; }
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        readonly List<SqlParameter> lista = new List<SqlParameter>();

        /// <summary>
        /// There is no check for a null parameter or for one already in another collection;
        /// SqlClient rejects both with an exception.
        /// </summary>
        public SqlParameter Add(SqlParameter value) { lista.Add(value); return value; }
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size) => Add(new SqlParameter(parameterName, sqlDbType, size));
        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));
        public void AddRange(SqlParameter[] values) => lista.AddRange(values);

        public new SqlParameter this[int index] { get => lista[index]; set => lista[index] = value; }
        /// <summary>
        /// An unknown name reaches lista[-1] and throws ArgumentOutOfRangeException; SqlClient
        /// throws IndexOutOfRangeException.
        /// </summary>
        public new SqlParameter this[string parameterName] { get => lista[IndexOf(parameterName)]; set => lista[IndexOf(parameterName)] = value; }

        internal SqlParameter Procurar(string nome) => lista.FirstOrDefault(p => string.Equals(p.Nome, nome, StringComparison.OrdinalIgnoreCase));

        public override int Add(object value) { lista.Add((SqlParameter)value); return lista.Count - 1; }
        public override void AddRange(Array values) { foreach (SqlParameter p in values) lista.Add(p); }
        public override void Clear() => lista.Clear();
        public override bool Contains(object value) => lista.Contains((SqlParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)lista).CopyTo(array, index);
        public override int Count => lista.Count;
        public override IEnumerator GetEnumerator() => lista.GetEnumerator();
        public override int IndexOf(object value) => lista.IndexOf((SqlParameter)value);
        public override int IndexOf(string parameterName)
        {
            string nome = parameterName.StartsWith("@") ? parameterName : "@" + parameterName;
            return lista.FindIndex(p => string.Equals(p.Nome, nome, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) => lista.Insert(index, (SqlParameter)value);
        public override void Remove(object value) => lista.Remove((SqlParameter)value);
        public override void RemoveAt(int index) => lista.RemoveAt(index);
        public override void RemoveAt(string parameterName) => lista.RemoveAt(IndexOf(parameterName));
        public override object SyncRoot => lista;
        protected override DbParameter GetParameter(int index) => lista[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        protected override void SetParameter(int index, DbParameter value) => lista[index] = (SqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => this[parameterName] = (SqlParameter)value;
    }
}
