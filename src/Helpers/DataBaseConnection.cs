using System;
using System.Windows;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Data.Common;

namespace Ralvenor.Helpers
{
    /// <summary>
    /// Lee archivo la conexion creada por administrador y lo retorna a la app
    /// </summary>
    
    public class DataBaseConnection : IDatabaseConnection
    {
        public DataBaseConnection()
        {
                
        }


        /// <summary>
        /// Writes one line, Server;Database;User;EncryptedPassword;1, to conex.txt in the current
        /// working directory and replaces any earlier file. The flag is always 1, so this never
        /// produces the flag 2 (Windows authentication) setup. Fields are read back by position
        /// after splitting on ';', so none of them, the encrypted password included, may contain
        /// ';'.
        /// </summary>
        public bool SaveConnectionSql(ConnectionSql conn)
        {
            try
            {
                string strFilePath = "conex.txt";

                using (FileStream fs = new FileStream(strFilePath,
                                            FileMode.Create,
                                            FileAccess.Write,
                                            FileShare.None))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    string cryptPass = Kairos.Helpers.Encryption.Encrypt(conn.Password);

                    String val = conn.Server + ";" + conn.Database + ";" + conn.User + ";" + cryptPass+";1";

                    sw.WriteLine(val);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as a locked or read-only file, is shown to the user and
                // reported as false instead of being thrown.
                MessageBox.Show("Exception: " + e.Message);
                return false;
            }
        }



