/*
 * Read-only wrapper that forwards user lookups to an IUsers repository given in the constructor
 * and returns its lists unchanged.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes user lookups to the repository.
    /// </summary>
    public class UsersService
    {
        private readonly IUsers _repo;

        public UsersService(IUsers repo)
        {
            _repo = repo;
        }

        public List<Users> GetUsers()
        {
            return _repo.GetUsers();
        }

        /// <summary>
        /// Name filtering is done by the repository.
        /// </summary>
        public List<Users> GetUsersByName(string name)
        {
            return _repo.GetUsersByName(name);
        }
    }
}
