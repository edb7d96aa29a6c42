/*
 * Forwards seller lookups, searches, inserts, updates and deletes to a concrete SellerDao, with no
 * logic of its own.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class SellerRepository : ISeller
    {
        /// <summary>
        /// Holds the concrete SellerDao, so no other implementation can be supplied. A null one
        /// fails on first use.
        /// </summary>
        private SellerDao _dao;
        public SellerRepository(SellerDao dao) { _dao = dao; }
        public void Delete(string id) => _dao.Delete(id);
        public List<Seller> FindAll() => _dao.FindAll();
        public Seller FindById(string id) => _dao.FindById(id);

        public List<Seller> FindByName(string name) => _dao.FindByName(name);
        public void Insert(Seller seller) => _dao.Insert(seller);
        public void Update(Seller seller) => _dao.Update(seller);
    }
}
