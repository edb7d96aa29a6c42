/*
 * Finishes an inventory document in a dialog that shows the item and unit totals and asks for a
 * customer, a warehouse and an arrival date. On save, one of two paths runs. With no original
 * order, it takes the next number from the SACORRELSIS counter and saves the document. For type
 * "S" it then adds the document's bill-of-material component quantities to committed stock, and it
 * prints through a FastReport template chosen from Station.txt. With an original order, it closes
 * that order through the document service instead. The window implements IitemsSearch, so a
 * MasterSearch dialog opened here writes the chosen code back through setCustomer or setWarehouse.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.UI.Master;


namespace Ralvenor.UI.Purchases
{
    /// <summary>
    /// Lógica de interacción para TotalOrder.xaml
    /// </summary>
    public partial class TotalOrder : Window, IitemsSearch
    {
        private WarehouseDao warehouseDao;
        private WarehouseRepository warehouseRepo;
        private WarehouseService warehouseService;
        private readonly CustomersDao customersDao;
        private readonly CustomersRepository customersRepo;
        private readonly CustomersServices customersService;
        private DocumentDao DocDao;
        private DocumentRepository DocRepo;
        private DocumentService DocService;
        private Ralvenor.Infrastructure.Models.Document _document;
        /// <summary>
        /// Set only by the three-argument constructor; its item Ids are copied onto the closing
        /// items, and its number appears in the confirmation and success messages.
        /// </summary>
        private Ralvenor.Infrastructure.Models.Document _originalOrder = null; // Para modo cierre
        /// <summary>
        /// The caller's pending inventory; it is cleared after a successful save or close and is
        /// asked to refresh its counter after a save.
        /// </summary>
        private InventoryCharge _inventory;
        private string ConnStr;
        private Ralvenor.Helpers.DataBaseConnection dbCnn = new Ralvenor.Helpers.DataBaseConnection();

        // Claves del archivo Station.txt
        private const string KeyFormatProductionOrder = "FormatProductionOrder";
        private const string KeyFormatDischarge = "FormatDischarge";
        private const string KeyProductionOrderPrintMode = "ProductionOrderPrintMode";
        private const string KeyDischargePrintMode = "DischargePrintMode";
        private const string KeyDefaultPrinter = "DefaultPrinter";
        private const string KeyProductionOrderPrinter = "ProductionOrderPrinter";
        private const string KeyDischargePrinter = "DischargePrinter";

        // Propiedades del documento
        private string _formatPo;
        private string _formatDischarge;

        private bool _poScreen;
        private bool _poPrint;
        private bool _DischargeScreen;
        private bool _DischargePrint;

        // Impresoras
        private string _defaultPrinter;
        private string _poPrinter;
        private string _dischargePrinter;
        private Ralvenor.Helpers.FastReportHelper rHelper = new FastReportHelper();
        /// <summary>
        /// True exactly when an original order was passed in; Click_Save uses it to choose closing
        /// over saving a new document.
        /// </summary>
        private Boolean _isCierreMode = false;


        /// <summary>
        /// Normal mode: delegates with a null original order, so _isCierreMode ends up false.
        /// </summary>
        public TotalOrder(Ralvenor.Infrastructure.Models.Document document, InventoryCharge inventory)
            : this(document, inventory, null)
        {

        }

        // Constructor para modo cierre
        public TotalOrder(Ralvenor.Infrastructure.Models.Document document, InventoryCharge inventory, Ralvenor.Infrastructure.Models.Document originalOrder)
        {
            InitializeComponent();
            _document = document;
            _inventory = inventory;
            _originalOrder = originalOrder;
            _isCierreMode = (originalOrder != null);

            // Runs before the services are built, so print formats and printers are already set
            // when a save prints.
            ReadConfig();

            this.MouseLeftButtonDown += (sender, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    // DragMove throws InvalidOperationException if the left button is no longer
                    // down by the time it runs; that case is ignored.
                    try { DragMove(); }
                    catch (InvalidOperationException) { }
                }
            };
            // Every DAO gets the same connection string, and each repository and service wraps the
            // layer built just before it.
            dbCnn = new DataBaseConnection();
            ConnStr = dbCnn.GetSQLConnectionString();
            warehouseDao = new WarehouseDao(ConnStr);
            warehouseRepo = new WarehouseRepository(warehouseDao);
            warehouseService = new WarehouseService(warehouseRepo);
            DocDao = new DocumentDao(ConnStr);
            DocRepo = new DocumentRepository(DocDao);
            DocService = new DocumentService(DocRepo);
            customersDao = new CustomersDao(ConnStr);
            customersRepo = new CustomersRepository(customersDao);
            customersService = new CustomersServices(customersRepo);

            // Units are summed over all items, so lines with 2.5 and 3 show "5.50"; the item count
            // is the number of lines, not units.
            var cntUnid = document.items.Sum(i => i.Quantity);

            CntUnid.Text = cntUnid.ToString("N2");
            CntItems.Text = document.items.Count.ToString();
            // The warehouse box is prefilled only when the document already carries a code.
            if(document.WarehouseCode != null) TbWarehouse.Text = document.WarehouseCode;

        }

        private void ReadConfig()
        {
            // Relative path, so the file is looked up in the process's current directory; if it is
            // absent, every format, mode and printer field keeps its default (null or false).
            var filePath = "Station.txt";

            if (!System.IO.File.Exists(filePath))
                return;

            try
            {
                var lines = System.IO.File.ReadAllLines(filePath);

                // Diccionario para almacenar valores
                var values = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                foreach (var line in lines)
                {
                    // Blank lines and lines without "=" are skipped.
                    if (string.IsNullOrWhiteSpace(line) || !line.Contains("="))
                        continue;

                    // Splits at the first "=", so "FormatDischarge = A=B" gives key
                    // "FormatDischarge" and value "A=B"; a key repeated later in the file
                    // overwrites the earlier one, and key case is ignored.
                    var index = line.IndexOf('=');
                    var key = line.Substring(0, index).Trim();
                    var value = line.Substring(index + 1).Trim();

                    values[key] = value;
                }

                // Formatos
                if (values.TryGetValue(KeyFormatProductionOrder, out var fmtPO)) _formatPo = fmtPO;
                if (values.TryGetValue(KeyFormatDischarge, out var fmtDis)) _formatDischarge = fmtDis;

                // Opciones de impresión
                if (values.TryGetValue(KeyProductionOrderPrintMode, out var modePO))
                {
                    // A mode of "Screen" sets screen true and print false, "Print" the reverse,
                    // and any other value sets both false.
                    _poScreen = modePO.Equals("Screen", StringComparison.OrdinalIgnoreCase);
                    _poPrint = modePO.Equals("Print", StringComparison.OrdinalIgnoreCase);
                }

                if (values.TryGetValue(KeyDischargePrintMode, out var modeDis))
                {
                    _DischargeScreen = modeDis.Equals("Screen", StringComparison.OrdinalIgnoreCase);
                    _DischargePrint = modeDis.Equals("Print", StringComparison.OrdinalIgnoreCase);
                }

                // Impresoras
                if (values.TryGetValue(KeyDefaultPrinter, out var defPrn)) _defaultPrinter = defPrn;
                if (values.TryGetValue(KeyProductionOrderPrinter, out var poPrn)) _poPrinter = poPrn;
                if (values.TryGetValue(KeyDischargePrinter, out var disPrn)) _dischargePrinter = disPrn;
            }
            catch (Exception ex)
            {
                // A read error is only shown as a warning; values parsed before the exception stay
                // assigned.
                MessageBox.Show("Error al leer parámetros de estación:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Click_SearchCustomer(object sender, RoutedEventArgs e)
        {
            // An exact code match keeps the code in the box; otherwise the typed text seeds a
            // Customers search, whose choice comes back through setCustomer.
            var customer = customersService.GetCustomersById(TbCustomer.Text);

            if (customer.CustomerCode != null)
            {
                TbCustomer.Text = customer.CustomerCode;
            }
            else {
                var search = new MasterSearch("Customers", TbCustomer.Text, this);
                search.ShowDialog();
            }
        }
        private void CustomerKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same lookup as the search button.
                Click_SearchCustomer(sender, e);
            }
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Click_SearchWarehouse(object sender, RoutedEventArgs e)
        {
            // Same pattern as the customer lookup, with a Warehouses search that answers through
            // setWarehouse.
            var warehouse = warehouseService.GetWarehouseById(TbWarehouse.Text);

            if (warehouse.WarehouseCode != null)
            {
                TbWarehouse.Text = warehouse.WarehouseCode;
            }
            else
            {
                var search = new MasterSearch("Warehouses", TbWarehouse.Text, this);
                search.ShowDialog();
            }
        }

        private void WarehouseKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Click_SearchWarehouse(sender, e);
            }

            
        }

        private void Click_Save(object sender, RoutedEventArgs e)
        {

            // The warehouse is required, and the date too where a document is saved with it
            // (closing mode does not use it).
            if (string.IsNullOrEmpty(TbWarehouse.Text) || (!_isCierreMode && DpArrival.SelectedDate == null))
            {
                MessageBox.Show("Por favor, complete los campos obligatorios. Fecha y Deposito", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Closing mode skips numbering, saving, stock commitment and printing entirely.
                if (_isCierreMode)
                {
                    ProcessOrderClose();
                    return;
                }
                // The counter row depends on the document type: "S" uses PrxOrd and "P" uses
                // PrxDesc, and any other type falls back to PrxOrd.
                string field = "PrxOrd";

                switch (_document.Type)
                {
                    case "S":
                        field = "PrxOrd";
                        break;
                    case "P":
                        field = "PrxDesc";
                        break;
                }

                // Guarda cliente y TODOS los demas datos segun aplique

                _document.CustomerCode = TbCustomer.Text;
                _document.WarehouseCode = TbWarehouse.Text;
                // The validation above guarantees a date in this branch, so the default value is
                // never used here.
                _document.date = DpArrival.SelectedDate.GetValueOrDefault();

                // The number is taken and the counter advanced in one UPDATE, so two stations
                // saving at once never get the same number. A save that fails leaves it unused.
                using (var connection = new SqlConnection(ConnStr))
                using (var command = new SqlCommand("DECLARE @v INT; UPDATE SACORRELSIS SET @v = VALUEINT, VALUEINT = VALUEINT + 1 WHERE FIELDNAME = @field; SELECT @v;", connection))
                {
                    command.Parameters.AddWithValue("@field", field);
                    connection.Open();
                    // The value read before the increment becomes the number, padded to eight
                    // digits: a counter at 42 gives "00000042" and leaves 43 stored.
                    _document.DocumentNumber = Convert.ToInt32(command.ExecuteScalar()).ToString("D8");
                }

                if (DocService.AddDocument(_document))
                {
                    if(_document.Type == "S")
                    {
                        // Only type "S" documents commit component stock, and CommitStock looks up
                        // the rows just saved under this number.
                        CommitStock(_document.DocumentNumber);
                    }
                    _inventory.Clear();
                    // Receives the same counter name used for numbering above.
                    _inventory.getCorrelative(field);
                    printDoc(_document);


                }
                else
                {
                    MessageBox.Show("Error al crear la orden de compra.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }


                // The window closes whether or not the save succeeded.
                this.Close();

            }
        }

        private void ProcessOrderClose()
        {
            string warehouse = TbWarehouse.Text;

            // Solo items con cantidad > 0
            var itemsCierre = _document.items.Where(i => i.Quantity > 0).ToList();

            if (itemsCierre.Count == 0)
            {
                MessageBox.Show("No hay ítems con cantidad para cerrar.", "Sin ítems",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            foreach (var item in itemsCierre)
            {
                // Items are matched to the original order by code, taking the first match; an item
                // with no match keeps its own Id.
                var originalItem = _originalOrder.items.FirstOrDefault(o => o.Code == item.Code);
                if (originalItem != null)
                {
                    item.Id = originalItem.Id; // Id del ítem de la OPI original
                }
            }

            // Confirmación antes de procesar
            var confirmResult = MessageBox.Show(
                $"¿Desea cerrar {itemsCierre.Count} ítems de la orden {_originalOrder.DocumentNumber}?\n\n" +
                $"Esto generará:\n" +
                $"• Un DESCARGO de los componentes BOM\n" +
                $"• Un CARGO de los productos finales\n" +
                $"• Actualización del inventario\n\n" +
                $"Depósito: {warehouse}",
                "Confirmar Cierre de Orden",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (confirmResult != MessageBoxResult.Yes)
                return;

            FileReader fileReader = new FileReader();

            // The user name passed to the close is read from conf.txt.
            string user = fileReader.ReadTextFromFile("conf.txt");

            // Llamar al servicio de cierre
            var success = DocService.CloseOrder(_originalOrder, itemsCierre, warehouse, user);

            // On a false result no message is shown and the window stays open.
            if (success)
            {
                MessageBox.Show(
                    $"Orden {_originalOrder.DocumentNumber} cerrada exitosamente.\n" +
                    $"Se procesaron {itemsCierre.Count} ítems.",
                    "Cierre Exitoso",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                _inventory.Clear();
                Close();
            }
        }


        /// <summary>
        /// Type "S" uses the production-order format, printer and screen flag, and every other type
        /// uses the discharge ones; a missing specific printer falls back to the default printer.
        /// </summary>
        private void printDoc(Ralvenor.Infrastructure.Models.Document d)
        {
            string format = d.Type == "S" ? _formatPo : _formatDischarge;
            string printer = d.Type == "S" ? _poPrinter : _dischargePrinter;
            if (printer == null)
            {
                printer = _defaultPrinter;
            }
            bool screen = d.Type == "S" ? _poScreen : _DischargeScreen;

            var date = DateTime.Now;
            // The PDF name is the format name followed by the current date as yyyyMMdd, so a later
            // print with the same format on the same day reuses the same path under temp/.
            var outputPdfPath = format + date.ToString("yyyyMMdd") + ".pdf";

            // The report receives the document key as type plus number, for example "S" and
            // "00000042" give "S00000042".
            var parameters = new System.Collections.Generic.Dictionary<string, object>
    {
        { "DOC", d.Type +  d.DocumentNumber },
    };

            // The template reports/{format}.frx is rendered to a PDF, which is then shown or sent
            // to the printer according to the screen flag, one copy.
            rHelper.GenerarPdf(dbCnn.GetSQLConnectionString(), $"reports/{format}.frx", @"temp/" + outputPdfPath, parameters);


            var printHelper = new Ralvenor.Helpers.PrintHelper();

            printHelper.ProcesarDocumentoPdf(@"temp/" + outputPdfPath, screen, printer, 1);
        }

        /// <summary>
        /// For each location and component, the CTE sums the quantities of the document's lines
        /// whose item is a BOM parent of that component. Example: two lines of parent A with 3 and
        /// 2, where A's BOM lists component C, add 5 to C's CantCom in SAEXIS at the document's
        /// location. The result is true when at least one stock row was updated.
        /// </summary>
        private bool CommitStock(string nro)
        {
            int rows = ExecuteNonQueryWithParameters(@"
                        WITH
	                        DOCS AS (
                        SELECT L.ComponentItemCode, SUM(I.Cantidad) AS Cnt, P.CodUbic2 FROM SAITEMOPI I
                        INNER JOIN SAOPEI P ON P.NumeroD = I.NumeroD AND P.TipoOpI = I.TipoOpI
                        INNER JOIN DELTA.ProductBillOfMaterials L ON L.ParentItemCode = I.CodItem
                        WHERE P.NumeroD = @nro AND P.TipoOpI = 'S'
                        GROUP BY P.CodUbic2, L.ComponentItemCode)
                        UPDATE SX
                        SET SX.CantCom = CantCom + Cnt
                        FROM SAEXIS SX
                        INNER JOIN DOCS D ON D.CODUBIC2 = SX.CodUbic AND SX.CodProd = D.ComponentItemCode
",
                new SqlParameter("@nro", (object)nro ?? DBNull.Value));

            return rows > 0;
        }

        /// <summary>
        /// Opens a new connection for each call and returns the affected row count from
        /// ExecuteNonQuery.
        /// </summary>
        private int ExecuteNonQueryWithParameters(string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(ConnStr))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public void setCustomer(string code, string name)
        {
            // Called back by the Customers search; only the code is kept, and the name is ignored.
            TbCustomer.Text = code;
        }

        public void setInstance(string code, string name)
        {
        }

        public void setRefe(string code, string name)
        {
        }

        public void setSeller(string code, string name)
        {
        }

        public void setUser(string code, string name)
        {
        }

        public void setWarehouse(string code, string name)
        {
            // Called back by the Warehouses search; as with customers, only the code goes into the
            // box.
            TbWarehouse.Text = code;
        }
    }
}
