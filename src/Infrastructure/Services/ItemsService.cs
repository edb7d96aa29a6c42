/*
 * Forwards item operations to an Iitems repository given in the constructor. No logic is added, so
 * every result comes straight from the repository, including the bool from inserts and updates.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes item calls to the repository.
    /// </summary>
    public class ItemsService
    {
        private readonly Iitems _repo;

        public ItemsService(Iitems repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// Returns the repository's bool as is, and callers read success or failure from it.
        /// </summary>
        public bool AddItems(Items item)
        {
            return _repo.Insert(item);
        }

        /// <summary>
        /// Unlike add and update, delete returns nothing, so a caller cannot tell from here whether
        /// a row was removed.
        /// </summary>
        public void DeleteItemsById(string id)
        {
            _repo.Delete(id);
        }

        public Items GetItemsById(string id)
        {
            return _repo.FindById(id);
        }

        public List<Items> GetItemsByName(string name)
        {
            return _repo.FindByName(name);
        }

        public decimal GetQuantity(string id)
        {
            return _repo.GetQuantity(id);
        }

        public bool UpdateItems(Items item)
        {
            return _repo.Update(item);
        }
    }
}
