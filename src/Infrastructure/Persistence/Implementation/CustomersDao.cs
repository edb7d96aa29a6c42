/*
 * Reads and writes customer records through DatabaseOperations, passing the stored connection
 * string and an anonymous parameter object on each call. Reads come from the SACLIE table,
 * renaming CodClie, Descrip, Direc1 and Telef to the Customers property names and filling State,
 * City, Municipality, Urbanization, Street and House with empty strings, so those six are always
 * blank on loaded records. Insert, Update and Delete instead work on a Customers table keyed by
 * CustomerCode.
 */
using System.Collections.Generic;
using System.Linq;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class CustomersDao : ICustomersDao
    {
        private readonly string _connStr;
        /// <summary>
        /// One helper instance, created with the DAO, serves every method.
        /// </summary>
        DatabaseOperations _dbOps = new DatabaseOperations();
        public CustomersDao(string connStr)
        {
            _connStr = connStr;
        }
        /// <summary>
        /// Removes every Customers row whose CustomerCode equals id; an unknown id matches nothing,
        /// and the affected-row count is not returned.
        /// </summary>
        public void Delete(string id)
        {
            var query = "DELETE FROM Customers " +
                "WHERE CustomerCode = @Id";
            _dbOps.ExecuteNonQuery(_connStr, query, new { Id = id });
        }

        public List<Customers> FindAll()
        {
            return _dbOps.ExecuteList<Customers>(_connStr,
               @"select 
	                    CodClie AS CustomerCode,
	                    Descrip AS Name,
	                    Direc1 AS Address,
	                    Telef AS Phone,
	                    '' AS State,
	                    '' AS City,
	                    '' AS Municipality,
	                    '' AS Urbanization,
	                    '' AS Street,
	                    '' AS House
                    from SACLIE ",
               new { });
        }

        public Customers FindById(string id)
        {
            return _dbOps.ExecuteObject<Customers>(_connStr,
               @"select 
	                    CodClie AS CustomerCode,
	                    Descrip AS Name,
	                    Direc1 AS Address,
	                    Telef AS Phone,
	                    '' AS State,
	                    '' AS City,
	                    '' AS Municipality,
	                    '' AS Urbanization,
	                    '' AS Street,
	                    '' AS House
                    from SACLIE where 
                                    CodClie = @Id",
                new { Id = id });
        }

        /// <summary>
        /// The term is matched as a substring of the name, code, address or phone, and a row
        /// qualifies if any one of them contains it. For example, "12" returns a customer with code
        /// A123 as well as one whose phone has 12 in it. An empty string becomes the pattern '%%',
        /// which matches every row where at least one of the four columns is not NULL.
        /// </summary>
        public List<Customers> FindByName(string name)
        {
            return _dbOps.ExecuteList<Customers>(_connStr,
                @"select 
	                    CodClie AS CustomerCode,
	                    Descrip AS Name,
	                    Direc1 AS Address,
	                    Telef AS Phone,
	                    '' AS State,
	                    '' AS City,
	                    '' AS Municipality,
	                    '' AS Urbanization,
	                    '' AS Street,
	                    '' AS House
                    from SACLIE where 
                    ((Descrip like '%' + @Name + '%') OR 
                    (CodClie like '%' + @Name + '%') OR
                    (Direc1 like '%' + @Name + '%') OR
                    (Telef like '%' + @Name + '%')) ",
                new { Name = name });
        }

        /// <summary>
        /// Every null property is sent as an empty string, so this path never writes NULL into
        /// these ten columns; CustomerCode is sent as given, so any duplicate key is left to the
        /// database.
        /// </summary>
        public void Insert(Customers customers)
        {
            var query = "INSERT INTO Customers " +
                "            (CustomerCode, Name,Address, Phone, State, City, Municipality, Urbanization, Street, House)  VALUES (@CustomerCode, @Name, @Address, @Phone, @State, @City, @Municipality, @Urbanization, @Street, @House)";
            _dbOps.ExecuteNonQuery(_connStr, query, new
            {
                CustomerCode = customers.CustomerCode ?? "",
                Name = customers.Name ?? "",
                Address = customers.Address ?? "",
                Phone = customers.Phone ?? "",
                State = customers.State ?? "",
                City = customers.City ?? "",
                Municipality = customers.Municipality ?? "",
                Urbanization = customers.Urbanization ?? "",
                Street = customers.Street ?? "",
                House = customers.House ?? ""
            });
        }

        /// <summary>
        /// Overwrites all nine non-key columns of the row whose CustomerCode matches, with nulls
        /// turned into empty strings as in Insert. A null code targets rows with an empty code, and
        /// an unmatched code changes nothing.
        /// </summary>
        public void Update(Customers customers)
        {
            var query = "UPDATE Customers SET  Name = @Name, Address = @Address, Phone = @Phone\r\n" +
               ", State = @State, City = @City, Municipality = @Municipality\r\n" +
               ", Urbanization = @Urbanization, Street = @Street, House = @House" +
                "            WHERE CustomerCode = @CustomerCode";
            _dbOps.ExecuteNonQuery(_connStr, query, new
            {
                CustomerCode = customers.CustomerCode ?? "",
                Name = customers.Name ?? "",
                Address = customers.Address ?? "",
                Phone = customers.Phone ?? "",
                State = customers.State ?? "",
                City = customers.City ?? "",
                Municipality = customers.Municipality ?? "",
                Urbanization = customers.Urbanization ?? "",
                Street = customers.Street ?? "",
                House = customers.House ?? ""
            });
        }
    }
}
