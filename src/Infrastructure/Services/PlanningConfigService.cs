/*
 * Reads and writes planning configuration entries through the injected repository. It can also
 * flatten all entries into a key-to-value lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class PlanningConfigService
    {
        public IPlanningConfigRepository _repo;

        public PlanningConfigService(IPlanningConfigRepository repo)
        {
            _repo = repo;
        }

        public List<PlanningConfig> GetAll() => _repo.GetAll();

        /// <summary>
        /// ToDictionary throws if two entries share a ConfigKey or a key is null. A null
        /// ConfigValue becomes an empty string, so a row with key X and value null yields X mapped
        /// to "".
        /// </summary>
        public Dictionary<string, string> GetAllAsDictionary() =>
            _repo.GetAll().ToDictionary(c => c.ConfigKey, c => c.ConfigValue ?? string.Empty);

        public void Upsert(string configKey, string configValue, string category, string description)
            => _repo.Upsert(configKey, configValue, category, description);
    }
}
