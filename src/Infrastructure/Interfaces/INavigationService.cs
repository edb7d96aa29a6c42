/*
 * Contract for window navigation: switching views by name, showing a window type as a dialog,
 * optionally with arguments, and controlling the current window.
 */
using System.Windows;

namespace Ralvenor.Infrastructure.Interfaces
{
    public interface INavigationService
    {
        void NavigateTo(string viewName);
        void ShowDialog<T>() where T : Window;
        void ShowDialog<T>(params object[] parameters) where T : Window;
        void CloseWindow();
        void MinimizeWindow();
        void MaximizeWindow();
    }
}
