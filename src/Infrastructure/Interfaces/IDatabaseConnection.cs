/*
 * Contract for saving connection settings, producing connection strings and running SQL text that
 * returns either a result table or an affected-row count.
 */
using System.Data;
using System.Data.SqlClient;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Interfaces
{
    public interface IDatabaseConnection
    {
        bool SaveConnectionSql(ConnectionSql conn);
        string GetSQLConnectionString();
        string GetRTMConnectionString();
        SqlConnection GetSQLConnection();
        DataTable ExecuteQuery(string sqlQuery);
        int ExecuteNonQuery(string sqlQuery);
    }
}
