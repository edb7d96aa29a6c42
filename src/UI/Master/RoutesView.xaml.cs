/*
 * A WPF window for maintaining routes: a master grid of routes, a header form for the selected
 * route, and a grid of its ordered steps, plus a code-built dialog for picking a step from a
 * catalog. The constructor builds a DAO, repository and service chain for routes and another for
 * route steps, both from one connection string. The state they share is _currentRoute, the
 * _currentSteps collection bound to dgPasos, the _removedSteps queue, and the _isEditMode and
 * _isNewRecord flags. Crear or Modificar enables editing, and step additions and removals stay in
 * memory until Guardar writes the header, then the steps, then reloads everything from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Models;

namespace Ralvenor.UI.Master
{
    public partial class RoutesView : Window
    {
        // =====================================================
        // PROPIEDADES DE CONTROL
        // =====================================================
        private Ralvenor.Models.Route _currentRoute;
        /// <summary>
        /// Cleared and refilled in place rather than replaced, so dgPasos stays bound to this one
        /// instance and UpdateSummary always counts what the grid shows.
        /// </summary>
        private ObservableCollection<RouteStep> _currentSteps;
        // Stored steps taken off with Quitar Paso; SaveRouteSteps deletes them.
        private readonly List<RouteStep> _removedSteps = new List<RouteStep>();
        private readonly string _connStr;
        /// <summary>
        /// Route-step data access: a DAO on the connection string, wrapped by a repository, wrapped
        /// by the service this view and the step dialog call.
        /// </summary>
        private RouteStepDao routeStepDao;
        private RouteStepRepository routeStepRepo;
        private RouteStepService routeStepService;
        /// <summary>
        /// The same three-layer chain for route headers.
        /// </summary>
        private Ralvenor.Infrastructure.Persistence.Implementation.RouteDao routeDao;
        private Ralvenor.Infrastructure.Repository.Implementation.RouteRepo routeRepo;
        private Ralvenor.Infrastructure.Services.RouteService routeService;

        /// <summary>
        /// True from Crear or Modificar until a successful Guardar; while set, picking another
        /// route does not reload the form, and steps may be added or removed.
        /// </summary>
        private bool _isEditMode = false;
        /// <summary>
        /// Chooses the insert path in BtnGuardar_Click instead of update; only read while
        /// _isEditMode is true.
        /// </summary>
        private bool _isNewRecord = false;
        Ralvenor.Helpers.DataBaseConnection dbcnn = new Ralvenor.Helpers.DataBaseConnection();
        Ralvenor.Helpers.DataBaseConnection dbCnn = new Ralvenor.Helpers.DataBaseConnection();

        public RoutesView()
        {
            InitializeComponent();


            // One connection string feeds both DAOs.
            string conn = dbcnn.GetSQLConnectionString();
            routeStepDao = new RouteStepDao(conn);
            routeStepRepo = new RouteStepRepository(routeStepDao);

            routeStepService = new RouteStepService(routeStepRepo);

            routeDao = new RouteDao(conn);
            routeRepo = new RouteRepo(routeDao);
            routeService = new RouteService(routeRepo);

            
            // Created before events are hooked and routes are loaded, so no handler or
            // UpdateSummary call ever sees a null collection.
            _currentSteps = new ObservableCollection<RouteStep>();
            dgPasos.ItemsSource = _currentSteps;

            InitializeEvents();
            LoadRoutes();
            // Starts in view mode; with _currentRoute still null, Modificar and Borrar start
            // disabled.
            SetControlsEnabled(false);
        }

        // =====================================================
        // INICIALIZACIÓN Y EVENTOS
        // =====================================================

        private void InitializeEvents()
        {
            // Eventos de la grilla maestra
            dgRutas.SelectionChanged += DgRutas_SelectionChanged;

            // Eventos de la grilla de pasos
            dgPasos.CellEditEnding += DgPasos_CellEditEnding;

            // Eventos de los botones
            btnSearch.Click += BtnSearch_Click;
            btnCrear.Click += BtnCrear_Click;
            btnModificar.Click += BtnModificar_Click;
            btnBorrar.Click += BtnBorrar_Click;
            btnGuardar.Click += BtnGuardar_Click;
            btnAgregarPaso.Click += BtnAgregarPaso_Click;
            btnQuitarPaso.Click += BtnQuitarPaso_Click;

            // Búsqueda al presionar Enter
            txtSearch.KeyDown += TxtSearch_KeyDown;
        }

        // =====================================================
        // MÉTODOS DE CARGA DE DATOS
        // =====================================================

        private void LoadRoutes()
        {
            // Replaces the master grid's source with the full list; on failure the message box is
            // shown and the previous list stays.
            try
            {
                var routes = routeService.GetAllRoutes();
                dgRutas.ItemsSource = routes;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar rutas: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rereads the header by id instead of using the grid row; if the service returns null,
        /// _currentRoute becomes null while the form keeps its previous text and steps.
        /// </summary>
        private void LoadRouteDetails(int routeId)
        {
            try
            {
                // Obtener encabezado completo
                _currentRoute = routeService.GetRouteById(routeId);

                if (_currentRoute != null)
                {
                    DisplayRouteDetails();
                    LoadRouteSteps(routeId);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar detalles de la ruta: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// If the service returns null the collection is left empty and the summary labels are not
        /// refreshed.
        /// </summary>
        private void LoadRouteSteps(int routeId)
        {
            try
            {
                var steps = routeStepService.GetRouteSteps(routeId);
                _currentSteps.Clear();

                if (steps != null)
                {
                    foreach (var step in steps)
                    {
                        _currentSteps.Add(step);
                    }
                    dgPasos.ItemsSource = _currentSteps;
                    UpdateSummary();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar pasos: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DisplayRouteDetails()
        {
            if (_currentRoute != null)
            {
                txtCodigoRuta.Text = _currentRoute.RouteCode;
                txtDescripcionRuta.Text = _currentRoute.Description;
                cbActivo.IsChecked = _currentRoute.IsActive;
                UpdateSummary();
            }
        }

        /// <summary>
        /// Total time adds BaseTime plus TimePerUnit per step, once each, without multiplying by
        /// any quantity: two steps of 10 and 2.5 give 25.00 min.
        /// </summary>
        private void UpdateSummary()
        {
            if (_currentRoute != null)
            {
                lblTotalPasos.Text = _currentSteps.Count.ToString();

                decimal tiempoTotal = _currentSteps.Sum(s => s.BaseTime + s.TimePerUnit);
                lblTiempoTotal.Text = $"{tiempoTotal:N2} min";
            }
            else
            {
                // With no current route the labels show zeros regardless of the step collection.
                lblTotalPasos.Text = "0";
                lblTiempoTotal.Text = "0 min";
            }
        }

        // =====================================================
        // MÉTODOS DE EVENTOS
        // =====================================================

        private void DgRutas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The edit-mode guard keeps a click on another row from overwriting unsaved edits;
            // after loading, controls are reset so Modificar and Borrar become usable for the new
            // _currentRoute.
            if (dgRutas.SelectedItem is Ralvenor.Models.Route selectedRoute && !_isEditMode)
            {
                LoadRouteDetails(selectedRoute.RouteId);
                SetControlsEnabled(false);
            }
        }

        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return is the Enter key.
            if (e.Key == Key.Return)
            {
                PerformSearch();
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            PerformSearch();
        }

        /// <summary>
        /// Starts a new route in memory only; its RouteId stays at the default until Guardar
        /// assigns the id returned by InsertRoute.
        /// </summary>
        private void BtnCrear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _isEditMode = true;
                _isNewRecord = true;

                _currentRoute = new Ralvenor.Models.Route 
                { 
                    IsActive = true, 
                    CreatedBy = Environment.UserName,
                    CreatedDate = DateTime.Now
                };
                
                ClearForm();
                SetControlsEnabled(true);
                // ClearForm unchecks the box, so it is checked again to match IsActive = true on
                // the new object.
                cbActivo.IsChecked = true;

                // Steps of the previously shown route are discarded so the new route starts with
                // none.
                _currentSteps.Clear();
                dgPasos.ItemsSource = _currentSteps;

                txtCodigoRuta.Focus();
                MessageBox.Show("Complete los datos y presione Guardar", "Crear Ruta",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al crear nueva ruta: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Edits the loaded _currentRoute in place; nothing is reloaded until Guardar.
        /// </summary>
        private void BtnModificar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_currentRoute == null)
                {
                    MessageBox.Show("Seleccione una ruta para modificar", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                _isEditMode = true;
                _isNewRecord = false;
                SetControlsEnabled(true);
                MessageBox.Show("Modifique los datos y presione Guardar", "Modificar Ruta",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al modificar ruta: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnBorrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_currentRoute == null)
                {
                    MessageBox.Show("Seleccione una ruta para borrar", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Nothing is deleted unless the user answers Yes.
                var result = MessageBox.Show(
                    $"¿Está seguro que desea borrar la ruta '{_currentRoute.RouteCode}'?\n\n" +
                    "Esta acción eliminará también todos los pasos asociados.",
                    "Confirmar Eliminación",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    routeService.DeleteRoute(_currentRoute.RouteId);
                    MessageBox.Show("Ruta eliminada correctamente", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);

                    LoadRoutes();
                    ClearForm();
                    // Cleared after the form so later Modificar or Borrar clicks report that no
                    // route is selected.
                    _currentRoute = null;
                    _currentSteps.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al borrar ruta: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops here with edit mode still on, so the user can correct the field and press
                // Guardar again.
                if (!ValidateForm()) return;

                _currentRoute.RouteCode = txtCodigoRuta.Text.Trim();
                _currentRoute.Description = txtDescripcionRuta.Text.Trim();
                // An unchecked or indeterminate box both save as inactive.
                _currentRoute.IsActive = cbActivo.IsChecked ?? false;

                if (_isNewRecord)
                {
                    // Each in-memory step carried RouteId 0 until now, so every one is given the
                    // new id before it is inserted.
                    int newId = routeService.InsertRoute(_currentRoute);
                    _currentRoute.RouteId = newId;
                    
                    // Guardar pasos
                    foreach (var step in _currentSteps)
                    {
                        step.RouteId = newId;
                        routeStepService.InsertRouteStep(step);
                    }
                    MessageBox.Show("Ruta creada correctamente", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Only the update path stamps ModifiedBy; CreatedBy was set when Crear built
                    // the object.
                    _currentRoute.ModifiedBy = Environment.UserName;
                    routeService.UpdateRoute(_currentRoute);
                    // Writes queued deletions, then inserts or updates the remaining steps.
                    SaveRouteSteps();
                    MessageBox.Show("Ruta actualizada correctamente", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Flags are reset before reloading, so the reload is treated as a normal view and
                // the step grid becomes read-only again.
                _isEditMode = false;
                _isNewRecord = false;
                SetControlsEnabled(false);
                LoadRoutes();
                // Rereads header and steps from the database, replacing in-memory steps with
                // stored ones that now carry their RouteStepId values.
                LoadRouteDetails(_currentRoute.RouteId);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al guardar ruta: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only works in edit mode; the chosen catalog step is copied into a new RouteStep appended
        /// to the in-memory list.
        /// </summary>
        private void BtnAgregarPaso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isEditMode)
                {
                    MessageBox.Show("Debe estar en modo edición para agregar pasos", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Abrir diálogo de selección de pasos
                var dialog = new StepSelectorDialog(routeStepService);
                // Both a true dialog result and a selected step are required; Cancelar or closing
                // the window adds nothing.
                if (dialog.ShowDialog() == true && dialog.SelectedStep != null)
                {
                    // Next sequence is one past the highest, not the count: sequences 1, 2, 5 give
                    // 6, and an empty list gives 1.
                    var stepToAdd = dialog.SelectedStep;
                    
                    // Calcular siguiente número de secuencia
                    int nextSequence = _currentSteps.Count > 0 ? 
                        _currentSteps.Max(s => s.Sequence) + 1 : 1;

                    // Crear nuevo RouteStep basado en el Step seleccionado
                    var newRouteStep = new RouteStep
                    {
                        RouteId = _currentRoute?.RouteId ?? 0,
                        StepId = stepToAdd.Id,
                        Sequence = nextSequence,
                        Description = stepToAdd.Description,
                        ProcessType = GetProcessTypeName(stepToAdd.ProcessType),
                        BaseTime = stepToAdd.BaseTime,
                        BatchCapacity = stepToAdd.BatchCapacity,
                        TimePerUnit = stepToAdd.TimePerUnit,
                        WorkCenter = stepToAdd.WorkCenter,
                        Resource = stepToAdd.WorkCenter, // Usando WorkCenter como Resource
                        IsActive = true,
                        StepCode = stepToAdd.Code,
                        StepShortName = stepToAdd.ShortName
                    };

                    // RouteStepId stays 0 on the new item, which is what SaveRouteSteps uses to
                    // insert it rather than update it.
                    _currentSteps.Add(newRouteStep);
                    UpdateSummary();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al agregar paso: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the selected step from the list; steps already stored (nonzero RouteStepId) are
        /// queued so Guardar deletes them, while unsaved ones simply disappear.
        /// </summary>
        private void BtnQuitarPaso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isEditMode)
                {
                    MessageBox.Show("Debe estar en modo edición para quitar pasos", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (dgPasos.SelectedItem is RouteStep selectedStep)
                {
                    var result = MessageBox.Show($"¿Está seguro que desea quitar el paso '{selectedStep.Description}'?",
                        "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _currentSteps.Remove(selectedStep);
                        if (selectedStep.RouteStepId != 0) _removedSteps.Add(selectedStep);

                        // Reordenar secuencias
                        int sequence = 1;
                        // Remaining steps are renumbered from 1 in their old order: removing
                        // sequence 2 from 1, 2, 3 leaves 1, 2.
                        foreach (var step in _currentSteps.OrderBy(s => s.Sequence))
                        {
                            step.Sequence = sequence++;
                        }
                        UpdateSummary();
                    }
                }
                else
                {
                    MessageBox.Show("Seleccione un paso para quitar", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al quitar paso: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// CellEditEnding fires before the edited value reaches the bound item, so the summary is
        /// recalculated later on the dispatcher, after the commit.
        /// </summary>
        private void DgPasos_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { UpdateSummary(); }));
        }

        // =====================================================
        // MÉTODOS AUXILIARES
        // =====================================================

        private void PerformSearch()
        {
            // A blank or whitespace-only search reloads the full list instead of searching for an
            // empty string.
            try
            {
                string searchText = txtSearch.Text.Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    LoadRoutes();
                }
                else
                {
                    var routes = routeService.SearchRoutes(searchText);
                    dgRutas.ItemsSource = routes;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error en la búsqueda: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// enabled means edit mode: header fields, step buttons, step grid editing and Guardar
        /// follow it, and Crear is the opposite.
        /// </summary>
        private void SetControlsEnabled(bool enabled)
        {
            // Encabezado
            txtCodigoRuta.IsEnabled = enabled;
            txtDescripcionRuta.IsEnabled = enabled;
            cbActivo.IsEnabled = enabled;

            // Botones de pasos
            btnAgregarPaso.IsEnabled = enabled;
            btnQuitarPaso.IsEnabled = enabled;
            dgPasos.IsReadOnly = !enabled;

            // Botones de acción
            btnGuardar.IsEnabled = enabled;
            btnCrear.IsEnabled = !enabled;
            // Modificar and Borrar also need a loaded route, so they are evaluated against
            // _currentRoute at the moment of the call.
            btnModificar.IsEnabled = !enabled && _currentRoute != null;
            btnBorrar.IsEnabled = !enabled && _currentRoute != null;
        }

        /// <summary>
        /// Clears only the header fields and summary labels; callers clear the step collection
        /// themselves.
        /// </summary>
        private void ClearForm()
        {
            txtCodigoRuta.Clear();
            txtDescripcionRuta.Clear();
            cbActivo.IsChecked = false;
            
            lblTotalPasos.Text = "0";
            lblTiempoTotal.Text = "0 min";
        }

        /// <summary>
        /// Checks the code first, then the description, focusing the first empty one;
        /// whitespace-only counts as empty, and the values are trimmed later in Guardar.
        /// </summary>
        private bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtCodigoRuta.Text))
            {
                MessageBox.Show("El código de ruta es requerido", "Validación",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtCodigoRuta.Focus();
                return false;
            }


            if (string.IsNullOrWhiteSpace(txtDescripcionRuta.Text))
            {
                MessageBox.Show("La descripción es requerida", "Validación",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDescripcionRuta.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used only on the update path: queued deletions run first and the queue is emptied, then
        /// each remaining step is inserted when RouteStepId is 0 or updated otherwise, which also
        /// stores renumbered sequences.
        /// </summary>
        private void SaveRouteSteps()
        {
            foreach (var step in _removedSteps)
                routeStepService.DeleteRouteStep(step.RouteStepId);
            _removedSteps.Clear();

            foreach (var step in _currentSteps)
            {
                if (step.RouteStepId == 0)
                {
                    step.RouteId = _currentRoute.RouteId;
                    routeStepService.InsertRouteStep(step);
                }
                else
                {
                    routeStepService.UpdateRouteStep(step);
                }
            }
        }

        /// <summary>
        /// Codes 0, 1 and 2 map to their names; any other value falls back to the same name as 1.
        /// </summary>
        private string GetProcessTypeName(int tipoProceso)
        {
            switch (tipoProceso)
            {
                case 0: return "LOTE_FIJO";
                case 1: return "POR_UNIDAD";
                case 2: return "LOTE_VARIABLE";
                default: return "POR_UNIDAD";
            }
        }

    }

    // DIÁLOGO PARA SELECCIONAR PASOS
    public class StepSelectorDialog : Window
    {
        /// <summary>
        /// Built in code by BuildUI rather than from XAML, so it exists only after the constructor
        /// runs.
        /// </summary>
        private DataGrid _dgSteps;
        private RouteStepService _service;
        
        /// <summary>
        /// Set only by AcceptSelection; it stays null when the dialog is cancelled.
        /// </summary>
        public Step SelectedStep { get; private set; }

        /// <summary>
        /// Builds the layout before loading, since LoadSteps assigns the grid that BuildUI creates.
        /// </summary>
        public StepSelectorDialog(RouteStepService service)
        {
            _service = service;
            Title = "Seleccionar Paso";
            Width = 700;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
            BuildUI();
            LoadSteps();
        }

        private void BuildUI()
        {
            var grid = new Grid { Margin = new Thickness(15) };
            // The grid row takes all remaining height and the button row sizes to its contents.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // DataGrid
            _dgSteps = new DataGrid
            {
                AutoGenerateColumns = false,
                SelectionMode = DataGridSelectionMode.Single,
                IsReadOnly = true
            };

            _dgSteps.Columns.Add(new DataGridTextColumn
            {
                Header = "Código",
                Binding = new System.Windows.Data.Binding("Code"),
                Width = 100
            });

            // Headed "Descripción" but bound to ShortName.
            _dgSteps.Columns.Add(new DataGridTextColumn
            {
                Header = "Descripción",
                Binding = new System.Windows.Data.Binding("ShortName"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });

            _dgSteps.Columns.Add(new DataGridTextColumn
            {
                Header = "Tiempo Base",
                Binding = new System.Windows.Data.Binding("BaseTime"),
                Width = 100
            });

            // A double-click accepts the highlighted step; with nothing selected it shows the same
            // warning as the button.
            _dgSteps.MouseDoubleClick += (s, e) => AcceptSelection();

            Grid.SetRow(_dgSteps, 0);
            grid.Children.Add(_dgSteps);

            // Panel de botones
            var panelBotones = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };

            var btnSeleccionar = new Button
            {
                Content = "Seleccionar",
                Width = 100,
                Height = 30,
                Margin = new Thickness(0, 0, 10, 0)
            };
            btnSeleccionar.Click += (s, e) => AcceptSelection();

            var btnCancelar = new Button
            {
                Content = "Cancelar",
                Width = 100,
                Height = 30
            };
            // A false DialogResult makes ShowDialog return false, so the caller adds nothing.
            btnCancelar.Click += (s, e) => { DialogResult = false; Close(); };

            panelBotones.Children.Add(btnSeleccionar);
            panelBotones.Children.Add(btnCancelar);

            Grid.SetRow(panelBotones, 1);
            grid.Children.Add(panelBotones);

            Content = grid;
        }

        /// <summary>
        /// On a load failure the message is shown and the grid stays empty, so no step can be
        /// chosen.
        /// </summary>
        private void LoadSteps()
        {
            try
            {
                var steps = _service.GetAllSteps();
                _dgSteps.ItemsSource = steps;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar pasos: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Setting DialogResult to true ends the modal dialog with ShowDialog returning true;
        /// without a selection the dialog stays open after the warning.
        /// </summary>
        private void AcceptSelection()
        {
            if (_dgSteps.SelectedItem is Step selectedStep)
            {
                SelectedStep = selectedStep;
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Seleccione un paso", "Advertencia",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
