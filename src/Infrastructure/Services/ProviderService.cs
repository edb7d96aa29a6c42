/*
 * Forwards provider reads and writes to an IProvider repository given in the constructor. Create,
 * update and delete each hand back the repository's bool without changing it.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes provider calls to the repository; providers are keyed by code.
    /// </summary>
    public class ProviderService
    {
        private readonly IProvider _repo;

        public ProviderService(IProvider repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// The names differ here: this method calls the repository's GetProviders.
        /// </summary>
        public List<Providers> GetAllProviders()
        {
            return _repo.GetProviders();
        }

        public List<Providers> GetProvidersByName(string name)
        {
            return _repo.GetProvidersByName(name);
        }

        public bool CreateProvider(Providers provider)
        {
            return _repo.CreateProvider(provider);
        }

        public bool UpdateProvider(Providers provider)
        {
            return _repo.UpdateProvider(provider);
        }

        /// <summary>
        /// Deletion needs only the provider code, while create and update take a whole Providers
        /// object.
        /// </summary>
        public bool DeleteProvider(string providerCode)
        {
            return _repo.DeleteProvider(providerCode);
        }
    }
}
