/*
 * Declares the warehouse data-access contract: insert, update, full list and name search, with
 * single lookup and delete keyed by a string id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IWarehouseDao
    {
        void Insert(Warehouses warehouse);
        Warehouses FindById(string id);
        List<Warehouses> FindAll();
        List<Warehouses> FindByName(string name);
        void Update(Warehouses warehouse);
        void Delete(string id);
    }
}
