/*
 * Lets an operator pick a user, manage that user's menu and report permissions, and edit a
 * per-machine station.txt of print settings. The search dialog gets this window as its
 * IitemsSearch target. setUser stores the chosen code in _userCode and reloads both grids, and
 * every later add, delete or save acts on that code. Report rows are written at once through
 * ReportsService, while menu rows are replaced as a whole set inside one transaction. Station
 * settings do not depend on the user: on load the printer lists are filled first, then the file's
 * key=value pairs go into the controls, and saving rewrites the whole file from the controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dapper;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Menu = Ralvenor.Infrastructure.Models.Menu;

namespace Ralvenor.UI.Master
{
    public partial class UserRolesView : Window, IitemsSearch
    {
        // Claves del archivo de parámetros de estación
        private const string KeyFormatProductionOrder = "FormatProductionOrder";
        private const string KeyFormatDischarge = "FormatDischarge";
        private const string KeyProductionOrderPrintMode = "ProductionOrderPrintMode";
        private const string KeyDischargePrintMode = "DischargePrintMode";
        private const string KeyDefaultPrinter = "DefaultPrinter";
        private const string KeyProductionOrderPrinter = "ProductionOrderPrinter";
        private const string KeyDischargePrinter = "DischargePrinter";

        // Ruta del archivo de estación (en el mismo directorio que el ejecutable)
        private static readonly string StationFilePath = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "station.txt");

        // Services
        private ReportsService _reportsService;
        // The user whose menus and reports the grids show, set by setUser.
        private string _userCode;

        /// <summary>
        /// Holds the current user's 'Menu' rows. The menu save handler writes back whatever these
        /// objects contain, so the grid and the stored rows match only after a save or a refresh.
        /// </summary>
        public ObservableCollection<Menu> roles { get; set; }
        public ObservableCollection<ReportMenu> reports { get; set; }

        /// <summary>
        /// Both helpers live as long as the window. The connection string is fetched from _dbConn
        /// again for every operation instead of being cached.
        /// </summary>
        private DatabaseOperations _dbOps = new DatabaseOperations();
        private DataBaseConnection _dbConn = new DataBaseConnection();

        public UserRolesView()
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            roles = new ObservableCollection<Menu>();
            reports = new ObservableCollection<ReportMenu>();
            // Setting the window as its own DataContext lets the XAML bind to roles and reports.
            // The collections are created before this, so bindings never see null.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If this fails, the user sees the cause and _reportsService stays null, so Add and
            // Delete then throw inside their try blocks instead of the window closing.
            InitializeServices();
            // Printers must be listed before the station file is read, because SetComboBoxValue
            // looks for the saved printer name among the items already in each combo box.
            LoadAvailablePrinters();
            LoadStationParameters();
        }

        private void InitializeServices()
        {
            try
            {
                string connStr = _dbConn.GetSQLConnectionString();
                // Builds the chain DAO, repository, service from one connection string. Only the
                // report add and delete paths use it; the grid loads and the menu save go through
                // _dbOps and Dapper directly.
                var reportsDao = new ReportsDao(connStr);
                var reportsRepo = new ReportsRepository(reportsDao);
                _reportsService = new ReportsService(reportsRepo);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error initializing services: {ex.Message}");
                MessageBox.Show($"Error al inicializar los servicios:\n{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Event Handlers - Search

        private void BtnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            SearchUser();
        }

        private void TxtSearchUser_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                SearchUser();
        }

        private void SearchUser()
        {
            // Whatever the box holds is passed as the starting filter, and an empty box passes an
            // empty string.
            string strSearch = TxtSearchUser.Text?.Trim();
            // ShowDialog blocks until the search dialog closes. The dialog receives this window as
            // its IitemsSearch target, and setUser is the member here that loads a user.
            MasterSearch MS = new MasterSearch("Users", strSearch, this);
            MS.ShowDialog();
        }

        #endregion

        #region Refresh Methods

        /// <summary>
        /// Refresh role access (menus) from Delta.UserMenuAccess.
        /// </summary>
        private void RefreshRoles(string userCode)
        {
            string connStr = _dbConn.GetSQLConnectionString();
            // Only rows with Type 'Menu' are loaded, the same rows the save handler deletes and
            // rewrites. The user code is passed as a parameter, not joined into the SQL text.
            List<Menu> rolesList = _dbOps.ExecuteList<Menu>(connStr,
                "SELECT * FROM Delta.UserMenuAccess WHERE Type = 'Menu' AND UserCode = @Code",
                new { Code = userCode });

            // The collection is cleared and refilled in place rather than replaced, so the
            // instance bound through DataContext stays the same. Reassigning ItemsSource below
            // points the grid at that same instance.
            roles.Clear();
            foreach (var r in rolesList)
            {
                roles.Add(r);
            }

            DgMenuAccess.ItemsSource = roles;
        }

        /// <summary>
        /// Refresh report access by user from Delta.UserReportAccess.
        /// </summary>
        private void RefreshReportAccessByUser(string userCode)
        {
            string connStr = _dbConn.GetSQLConnectionString();
            // Unlike the menu query, no Type filter applies here, so every row of the user in
            // Delta.UserReportAccess is shown.
            List<ReportMenu> reportList = _dbOps.ExecuteList<ReportMenu>(connStr,
                "SELECT * FROM Delta.UserReportAccess  WHERE UserCode = @Code",
                new { Code = userCode });

            reports.Clear();
            foreach (var rp in reportList)
            {
                reports.Add(rp);
            }

            DgReportAccess.ItemsSource = reports;
        }

        #endregion

        #region Add / Delete Report

        private void BtnAddReport_Click(object sender, RoutedEventArgs e)
        {
            string userCode = _userCode;
            // _userCode is set only by setUser. Until a user has been picked through the search it
            // is null, and the handler stops here.
            if (string.IsNullOrEmpty(userCode))
            {
                MessageBox.Show("Primero busca y selecciona un usuario.",
                    "Agregar Reporte", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var dialog = new AddReportDialog(userCode)
            {
                Owner = this
            };

            // ShowDialog returns a nullable bool. Only an explicit true with a non-null Result
            // counts, so closing or cancelling the dialog writes nothing.
            if (dialog.ShowDialog() == true && dialog.Result != null)
            {
                try
                {
                    // The row is stored at once, and the grid is then reloaded from the database
                    // instead of adding the object locally, so it shows what was saved. If
                    // AddReportMenu throws, the refresh is skipped and the grid keeps its earlier
                    // rows.
                    _reportsService.AddReportMenu(userCode, dialog.Result);
                    RefreshReportAccessByUser(userCode);
                    MessageBox.Show("Reporte agregado correctamente.",
                        "Agregar Reporte", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al agregar el reporte:\n{ex.Message}",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnDeleteReport_Click(object sender, RoutedEventArgs e)
        {
            string userCode = _userCode;
            if (string.IsNullOrEmpty(userCode))
            {
                MessageBox.Show("Primero busca y selecciona un usuario.",
                    "Borrar Reporte", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The pattern test covers both cases, no selection and a selected item of another
            // type. Both fall through to the warning in the else branch.
            if (DgReportAccess.SelectedItem is ReportMenu selected)
            {
                var result = MessageBox.Show(
                    $"¿Eliminar el reporte '{selected.Name}'?\n\nMenú: {selected.Menu}\nRuta: {selected.Path}",
                    "Confirmar Eliminación",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The row is deleted by Id alone. The user code is only used afterwards to
                        // reload the grid.
                        _reportsService.DeleteReportMenu(selected.Id);
                        RefreshReportAccessByUser(userCode);
                        MessageBox.Show("Reporte eliminado correctamente.",
                            "Borrar Reporte", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error al eliminar el reporte:\n{ex.Message}",
                            "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                MessageBox.Show("Selecciona un reporte de la lista para eliminarlo.",
                    "Borrar Reporte", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region Save

        private void BtnSaveMenuAccess_Click(object sender, RoutedEventArgs e)
        {
            string connStr = _dbConn.GetSQLConnectionString();
            // The grid's rows are copied into a list before any database work starts, so the loop
            // below walks a snapshot.
            var menuList = roles.ToList();

            try
            {
                int result = 0;
                // The delete and the inserts run in one transaction: a failure partway through
                // leaves the user's stored rows as they were.
                using (var scope = new TransactionScope())
                {
                    // Delete all existing menu rows for this user
                    string deleteSql = "DELETE FROM Delta.UserMenuAccess WHERE UserCode = @UserCode AND Type = 'Menu'";
                    // Only the user's 'Menu' rows are deleted here, the ones the grid shows and the
                    // inserts below write back; rows of other Types stay.
                    int deleteResult = ExecuteCommand(connStr, deleteSql, new { UserCode = _userCode });

                    // Inserts run only when the delete removed at least one row. For example, 3
                    // stored rows and 5 grid rows give a delete result of 3 followed by 5 inserts.
                    // With 0 stored rows, nothing is inserted and result stays 0.
                    if (deleteResult > 0)
                    {
                        foreach (var role in menuList)
                        {
                            // Convert bool to int for SQL Server (0/1)
                            int visibleVal = role.IsVisible ? 1 : 0;
                            int enabledVal = role.IsEnabled ? 1 : 0;
                            string sql = "INSERT INTO Delta.UserMenuAccess (UserCode, MenuCode, Description, IsVisible, IsEnabled, Type) " +
                                         "VALUES (@UserCode, @MenuCode, @Description, @IsVisible, @IsEnabled, 'Menu')";

                            // Each insert opens its own connection, inside the transaction above.
                            result = ExecuteCommand(connStr, sql, new
                            {
                                UserCode = _userCode,
                                MenuCode = role.MenuCode ?? string.Empty,
                                Description = role.Description ?? string.Empty,
                                IsVisible = visibleVal,
                                IsEnabled = enabledVal
                            });
                        }
                    }
                    // Complete only marks the scope for commit; the commit itself happens when the
                    // using block disposes the scope. An exception before this line skips
                    // Complete, so disposal rolls back the delete and any inserts.
                    scope.Complete();
                }

                // result holds only the last insert's affected-row count. The refresh and the
                // success message appear only if at least one insert ran; with an empty grid or
                // nothing deleted, the handler ends silently.
                if (result > 0)
                {
                    RefreshRoles(_userCode);
                    MessageBox.Show("Permisos de menú guardados correctamente.",
                        "Guardar Menús", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al guardar los permisos de menú:\n{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static int ExecuteCommand(string connStr, string sql, object parameters)
        {
            // A new connection is opened and disposed for each command. Dapper's Execute opens the
            // closed connection itself and returns the number of affected rows.
            using (var connection = new SqlConnection(connStr))
            {
                return connection.Execute(sql, parameters);
            }
        }

        private void BtnSaveReportAccess_Click(object sender, RoutedEventArgs e)
        {
            // Report access is auto-saved on Add/Delete.
            // This button just confirms.
            MessageBox.Show("Permisos de reportes guardados correctamente.",
                "Guardar Reportes", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region Station Parameters

        /// <summary>
        /// Carga la lista de impresoras instaladas en los combo boxes.
        /// </summary>
        private void LoadAvailablePrinters()
        {
            try
            {
                // The leading empty string is the "no printer" choice. Index 0 selects it, and
                // saving that choice writes the key with an empty value.
                var printerList = new List<string> { "" }; // Opción vacía

                foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    printerList.Add(printer);
                }

                // All three combo boxes share this one list instance. SetComboBoxValue later gives
                // a combo its own copy when it must add a name, so the other two are unaffected.
                CboDefaultPrinter.ItemsSource = printerList;
                CboProductionOrderPrinter.ItemsSource = printerList;
                CboDischargePrinter.ItemsSource = printerList;

                CboDefaultPrinter.SelectedIndex = 0;
                CboProductionOrderPrinter.SelectedIndex = 0;
                CboDischargePrinter.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error loading printers: {ex.Message}");
            }
        }

        /// <summary>
        /// Lee el archivo station.txt y carga los parámetros de estación en los controles de la pestaña.
        /// </summary>
        private void LoadStationParameters()
        {
            // Without the file, the controls keep the defaults set by LoadAvailablePrinters, which
            // means the blank printer entry.
            if (!File.Exists(StationFilePath))
            {
                return; // No station file — leave fields empty
            }

            try
            {
                // Keys match case-insensitively, and a key that appears twice keeps its last
                // value.
                var paramDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                foreach (string line in File.ReadAllLines(StationFilePath))
                {
                    // Lines without '=' are ignored, and that is what skips the '#' header lines
                    // the save handler writes. A '#' line that did contain '=' would be read as a
                    // key.
                    if (string.IsNullOrWhiteSpace(line) || !line.Contains("="))
                    {
                        continue; // Skip comments and blank lines
                    }

                    // The split is on the first '=', so a value may itself contain '='. For
                    // example, "DefaultPrinter = Label=2 " gives the key "DefaultPrinter" and the
                    // value "Label=2".
                    int idx = line.IndexOf('=');
                    string key = line.Substring(0, idx).Trim();
                    string val = line.Substring(idx + 1).Trim();
                    paramDict[key] = val;
                }

                // Formatos
                if (paramDict.TryGetValue(KeyFormatProductionOrder, out string productionOrderFormat))
                    TbFormatProductionOrder.Text = productionOrderFormat;

                if (paramDict.TryGetValue(KeyFormatDischarge, out string dischargeFormatParam))
                    TbFormatDischarge.Text = dischargeFormatParam;

                // Modo de impresión - Orden de Producción
                if (paramDict.TryGetValue(KeyProductionOrderPrintMode, out string poMode))
                {
                    // Each radio button is set from a case-insensitive exact match. A value other
                    // than Screen or Print unchecks both, and a later save then writes Screen
                    // because Print is not checked.
                    RbProductionOrderScreen.IsChecked = poMode.Equals("Screen", StringComparison.OrdinalIgnoreCase);
                    RbProductionOrderPrint.IsChecked = poMode.Equals("Print", StringComparison.OrdinalIgnoreCase);
                }

                // Modo de impresión - Descarga
                if (paramDict.TryGetValue(KeyDischargePrintMode, out string dscMode))
                {
                    RbDischargeScreen.IsChecked = dscMode.Equals("Screen", StringComparison.OrdinalIgnoreCase);
                    RbDischargePrint.IsChecked = dscMode.Equals("Print", StringComparison.OrdinalIgnoreCase);
                }

                // Impresoras
                if (paramDict.TryGetValue(KeyDefaultPrinter, out string defPrinter))
                    SetComboBoxValue(CboDefaultPrinter, defPrinter);

                if (paramDict.TryGetValue(KeyProductionOrderPrinter, out string poPrinter))
                    SetComboBoxValue(CboProductionOrderPrinter, poPrinter);

                if (paramDict.TryGetValue(KeyDischargePrinter, out string dscPrinter))
                    SetComboBoxValue(CboDischargePrinter, dscPrinter);
            }
            catch (Exception ex)
            {
                // A read error stops the parsing, and any controls already set from earlier keys
                // keep their values.
                MessageBox.Show($"Error al leer parámetros de estación:\n{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Guarda los parámetros de la estación al archivo station.txt.
        /// </summary>
        private void BtnSaveStationParams_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every key is written on each save whatever its value, so a blank text box or the
                // blank printer entry produces a line such as "DefaultPrinter=".
                var lines = new List<string>
                {
                    "# Parámetros de Estación - Ralvenor",
                    $"# Generado: {DateTime.Now:yyyy-MM-dd HH:mm:ss}",
                    "",
                    "# Formatos Asociados",
                    $"{KeyFormatProductionOrder}={TbFormatProductionOrder.Text}",
                    $"{KeyFormatDischarge}={TbFormatDischarge.Text}",
                    "",
                    "# Modo de Impresión (Screen | Print)",
                    $"{KeyProductionOrderPrintMode}={(RbProductionOrderPrint.IsChecked == true ? "Print" : "Screen")}",
                    $"{KeyDischargePrintMode}={(RbDischargePrint.IsChecked == true ? "Print" : "Screen")}",
                    "",
                    "# Impresoras",
                    $"{KeyDefaultPrinter}={GetComboBoxValue(CboDefaultPrinter)}",
                    $"{KeyProductionOrderPrinter}={GetComboBoxValue(CboProductionOrderPrinter)}",
                    $"{KeyDischargePrinter}={GetComboBoxValue(CboDischargePrinter)}"
                };

                // WriteAllLines replaces the whole file. Any keys or comments in it that this list
                // does not produce are lost, and the timestamp line is rewritten.
                File.WriteAllLines(StationFilePath, lines);

                MessageBox.Show($"Parámetros de estación guardados correctamente.\n\nArchivo: {StationFilePath}",
                    "Guardar Parámetros", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al guardar parámetros de estación:\n{ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static string GetComboBoxValue(ComboBox comboBox)
        {
            // No selection yields an empty string, the same text the blank first entry produces.
            if (comboBox.SelectedItem == null) return string.Empty;

            return comboBox.SelectedItem.ToString() ?? string.Empty;
        }

        private static void SetComboBoxValue(ComboBox comboBox, string value)
        {
            // A key that is present with an empty value selects the blank first entry.
            if (string.IsNullOrEmpty(value))
            {
                comboBox.SelectedIndex = 0;
                return;
            }

            // Names are compared case-insensitively, so "label1" in the file selects an installed
            // "Label1".
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                string itemValue = comboBox.Items[i]?.ToString() ?? string.Empty;
                if (itemValue.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }

            // Value not found among installed printers — add it as a selectable option
            if (comboBox.ItemsSource == null)
            {
                // This branch serves a combo that was never given an ItemsSource, for instance
                // when printer enumeration threw. WPF does not allow Items.Add while ItemsSource
                // is set.
                comboBox.Items.Add(value);
            }
            else
            {
                // With an ItemsSource, the items are copied into a new list and that list is
                // reassigned, so the shared printer list and the other two combo boxes keep their
                // entries.
                var items = comboBox.Items.Cast<object>().ToList();
                items.Add(value);
                comboBox.ItemsSource = items;
            }
            // The added name is the last item, so it becomes the selection and is written back on
            // the next save.
            comboBox.SelectedIndex = comboBox.Items.Count - 1;
        }

        #endregion

        #region IitemsSearch Implementation

        /// <summary>
        /// Only setUser does anything in this window; the other IitemsSearch callbacks are empty.
        /// </summary>
        public void setCustomer(string code, string name) { }
        public void setRefe(string code, string name) { }
        public void setWarehouse(string code, string name) { }
        public void setSeller(string code, string name) { }
        public void setInstance(string code, string name) { }

        public void setUser(string code, string name)
        {
            // The chosen code is written into the search box and kept in _userCode, which the
            // save, add and delete handlers read.
            TxtSearchUser.Text = code;
            _userCode = code;
            // Both grids are reloaded from the database, so any menu changes for the previous user
            // that were not saved are discarded.
            RefreshRoles(code);
            RefreshReportAccessByUser(code);
        }

        #endregion
    }
}
