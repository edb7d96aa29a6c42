/*
 * Keeps maintenance windows for named resources in Delta.PlanningMaintenance, each with a start
 * and an end date, listed by start date. This class only adds and deletes rows; it has no update.
 */
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class PlanningMaintenanceDao : IPlanningMaintenanceDao

    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();

        public PlanningMaintenanceDao(string connStr)
        {
            _connStr = connStr;
        }
        public List<PlanningMaintenance> GetAll()
        {
            return _dbOps.ExecuteList<PlanningMaintenance>(_connStr, @"SELECT Id, ResourceName, StartDate, EndDate, Description 
                         FROM Delta.PlanningMaintenance ORDER BY StartDate", null);

        }

        public void Add(PlanningMaintenance maintenance)
        {
            // Both dates are written into the SQL text as yyyy-MM-dd, so any time of day is
            // dropped. A window that starts and ends on the same day is stored with equal dates.
            // The resource name and description are bound as parameters.
            _dbOps.ExecuteNonQuery(_connStr, $@"
                    INSERT INTO Delta.PlanningMaintenance (ResourceName, StartDate, EndDate, Description)
                    VALUES (@resourceName, '{maintenance.StartDate:yyyy-MM-dd}', 
                            '{maintenance.EndDate:yyyy-MM-dd}', @description)",
                    new { resourceName = maintenance.ResourceName, description = maintenance.Description });
        }

        public void Delete(int id)
        {
            // Deletes by id. An id that matches no row deletes nothing.
            _dbOps.ExecuteNonQuery(_connStr, $"DELETE FROM Delta.PlanningMaintenance WHERE Id = {id}");
        }

    }
}
