/*
 * Runs SQL Server commands and queries, either as raw SQL text through SqlCommand or through
 * Dapper with a parameter object. It also builds INSERT, UPDATE and CREATE TABLE statements from a
 * model type's public instance properties by reflection. Each database method opens its own
 * SqlConnection from the given connection string and disposes it before returning, so no
 * connection or transaction is shared between calls. The attribute helpers at the end (key,
 * identity, unique, display description and CLR-to-SQL type mapping) decide which properties
 * become columns, keys and parameters. Error handling differs per method: some let exceptions
 * propagate or rethrow them, others print to the console and return -1, null or false.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using Ralvenor.Infrastructure.Interfaces;

namespace Ralvenor.Helpers
{
    public class DatabaseOperations : IDatabaseOperations
    {
        // Operaciones tradicionales
        public int ExecuteNonQuery(string connection_str, string query)
        {
            // Runs the SQL text as-is with no parameters and returns SqlCommand's affected-row
            // count, letting exceptions propagate. A call with only two arguments binds to this
            // overload rather than the Dapper one below, because C# prefers the candidate that
            // needs no default argument.
            using (SqlConnection conn = new SqlConnection(connection_str))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public void ExecuteCommand(string connection_str, string query)
        {
            // Same as the method above but discards the row count; CreateTableFromModel sends its
            // generated script through here.
            using (SqlConnection conn = new SqlConnection(connection_str))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Operaciones con Dapper y parámetros
        public int ExecuteNonQuery(string connection_str, string query, object parameters = null)
        {
            // Dapper binds the parameter object's property names to the @names in the query. Any
            // failure, including opening the connection, is printed and turned into -1, so callers
            // get -1 instead of an exception.
            using (var conn = new SqlConnection(connection_str))
            {
                try
                {
                    conn.Open();
                    return conn.Execute(query, parameters);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error al ejecutar comando: " + ex.Message);
                    return -1;
                }
            }
        }

        public DataTable ExecuteQuery(string connection_str, string query)
        {
            // SqlDataAdapter.Fill loads the rows into a new in-memory DataTable while the
            // connection is still open; a query with no rows still returns a table, never null.
            using (SqlConnection conn = new SqlConnection(connection_str))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    DataTable dt = new DataTable();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                    return dt;
                }
            }
        }

        public T ExecuteScalar<T>(string connection_str, string query, object parameters = null)
        {
            using (var conn = new SqlConnection(connection_str))
            {
                try
                {
                    conn.Open();
                    // The error is printed and then rethrown, so unlike the other Dapper methods
                    // here this one does not hide failures from the caller.
                    return conn.ExecuteScalar<T>(query, parameters);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error en ExecuteScalar: " + ex.Message);
                    throw;
                }
            }
        }

        public decimal ExecuteScalar(string connection_str, string query)
        {
            using (SqlConnection conn = new SqlConnection(connection_str))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    try
                    {
                        // Convert.ToDecimal turns a null scalar (no rows at all) into 0 but throws
                        // InvalidCastException on DBNull, e.g. a SUM over zero rows; the catch
                        // only rethrows.
                        return Convert.ToDecimal(cmd.ExecuteScalar());
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a List&lt;T&gt; when asList is true, otherwise a single row; because the return
        /// type is dynamic, callers must cast to the shape they asked for. No exceptions are caught
        /// here.
        /// </summary>
        public dynamic ExecuteObject<T>(string connection_str, string query, object parameters = null, bool asList = false) where T : class, new()
        {
            using (var conn = new SqlConnection(connection_str))
            {
                conn.Open();

                if (asList)
                {
                    // buffered: true reads every row into memory before the using block disposes
                    // the connection, which the returned list depends on.
                    return conn.Query<T>(query, parameters, commandTimeout: null, buffered: true).ToList();
                }
                else
                {
                    // Para tipos dinámicos, Dapper puede retornar el objeto anónimo
                    if (typeof(T) == typeof(ExpandoObject))
                    {
                        // For ExpandoObject the untyped Dapper query is used, whose row is
                        // Dapper's own dynamic object; only an empty result produces an actual
                        // ExpandoObject.
                        return conn.QueryFirstOrDefault(query, parameters) ?? new ExpandoObject();
                    }

                    // Para tipos regulares y anónimos convertidos a T
                    var result = conn.QueryFirstOrDefault<T>(query, parameters);
                    // No matching row yields a fresh T with default property values instead of
                    // null, so callers cannot tell "no row" apart from a row whose values equal
                    // those defaults.
                    return result ?? new T();
                }
            }
        }


        public List<T> ExecuteList<T>(string connection_str, string query, object parameters = null) where T : class
        {
            using (var conn = new SqlConnection(connection_str))
            {
                try
                {
                    conn.Open();
                    // No rows gives an empty list, but any failure gives null, so callers must
                    // check for null separately from emptiness.
                    return conn.Query<T>(query, parameters).ToList();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error al ejecutar consulta: " + ex.Message);
                    return null;
                }
            }
        }

        // Insertar objeto
        public bool InsertObject<T>(string connection_str, string tableName, T obj) where T : class
        {
            try
            {
                // Properties come from the compile-time T, not from obj's runtime type, so extra
                // properties of a derived object passed as its base type are not inserted.
                Type type = typeof(T);
                // Identity columns are left for the database to fill, and properties whose display
                // description (or name, when there is none) is "None" are skipped. Key properties
                // without [Identity] are still inserted.
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => !IsIdentity(p) && GetDisplayName(p) != "None")
                    .ToList();

                if (properties.Count == 0)
                    throw new InvalidOperationException("El objeto no tiene propiedades válidas para insertar.");

                var columnNames = properties.Select(p => $"[{p.Name}]");
                var parameterNames = properties.Select(p => $"@{p.Name}");

                string columns = string.Join(", ", columnNames);
                string parametersList = string.Join(", ", parameterNames);

                // Example: a class with an [Identity] Id plus Nombre and Precio gives INSERT INTO
                // Productos ([Nombre], [Precio]) VALUES (@Nombre, @Precio), and Dapper fills each
                // @ parameter from obj's property of the same name. tableName is placed
                // unbracketed, so it may carry a schema such as dbo.Productos.
                string queryInsert = $"INSERT INTO {tableName} ({columns}) VALUES ({parametersList})";

                using (var conn = new SqlConnection(connection_str))
                {
                    conn.Open();
                    int rowsAffected = conn.Execute(queryInsert, obj);

                    // false covers both zero affected rows and any exception caught below.
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al insertar objeto: " + ex.Message);
                return false;
            }
        }

        // Actualizar objeto
        public bool UpdateObject<T>(string connection_str, string tableName, T obj) where T : class
        {
            try
            {
                Type type = typeof(T);
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                // Buscar la clave primaria
                var keyProperties = properties.Where(p => IsPrimaryKey(p)).ToList();
                // Key properties feed only the WHERE clause and are never SET. Identity properties
                // and "None" properties are also kept out of SET.
                var updatableProperties = properties.Where(p => !IsPrimaryKey(p) && !IsIdentity(p) && GetDisplayName(p) != "None").ToList();

                // Both checks throw into the catch below, so a model with no key or no updatable
                // columns simply returns false.
                if (keyProperties.Count == 0)
                    throw new InvalidOperationException("El objeto no tiene una clave primaria definida.");

                if (updatableProperties.Count == 0)
                    throw new InvalidOperationException("El objeto no tiene propiedades válidas para actualizar.");

                var setClauses = updatableProperties
                    .Select(p => $"[{p.Name}] = @{p.Name}");

                string setText = string.Join(", ", setClauses);

                var whereClauses = keyProperties
                    .Select(p => $"[{p.Name}] = @{p.Name}");

                // Composite keys are ANDed: keys CodA and CodB give WHERE [CodA] = @CodA AND
                // [CodB] = @CodB.
                string whereText = string.Join(" AND ", whereClauses);

                string queryUpdate = $"UPDATE {tableName} SET {setText} WHERE {whereText}";

                using (var conn = new SqlConnection(connection_str))
                {
                    conn.Open();
                    int rowsAffected = conn.Execute(queryUpdate, obj);

                    // When no row has that key, 0 rows are affected and the result is false, the
                    // same value an error produces.
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al actualizar objeto: " + ex.Message);
                return false;
            }
        }

        // Crear tabla a partir de definición de modelo
        public bool CreateTableFromModel<T>(string connection_str, string tableName = null, bool dropIfExists = false) where T : class
        {
            try
            {
                Type type = typeof(T);
                // The table name defaults to the class name and is spliced unchanged into the
                // OBJECT_ID literal and the bracketed identifiers.
                tableName = tableName ?? type.Name;

                var script = new StringBuilder();

                if (dropIfExists)
                {
                    // The drop runs in the same batch before the create, so with dropIfExists the
                    // following IS NULL test finds no table and the table is rebuilt empty.
                    script.AppendLine($"IF OBJECT_ID('{tableName}', 'U') IS NOT NULL");
                    script.AppendLine($"    DROP TABLE [{tableName}];");
                    script.AppendLine();
                }

                // Without the drop, an existing table is left as it is, so changed model
                // properties are not applied to it.
                script.AppendLine($"IF OBJECT_ID('{tableName}', 'U') IS NULL");
                script.AppendLine("BEGIN");
                script.AppendLine($"    CREATE TABLE [{tableName}] (");

                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                var columnDefinitions = new List<string>();
                var primaryKeys = new List<string>();
                var uniqueConstraints = new List<string>();

                foreach (var prop in properties)
                {
                    string columnName = prop.Name;
                    string sqlType = GetSqlType(prop);
                    bool isPrimaryKey = IsPrimaryKey(prop);
                    bool isIdentity = IsIdentity(prop);
                    bool isUnique = IsUnique(prop);
                    
                    // Determinar si la columna debe ser NULL o NOT NULL
                    string nullable;
                    // Key and identity columns are forced NOT NULL. Other columns follow the CLR
                    // type: int gives NOT NULL, while int? and string give NULL.
                    if (isPrimaryKey || isIdentity)
                    {
                        nullable = "NOT NULL";
                    }
                    else
                    {
                        nullable = IsNullable(prop.PropertyType) ? "NULL" : "NOT NULL";
                    }

                    StringBuilder columnDef = new StringBuilder();
                    columnDef.Append($"        [{columnName}] {sqlType}");

                    if (isIdentity)
                        columnDef.Append(" IDENTITY(1,1)");

                    columnDef.Append($" {nullable}");

                    if (isPrimaryKey)
                        primaryKeys.Add(columnName);

                    if (isUnique)
                    {
                        var uniqueAttr = prop.GetCustomAttribute<UniqueAttribute>();
                        // Without an explicit name on the attribute, the constraint is named
                        // UQ_<table>_<column>, e.g. UQ_Clientes_Email.
                        string constraintName = uniqueAttr?.ConstraintName ?? $"UQ_{tableName}_{columnName}";
                        uniqueConstraints.Add($"        CONSTRAINT [{constraintName}] UNIQUE ([{columnName}])");
                    }

                    // Only properties whose display description is not "None" get a column
                    // definition.
                    if (GetDisplayName(prop) != "None")
                        columnDefinitions.Add(columnDef.ToString());
                }

                // Columns are comma-joined, and the PK and UNIQUE blocks below each start with a
                // lone comma line so they continue the same CREATE TABLE list. Example: Cliente {
                // int Id; string Nombre } yields [Id] INT NOT NULL, [Nombre] NVARCHAR(255) NULL,
                // then CONSTRAINT [PK_Cliente] PRIMARY KEY ([Id]).
                script.AppendLine(string.Join(",\n", columnDefinitions));

                if (primaryKeys.Count > 0)
                {
                    script.AppendLine($",");
                    string pkName = $"PK_{tableName}";
                    string keyList = string.Join(", ", primaryKeys.Select(c => $"[{c}]"));
                    script.AppendLine($"        CONSTRAINT [{pkName}] PRIMARY KEY ({keyList})");
                }

                if (uniqueConstraints.Count > 0)
                {
                    script.AppendLine($",");
                    script.AppendLine(string.Join(",\n", uniqueConstraints));
                }

                script.AppendLine("    );");
                script.AppendLine("END");

                string finalScript = script.ToString();
                // The whole script runs as one batch; any SQL error lands in the catch and the
                // method returns false.
                ExecuteCommand(connection_str, finalScript);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al crear tabla: " + ex.Message);
                return false;
            }
        }

        // Métodos de utilidad
        public string GetDisplayName(PropertyInfo property)
        {
            // Returns the DisplayAttribute's Description, not its Name, and falls back to the
            // property name. Insert, update and create compare this value with "None" to leave a
            // property out.
            var displayAttr = property.GetCustomAttribute<DisplayAttribute>();
            return displayAttr?.GetDescription() ?? property.Name;
        }

        /// <summary>
        /// Maps the CLR type, unwrapped from Nullable&lt;T&gt;, to a SQL Server column type.
        /// Anything not listed, such as enums, char or TimeSpan, becomes NVARCHAR(MAX), and every
        /// decimal gets precision 18 and scale 2.
        /// </summary>
        private string GetSqlType(PropertyInfo property)
        {
            // Tipo base
            Type type = property.PropertyType;
            
            // Si es nullable, usa el tipo subyacente
            Type underlyingType = Nullable.GetUnderlyingType(type) ?? type;
            
            // Tipos de SQL comunes
            if (underlyingType == typeof(int)) return "INT";
            if (underlyingType == typeof(long)) return "BIGINT";
            if (underlyingType == typeof(short)) return "SMALLINT";
            if (underlyingType == typeof(byte)) return "TINYINT";
            if (underlyingType == typeof(bool)) return "BIT";
            if (underlyingType == typeof(decimal)) return "DECIMAL(18, 2)";
            if (underlyingType == typeof(double)) return "FLOAT";
            if (underlyingType == typeof(float)) return "REAL";
            if (underlyingType == typeof(DateTime)) return "DATETIME";
            if (underlyingType == typeof(Guid)) return "UNIQUEIDENTIFIER";
            
            // Para string, determinar si es NVARCHAR o NVARCHAR(MAX)
            if (underlyingType == typeof(string))
            {
                // [MaxLength(50)] gives NVARCHAR(50); without the attribute, every string column
                // is NVARCHAR(255).
                var maxLengthAttr = property.GetCustomAttribute<MaxLengthAttribute>();
                if (maxLengthAttr != null)
                    return $"NVARCHAR({maxLengthAttr.Length})";
                return "NVARCHAR(255)";
            }
            
            // Para arrays de bytes (e.g. imágenes)
            if (underlyingType == typeof(byte[])) return "VARBINARY(MAX)";
            
            // Por defecto, usar NVARCHAR(MAX)
            return "NVARCHAR(MAX)";
        }

        /// <summary>
        /// Reference types and Nullable&lt;T&gt; count as nullable and plain value types do not:
        /// string and int? give true, int gives false.
        /// </summary>
        private bool IsNullable(Type type)
        {
            // Si es Nullable<T> o un tipo de referencia, es anulable
            if (!type.IsValueType) return true; // Tipo de referencia
            return Nullable.GetUnderlyingType(type) != null; // Nullable<T>
        }

        private bool IsPrimaryKey(PropertyInfo property)
        {
            var keyAttr = property.GetCustomAttribute<KeyAttribute>();
            if (keyAttr != null) return true;
            
            // Without [Key], a property named Id, or named after its declaring class plus Id, is a
            // key, compared in lower case: Cliente.ClienteID gives "clienteid" == "cliente" +
            // "id". DeclaringType is the class that defines the property, so an inherited key is
            // matched against the base class name.
            string propName = property.Name.ToLower();
            string typeName = property.DeclaringType.Name.ToLower();
            
            return propName == "id" || propName == typeName + "id";
        }

        private bool IsIdentity(PropertyInfo property)
        {
            // Only the [Identity] marker makes a column identity; neither the property's name nor
            // its type does.
            var identityAttribute = property.GetCustomAttribute<IdentityAttribute>();
            return identityAttribute != null; // true si tiene el atributo, false si no lo tiene
        }

        private bool IsUnique(PropertyInfo property)
        {
            var uniqueAttribute = property.GetCustomAttribute<UniqueAttribute>();
            return uniqueAttribute != null;
        }
    }
}
