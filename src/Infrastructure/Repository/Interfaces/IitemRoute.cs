/*
 * Matches IitemRouteDao; routes are assigned to an item by string item code and int route id, with
 * a default flag and a priority.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IitemRoute
    {
        List<ItemRoute> GetItemRoutes(string itemCode);
        ItemRoute GetDefaultItemRoute(string itemCode);
        int AssignRouteToItem(string itemCode, int routeId, bool isDefault, int priority);
        void RemoveRouteFromItem(string itemRouteId);
        /// <summary>
        /// Takes the route id as a string, unlike the int that AssignRouteToItem takes.
        /// </summary>
        RouteDetailResult GetRouteDetailsWithSteps(string routeId);
    }
}
