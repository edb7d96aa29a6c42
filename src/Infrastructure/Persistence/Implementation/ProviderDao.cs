/*
 * Reads and maintains provider records in the Providers table. Reads, the insert and the update go
 * through the DatabaseOperations helper. The reads select every column, so the mapping to
 * Providers depends on column names. DeleteProvider opens its own SqlConnection and runs Dapper's
 * Execute, then turns the affected row count into a bool.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class ProviderDao : IProviderDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public ProviderDao(string connStr)
        {
            _connStr = connStr;
        }
        public List<Providers> GetProviders()
        {
            return _dbOps.ExecuteList<Providers>(_connStr,
                                                        @"SELECT * FROM Providers",
                                                        new { });
        }

        /// <summary>
        /// One pattern is tested against code, Rif and name, so "45" finds ProviderCode "P045" or
        /// any Rif containing 45. An empty name matches every row with a non-null value in one of
        /// the three columns.
        /// </summary>
        public List<Providers> GetProvidersByName(string name)
        {
            return _dbOps.ExecuteList<Providers>(_connStr,
                                                        @"SELECT * FROM Providers 
                        WHERE 
                        ProviderCode LIKE '%' + @Name + '%'  OR
                        Rif LIKE '%' + @Name + '%'  OR
                        Name LIKE '%' + @Name + '%'",
                                                        new { Name = name });
        }

        /// <summary>
        /// Exact match on ProviderCode. Passing asList false asks the helper for one object, which
        /// is cast to Providers.
        /// </summary>
        public Providers GetProviderByCode(string providerCode)
        {
            return (Providers)_dbOps.ExecuteObject<Providers>(_connStr,
                                                        @"SELECT * FROM Providers 
                                    WHERE 
                                    ProviderCode = @Code",
                                                        new { Code = providerCode }, asList: false);
        }
        public bool CreateProvider(Providers provider)
        {
            return _dbOps.InsertObject<Providers>(_connStr, "Providers", provider);
        }

        public bool UpdateProvider(Providers provider)
        {
            return _dbOps.UpdateObject<Providers>(_connStr, "Providers", provider);
        }

        public bool DeleteProvider(string providerCode)
        {
            int _res;
            using (var conn = new SqlConnection(_connStr))
            {
                _res = conn.Execute(
                                    @"DELETE FROM Providers 
                                    WHERE 
                                    ProviderCode = @Code",
                                    new { Code = providerCode });
            }
            // Execute returns the number of rows removed. An unknown code removes none, so the
            // method returns false.
            if (_res > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
