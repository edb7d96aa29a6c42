// Stand-in for SQL Server, for tests on machines without it: SqlConnection and SqlTransaction of
// System.Data.SqlClient, on a SQLite file (Microsoft.Data.Sqlite). The connection string's
// Data Source names the file; each schema besides dbo is a file beside it (<file>.Delta.db), attached
// under the schema's name. Other keys of the string (Initial Catalog, User ID, ...) are ignored.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        string _connectionString = "";
        internal SqliteConnection Inner;
        internal SqliteTransaction Tx;
        internal readonly Dictionary<string, string> Synonyms = new(StringComparer.OrdinalIgnoreCase);

        public SqlConnection() { }
        public SqlConnection(string connectionString) { _connectionString = connectionString; }

        public override string ConnectionString { get => _connectionString; set => _connectionString = value ?? ""; }
        /// <summary>
        /// Always main here, whatever Initial Catalog says; SqlClient gives the current database's
        /// name.
        /// </summary>
        public override string Database => "main";
        public override string DataSource => (string)new DbConnectionStringBuilder { ConnectionString = _connectionString }["Data Source"];
        public override string ServerVersion => Inner?.ServerVersion;
        public override ConnectionState State => Inner == null ? ConnectionState.Closed : ConnectionState.Open;
        /// <summary>
        /// Throws here; SqlClient switches the open connection to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        /// <summary>
        /// Opening a connection that is already open replaces its SQLite connection here; SqlClient
        /// throws InvalidOperationException.
        /// </summary>
        public override void Open()
        {
            string file = DataSource;
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            Inner.Open();
            Inner.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            Inner.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
            Inner.CreateFunction("len", (string s) => s?.TrimEnd(' ').Length);
            using var cmd = Inner.CreateCommand();
            foreach (var schema in TSql.Schemas)
            {
                cmd.CommandText = $"ATTACH DATABASE @file AS {schema}";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@file", file + "." + schema + ".db");
                cmd.ExecuteNonQuery();
            }
            cmd.CommandText = TSql.Catalog;
            cmd.ExecuteNonQuery();
            cmd.CommandText = "SELECT count(*) FROM main.sqlite_master WHERE name = '_synonyms'";
            if ((long)cmd.ExecuteScalar() == 0) return;
            cmd.CommandText = "SELECT Name, Target FROM main._synonyms";
            using var r = cmd.ExecuteReader();
            while (r.Read()) Synonyms[r.GetString(0)] = r.GetString(1);
        }

        public override void Close()
        {
            Tx?.Dispose();
            Tx = null;
            Inner?.Dispose();
            Inner = null;
        }

        public new SqlTransaction BeginTransaction() => (SqlTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level asked for is ignored here; SqlClient starts the transaction at
            // that level.
            Tx = Inner.BeginTransaction();
            return new SqlTransaction(this, Tx);
        }

        protected override DbCommand CreateDbCommand() => new SqlCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlTransaction : DbTransaction
    {
        readonly SqlConnection _connection;
        readonly SqliteTransaction _tx;

        internal SqlTransaction(SqlConnection connection, SqliteTransaction tx)
        {
            _connection = connection;
            _tx = tx;
        }

        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => _tx.IsolationLevel;
        public override void Commit() { _tx.Commit(); Done(); }
        public override void Rollback() { _tx.Rollback(); Done(); }

        void Done()
        {
            if (_connection.Tx == _tx) _connection.Tx = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { _tx.Dispose(); Done(); }
            base.Dispose(disposing);
        }
    }
}
