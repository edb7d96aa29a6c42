/*
 * Same members as IitemsDao in a different order: string-id lookup and delete, bool-returning
 * insert and update, and a decimal quantity read per id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface Iitems
    {
        bool Insert(Items items);
        Items FindById(string id);
        List<Items> FindAll();
        decimal GetQuantity(string id);
        List<Items> FindByName(string name);

        List<Items> FindByNameMaterials(string name);
        List<Items> FindByNameFinishedProduct(string name);
        bool Update(Items items);
        void Delete(string id);
    }
}
