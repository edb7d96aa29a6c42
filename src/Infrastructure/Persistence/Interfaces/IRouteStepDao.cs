/*
 * Declares one contract covering two record kinds, RouteStep and Step, each with a by-route read,
 * a read of all rows, an int-returning insert, an update and a delete by int id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IRouteStepDao
    {
        List<RouteStep> GetRouteSteps(int routeId);
        List<RouteStep> GetAllRouteSteps();
        int InsertRouteStep(RouteStep step);
        void UpdateRouteStep(RouteStep step);
        void DeleteRouteStep(int routeStepId);
        List<Step> GetSteps(int routeId);
        List<Step> GetAllSteps();
        int InsertStep(Step step);
        void UpdateStep(Step step);
        void DeleteStep(int routeStepId);
    }
}
