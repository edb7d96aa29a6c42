/*
 * Forwards stock calls to an Iinventory repository given in the constructor and adds no checks of
 * its own.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes stock calls to the repository; stock rows are keyed by item and warehouse.
    /// </summary>
    public class InventoryService
    {
        private readonly Iinventory _repo;

        public InventoryService(Iinventory repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// A stock row is identified by item code and warehouse code together, so both are
        /// required; nothing is returned to the caller.
        /// </summary>
        public void DeleteInventoryById(string itemCode, string warehouseCode)
        {
            _repo.Delete(itemCode, warehouseCode);
        }

        public List<QuantitiesItems> GetInventoryByItemCode(string code)
        {
            return _repo.FindByItemCode(code);
        }

        /// <summary>
        /// The quantity is passed unchanged, and how it is applied to the row is left to the
        /// repository.
        /// </summary>
        public void UpdateInventoryQuantity(string itemCode, string warehouseCode, decimal quantity)
        {
            _repo.UpdateQuantity(itemCode, warehouseCode, quantity);
        }
    }
}
