/*
 * Repository form of ISellerDao with identical members: lookup and delete by string id, a full
 * list and a name search.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface ISeller
    {
        void Insert(Seller seller);
        Seller FindById(string id);
        List<Seller> FindAll();
        List<Seller> FindByName(string name);
        void Update(Seller seller);
        void Delete(string id);
    }
}
