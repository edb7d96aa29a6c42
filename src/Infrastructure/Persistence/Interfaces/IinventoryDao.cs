/*
 * Declares stock records of type QuantitiesItems, each identified by the pair of an item code and
 * a warehouse code rather than a single key.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IinventoryDao
    {
        void Insert(QuantitiesItems items);
        QuantitiesItems FindById(string ItemCode, string WarehouseCode);
        List<QuantitiesItems> FindAll();
        List<QuantitiesItems> FindByName(string name);
        List<QuantitiesItems> FindByItemCode(string code);
        void Update(QuantitiesItems items);
        /// <summary>
        /// UpdateQuantity and UpdateQuantityAjuste take identical arguments, so the method chosen,
        /// not the arguments, selects the kind of quantity write.
        /// </summary>
        void UpdateQuantity(string ItemCode, string WarehouseCode, decimal quantity);
        void UpdateQuantityAjuste(string ItemCode, string WarehouseCode, decimal quantity);

        void Delete(string ItemCode, string WarehouseCode);
    }
}
