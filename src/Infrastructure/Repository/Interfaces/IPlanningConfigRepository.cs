/*
 * Declares planning configuration storage: a full read, and a single upsert taking key, value,
 * category and description strings.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IPlanningConfigRepository
    {
        List<PlanningConfig> GetAll();
        void Upsert(string configKey, string configValue, string category, string description);
    }
}
