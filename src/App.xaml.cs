/*
 * Runs startup as a chain of gates: license, connection settings, table synchronization, then the
 * main window. A failed license or a cancelled or unsaved connection dialog ends the application
 * before any window opens, while a migration error only shows a warning. The connection string is
 * stored once in Application.Properties under "ConnectionString" for later use.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Ralvenor.Database.Migration;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor
{
    /// <summary>
    /// Arranque: licencia, conexión (conex.txt), sincronización de tablas y ventana principal.
    /// </summary>
    public partial class App : Application
    {
        private const string LicenseFile = "license.txt";

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            if (!await CheckLicenseAsync())
            {
                Shutdown();
                return;
            }

            var dbConnection = new DataBaseConnection();
            if (!File.Exists("conex.txt"))
            {
                var dialog = new ConnectionDialog();
                // ShowDialog returns false or null when the dialog closes without saving, and the
                // || then skips SaveConnectionSql; a false result from saving also ends startup.
                if (dialog.ShowDialog() != true || !dbConnection.SaveConnectionSql(dialog.Connection))
                {
                    Shutdown();
                    return;
                }
            }

            string connectionString = dbConnection.GetSQLConnectionString();
            Current.Properties["ConnectionString"] = connectionString;

            try
            {
                // Matches this assembly's model types against the database; any exception is
                // caught below, so the application still opens.
                new DatabaseMigrator(connectionString).SyncAllModels(typeof(App).Assembly);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al actualizar las tablas: " + ex.Message, "Base de datos", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            MainWindow = new MainWindow();
            // Set once the main window exists, so that from here on closing it ends the
            // application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        /// <summary>
        /// Valida el registro local de licencia.txt; si no existe o no es válido, consulta el servidor
        /// de licencias y guarda un registro nuevo. Sin licencia válida el programa no abre.
        /// </summary>
        private async Task<bool> CheckLicenseAsync()
        {
            var validator = new ValidateLicense();
            var (valid, message) = validator.CheckLocalRecord(LicenseFile);
            if (valid)
                return true;

            // Reached only when the local record fails. A missing conf.txt is read as empty text,
            // and a null channel skips the server check.
            Channel channel = await validator.GetChannel(new FileReader().ReadTextFromFile("conf.txt"));
            License license = channel == null ? null : await validator.Validate(channel.Id, Environment.MachineName, channel.Name);
            if (license == null || license.DateExp < DateTime.Now)
            {
                MessageBox.Show("Licencia no válida: " + message + "\nNo se pudo validar la licencia con el servidor.",
                    "Licencia", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // The current time is passed twice to WriteLocalRecord, together with the hash
            // InitLicenseGuard returned.
            var (now, hash) = validator.InitLicenseGuard(license.DateExp, channel.Id);
            validator.WriteLocalRecord(LicenseFile, license.DateExp, now, now, channel.Id, hash);
            return true;
        }
    }
}
