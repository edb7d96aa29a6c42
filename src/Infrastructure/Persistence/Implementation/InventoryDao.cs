/*
 * Reads and changes per-warehouse stock. The listing and search queries join SAEXIS to SADEPO on
 * CodUbic, which pairs each product's stock with its warehouse description. FindById, Insert,
 * Update and UpdateQuantityAjuste address an Inventory table with ItemCode, WarehouseCode and
 * Quantity columns instead. Simple reads go through the DatabaseOperations helper, while deletes
 * and quantity changes open their own SqlConnection, run Dapper's Execute and dispose the
 * connection when the call ends. The two quantity writers differ: UpdateQuantity adds a delta to
 * SAEXIS, and UpdateQuantityAjuste overwrites the value in Inventory.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Dapper;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class InventoryDao : IinventoryDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public InventoryDao(string connStr)
        {
            _connStr = connStr;
        }

        /// <summary>
        /// Removes the row for one item in one warehouse. Both codes must match, so the same item
        /// keeps its rows in other warehouses.
        /// </summary>
        public void Delete(string ItemCode, string WarehouseCode)
        {
            var query = "DELETE FROM inventory WHERE ItemCode = @ItemCode AND WarehouseCode =  @WarehouseCode";
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Execute(query, new { ItemCode, WarehouseCode });
            }
        }

        /// <summary>
        /// The inner join drops any stock row whose CodUbic has no SADEPO entry.
        /// </summary>
        public List<QuantitiesItems> FindAll()
        {
            return _dbOps.ExecuteList<QuantitiesItems>(_connStr,
                                                        @" SELECT CODPROD AS ItemCode,D.Descrip AS WarehouseName , x.CodUbic AS WareHouseCode, Existen AS Quantity FROM SAEXIS x
                        INNER JOIN SADEPO d ON D.CodUbic = X.CodUbic ",
                                                        new { });
        }

        public QuantitiesItems FindById(string ItemCode, string WarehouseCode)
        {
            return (QuantitiesItems)_dbOps.ExecuteObject<QuantitiesItems>(_connStr,
                                                        @"SELECT * FROM Inventory where 
                                                        ItemCode = @Code AND WarehouseCode = @WCode ",
                                                        new { Code = ItemCode, WCode = WarehouseCode }, asList: false);
        }

        /// <summary>
        /// Only this query also fills ReservedQuantity, taken from CantCom; the other listings
        /// leave that property unset.
        /// </summary>
        public List<QuantitiesItems> FindByItemCode(string code)
        {
            return _dbOps.ExecuteList<QuantitiesItems>(_connStr,
                                                        @"SELECT CODPROD AS ItemCode,D.Descrip AS WarehouseName , x.CodUbic AS WareHouseCode, Existen AS Quantity, x.CantCom AS ReservedQuantity FROM SAEXIS x
                    INNER JOIN SADEPO d ON D.CodUbic = X.CodUbic where 
                                            X.Codprod = @Code ",
                                                        new { Code = code });
        }

        /// <summary>
        /// Matches the text anywhere in the warehouse description or the warehouse code, never the
        /// item code. For example, "01" finds warehouse "A01" and also one described as "Depot 01".
        /// </summary>
        public List<QuantitiesItems> FindByName(string name)
        {
            return _dbOps.ExecuteList<QuantitiesItems>(_connStr,
                                                        @"SELECT CODPROD AS ItemCode,D.Descrip AS WarehouseName , x.CodUbic AS WareHouseCode, Existen AS Quantity FROM SAEXIS x
                    INNER JOIN SADEPO d ON D.CodUbic = X.CodUbic where 
                                                        D.Descrip like  '%' + @Name + '%' OR 
                                                        X.CodUbic like  '%' + @Name + '%'  ",
                                                        new { Name = name });
        }

        public void Insert(QuantitiesItems items)
        {
            _dbOps.InsertObject<QuantitiesItems>(_connStr, "Inventory", items);
        }

        public void Update(QuantitiesItems items)
        {
            _dbOps.UpdateObject<QuantitiesItems>(_connStr, "Inventory", items);
        }

        /// <summary>
        /// MERGE keyed on product and warehouse. If SAEXIS holds Existen 10 and quantity is -3,
        /// Existen becomes 7. If no row exists, a new one is inserted with Existen -3, so the delta
        /// also serves as the starting stock.
        /// </summary>
        public void UpdateQuantity(string ItemCode, string WarehouseCode, decimal quantity)
        {
            var query = @"
        MERGE INTO SAEXIS AS Target
        USING (SELECT @ItemCode AS ItemCode, @WarehouseCode AS WarehouseCode, @Quantity AS QuantityDelta) AS Source
        ON (Target.Codprod = Source.ItemCode AND Target.CodUbic = Source.WarehouseCode)
        WHEN MATCHED THEN
            UPDATE SET Target.Existen = Target.Existen + Source.QuantityDelta
        WHEN NOT MATCHED THEN
            INSERT (Codprod, Codubic, Existen)
            VALUES (Source.ItemCode, Source.WarehouseCode, Source.QuantityDelta);";

            using (var conn = new SqlConnection(_connStr))
            {
                conn.Execute(query, new { ItemCode, WarehouseCode, Quantity = quantity });
            }
        }

        /// <summary>
        /// Sets an absolute quantity instead of adding a delta. With a stored Quantity of 10 and
        /// quantity 4, the row ends at 4, and a missing row is inserted with 4.
        /// </summary>
        public void UpdateQuantityAjuste(string ItemCode, string WarehouseCode, decimal quantity)
        {
            var query = @"
        MERGE INTO Inventory AS Target
        USING (SELECT @ItemCode AS ItemCode, @WarehouseCode AS WarehouseCode, @Quantity AS QuantityDelta) AS Source
        ON (Target.ItemCode = Source.ItemCode AND Target.WarehouseCode = Source.WarehouseCode)
        WHEN MATCHED THEN
            UPDATE SET Target.Quantity = Source.QuantityDelta
        WHEN NOT MATCHED THEN
            INSERT (ItemCode, WarehouseCode, Quantity)
            VALUES (Source.ItemCode, Source.WarehouseCode, Source.QuantityDelta);";

            using (var conn = new SqlConnection(_connStr))
            {
                conn.Execute(query, new { ItemCode, WarehouseCode, Quantity = quantity });
            }
        }
    }
}
