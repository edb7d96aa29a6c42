/*
 * Implements IPlanningMaintenanceRepository by forwarding list, add and delete-by-id calls
 * unchanged to the IPlanningMaintenanceDao given at construction, adding no checks or ordering of
 * its own.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class PlanningMaintenanceRepository : IPlanningMaintenanceRepository
    {
        private readonly IPlanningMaintenanceDao _dao;

        public PlanningMaintenanceRepository(IPlanningMaintenanceDao dao) { _dao = dao; }
        public List<PlanningMaintenance> GetAll() => _dao.GetAll();
        public void Add(PlanningMaintenance maintenance) => _dao.Add(maintenance);
        public void Delete(int id) => _dao.Delete(id);
    }
}
