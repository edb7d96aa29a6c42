/*
 * Declares the customer repository contract: insert, update, a full list and a name search, with
 * single lookup and delete keyed by a string id.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface ICustomers
    {
        void Insert(Customers customers);
        Customers FindById(string id);
        List<Customers> FindAll();
        List<Customers> FindByName(string name);
        void Update(Customers customers);
        void Delete(string id);
    }
}
