/*
 * Drives a WPF window that lists items, edits them, and also acts as a picker that hands a chosen
 * item back to whoever opened it. The constructor builds one DAO, repository and service chain per
 * table on a single connection string, loads the grid through GetItems, and sets up the buttons
 * for the mode string it was given. Selecting a grid row fills the detail fields, the stock total,
 * the bill of materials and the route panels. Enter or a double-click returns the row either
 * through DialogResult with SelectedCode and SelectedDescription, or through the owning Search
 * window. The _isCreatingNew flag, shared by most handlers, decides whether Save inserts or
 * updates, whether a reload selects a row, and whether a new material is written at once; the text
 * of btnDelete tells Cancel_Click whether to cancel an edit or delete.
 */
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Models; // ← Para Route
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralvenor.UI.Master
{
    /// <summary>
    /// Lógica de interacción para ItemsView.xaml
    /// </summary>
    public partial class ItemsView : Window, ISearchWindow
    {
        /// <summary>
        /// Read once in the constructor and passed to every DAO, so all services below reach the
        /// same database.
        /// </summary>
        private string connStr;
        /// <summary>
        /// Set only when a row is picked by Enter or double-click; an opener that used ShowDialog
        /// reads these two after it returns true, as AgregarMaterial_Click does.
        /// </summary>
        public string? SelectedCode { get; set; } = null;
        public string? SelectedDescription { get; set; } = null;
        /// <summary>
        /// Holds the type code of the item last shown by SelectionChanged, the same value that
        /// chose the cbTipo index.
        /// </summary>
        private string? _Tipo;
        /// <summary>
        /// Filter name given by the opener; GetItems switches on it, and each of its cases runs the
        /// same name lookup.
        /// </summary>
        private string? _filter;
        /// <summary>
        /// Mode string from the constructor: "Create" allows editing from the grid, "New" opens
        /// straight into a blank form, and any other value makes a read-only picker.
        /// </summary>
        private string _type;
        private bool isUpdating = false;
        /// <summary>
        /// True while the form holds an unsaved new item. Save_Click inserts when it is true and
        /// updates when it is false, GetItems skips selecting the first row while it is true, and
        /// AgregarMaterial_Click defers the database insert of a material.
        /// </summary>
        private bool _isCreatingNew = false;
        ItemsDao dao;
        ItemsRepository repo;
        ItemsService service;
        const decimal IMPUESTO = 1.16M;

        /// <summary>
        /// Owner passed by the opener. When it is a Search window, the chosen item is handed to its
        /// GetItem; when it is null, the result goes out through DialogResult.
        /// </summary>
        object _search;

        InventoryDao daoItemQ;
        InventoryRepository repoItemQ;
        InventoryService serviceItemQ;

        InstanceDao daoInstance;
        InstanceRepository repoInstance;
        InstanceService serviceInstance;

        RouteStepDao routeStepDao;
        RouteStepRepository routeStepRepo;
        RouteStepService routeStepService;

        RouteDao routeDao;
        RouteRepo routeRepository;
        RouteService routeService;

        // --- GESTIÓN DE LISTA DE MATERIALES ---
        ItemBOMDao bomDao;
        ItemBOMRepository bomRepo;
        ItemBomService bomService;
        
        // --- ASOCIACIÓN ITEM-RUTA ---
        ItemRouteService itemRouteService;
        /// <summary>
        /// The one collection bound to dgMateriales. LoadItemBOM refills it in place, additions and
        /// removals edit it, and SaveBOMItems writes it back. Rows with ItemBOMId 0 exist only here
        /// until saved.
        /// </summary>
        ObservableCollection<ItemBOM> _currentBOM;
        /// <summary>
        /// Filled by LoadAvailableRoutes with every route, in the same order as the cboRoutes
        /// entries.
        /// </summary>
        List<Ralvenor.Models.Route> _availableRoutes;
        /// <summary>
        /// Route assignment now shown for the selected item: the default one, or else the first.
        /// QuitarRuta_Click removes exactly this one, and null means nothing is shown.
        /// </summary>
        ItemRoute? _currentItemRoute;

        /// <summary>
        /// type picks the mode (see _type). SearchName seeds both the first lookup and the search
        /// box and must not be null. search is the owner that receives the result, and filter is
        /// kept for GetItems.
        /// </summary>
        public ItemsView(string type, string SearchName, object search, string filter)
        {
            InitializeComponent();
            _filter = filter;

            // Initialize Data and DB
            _availableRoutes = new List<Ralvenor.Models.Route>();

            DataBaseConnection dBConn = new DataBaseConnection();
            connStr = dBConn.GetSQLConnectionString();
            
            // Register Ctrl+Enter to save from anywhere
            this.PreviewKeyDown += Window_PreviewKeyDown;
            
            // Each table gets its own DAO, repository and service built on the same string; all of
            // them must exist before GetItems and the mode switch below use them.
            dao = new ItemsDao(connStr);
            repo = new ItemsRepository(dao);
            service = new ItemsService(repo);

            daoItemQ = new InventoryDao(connStr);
            repoItemQ = new InventoryRepository(daoItemQ);
            serviceItemQ = new InventoryService(repoItemQ);

            daoInstance = new InstanceDao(connStr);
            repoInstance = new InstanceRepository(daoInstance);
            serviceInstance = new InstanceService(repoInstance);

            routeStepDao = new RouteStepDao(connStr);
            routeStepRepo = new RouteStepRepository(routeStepDao);
            routeStepService = new RouteStepService(routeStepRepo);

            // Initialize BOM service
            bomDao = new ItemBOMDao(connStr);
            bomRepo = new ItemBOMRepository(bomDao);
            bomService = new ItemBomService(bomRepo);
            routeDao = new RouteDao(connStr);
            routeRepository = new RouteRepo(routeDao);
            routeService = new RouteService(routeRepository);

            // Initialize ItemRoute service
            var itemRouteDao = new ItemRouteDao(connStr);
            var itemRouteRepo = new ItemRouteRepository(itemRouteDao);
            itemRouteService = new ItemRouteService(itemRouteRepo);

            _currentBOM = new ObservableCollection<ItemBOM>();

            // Load Items (Async logic will handle initial selection)
            GetItems(SearchName);

            // GetItems above is not awaited: it fills the grid synchronously up to its delay and
            // finishes selection later, after the mode switch below has set _isCreatingNew. This
            // traversal moves keyboard focus one step forward if anything already has it.
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

            // 1. Obtenemos el elemento actual de forma segura
            // 2. Si es null (por ejemplo, la ventana no tiene foco aún), la expresión "?"
            //    evita el NullReferenceException.
            UIElement? elementWithFocus = Keyboard.FocusedElement as UIElement;

            // 3. Llamamos a MoveFocus solo si elementWithFocus no es null
            // Generalmente se usa el operador '?.' para llamar a métodos en objetos anulables
            elementWithFocus?.MoveFocus(request);
            // Window_PreviewKeyDown, Cancel_Click and MouseDoubleClick_Item compare against this
            // value later.
            _type = type;


            switch (type)
            {
                // Editing mode: fields start locked, and Save stays hidden until Create, Modify or
                // a double-click unlocks them.
                case "Create":
                    DisableControls();
                    btnSave.Visibility = Visibility.Hidden;
                    break;
                // Opens directly on a blank form. Create() sets _isCreatingNew itself; it stays
                // true when the delayed selection in GetItems runs, so no existing row overwrites
                // the blank fields.
                case "New":
                    Create();
                    // Hides the list panel and collapses the first two columns of its parent; the
                    // cast assumes PlLeft sits directly in a Grid with at least two columns.
                    PlLeft.Visibility = Visibility.Hidden;
                    _isCreatingNew = true;

                    // --- OCULTAR FILTRO ---
                    // 1. Obtenemos el Grid padre
                    var parentGrid = (Grid)PlLeft.Parent;

                    // 2. Definimos el tamaño de las columnas del filtro en 0
                    parentGrid.ColumnDefinitions[0].Width = new GridLength(0);
                    parentGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    break;
                // Picker mode, used for example by AgregarMaterial_Click with "Search": every edit
                // button is hidden and the window only returns a choice.
                default:
                    btnSave.Visibility = Visibility.Hidden;
                    btnCreate.Visibility = Visibility.Hidden;
                    btnModify.Visibility = Visibility.Hidden;
                    btnDelete.Visibility = Visibility.Hidden;
                    DisableControls();
                    break;
            }
            // An empty SearchName leaves the box as it is; the lookup above has already run with
            // the empty string.
            if (SearchName.Length > 0)
            {
                txtSearch.Text = SearchName;
            }

            // Stored after the first load; only event handlers read it, and they run after
            // construction.
            _search = search;

            // Load available routes for the dropdown
            LoadAvailableRoutes();
        }
        /// <summary>
        /// Handles Enter for the whole window before any control sees it. When it does not step
        /// aside, it hands back the selected row the same way a double-click does and marks the key
        /// handled.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The first condition below reduces to: search box focused, or mode contains "New", or
            // mode contains "Create". In those states Enter reaches the focused control untouched,
            // so Enter_Search can run the lookup.
            if (e.Key == Key.Return)
            {
                // Bloque 1: Si el buscador tiene el foco, o es "New" o "Create", salgo del método con 'return'.
                if (!(!txtSearch.IsFocused && !_type.Contains("New")) || _type.Contains("Create"))
                {
                    return;
                }

                // Bloque 2: Si CUALQUIERA de estas es verdadera, salgo del método con 'return'.
                if (_type.Contains("New") || _type.Contains("Create"))
                {
                    return;
                }

                // Bloque 3: Selección del item.
                if (dgItems.SelectedItem != null)
                {
                    // The cast relies on the rows being ItemDataGrid, which is what GetItems
                    // supplies.
                    ItemDataGrid selectedItem = (ItemDataGrid)dgItems.SelectedItem;

                    // Selecting an existing item - NOT creating new
                    _isCreatingNew = false;

                    // Re-reads the item by code so the opener gets the full record, not just the
                    // two grid columns.
                    Items item = service.GetItemsById(selectedItem.Code);
                    SelectedCode = item.Code;
                    SelectedDescription = item.Description;
                    // With no owner, the result travels through DialogResult, which WPF accepts
                    // only on a window opened with ShowDialog.
                    if (_search is null)
                    {
                        this.DialogResult = true;
                        Close();
                        return;
                    }
                    else
                    {
                        // An owner of any other type gets nothing, and the window simply closes.
                        Search? searchOwner = _search as Search;
                        if (searchOwner != null)
                        {
                            searchOwner.GetItem(item);
                        }
                        Close();
                    }
                }
                // Also reached when no row is selected, so Enter then does nothing else.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Runs the name lookup and fills the grid synchronously, since nothing is awaited before
        /// Task.Delay; callers do not await it, so they continue once the delay starts. After about
        /// 100 ms it selects and focuses the first row, then moves focus one step forward.
        /// </summary>
        public async Task GetItems(string SearchName)
        {
            List<Ralvenor.Infrastructure.Models.Items> items = new List<Ralvenor.Infrastructure.Models.Items>();
            // Every filter value, unknown ones included, runs the same GetItemsByName call.
            switch (_filter)
            {
                case "Todos":
                    items = service.GetItemsByName(SearchName);
                    break;
                case "Materiales":
                    items = service.GetItemsByName(SearchName);
                    break;
                default:
                    items = service.GetItemsByName(SearchName);
                    break;
            }

            // Transformar para tu DataGrid
            List<ItemDataGrid> itemsParaGrid = items
                .Select(a => new ItemDataGrid
                {
                    Code = a.Code,
                    Description = a.Description
                })
                .ToList();

            // Asignar al DataGrid
            dgItems.ItemsSource = itemsParaGrid;

            // Set the DataGrid's selection and focus
            await Task.Delay(100); // Mantenemos el delay breve para que la UI se renderice

            // Queued on the UI thread at Render priority. Setting SelectedIndex raises
            // SelectionChanged, which loads the detail panels for that row.
            await this.Dispatcher.InvokeAsync(() =>
            {
                // On an empty result nothing is selected, so the detail panel keeps whatever it
                // showed before; nor while a new item is being created, whose form stays blank.
                if (dgItems.Items.Count > 0 && !_isCreatingNew)
                {
                    dgItems.SelectedIndex = 0;
                    dgItems.Focus();
                    dgItems.ScrollIntoView(dgItems.SelectedItem);
                }
            }, System.Windows.Threading.DispatcherPriority.Render);

            // Mover el foco al siguiente control
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
            // Runs after the selection, so focus moves from wherever it sits, usually dgItems, to
            // the next control in tab order.
            UIElement? elementWithFocus = Keyboard.FocusedElement as UIElement;
            elementWithFocus?.MoveFocus(request);
        }
        /// <summary>
        /// Reloads the grid from the search box text; the returned task is not awaited.
        /// </summary>
        private void Click_Search(object sender, RoutedEventArgs e)
        {
            string SearchName = txtSearch.Text;
            GetItems(SearchName);
        }
        /// <summary>
        /// Enter inside the search box reloads the list. Window_PreviewKeyDown steps aside while
        /// the box has focus, so this handler does the work.
        /// </summary>
        private void Enter_Search(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) // Return tiene otro nombre a Enter
            {
                string SearchName = txtSearch.Text;
                GetItems(SearchName);
            }
        }
        /// <summary>
        /// Switches the shown item into edit mode; nothing happens without a selected row.
        /// </summary>
        private void Modify_Click(object sender, RoutedEventArgs e)
        {
            // Selecting an existing item - NOT creating new
            _isCreatingNew = false;

            if (dgItems.SelectedItem == null)
            {
            }
            else
            {
                // txtCode stays locked, so Save updates the record under the code already shown;
                // with _isCreatingNew false, Save_Click takes the update path.
                EnabledControls();
                // Relabelling btnDelete is how Cancel_Click later knows to cancel instead of
                // delete. Disabling btnModify also makes AgregarMaterial_Click keep new materials
                // unsaved until Save.
                btnDelete.Content = "Cancelar";
                btnCreate.IsEnabled = false;
                btnModify.IsEnabled = false;
                btnSave.Visibility = Visibility.Visible;
                btnAgregarMaterial.IsEnabled = true;
                btnEliminarMaterial.IsEnabled = true;
            }
        }
        /// <summary>
        /// Serves btnDelete in both roles, chosen by its current text: "Cancelar" leaves edit mode
        /// without saving, and any other text deletes the selected item after confirmation.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Clear the new item flag when cancelling
            _isCreatingNew = false;

            // If we were creating a new item (type == "New"), close the dialog
            if (_type == "New")
            {
                // In "New" mode cancelling closes the dialog; the statements after this still run
                // on the closed window.
                Close();
            }

            if (btnDelete.Content.ToString() == "Cancelar")
            {
                // Fields lock again but keep the edited text until another row is selected; the
                // database is untouched.
                DisableControls();
                btnDelete.Content = "Borrar";
                btnCreate.IsEnabled = true;
                btnModify.IsEnabled = true;
                btnSave.Visibility = Visibility.Hidden;
            }
            else
            {
                if (dgItems.SelectedItem is ItemDataGrid selectedItem)
                {
                    MessageBoxResult result = MessageBox.Show($"¿Estás seguro de que quieres Eliminar el {selectedItem.Description} ?",
                                                      "Confirmación",
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        // Delete the item, then its QuantitiesItems records in SQL Server
                        service.DeleteItemsById(selectedItem.Code);

                        // dgExistencia still holds the stock rows SelectionChanged loaded for this
                        // same item, so each warehouse row is deleted by item code and warehouse
                        // code.
                        foreach (var itemQ in dgExistencia.Items)
                        {
                            if (itemQ is QuantitiesItems quantitiesItem)
                            {
                                serviceItemQ.DeleteInventoryById(quantitiesItem.ItemCode, quantitiesItem.WarehouseCode);
                            }
                        }
                        // Reloads the full list; _isCreatingNew is false here, so the first row is
                        // selected.
                        GetItems("");
                    }
                }
            }
        }
        /// <summary>
        /// In "Create" mode a double-click opens the row for editing, like Modify_Click. In every
        /// other mode it returns the row exactly as Enter does in Window_PreviewKeyDown. Nothing
        /// happens without a selection.
        /// </summary>
        private void MouseDoubleClick_Item(object sender, MouseButtonEventArgs e)
        {
            if(dgItems.SelectedItem == null) { }
            else
            {
                if(_type != "Create")
                {
                    ItemDataGrid? selectedItem = dgItems.SelectedItem as ItemDataGrid;
                    if (selectedItem is not null)
                    {
                        // Si es doble click, no se está creando un item nuevo
                        _isCreatingNew = false;

                        Items item = service.GetItemsById(selectedItem.Code);
                        SelectedCode = item.Code;
                        SelectedDescription = item.Description;
                        if (_search is null)
                        {
                            this.DialogResult = true;
                            Close();
                        }
                        else
                        {
                            Search? searchOwner = _search as Search;
                            if (searchOwner != null)
                            {
                                searchOwner.GetItem(item);
                            }
                            Close();
                        }
                    }
                }
                else
                {
                    // Same steps as Modify_Click, except that _isCreatingNew is left as it was.
                    EnabledControls();
                    btnDelete.Content = "Cancelar";
                    btnCreate.IsEnabled = false;
                    btnModify.IsEnabled = false;
                    btnSave.Visibility = Visibility.Visible;
                    btnAgregarMaterial.IsEnabled = true;
                    btnEliminarMaterial.IsEnabled = true;
                }
            }
        }
        private void Create_Click(object sender, RoutedEventArgs e)
        {
            Create();
        }
        /// <summary>
        /// Prepares a blank form for a new item. The final state is: code box enabled and empty,
        /// detail, stock, materials and route panels cleared, Save visible, Create and Modify
        /// disabled, and btnDelete reading "Cancelar".
        /// </summary>
        private void Create()
        {
            // Mark as creating NEW item - a load (GetItems) then selects no row
            _isCreatingNew = true;

            EnableControls();
            ClearFields();
            btnSave.Visibility = Visibility.Visible;
            // Disable Create and Modify buttons to prevent creating/modifying another item
            btnCreate.IsEnabled = false;
            btnModify.IsEnabled = false;
            txtCode.Focus();
            EnabledControls();
            btnDelete.Content = "Cancelar";
            btnCreate.IsEnabled = false;
            btnModify.IsEnabled = false;
            btnSave.Visibility = Visibility.Visible;
            // txtCode is enabled only here and DisableControls locks it again, so a code can be
            // typed only for a new item.
            txtCode.Text = "";
            txtCode.IsEnabled = true;
            txtCode.Focus();
            // ClearControls also empties _currentBOM and resets the route panel, so the new item
            // starts with no materials or route.
            ClearControls();
            List<Instances> instances = serviceInstance.GetAllInstances();
            // Enable material management buttons for new items
            btnAgregarMaterial.IsEnabled = true;
            btnEliminarMaterial.IsEnabled = true;
        }
        /// <summary>
        /// Unlocks the editable fields and the stock grid, but not txtCode.
        /// </summary>
        private void EnableControls()
        {
            txtDescription1.IsEnabled = true;
            txtDescription2.IsEnabled = true;
            txtDescription3.IsEnabled = true;
            txtReferencia.IsEnabled = true;
            dgExistencia.IsEnabled = true;
        }
        /// <summary>
        /// Validates the code and first description, builds the item from the form, then inserts or
        /// updates according to _isCreatingNew. On success it saves the bill of materials and
        /// returns the form to read-only.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Validar campos requeridos
            if (string.IsNullOrWhiteSpace(txtCode.Text))
            {
                MessageBox.Show("Debe ingresar un código de producto.", "Validación",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtCode.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(txtDescription1.Text))
            {
                MessageBox.Show("Debe ingresar una descripción.", "Validación",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtDescription1.Focus();
                return;
            }

            // Crear el objeto Items con los datos
            var item = new Ralvenor.Infrastructure.Models.Items
            {
                Code = txtCode.Text,
                Description = txtDescription1.Text,
                Description2 = txtDescription2.Text,
                Description3 = txtDescription3.Text,
                Refere = txtReferencia.Text,
            };

            // Determinar si es creación o actualización
            if (_isCreatingNew)
            {
                // Verificar que el código no exista
                var existing = service.GetItemsById(item.Code);
                // A lookup that finds nothing yields an object whose Code is null, the same check
                // SelectionChanged uses. A match keeps the form open with the code selected for
                // retyping.
                if (existing != null && existing.Code != null)
                {
                    MessageBox.Show($"El código '{item.Code}' ya existe en el sistema.\n\nProducto existente: {existing.Description}\n\nPor favor, utilice otro código.",
                        "Código Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtCode.Focus();
                    txtCode.SelectAll();
                }
                // Insertar nuevo producto
                else if (service.AddItems(item))
                {
                    // Guardar Materials (Modo Update usado porque es un item recién creado)
                    SaveBOMItems(item.Code);
                    
                    // SaveBOMItems has just inserted every listed material under the new code,
                    // since for a new item all of them still have ItemBOMId 0.
                    MessageBox.Show("Producto creado exitosamente.", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    AfterSaveSuccess();

                    // An owning Search window receives the new item and this window closes.
                    // Otherwise the list reloads and, with _isCreatingNew now false, selects its
                    // first row.
                    if (_search is not null && _search is Search searchItem)
                    {
                        // Retornar el producto creado
                        searchItem.GetItem(item);
                        Close();
                    }
                    else
                    {
                        GetItems("");
                    }
                }
                else
                {
                    MessageBox.Show("Error al crear el producto.", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                // Actualizar producto existente
                // UpdateItems also writes the cost, which this form does not edit: keep the stored one.
                item.Cost = service.GetItemsById(item.Code).Cost;
                // Materials added during this edit were kept with ItemBOMId 0 and are inserted by
                // SaveBOMItems. Earlier ones are updated, which also writes any renumbered
                // sequences.
                if (service.UpdateItems(item))
                {
                    // Guardar Materials (Modo Update)
                    SaveBOMItems(item.Code);
                    
                    MessageBox.Show("Producto actualizado exitosamente.", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    AfterSaveSuccess();

                    GetItems("");
                }
                else
                {
                    MessageBox.Show("Error al actualizar el producto.", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns the window to browse state after a save and clears _isCreatingNew, which must
        /// happen before any reload that should select a row.
        /// </summary>
        private void AfterSaveSuccess()
        {
            DisableControls();
            txtCode.IsEnabled = false;
            btnDelete.Content = "Borrar";
            btnCreate.IsEnabled = true;
            btnModify.IsEnabled = true;
            btnSave.Visibility = Visibility.Hidden;
            _isCreatingNew = false;
            btnAgregarMaterial.IsEnabled = false;
            btnEliminarMaterial.IsEnabled = false;
        }
        /// <summary>
        /// Empties the text boxes only; ClearControls handles the grids and panels.
        /// </summary>
        private void ClearFields()
        {
            txtCode.Clear();
            txtDescription1.Clear();
            txtDescription2.Clear();
            txtDescription3.Clear();
            txtReferencia.Clear();
        }
        /// <summary>
        /// Fills the right side from the selected row: fields, type, materials and route from the
        /// item, then the stock grid and the available total. Also raised by the automatic
        /// first-row selection in GetItems.
        /// </summary>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgItems.SelectedItem == null)
            {
            }
            else
            {
                ItemDataGrid? selectedItem = dgItems.SelectedItem as ItemDataGrid;
                if (selectedItem is not null)
                {
                    string itemCode = selectedItem.Code;
                    string description = selectedItem.Description;
                    Ralvenor.Infrastructure.Models.Items item = service.GetItemsById(itemCode);
                    List<QuantitiesItems> quantitiesItems = serviceItemQ.GetInventoryByItemCode(itemCode);

                    // A code not found in the database yields an item with a null Code. Fields,
                    // materials and route then keep the previous selection's values, while stock
                    // is still replaced below.
                    if (item.Code != null)
                    {
                        txtCode.Text = item.Code;
                        txtDescription1.Text = item.Description;
                        txtDescription2.Text = item.Description2;
                        txtDescription3.Text = item.Description3;
                        txtReferencia.Text = item.Refere;
                        // Maps the type code to a fixed combo position: "MP" to 0, "PT" to 1, and
                        // anything else, null included, to 2. The combo items must stay in that
                        // order.
                        switch (item.Tipo)
                        {
                            case "MP":
                                cbTipo.SelectedIndex = 0;
                                break;
                            case "PT":
                                cbTipo.SelectedIndex = 1;
                                break;
                            default:
                                cbTipo.SelectedIndex = 2;
                                break;
                        }

                        _Tipo = item.Tipo;

                        // --- GESTIÓN DE LISTA DE MATERIALES ---
                        // Load BOM for selected item
                        LoadItemBOM(itemCode);

                        // --- ASOCIACIÓN ITEM-RUTA ---
                        // Cargar ruta actual del ítem
                        LoadItemRoute(itemCode);
                    }
                    dgExistencia.ItemsSource = quantitiesItems;
                    // Available stock is the sum over warehouses of quantity minus reserved. Rows
                    // of (10, 2) and (5, 0) give 13, shown as "13.00" in the current culture's
                    // format; no rows give 0.00.
                    decimal existencia = 0;
                    foreach (QuantitiesItems row in quantitiesItems)
                    {
                            existencia = existencia + row.Quantity - row.ReservedQuantity;
                    }
                    lbInventory.Text = existencia.ToString("N2");
                }
            }
        }
        /// <summary>
        /// Empties the detail fields, stock grid, materials and route panel without touching
        /// txtCode.
        /// </summary>
        private void ClearControls()
        {
            txtDescription1.Text = "";
            txtDescription2.Text = "";
            txtDescription3.Text = "";
            txtReferencia.Text = "";
            dgExistencia.ItemsSource = null;

            // Clear BOM data
            _currentBOM.Clear();
            dgMateriales.ItemsSource = null;

            // Clear Route data
            _currentItemRoute = null;
            txtRouteInfo.Text = "Ninguna ruta asignada";
            ClearRouteDetails();
        }
        /// <summary>
        /// Unlocks the same controls as EnableControls; txtCode and the material buttons are left
        /// to the callers.
        /// </summary>
        private void EnabledControls()
        {
            txtDescription1.IsEnabled = true;
            txtDescription2.IsEnabled = true;
            txtDescription3.IsEnabled = true;
            txtReferencia.IsEnabled = true;
            dgExistencia.IsEnabled = true;
        }
        /// <summary>
        /// Public, so other code can lock the form. Because it also locks txtCode, a code can be
        /// typed only after Create.
        /// </summary>
        public void DisableControls()
        {
            txtCode.IsEnabled = false;
            txtDescription1.IsEnabled = false;
            txtDescription2.IsEnabled = false;
            txtDescription3.IsEnabled = false;
            txtReferencia.IsEnabled = false;
            dgExistencia.IsEnabled = false;

            // Deshabilitar botones de gestión de materiales
            btnAgregarMaterial.IsEnabled = false;
            btnEliminarMaterial.IsEnabled = false;
        }

        #region Item Routes

        /// <summary>
        /// Refills the shared _currentBOM in place with the stored materials of itemCode. A failure
        /// is shown in a message box and may leave the collection partly filled.
        /// </summary>
        private void LoadItemBOM(string itemCode)
        {
            try
            {
                var bomList = bomService.GetItemBOM(itemCode);
                _currentBOM.Clear();
                foreach (var bom in bomList)
                {
                    _currentBOM.Add(bom);
                }
                dgMateriales.ItemsSource = _currentBOM;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar lista de materiales: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes every row of _currentBOM under parentItemCode: rows with ItemBOMId 0 are inserted
        /// and the others updated. The parent code is set on each row first, so materials added
        /// before the code was finished still attach to the code actually saved.
        /// </summary>
        private void SaveBOMItems(string parentItemCode)
        {
            try
            {
                foreach (var item in _currentBOM)
                {
                    item.ParentItemCode = parentItemCode;
                    if (item.ItemBOMId == 0)
                    {
                        int id = bomService.InsertItemBOM(item);
                    }
                    else
                    {
                        bomService.UpdateItemBOM(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops at the row that failed; rows before it stay written, and the
                // item itself is already saved by the caller.
                MessageBox.Show($"Error al guardar lista de materiales: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Picks a component through a nested picker window, rejects duplicates, asks for quantity,
        /// unit, scrap and notes, and appends the row with the next sequence number. The row is
        /// written at once only outside creation while btnModify is enabled; in edit mode btnModify
        /// is disabled, so the row waits for Save.
        /// </summary>
        private void AgregarMaterial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtCode.Text))
                {
                    MessageBox.Show("Primero debe crear o seleccionar un producto.", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Abrir ventana de búsqueda de productos
                ItemsView searchWindow = new ItemsView("Search", "", null ,"Todos");

                // The nested window has mode "Search", so it is a picker that returns through
                // DialogResult with SelectedCode and SelectedDescription set.
                if (searchWindow.ShowDialog() == true)
                {
                    string material = searchWindow.SelectedCode!;
                    string selectedDescription = searchWindow.SelectedDescription!;

                    // Verificar que no esté ya en la lista
                    if (_currentBOM.Any(b => b.ComponentItemCode == material))
                    {
                        // Components are compared by code, so each appears at most once in the
                        // list.
                        MessageBox.Show("Este material ya está en la lista.", "Advertencia",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // Pedir cantidad requerida
                    BOMQuantityDialog qtyDialog = new BOMQuantityDialog(material, selectedDescription);
                    if (qtyDialog.ShowDialog() == true)
                    {
                        // The next sequence is one past the highest present, not the count:
                        // sequences 1, 2 and 5 give 6, and an empty list gives 1.
                        int nextSequence = _currentBOM.Count > 0 ?
                            _currentBOM.Max(b => b.Sequence) + 1 : 1;

                        var componentItem = new Ralvenor.Infrastructure.Models.ItemBOM
                        {
                            ParentItemCode = txtCode.Text,
                            ComponentItemCode = material,
                            ComponentDescription = selectedDescription,
                            Quantity = qtyDialog.Quantity,
                            Unit = qtyDialog.Unit,
                            Sequence = nextSequence,
                            Scrap = qtyDialog.Scrap,
                            Notes = qtyDialog.Notes,
                            IsActive = true
                        };

                        _currentBOM.Add(componentItem);

                        // Si no se está creando y el botón Modificar está habilitado, guardar directamente a BD
                        if (!_isCreatingNew && btnModify.IsEnabled)
                        {
                            // Only in this branch does the row get its database id immediately, so
                            // a later SaveBOMItems updates it rather than inserting it again.
                            int id = bomService.InsertItemBOM(componentItem);
                            componentItem.ItemBOMId = id;
                            MessageBox.Show("Material agregado exitosamente.", "Éxito",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al agregar material: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the selected material from the list, deletes it from the database only if it has
        /// an id, and renumbers the remaining rows from 1.
        /// </summary>
        private void EliminarMaterial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgMateriales.SelectedItem is Ralvenor.Infrastructure.Models.ItemBOM selectedComponent)
                {
                    var result = MessageBox.Show(
                        $"¿Está seguro que desea eliminar el material '{selectedComponent.ComponentDescription}'?",
                        "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _currentBOM.Remove(selectedComponent);

                        // Si tiene ID, eliminar de BD
                        if (selectedComponent.ItemBOMId > 0)
                        {
                            bomService.DeleteItemBOM(selectedComponent.ItemBOMId);
                            MessageBox.Show("Material eliminado exitosamente.", "Éxito",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        // Re-secuenciar
                        int seq = 1;
                        // Renumbering follows the old order: sequences 1, 2 and 3 with 2 removed
                        // become 1 and 2. The new numbers reach the database only when
                        // SaveBOMItems next runs.
                        foreach (var item in _currentBOM.OrderBy(b => b.Sequence))
                        {
                            item.Sequence = seq++;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Seleccione un material para eliminar.", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al eliminar material: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Item-Route Association Methods

        /// <summary>
        /// Loads every route into cboRoutes as an anonymous object whose text reads "code -
        /// description". SelectedValuePath makes SelectedValue the int RouteId that
        /// RouteSelection_Changed and AsignarRuta_Click cast.
        /// </summary>
        private void LoadAvailableRoutes()
        {
            try
            {
                var routes = routeService.GetAllRoutes();
                _availableRoutes = routes;

                var routeDescriptions = routes.Select(r => new
                {
                    RouteId = r.RouteId,
                    RouteDescription = $"{r.RouteCode} - {r.Description}"
                }).ToList();

                cboRoutes.ItemsSource = routeDescriptions;
                cboRoutes.DisplayMemberPath = "RouteDescription";
                cboRoutes.SelectedValuePath = "RouteId";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar rutas: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the item's route assignment in the panel. An empty or null list clears the panel;
        /// on an exception the previous _currentItemRoute stays.
        /// </summary>
        private void LoadItemRoute(string itemCode)
        {
            try
            {
                var itemRoutes = itemRouteService.GetItemRoutes(itemCode);
                if (itemRoutes != null && itemRoutes.Count > 0)
                {
                    // With assignments A (not default) and B (default), B is shown; when none is
                    // default, the first in the returned order is shown.
                    _currentItemRoute = itemRoutes.FirstOrDefault(r => r.IsDefault) ?? itemRoutes.First();

                    if (_currentItemRoute != null)
                    {
                        txtRouteInfo.Text = $"{_currentItemRoute.RouteCode} - {_currentItemRoute.RouteDescription}";
                        LoadRouteDetails(_currentItemRoute.RouteId);
                    }
                }
                else
                {
                    _currentItemRoute = null;
                    txtRouteInfo.Text = "Ninguna ruta asignada";
                    ClearRouteDetails();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar ruta del ítem: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the step count, total time and step list of a route. If the route is not found,
        /// the labels keep their previous values.
        /// </summary>
        private void LoadRouteDetails(int routeId)
        {
            try
            {
                var route = routeService.GetRouteById(routeId);
                var steps = routeStepService.GetRouteSteps(routeId);

                if (route != null)
                {
                    lblRouteTotalSteps.Text = steps.Count.ToString();

                    // Calculate total time
                    decimal totalTime = 0;
                    foreach (var step in steps)
                    {
                        // Total time adds each step's base time and its time for one unit: steps
                        // of (10, 2.5) and (5, 0.5) minutes give 18.00 min.
                        totalTime += step.BaseTime + step.TimePerUnit;
                    }
                    lblRouteTotalTime.Text = $"{totalTime:N2} min";

                    // Load steps in ItemsControl
                    var stepDetails = steps.Select(s => new
                    {
                        s.Sequence,
                        s.Description,
                        ProcessType = GetProcessTypeDisplay(s.ProcessType),
                        BaseTime = $"{s.BaseTime:N2} min",
                        TimePerUnit = $"{s.TimePerUnit:N2} min",
                        BatchCapacity = s.BatchCapacity > 0 ? $"{s.BatchCapacity} uds" : "-",
                        WorkCenter = s.WorkCenter ?? "N/A",
                        Resource = s.Resource ?? "N/A"
                    }).ToList();

                    // A batch capacity of zero or less shows as "-", and a missing work center or
                    // resource as "N/A".
                    icRouteSteps.ItemsSource = stepDetails;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar detalles de la ruta: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Turns stored process type codes into labels; any other value, null included, is returned
        /// unchanged.
        /// </summary>
        private string GetProcessTypeDisplay(string processType)
        {
            switch (processType)
            {
                case "LOTE_FIJO": return "Lote Fijo";
                case "POR_UNIDAD": return "Por Unidad";
                case "LOTE_VARIABLE": return "Lote Variable";
                default: return processType;
            }
        }

        private void ClearRouteDetails()
        {
            lblRouteTotalSteps.Text = "0";
            lblRouteTotalTime.Text = "0 min";
            icRouteSteps.ItemsSource = null;
        }

        /// <summary>
        /// Previews the chosen route's details without assigning it. txtRouteInfo still names the
        /// assigned route, and the next item selection reloads the assigned one.
        /// </summary>
        private void RouteSelection_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (cboRoutes.SelectedValue != null)
            {
                int routeId = (int)cboRoutes.SelectedValue;
                LoadRouteDetails(routeId);
            }
        }

        /// <summary>
        /// Assigns the route chosen in cboRoutes to the item whose code is in txtCode. Yes makes it
        /// the default with priority 1, No adds it with priority 99, and Cancel stops; afterwards
        /// LoadItemRoute shows whichever assignment is now default or first.
        /// </summary>
        private void AsignarRuta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtCode.Text))
                {
                    MessageBox.Show("Primero debe crear o seleccionar un producto.", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (cboRoutes.SelectedValue == null)
                {
                    MessageBox.Show("Seleccione una ruta para asignar.", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                int selectedRouteId = (int)cboRoutes.SelectedValue;
                string currentItemCode = txtCode.Text;

                // Preguntar si debe ser la ruta predeterminada
                var result = MessageBox.Show(
                    "¿Desea marcar esta ruta como la ruta predeterminada para este producto?",
                    "Ruta Predeterminada",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Cancel) return;

                bool isDefault = result == MessageBoxResult.Yes;
                int priority = isDefault ? 1 : 99;

                // Asignar la ruta
                int itemRouteId = itemRouteService.AssignRouteToItem(
                    currentItemCode, selectedRouteId, isDefault, priority);

                MessageBox.Show("Ruta asignada exitosamente.", "Éxito",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                // Recargar ruta asignada
                LoadItemRoute(currentItemCode);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al asignar ruta: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes only the assignment held in _currentItemRoute, passing its id as a string. Any
        /// other routes of the item remain, and LoadItemRoute will show one of them on the next
        /// selection.
        /// </summary>
        private void QuitarRuta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_currentItemRoute == null)
                {
                    MessageBox.Show("No hay ruta asignada para quitar.", "Advertencia",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var result = MessageBox.Show(
                    $"¿Está seguro que desea quitar la ruta '{_currentItemRoute.RouteDescription}'?",
                    "Confirmar", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    itemRouteService.RemoveRouteFromItem(_currentItemRoute.ItemRouteId.ToString());

                    MessageBox.Show("Ruta removida exitosamente.", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);

                    // The panel is reset locally without reloading from the database.
                    _currentItemRoute = null;
                    txtRouteInfo.Text = "Ninguna ruta asignada";
                    ClearRouteDetails();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al quitar ruta: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion


        /// <summary>
        /// Explicit interface member, so code holding an ISearchWindow can open this window
        /// modally; it forwards to Window.ShowDialog.
        /// </summary>
        Nullable<bool> ISearchWindow.ShowDialog() => this.ShowDialog();

        #endregion
    }
}
