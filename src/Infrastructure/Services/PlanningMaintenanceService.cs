/*
 * Lists, adds and deletes planning maintenance entries by forwarding each call unchanged to the
 * injected repository. That repository is held in a public field.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class PlanningMaintenanceService
    {
        public IPlanningMaintenanceRepository _repo;

        public PlanningMaintenanceService(IPlanningMaintenanceRepository repo)
        {
            _repo = repo;
        }

        public List<PlanningMaintenance> GetAll() => _repo.GetAll();
        public void Add(PlanningMaintenance maintenance) => _repo.Add(maintenance);
        public void Delete(int id) => _repo.Delete(id);
    }
}
