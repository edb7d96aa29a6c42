/*
 * Collects connection settings and hands them back through Connection. App reads them only when
 * ShowDialog returns true, so a cancelled dialog leaves Connection null.
 */
using System.Windows;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor
{
    /// <summary>
    /// Pide servidor, base de datos, usuario y contraseña cuando no existe conex.txt.
    /// </summary>
    public partial class ConnectionDialog : Window
    {
        public ConnectionSql Connection { get; private set; }

        public ConnectionDialog()
        {
            InitializeComponent();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtServer.Text) || string.IsNullOrWhiteSpace(TxtDatabase.Text))
            {
                MessageBox.Show("Ingrese el servidor y la base de datos.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Server, database and user are trimmed, but the password is kept exactly as typed;
            // user and password may be empty.
            Connection = new ConnectionSql
            {
                Server = TxtServer.Text.Trim(),
                Database = TxtDatabase.Text.Trim(),
                User = TxtUser.Text.Trim(),
                Password = TxtPassword.Password
            };
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
