/*
 * Implements Iinstance by forwarding each call unchanged to the IinstanceDao given at
 * construction, covering add, update, delete by code and several reads of Instances.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class InstanceRepository : Iinstance
    {
        private readonly IinstanceDao _dao;

        public InstanceRepository(IinstanceDao dao) { _dao = dao; }
        public void AddInstance(Instances instance) => _dao.AddInstance(instance);
        public void UpdateInstance(Instances instance) => _dao.UpdateInstance(instance);
        public void DeleteInstance(string code) => _dao.DeleteInstance(code);
        public List<Instances> GetAllInstances() => _dao.GetAllInstances();
        /// <summary>
        /// GetAllRef and GetRefByName return plain strings rather than Instances objects; what
        /// those strings hold is decided by the DAO.
        /// </summary>
        public List<string> GetAllRef() => _dao.GetAllRef();
        public List<string> GetRefByName(string name) => _dao.GetRefByName(name);
        public List<Instances> GetInstancesByName(string name) => _dao.GetInstancesByName(name);
        /// <summary>
        /// The code is passed through unchanged, with no trimming or checks here.
        /// </summary>
        public Instances GetInstanceByCode(string code) => _dao.GetInstanceByCode(code);
    }
}
