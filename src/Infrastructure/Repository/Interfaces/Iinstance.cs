/*
 * Mirrors IinstanceDao; instances are addressed by string code, and GetAllRef and GetRefByName
 * return plain string lists rather than Instances objects.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface Iinstance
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
