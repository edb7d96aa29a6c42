using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    /// <summary>
    /// Customer data-access contract keyed by a string code.
    /// </summary>
    public interface ICustomersDao
    {
        void Insert(Customers customers);
        Customers FindById(string id);
        List<Customers> FindAll();
        List<Customers> FindByName(string name);
        void Update(Customers customers);
        void Delete(string id);
    }
}
