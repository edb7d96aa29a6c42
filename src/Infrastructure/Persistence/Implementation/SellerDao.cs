/*
 * Runs each Sellers operation through one DatabaseOperations instance against the connection
 * string given at construction; reads and delete send SQL with a @Code or @Name parameter, while
 * insert and update hand over the whole Seller with the table name.
 */
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    /// <summary>
    /// Sellers table, keyed by SellerCode.
    /// </summary>
    public class SellerDao : ISellerDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public SellerDao(string connStr)
        {
            _connStr = connStr;
        }

        public void Insert(Seller seller) => _dbOps.InsertObject(_connStr, "Sellers", seller);

        public Seller FindById(string id)
        {
            return _dbOps.ExecuteObject<Seller>(_connStr, "SELECT * FROM Sellers WHERE SellerCode = @Code", new { Code = id });
        }

        public List<Seller> FindAll() => _dbOps.ExecuteList<Seller>(_connStr, "SELECT * FROM Sellers");

        public List<Seller> FindByName(string name)
        {
            // The text may appear anywhere in SellerCode or Name, and % or _ inside it keep their
            // LIKE meaning; an empty name gives the pattern '%%', which matches every seller whose
            // code or name is not null.
            return _dbOps.ExecuteList<Seller>(_connStr,
                "SELECT * FROM Sellers WHERE SellerCode LIKE '%' + @Name + '%' OR Name LIKE '%' + @Name + '%'", new { Name = name });
        }

        public void Update(Seller seller) => _dbOps.UpdateObject(_connStr, "Sellers", seller);

        public void Delete(string id) => _dbOps.ExecuteNonQuery(_connStr, "DELETE FROM Sellers WHERE SellerCode = @Code", new { Code = id });
    }
}
