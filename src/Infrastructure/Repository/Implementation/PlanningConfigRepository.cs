/*
 * Implements IPlanningConfigRepository by forwarding to the IPlanningConfigDao given at
 * construction: GetAll returns the stored settings, and Upsert passes key, value, category and
 * description through unchanged.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class PlanningConfigRepository : IPlanningConfigRepository
    {
        private readonly IPlanningConfigDao _dao;

        public PlanningConfigRepository(IPlanningConfigDao dao) { _dao = dao; }
        public List<PlanningConfig> GetAll() => _dao.GetAll();
        public void Upsert(string configKey, string configValue, string category, string description) => _dao.Upsert(configKey, configValue, category, description);
    }
}
