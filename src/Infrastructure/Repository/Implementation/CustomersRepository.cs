/*
 * Implements ICustomers by forwarding every call, with its arguments unchanged, to the
 * ICustomersDao given at construction; it adds no logic, so results and exceptions are the DAO's
 * own.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class CustomersRepository : ICustomers
    {
        private readonly ICustomersDao _dao;

        /// <summary>
        /// The DAO is stored as given; a null one is not rejected here and only fails on the first
        /// call.
        /// </summary>
        public CustomersRepository(ICustomersDao dao) { _dao = dao; }
        public void Insert(Customers customers) => _dao.Insert(customers);
        public Customers FindById(string id) => _dao.FindById(id);
        public List<Customers> FindAll() => _dao.FindAll();
        public List<Customers> FindByName(string name) => _dao.FindByName(name);
        public void Update(Customers customers) => _dao.Update(customers);
        public void Delete(string id) => _dao.Delete(id);
    }
}
