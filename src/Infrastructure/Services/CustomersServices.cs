/*
 * Gives callers four customer operations, list all, find by id, add and search by name, each
 * passed straight to the ICustomers repository given at construction; update and delete are not
 * offered here.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes customer calls to the repository.
    /// </summary>
    public class CustomersServices
    {
        private readonly ICustomers _repo;

        public CustomersServices(ICustomers repo)
        {
            _repo = repo;
        }

        public List<Customers> GetAllCustomers()
        {
            return _repo.FindAll();
        }

        public Customers GetCustomersById(string id)
        {
            return _repo.FindById(id);
        }

        public void AddCustomer(Customers customer)
        {
            _repo.Insert(customer);
        }

        /// <summary>
        /// The name goes through unchanged, so matching rules come from the layers below.
        /// </summary>
        public List<Customers> GetCustomersByName(string name)
        {
            return _repo.FindByName(name);
        }
    }
}
