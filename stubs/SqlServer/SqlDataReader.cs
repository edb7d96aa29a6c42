// Stand-in for SQL Server, for tests on machines without it: SqlDataReader of System.Data.SqlClient,
// over SQLite's reader. SQLite keeps integers, reals and text; a column's values are given back in
// the .NET type its declared SQL Server type has (INT → int, BIT → bool, DECIMAL → decimal,
// DATETIME → DateTime, ...), as SqlClient would; a computed column by the type of its value.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : DbDataReader
    {
        readonly SqliteCommand _cmd;
        readonly SqliteDataReader _r;
        readonly int _rows;
        readonly SqlConnection _closeWith;
        bool _onRow;

        internal SqlDataReader(SqliteCommand cmd, int rowsBefore, SqlConnection closeWith)
        {
            _cmd = cmd;
            _r = cmd.ExecuteReader();
            _rows = rowsBefore;
            _closeWith = closeWith;
        }

        /// <summary>
        /// For a computed column SQLite names the type of the current row's value, so the type can
        /// change from row to row, unlike SqlClient, where each column has one type for the whole
        /// result.
        /// </summary>
        public override Type GetFieldType(int i)
        {
            string t = _r.GetDataTypeName(i).ToUpperInvariant();
            if (t.StartsWith("BIGINT")) return typeof(long);
            if (t.Contains("INT")) return typeof(int);
            if (t.StartsWith("BIT")) return typeof(bool);
            if (t.StartsWith("DECIMAL") || t.StartsWith("NUMERIC") || t.Contains("MONEY")) return typeof(decimal);
            if (t.StartsWith("FLOAT") || t.StartsWith("REAL") || t.StartsWith("DOUBLE")) return typeof(double);
            if (t.StartsWith("DATE") || t.Contains("DATETIME")) return typeof(DateTime);
            if (t.Contains("BINARY")) return typeof(byte[]);
            // SQLite names BLOB a computed column's NULL, and its type before the first row is read.
            if (t == "BLOB") return _onRow && !_r.IsDBNull(i) ? typeof(byte[]) : typeof(object);
            return typeof(string);
        }

        public override object GetValue(int i)
        {
            object v = _r.GetValue(i);
            Type t = GetFieldType(i);
            if (v is DBNull || t.IsInstanceOfType(v)) return v;
            try
            {
                return t == typeof(DateTime) ? DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
                                             : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                // A value that will not convert is given back as SQLite stored it, not in the
                // column's type, which SqlClient always gives.
                return v;
            }
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => 0;
        public override int FieldCount => _r.FieldCount;
        public override bool HasRows => _r.HasRows;
        public override bool IsClosed => _r.IsClosed;
        public override int RecordsAffected => _rows == 0 ? _r.RecordsAffected : _rows + Math.Max(_r.RecordsAffected, 0);
        public override bool Read() => _onRow = _r.Read();
        public override bool NextResult() { _onRow = false; return _r.NextResult(); }
        public override string GetName(int ordinal) => _r.GetName(ordinal);
        public override int GetOrdinal(string name) => _r.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => _r.GetDataTypeName(ordinal);
        public override bool IsDBNull(int ordinal) => _r.IsDBNull(ordinal);
        /// <summary>
        /// The typed getters convert whatever the value is; SqlClient's throw InvalidCastException
        /// when the column is not of that type.
        /// </summary>
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => Guid.Parse(GetString(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            _r.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            _r.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override void Close()
        {
            _r.Dispose();
            _cmd.Dispose();
            _closeWith?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
