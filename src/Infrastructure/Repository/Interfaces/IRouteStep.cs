/*
 * Mirrors IRouteStepDao exactly, grouping RouteStep and Step operations in one contract; both
 * kinds are read by int route id, inserted with an int result and deleted by int id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IRouteStep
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
