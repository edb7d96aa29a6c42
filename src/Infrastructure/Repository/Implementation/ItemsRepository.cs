/*
 * Wraps a concrete ItemsDao and passes every item lookup, search, quantity read, insert and update
 * straight through. Insert and Update return the dao's bool as it is.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class ItemsRepository : Iitems
    {
        /// <summary>
        /// Typed as the concrete ItemsDao rather than an interface, so only that class or a
        /// subclass can be supplied.
        /// </summary>
        private readonly ItemsDao _dao;

        public ItemsRepository(ItemsDao dao) { _dao = dao; }
        public void Delete(string id) => _dao.Delete(id);
        public List<Items> FindAll() => _dao.FindAll();
        public Items FindById(string id) => _dao.FindById(id);
        public List<Items> FindByName(string name) => _dao.FindByName(name);
        public List<Items> FindByNameMaterials(string name) => _dao.FindByNameMaterials(name);
        public List<Items> FindByNameFinishedProduct(string name) => _dao.FindByNameFinishedProduct(name);

        public decimal GetQuantity(string id) => _dao.GetQuantity(id);

        public bool Insert(Items items) => _dao.Insert(items);

        public bool Update(Items items) => _dao.Update(items);

    }
}
