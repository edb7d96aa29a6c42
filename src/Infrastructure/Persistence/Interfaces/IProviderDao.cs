/*
 * Declares the data-access contract for provider records, keyed by a string provider code; create,
 * update and delete each report their outcome as a bool.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IProviderDao
    {
        List<Providers> GetProviders();
        List<Providers> GetProvidersByName(string name);
        Providers GetProviderByCode(string providerCode);
        bool CreateProvider(Providers provider);
        bool UpdateProvider(Providers provider);
        bool DeleteProvider(string providerCode);
    }
}
