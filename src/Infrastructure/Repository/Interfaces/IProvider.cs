/*
 * Repository counterpart of IProviderDao with the same members and signatures, keyed by a string
 * provider code with bool results for writes.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IProvider
    {
        List<Providers> GetProviders();
        List<Providers> GetProvidersByName(string name);
        Providers GetProviderByCode(string providerCode);
        bool CreateProvider(Providers provider);
        bool UpdateProvider(Providers provider);
        bool DeleteProvider(string providerCode);
    }
}
