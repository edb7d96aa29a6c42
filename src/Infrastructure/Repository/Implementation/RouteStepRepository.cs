/*
 * Implements IRouteStep by forwarding each call unchanged to the IRouteStepDao given at
 * construction; it covers two kinds of rows, RouteStep entries within routes and Step entries,
 * each read, inserted, updated and deleted by int ids.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class RouteStepRepository : IRouteStep
    {
        private readonly IRouteStepDao _dao;

        public RouteStepRepository(IRouteStepDao dao) { _dao = dao; }
        public List<RouteStep> GetRouteSteps(int routeId) => _dao.GetRouteSteps(routeId);
        public List<RouteStep> GetAllRouteSteps() => _dao.GetAllRouteSteps();
        public int InsertRouteStep(RouteStep step) => _dao.InsertRouteStep(step);
        public void UpdateRouteStep(RouteStep step) => _dao.UpdateRouteStep(step);
        public void DeleteRouteStep(int routeStepId) => _dao.DeleteRouteStep(routeStepId);
        /// <summary>
        /// GetSteps takes a routeId but returns Step objects rather than RouteStep; the DAO decides
        /// which steps come back.
        /// </summary>
        public List<Step> GetSteps(int routeId) => _dao.GetSteps(routeId);
        public List<Step> GetAllSteps() => _dao.GetAllSteps();
        public int InsertStep(Step step) => _dao.InsertStep(step);
        public void UpdateStep(Step step) => _dao.UpdateStep(step);
        public void DeleteStep(int routeStepId) => _dao.DeleteStep(routeStepId);
    }
}
