/*
 * Keeps SQL search templates from the Delta.SearchParameters table in a static, case-insensitive
 * cache shared by every instance, runs them with a user's term to build Code/Description rows, and
 * saves templates back. The first constructor fills the cache. Later instances reuse it until a
 * load fails or RefreshCache runs. Search and lookup methods read only the cache, so
 * SaveSearchConfiguration reloads it afterwards. Errors are written to the console instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ralvenor.UI.Master;

namespace Ralvenor.Helpers
{
    public class SearchConfigurationService
    {
        /// <summary>
        /// Static, so the cache loaded through the first instance's connection string serves all
        /// instances, even ones built with another connection string.
        /// </summary>
        private static Dictionary<string, string> _searchQueriesCache = null;
        /// <summary>
        /// Set only after a load completes without error; a failed load leaves it false so the next
        /// constructor retries.
        /// </summary>
        private static bool _cacheLoaded = false;
        private readonly string _connectionString;

        public SearchConfigurationService(string connectionString)
        {
            _connectionString = connectionString;
            
            if (!_cacheLoaded)
            {
                LoadSearchConfigurations();
            }
        }

        private void LoadSearchConfigurations()
        {
            // Replaced before querying, so a failed query leaves the cache empty instead of
            // keeping older entries.
            _searchQueriesCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                string query = "SELECT SearchType, Query FROM Delta.SearchParameters WHERE IsActive = 1";
                
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    SqlCommand cmd = new SqlCommand(query, conn);
                    conn.Open();
                    
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string searchType = reader["SearchType"].ToString();
                            string searchQuery = reader["Query"].ToString();
                            
                            // SearchType values differing only in case are the same key; the first
                            // row read wins and later ones are ignored.
                            if (!_searchQueriesCache.ContainsKey(searchType))
                            {
                                _searchQueriesCache.Add(searchType, searchQuery);
                            }
                        }
                    }
                }

                _cacheLoaded = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading search configurations: {ex.Message}");
            }
        }

        public bool IsSearchTypeConfigured(string searchType)
        {
            return _searchQueriesCache.ContainsKey(searchType);
        }

        public List<Ralvenor.UI.Master.ItemDataGrid> ExecuteDynamicSearch(string searchType, string searchTerm)
        {
            List<Ralvenor.UI.Master.ItemDataGrid> results = new List<Ralvenor.UI.Master.ItemDataGrid>();

            // An unknown type yields an empty list, the same as a search with no matches.
            if (!_searchQueriesCache.ContainsKey(searchType))
            {
                return results;
            }

            try
            {
                string queryTemplate = _searchQueriesCache[searchType];
                // The term fills the template's {0} with each single quote doubled, e.g. O'Brien
                // becomes O''Brien; null becomes empty. Other unescaped braces make string.Format
                // throw, and the catch returns an empty list.
                string query = string.Format(queryTemplate, (searchTerm ?? "").Replace("'", "''"));

                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    SqlCommand cmd = new SqlCommand(query, conn);
                    conn.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each template must return columns named Code and Description; a
                            // missing column throws and only the rows read so far are returned.
                            results.Add(new Ralvenor.UI.Master.ItemDataGrid
                            {
                                Code = reader["Code"].ToString(),
                                Description = reader["Description"].ToString()
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error executing dynamic search for {searchType}: {ex.Message}");
            }

            return results;
        }

        public void RefreshCache()
        {
            // Cleared first so that, if the reload fails, the next constructor tries again.
            _cacheLoaded = false;
            LoadSearchConfigurations();
        }

        public List<string> GetAllSearchTypes()
        {
            return new List<string>(_searchQueriesCache.Keys);
        }

        public bool SaveSearchConfiguration(string searchType, string query, bool isActive = true)
        {
            try
            {
                // Updates the row of an existing SearchType or inserts a new one; ModifiedDate is
                // set only on update.
                string sqlQuery = @"
                    IF EXISTS (SELECT 1 FROM Delta.SearchParameters WHERE SearchType = @SearchType)
                    BEGIN
                        UPDATE Delta.SearchParameters 
                        SET Query = @Query, 
                            IsActive = @IsActive,
                            ModifiedDate = GETDATE()
                        WHERE SearchType = @SearchType
                    END
                    ELSE
                    BEGIN
                        INSERT INTO Delta.SearchParameters (SearchType, Query, IsActive)
                        VALUES (@SearchType, @Query, @IsActive)
                    END";

                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    SqlCommand cmd = new SqlCommand(sqlQuery, conn);
                    cmd.Parameters.AddWithValue("@SearchType", searchType);
                    cmd.Parameters.AddWithValue("@Query", query);
                    cmd.Parameters.AddWithValue("@IsActive", isActive);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }

                // Makes the change visible at once; a row saved inactive drops out of the cache. A
                // failed reload is only logged, so true is still returned.
                RefreshCache();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving search configuration: {ex.Message}");
                return false;
            }
        }
    }
}
