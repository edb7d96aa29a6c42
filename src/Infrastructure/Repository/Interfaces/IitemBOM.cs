/*
 * Same as IitemBOMDao: bill-of-materials rows are read by string parent item code but updated and
 * deleted through an int row id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IitemBOM
    {
        List<ItemBOM> GetItemBOM(string parentItemCode);
        int InsertItemBOM(ItemBOM bom);
        void UpdateItemBOM(ItemBOM bom);
        void DeleteItemBOM(int itemBOMId);
    }
}
