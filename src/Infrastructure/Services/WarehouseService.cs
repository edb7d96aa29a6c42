/*
 * Read-only wrapper that forwards warehouse lookups to an IWarehouse repository given in the
 * constructor.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes warehouse lookups to the repository.
    /// </summary>
    public class WarehouseService
    {
        private readonly IWarehouse _repo;

        public WarehouseService(IWarehouse repo)
        {
            _repo = repo;
        }

        public List<Warehouses> GetAllWarehouses()
        {
            return _repo.FindAll();
        }

        /// <summary>
        /// Single-record lookup. A missing id gives whatever the repository's FindById returns,
        /// since no check is made here.
        /// </summary>
        public Warehouses GetWarehouseById(string id)
        {
            return _repo.FindById(id);
        }

        public List<Warehouses> GetWarehousesByName(string name)
        {
            return _repo.FindByName(name);
        }
    }
}
