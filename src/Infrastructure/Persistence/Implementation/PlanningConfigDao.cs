/*
 * Keeps planning settings as key/value rows in Delta.PlanningConfig. Reads are sorted by category
 * and then key, and writes are a single insert-or-update statement keyed on ConfigKey.
 */
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class PlanningConfigDao : IPlanningConfigDao
    {
        private readonly string _connStr;
        DatabaseOperations _dbOps = new DatabaseOperations();

        public PlanningConfigDao(string connStr) { _connStr = connStr; }

        public List<PlanningConfig> GetAll()
        {
            return _dbOps.ExecuteList<PlanningConfig>(_connStr, @"SELECT Id, ConfigKey, ConfigValue, Category, Description 
                         FROM Delta.PlanningConfig ORDER BY Category, ConfigKey", null);
        }
        public void Upsert(string configKey, string configValue, string category, string description)
        {
            // IF EXISTS takes the UPDATE branch when any row has this key, and updates every such
            // row; otherwise it inserts a new one. Only the UPDATE branch sets UpdatedAt, so a
            // newly inserted row gets whatever the table supplies for that column.
            _dbOps.ExecuteNonQuery(_connStr, @"
                    IF EXISTS (SELECT 1 FROM Delta.PlanningConfig WHERE ConfigKey = @configKey)
                        UPDATE Delta.PlanningConfig 
                        SET ConfigValue = @configValue, Category = @category, 
                            Description = @description, UpdatedAt = GETDATE()
                        WHERE ConfigKey = @configKey
                    ELSE
                        INSERT INTO Delta.PlanningConfig (ConfigKey, ConfigValue, Category, Description)
                        VALUES (@configKey, @configValue, @category, @description)", new { configKey, configValue, category, description });
        }
    }
}
