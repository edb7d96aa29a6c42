/*
 * Forwards warehouse lookups, searches, inserts, updates and deletes to an injected IWarehouseDao,
 * with no logic of its own.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
     /// <summary>
     /// Declared with no access modifier, so the class is internal and code outside this assembly
     /// cannot name it directly.
     /// </summary>
     class WarehouseRepository : IWarehouse
    {
        private readonly IWarehouseDao _dao;

        public WarehouseRepository(IWarehouseDao dao) { _dao = dao; }
        public void Delete(string id) => _dao.Delete(id);
        public List<Warehouses> FindAll() => _dao.FindAll();
        public Warehouses FindById(string id) => _dao.FindById(id);

        public List<Warehouses> FindByName(string name) => _dao.FindByName(name);

     
        public void Insert(Warehouses warehouse) => _dao.Insert(warehouse);
       

        public void Update(Warehouses warehouse) => _dao.Update(warehouse);
     

    }
}
