/*
 * Swaps the view shown in the main window's content area by menu code and opens modal dialogs
 * owned by that window. It also minimizes, closes, or toggles the maximized state of the main
 * window. Both the window and the content control come from the caller, and the same instances are
 * reused for every call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;
using Ralvenor.UI;
using Ralvenor.UI.Production;
using Ralvenor.UI.Purchases;
using Ralvenor.UI.Reports;

namespace Ralvenor.Infrastructure.Interfaces.Impl
{
    public class NavigationService : INavigationService
    {
        private readonly Window _mainWindow;
        private readonly ContentControl _contentControl;
        private readonly IFileReader _fileReader;

        /// <summary>
        /// Unlike the window and content control, the file reader is created here instead of being
        /// passed in.
        /// </summary>
        public NavigationService(Window mainWindow, ContentControl contentControl)
        {
            _fileReader = new FileReader();
            _mainWindow = mainWindow;
            _contentControl = contentControl;
        }

        public void NavigateTo(string viewName)
        {
            // A code with no matching case falls through without a default, so the current view
            // stays on screen.
            switch (viewName)
            {
                case "PLAN":
                    _contentControl.Content = new ProductionPlanningView();
                    break;
                case "DES":
                    // InventoryCharge is told its mode by a three-letter code that can differ from
                    // the menu code: DES gives DES, ORDEN gives ORD and CierreOrden gives CIE.
                    _contentControl.Content = new InventoryCharge("DES");
                    break;
                case "GESTION":
                    _contentControl.Content = new OrdersListView();
                    break;
                case "ORDEN":
                    _contentControl.Content = new InventoryCharge("ORD");
                    break;
                case "CierreOrden":
                    _contentControl.Content = new InventoryCharge("CIE");
                    break;
                case "REPORTS":
                    // The user is read from conf.txt again on each navigation to reports.
                    _contentControl.Content = new ReportsMainView(GetCurrentUser());
                    break;
                case "PLANCONF":
                    _contentControl.Content = new ProductionPlanningConfigView();
                    break;
                case "INVREP":
                    _contentControl.Content = new InventoryReports();
                    break;
                case "FAC":
                case "NEV":
                case "PRE":
                case "DEV":
                    // Sales takes the document type, which is the menu code itself.
                    _contentControl.Content = new Sales(viewName);
                    break;
            }
        }

        public void ShowDialog<T>() where T : Window
        {
            // Activator needs a public parameterless constructor on T and throws if there is none.
            T window = (T)Activator.CreateInstance(typeof(T));
            // Setting Owner ties the modal dialog to the main window.
            window.Owner = _mainWindow;
            window.ShowDialog();
        }

        public void ShowDialog<T>(params object[] parameters) where T : Window
        {
            // Activator picks the constructor of T whose parameter types match the runtime types
            // of the given arguments, in order.
            T window = (T)Activator.CreateInstance(typeof(T), parameters);
            window.Owner = _mainWindow;
            window.ShowDialog();
        }

        public void CloseWindow() => _mainWindow.Close();
        public void MinimizeWindow() => _mainWindow.WindowState = WindowState.Minimized;
        /// <summary>
        /// Pressing this twice returns the window to the Normal state, since a maximized window
        /// becomes Normal and any other state becomes Maximized.
        /// </summary>
        public void MaximizeWindow() =>
            _mainWindow.WindowState = _mainWindow.WindowState == WindowState.Maximized ?
                WindowState.Normal : WindowState.Maximized;

        private string GetCurrentUser()
        {
            return _fileReader.ReadTextFromFile("conf.txt");
        }
    }
}
