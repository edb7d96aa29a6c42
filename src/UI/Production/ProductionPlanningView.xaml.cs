/*
 * Drives a production-planning screen with four steps. On Loaded it resolves a connection string,
 * builds the planning, plan-saving and PDF services, and loads orders for the chosen date range
 * and the list of saved plans. Selecting orders in the grid refreshes the summary counters and
 * discards materials exploded earlier. Validar explodes the BOM and reports shortages, while Vista
 * previa and Generar Plan schedule a Gantt, sort the orders by the chosen priority and write a
 * PDF, and Generar Plan also saves the plan. Reimprimir rebuilds a PDF from a stored plan.
 * Defining DEBUG keeps the Debug.WriteLine call in LoadSavedPlans active in every build.
 */
#define DEBUG

using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Production
{
    public partial class ProductionPlanningView : UserControl
    {
        private Ralvenor.Infrastructure.Services.ProductionPlanningService _planningService;
        private Ralvenor.Infrastructure.Services.ProductionPlanService _planSaveService;
        private Ralvenor.Infrastructure.Services.PlanningPdfGenerator _pdfGenerator;
        /// <summary>
        /// Stays null until UserControl_Loaded sets it, and InitializeServices reads it, so the
        /// services cannot exist before Loaded.
        /// </summary>
        private string _connStr;

        /// <summary>
        /// Bound to dgOrdenes and reused across reloads, so the binding never has to be replaced.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<PlanningOrder> _orders;
        /// <summary>
        /// Cached BOM explosion for the current selection. A selection change, a reload or Limpiar
        /// replaces it with an empty list, and GeneratePlan reuses it only while it is non-empty.
        /// </summary>
        private List<PlanningMaterialLine> _materials;
        /// <summary>
        /// Gantt tasks from the most recent GeneratePlan run.
        /// </summary>
        private List<PlanningGanttTask> _tasks;

        public ProductionPlanningView()
        {
            InitializeComponent();

            _orders = new System.Collections.ObjectModel.ObservableCollection<PlanningOrder>();
            _materials = new List<PlanningMaterialLine>();
            _tasks = new List<PlanningGanttTask>();

            // The default range runs from today to 30 days ahead. It is set before the
            // SelectedDateChanged handlers are attached, so no reload fires here.
            dpFechaDesde.SelectedDate = DateTime.Today;
            dpFechaHasta.SelectedDate = DateTime.Today.AddDays(30);

            // Event handlers
            dpFechaDesde.SelectedDateChanged += DateRange_Changed;
            dpFechaHasta.SelectedDateChanged += DateRange_Changed;
            chkSeleccionarTodas.Checked += ChkSeleccionarTodas_Changed;
            chkSeleccionarTodas.Unchecked += ChkSeleccionarTodas_Changed;
            chkSoloConMateriales.Checked += Filters_Changed;
            chkSoloConMateriales.Unchecked += Filters_Changed;
            chkSoloCriticas.Checked += Filters_Changed;
            chkSoloCriticas.Unchecked += Filters_Changed;
            btnLimpiar.Click += BtnLimpiar_Click;
            btnValidar.Click += BtnValidar_Click;
            btnVistaPrevia.Click += BtnVistaPrevia_Click;
            btnGenerarPlan.Click += BtnGenerarPlan_Click;
            btnReimprimir.Click += BtnReimprimir_Click;

            Loaded += UserControl_Loaded;

        }

        /// <summary>
        /// A connection string from Application.Current.Properties is preferred, with
        /// DataBaseConnection as the fallback when it is missing or empty. LoadOrders and
        /// LoadSavedPlans catch their own errors, so this catch mainly reports connection or
        /// service-construction failures. Loaded can fire again when the control re-enters the
        /// visual tree, which rebuilds the services and reloads the orders.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _connStr = Application.Current.Properties["ConnectionString"]?.ToString() ?? "";

                if (string.IsNullOrEmpty(_connStr))
                {
                    var dbConn = new Ralvenor.Helpers.DataBaseConnection();
                    _connStr = dbConn.GetSQLConnectionString();
                }

                InitializeServices();
                LoadOrders();
                LoadSavedPlans();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error al inicializar:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each repository wraps a DAO over the same connection string. The planning service
        /// receives the four domain services plus the string itself, and the save service receives
        /// only the string.
        /// </summary>
        private void InitializeServices()
        {
            var docRepo = new DocumentRepository(new DocumentDao(_connStr));
            var bomRepo = new ItemBOMRepository(new ItemBOMDao(_connStr));
            var stepRepo = new StepRepository(new StepDao(_connStr));
            var invRepo = new InventoryRepository(new InventoryDao(_connStr));

            var docService = new DocumentService(docRepo);
            var bomService = new ItemBomService(bomRepo);
            var stepService = new StepService(stepRepo);
            var invService = new InventoryService(invRepo);

            _planningService = new Ralvenor.Infrastructure.Services.ProductionPlanningService(_connStr, docService, bomService, stepService, invService);
            _planSaveService = new Ralvenor.Infrastructure.Services.ProductionPlanService(_connStr);
            _pdfGenerator = new Ralvenor.Infrastructure.Services.PlanningPdfGenerator();
        }

        /// <summary>
        /// Plans are shown by DisplayText and identified by PlanId, which BtnReimprimir_Click reads
        /// as SelectedValue. The first plan is preselected so Reimprimir works without a manual
        /// choice. A failure is only written to debug output, leaving the combo as it was.
        /// </summary>
        private void LoadSavedPlans()
        {
            try
            {
                var plans = _planSaveService.GetAllPlans();
                cboPlanes.ItemsSource = plans;
                cboPlanes.DisplayMemberPath = "DisplayText";
                cboPlanes.SelectedValuePath = "PlanId";
                if (plans.Count > 0) cboPlanes.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error loading saved plans: {ex.Message}");
            }
        }

        private void LoadOrders()
        {
            // Clearing either date picker makes a reload a silent no-op.
            if (!dpFechaDesde.SelectedDate.HasValue || !dpFechaHasta.SelectedDate.HasValue)
                return;

            try
            {
                var orders = _planningService.LoadOrdersByDateRange(dpFechaDesde.SelectedDate.Value, dpFechaHasta.SelectedDate.Value);
                // The same collection instance is reused so the grid binding stays valid; only its
                // contents are replaced. Materials exploded for the old orders are dropped with them.
                _orders.Clear();
                _materials = new List<PlanningMaterialLine>();
                foreach (var o in orders)
                {
                    // Subscribing per order lets a checkbox change in the grid reset the cached
                    // materials and the counters.
                    o.PropertyChanged += Order_PropertyChanged;
                    _orders.Add(o);
                }
                dgOrdenes.ItemsSource = _orders;
                // The counters reflect whatever IsSelected values the newly loaded orders carry.
                UpdateSummary();
                UpdateStatus("Listo para planificar", "#10B981");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error al cargar órdenes:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void DateRange_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The guard keeps a date change from calling LoadOrders before Loaded has created
            // _planningService.
            if (IsLoaded && _planningService != null) LoadOrders();
        }

        private void ChkSeleccionarTodas_Changed(object sender, RoutedEventArgs e)
        {
            bool val = chkSeleccionarTodas.IsChecked == true;
            // Each assignment may also trigger Order_PropertyChanged. The final UpdateSummary
            // keeps the counters correct even when the grid is empty.
            foreach (var o in _orders) o.IsSelected = val;
            UpdateSummary();
        }

        private void Filters_Changed(object sender, RoutedEventArgs e) { UpdateSummary(); }

        /// <summary>
        /// A selection change clears the validated materials, as Limpiar does, so the next plan
        /// explodes the BOM again for the new selection.
        /// </summary>
        private void Order_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected") { _materials = new List<PlanningMaterialLine>(); UpdateSummary(); }
        }

        /// <summary>
        /// Only selected orders are counted. For example, three selected orders with quantities
        /// 100, 250 and 1000 for customers A, A and B give "3 seleccionadas", "3 órdenes", "1,350
        /// unidades" (the separator follows the current culture) and "2 clientes".
        /// </summary>
        private void UpdateSummary()
        {
            var selected = _orders.Where(o => o.IsSelected).ToList();
            txtContadorSeleccion.Text = $"{selected.Count} seleccionadas";
            txtResumenOrdenes.Text = $"{selected.Count} órdenes";
            txtResumenUnidades.Text = $"{selected.Sum(o => o.Quantity):N0} unidades";
            txtResumenClientes.Text = $"{selected.Select(o => o.CustomerCode).Distinct().Count()} clientes";
        }

        private void BtnLimpiar_Click(object sender, RoutedEventArgs e)
        {
            foreach (var o in _orders) o.IsSelected = false;
            // When the box was checked, clearing it raises Unchecked, which runs
            // ChkSeleccionarTodas_Changed over all orders again.
            chkSeleccionarTodas.IsChecked = false;
            chkSoloConMateriales.IsChecked = false;
            chkSoloCriticas.IsChecked = false;
            // Scheduling returns to backward mode and the priority returns to the first combo
            // item, matching the state GeneratePlan reads.
            rbBackward.IsChecked = true;
            cboPrioridad1.SelectedIndex = 0;
            _materials = new List<PlanningMaterialLine>();
            UpdateSummary();
            UpdateStatus("Selecciones limpiadas", "#6B7280");
        }

        private void BtnValidar_Click(object sender, RoutedEventArgs e)
        {
            var selected = _orders.Where(o => o.IsSelected).ToList();
            if (selected.Count == 0)
            {
                System.Windows.MessageBox.Show("Selecciona al menos una orden.", "Validar",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            try
            {
                UpdateStatus("Validando materiales...", "#F59E0B");
                // The result is kept in _materials so a following Vista previa or Generar Plan
                // reuses it instead of exploding again. If ExplodeBOM throws, the previous list
                // stays.
                _materials = _planningService.ExplodeBOM(selected);

                // Shortages and matUnique both count distinct codes, so a code short in several
                // orders counts once.
                int shortages = _materials.Where(m => m.HasShortage).Select(m => m.MaterialCode).Distinct().Count();
                int matUnique = _materials.Select(m => m.MaterialCode).Distinct().Count();

                if (shortages > 0)
                {
                    // Example: lines for M1 short in order 1, M1 short in order 2 and M2 covered
                    // give shortages 1 and matUnique 2, so the status reads "⚠ 1 materiales con
                    // faltante de 2".
                    UpdateStatus($"⚠ {shortages} materiales con faltante de {matUnique}", "#EF4444");
                    System.Windows.MessageBox.Show($"Se encontraron {shortages} materiales con faltante.",
                        "Validación", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
                else
                {
                    UpdateStatus($"✓ {matUnique} materiales validados", "#10B981");
                    System.Windows.MessageBox.Show("Todos los materiales están disponibles.",
                        "Validación Exitosa", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Error en validación", "#EF4444");
                System.Windows.MessageBox.Show($"Error:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnVistaPrevia_Click(object sender, RoutedEventArgs e)
        {
            GeneratePlan(true);
        }

        private void BtnGenerarPlan_Click(object sender, RoutedEventArgs e)
        {
            GeneratePlan(false);
        }

        /// <summary>
        /// Steps run in this order: reuse or explode materials, schedule the Gantt on the unsorted
        /// selection, derive the calendar window, sort by priority, then write the PDF. Saving
        /// happens only after the PDF exists, and only when isPreview is false.
        /// </summary>
        private void GeneratePlan(bool isPreview)
        {
            var selected = _orders.Where(o => o.IsSelected).ToList();
            if (selected.Count == 0)
            {
                System.Windows.MessageBox.Show("Selecciona al menos una orden.", "Generar Plan",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            try
            {
                UpdateStatus(isPreview ? "Vista previa..." : "Generando plan...", "#F59E0B");
                bool isBackward = rbBackward.IsChecked == true;
                string method = isBackward ? "Backward" : "Forward";

                // These fallbacks apply if a picker was cleared, and they mirror the constructor's
                // default range.
                DateTime dateFrom = dpFechaDesde.SelectedDate ?? DateTime.Today;
                DateTime dateTo = dpFechaHasta.SelectedDate ?? DateTime.Today.AddDays(30);

                // Materials from an earlier validation are reused while the selection stays the
                // same; a selection change, a reload or Limpiar clears them.
                if (_materials == null || _materials.Count == 0)
                    _materials = _planningService.ExplodeBOM(selected);

                // Backward or forward scheduling follows rbBackward. Anything other than a checked
                // backward button means forward.
                _tasks = _planningService.CalculateGantt(selected, isBackward);

                // Non-work days are fetched for the span the tasks actually cover, truncated to
                // whole days, so tasks falling outside the picked range still get their holidays.
                // Only with no tasks does the picker range apply.
                DateTime minDate = _tasks.Count > 0 ? _tasks.Min(t => t.StartDate).Date : dateFrom;
                DateTime maxDate = _tasks.Count > 0 ? _tasks.Max(t => t.EndDate).Date : dateTo;
                var nonWorkDays = _planningService.GetNonWorkDays(minDate, maxDate);

                // The priority is empty when nothing is selected or the item is not a
                // ComboBoxItem, and SortByPriority then falls back to delivery-date order.
                string priority = (cboPrioridad1.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "";
                // Sorting affects only the order passed to the PDF and the save; the Gantt tasks
                // were already computed.
                selected = SortByPriority(selected, priority);

                string pdfPath = _pdfGenerator.GenerateAndOpen(selected, _materials, _tasks, dateFrom, dateTo, method, nonWorkDays);

                if (!isPreview)
                {
                    // Guardar plan en base de datos
                    try
                    {
                        // The stored plan also records the planning service's current safety
                        // margin and shift count, alongside the sorted orders, tasks, range,
                        // method and PDF path.
                        int planId = _planSaveService.SavePlan(selected, _tasks, dateFrom, dateTo,
                            method, pdfPath, _planningService.SafetyMarginPercent, _planningService.ShiftCount);

                        UpdateStatus($"✓ Plan guardado #{planId} — {pdfPath}", "#10B981");

                        System.Windows.MessageBox.Show(
                            $"Plan generado y guardado exitosamente.\nPuedes reimprimirlo desde 'Planes Guardados'.",
                            "Plan Guardado", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

                        LoadSavedPlans(); // Refresh dropdown
                    }
                    catch (Exception saveEx)
                    {
                        // A save failure is handled here rather than by the outer catch, so the
                        // status keeps the ✓ because the PDF was already produced.
                        UpdateStatus($"✓ PDF generado, error al guardar: {saveEx.Message}", "#F59E0B");
                        System.Windows.MessageBox.Show(
                            $"PDF generado en:\n{pdfPath}\n\nError al guardar en BD:\n{saveEx.Message}",
                            "Advertencia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
                else
                {
                    UpdateStatus($"✓ Vista previa — {pdfPath}", "#10B981");
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Error al generar plan", "#EF4444");
                System.Windows.MessageBox.Show($"Error:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BtnReimprimir_Click(object sender, RoutedEventArgs e)
        {
            if (cboPlanes.SelectedValue == null)
            {
                System.Windows.MessageBox.Show("Selecciona un plan guardado.", "Reimprimir",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            try
            {
                // SelectedValue holds the PlanId set through SelectedValuePath in LoadSavedPlans.
                int planId = Convert.ToInt32(cboPlanes.SelectedValue);
                UpdateStatus("Cargando plan...", "#F59E0B");

                var saved = _planSaveService.GetPlan(planId);
                if (saved == null)
                {
                    System.Windows.MessageBox.Show("No se encontró el plan.", "Error",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                // Orders and tasks are rebuilt from the stored plan rather than from the current
                // grid selection.
                var (orders, tasks) = _planSaveService.ConvertForReprint(saved);
                var materials = new List<PlanningMaterialLine>(); // No necesitamos materiales para reimprimir
                // Non-work days come from the current calendar for the saved range, not from the
                // task span as GeneratePlan does.
                var nonWorkDays = _planningService.GetNonWorkDays(saved.DateFrom, saved.DateTo);

                // The reprint marker and plan code are appended to the method label, which is the
                // slot the PDF generator receives the method text in.
                string pdfPath = _pdfGenerator.GenerateAndOpen(orders, materials, tasks,
                    saved.DateFrom, saved.DateTo,
                    saved.Method + " (Reimpresión " + saved.PlanCode + ")", nonWorkDays);

                UpdateStatus($"✓ Reimpresión — {saved.PlanCode}", "#10B981");
            }
            catch (Exception ex)
            {
                UpdateStatus("Error al reimprimir", "#EF4444");
                System.Windows.MessageBox.Show($"Error:\n{ex.Message}", "Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The texts matched are the exact combo item captions. Ties, and every unmatched text
        /// including empty, fall back to ascending delivery date. "Complejidad del producto" ranks
        /// by each order's Tasks count, with null counted as 0. A new list is always returned.
        /// </summary>
        private List<PlanningOrder> SortByPriority(List<PlanningOrder> orders, string priority)
        {
            switch (priority)
            {
                case "Importancia del cliente": return orders.OrderBy(o => o.CustomerName).ThenBy(o => o.DeliveryDate).ToList();
                case "Cantidad a producir": return orders.OrderByDescending(o => o.Quantity).ThenBy(o => o.DeliveryDate).ToList();
                case "Complejidad del producto": return orders.OrderByDescending(o => o.Tasks?.Count ?? 0).ThenBy(o => o.DeliveryDate).ToList();
                default: return orders.OrderBy(o => o.DeliveryDate).ToList();
            }
        }

        private void UpdateStatus(string text, string colorHex)
        {
            // The text is always updated. The color is applied only if ColorConverter can parse
            // the string, and otherwise the previous background stays because the exception is
            // swallowed.
            txtEstadoPlanificacion.Text = text;
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(colorHex);
                indicadorEstado.Background = new SolidColorBrush(color);
            }
            catch { }
        }
    }
}
