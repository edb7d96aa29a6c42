using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Interfaces.Impl;

namespace Ralvenor
{
    /// <summary>
    /// Ventana principal: un botón por cada menú visible del usuario (Delta.UserMenuAccess) y el
    /// área donde NavigationService muestra cada vista.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly INavigationService _navigation;
        /// <summary>
        /// Menús que abren una ventana de diálogo en lugar de una vista del área de contenido.
        /// </summary>
        private readonly Dictionary<string, Action> _dialogs;

        public MainWindow()
        {
            InitializeComponent();
            _navigation = new NavigationService(this, MainContent);
            _dialogs = new Dictionary<string, Action>
            {
            };

            IMenuService menuService = new MenuService(new FileReader(), new DatabaseOperations(), new DataBaseConnection());
            string user = menuService.GetCurrentUser();
            TxtTitle.Text = "Ralvenor - " + user;

            foreach (var menu in menuService.GetUserMenus(user) ?? new List<Infrastructure.Models.Menu>())
            {
                if (!menu.IsVisible)
                    continue;

                var button = new Button { Content = menu.Description, IsEnabled = menu.IsEnabled, Margin = new Thickness(0, 0, 0, 4), Padding = new Thickness(6) };
                string code = menu.MenuCode;
                button.Click += (s, e) => OpenMenu(code);
                MenuPanel.Children.Add(button);
            }
        }

        private void OpenMenu(string code)
        {
            if (_dialogs.TryGetValue(code, out Action open))
                open();
            else
                _navigation.NavigateTo(code);
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => _navigation.MinimizeWindow();
        private void BtnMaximize_Click(object sender, RoutedEventArgs e) => _navigation.MaximizeWindow();
        private void BtnClose_Click(object sender, RoutedEventArgs e) => _navigation.CloseWindow();
    }
}
