using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    /// <summary>
    /// Planning settings kept as key/value rows.
    /// </summary>
    public interface IPlanningConfigDao
    {
        List<PlanningConfig> GetAll();
        void Upsert(string configKey, string configValue, string category, string description);
    }
}
