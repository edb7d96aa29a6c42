/*
 * Manages the steps of each route in Delta.RouteSteps and the catalog of step definitions in
 * Delta.Steps. Most calls go through the shared DatabaseOperations helper. InsertRouteStep instead
 * opens its own SqlConnection and calls Dapper directly to return the new identity. GetSteps joins
 * the two tables to give a route's step definitions in sequence order.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Models;
using Route = Ralvenor.Models.Route;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class RouteStepDao : IRouteStepDao
    {
        private readonly string _connStr;
        DatabaseOperations _dbOps = new DatabaseOperations();

        public RouteStepDao(string connStr)
        {
            _connStr = connStr;
        }

        public void DeleteRouteStep(int routeStepId)
        {
            // The int id is placed straight into the SQL text. An id with no row deletes nothing.
            _dbOps.ExecuteNonQuery(_connStr, $@"DELETE FROM Delta.RouteSteps WHERE RouteStepId = {routeStepId}");
        }

        public List<RouteStep> GetRouteSteps(int routeId)
        {
            // This query has no ORDER BY, so rows come in no guaranteed order, unlike GetSteps,
            // which sorts by Sequence.
            return _dbOps.ExecuteList<RouteStep>(_connStr, "SELECT * FROM Delta.RouteSteps WHERE RouteId = @id", new { id = routeId });
        }

        public int InsertRouteStep(RouteStep routeStep)
        {
            // StepCode and StepShortName are stored on the route step row alongside StepId.
            string sql = @"INSERT INTO Delta.RouteSteps
        ([Sequence], [Description], [ProcessType], 
        [BaseTime], [BatchCapacity], [TimePerUnit],
        [RouteId], [StepId], [WorkCenter], 
        [Resource], [IsActive], [StepCode], [StepShortName])
        VALUES 
        (@Sequence, @Description, @ProcessType, @BaseTime, 
        @BatchCapacity, @TimePerUnit, @RouteId, @StepId, 
        @WorkCenter, @Resource, @IsActive, @StepCode, @StepShortName);
        SELECT CAST(SCOPE_IDENTITY() AS INT);";


            // The using block disposes the connection once the scalar is read, and also when the
            // insert throws.
            using (var connection = new SqlConnection(_connStr))
            {
                connection.Open();
                // Dapper binds each anonymous property to the @parameter with the same name. The
                // trailing SELECT returns the new row's identity.
                return connection.ExecuteScalar<int>(sql, new
                {
                    routeStep.Sequence,
                    routeStep.Description,
                    routeStep.ProcessType,
                    routeStep.BaseTime,
                    routeStep.BatchCapacity,
                    routeStep.TimePerUnit,
                    routeStep.RouteId,
                    routeStep.StepId,
                    routeStep.WorkCenter,
                    routeStep.Resource,
                    routeStep.IsActive,
                    routeStep.StepCode,
                    routeStep.StepShortName
                });
            }
        }

        public void UpdateRouteStep(RouteStep step)
        {
            _dbOps.UpdateObject<RouteStep>(_connStr,"Delta.RouteSteps",step);
        }

        public List<RouteStep> GetAllRouteSteps()
        {
            return _dbOps.ExecuteList<RouteStep>(_connStr,"SELECT * FROM Delta.RouteSteps", null);
        }

        public List<Step> GetSteps(int routeId)
        {
            // A step used more than once in a route appears once per use, in Sequence order.
            return _dbOps.ExecuteList<Step>(_connStr, @"SELECT s.* FROM Delta.Steps s
                INNER JOIN Delta.RouteSteps rs ON rs.StepId = s.Id
                WHERE rs.RouteId = @id ORDER BY rs.Sequence", new { id = routeId });
        }

        public List<Step> GetAllSteps()
        {
            return _dbOps.ExecuteList<Step>(_connStr, "SELECT * FROM Delta.Steps", null);
        }
        public int InsertStep(Step step)
        {
            // InsertObject's bool result becomes 1 for success and 0 otherwise; the returned value
            // is not the new row's id.
            if (_dbOps.InsertObject<Step>(_connStr, "Delta.Steps", step) == true)
            {
                return 1;
            }

            return 0;
        }
        public void UpdateStep(Step step)
        {
            _dbOps.UpdateObject<Step>(_connStr, "Delta.Steps", step);
        }

        public void DeleteStep(int routeStepId)
        {
           
        }
    }
}
