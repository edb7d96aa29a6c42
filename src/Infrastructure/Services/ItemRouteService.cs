/*
 * Forwards item-route operations unchanged to the injected IitemRoute repository. These are
 * assigning a route to an item, reading an item's default route or all its routes, fetching a
 * route's details with its steps, and removing an assignment.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class ItemRouteService
    {
        private IitemRoute _repo;

        public ItemRouteService(IitemRoute repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// The isDefault flag and priority are not checked here; any rule about them lives in the
        /// repository.
        /// </summary>
        public int AssignRouteToItem(string itemCode, int routeId, bool isDefault, int priority)
        {
            return _repo.AssignRouteToItem(itemCode, routeId, isDefault, priority);
        }

        public ItemRoute GetDefaultItemRoute(string itemCode)
        {
            return _repo.GetDefaultItemRoute(itemCode);
        }

        public List<ItemRoute> GetItemRoutes(string itemCode)
        {
            return _repo.GetItemRoutes(itemCode);
        }

        /// <summary>
        /// The route id arrives here as a string, although AssignRouteToItem takes it as an int.
        /// </summary>
        public RouteDetailResult GetRouteDetailsWithSteps(string routeId)
        {
            return _repo.GetRouteDetailsWithSteps(routeId);
        }

        public void RemoveRouteFromItem(string itemRouteId)
        {
            _repo.RemoveRouteFromItem(itemRouteId);
        }
    }
}
