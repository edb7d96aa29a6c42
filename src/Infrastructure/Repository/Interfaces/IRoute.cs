/*
 * Declares the same six route members as IRouteDao; Route is taken from Ralvenor.Models, and
 * entries are addressed by an int route id.
 */
using System.Collections.Generic;
using Ralvenor.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    /// <summary>
    /// Repository form of the route contract.
    /// </summary>
    public interface IRoute
    {
        List<Route> GetAllRoutes();
        Route GetRouteById(int routeId);
        List<Route> SearchRoutes(string searchTerm);
        int InsertRoute(Route route);
        void UpdateRoute(Route route);
        void DeleteRoute(int routeId);

    }
}
