/*
 * Same members as IinventoryDao; each QuantitiesItems row is addressed by item code plus warehouse
 * code, never by one key alone.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface Iinventory
    {
        void Insert(QuantitiesItems items);
        QuantitiesItems FindById(string ItemCode, string WarehouseCode);
        List<QuantitiesItems> FindAll();
        List<QuantitiesItems> FindByName(string name);
        List<QuantitiesItems> FindByItemCode(string code);
        void Update(QuantitiesItems items);
        /// <summary>
        /// Identical argument lists mean the method chosen, UpdateQuantity or UpdateQuantityAjuste,
        /// is what selects the kind of write.
        /// </summary>
        void UpdateQuantity(string ItemCode, string WarehouseCode, decimal quantity);
        void UpdateQuantityAjuste(string ItemCode, string WarehouseCode, decimal quantity);

        void Delete(string ItemCode, string WarehouseCode);
    }
}
