/*
 * Forwards user listing, name search, add and update calls to an injected IUsersDao and returns
 * its results unchanged. This class has no delete.
 */
using Ralvenor.Infrastructure.Repository.Interfaces;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Models;
using System.Collections.Generic;


namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class UsersRepository : IUsers
    {
        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        private IUsersDao _dao;

        public UsersRepository(IUsersDao dao) { _dao = dao; }


        public void AddUser(Users user) => _dao.AddUser(user);

        public List<Users> GetUsers() => _dao.GetUsers();

        public List<Users> GetUsersByName(string name) => _dao.GetUsersByName(name);
    

        public void UpdateUser(Users user) => _dao.UpdateUser(user);

      
    }
}
