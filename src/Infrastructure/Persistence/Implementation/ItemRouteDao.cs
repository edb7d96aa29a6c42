/*
 * Links items to manufacturing routes through [Delta].ProductRouteMapping, and reads route headers
 * and their steps from [Delta].Routes, [Delta].RouteSteps and [Delta].Steps. Every call goes
 * through the shared DatabaseOperations helper with the connection string stored at construction.
 * Each mapping carries IsDefault and Priority, which decide which route is the item's default and
 * the order in which an item's routes are listed. GetRouteDetailsWithSteps runs two separate
 * queries, steps first and header second, and packs both into one RouteDetailResult.
 */
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class ItemRouteDao : IitemRouteDao
    {
        private readonly string _connStr;
        DatabaseOperations _dbOps = new DatabaseOperations();

        public ItemRouteDao(string connStr) { _connStr = connStr; }


        /// <summary>
        /// New mappings always start active. Several mappings of one item may carry IsDefault;
        /// GetDefaultItemRoute settles that by taking the lowest Priority.
        /// </summary>
        public int AssignRouteToItem(string itemCode, int routeId, bool isDefault, int priority)
        {
            // Returns the new mapping's id, selected after the insert.
            return _dbOps.ExecuteScalar<int>(_connStr,@"
                    INSERT INTO [Delta].ProductRouteMapping (ItemCode, RouteId, IsDefault, Priority, IsActive)
                    VALUES (@itemCode, @routeId, @isDefault, @priority, 1);
                    SELECT CAST(SCOPE_IDENTITY() as int);
                ",new { itemCode, routeId, isDefault, priority });
        }

        public ItemRoute GetDefaultItemRoute(string itemCode)
        {
            // INNER JOIN drops a mapping whose route row does not exist. TOP 1 with ORDER BY
            // Priority picks the default with the smallest Priority: with defaults at priority 2
            // and 1, the priority-1 route is returned. Equal priorities have no fixed winner.
            var sql = @"
                              SELECT TOP 1
                                ir.ItemRouteId,
                                ir.ItemCode,
                                ir.RouteId,
                                r.RouteCode,
                                r.Description AS RouteDescription,
                                r.TotalSteps,
                                r.TotalTimeMinutes
                            FROM [Delta].ProductRouteMapping ir
                            INNER JOIN [Delta].[Routes] r ON ir.RouteId = r.RouteId
                            WHERE ir.ItemCode = @ItemCode
                            AND ir.IsActive = 1
                            AND ir.IsDefault = 1
                            ORDER BY ir.Priority;";

            // The helper's result is cast explicitly, so the cast succeeds only when the helper
            // returns an ItemRoute or null.
            return (ItemRoute)_dbOps.ExecuteObject<ItemRoute>(_connStr,sql, new { itemCode }, false);
        }

        public List<ItemRoute> GetItemRoutes(string itemCode)
        {
            // IsDefault DESC puts default mappings (1) before the others (0), and lower Priority
            // comes first within each group. For example, a non-default mapping with priority 1 is
            // listed after a default mapping with priority 5.
            return _dbOps.ExecuteList<ItemRoute>(_connStr, @"
                             SELECT 
                                ir.ItemRouteId,
                                ir.ItemCode,
                                ir.RouteId,
                                ir.IsDefault,
                                ir.Priority,
                                ir.IsActive,
                                r.RouteCode,
                                r.Description AS RouteDescription,
                                r.TotalSteps,
                                r.TotalTimeMinutes
                            FROM [Delta].ProductRouteMapping ir
                            INNER JOIN [Delta].[Routes] r ON ir.RouteId = r.RouteId
                            WHERE ir.ItemCode = @code
                            AND ir.IsActive = 1
                            ORDER BY ir.IsDefault DESC, ir.Priority;
", new { code = itemCode });
        }
        public RouteDetailResult GetRouteDetailsWithSteps(string routeId)
        {
            var routeQuery = @"  -- Route header
                                   SELECT 
                                RouteId,
                                RouteCode,
                                Description,
                                TotalSteps,
                                TotalTimeMinutes,
                                IsActive
                            FROM Delta.[Routes]
                            WHERE RouteId = @RouteId;
    
                       ";

            // Only active RouteSteps rows that have a matching Steps row are returned, in Sequence
            // order. The header query above has no IsActive filter, so an inactive route still
            // returns its header.
            var stepsQuery = @"       
                            -- Route steps
                            SELECT 
                                rs.RouteStepId,
                                rs.Sequence,
                                rs.Description,
                                rs.ProcessType,
                                rs.BaseTime,
                                rs.BatchCapacity,
                                rs.TimePerUnit,
                                rs.WorkCenter,
                                rs.Resource,
                                s.Code AS StepCode,
                                s.ShortName AS StepShortName
                            FROM Delta.[RouteSteps] rs
                            INNER JOIN Delta.[Steps] s ON rs.StepId = s.Id
                            WHERE rs.RouteId = @RouteId
                            AND rs.IsActive = 1
                            ORDER BY rs.Sequence;
                        ";

            // Both queries bind the same routeId value under the name RouteId, matching @RouteId
            // in the SQL.
            List<RouteStepDetail> steps = _dbOps.ExecuteList<RouteStepDetail>(_connStr, stepsQuery, new { RouteId = routeId });


            // The route is read as Ralvenor.Models.Route and cast to RouteDetail, so the cast fails at
            // runtime unless that object really is a RouteDetail.
            var route = (RouteDetail)_dbOps.ExecuteObject<Ralvenor.Models.Route>(_connStr,routeQuery, new { RouteId = routeId },false);


            return new RouteDetailResult
            {
                Route = route,
                Steps = steps
            };

        }

        public void RemoveRouteFromItem(string itemRouteId)
        {
            // The mapping row is removed outright rather than set to IsActive = 0, so it no longer
            // appears in GetItemRoutes or GetDefaultItemRoute.
            _dbOps.ExecuteNonQuery(_connStr, @"
                    DELETE [Delta].ProductRouteMapping
                    WHERE ItemRouteId = @itemRouteId;
                ", new { itemRouteId });
        }
    }
}
