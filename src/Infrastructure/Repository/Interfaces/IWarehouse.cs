/*
 * Mirrors IWarehouseDao: warehouses are listed, searched by name, inserted and updated, and looked
 * up or deleted by string id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IWarehouse
    {
        void Insert(Warehouses warehouse);
        Warehouses FindById(string id);
        List<Warehouses> FindAll();
        List<Warehouses> FindByName(string name);
        void Update(Warehouses warehouse);
        void Delete(string id);
    }
}
