/*
 * Declares maintenance entries with a full read, an add, and deletion by int id; the contract has
 * no update.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IPlanningMaintenanceRepository
    {
        List<PlanningMaintenance> GetAll();
        void Add(PlanningMaintenance maintenance);
        void Delete(int id);
    }
}
