/*
 * Reads and writes the component rows of [Delta].ProductBillOfMaterials for a parent item, using
 * one DatabaseOperations helper and the connection string given at construction. Reads return only
 * active rows, joined to saprod for component descriptions. Inserts return the new identity, so a
 * caller can keep the row id for a later update or delete.
 */
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class ItemBOMDao : IitemBOMDao
    {
        private readonly string _connStr;
        /// <summary>
        /// Each instance creates its own helper. The class keeps no other state between calls.
        /// </summary>
        DatabaseOperations _dbOps = new DatabaseOperations();

        public ItemBOMDao(string connStr)
        {
            _connStr = connStr;
        }

        public void DeleteItemBOM(int itemBOMId)
        {
            // DELETE followed by a table name and WHERE is T-SQL shorthand for DELETE FROM. The id
            // is an int, so the appended text holds only digits and perhaps a minus sign. An id
            // that matches no row deletes nothing.
            var sql = @" DELETE [Delta].ProductBillOfMaterials WHERE [ItemBOMId] = " + itemBOMId;
            _dbOps.ExecuteCommand(_connStr, sql);
        }

        public List<ItemBOM> GetItemBOM(string parentItemCode)
        {
            // LEFT JOIN keeps a component even when no saprod row has its code; the description
            // and reference columns then come back null. Rows sort by Sequence, and component code
            // breaks ties.
            return _dbOps.ExecuteList<ItemBOM>(_connStr, @"    SELECT 
                                    bom.ItemBOMId,
                                    bom.ParentItemCode,
                                    bom.ComponentItemCode,
                                    bom.Quantity,
                                    bom.Unit,
                                    bom.Sequence,
                                    bom.Scrap,
                                    bom.Notes,
                                    bom.IsActive,
                                    i.Descrip AS ComponentDescription,
                                    i.Descrip2 AS ComponentDescription2,
                                    i.Refere AS ComponentReference
                                FROM [Delta].ProductBillOfMaterials bom
                                LEFT JOIN [dbo].saprod i ON bom.ComponentItemCode = i.CodProd
                                WHERE bom.ParentItemCode = @parentItem
                                AND bom.IsActive = 1
                                ORDER BY bom.Sequence, bom.ComponentItemCode;
                            ", new { parentItem = parentItemCode });
        }

        public int InsertItemBOM(ItemBOM bom)
        {
            // Anything other than true becomes 0. Such a row is stored inactive, and GetItemBOM
            // will not return it.
            var isActive = bom.IsActive == true ? 1 : 0;

            // SCOPE_IDENTITY gives the identity created by this batch's insert. It is cast to INT
            // so ExecuteScalar<int> returns it as the new row's id.
            return _dbOps.ExecuteScalar<int>(_connStr, @" 
                        INSERT INTO [Delta].ProductBillOfMaterials 
                        (ParentItemCode, ComponentItemCode, Quantity, 
                         Unit, Scrap, Notes, IsActive)
                        VALUES (@parentItemCode, @componentItemCode,
                                @quantity, @unit, @scrap, @notes, @isActive
                                ); SELECT CAST(SCOPE_IDENTITY() AS INT);", new
                        {
                            parentItemCode = bom.ParentItemCode,
                            componentItemCode = bom.ComponentItemCode,
                            quantity = bom.Quantity,
                            unit = bom.Unit,
                            scrap = bom.Scrap,
                            notes = bom.Notes,
                            isActive
                        });
        }

        public void UpdateItemBOM(ItemBOM bom)
        {
            _dbOps.UpdateObject(_connStr, "[Delta].ProductBillOfMaterials", bom);
        }
    }
}