        /// <summary>
        /// Lee el archivo "conex.txt" y extrae la configuración de conexión.
        /// Se soportan 2 casos:
        ///  - Si se encuentra "2;" se construye la connection string para SQL Server Express.
        ///  - Si se encuentra "1;" se construye la connection string para SQL Server usando SQL Server Authentication.
        ///  - En ambos casos, la contraseña se desencripta a partir del valor cifrado almacenado.
        /// </summary>
        public string GetSQLConnectionString()
        {
            // Only the first line whose flag is 1 or 2 is used, and lines with another flag are
            // skipped. A missing file, a line with fewer than five fields or a non-numeric flag
            // throws, which shows a message box and returns null.
            try
            {
                string strFilePath = "conex.txt";

                using (FileStream fs = new FileStream(strFilePath,FileMode.Open,FileAccess.Read,FileShare.None))
                using (StreamReader s = new StreamReader(fs))
                {
                    // WriteLine ends the file with a line break, so the split leaves an empty last
                    // entry that is reached only when no earlier line returned. On Windows each
                    // line keeps its '\r', which int.Parse accepts as trailing white space in the
                    // flag.
                    string[] lines = s.ReadToEnd().Split('\n');

                    foreach (var line in lines)
                    {
                        string[] values = line.Split(';');

                        // Se asume que el archivo tiene el formato:
                        // [0] → Data Source / Server name
                        // [1] → Initial Catalog / Database name
                        // [2] → User ID (solo para autenticación SQL)
                        // [3] → Password encriptado (para SQL Authentication)
                        // [4] → Flag: "2" para SQL Server local (autenticación de Windows), "1" para SQL Server Authentication.
                        string dataSource = values[0];
                        string catalog = values[1];
                        string user = values[2];
                        // The password is decrypted before the flag is checked, so this also runs
                        // for flag 2. Anything Decrypt throws ends the read with null.
                        string password = Kairos.Helpers.Encryption.Decrypt(values[3]);
                        int flag = int.Parse(values[4]);
                        string connectionString = null;

                        switch (flag)
                        {
                            case 1: // SQL Server Authentication
                                // DbConnectionStringBuilder quotes values that contain ';', '=' or
                                // quotes, so the decrypted password stays a single value.
                                connectionString = new DbConnectionStringBuilder { { "Data Source", dataSource }, { "Initial Catalog", catalog }, { "User ID", user }, { "Password", password }, { "TrustServerCertificate", "True" } }.ConnectionString;
                                break;
                            case 2: // SQL Server Express (autenticación de Windows)
                                // Flag 2 ignores the stored server, user and password. It always
                                // targets the default instance on the local machine ('.') under
                                // the Windows account running the app.
                                connectionString = "Data Source=.;Initial Catalog=" + catalog + ";Integrated Security=True;TrustServerCertificate=True;";
                                break;
                        }

                        if (connectionString != null)
                        {
                            return connectionString;
                        }
                        s.Close();
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Lee el archivo "conex.txt" y extrae la configuración de conexión.
        /// Se soportan 2 casos:
        ///  - Si se encuentra "2;" se construye la connection string para SQL Server Express.
        ///  - Si se encuentra "1;" se construye la connection string para SQL Server usando SQL Server Authentication.
        ///  - En ambos casos, la contraseña se desencripta a partir del valor cifrado almacenado.
        /// </summary>
        public string GetRTMConnectionString()
        {
            // This follows the same reading rules as GetSQLConnectionString, but flag 1 gives a
            // positional value instead of key=value pairs. That value is
            // Server;Database;User;decrypted password;No, for example "srv;db;sa;secret;No". Flag
            // 2 still gives a key=value string, so callers can receive either shape.
            try
            {
                string strFilePath = "conex.txt";

                using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (StreamReader s = new StreamReader(fs))
                {
                    string[] lines = s.ReadToEnd().Split('\n');

                    foreach (var line in lines)
                    {
                        string[] values = line.Split(';');

                        // Se asume que el archivo tiene el formato:
                        // [0] → Data Source / Server name
                        // [1] → Initial Catalog / Database name
                        // [2] → User ID (solo para autenticación SQL)
                        // [3] → Password encriptado (para SQL Authentication)
                        // [4] → Flag: "2" para SQL Server local (autenticación de Windows), 
                        //       "1" para SQL Server Authentication.
                        string dataSource = values[0];
                        string catalog = values[1];
                        string user = values[2];
                        string password = Kairos.Helpers.Encryption.Decrypt(values[3]);
                        int flag = int.Parse(values[4]);
                        string connectionString = null;

                        switch (flag)
                        {
                            case 1: // SQL Server Authentication
                                connectionString = dataSource + ";" + catalog + ";" + user + ";" + password + ";" + "No";
                                break;
                            case 2: // SQL Server Express (autenticación de Windows)
                                connectionString = "Data Source=.;Initial Catalog=" + catalog + ";Integrated Security=True;TrustServerCertificate=True;";
                                break;
                        }

                        if (connectionString != null)
                        {
                            return connectionString;
                        }

                        s.Close();
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Lee el archivo "conex.txt" y extrae la configuración de conexión.
        /// Dependiendo del flag (valor en values[4]), se configura la cadena de conexión según si se utiliza 
        /// autenticación SQL con credenciales (flag "1") o autenticación de Windows (flag "2").
        /// En el caso (flag "1"), la contraseña se desencripta a partir del valor almacenado.
        /// </summary>
        public SqlConnection GetSQLConnection()
        {
            // Returns an unopened SqlConnection built like GetSQLConnectionString, and the caller
            // opens and disposes it. Null means no usable line or a read error that was already
            // shown in a message box.
            try
            {
                string strFilePath = "conex.txt";

                using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (StreamReader s = new StreamReader(fs))
                {
                    string[] lines = s.ReadToEnd().Split('\n');

                    foreach (var line in lines)
                    {
                        string[] values = line.Split(';');

                        // Se asume que el archivo tiene el formato:
                        // [0] → Data Source / Server name
                        // [1] → Initial Catalog / Database name
                        // [2] → User ID (solo para autenticación SQL)
                        // [3] → Password encriptado (para SQL Authentication)
                        // [4] → Flag: "2" para SQL Server local (autenticación de Windows), 
                        //       "1" para SQL Server Authentication.
                        string dataSource = values[0];
                        string catalog = values[1];
                        string user = values[2];
                        string password = Kairos.Helpers.Encryption.Decrypt(values[3]);
                        int flag = int.Parse(values[4]);
                        SqlConnection conn = null;

                        switch (flag)
                        {
                            case 1: // SQL Server Authentication
                                string strConn = new DbConnectionStringBuilder { { "Data Source", dataSource }, { "Initial Catalog", catalog }, { "User ID", user }, { "Password", password }, { "TrustServerCertificate", "True" } }.ConnectionString;
                                conn = new SqlConnection { ConnectionString = strConn };
                                break;
                            case 2: // SQL Server Express (autenticación de Windows)
                                conn = new SqlConnection { ConnectionString = "Data Source=.;Initial Catalog=" + catalog + ";Integrated Security=True;TrustServerCertificate=True;" };
                                break;
                        }

                        if (conn != null)
                        {
                            return conn;
                        }

                        s.Close();
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Ejecuta una consulta SQL y retorna un DataTable con los resultados,
        /// usando la cadena de conexión obtenida internamente.
        /// </summary>
        public DataTable ExecuteQuery(string sqlQuery)
        {
            DataTable dt = new DataTable();
            using (SqlConnection sqlConnection = GetSQLConnection())
            {
                try
                {
                    // If GetSQLConnection returned null, using accepts it but Open throws
                    // NullReferenceException, which is logged and rethrown like any other failure.
                    sqlConnection.Open();
                    using (SqlCommand command = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        // The limit is 30 seconds per command. A slower query surfaces as a
                        // timeout SqlException to the caller.
                        command.CommandTimeout = 30;

                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(dt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    // throw; keeps the original stack trace, and the console line is only a trace.
                    throw;
                }
                finally
                {
                    sqlConnection?.Close();
                }
            }
            return dt;
        }

        /// <summary>
        /// Ejecuta una consulta SQL sin retorno de datos (INSERT, UPDATE, DELETE) y retorna el número de filas afectadas,
        /// usando la cadena de conexión obtenida internamente.
        /// </summary>
        public int ExecuteNonQuery(string sqlQuery)
        {
            int rowsAffected = 0;
            using (SqlConnection sqlConnection = GetSQLConnection())
            {
                try
                {
                    sqlConnection.Open();
                    using (SqlCommand command = new SqlCommand(sqlQuery, sqlConnection))
                    {
                        command.CommandTimeout = 30;
                        // Returns -1 for statements that report no row count, such as DDL or
                        // batches under SET NOCOUNT ON.
                        rowsAffected = command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    throw;
                }
                finally
                {
                    sqlConnection?.Close();
                }
            }
            return rowsAffected;
        }

    }
}
