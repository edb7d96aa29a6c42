/*
 * Reads warehouses from SADEPO through DatabaseOperations with the connection string given at
 * construction, renaming CodUbic and Descrip to WarehouseCode and Description so rows fill
 * Warehouses objects; it implements all of IWarehouseDao, but only the three reads do any work.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    /// <summary>
    /// Reads the host's warehouses from SADEPO. Only the read methods run; insert, update and
    /// delete throw NotSupportedException.
    /// </summary>
    public class WarehouseDao : IWarehouseDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public WarehouseDao(string connStr)
        {
            _connStr = connStr;
        }

        public void Insert(Warehouses warehouse) => throw new NotSupportedException();

        public Warehouses FindById(string id)
        {
            // Looks up one warehouse by its exact code, sent as the @Code parameter.
            return _dbOps.ExecuteObject<Warehouses>(_connStr,
                "SELECT CodUbic AS WarehouseCode, Descrip AS Description FROM SADEPO WHERE CodUbic = @Code", new { Code = id });
        }

        public List<Warehouses> FindAll()
        {
            return _dbOps.ExecuteList<Warehouses>(_connStr, "SELECT CodUbic AS WarehouseCode, Descrip AS Description FROM SADEPO");
        }

        public List<Warehouses> FindByName(string name)
        {
            // Matches the text anywhere in code or description; an empty name gives '%%', which
            // returns every warehouse with a non-null code or description.
            return _dbOps.ExecuteList<Warehouses>(_connStr,
                "SELECT CodUbic AS WarehouseCode, Descrip AS Description FROM SADEPO WHERE CodUbic LIKE '%' + @Name + '%' OR Descrip LIKE '%' + @Name + '%'",
                new { Name = name });
        }

        public void Update(Warehouses warehouse) => throw new NotSupportedException();

        public void Delete(string id) => throw new NotSupportedException();
    }
}
