/*
 * Reads the host's user list from SSUSRS through DatabaseOperations with the connection string
 * given at construction, renaming CodUsua and Descrip to UserCode and UserName so the rows fill
 * Users objects.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    /// <summary>
    /// Reads the host's users from SSUSRS. Only the read methods run; add and update throw
    /// NotSupportedException.
    /// </summary>
    public class UsersDao : IUsersDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public UsersDao(string connStr)
        {
            _connStr = connStr;
        }

        public List<Users> GetUsers()
        {
            return _dbOps.ExecuteList<Users>(_connStr, "SELECT CodUsua AS UserCode, Descrip AS UserName FROM SSUSRS");
        }

        public List<Users> GetUsersByName(string name)
        {
            // The text may appear anywhere in the code or the description, and % or _ inside it
            // act as wildcards; an empty name gives '%%', which returns every user with a non-null
            // code or description.
            return _dbOps.ExecuteList<Users>(_connStr,
                "SELECT CodUsua AS UserCode, Descrip AS UserName FROM SSUSRS WHERE CodUsua LIKE '%' + @Name + '%' OR Descrip LIKE '%' + @Name + '%'",
                new { Name = name });
        }

        public void AddUser(Users user) => throw new NotSupportedException();

        public void UpdateUser(Users user) => throw new NotSupportedException();
    }
}
