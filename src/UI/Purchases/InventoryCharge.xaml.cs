/*
 * Runs one screen for several inventory document kinds, with the constructor argument choosing the
 * type code, the correlative field, the title and which grid columns show. Lines enter through
 * quick search, the item picker or a picked document and land in ItemsList, and each add, remove
 * or cell move reruns DataGrid_AnyChange to refresh the shared totals. Enter and Tab in a cell
 * commit it and move down the quantity column, while _isNavigating keeps the edit-ending handler
 * from moving a second time. Escape turns the lines into a Document through GetDocument and sends
 * it to TotalOrder, to the closing flow for an order loaded with F8, or to a direct discharge
 * against the chosen warehouse that is saved, printed and cleared. Defining DEBUG here keeps every
 * Debug.WriteLine call in this file compiled in, whatever the build configuration.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Ralvenor.Helpers;
using System.Globalization;
using FastReport;
using FastReport.Engine;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.UI.Reports;
using Ralvenor.UI.Master;
using Ralvenor.UI.Master.Clients;
using static Ralvenor.Helpers.Constants;

namespace Ralvenor.UI.Purchases
{
    public partial class InventoryCharge : UserControl, IitemsSearch, Search
    {
        // /////////////////////////////////////////
        // Servicios y DAOs
        // ///////////////////////////////////////
        private WarehouseDao warehouseDao;
        /// <summary>
        /// Each service below wraps a repository that wraps a DAO, all built on the one connection
        /// string read in the constructor; the warehouse chain serves the discharge warehouse
        /// lookup.
        /// </summary>
        private WarehouseRepository warehouseRepo;
        private WarehouseService warehouseService;
        private readonly ItemsDao itemsDao;
        private readonly ItemsRepository ItemsRepo;
        /// <summary>
        /// Used to look up items by code, to read stock on hand for the Exists column, and passed
        /// to PriceUpdateWindow when a price cell is confirmed.
        /// </summary>
        private readonly ItemsService itemsService;
        private readonly ProviderDao providerDao;
        private readonly ProviderRepository providerRepo;
        private readonly ProviderService providerService;
        /// <summary>
        /// Kept so printDoc can ask it for the connection string again when a report is generated.
        /// </summary>
        private DataBaseConnection dbCnn;
        private string ConnStr;
        private Ralvenor.Infrastructure.Persistence.Implementation.InventoryDao dao;
        private Ralvenor.Infrastructure.Repository.Implementation.InventoryRepository repo;
        private Ralvenor.Infrastructure.Services.InventoryService service;
        private Document _Document;
        private DocumentDao DocDao;
        private DocumentRepository DocRepo;
        /// <summary>
        /// Saves discharges through InsertDischarge; the other document kinds leave this screen
        /// through the TotalOrder dialog instead.
        /// </summary>
        private DocumentService DocService;
        /// <summary>
        /// Text read from conf.txt at construction, stamped as the user of every Document built by
        /// GetDocument.
        /// </summary>
        private string user;
        /// <summary>
        /// Type code written into each document and its lines; it starts as the constructor
        /// argument but is remapped (ORD becomes S, DES becomes P), and ConfigureColumnsByType and
        /// the Enter navigation read the remapped value.
        /// </summary>
        private string _type;
        /// <summary>
        /// Unchanged constructor argument; the DES checks read this one because _type no longer
        /// holds DES once discharge mode sets it to P.
        /// </summary>
        private string _originalType;
        private string connStr;
        /// <summary>
        /// Correlative field used by Clear to reload the document number; it stays null for DEVC,
        /// CIE and unknown types, so Clear leaves their number as it is.
        /// </summary>
        private string fieldname;

        // /////////////////////////////////////////
        // CONSTANTES PARA CONFIGURACIÓN
        // /////////////////////////////////////////
        private const string KeyFormatProductionOrder = "FormatProductionOrder";
        /// <summary>
        /// Keys looked up in the Station.txt dictionary, which ignores letter case.
        /// </summary>
        private const string KeyFormatDischarge = "FormatDischarge";
        private const string KeyProductionOrderPrintMode = "ProductionOrderPrintMode";
        private const string KeyDischargePrintMode = "DischargePrintMode";
        private const string KeyDefaultPrinter = "DefaultPrinter";
        private const string KeyProductionOrderPrinter = "ProductionOrderPrinter";
        private const string KeyDischargePrinter = "DischargePrinter";

        /// <summary>
        /// Report format names; printDoc picks one by document type and builds the report path
        /// reports/&lt;format&gt;.frx from it.
        /// </summary>
        private string _formatPo;
        private string _formatDischarge;
        /// <summary>
        /// Screen flags become true only when the station value equals Screen in any letter case;
        /// any other or missing value leaves them false.
        /// </summary>
        private bool _poScreen;
        private bool _poPrint;
        private bool _DischargeScreen;
        private bool _DischargePrint;
        /// <summary>
        /// A missing printer key leaves the field null, which printDoc replaces with the default
        /// printer; an empty value stays empty and is used as it is.
        /// </summary>
        private string _defaultPrinter;
        private string _poPrinter;
        private string _dischargePrinter;

        // /////////////////////////////////////////
        // Colección principal
        // /////////////////////////////////////////
        public ObservableCollection<DtoDocItems> ItemsList { get; set; }

        /// <summary>
        /// Runs the correlative query in getCorrelative.
        /// </summary>
        private readonly DatabaseOperations _dbOps = new DatabaseOperations();
        /// <summary>
        /// Renders the .frx report to a PDF in printDoc.
        /// </summary>
        private readonly FastReportHelper rHelper = new FastReportHelper();
        /// <summary>
        /// Running totals rebuilt by DataGrid_AnyChange and read by GetDocument; Clear also zeroes
        /// them.
        /// </summary>
        private decimal Taxable = 0;
        private decimal Exempt = 0;
        private decimal Total = 0;
        private decimal Tax = 0;
        private decimal Factor = 0;
        private FileReader _fileReader = new FileReader();

        // /////////////////////////////////////////
        // Control de navegación con Enter
        // /////////////////////////////////////////
        private bool _isEditingQuantity = false;
        private bool _isEditingCost = false;
        private int _currentEditingRowIndex = -1;
        /// <summary>
        /// True only while one handler is committing or navigating, so DataGrid_CellEditEnding,
        /// which that commit raises, leaves the move to the handler that set it.
        /// </summary>
        private bool _isNavigating = false;

        // /////////////////////////////////////////
        // Flujo Cierre de Orden
        // /////////////////////////////////////////
        private Document _loadedOrder = null;
        /// <summary>
        /// Set only for CIE; closing mode hides item entry and sends F8 and Escape to loading and
        /// closing an order, and _loadedOrder holds that order, without which ProcessOrderClose
        /// will not continue.
        /// </summary>
        private bool _isCierreMode = false;
        /// <summary>
        /// Set from a confirmed lookup or from setWarehouse; Insert_Click blocks a discharge while
        /// it is null or empty, and Clear does not reset it.
        /// </summary>
        private string _selectedWarehouseCode = null; // Depósito seleccionado para descargo

        /// <summary>
        /// Column whose cell most recently entered edit mode, recorded by
        /// DataGrid_PreparingCellForEdit; Enter navigation reads it to tell a quantity edit from a
        /// price edit.
        /// </summary>
        private DataGridColumn _lastEditedColumn = null;

        /// <summary>
        /// Order matters here: InitializeComponent must run before any grid or text box is touched,
        /// the services must exist before the type switch because getCorrelative queries the
        /// database, and the change handlers are attached last.
        /// </summary>
        public InventoryCharge(string type)
        {
            InitializeComponent();
            _type = type;
            _originalType = type;
            // The text of conf.txt becomes the user written on every document that GetDocument
            // builds.
            user = _fileReader.ReadTextFromFile("conf.txt");

            // Parámetros de impresión de la estación: mismo archivo y claves que TotalOrder.ReadConfig.
            var st = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Each line is split at its first '=', so 'DefaultPrinter = Main=2' gives key
            // DefaultPrinter and value 'Main=2'; lines without '=' are skipped, a repeated key
            // keeps its last value, and a missing file leaves every setting null.
            if (System.IO.File.Exists("Station.txt"))
                foreach (var l in System.IO.File.ReadAllLines("Station.txt").Where(l => l.Contains('=')))
                    st[l.Substring(0, l.IndexOf('=')).Trim()] = l.Substring(l.IndexOf('=') + 1).Trim();
            _formatPo = st.GetValueOrDefault(KeyFormatProductionOrder);
            _formatDischarge = st.GetValueOrDefault(KeyFormatDischarge);
            _poScreen = "Screen".Equals(st.GetValueOrDefault(KeyProductionOrderPrintMode), StringComparison.OrdinalIgnoreCase);
            _DischargeScreen = "Screen".Equals(st.GetValueOrDefault(KeyDischargePrintMode), StringComparison.OrdinalIgnoreCase);
            _defaultPrinter = st.GetValueOrDefault(KeyDefaultPrinter);
            _poPrinter = st.GetValueOrDefault(KeyProductionOrderPrinter);
            _dischargePrinter = st.GetValueOrDefault(KeyDischargePrinter);

            dbCnn = new DataBaseConnection();
            // One connection string serves every DAO created below.
            ConnStr = dbCnn.GetSQLConnectionString();

            warehouseDao = new WarehouseDao(ConnStr);
            warehouseRepo = new WarehouseRepository(warehouseDao);
            warehouseService = new WarehouseService(warehouseRepo);
            DocDao = new DocumentDao(ConnStr);
            DocRepo = new DocumentRepository(DocDao);
            DocService = new DocumentService(DocRepo);
            providerDao = new ProviderDao(ConnStr);
            providerRepo = new ProviderRepository(providerDao);
            providerService = new ProviderService(providerRepo);
            itemsDao = new ItemsDao(ConnStr);
            ItemsRepo = new ItemsRepository(itemsDao);
            itemsService = new ItemsService(ItemsRepo);
            dao = new Infrastructure.Persistence.Implementation.InventoryDao(ConnStr);
            repo = new Infrastructure.Repository.Implementation.InventoryRepository(dao);
            service = new Infrastructure.Services.InventoryService(repo);

            // The collection exists before DataContext is set, so the grid's binding finds it when
            // it first resolves; the property raises no change notification, so a new instance
            // assigned later would not reach the grid.
            ItemsList = new ObservableCollection<DtoDocItems>();
            this.DataContext = this;

            dgProductos.PreviewKeyDown += DataGrid_PreviewKeyDown;
            dgProductos.PreparingCellForEdit += DataGrid_PreparingCellForEdit;

            // Each case sets the title, hides the cost and total columns for most types, loads the
            // next number from its correlative field and may remap _type; for DES a stored value
            // of 42 shows as '00000042', the type becomes P and the warehouse panel appears. DEVC
            // keeps its columns and number as they are.
            switch (type)
            {
                case "ORD":
                    TxtTypeName.Text = "Orden de Produccion Nro";
                    VisibilityCellCostAndTotal();
                    // getCorrelative is called before fieldname is set. Clear later reuses
                    // fieldname to reload the number.
                    getCorrelative("PrxOrd");
                    fieldname = "PrxOrd";
                    // Production orders are stored with type S, which printDoc reads to choose the
                    // production order format and printer.
                    _type = "S";
                    break;
                case "DEVC":
                    TxtTypeName.Text = "Devolucion Nro";
                    break;
                case "AJU":
                    TxtTypeName.Text = "Ajuste Nro";
                    VisibilityCellCostAndTotal();
                    getCorrelative("AJU");
                    fieldname = "AJU";
                    break;
                case "DES":
                    TxtTypeName.Text = "Descargo Nro";
                    VisibilityCellCostAndTotal();
                    getCorrelative("PrxDesc");
                    fieldname = "PrxDesc";
                    // Discharges go out as type P, so printDoc picks the discharge format and
                    // printer for them.
                    _type = "P";
                    pnlWarehouse.Visibility = Visibility.Visible; // Mostrar campo depósito
                    break;
                case "CAR":
                    TxtTypeName.Text = "Cargo Nro";
                    VisibilityCellCostAndTotal();
                    getCorrelative("CAR");
                    fieldname = "CAR";
                    break;
                case "CIE":
                    TxtTypeName.Text = "Cierre de Orden Nro";
                    VisibilityCellCostAndTotal();
                    // Closing mode loads no correlative here; ConfigureCierreMode shows dashes in
                    // place of a number.
                    _type = "CIE";
                    _isCierreMode = true;
                    ConfigureCierreMode();
                    break;
                default:
                    VisibilityCellCostAndTotal();
                    break;
            }

            // Runs after the switch so it sees the remapped _type; the Cost column stays visible
            // only for COM and DEVC.
            ConfigureColumnsByType();

            // Attached after setup so totals are recalculated on every line added or removed,
            // every selection move, every current-cell move and every edit end.
            ItemsList.CollectionChanged += DataGrid_AnyChange;
            dgProductos.SelectionChanged += DataGrid_AnyChange;
            dgProductos.CellEditEnding += DataGrid_CellEditEnding;
            dgProductos.CurrentCellChanged += DataGrid_AnyChange;
        }

        /// <summary>
        /// Hides quick search and the item picker button and shows the original and closed quantity
        /// columns, so lines can come only from a loaded order.
        /// </summary>
        private void ConfigureCierreMode()
        {
            txtBusquedaRapida.Visibility = Visibility.Collapsed;
            btnProductos.Visibility = Visibility.Collapsed;
            pnlCierreBanner.Visibility = Visibility.Visible;
            colOriginalQty.Visibility = Visibility.Visible;
            colClosedQty.Visibility = Visibility.Visible;
            pnlOrdenOrigen.Visibility = Visibility.Visible;
            txtHelpInfo.Text = "Use F8 para cargar una orden. Modifique cantidades y presione ESC para cerrar.";
            txtNumeroCargo.Text = "--------";
        }

        // ==================== DEPÓSITO ====================

        private void WarehouseKeyDown_Main(object sender, KeyEventArgs e)
        {
            // Enter in the warehouse box runs the same lookup as the search button.
            if (e.Key == Key.Return)
            {
                Click_SearchWarehouse_Main(sender, e);
            }
        }

        private void Click_SearchWarehouse_Main(object sender, RoutedEventArgs e)
        {
            // The typed text is looked up as an exact code; a result whose WarehouseCode is null
            // means no match.
            Warehouses datos = warehouseService.GetWarehouseById(txtWarehouse.Text);

            if (datos.WarehouseCode != null)
            {
                txtWarehouse.Text = datos.WarehouseCode;
                txtWarehouseName.Text = datos.Description ?? "";
                _selectedWarehouseCode = datos.WarehouseCode;
            }
            else
            {
                // Without a match, the warehouse search window opens with the typed text and this
                // control passed in.
                MasterSearch ms = new MasterSearch("Warehouses", txtWarehouse.Text, this);
                ms.ShowDialog();
            }
        }

        // Métodos para interfaces
        public void setWarehouse(string code, string name)
        {
            // Only the discharge screen uses a warehouse, so a code arriving for any other type is
            // ignored; the check reads _originalType because _type was remapped to P.
            if (_originalType == "DES")
            {
                txtWarehouse.Text = code;
                txtWarehouseName.Text = name;
                _selectedWarehouseCode = code;
            }
        }

        // ============================================================
        // MÉTODOS CRÍTICOS CON LOGS DETALLADOS
        // ============================================================

        private void NavigateToNextCell()
        {
            System.Diagnostics.Debug.WriteLine($"=== NavigateToNextCell INICIO ===");

            // Runs from the callback that TextBox_PreviewKeyDown queues after its commit; with
            // nothing selected there is no row to move from.
            if (dgProductos.SelectedItem == null)
            {
                System.Diagnostics.Debug.WriteLine("ERROR: No hay item seleccionado");
                return;
            }

            var currentItem = dgProductos.SelectedItem as DtoDocItems;
            // Captured once, because the focus calls below start new edits that overwrite
            // _lastEditedColumn.
            var lastColumn = _lastEditedColumn;

            System.Diagnostics.Debug.WriteLine($"Item actual antes de navegar: {currentItem?.Code}");
            System.Diagnostics.Debug.WriteLine($"Índice actual: {ItemsList.IndexOf(currentItem)}");
            System.Diagnostics.Debug.WriteLine($"Columna guardada: {lastColumn?.Header}");

            // With no edit recorded yet, focus returns to the current row's quantity instead of
            // moving down.
            if (lastColumn == null)
            {
                System.Diagnostics.Debug.WriteLine("No hay columna guardada, enfocando Cantidad");
                FocusQuantityColumn(currentItem);
            }
            else
            {
                // Template or unbound columns give a null path and fall through to the
                // unrecognized branch, which leaves focus where it is.
                string propertyPath = GetColumnPropertyPath(lastColumn);
                System.Diagnostics.Debug.WriteLine($"PropertyPath detectado: '{propertyPath}'");
                System.Diagnostics.Debug.WriteLine($"Tipo de documento: '{_type}'");

                // Quantity and Price both go on to the next row's quantity; a Cost commit is moved
                // on by DataGrid_CellEditEnding instead.
                if (propertyPath == "Quantity")
                {
                    System.Diagnostics.Debug.WriteLine(">>> Detectado en columna CANTIDAD");
                    System.Diagnostics.Debug.WriteLine($">>> NO es COM/DEVC (es '{_type}'), yendo a siguiente fila");
                    MoveToNextItemQuantity();
                }
                else if (propertyPath == "Price")
                {
                    System.Diagnostics.Debug.WriteLine(">>> Detectado en columna COSTO, yendo a siguiente fila");
                    MoveToNextItemQuantity();
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine($">>> Columna NO reconocida: '{propertyPath}'");
                }

                System.Diagnostics.Debug.WriteLine($"=== NavigateToNextCell FIN ===\n");
            }
        }

        /// <summary>
        /// Mueve a la siguiente FILA y enfoca su columna de Cantidad
        /// </summary>
        private void MoveToNextItemQuantity()
        {
            var currentItem = dgProductos.SelectedItem as DtoDocItems;

            if (currentItem == null)
            {
                System.Diagnostics.Debug.WriteLine("ERROR: No hay item actual seleccionado en MoveToNextItemQuantity");
                return;
            }

            // Position of the selected line in ItemsList, which decides whether there is a next
            // row to move to.
            int currentIndex = ItemsList.IndexOf(currentItem);

            System.Diagnostics.Debug.WriteLine($">>> MoveToNextItemQuantity");
            System.Diagnostics.Debug.WriteLine($"    Item actual: {currentItem.Code}");
            System.Diagnostics.Debug.WriteLine($"    Índice actual: {currentIndex}");
            System.Diagnostics.Debug.WriteLine($"    Total items: {ItemsList.Count}");

            // PRIMERO: Volver a enfocar la columna de Cantidad en el item ACTUAL
            FocusQuantityColumn(currentItem);

            // DESPUÉS: Si hay más items, mover a la SIGUIENTE FILA
            if (currentIndex < ItemsList.Count - 1)
            {
                DtoDocItems nextItem = ItemsList[currentIndex + 1];
                System.Diagnostics.Debug.WriteLine($"    Moviendo a SIGUIENTE item: índice {currentIndex + 1} - {nextItem.Code}");

                // Deferred at Loaded priority so the selection change and layout happen after the
                // current key handling ends, once the row can take an editor. With three lines and
                // the second selected, focus goes to the third line's quantity; from the third, it
                // goes back to quick search.
                Dispatcher.InvokeAsync(() =>
                {
                    // 1. Seleccionar el item
                    dgProductos.SelectedItem = nextItem;
                    dgProductos.ScrollIntoView(nextItem);

                    // 2. Forzar actualización de UI
                    dgProductos.UpdateLayout();

                    // 3. Enfocar la columna de Cantidad
                    FocusQuantityColumn(nextItem);

                }, System.Windows.Threading.DispatcherPriority.Loaded);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("    Última fila alcanzada, volviendo a búsqueda rápida");
                // On the last row the cursor goes back to quick search with its text selected,
                // ready for the next code.
                Dispatcher.InvokeAsync(() =>
                {
                    txtBusquedaRapida.Focus();
                    txtBusquedaRapida.SelectAll();
                }, System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Enfoca la columna de Cantidad para un item específico
        /// </summary>
        private void FocusQuantityColumn(DtoDocItems item)
        {
            // item must not be null because its Code is read for logging; callers pass the
            // selected line or the next one.
            System.Diagnostics.Debug.WriteLine($">>> FocusQuantityColumn para item: {item.Code}");

            // The column is found by binding path rather than by header, and the first match is
            // taken even if it is hidden.
            DataGridColumn qtyColumn = FindColumnByPropertyPath("Quantity");

            if (qtyColumn != null)
            {
                // Setting CurrentCell before BeginEdit opens the editor on that exact cell;
                // DataGrid_PreparingCellForEdit then records the column and hooks the key handler.
                dgProductos.CurrentCell = new DataGridCellInfo(item, qtyColumn);
                dgProductos.BeginEdit();
                System.Diagnostics.Debug.WriteLine($"    Columna Cantidad enfocada para: {item.Code}");
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("    ERROR: No se encontró columna Cantidad");
            }
        }

        /// <summary>
        /// Used by the edit-ending handler: the same next-row or back-to-search logic as
        /// MoveToNextItemQuantity, at Background priority, taking only a quantity column that is
        /// visible.
        /// </summary>
        private void MoveToNextItem()
        {
            var currentItem = dgProductos.SelectedItem as DtoDocItems;
            if (currentItem == null) return;

            int currentIndex = ItemsList.IndexOf(currentItem);
            if (currentIndex < ItemsList.Count - 1)
            {
                DtoDocItems nextItem = ItemsList[currentIndex + 1];

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    dgProductos.SelectedItem = nextItem;
                    dgProductos.ScrollIntoView(nextItem);

                    var qtyColumn = dgProductos.Columns
                        .OfType<DataGridBoundColumn>()
                        .FirstOrDefault(c =>
                            ((Binding)c.Binding).Path.Path == "Quantity" &&
                            c.Visibility == Visibility.Visible);

                    if (qtyColumn != null)
                    {
                        dgProductos.CurrentCell = new DataGridCellInfo(nextItem, qtyColumn);
                        dgProductos.BeginEdit();
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtBusquedaRapida.Focus();
                    txtBusquedaRapida.SelectAll();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Reads the stored value for the given correlative field, shows it padded to eight digits
        /// and returns the same text, so 42 becomes '00000042'. Single quotes in the field name are
        /// doubled to keep it inside the SQL literal, no matching row makes Rows[0] throw, and the
        /// stored value is not changed here.
        /// </summary>
        public string getCorrelative(string field)
        {
            DataTable correlative = _dbOps.ExecuteQuery(ConnStr, "Select top 1 ValueInt as value from SACORRELSIS where fieldname = '" + field?.Replace("'", "''") + "'");
            int value = Convert.ToInt32(correlative.Rows[0]["value"]);
            txtNumeroCargo.Text = value.ToString("D8");
            return value.ToString("D8");
        }

        /// <summary>
        /// Opens the document search with this control passed in; closing mode adds CIE as a second
        /// argument.
        /// </summary>
        private void LoadDocs(object sender, RoutedEventArgs e)
        {
            if (_isCierreMode)
            {
                InvoiceSearchWindow ms = new InvoiceSearchWindow(this, "CIE");
                ms.ShowDialog();
            }
            else
            {
                InvoiceSearchWindow ms = new InvoiceSearchWindow(this);
                ms.ShowDialog();
            }
        }

        /// <summary>
        /// Matches columns by header text, so it relies on headers reading exactly Costo and Total;
        /// a header that is not found is skipped.
        /// </summary>
        private void VisibilityCellCostAndTotal()
        {
            var costColumn = dgProductos.Columns.FirstOrDefault(c => c.Header.ToString() == "Costo");
            if (costColumn != null)
            {
                costColumn.Visibility = Visibility.Collapsed;
            }

            var totalColumn = dgProductos.Columns.FirstOrDefault(c => c.Header.ToString() == "Total");
            if (totalColumn != null)
            {
                totalColumn.Visibility = Visibility.Collapsed;
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (sender is TextBox textBox)
                {
                    // A comma typed as the decimal separator, as the local culture writes it, is
                    // taken as the point that the grid's binding and the parsing below read.
                    textBox.Text = textBox.Text.Replace(',', '.');
                    // UpdateSource pushes the normalized text into the bound property right away
                    // instead of waiting for the binding's usual trigger.
                    var binding = textBox.GetBindingExpression(TextBox.TextProperty);
                    binding?.UpdateSource();

                    // The source is updated and the cell committed before navigating, so the item
                    // holds the typed value when the price window or the closing checks read it.
                    // _isNavigating keeps DataGrid_CellEditEnding from moving on as well: the
                    // navigation below is the only one, so no row is skipped.
                    _isNavigating = true;
                    dgProductos.CommitEdit(DataGridEditingUnit.Cell, true);
                    _isNavigating = false;

                    // The checks below read the column that opened this editor.
                    if (_lastEditedColumn != null)
                    {
                        string propertyPath = GetColumnPropertyPath(_lastEditedColumn);

                        if (propertyPath == "Price")
                        {
                            var selectedItem = dgProductos.SelectedItem as DtoDocItems;
                            // The text holds a point as decimal separator (a comma was turned into
                            // one above), so "1,5" gives 1.5.
                            if (selectedItem != null && decimal.TryParse(textBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal newPrice))
                            {
                                // Confirming a price cell opens the price update window with the
                                // line's code, description and the parsed value.
                                PriceUpdateWindow priceWindow = new PriceUpdateWindow(
                                    itemsService,
                                    selectedItem.Code,
                                    selectedItem.Descrip1,
                                    newPrice
                                );
                                priceWindow.ShowDialog();
                            }
                        }

                        if (_isCierreMode && propertyPath == "Quantity")
                        {
                            var selectedItem = dgProductos.SelectedItem as DtoDocItems;
                            if (selectedItem != null && decimal.TryParse(textBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal newQty))
                            {
                                // The pending quantity is original minus already closed: with 10
                                // ordered and 4 closed the limit is 6, so typing 8 warns and sets
                                // 6, and typing -2 sets 0. The item already took the typed value
                                // in the commit above, so these assignments overwrite it.
                                decimal maxAllowed = selectedItem.OriginalQuantity - selectedItem.ClosedQuantity;
                                if (newQty > maxAllowed)
                                {
                                    MessageBox.Show($"La cantidad no puede ser mayor a la pendiente ({maxAllowed:N2}).",
                                        "Cantidad inválida", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    selectedItem.Quantity = maxAllowed;
                                    textBox.Text = maxAllowed.ToString("N2");
                                }
                                else if (newQty < 0)
                                {
                                    selectedItem.Quantity = 0;
                                    textBox.Text = "0";
                                }
                            }
                        }
                    }

                    // Navigation is queued at Background priority so it runs after the commit and
                    // this key event finish; e.Handled keeps the grid from also acting on Enter or
                    // Tab.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        NavigateToNextCell();
                    }), System.Windows.Threading.DispatcherPriority.Background);

                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape inside a cell cancels the edit and is marked handled.
                dgProductos.CancelEdit();
                e.Handled = true;
            }
        }

        private void DataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Recorded for every column, bound or not, so a template column leaves a
            // _lastEditedColumn that has no property path.
            _lastEditedColumn = e.Column;

            if (e.Column is DataGridBoundColumn dataColumn)
            {
                if (e.EditingElement is TextBox textBox)
                {
                    textBox.SelectAll();

                    // Removing before adding means a TextBox that is prepared again still carries
                    // a single subscription, so each key press navigates once.
                    textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                    textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                }
            }
        }

        /// <summary>
        /// Returns the binding path of a bound column, or null for any other column or for a
        /// binding that is not a plain Binding.
        /// </summary>
        private string GetColumnPropertyPath(DataGridColumn column)
        {
            if (column is DataGridBoundColumn dataColumn)
            {
                var binding = dataColumn.Binding as Binding;
                if (binding != null)
                {
                    return binding.Path.Path;
                }
            }
            return null;
        }

        private DataGridColumn FindColumnByPropertyPath(string propertyPath)
        {
            foreach (DataGridColumn column in dgProductos.Columns)
            {
                if (column is DataGridBoundColumn boundColumn)
                {
                    var binding = boundColumn.Binding as Binding;
                    if (binding != null && binding.Path.Path == propertyPath)
                    {
                        System.Diagnostics.Debug.WriteLine($"Columna encontrada: {propertyPath}, Visible: {column.Visibility}");
                        return column;
                    }
                }
            }
            System.Diagnostics.Debug.WriteLine($"Columna NO encontrada: {propertyPath}");
            return null;
        }

        /// <summary>
        /// Cost is matched by binding path here, so the Cost column is hidden even where
        /// VisibilityCellCostAndTotal found no matching header.
        /// </summary>
        private void ConfigureColumnsByType()
        {
            if (_type != "COM" && _type != "DEVC")
            {
                var costColumn = dgProductos.Columns.OfType<DataGridColumn>()
                    .FirstOrDefault(c => (c as DataGridBoundColumn)?.Binding is Binding b && b.Path.Path == "Cost");

                if (costColumn != null)
                {
                    costColumn.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Screen shortcuts: F8 loads an order in closing mode and deletes the selected line
        /// otherwise, F5 opens the item picker, F7 creates an item, F4 deletes and Escape saves; F5
        /// and F7 do nothing in closing mode.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                if (Keyboard.FocusedElement is FrameworkElement fe)
                {
                    switch (fe.Name)
                    {
                        case "txtWarehouse":
                            break;
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F8)
            {
                // In closing mode F8 loads an order, as its help text says; elsewhere it deletes
                // the selected line, like F4.
                if (_isCierreMode)
                {
                    LoadDocs(sender, e);
                }
                else
                {
                    DeleteItemDt();
                }
            }
            else if (e.Key == Key.F5)
            {
                if (!_isCierreMode)
                {
                    Click_Items(sender, e);
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Any exception from saving, processing or printing is shown in a message box
                // instead of leaving the handler.
                try
                {
                    Insert_Click(sender, e);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (e.Key == Key.F7)
            {
                if (!_isCierreMode)
                {
                    AddNewItem(sender, e);
                }
            }
            else if (e.Key == Key.F4)
            {
                // F4 deletes in every mode, closing mode included, so an order line can be removed
                // before the order is closed.
                DeleteItemDt();
            }
        }

        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete on the grid removes the selected line and is marked handled, so the grid's
            // own delete handling does not act as well.
            if (e.Key == Key.Delete && dgProductos.SelectedItem != null)
            {
                DeleteItemDt();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Totals are recalculated first; then, for committed Quantity or Cost edits, focus moves
        /// on: for COM and DEVC from quantity to the same row's visible cost, otherwise to the next
        /// row's quantity.
        /// </summary>
        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGrid_AnyChange(sender, e);

            if (e.EditAction == DataGridEditAction.Commit)
            {
                if (e.Column is DataGridBoundColumn boundColumn)
                {
                    var binding = boundColumn.Binding as Binding;
                    if (binding != null)
                    {
                        if (binding.Path.Path == "Quantity" || binding.Path.Path == "Cost")
                        {
                            // A commit started by TextBox_PreviewKeyDown has set _isNavigating, so
                            // this returns and leaves the move to that handler's queued
                            // NavigateToNextCell.
                            if (_isNavigating) return;

                            // The flag covers only the synchronous part; moves queued on the
                            // dispatcher run after the finally block has cleared it.
                            _isNavigating = true;

                            try
                            {
                                var currentItem = e.Row.Item as DtoDocItems;
                                if (currentItem == null) return;

                                if (binding.Path.Path == "Quantity")
                                {
                                    if (_type == "COM" || _type == "DEVC")
                                    {
                                        var costColumn = dgProductos.Columns.OfType<DataGridBoundColumn>()
                                            .FirstOrDefault(c => ((Binding)c.Binding).Path.Path == "Cost" &&
                                                                c.Visibility == Visibility.Visible);

                                        if (costColumn != null)
                                        {
                                            Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                dgProductos.CurrentCell = new DataGridCellInfo(currentItem, costColumn);
                                                dgProductos.BeginEdit();
                                            }), System.Windows.Threading.DispatcherPriority.Background);
                                        }
                                        else
                                        {
                                            // Si no hay columna de costo visible, ir a siguiente item
                                            MoveToNextItem();
                                        }
                                    }
                                    else
                                    {
                                        MoveToNextItem();
                                    }
                                }
                                else if (binding.Path.Path == "Cost")
                                {
                                    MoveToNextItem();
                                }
                            }
                            finally
                            {
                                _isNavigating = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a picked item as a new line with quantity 1, both price and cost taken from the
        /// item's cost and current stock in Exists, then opens its quantity cell. Closing mode
        /// refuses, since its lines must come from a loaded order.
        /// </summary>
        public void GetItem(Items item)
        {
            if (_isCierreMode)
            {
                MessageBox.Show("En modo cierre solo se pueden cargar órdenes existentes.", "Modo Cierre",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            DtoDocItems NewItem = new DtoDocItems
            {
                Code = item.Code,
                Descrip1 = item.Description,
                Descrip2 = "",
                Descrip3 = "",
                Descrip4 = "",
                Descrip5 = "",
                Descrip6 = "",
                Descrip7 = "",
                Descrip8 = "",
                Descrip9 = "",
                Descrip10 = "",
                Price = item.Cost,
                Cost = item.Cost,
                Quantity = 1,
                Exists = itemsService.GetQuantity(item.Code),
            };

            ItemsList.Add(NewItem);

            // Deferred so the grid has created a row for the new line before it is selected and
            // edited.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                dgProductos.SelectedItem = NewItem;
                dgProductos.ScrollIntoView(NewItem);
                dgProductos.Focus();

                var qtyColumn = dgProductos.Columns.OfType<DataGridBoundColumn>()
                    .FirstOrDefault(c => ((Binding)c.Binding).Path.Path == "Quantity" &&
                                       c.Visibility == Visibility.Visible);

                if (qtyColumn != null)
                {
                    dgProductos.CurrentCell = new DataGridCellInfo(NewItem, qtyColumn);
                    dgProductos.BeginEdit();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (_isCierreMode) return;

                // Enter while the grid has keyboard focus belongs to cell navigation, so the code
                // lookup is skipped.
                if (dgProductos.IsKeyboardFocusWithin)
                {
                    return;
                }
                else
                {
                    var datos = itemsService.GetItemsById(txtBusquedaRapida.Text);

                    // A returned item with a null Code means the text matched no code; the picker
                    // then opens with the text passed in.
                    if (datos.Code != null)
                    {
                        GetItem(datos);
                        txtBusquedaRapida.Clear();
                    }
                    else
                    {
                        ItemsView ms = new ItemsView("Select", txtBusquedaRapida.Text, this, "Todos");
                        ms.ShowDialog();
                    }
                }
            }
        }

        private void KeyDown_DeleteItem(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteItemDt();
            }
        }

        private void Click_DeleteItem(object sender, RoutedEventArgs e)
        {
            DeleteItemDt();
        }

        /// <summary>
        /// Removing from ItemsList raises CollectionChanged, which recalculates the totals; with no
        /// selection nothing happens.
        /// </summary>
        private void DeleteItemDt()
        {
            var selectedItem = dgProductos.SelectedItem as DtoDocItems;
            if (selectedItem != null)
            {
                ItemsList.Remove(selectedItem);
            }
        }

        private void Click_Items(object sender, RoutedEventArgs e)
        {
            if (_isCierreMode) return;
            ItemsView ms = new ItemsView("Select", txtBusquedaRapida.Text, this, "Todos");
            ms.ShowDialog();
        }

        private void AddNewItem(object sender, RoutedEventArgs e)
        {
            if (_isCierreMode) return;
            ItemsView ms = new ItemsView("New", "", this, "Todos");
            ms.ShowDialog();
        }

        /// <summary>
        /// Builds the document from the screen: the shown number, the current _type and user, each
        /// line copied from ItemsList with its price and quantity, and the totals from the last
        /// DataGrid_AnyChange run. Callers may set Type again afterwards.
        /// </summary>
        private Document GetDocument()
        {
            string DocumentNumber = txtNumeroCargo.Text;

            // Each line carries the document's number and type, so they must be read before any
            // later change to doc.Type.
            List<DocumentItems> items = ItemsList.Select(item => new DocumentItems(
               DocumentNumber,
                _type,
                item.Code,
                1,
                item.Descrip1,
                item.Descrip2,
                item.Descrip3,
                item.Descrip4,
                item.Descrip5,
                item.Descrip6,
                item.Descrip7,
                item.Descrip8,
                item.Descrip9,
                item.Descrip10,
                item.Price,
                0,
                item.Quantity,
                item.IsService,
                item.IsTax,
                item.IsVehicle
            )).ToList();

            // The totals come from the last DataGrid_AnyChange run.
            Document doc = new Document(
                DocumentNumber,
                _type,
                "",
                null,
                "",
                "",
                "",
                Total,
                Taxable,
                Tax,
                Exempt,
                0,
                0,
                0,
                Factor,
                items,
                user
            );

            return doc;
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid stops every path with an error message.
            if (dgProductos.Items.Count > 0)
            {
                if (_isCierreMode)
                {
                    ProcessOrderClose();
                }
                else if (_originalType == "DES")
                {
                    if (string.IsNullOrEmpty(_selectedWarehouseCode))
                    {
                        MessageBox.Show("Debe seleccionar un depósito para el descargo.", "Depósito requerido",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        txtWarehouse.Focus();
                        return;
                    }

                    // ProcessDischarge prints the saved discharge itself, before Clear loads the
                    // next correlative.
                    ProcessDischarge();
                }
                else
                {
                    // Other types go to the TotalOrder dialog together with this control.
                    Document doc = GetDocument();
                    doc.Type = _type;
                    TotalOrder totalOrder = new TotalOrder(doc, this);
                    totalOrder.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show("No hay productos en la lista.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Imprime el documento según su tipo (S=Orden de Producción, otro=Descargo)
        /// </summary>
        /// <param name="d">Documento a imprimir</param>
        private void printDoc(Document d)
        {
            // Type S selects the production order settings and every other type selects the
            // discharge settings; ProcessDischarge calls this with P.
            string formatToUse = d.Type == "S" ? _formatPo : _formatDischarge;
            string printerToUse = d.Type == "S" ? _poPrinter : _dischargePrinter;
            // Only null falls back to the default printer; an empty value from Station.txt is
            // passed on unchanged.
            if (printerToUse == null)
            {
                printerToUse = _defaultPrinter;
            }

            bool screen = d.Type == "S" ? _poScreen : _DischargeScreen;

            // The file name is the format name followed by a yyyyMMdd stamp, so printing the same
            // format twice on one day writes the same temp file; the report gets DOC as type plus
            // number, e.g. 'P00000042'.
            string pdfName = formatToUse + DateTime.Now.ToString("yyyyMMdd") + ".pdf";
            rHelper.GenerarPdf(dbCnn.GetSQLConnectionString(), "reports/" + formatToUse + ".frx", "temp/" + pdfName, new Dictionary<string, object> { { "DOC", d.Type + d.DocumentNumber } });

            PrintHelper printHelper = new PrintHelper();
            // The screen flag and printer chosen above are passed to PrintHelper along with the
            // PDF path.
            printHelper.ProcesarDocumentoPdf("temp/" + pdfName, screen, printerToUse, 1);
        }

        /// <summary>
        /// Procesa el cierre de una orden de producción
        /// </summary>
        private void ProcessOrderClose()
        {
            if (_loadedOrder == null)
            {
                MessageBox.Show("Debe cargar una orden de producción primero (F8).", "Sin orden",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // At least one line must have a positive quantity, but GetDocument still sends every
            // line, including those at zero.
            var itemsWithQty = ItemsList.Where(i => i.Quantity > 0).ToList();
            if (itemsWithQty.Count == 0)
            {
                MessageBox.Show("No hay ítems con cantidad para cerrar.", "Sin ítems",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Document doc = GetDocument();
            // Type CIE marks the closing document; the loaded order is passed to TotalOrder
            // alongside it.
            doc.Type = "CIE";

            TotalOrder totalOrder = new TotalOrder(doc, this, _loadedOrder);
            totalOrder.ShowDialog();
        }

        /// <summary>
        /// Procesa el descargo/producción
        /// </summary>
        private void ProcessDischarge()
        {
            Document doc = GetDocument();
            doc.Type = "P"; // Tipo P = Producción/Descargo

            // Configurar items
            for (int i = 0; i < doc.items.Count; i++)
            {
                // Line ids are numbered from 1 in list order, so three lines get 1, 2 and 3.
                doc.items[i].Id = i + 1;
            }

            var result = MessageBox.Show(
                $"¿Desea procesar el descargo de {ItemsList.Count} ítems del depósito {_selectedWarehouseCode}?",
                "Confirmar Descargo",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Printing and clearing happen only when the insert reports success; after a false
                // result or a No answer the lines and warehouse stay on screen for another try.
                if (DocService.InsertDischarge(doc, _selectedWarehouseCode))
                {
                    MessageBox.Show("Descargo procesado exitosamente.", "Éxito",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    printDoc(doc);

                    // Limpiar después de procesar
                    Clear();
                }
            }
        }

        /// <summary>
        /// Recomputes totals from every line, taking prices as tax-inclusive at 16%: a taxed line
        /// at 11.60 with quantity 2 adds 20.00 taxable and 3.20 tax, and an untaxed line adds price
        /// times quantity to exempt. Total sums each line's own Total property. Errors are only
        /// written to debug output.
        /// </summary>
        private void DataGrid_AnyChange(object sender, EventArgs e)
        {
            try
            {
                // With an empty list the totals and the item count go back to zero.
                if (ItemsList.Count > 0)
                {
                    Taxable = 0;
                    Exempt = 0;
                    Total = 0;
                    Tax = 0;

                    foreach (var item in ItemsList)
                    {
                        if (item.IsTax == true)
                        {
                            Taxable += (item.Price / 1.16m * item.Quantity);
                            Tax += (item.Price / 1.16m * 0.16m) * item.Quantity;
                        }
                        else
                        {
                            Exempt += (item.Price * item.Quantity);
                        }

                        Total += item.Total;
                    }

                    // The line count is shown with two decimals in es-EC format, so three lines
                    // read '3,00'.
                    var culture = new CultureInfo("es-EC");
                    txtTotalArticulos.Text = ItemsList.Count.ToString("N2", culture);
                }
                else
                {
                    Taxable = 0;
                    Exempt = 0;
                    Total = 0;
                    Tax = 0;
                    txtTotalArticulos.Text = 0.ToString("N2", new CultureInfo("es-EC"));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Error al calcular totales: " + ex.Message);
            }
        }

        public void setCustomer(string code, string name)
        {
            // No aplica para Inventario
        }

        public void setSeller(string code, string name)
        {
        }

        /// <summary>
        /// Replaces the lines with those of a picked document. Closing mode also keeps the order
        /// itself and copies cost, original and closed quantities and current stock per line; other
        /// modes copy only descriptions, price, quantity and tax and service flags.
        /// </summary>
        public void SetDocument(Document doc)
        {
            ItemsList.Clear();

            if (_isCierreMode)
            {
                _loadedOrder = doc;
                txtOrdenOrigen.Text = doc.DocumentNumber;

                foreach (DocumentItems item in doc.items)
                {
                    DtoDocItems newItem = new DtoDocItems
                    {
                        Code = item.Code,
                        Descrip1 = item.Descrip1,
                        Descrip2 = item.Descrip2,
                        Descrip3 = item.Descrip3,
                        Descrip4 = item.Descrip4,
                        Descrip5 = item.Descrip5,
                        Descrip6 = item.Descrip6,
                        Descrip7 = item.Descrip7,
                        Descrip8 = item.Descrip8,
                        Descrip9 = item.Descrip9,
                        Descrip10 = item.Descrip10,
                        Price = item.Price,
                        Cost = item.Cost,
                        Quantity = item.Quantity,
                        OriginalQuantity = item.OriginalQuantity,
                        ClosedQuantity = item.ClosedQuantity,
                        IsTax = item.IsTax,
                        IsService = item.IsService
                    };
                    // Stock is read with one service call per line.
                    newItem.Exists = itemsService.GetQuantity(item.Code);
                    ItemsList.Add(newItem);
                }
            }
            else
            {
                foreach (DocumentItems item in doc.items)
                {
                    DtoDocItems newItem = new DtoDocItems
                    {
                        Code = item.Code,
                        Descrip1 = item.Descrip1,
                        Descrip2 = item.Descrip2,
                        Descrip3 = item.Descrip3,
                        Descrip4 = item.Descrip4,
                        Descrip5 = item.Descrip5,
                        Descrip6 = item.Descrip6,
                        Descrip7 = item.Descrip7,
                        Descrip8 = item.Descrip8,
                        Descrip9 = item.Descrip9,
                        Descrip10 = item.Descrip10,
                        Price = item.Price,
                        Quantity = item.Quantity,
                        IsTax = item.IsTax,
                        IsService = item.IsService
                    };
                    ItemsList.Add(newItem);
                }
            }
        }

        /// <summary>
        /// Closing mode forgets the loaded order and shows dashes; other modes reload the number
        /// from fieldname, which leaves it as it is for DEVC and unknown types. Clearing the list
        /// reruns DataGrid_AnyChange, and the totals are zeroed here too. The selected warehouse is
        /// kept.
        /// </summary>
        public void Clear()
        {
            if (_isCierreMode)
            {
                _loadedOrder = null;
                txtOrdenOrigen.Text = "";
                txtNumeroCargo.Text = "--------";
            }
            else
            {
                if (fieldname != null)
                {
                    getCorrelative(fieldname);
                }
            }

            ItemsList.Clear();
            Taxable = 0;
            Exempt = 0;
            Total = 0;
            Tax = 0;
        }

        public void setInstance(string code, string name)
        {
        }

        public void setUser(string code, string name)
        {
        }
        public void setRefe(string code, string name)
        {
        }
    }
}
