/*
 * Declares instance storage keyed by a string code, plus two reads, GetAllRef and GetRefByName,
 * that return plain strings instead of Instances objects.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IinstanceDao
    {
        void AddInstance(Instances instance);
        void UpdateInstance(Instances instance);
        void DeleteInstance(string code);
        List<Instances> GetAllInstances();

        List<string> GetAllRef();

        List<string> GetRefByName(string name);

        List<Instances> GetInstancesByName(string name);

        Instances GetInstanceByCode(string code);
    }
}
