/*
 * Passes item BOM operations straight to the injected IitemBOM repository without checks or
 * changes. These operations are delete by id, list by parent item code, insert and update.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class ItemBomService
    {
        private readonly IitemBOM _repo;

        public ItemBomService(IitemBOM repo)
        {
            _repo = repo;
        }

        public void DeleteItemBOM(int itemBOMId)
        {
            _repo.DeleteItemBOM(itemBOMId);
        }

        public List<ItemBOM> GetItemBOM(string parentItemCode)
        {
            return _repo.GetItemBOM(parentItemCode);
        }

        /// <summary>
        /// Returns the int the repository gives back for the insert.
        /// </summary>
        public int InsertItemBOM(ItemBOM bom)
        {
            return _repo.InsertItemBOM(bom);
        }

        public void UpdateItemBOM(ItemBOM bom)
        {
            _repo.UpdateItemBOM(bom);
        }
    }
}
