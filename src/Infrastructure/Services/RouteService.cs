/*
 * Wraps the injected IRoute repository for route lookups and changes. The operations are listing
 * all routes, fetching one by id, searching, inserting, updating and deleting. Each call is passed
 * through as given.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;
using Ralvenor.Models;

namespace Ralvenor.Infrastructure.Services
{
    public class RouteService
    {
        private IRoute _repo;

        public RouteService(IRoute repo)
        {
            _repo = repo;
        }

        public List<Route> GetAllRoutes()
        {
            return _repo.GetAllRoutes();
        }

        public Route GetRouteById(int routeId)
        {
            return _repo.GetRouteById(routeId);
        }

        /// <summary>
        /// Returns the int the repository yields for the new route.
        /// </summary>
        public int InsertRoute(Route route)
        {
            return _repo.InsertRoute(route);
        }

        /// <summary>
        /// The search term is passed on as is; empty or null handling and matching rules belong to
        /// the repository.
        /// </summary>
        public List<Route> SearchRoutes(string searchTerm)
        {
            return _repo.SearchRoutes(searchTerm);
        }

        public void UpdateRoute(Route route)
        {
            _repo.UpdateRoute(route);
        }

        public void DeleteRoute(int id)
        {
            _repo.DeleteRoute(id);
        }
    }
}
