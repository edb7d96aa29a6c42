/*
 * Declares the seller data-access contract, with single lookup and delete keyed by a string id,
 * plus a full list and a name search.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface ISellerDao
    {
        void Insert(Seller seller);
        Seller FindById(string id);
        List<Seller> FindAll();
        List<Seller> FindByName(string name);
        void Update(Seller seller);
        void Delete(string id);
    }
}
