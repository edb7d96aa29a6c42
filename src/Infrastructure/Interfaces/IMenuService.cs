/*
 * Contract for getting the current user and the menus that a user code can access.
 */
using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Interfaces
{
    public interface IMenuService
    {
        string GetCurrentUser();
        List<Models.Menu> GetUserMenus(string userCode);
    }
}
