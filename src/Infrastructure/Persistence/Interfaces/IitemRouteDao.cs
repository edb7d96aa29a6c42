/*
 * Declares links between items and routes: items are addressed by string code, and assignment
 * takes an int route id with a default flag and priority.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IitemRouteDao
    {
        List<ItemRoute> GetItemRoutes(string itemCode);
        ItemRoute GetDefaultItemRoute(string itemCode);
        int AssignRouteToItem(string itemCode, int routeId, bool isDefault, int priority);
        void RemoveRouteFromItem(string itemRouteId);
        /// <summary>
        /// Takes the route id as a string, whereas AssignRouteToItem takes it as an int.
        /// </summary>
        RouteDetailResult GetRouteDetailsWithSteps(string routeId);
    }
}
