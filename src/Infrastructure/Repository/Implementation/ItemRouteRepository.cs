/*
 * Implements IitemRoute by forwarding each call unchanged to the IitemRouteDao given at
 * construction: list an item's routes, get its default, link or unlink a route, and read a route
 * with its steps.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class ItemRouteRepository : IitemRoute
    {
        private readonly IitemRouteDao _dao;

        public ItemRouteRepository(IitemRouteDao dao) { _dao = dao; }
        public List<ItemRoute> GetItemRoutes(string itemCode) => _dao.GetItemRoutes(itemCode);
        public ItemRoute GetDefaultItemRoute(string itemCode) => _dao.GetDefaultItemRoute(itemCode);
        public int AssignRouteToItem(string itemCode, int routeId, bool isDefault, int priority) => _dao.AssignRouteToItem(itemCode, routeId, isDefault, priority);
        /// <summary>
        /// RemoveRouteFromItem and GetRouteDetailsWithSteps take their ids as strings, while
        /// AssignRouteToItem takes an int routeId; the strings reach the DAO unchanged.
        /// </summary>
        public void RemoveRouteFromItem(string itemRouteId) => _dao.RemoveRouteFromItem(itemRouteId);
        public RouteDetailResult GetRouteDetailsWithSteps(string routeId) => _dao.GetRouteDetailsWithSteps(routeId);
    }
}
