/*
 * Implements IRoute by forwarding each call unchanged to the IRouteDao given at construction; it
 * works on Route from Ralvenor.Models, keyed by an int RouteId.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;
using Ralvenor.Models;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class RouteRepo : IRoute
    {
        private readonly IRouteDao _dao;

        public RouteRepo(IRouteDao dao) { _dao = dao; }
        public List<Route> GetAllRoutes() => _dao.GetAllRoutes();
        public Route GetRouteById(int routeId) => _dao.GetRouteById(routeId);
        public List<Route> SearchRoutes(string searchTerm) => _dao.SearchRoutes(searchTerm);
        /// <summary>
        /// Returns whatever int the DAO produces for the inserted route.
        /// </summary>
        public int InsertRoute(Route route) => _dao.InsertRoute(route);
        public void UpdateRoute(Route route) => _dao.UpdateRoute(route);
        public void DeleteRoute(int routeId) => _dao.DeleteRoute(routeId);
    }
}
