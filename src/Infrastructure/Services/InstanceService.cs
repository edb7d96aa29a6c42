/*
 * Thin wrapper over an Iinstance repository given in the constructor. Each method passes its
 * argument through and returns the repository's list unchanged, so filtering, empty results and
 * nulls all come from the repository.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes instance and reference lookups to the repository.
    /// </summary>
    public class InstanceService
    {
        /// <summary>
        /// Set once in the constructor and used by every lookup.
        /// </summary>
        private readonly Iinstance _repo;

        public InstanceService(Iinstance repo)
        {
            _repo = repo;
        }

        public List<Instances> GetAllInstances()
        {
            return _repo.GetAllInstances();
        }

        public List<string> GetAllRef()
        {
            return _repo.GetAllRef();
        }

        public List<Instances> GetInstancesByName(string name)
        {
            return _repo.GetInstancesByName(name);
        }

        public List<string> GetRefByName(string name)
        {
            return _repo.GetRefByName(name);
        }
    }
}
