/*
 * Gives the rest of the program access to stock quantities per item and warehouse by forwarding
 * every call, unchanged, to an injected IinventoryDao. It adds no caching, checks or state of its
 * own.
 */
using System.Collections.Generic;

using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;


namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class InventoryRepository : Iinventory
    {
        /// <summary>
        /// Set once in the constructor and readonly after that. A null dao is only noticed when a
        /// method first calls it.
        /// </summary>
        private readonly IinventoryDao _dao;

        public InventoryRepository(IinventoryDao dao) { _dao = dao; }
        public void Delete(string ItemCode, string WarehouseCode) => _dao.Delete(ItemCode, WarehouseCode);
        public List<QuantitiesItems> FindAll() => _dao.FindAll();
        public QuantitiesItems FindById(string ItemCode, string WarehouseCode) => _dao.FindById(ItemCode, WarehouseCode);
        public List<QuantitiesItems> FindByItemCode(string code) => _dao.FindByItemCode(code);
   
        public List<QuantitiesItems> FindByName(string name) => _dao.FindByName(name);

       

        public void Insert(QuantitiesItems items) => _dao.Insert(items);

        

        public void Update(QuantitiesItems items) => _dao.Update(items);

        /// <summary>
        /// UpdateQuantity and UpdateQuantityAjuste pass the same three arguments through; how they
        /// differ is decided by the dao.
        /// </summary>
        public void UpdateQuantity(string ItemCode, string WarehouseCode, decimal quantity) => _dao.UpdateQuantity(ItemCode, WarehouseCode, quantity);

        public void UpdateQuantityAjuste(string ItemCode, string WarehouseCode, decimal quantity) => _dao.UpdateQuantityAjuste(ItemCode, WarehouseCode, quantity);

       

    }

  

}
