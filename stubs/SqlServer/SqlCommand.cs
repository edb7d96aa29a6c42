// Stand-in for SQL Server, for tests on machines without it: SqlCommand, SqlParameter,
// SqlParameterCollection and SqlDataAdapter of System.Data.SqlClient. A command's T-SQL is
// translated (TSql) and run by SQLite on the connection's file, in its open transaction.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : DbCommand
    {
        SqlConnection _connection;
        SqlTransaction _transaction;
        readonly SqlParameterCollection _parameters = new();

        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) : this(cmdText) { _connection = connection; }
        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction) : this(cmdText, connection) { _transaction = transaction; }

        public override string CommandText { get; set; } = "";
        /// <summary>
        /// Kept but never passed to SQLite, so no command here times out, unlike SqlClient, which
        /// aborts the command after this many seconds.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>
        /// Only text is run: a StoredProcedure type is ignored here, while SqlClient would call the
        /// procedure named in CommandText.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SqlConnection)value; }
        protected override DbTransaction DbTransaction { get => _transaction; set => _transaction = (SqlTransaction)value; }
        /// <summary>
        /// Does nothing here; SqlClient's Cancel tries to stop a running command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqlParameter();

        public override int ExecuteNonQuery()
        {
            using var r = ExecuteDbDataReader(CommandBehavior.Default);
            r.Close();
            return r.RecordsAffected;
        }

        public new SqlDataReader ExecuteReader() => (SqlDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        public override object ExecuteScalar()
        {
            using var r = ExecuteDbDataReader(CommandBehavior.Default);
            return r.Read() ? r.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var lits = new List<string>();
            int rows = 0;
            var cmd = Run(TSql.Mask(CommandText, lits), lits, ref rows);
            return new SqlDataReader(cmd, rows, behavior.HasFlag(CommandBehavior.CloseConnection) ? _connection : null);
        }

        // Runs a masked batch: each IF is decided when it is reached; the statements after the last
        // one are left in the SQLite command returned, for its reader.
        SqliteCommand Run(string m, List<string> lits, ref int rows)
        {
            int from = 0;
            while (TSql.FindIf(m, from, out int at, out string cond, out string then, out string other, out int end))
            {
                rows += NonQuery(m[from..at], lits);
                using (var test = Sqlite("SELECT CASE WHEN " + cond + " THEN 1 ELSE 0 END", lits))
                    if (Convert.ToInt64(test.ExecuteScalar()) == 1) rows += NonQuery(then, lits);
                    else if (other != null) rows += NonQuery(other, lits);
                from = end;
            }
            return Sqlite(m[from..], lits);
        }

        int NonQuery(string m, List<string> lits)
        {
            int rows = 0;
            using var cmd = Run(m, lits, ref rows);
            return rows + Math.Max(cmd.ExecuteNonQuery(), 0);
        }

        SqliteCommand Sqlite(string m, List<string> lits)
        {
            string sql = TSql.Unmask(TSql.Translate(m, lits, _parameters, _connection.Synonyms), lits);
            var cmd = _connection.Inner.CreateCommand();
            cmd.CommandText = sql.Trim().Trim(';').Trim() == "" ? "SELECT NULL WHERE 0" : sql;
            // The connection's open transaction is used whatever the command's Transaction is;
            // SqlClient throws when a connection has a pending transaction and the command's
            // Transaction is not set to it.
            cmd.Transaction = _connection.Tx;
            foreach (SqlParameter p in _parameters)
                cmd.Parameters.AddWithValue("@" + p.ParameterName.TrimStart('@'), p.Value switch
                {
                    null => DBNull.Value,
                    decimal d => (double)d,
                    Guid g => g.ToString().ToUpperInvariant(),
                    var v => v
                });
            return cmd;
        }
    }

    public sealed class SqlParameter : DbParameter
    {
        public SqlParameter() { }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }

        public override DbType DbType { get; set; }
        /// <summary>
        /// Output and return-value parameters are never written back here, unlike SqlClient.
        /// </summary>
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        readonly List<SqlParameter> _items = new();

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqlParameter(parameterName, value);
            _items.Add(p);
            return p;
        }

        // SQLite types a value by itself, so the SqlDbType is not kept.
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => AddWithValue(parameterName, null);

        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((SqlParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (SqlParameter p in values) _items.Add(p); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as SqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        public override int IndexOf(object value) => _items.IndexOf(value as SqlParameter);
        public override int IndexOf(string parameterName) =>
            _items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, (SqlParameter)value);
        public override void Remove(object value) => _items.Remove(value as SqlParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (SqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (SqlParameter)value;
    }

    public sealed class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
