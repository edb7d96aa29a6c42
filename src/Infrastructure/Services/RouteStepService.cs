/*
 * Forwards route-step operations to the injected IRouteStep repository. These are listing steps
 * for a route id, inserting, updating and deleting by id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class RouteStepService
    {
        private IRouteStep _repo;             

        public RouteStepService(IRouteStep repo)
        {
            _repo = repo;
        }

        public void DeleteRouteStep(int routeStepId)
        {
            _repo.DeleteRouteStep(routeStepId);
        }

        public List<RouteStep> GetRouteSteps(int routeId)
        {
            return _repo.GetRouteSteps(routeId);
        }

        public int InsertRouteStep(RouteStep step)
        {
            return _repo.InsertRouteStep(step);
        }

        public void UpdateRouteStep(RouteStep step)
        {
            _repo.UpdateRouteStep(step);
        }
        /// <summary>
        /// The step catalogue is also reachable here through IRouteStep, separately from
        /// StepService.
        /// </summary>
        public List<Step> GetAllSteps()
        {
            return _repo.GetAllSteps();
        }
    }
}
