/*
 * Forwards provider create, read, search, update and delete calls to an injected IProviderDao and
 * returns its results unchanged.
 */
using System.Collections.Generic;



using Ralvenor.Infrastructure.Models;

using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class ProviderRepository : IProvider
    {
        /// <summary>
        /// Not marked readonly, but only the constructor assigns it in this class. A null dao fails
        /// on the first call.
        /// </summary>
        private IProviderDao _dao;

        public ProviderRepository(IProviderDao dao) { _dao = dao; }
      
        public bool CreateProvider(Providers provider) => _dao.CreateProvider(provider);

        public bool DeleteProvider(string providerCode) => _dao.DeleteProvider(providerCode);
    

        public Providers GetProviderByCode(string providerCode) => _dao.GetProviderByCode(providerCode);
       
        public List<Providers> GetProviders() => _dao.GetProviders();

        public List<Providers> GetProvidersByName(string name) => _dao.GetProvidersByName(name);

        public bool UpdateProvider(Providers provider) => _dao.UpdateProvider(provider);
     

    }
}
