/*
 * Declares item storage keyed by a string id; insert and update return a bool, delete returns
 * nothing, and GetQuantity returns a single decimal for one id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IitemsDao
    {
        bool Insert(Items items);
        Items FindById(string id);
        decimal GetQuantity(string id);
        List<Items> FindAll();
        List<Items> FindByName(string name);

        List<Items> FindByNameMaterials(string name);
        List<Items> FindByNameFinishedProduct(string name);
        bool Update(Items items);
        void Delete(string id);
    }
}
