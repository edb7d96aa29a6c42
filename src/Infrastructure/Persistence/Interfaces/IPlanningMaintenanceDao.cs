using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    /// <summary>
    /// Planning maintenance periods: list, add and delete by id.
    /// </summary>
    public interface IPlanningMaintenanceDao
    {
        List<PlanningMaintenance> GetAll();
        void Add(PlanningMaintenance maintenance);
        void Delete(int id);
    }
}
