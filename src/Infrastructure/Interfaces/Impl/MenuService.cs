/*
 * Supplies the current user and that user's menu entries. The user code is the text of conf.txt
 * read through the injected file reader. The menu list holds each UserMenuAccess row for a given
 * user code whose Type is 'Menu', mapped to Menu objects.
 */
using System.Collections.Generic;
using System.Xaml.Permissions;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Interfaces.Impl
{
    public class MenuService : IMenuService
    {
        private readonly IFileReader _fileReader;
        private readonly IDatabaseOperations _dbOps;
        private readonly IDatabaseConnection _dbCnn;

        public MenuService(IFileReader fileReader, IDatabaseOperations dbOps, IDatabaseConnection dbCnn)
        {
            _fileReader = fileReader;
            _dbOps = dbOps;
            _dbCnn = dbCnn;
        }

        public string GetCurrentUser()
        {
            return _fileReader.ReadTextFromFile("conf.txt");
        }


        public List<Models.Menu> GetUserMenus(string userCode)
        {
            // The user code goes in as the @user parameter and is not spliced into the SQL text.
            return _dbOps.ExecuteList<Models.Menu>(
                _dbCnn.GetSQLConnectionString(),
                "SELECT * FROM Delta.[UserMenuAccess] where UserCode = @user and Type = 'Menu'", new { user = userCode });
        }


    }

}
