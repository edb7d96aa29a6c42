/*
 * Implements IitemBOM by forwarding each call unchanged to the IitemBOMDao given at construction;
 * reads are keyed by the parent item code, and update or delete by the integer ItemBOM id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class ItemBOMRepository : IitemBOM
    {
        private readonly IitemBOMDao _dao;

        public ItemBOMRepository(IitemBOMDao dao) { _dao = dao; }
        public List<ItemBOM> GetItemBOM(string parentItemCode) => _dao.GetItemBOM(parentItemCode);
        /// <summary>
        /// Returns whatever int the DAO gives back from the insert.
        /// </summary>
        public int InsertItemBOM(ItemBOM bom) => _dao.InsertItemBOM(bom);
        public void UpdateItemBOM(ItemBOM bom) => _dao.UpdateItemBOM(bom);
        public void DeleteItemBOM(int itemBOMId) => _dao.DeleteItemBOM(itemBOMId);
    }
}
