/*
 * Read-only wrapper that forwards seller lookups to an ISeller repository given in the constructor
 * and returns its lists unchanged.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes seller lookups to the repository.
    /// </summary>
    public class SellerService
    {
        private readonly ISeller _repo;

        public SellerService(ISeller repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// Calls the repository's FindAll.
        /// </summary>
        public List<Seller> GetAllSeller()
        {
            return _repo.FindAll();
        }

        public List<Seller> GetSellerByName(string name)
        {
            return _repo.FindByName(name);
        }
    }
}
