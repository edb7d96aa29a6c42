/*
 * Reads and writes product records. Every read selects the same column list from SAPROD, aliasing
 * the product columns to Items property names and filling IsUnit, IsTax, IsActive, IsService and
 * IsVEhicle with fixed constants. FindByName searches five text columns. FindByNameMaterials and
 * FindByNameFinishedProduct run the same search narrowed by Tipo. Update and GetQuantity use
 * Dapper directly on a fresh SqlConnection, while lists and single rows go through the
 * DatabaseOperations helper.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Helpers;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    /// <summary>
    /// Products come from SAPROD, but Insert addresses an Items table; Delete removes the code from both.
    /// </summary>
    public class ItemsDao : IitemsDao
    {
        /// <summary>
        /// The connection string is kept for the life of the object, and every method passes it
        /// either to the helper or to a new SqlConnection.
        /// </summary>
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public ItemsDao(string connStr)
        {
            _connStr = connStr;
        }
        public void Delete(string id)
        {
            var query = "DELETE FROM Items WHERE code = @Id; DELETE FROM SAPROD WHERE CodProd = @Id";
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Execute(query, new { Id = id });
            }
        }

        /// <summary>
        /// Because of the constants 0 and 1, every returned Items has IsTax and IsActive set to
        /// true and the other three flags set to false, whatever the stored product holds. Tipo is
        /// selected without an alias, so it maps under its own name.
        /// </summary>
        public List<Items> FindAll()
        {
            return _dbOps.ExecuteList<Items>(_connStr,
                                                        @"
                        SELECT 
	                        CodProd AS Code, 
	                        CodInst AS InstanceCode,
	                        Descrip AS Description,
	                        Descrip2 AS Description2,
	                        Descrip3 AS Description3,
	                        Refere As Refere,
	                        0 AS IsUnit,
	                        1 AS IsTax,
	                        1 AS IsActive,
	                        0 AS IsService,
	                        0 AS IsVEhicle,
	                        CostAct AS Cost,
	                        Precio1 AS Price1,
	                        Precio2 AS Price2,
	                        Precio3 AS Price3,
	                        PrecioI1 AS PriceRef1,
	                        PrecioI2 AS PriceRef2,
	                        PrecioI3 AS PriceRef3,
                            Tipo
                        FROM SAPROD",
                                                        new { });
        }

        /// <summary>
        /// Exact match on Codprod. Passing asList false asks the helper for one object, which is
        /// cast to Items here.
        /// </summary>
        public Items FindById(string id)
        {
            return (Items)_dbOps.ExecuteObject<Items>(_connStr,
                                                        @" SELECT 
	                        CodProd AS Code, 
	                        CodInst AS InstanceCode,
	                        Descrip AS Description,
	                        Descrip2 AS Description2,
	                        Descrip3 AS Description3,
	                        Refere As Refere,
	                        0 AS IsUnit,
	                        1 AS IsTax,
	                        1 AS IsActive,
	                        0 AS IsService,
	                        0 AS IsVEhicle,
	                        CostAct AS Cost,
	                        Precio1 AS Price1,
	                        Precio2 AS Price2,
	                        Precio3 AS Price3,
	                        PrecioI1 AS PriceRef1,
	                        PrecioI2 AS PriceRef2,
	                        PrecioI3 AS PriceRef3,
                            Tipo
                        FROM SAPROD where 
                                    Codprod = @Id",
                                                        new { Id = id }, asList: false);
        }

        /// <summary>
        /// A row matches when name appears anywhere in Descrip, Descrip2, Descrip3, Refere or
        /// CodProd. For example, "bolt" finds a product whose Descrip2 is "Hex bolt". An empty name
        /// yields '%%', which matches every row with a non-null value in at least one of those
        /// columns.
        /// </summary>
        public List<Items> FindByName(string name)
        {
            return _dbOps.ExecuteList<Items>(_connStr,
                                                        @" SELECT 
	                        CodProd AS Code, 
	                        CodInst AS InstanceCode,
	                        Descrip AS Description,
	                        Descrip2 AS Description2,
	                        Descrip3 AS Description3,
	                        Refere As Refere,
	                        0 AS IsUnit,
	                        1 AS IsTax,
	                        1 AS IsActive,
	                        0 AS IsService,
	                        0 AS IsVEhicle,
	                        CostAct AS Cost,
	                        Precio1 AS Price1,
	                        Precio2 AS Price2,
	                        Precio3 AS Price3,
	                        PrecioI1 AS PriceRef1,
	                        PrecioI2 AS PriceRef2,
	                        PrecioI3 AS PriceRef3,
                            Tipo
                        FROM SAPROD where 
                                ((Descrip like '%' + @Name + '%') OR 
                                (Descrip2 like '%' + @Name + '%') OR
                                (Descrip3 like '%' + @Name + '%') OR
                                (Refere like '%' + @Name + '%') OR
                                (CodProd like '%' + @Name + '%')) ",
                                                        new { Name = name });
        }

        /// <summary>
        /// Writes to the Items table through the helper and returns the helper's bool.
        /// </summary>
        public bool Insert(Items items)
        {
            return _dbOps.InsertObject<Items>(_connStr, "Items", items);
        }

        public bool Update(Items items)
        {
            int res;
            using (var conn = new SqlConnection(_connStr))
            {
                res = conn.Execute(
                            @"
                    UPDATE SAPROD
                    SET CODPROD = @Code, 
                        Descrip = @Description, Descrip2 = @Description2, Descrip3 = @Description3, 
                        Refere = @Refere, CostAct = @Cost
                    WHERE CODPROD = @Code  
                ",
                            new { items.Code, items.Description, items.Description2, items.Description3, items.Refere, items.Cost });
            }
            // Execute returns the affected row count, so false means no SAPROD row had that code.
            if (res > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Total stock across all warehouses: Existen values of 2.5 and 4 give 6.50 after the cast
        /// to DECIMAL(28,2). With no SAEXIS rows, SUM yields NULL, which is read as a null decimal?
        /// and turned into 0 by the ?? operator.
        /// </summary>
        public decimal GetQuantity(string id)
        {
            decimal res;
            using (var conn = new SqlConnection(_connStr))
            {
                res = conn.ExecuteScalar<decimal?>(@" SELECT CAST(SUM(Existen) AS DECIMAL(28,2)) AS Quantity FROM SAEXIS I WHERE Codprod = @Id  ", new { Id = id }) ?? 0m;
            }
            return res;
        }

        /// <summary>
        /// Runs the same search as FindByName, plus Tipo = 'Material'. The parentheses around the
        /// OR group make the Tipo test apply to every match.
        /// </summary>
        public List<Items> FindByNameMaterials(string name)
        {
            return _dbOps.ExecuteList<Items>(_connStr,
                                                        @" SELECT 
	                        CodProd AS Code, 
	                        CodInst AS InstanceCode,
	                        Descrip AS Description,
	                        Descrip2 AS Description2,
	                        Descrip3 AS Description3,
	                        Refere As Refere,
	                        0 AS IsUnit,
	                        1 AS IsTax,
	                        1 AS IsActive,
	                        0 AS IsService,
	                        0 AS IsVEhicle,
	                        CostAct AS Cost,
	                        Precio1 AS Price1,
	                        Precio2 AS Price2,
	                        Precio3 AS Price3,
	                        PrecioI1 AS PriceRef1,
	                        PrecioI2 AS PriceRef2,
	                        PrecioI3 AS PriceRef3,
                            Tipo
                        FROM SAPROD where 
                                ((Descrip like '%' + @Name + '%') OR 
                                (Descrip2 like '%' + @Name + '%') OR
                                (Descrip3 like '%' + @Name + '%') OR
                                (Refere like '%' + @Name + '%') OR
                                (CodProd like '%' + @Name + '%')) AND
                                Tipo = 'Material'",
                                                        new { Name = name });
        }
        /// <summary>
        /// Runs the same search narrowed to Tipo = 'Terminado'. Products of any other Tipo appear
        /// neither here nor in FindByNameMaterials.
        /// </summary>
        public List<Items> FindByNameFinishedProduct(string name)
        {
            return _dbOps.ExecuteList<Items>(_connStr,
                                                        @" SELECT 
	                        CodProd AS Code, 
	                        CodInst AS InstanceCode,
	                        Descrip AS Description,
	                        Descrip2 AS Description2,
	                        Descrip3 AS Description3,
	                        Refere As Refere,
	                        0 AS IsUnit,
	                        1 AS IsTax,
	                        1 AS IsActive,
	                        0 AS IsService,
	                        0 AS IsVEhicle,
	                        CostAct AS Cost,
	                        Precio1 AS Price1,
	                        Precio2 AS Price2,
	                        Precio3 AS Price3,
	                        PrecioI1 AS PriceRef1,
	                        PrecioI2 AS PriceRef2,
	                        PrecioI3 AS PriceRef3,
                            Tipo
                        FROM SAPROD where 
                                ((Descrip like '%' + @Name + '%') OR 
                                (Descrip2 like '%' + @Name + '%') OR
                                (Descrip3 like '%' + @Name + '%') OR
                                (Refere like '%' + @Name + '%') OR
                                (CodProd like '%' + @Name + '%')) AND
                                Tipo = 'Terminado'",
                                                        new { Name = name });
        }
    }
}
