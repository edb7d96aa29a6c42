/*
 * Same members as IUsersDao: list all users, filter by name, add and update, with no delete.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IUsers
    {
        List<Users> GetUsers();

        List<Users> GetUsersByName(string name);
        void AddUser(Users user);
        void UpdateUser(Users user);
    }
}
