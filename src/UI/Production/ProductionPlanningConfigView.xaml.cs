/*
 * Backs a WPF screen for editing production planning settings: the working weekdays, one to three
 * shifts with start and end times, a safety margin and a warehouse code, plus lists of holidays
 * and resource maintenances. When the control loads it takes a connection string, builds a config,
 * a holiday and a maintenance service on it, and fills every control from the database. Settings
 * are edited in memory and written only by Guardar, while holidays and maintenances are added and
 * deleted straight away through their own services. The shift rows are built in code, and two
 * parallel lists of text boxes give index-based access to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Production
{
    public partial class ProductionPlanningConfigView : UserControl
    {
        #region ═══ SERVICIOS ═══

        /// <summary>
        /// Null until UserControl_Loaded runs InitializeServices, so every handler that uses them
        /// depends on Loaded having completed first.
        /// </summary>
        private PlanningConfigService _configService;
        private PlanningHolidayService _holidayService;
        private PlanningMaintenanceService _maintenanceService;
        private string _connStr;

        #endregion

        #region ═══ CLAVES DE CONFIGURACIÓN ═══

        /// <summary>
        /// Stored key names for the settings. Shift times use keys built at runtime as "Shift" + n
        /// + "Start"/"End", which for n = 1 give the same text as KeyShift1Start and KeyShift1End.
        /// </summary>
        private const string KeyMonday = "WorkDay_Monday";
        private const string KeyTuesday = "WorkDay_Tuesday";
        private const string KeyWednesday = "WorkDay_Wednesday";
        private const string KeyThursday = "WorkDay_Thursday";
        private const string KeyFriday = "WorkDay_Friday";
        private const string KeySaturday = "WorkDay_Saturday";
        private const string KeySunday = "WorkDay_Sunday";
        private const string KeyShiftCount = "ShiftCount";
        private const string KeyShift1Start = "Shift1Start";
        private const string KeyShift1End = "Shift1End";
        private const string KeySafetyMargin = "SafetyMargin";
        private const string KeyConnectionString = "ConnectionString";
        private const string KeyWarehouseCode = "WarehouseCode";

        #endregion

        /// <summary>
        /// Source of the connection string that is read in UserControl_Loaded and passed to every
        /// DAO.
        /// </summary>
        private DataBaseConnection dbcc = new DataBaseConnection();
        /// <summary>
        /// Snapshot of the stored settings taken by the last LoadConfigValues call. It is null
        /// until the first load, and the shift combo handler refills times from it rather than from
        /// what the user has typed.
        /// </summary>
        private Dictionary<string, string> _configValues;

        // ── Controles de turnos generados dinámicamente ──
        // Se almacenan referencias para leer/escribir sin depender de x:Name en runtime
        private List<TextBox> _turnoInicioTextBoxes = new List<TextBox>();
        /// <summary>
        /// Parallel to the start list. Entry i - 1 of each list belongs to shift i, because
        /// CrearPanelTurno appends to both lists in the same order that GenerarPanelesTurnos
        /// creates the panels.
        /// </summary>
        private List<TextBox> _turnoFinTextBoxes = new List<TextBox>();

        public ProductionPlanningConfigView()
        {
            InitializeComponent();
        }

        #region ═══ INICIALIZACIÓN ═══

        /// <summary>
        /// WPF raises Loaded again each time the control re-enters the visual tree, and each time
        /// the services are rebuilt and all data is reloaded from the database.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The connection string has to be set before InitializeServices, because each DAO
                // is built with it.
                _connStr = dbcc.GetSQLConnectionString();
                InitializeServices();
                LoadAllData();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar configuración:\n" + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Se ejecuta solo cuando el usuario cambia la selección del combo.
        /// IsLoaded evita ejecución durante InitializeComponent.
        /// LoadConfigValues maneja la generación inicial directamente.
        /// </summary>
        private void cboNumeroTurnos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo can raise SelectionChanged before the control is loaded, when
            // _configValues and the services are not ready; LoadConfigValues builds the panels
            // itself for that case.
            if (!this.IsLoaded) return;

            // The combo index counts from zero, so index 0 means one shift and index 2 means
            // three; an index of -1 would give zero panels.
            int cantidad = cboNumeroTurnos.SelectedIndex + 1;
            // The panels are rebuilt empty, so times typed but not yet saved are lost when the
            // number of shifts changes.
            GenerarPanelesTurnos(cantidad);

            // Rellenar con valores guardados si existen
            if (_configValues != null)
            {
                // Only saved values come back: going from 2 to 3 shifts fills shift 3 if
                // Shift3Start and Shift3End exist in the snapshot, and otherwise leaves its boxes
                // blank.
                for (int i = 1; i <= cantidad; i++)
                {
                    string startKey = "Shift" + i + "Start";
                    string endKey = "Shift" + i + "End";

                    string startValue;
                    if (_configValues.TryGetValue(startKey, out startValue))
                        _turnoInicioTextBoxes[i - 1].Text = startValue;

                    string endValue;
                    if (_configValues.TryGetValue(endKey, out endValue))
                        _turnoFinTextBoxes[i - 1].Text = endValue;
                }
            }
        }

        #endregion

        #region ═══ EVENTOS: GUARDAR / RESTAURAR ═══

        /// <summary>
        /// Writes every setting through the config service and then reloads the whole screen from
        /// the database, so what is shown afterwards is the stored form. If an exception is thrown,
        /// only a message is shown and the screen is not reloaded.
        /// </summary>
        private void BtnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SaveBool stores "1" for a checked box and "0" for anything else, including an
                // indeterminate (null) state.
                SaveBool(KeyMonday, chkLunes.IsChecked, "WorkDays", "Lunes");
                SaveBool(KeyTuesday, chkMartes.IsChecked, "WorkDays", "Martes");
                SaveBool(KeyWednesday, chkMiercoles.IsChecked, "WorkDays", "Miércoles");
                SaveBool(KeyThursday, chkJueves.IsChecked, "WorkDays", "Jueves");
                SaveBool(KeyFriday, chkViernes.IsChecked, "WorkDays", "Viernes");
                SaveBool(KeySaturday, chkSabado.IsChecked, "WorkDays", "Sábado");
                SaveBool(KeySunday, chkDomingo.IsChecked, "WorkDays", "Domingo");

                // This relies on the panel lists holding at least shiftCount boxes, which holds
                // because the combo handler and LoadConfigValues rebuild the panels whenever the
                // count changes.
                int shiftCount = cboNumeroTurnos.SelectedIndex + 1;
                _configService.Upsert(KeyShiftCount, shiftCount.ToString(), "Shifts", "Cantidad de turnos");

                // Keys only go up to the current count. When the count drops from 3 to 2, the
                // stored Shift3Start and Shift3End stay in place: a reload shows two shifts, but
                // switching back to 3 refills shift 3 from those old values.
                for (int i = 1; i <= shiftCount; i++)
                {
                    string startKey = "Shift" + i + "Start";
                    string endKey = "Shift" + i + "End";
                    // Times are stored as the trimmed text with no format check, so " 6:00 " is
                    // saved as "6:00".
                    string startVal = _turnoInicioTextBoxes[i - 1].Text.Trim();
                    string endVal = _turnoFinTextBoxes[i - 1].Text.Trim();
                    _configService.Upsert(startKey, startVal, "Shifts", "Turno " + i + " inicio");
                    _configService.Upsert(endKey, endVal, "Shifts", "Turno " + i + " fin");
                }

                // The margin is also saved as raw trimmed text, with no numeric parsing at this
                // point.
                _configService.Upsert(KeySafetyMargin, txtMargenSeguridad.Text.Trim(), "General", "Margen seguridad %");
                // The box is read and written under the warehouse code key; KeyConnectionString is
                // not used here.
                _configService.Upsert(KeyWarehouseCode, txtDeposito.Text.Trim(), "General", "Deposito");

                MessageBox.Show("Configuración guardada correctamente.", "Guardar", MessageBoxButton.OK, MessageBoxImage.Information);
                LoadAllData();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al guardar:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Changes only the controls; nothing is persisted until Guardar is pressed, and Cancelar
        /// reloads the stored values.
        /// </summary>
        private void BtnRestaurarDefecto_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "¿Restaurar valores por defecto?\nNo se eliminan feriados ni mantenimientos.",
                "Restaurar", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            chkLunes.IsChecked = true;
            chkMartes.IsChecked = true;
            chkMiercoles.IsChecked = true;
            chkJueves.IsChecked = true;
            chkViernes.IsChecked = true;
            chkSabado.IsChecked = true;
            chkDomingo.IsChecked = false;

            // Setting the index raises the combo handler, which rebuilds the panels and fills them
            // with saved times; the explicit rebuild below then replaces them with empty rows
            // before the defaults are written in.
            cboNumeroTurnos.SelectedIndex = 1;
            // Index 1 gives a count of 2, so the loop writes 06:00–14:00 and 14:00–22:00.
            int shiftCount = cboNumeroTurnos.SelectedIndex + 1;
            GenerarPanelesTurnos(shiftCount);

            for (int i = 1; i <= shiftCount; i++)
            {
                string start = string.Empty;
                string end = string.Empty;
                switch (i)
                {
                    case 1: start = "06:00"; end = "14:00"; break;
                    case 2: start = "14:00"; end = "22:00"; break;
                    case 3: start = "22:00"; end = "06:00"; break;
                }

                _turnoInicioTextBoxes[i - 1].Text = start;
                _turnoFinTextBoxes[i - 1].Text = end;
            }

            txtMargenSeguridad.Text = "10";
            txtDeposito.Text = string.Empty;
        }

        #endregion

        #region ═══ CARGA DE DATOS ═══

        /// <summary>
        /// Applies the stored settings to the controls, falling back to a default for each key that
        /// is missing. The weekday boxes default to Monday–Saturday checked and Sunday unchecked.
        /// </summary>
        private void LoadConfigValues()
        {
            // Replaces the snapshot that the combo handler later uses to refill shift times.
            _configValues = _configService.GetAllAsDictionary();

            chkLunes.IsChecked = GetBool(_configValues, KeyMonday, true);
            chkMartes.IsChecked = GetBool(_configValues, KeyTuesday, true);
            chkMiercoles.IsChecked = GetBool(_configValues, KeyWednesday, true);
            chkJueves.IsChecked = GetBool(_configValues, KeyThursday, true);
            chkViernes.IsChecked = GetBool(_configValues, KeyFriday, true);
            chkSabado.IsChecked = GetBool(_configValues, KeySaturday, true);
            chkDomingo.IsChecked = GetBool(_configValues, KeySunday, false);

            // The stored count is accepted only if it parses as an integer from 1 to 3: "2" gives
            // 2, while "5", "0" or "abc" all fall back to 1.
            int shiftCount = 1;
            string scValue;
            int scInt;
            if (_configValues.TryGetValue(KeyShiftCount, out scValue) &&
                int.TryParse(scValue, out scInt) &&
                scInt >= 1 && scInt <= 3)
                shiftCount = scInt;

            // Para que el evento SelectionChanged genere los paneles,
            // se debe cambiar el índice — pero como IsLoaded aún puede ser false,
            // generamos los paneles manualmente en lugar de disparar el evento.
            cboNumeroTurnos.SelectedIndex = shiftCount - 1;
            // Generación explícita: no depende del evento.
            GenerarPanelesTurnos(shiftCount);

            // ── Rellenar horarios de turnos guardados ──
            for (int i = 1; i <= shiftCount; i++)
            {
                string startKey = "Shift" + i + "Start";
                string endKey = "Shift" + i + "End";

                string startValue;
                if (_configValues.TryGetValue(startKey, out startValue))
                    _turnoInicioTextBoxes[i - 1].Text = startValue;

                string endValue;
                if (_configValues.TryGetValue(endKey, out endValue))
                    _turnoFinTextBoxes[i - 1].Text = endValue;
            }

            // ── Controles fijos ──
            string marginValue;
            // If the key is missing the margin shows "10", the same value the restore button uses.
            if (_configValues.TryGetValue(KeySafetyMargin, out marginValue))
                txtMargenSeguridad.Text = marginValue;
            else
                txtMargenSeguridad.Text = "10";

            // If the key is missing the box keeps its current text instead of being cleared, so
            // text typed before a Cancelar stays on screen.
            string warehouseCodeValue;
            if (_configValues.TryGetValue(KeyWarehouseCode, out warehouseCodeValue))
                txtDeposito.Text = warehouseCodeValue;
        }

        #endregion

        #region ═══ GENERACIÓN DINÁMICA DE PANELES DE TURNOS ═══

        /// <summary>
        /// Empties both the visual container and the two text box lists before rebuilding, which
        /// keeps list index i - 1 matched to panel i. Calling it twice with the same count gives
        /// the same empty rows.
        /// </summary>
        private void GenerarPanelesTurnos(int cantidad)
        {
            spTurnosContainer.Children.Clear();
            _turnoInicioTextBoxes.Clear();
            _turnoFinTextBoxes.Clear();

            for (int i = 1; i <= cantidad; i++)
            {
                Border panel = CrearPanelTurno(i);
                spTurnosContainer.Children.Add(panel);
            }
        }

        /// <summary>
        /// Crea un panel visual para un turno con:
        /// - Número de turno resaltado
        /// - TextBox de inicio (06:00)
        /// - Separador "—"
        /// - TextBox de fin (14:00)
        /// </summary>
        private Border CrearPanelTurno(int numeroTurno)
        {
            // Colores consistentes con el resto de la vista
            var primaryBrush = (System.Windows.Media.SolidColorBrush)this.FindResource("PrimaryBrush");
            // FindResource throws if a key is not found in the resource lookup chain, and each
            // cast fails if the resource has a different type. Either way the exception reaches
            // the caller's catch block.
            var separatorBrush = (System.Windows.Media.SolidColorBrush)this.FindResource("SeparatorBrush");
            var mutedBrush = (System.Windows.Media.SolidColorBrush)this.FindResource("MutedBrush");
            var labelStyle = (System.Windows.Style)this.FindResource("LabelStyle");
            var timePickerStyle = (System.Windows.Style)this.FindResource("ModernTimePicker");

            // ── Contenedor del panel ──
            Border panel = new Border
            {
                Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xF8, 0xFA, 0xFC)),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 12, 0, 0),
                BorderBrush = separatorBrush,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 0, 8)
            };

            // Column 0 sizes to the badge and column 1 takes the rest of the width for the time
            // inputs.
            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // ── Columna 0: Badge del número de turno ──
            Border badge = new Border
            {
                Background = primaryBrush,
                CornerRadius = new CornerRadius(6),
                Width = 26,
                Height = 26,
                Margin = new Thickness(0, 0, 12, 0)
            };

            // The badge shows the shift's 1-based number, the same n used in its Shift{n}Start/End
            // keys.
            TextBlock badgeText = new TextBlock
            {
                Text = numeroTurno.ToString(),
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            badge.Child = badgeText;

            // SetColumn is applied after the element is added; column 0 is also the Grid default.
            grid.Children.Add(badge);
            System.Windows.Controls.Grid.SetColumn(badge, 0);

            // ── Columna 1: Inicio — Fin ──
            System.Windows.Controls.StackPanel horarioPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            // Label Inicio
            TextBlock lblInicio = new TextBlock
            {
                Text = "Inicio",
                Style = labelStyle,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            horarioPanel.Children.Add(lblInicio);

            // TextBox Inicio
            TextBox txtInicio = new TextBox
            {
                Style = timePickerStyle
            };
            horarioPanel.Children.Add(txtInicio);
            // Registering the box here is how the save, load and restore code reach it, since the
            // box has no name to look it up by.
            _turnoInicioTextBoxes.Add(txtInicio);

            // Separador "—"
            TextBlock lblSep = new TextBlock
            {
                Text = "—",
                FontSize = 14,
                Foreground = mutedBrush,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0)
            };
            horarioPanel.Children.Add(lblSep);

            // Label Fin
            TextBlock lblFin = new TextBlock
            {
                Text = "Fin",
                Style = labelStyle,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            horarioPanel.Children.Add(lblFin);

            // TextBox Fin
            TextBox txtFin = new TextBox
            {
                Style = timePickerStyle
            };
            horarioPanel.Children.Add(txtFin);
            // Appended right after the start box, so both lists grow together and keep the same
            // index for this shift.
            _turnoFinTextBoxes.Add(txtFin);

            grid.Children.Add(horarioPanel);
            System.Windows.Controls.Grid.SetColumn(horarioPanel, 1);

            panel.Child = grid;
            return panel;
        }

        #endregion

        #region ═══ SERVICIOS ═══

        /// <summary>
        /// Each service gets its own DAO and repository on the same connection string. This must
        /// run before LoadAllData or any button handler, because those use the service fields.
        /// </summary>
        private void InitializeServices()
        {
            var configDao = new PlanningConfigDao(_connStr);
            var configRepo = new PlanningConfigRepository(configDao);
            _configService = new PlanningConfigService(configRepo);

            var holidayDao = new PlanningHolidayDao(_connStr);
            var holidayRepo = new PlanningHolidayRepository(holidayDao);
            _holidayService = new PlanningHolidayService(holidayRepo);

            var maintenanceDao = new PlanningMaintenanceDao(_connStr);
            var maintenanceRepo = new PlanningMaintenanceRepository(maintenanceDao);
            _maintenanceService = new PlanningMaintenanceService(maintenanceRepo);
        }

        /// <summary>
        /// Reads all three sources from the database in turn, and is called on load, after a save
        /// and on cancel.
        /// </summary>
        private void LoadAllData()
        {
            LoadConfigValues();
            LoadHolidays();
            LoadMaintenances();
        }

        #endregion

        #region ═══ FERIADOS ═══

        private void LoadHolidays()
        {
            // The grid is bound to whatever list the service returns, so each reload swaps the
            // whole item source.
            dgFeriados.ItemsSource = _holidayService.GetAll();
        }

        /// <summary>
        /// The date is checked before the description, so only the first missing field is reported.
        /// </summary>
        private void BtnAgregarFeriado_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!dpNuevoFeriado.SelectedDate.HasValue)
                {
                    MessageBox.Show("Seleccione una fecha.", "Validación",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The null-conditional operator keeps a null Text from throwing, and IsNullOrEmpty
                // then rejects it the same way as blank input.
                string desc = txtDescripcionFeriado.Text?.Trim();
                if (string.IsNullOrEmpty(desc))
                {
                    MessageBox.Show("Ingrese una descripción.", "Validación",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                DateTime selectedDate = dpNuevoFeriado.SelectedDate.Value;

                // The weekday name is worked out with the Spanish culture, so a date that falls on
                // a Monday is stored as "lunes".
                _holidayService.Add(new PlanningHoliday
                {
                    HolidayDate = selectedDate,
                    DayOfWeek = selectedDate.ToString("dddd", new CultureInfo("es-ES")),
                    Description = desc
                });

                // The inputs are cleared only after a successful Add; if Add throws, they keep
                // their values for another try.
                dpNuevoFeriado.SelectedDate = null;
                txtDescripcionFeriado.Text = string.Empty;
                LoadHolidays();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al agregar feriado:\n" + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The button sits inside a grid row, so its DataContext is that row's holiday, and the
        /// guards simply return for any other sender or context.
        /// </summary>
        private void BtnEliminarFeriado_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn == null) return;

                PlanningHoliday holiday = btn.DataContext as PlanningHoliday;
                if (holiday == null) return;

                var result = MessageBox.Show(
                    string.Format("¿Eliminar '{0}' ({1:dd/MM/yyyy})?", holiday.Description, holiday.HolidayDate),
                    "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    // Deletion is by Id, and the grid is then reloaded rather than having the item
                    // removed locally.
                    _holidayService.Delete(holiday.Id);
                    LoadHolidays();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al eliminar:\n" + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region ═══ MANTENIMIENTOS ═══

        private void LoadMaintenances()
        {
            dgMantenimientos.ItemsSource = _maintenanceService.GetAll();
        }

        private void BtnAgregarMantenimiento_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text is used instead of the selected item, so a resource name typed into the
                // combo is accepted just like one picked from its list.
                string resource = cboRecursoMantenimiento.Text?.Trim();
                if (string.IsNullOrEmpty(resource))
                {
                    MessageBox.Show("Ingrese un recurso.", "Validación",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (!dpMantenimientoInicio.SelectedDate.HasValue ||
                    !dpMantenimientoFin.SelectedDate.HasValue)
                {
                    MessageBox.Show("Seleccione fechas de inicio y fin.", "Validación",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Both dates are known to have values here; an end date equal to the start date
                // passes, which allows a single-day maintenance.
                if (dpMantenimientoFin.SelectedDate < dpMantenimientoInicio.SelectedDate)
                {
                    MessageBox.Show("La fecha fin no puede ser anterior al inicio.", "Validación",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                _maintenanceService.Add(new PlanningMaintenance
                {
                    ResourceName = resource,
                    StartDate = dpMantenimientoInicio.SelectedDate.Value,
                    EndDate = dpMantenimientoFin.SelectedDate.Value,
                    Description = txtDescripcionMantenimiento.Text?.Trim() ?? string.Empty
                });

                cboRecursoMantenimiento.Text = string.Empty;
                dpMantenimientoInicio.SelectedDate = null;
                dpMantenimientoFin.SelectedDate = null;
                txtDescripcionMantenimiento.Text = string.Empty;
                LoadMaintenances();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al agregar mantenimiento:\n" + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Mirrors the holiday delete: the row's item comes from the button's DataContext, the user
        /// confirms, the item is deleted by Id and the list is reloaded.
        /// </summary>
        private void BtnEliminarMantenimiento_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn == null) return;

                PlanningMaintenance maint = btn.DataContext as PlanningMaintenance;
                if (maint == null) return;

                var result = MessageBox.Show(
                    "¿Eliminar mantenimiento de '" + maint.ResourceName + "'?",
                    "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    _maintenanceService.Delete(maint.Id);
                    LoadMaintenances();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al eliminar:\n" + ex.Message,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region ═══ CANCELAR ═══

        /// <summary>
        /// Holidays and maintenances are already saved as soon as they are added or deleted, so the
        /// reload mainly throws away unsaved edits to the settings.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "¿Descartar cambios y recargar desde la base de datos?",
                "Cancelar", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes) LoadAllData();
        }

        #endregion

        #region ═══ HELPERS ═══

        /// <summary>
        /// A stored "1" or any casing of "true" gives true, and any other stored text, such as
        /// "yes" or "0", gives false. The default is used only when the key is missing.
        /// </summary>
        private static bool GetBool(Dictionary<string, string> config, string key, bool defaultValue)
        {
            string value;
            if (config.TryGetValue(key, out value))
                return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            return defaultValue;
        }

        private void SaveBool(string key, bool? value, string category, string description)
        {
            // Writes "1" or "0", which GetBool reads back as true or false.
            _configService.Upsert(key, value == true ? "1" : "0", category, description);
        }

        #endregion
    }
}
