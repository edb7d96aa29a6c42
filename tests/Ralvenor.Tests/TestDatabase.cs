using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace Ralvenor.Tests
{
    /// <summary>
    /// A fresh database for one test class (IClassFixture): a SQLite file in a temp folder, reached
    /// through the SQL Server stand-in (stubs/SqlServer), with stubs/SqlServer/host-tables.sql (the host
    /// ERP's tables) and then database/schema.sql (the program's own, when present) run in it, as on a
    /// real database.
    /// Tests put their rows in with plain SQL through Run.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ralvenor-" + Guid.NewGuid().ToString("N"));

        public string ConnectionString { get; }

        public TestDatabase()
        {
            Directory.CreateDirectory(_dir);
            ConnectionString = $"Data Source={Path.Combine(_dir, "ralvenor.db")};Initial Catalog=Ralvenor;User ID=test;Password=test;TrustServerCertificate=True;";
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Ralvenor.csproj"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            foreach (var script in new[] { "stubs/SqlServer/host-tables.sql", "database/schema.sql" })
                if (File.Exists(Path.Combine(root, script))) Run(File.ReadAllText(Path.Combine(root, script)));
        }

        /// <summary>Runs a T-SQL script, batch by batch (batches are split on GO lines).</summary>
        public void Run(string script)
        {
            using var connection = new SqlConnection(ConnectionString);
            connection.Open();
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim() != "")
                    using (var command = new SqlCommand(batch, connection)) command.ExecuteNonQuery();
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }
}
