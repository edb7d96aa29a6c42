/*
 * Reads, searches, inserts, updates and deletes manufacturing routes in Delta.Routes through the
 * shared DatabaseOperations helper. Reads use SELECT *, so every column the table holds is offered
 * to the Route model. Deleting a route also removes its Delta.RouteSteps rows in the same command.
 */
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Models;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class RouteDao: IRouteDao
    {
        private readonly string _connStr;
        DatabaseOperations _dbOps = new DatabaseOperations();

        public RouteDao(string connStr)
        {
            _connStr = connStr;
        }

        public List<Route> GetAllRoutes()
        {

            return _dbOps.ExecuteList<Route>(_connStr, "SELECT * FROM Delta.Routes",null);
      
        }

        public Route GetRouteById(int routeId)
        {
        
            // The cast requires the helper to return a Route or null for the single row matching
            // the id.
            return (Route)_dbOps.ExecuteObject<Route>(_connStr, "SELECT * FROM Delta.Routes where RouteId = @id",new {id = routeId},false);

        }


        public int InsertRoute(Route r)
        {
            // Anything other than true stores 0, which makes the new route inactive.
            var isActive = r.IsActive == true ? 1 : 0;

            // CreatedDate comes from the server's GETDATE(), not from the model. SCOPE_IDENTITY
            // returns the new route's identity as an int.
            return _dbOps.ExecuteScalar<int>(_connStr, @"INSERT INTO Delta.Routes ([RouteCode], [ItemCode],
                [ItemDescription], [Description], [IsActive], [TotalSteps], 
                [TotalTimeMinutes], [CreatedDate], [CreatedBy], 
                 [Notes]) 
                VALUES ( @RouteCode, @ItemCode, @ItemDescription, @Description,
                @isActive, @TotalSteps, @TotalTimeMinutes, GETDATE(),
                @CreatedBy, @Notes); SELECT CAST(SCOPE_IDENTITY() AS INT);", new
                {
                    r.RouteCode,
                    r.ItemCode,
                    r.ItemDescription,
                    r.Description,
                    isActive,
                    r.TotalSteps,
                    r.TotalTimeMinutes,
                    r.CreatedBy,
                    r.Notes
                });
        }

        public List<Route> SearchRoutes(string searchTerm)
        {
            // Matches the term anywhere in Description or RouteCode. An empty term matches every
            // row with a non-null value in either column. A null term makes both patterns null, so
            // it matches nothing. A % or _ inside the term acts as a wildcard.
            return _dbOps.ExecuteList<Route>(_connStr, @"SELECT * FROM Delta.Routes where Description like '%' +  @search + '%' or RouteCode like '%' +  @search + '%' ",new { search = searchTerm});
        
          
        }

        public void UpdateRoute(Route route)
        {
            _dbOps.UpdateObject(_connStr, "Delta.Routes",route);
        }

        /// <summary>
        /// The route's steps go with it, as RoutesView tells the user before deleting.
        /// </summary>
        public void DeleteRoute(int routeId)
        {
            // Steps are deleted first, so no RouteSteps row is left pointing at a route that has
            // been removed.
            _dbOps.ExecuteNonQuery(_connStr, "DELETE FROM Delta.RouteSteps WHERE RouteId = @id; DELETE FROM Delta.Routes WHERE RouteId = @id", new { id = routeId });
        }



    }
}
