/*
 * Declares route reads, a term search and writes keyed by an int route id; Route here comes from
 * Ralvenor.Models, not the infrastructure models namespace the other contracts use.
 */
using System.Collections.Generic;
using Ralvenor.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    /// <summary>
    /// Route data-access contract.
    /// </summary>
    public interface IRouteDao
    {
        List<Route> GetAllRoutes();
        Route GetRouteById(int routeId);
        List<Route> SearchRoutes(string searchTerm);
        int InsertRoute(Route route);
        void UpdateRoute(Route route);
        void DeleteRoute(int routeId);

    }
}
