/*
 * Contract for SQL helpers that take the connection string on every call instead of holding one.
 */
using System.Collections.Generic;
using System.Data;

namespace Ralvenor.Infrastructure.Interfaces
{
    public interface IDatabaseOperations
    {
        /// <summary>
        /// A call with only connection and query binds to this overload, because C# prefers a
        /// candidate that needs no default argument over the overload with an optional parameter.
        /// </summary>
        int ExecuteNonQuery(string connection_str, string query);
        void ExecuteCommand(string connection_str, string query);
        int ExecuteNonQuery(string connection_str, string query, object parameters = null);
        DataTable ExecuteQuery(string connection_str, string query);
        T ExecuteScalar<T>(string connection_str, string query, object parameters = null);
        decimal ExecuteScalar(string connection_str, string query);
        List<T> ExecuteList<T>(string connection_str, string query, object parameters = null) where T : class;
        bool InsertObject<T>(string connection_str, string tableName, T obj) where T : class;
        bool UpdateObject<T>(string connection_str, string tableName, T obj) where T : class;
    }
}
