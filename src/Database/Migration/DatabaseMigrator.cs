/*
 * Brings a SQL Server database in line with model classes, using the classes' data-annotation
 * attributes to decide each table's columns. For each model, the expected columns built from
 * reflection are compared with the columns read from INFORMATION_SCHEMA. A missing table is
 * created and a matching table is left alone. A table that differs is dropped and recreated if it
 * is empty; if it holds rows, it is rebuilt under a temporary name, its rows are copied in, and
 * the old table is renamed to a timestamped backup. All statements for a sync run on one
 * connection inside the caller's transaction, and old backups can later be dropped by the age
 * encoded in their names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Ralvenor.Infrastructure.Models;
using Dapper;

namespace Ralvenor.Database.Migration
{
    /// <summary>
    /// Holds only the connection string; each public method opens and disposes its own connection,
    /// so one instance can be reused across calls.
    /// </summary>
    public class DatabaseMigrator
    {
        private readonly string _connectionString;

        public DatabaseMigrator(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Syncs every type in the assembly that carries a TableAttribute, all inside a single
        /// transaction. A failure on any model rolls back the changes of the models already
        /// processed and rethrows the original exception.
        /// </summary>
        public void SyncAllModels(Assembly assembly)
        {
            var models = assembly.GetTypes()
                .Where(t => t.GetCustomAttribute<TableAttribute>() != null);

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        foreach (var model in models)
                        {
                            SyncTable(connection, transaction, model);
                        }

                        transaction.Commit();
                        Console.WriteLine("✅ Migración completada exitosamente");
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        Console.WriteLine($"❌ Error en migración: {ex.Message}");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Syncs a single model in its own transaction. The type need not carry a TableAttribute,
        /// because the table name then falls back to the type name.
        /// </summary>
        public void SyncTable(Type modelType)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        SyncTable(connection, transaction, modelType);
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        Console.WriteLine($"❌ Error en migración: {ex.Message}");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Picks one of four outcomes: create a missing table, leave a matching one alone, rebuild
        /// a non-empty one while keeping its rows, or drop and recreate an empty one. Every
        /// statement runs on the given transaction, so the caller's commit or rollback covers all
        /// of them.
        /// </summary>
        private void SyncTable(SqlConnection connection, SqlTransaction transaction, Type modelType)
        {
            var tableAttr = modelType.GetCustomAttribute<TableAttribute>();
            var tableName = tableAttr?.Name ?? modelType.Name;

            Console.WriteLine($"🔍 Verificando tabla: {tableName}");

            var expectedStructure = GetExpectedStructure(modelType, tableName);

            if (!TableExists(connection, transaction, tableName))
            {
                Console.WriteLine($"📝 Creando tabla nueva: {tableName}");
                CreateTable(connection, transaction, expectedStructure);
            }
            else
            {
                var currentStructure = GetCurrentStructure(connection, transaction, tableName);

                if (StructuresMatch(expectedStructure, currentStructure))
                {
                    Console.WriteLine($"✓ Tabla {tableName} está actualizada");
                }
                else
                {
                    Console.WriteLine($"⚠️ Tabla {tableName} requiere actualización");

                    // Only mismatched tables are counted; an empty table can be dropped safely
                    // because it has no rows to lose.
                    var hasData = TableHasData(connection, transaction, tableName);

                    if (hasData)
                    {
                        Console.WriteLine($"📦 Migrando datos de {tableName}...");
                        MigrateTableWithData(connection, transaction, tableName,
                            expectedStructure, currentStructure);
                    }
                    else
                    {
                        Console.WriteLine($"🔄 Recreando tabla vacía {tableName}...");
                        DropAndRecreateTable(connection, transaction, tableName, expectedStructure);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one ColumnInfo for each public property not marked NotMapped, in reflection
        /// order. ColumnAttribute renames the column and SqlColumnAttribute.SqlType replaces the
        /// inferred type.
        /// </summary>
        private TableInfo GetExpectedStructure(Type modelType, string tableName)
        {
            var tableInfo = new TableInfo { Name = tableName };

            foreach (var property in modelType.GetProperties())
            {
                var notMappedAttr = property.GetCustomAttribute<NotMappedAttribute>();
                if (notMappedAttr != null) continue;

                var columnAttr = property.GetCustomAttribute<ColumnAttribute>();
                var sqlColumnAttr = property.GetCustomAttribute<SqlColumnAttribute>();
                var keyAttr = property.GetCustomAttribute<KeyAttribute>();
                var requiredAttr = property.GetCustomAttribute<RequiredAttribute>();
                var maxLengthAttr = property.GetCustomAttribute<MaxLengthAttribute>();
                var stringLengthAttr = property.GetCustomAttribute<StringLengthAttribute>();
                var databaseGeneratedAttr = property.GetCustomAttribute<DatabaseGeneratedAttribute>();

                var columnName = columnAttr?.Name ?? property.Name;
                var sqlType = sqlColumnAttr?.SqlType ?? InferSqlType(property.PropertyType, maxLengthAttr, stringLengthAttr);
                // Reference types and Nullable value types come out nullable here; other value
                // types yield false. RequiredAttribute then forces NOT NULL below regardless.
                var isNullable = !(requiredAttr?.AllowEmptyStrings == false &&
                    Nullable.GetUnderlyingType(property.PropertyType) != null) &&
                    (property.PropertyType.IsValueType == false ||
                    Nullable.GetUnderlyingType(property.PropertyType) != null);

                var isPrimaryKey = keyAttr != null;
                // Only DatabaseGeneratedOption.Identity produces an IDENTITY column; Computed and
                // None leave the column as a plain one.
                var isIdentity = databaseGeneratedAttr?.DatabaseGeneratedOption ==
                    DatabaseGeneratedOption.Identity;

                if (requiredAttr != null)
                    isNullable = false;

                // The length is stored apart from the type string so NormalizeType can rebuild a
                // comparable form. For example, a string with MaxLength(50) gives Type
                // "NVARCHAR(50)" with MaxLength 50.
                var maxLength = maxLengthAttr?.Length ??
                    stringLengthAttr?.MaximumLength;

                tableInfo.Columns.Add(new Infrastructure.Models.ColumnInfo
                {
                    Name = columnName,
                    Type = sqlType,
                    IsPrimaryKey = isPrimaryKey,
                    IsIdentity = isIdentity,
                    IsNullable = isNullable,
                    MaxLength = maxLength,
                    DefaultValue = sqlColumnAttr?.DefaultValue
                });
            }

            return tableInfo;
        }

        /// <summary>
        /// Maps CLR types to SQL Server types after unwrapping Nullable&lt;T&gt;, so int and int?
        /// both become INT. Types not listed fall through to NVARCHAR(MAX).
        /// </summary>
        private string InferSqlType(Type propertyType, MaxLengthAttribute maxLengthAttr,
            StringLengthAttribute stringLengthAttr)
        {
            var underlyingType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

            if (underlyingType == typeof(int)) return "INT";
            if (underlyingType == typeof(long)) return "BIGINT";
            if (underlyingType == typeof(short)) return "SMALLINT";
            if (underlyingType == typeof(byte)) return "TINYINT";
            if (underlyingType == typeof(decimal)) return "DECIMAL(18,2)";
            if (underlyingType == typeof(double)) return "FLOAT";
            if (underlyingType == typeof(float)) return "REAL";
            if (underlyingType == typeof(bool)) return "BIT";
            if (underlyingType == typeof(DateTime)) return "DATETIME";
            if (underlyingType == typeof(DateTimeOffset)) return "DATETIMEOFFSET";
            if (underlyingType == typeof(TimeSpan)) return "TIME";
            if (underlyingType == typeof(Guid)) return "UNIQUEIDENTIFIER";
            if (underlyingType == typeof(byte[])) return "VARBINARY(MAX)";

            if (underlyingType == typeof(string))
            {
                // MaxLength takes precedence over StringLength. A length of -1, or no length at
                // all, gives NVARCHAR(MAX); StringLength(100) alone gives NVARCHAR(100).
                var length = maxLengthAttr?.Length ?? stringLengthAttr?.MaximumLength;
                if (!length.HasValue || length.Value == -1)
                    return "NVARCHAR(MAX)";
                return $"NVARCHAR({length.Value})";
            }

            return "NVARCHAR(MAX)";
        }

        /// <summary>
        /// Reads the live column list in ordinal order through Dapper's dynamic rows, whose aliased
        /// names line up with the ColumnInfo properties. DATA_TYPE comes back without a length, for
        /// example "nvarchar", so the length arrives separately in CHARACTER_MAXIMUM_LENGTH, which
        /// is -1 for MAX columns and null for non-character types.
        /// </summary>
        private TableInfo GetCurrentStructure(SqlConnection connection, SqlTransaction transaction, string tableName)
        {
            var tableInfo = new TableInfo { Name = tableName };

            var query = @"
                SELECT 
                    c.COLUMN_NAME as Name,
                    c.DATA_TYPE as Type,
                    c.IS_NULLABLE as IsNullable,
                    c.CHARACTER_MAXIMUM_LENGTH as MaxLength,
                    c.COLUMN_DEFAULT as DefaultValue,
                    CASE WHEN pk.COLUMN_NAME IS NOT NULL THEN 1 ELSE 0 END as IsPrimaryKey,
                    CASE WHEN COLUMNPROPERTY(OBJECT_ID(c.TABLE_SCHEMA + '.' + c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') = 1 
                         THEN 1 ELSE 0 END as IsIdentity
                FROM INFORMATION_SCHEMA.COLUMNS c
                LEFT JOIN (
                    SELECT ku.TABLE_SCHEMA, ku.TABLE_NAME, ku.COLUMN_NAME
                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku
                        ON tc.CONSTRAINT_TYPE = 'PRIMARY KEY' 
                        AND tc.CONSTRAINT_NAME = ku.CONSTRAINT_NAME
                ) pk ON c.TABLE_SCHEMA = pk.TABLE_SCHEMA 
                    AND c.TABLE_NAME = pk.TABLE_NAME 
                    AND c.COLUMN_NAME = pk.COLUMN_NAME
                WHERE c.TABLE_NAME = @TableName
                ORDER BY c.ORDINAL_POSITION";

            // Filtering is by table name only, with no schema condition, so same-named tables in
            // different schemas are all returned together.
            var columns = connection.Query(query, new { TableName = tableName },
                transaction: transaction);

            foreach (var col in columns)
            {
                tableInfo.Columns.Add(new Infrastructure.Models.ColumnInfo
                {
                    Name = col.Name,
                    Type = col.Type,
                    IsNullable = col.IsNullable == "YES",
                    MaxLength = col.MaxLength,
                    DefaultValue = col.DefaultValue,
                    IsPrimaryKey = col.IsPrimaryKey == 1,
                    IsIdentity = col.IsIdentity == 1
                });
            }

            return tableInfo;
        }

        /// <summary>
        /// Counts matching entries in INFORMATION_SCHEMA.TABLES by name only, so a view of the same
        /// name also counts as existing.
        /// </summary>
        private bool TableExists(SqlConnection connection, SqlTransaction transaction, string tableName)
        {
            var query = @"
                SELECT COUNT(*) 
                FROM INFORMATION_SCHEMA.TABLES 
                WHERE TABLE_NAME = @TableName";

            var count = connection.ExecuteScalar<int>(query, new { TableName = tableName },
                transaction: transaction);

            return count > 0;
        }

        /// <summary>
        /// Fails fast on a different column count. Otherwise it looks up each expected column by
        /// exact, case-sensitive name, and any missing or differing column marks the table for
        /// rebuild.
        /// </summary>
        private bool StructuresMatch(TableInfo expected, TableInfo current)
        {
            if (expected.Columns.Count != current.Columns.Count)
                return false;

            foreach (var expectedCol in expected.Columns)
            {
                var currentCol = current.Columns.FirstOrDefault(c => c.Name == expectedCol.Name);
                if (currentCol == null)
                    return false;

                if (!ColumnsMatch(expectedCol, currentCol))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the normalized type, nullability and primary-key membership. Identity and
        /// default values are not compared, so a change in only those leaves the table as it is.
        /// </summary>
        private bool ColumnsMatch(Infrastructure.Models.ColumnInfo expected, Infrastructure.Models.ColumnInfo current)
        {
            var expectedType = NormalizeType(expected.Type, expected.MaxLength);
            var currentType = NormalizeType(current.Type, current.MaxLength);

            return expectedType.Equals(currentType, StringComparison.OrdinalIgnoreCase) &&
                   expected.IsNullable == current.IsNullable &&
                   expected.IsPrimaryKey == current.IsPrimaryKey;
        }

        /// <summary>
        /// Brings the model's type string and the database's bare type name to one lowercase form
        /// so they can be compared. Model "NVARCHAR(50)" with length 50 and database "nvarchar"
        /// with length 50 both become "nvarchar(50)".
        /// </summary>
        private string NormalizeType(string type, int? maxLength)
        {
            type = type.ToLower().Trim();

            if (type.Contains("("))
            {
                var parts = type.Split('(');
                var baseType = parts[0].Trim();

                // A model type such as "NVARCHAR(MAX)" is matched here and becomes "nvarchar(max)"
                // whatever its stored length.
                if (type.Contains("max"))
                    return $"{baseType}(max)";

                if (maxLength.HasValue && maxLength.Value > 0)
                    return $"{baseType}({maxLength.Value})";

                // With no usable length, only the base name is compared, because the database
                // reports "decimal(18,2)" as plain "decimal" with no length.
                return baseType;
            }

            if ((type == "varchar" || type == "nvarchar" || type == "char" || type == "nchar" ||
                type == "varbinary" || type == "binary") && maxLength.HasValue)
            {
                // The database reports MAX columns as -1, so "nvarchar" with -1 becomes
                // "nvarchar(max)" to match the model's NVARCHAR(MAX), and likewise VARBINARY(MAX).
                return maxLength.Value == -1 ? $"{type}(max)" : $"{type}({maxLength.Value})";
            }

            return type;
        }

        /// <summary>
        /// The name is placed in brackets directly in the SQL text, because a table name cannot be
        /// passed as a query parameter.
        /// </summary>
        private bool TableHasData(SqlConnection connection, SqlTransaction transaction, string tableName)
        {
            var query = $"SELECT COUNT(*) FROM [{tableName}]";
            var count = connection.ExecuteScalar<int>(query, transaction: transaction);
            return count > 0;
        }

        /// <summary>
        /// Builds one definition per column, in the order IDENTITY, NULL or NOT NULL, then DEFAULT,
        /// for example "[Id] INT IDENTITY(1,1) NOT NULL". The primary-key columns are collected
        /// into a single, possibly composite, key.
        /// </summary>
        private void CreateTable(SqlConnection connection, SqlTransaction transaction, TableInfo tableInfo)
        {
            var columns = new List<string>();
            var primaryKeys = new List<string>();

            foreach (var col in tableInfo.Columns)
            {
                var columnDef = $"[{col.Name}] {col.Type}";

                if (col.IsIdentity)
                    columnDef += " IDENTITY(1,1)";

                columnDef += col.IsNullable ? " NULL" : " NOT NULL";

                // DefaultValue is written into the SQL as-is, so it must already be a valid SQL
                // expression, such as a quoted literal or GETDATE().
                if (!string.IsNullOrEmpty(col.DefaultValue))
                    columnDef += $" DEFAULT {col.DefaultValue}";

                columns.Add(columnDef);

                if (col.IsPrimaryKey)
                    primaryKeys.Add(col.Name);
            }

            // The primary key constraint is left for SQL Server to name: a backup table keeps the
            // constraint name it was created with, so a fixed PK_ plus the table name would clash
            // with it when the table is created again.
            var sql = $@"
                CREATE TABLE [{tableInfo.Name}] (
                    {string.Join(",\n    ", columns)}
                    {(primaryKeys.Any() ? ",\n    PRIMARY KEY (" +
                    string.Join(", ", primaryKeys.Select(pk => $"[{pk}]")) + ")" : "")}
                )";

            connection.Execute(sql, transaction: transaction);
        }

        /// <summary>
        /// Rebuilds a table that has rows without losing them. It creates the expected structure
        /// under a temporary name, copies rows into it, renames the old table to a backup, and
        /// renames the new table to the original name. Columns found only in the old table are not
        /// copied; their values remain only in the backup.
        /// </summary>
        private void MigrateTableWithData(SqlConnection connection, SqlTransaction transaction,
            string tableName, TableInfo expectedStructure, TableInfo currentStructure)
        {
            // Both names end in a 14-digit timestamp, for example "Orders_BACKUP_" followed by
            // year through second. CleanupBackupTables later parses this suffix to judge a
            // backup's age.
            var tempTableName = $"{tableName}_TEMP_{DateTime.Now:yyyyMMddHHmmss}";
            var backupTableName = $"{tableName}_BACKUP_{DateTime.Now:yyyyMMddHHmmss}";

            // The temporary table reuses the expected column list, so after the rename it has
            // exactly the model's structure.
            var tempTableInfo = new TableInfo
            {
                Name = tempTableName,
                Columns = expectedStructure.Columns
            };
            CreateTable(connection, transaction, tempTableInfo);

            // Columns are matched by exact name, so a renamed property is treated as one dropped
            // column plus one new column.
            var commonColumns = expectedStructure.Columns
                .Where(e => currentStructure.Columns.Any(c => c.Name == e.Name))
                .ToList();

            // A new identity column is left out: the database numbers the copied rows itself.
            var newColumns = expectedStructure.Columns
                .Where(e => !currentStructure.Columns.Any(c => c.Name == e.Name) && !e.IsIdentity)
                .ToList();

            if (commonColumns.Any())
            {
                var insertColumns = new List<string>();
                var selectColumns = new List<string>();

                foreach (var col in commonColumns)
                {
                    insertColumns.Add($"[{col.Name}]");
                    selectColumns.Add($"[{col.Name}]");
                }

                // New columns are filled with a constant or expression from
                // GetDefaultValueForInsert, so a NOT NULL column without a default still accepts
                // the copied rows.
                foreach (var newCol in newColumns)
                {
                    insertColumns.Add($"[{newCol.Name}]");
                    var defaultValue = GetDefaultValueForInsert(newCol);
                    selectColumns.Add(defaultValue);
                }

                var insertColumnList = string.Join(", ", insertColumns);
                var selectColumnList = string.Join(", ", selectColumns);
                // IDENTITY_INSERT is needed only when an identity column is among the copied ones;
                // turning it on keeps the original key values instead of letting them be
                // renumbered.
                var hasIdentity = expectedStructure.Columns.Any(c => c.IsIdentity &&
                    commonColumns.Any(cc => cc.Name == c.Name));

                // SQL Server allows IDENTITY_INSERT on only one table per session at a time, which
                // is why it is turned off again right after the copy.
                if (hasIdentity)
                    connection.Execute($"SET IDENTITY_INSERT [{tempTableName}] ON", transaction: transaction);

                var copyDataSql = $@"
                    INSERT INTO [{tempTableName}] ({insertColumnList})
                    SELECT {selectColumnList}
                    FROM [{tableName}]";

                connection.Execute(copyDataSql, transaction: transaction);

                if (hasIdentity)
                    connection.Execute($"SET IDENTITY_INSERT [{tempTableName}] OFF", transaction: transaction);
            }
            else if (newColumns.Any())
            {
                // With no column in common there is nothing to copy, so one row of default values
                // is created for each existing row to keep the row count.
                Console.WriteLine($"Tabla {tableName} no tiene columnas en común. Creando registros con valores por defecto...");

                var insertColumns = newColumns.Select(c => $"[{c.Name}]").ToList();
                var selectColumns = newColumns.Select(c => GetDefaultValueForInsert(c)).ToList();

                var currentCount = connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM [{tableName}]",
                    transaction: transaction);

                if (currentCount > 0)
                {
                    var insertColumnList = string.Join(", ", insertColumns);
                    var selectColumnList = string.Join(", ", selectColumns);

                    var createRecordsSql = $@"
                        INSERT INTO [{tempTableName}] ({insertColumnList})
                        SELECT TOP {currentCount} {selectColumnList}
                        FROM [{tableName}]";

                    connection.Execute(createRecordsSql, transaction: transaction);
                }
            }

            // The old table is renamed first so the original name is free for the temporary table.
            // The new name is passed without brackets because sp_rename takes it as a literal
            // name.
            var renameOldSql = "EXEC sp_rename @ObjectName, @NewName";
            connection.Execute(renameOldSql, new { ObjectName = $"[{tableName}]", NewName = backupTableName },
                transaction: transaction);

            var renameNewSql = "EXEC sp_rename @ObjectName, @NewName";
            connection.Execute(renameNewSql, new { ObjectName = $"[{tempTableName}]", NewName = tableName },
                transaction: transaction);

            Console.WriteLine($"✅ Datos migrados. Backup en: {backupTableName}");
        }

        /// <summary>
        /// Returns a SQL expression text for a new column during migration. The model's default
        /// comes first, then NULL for nullable columns, then a type-based constant.
        /// </summary>
        private string GetDefaultValueForInsert(Infrastructure.Models.ColumnInfo column)
        {
            if (!string.IsNullOrEmpty(column.DefaultValue))
            {
                return column.DefaultValue;
            }

            if (column.IsNullable)
            {
                return "NULL";
            }

            var type = column.Type.ToUpper();

            // Tested by substring and in order, so INT also covers BIGINT, SMALLINT and TINYINT,
            // while NVARCHAR reaches the CHAR branch and gets an empty string.
            if (type.Contains("INT") || type.Contains("DECIMAL") || type.Contains("NUMERIC") ||
                type.Contains("MONEY") || type.Contains("FLOAT") || type.Contains("REAL"))
            {
                return "0";
            }

            if (type.Contains("BIT"))
            {
                return "0";
            }

            // DATETIMEOFFSET and TIME also contain these words, so they receive GETDATE() as well.
            if (type.Contains("DATETIME") || type.Contains("DATE") || type.Contains("TIME"))
            {
                return "GETDATE()";
            }

            if (type.Contains("UNIQUEIDENTIFIER"))
            {
                return "NEWID()";
            }

            if (type.Contains("CHAR") || type.Contains("TEXT"))
            {
                return "''";
            }

            if (type.Contains("BINARY"))
            {
                return "0x00";
            }

            return "NULL";
        }

        /// <summary>
        /// Called only after TableHasData has found the table empty, so dropping it discards only
        /// the old structure.
        /// </summary>
        private void DropAndRecreateTable(SqlConnection connection, SqlTransaction transaction,
            string tableName, TableInfo expectedStructure)
        {
            var dropSql = $"DROP TABLE [{tableName}]";
            connection.Execute(dropSql, transaction: transaction);

            CreateTable(connection, transaction, expectedStructure);
        }

        /// <summary>
        /// Drops backup tables older than daysOld, judged by the timestamp at the end of each name.
        /// It runs without a transaction, so drops already done stay in place if a later one fails.
        /// </summary>
        public void CleanupBackupTables(int daysOld = 30)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var sql = @"
                    SELECT TABLE_NAME 
                    FROM INFORMATION_SCHEMA.TABLES 
                    WHERE TABLE_NAME LIKE '%_BACKUP_%'";

                var backupTables = connection.Query<string>(sql).ToList();

                foreach (var tableName in backupTables)
                {
                    // The timestamp is the segment after the last underscore. A name whose last
                    // segment does not parse as yyyyMMddHHmmss is skipped and never dropped.
                    var parts = tableName.Split('_');
                    if (parts.Length >= 3)
                    {
                        if (DateTime.TryParseExact(parts[parts.Length - 1], "yyyyMMddHHmmss",
                            null, System.Globalization.DateTimeStyles.None, out var backupDate))
                        {
                            // The comparison is strict and uses local time, the same clock that
                            // stamped the name. With the default of 30, a backup exactly 30 days
                            // old is kept.
                            if ((DateTime.Now - backupDate).TotalDays > daysOld)
                            {
                                connection.Execute($"DROP TABLE [{tableName}]");
                                Console.WriteLine($"🗑️ Eliminada tabla backup antigua: {tableName}");
                            }
                        }
                    }
                }
            }
        }
    }
}
