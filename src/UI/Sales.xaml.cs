/*
 * Provides the sales entry screen for four document types (invoice, delivery note, quote and
 * return), chosen by a type code given to the constructor. Lines are added to the observable
 * ItemsList, either by code lookup or through search dialogs, and every change to that list or the
 * grid reruns the tax, exempt and total calculation. Before building a Document for the totals
 * dialog, the control reloads the next correlative number and the exchange factor from the
 * database. Customer, seller and warehouse fields are filled by direct lookup or by dialogs that
 * receive this control. Clear and SetDocument reset or reload the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.UI.Detail;
using Ralvenor.UI.Master;
using Ralvenor.UI.Master.Clients;

namespace Ralvenor.UI
{
    /// <summary>
    /// Lógica de interacción para Sales.xaml
    /// </summary>
    public partial class Sales : UserControl, IitemsSearch, Search
    {
        /// <summary>
        /// Used only in the constructor to obtain connStr; every later query goes through _dbOps
        /// with that string.
        /// </summary>
        private DataBaseConnection dbcnn;
        private readonly CustomersDao customersDao;
        private readonly CustomersRepository customersRepo;
        private readonly CustomersServices customersService;
        private readonly ItemsDao itemsDao;
        private readonly ItemsRepository ItemsRepo;
        private readonly ItemsService itemsService;
        /// <summary>
        /// Bound through DataContext = this; its CollectionChanged event drives the totals
        /// recalculation.
        /// </summary>
        public ObservableCollection<DtoDocItems> ItemsList { get; set; }

        /// <summary>
        /// These running amounts are zeroed and rebuilt from ItemsList by DataGrid_AnyChange on
        /// each grid or list change. GetDocument passes them into the Document.
        /// </summary>
        private decimal Taxable = 0;
        private decimal Exempt = 0;
        private decimal Total = 0;
        private decimal Tax = 0;
        /// <summary>
        /// Read from the Company table by getFactor and shown with two decimals.
        /// </summary>
        private decimal Factor = 0;
        /// <summary>
        /// Holds the type code ("FAC", "NEV", "PRE" or "DEV") used for correlative lookups,
        /// document building and the FAC defaults restored by Clear.
        /// </summary>
        private string _Type;
        private string connStr;
        /// <summary>
        /// Read from conf.txt when the control is built and passed as the last Document argument.
        /// </summary>
        private string user;

        DatabaseOperations _dbOps = new DatabaseOperations();
        FileReader _fileReader = new FileReader();
        public Sales(string Type)
        {
            // connStr must be set before getFactor and getCorrelative run, because both query
            // through it. The services are built afterwards because item lookups and totals need
            // itemsService.
            InitializeComponent();
            user = _fileReader.ReadTextFromFile("conf.txt");
            dbcnn = new DataBaseConnection();
            connStr = dbcnn.GetSQLConnectionString();
            getFactor();
            getCorrelative(Type);
            customersDao = new CustomersDao(connStr);
            customersRepo = new CustomersRepository(customersDao);
            customersService = new CustomersServices(customersRepo);
            itemsDao = new ItemsDao(connStr);
            ItemsRepo = new ItemsRepository(itemsDao);
            itemsService = new ItemsService(ItemsRepo);
            ItemsList = new ObservableCollection<DtoDocItems>();
            // Setting the control as its own DataContext lets the XAML bind to ItemsList.
            DataContext = this;
            // All five events share one handler, so adding, removing, selecting or editing a row
            // recomputes every total from scratch.
            ItemsList.CollectionChanged += DataGrid_AnyChange;
            ProductsDataGrid.SelectionChanged += DataGrid_AnyChange;
            ProductsDataGrid.CellEditEnding += DataGrid_AnyChange;
            ProductsDataGrid.RowEditEnding += DataGrid_AnyChange;
            ProductsDataGrid.CurrentCellChanged += DataGrid_AnyChange;
            _Type = Type;
            // FAC fixes the warehouse to D000 and the seller to 001 and locks both. DEV locks
            // customer, seller and warehouse. NEV and PRE only change the caption. Any other code
            // only gets the correlative lookup.
            switch (Type)
            {
                case "FAC":
                    txtType.Text = "Factura Nro";
                    txtWarehouseName.Text = "Principal";
                    txtWarehouse.Text = "D000";
                    txtSeller.Text = "001";
                    txtSellerName.Text = "Defecto";
                    txtSeller.IsEnabled = false;
                    txtWarehouse.IsEnabled = false;
                    btnSearchSeller.IsEnabled = false;
                    btnSearchWarehouse.IsEnabled = false;
                    break;
                case "NEV":
                    txtType.Text = "Nota de Entrega Nro";
                    break;
                case "PRE":
                    txtType.Text = "Presupuesto Nro";

                    break;
                case "DEV":
                    txtType.Text = "Devolucion Nro";
                    txtSeller.IsEnabled = false;
                    txtWarehouse.IsEnabled = false;
                    txtCustomer.IsEnabled = false;
                    btnSearchCustomer.IsEnabled = false;
                    btnSearchSeller.IsEnabled = false;
                    btnSearchWarehouse.IsEnabled = false;
                    break;
            }

        }
        /// <summary>
        /// Reads the current correlative value for the type and shows it padded to eight digits, so
        /// 42 becomes "00000042". If no row matches, Rows[0] throws.
        /// </summary>
        private void getCorrelative(string Type)
        {
            // Single quotes are doubled so the value stays inside the quoted SQL literal. A null
            // type becomes an empty string.
            string safeType = (Type ?? "").Replace("'", "''");
            System.Data.DataTable idSec = _dbOps.ExecuteQuery(connStr, "Select top 1 value from Correlative where field = '" + safeType + "'");
            int idSecuence = Convert.ToInt32(idSec.Rows[0]["value"]);
            InvoiceNumberTextBlock.Text = idSecuence.ToString("D8");
        }
        private void getFactor()
        {
            // Only the first Company row's factor is used. An empty table makes Rows[0] throw.
            System.Data.DataTable factor = _dbOps.ExecuteQuery(connStr, "Select top 1 factor as value from Company");
            Factor = Convert.ToDecimal(factor.Rows[0]["value"]);
            FactorTextBlock.Text = Factor.ToString("N2");
        }
        private void Reprint_Click(object sender, RoutedEventArgs e)
        {
            ReprintingDocView dialog = new ReprintingDocView();
            dialog.ShowDialog();
        }
        private void SearchWarehouse(object sender, RoutedEventArgs e)
        {
            // Whatever is typed in the field is passed as the initial search text. An empty field
            // opens an unfiltered search.
            string searchText = "";
            if (txtWarehouse.Text.Length > 0)
            {
                searchText = txtWarehouse.Text;
            }

            MasterSearch dialog = new MasterSearch("Warehouses", searchText, this);
            dialog.ShowDialog();
        }
        private void SearchSeller(object sender, RoutedEventArgs e)
        {
            string searchText = "";
            if (txtSeller.Text.Length > 0)
            {
                searchText = txtSeller.Text;
            }

            MasterSearch dialog = new MasterSearch("Sellers", searchText, this);
            dialog.ShowDialog();
        }
        private void SearchCustomer(object sender, RoutedEventArgs e)
        {
            string searchText = "";
            if (txtCustomer.Text.Length > 0)
            {
                searchText = txtCustomer.Text;
            }

            MasterSearch dialog = new MasterSearch("Customers", searchText, this);
            dialog.ShowDialog();
        }
        private void LoadDoc_Click(object sender, RoutedEventArgs e)
        {
            InvoiceSearchWindow dialog = new InvoiceSearchWindow(this);
            dialog.ShowDialog();
        }
        /// <summary>
        /// F1 opens the search that matches the focused field and is the only key marked handled.
        /// F8 clears, F4 deletes the selected row, F5 opens item search, F6 reprints and Escape
        /// goes to totals.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Focus on any element other than these three named text boxes makes F1 do nothing
                // beyond marking the key handled.
                if (Keyboard.FocusedElement is FrameworkElement element)
                {
                    switch (element.Name)
                    {
                        case "txtCustomer":
                            SearchCustomer(sender, e);
                            break;
                        case "txtSeller":
                            SearchSeller(sender, e);
                            break;
                        case "txtWarehouse":
                            SearchWarehouse(sender, e);
                            break;
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F8)
            {
                Clear_ItemList(sender, e);
            }
            else if (e.Key == Key.F4)
            {
                DeleteItemDt();
            }
            else if (e.Key == Key.F5)
            {
                Click_Items(sender, e);
            }
            else if (e.Key == Key.F6)
            {
                Reprint_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                Total_Click(sender, e);
            }
        }
        private void CustomerKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // A lookup miss is detected by a null CustomerCode rather than a null result. In
                // that case the customers dialog opens with the typed text as its filter.
                Customers customer = customersService.GetCustomersById(txtCustomer.Text);
                if (customer.CustomerCode != null)
                {
                    txtCustomerName.Text = customer.Name;
                }
                else
                {
                    CustomersView dialog = new CustomersView(txtCustomer.Text, this);
                    dialog.ShowDialog();
                }
            }
        }
        private void Total_Click(object sender, RoutedEventArgs e)
        {
            // The totals dialog opens only when there is at least one line, a customer and a
            // seller, and the computed Total is above zero. Otherwise a "fill all fields" message
            // is shown.
            if (ItemsList.Count > 0 && txtCustomer.Text.Length > 0 && txtSeller.Text.Length > 0 && Total > 0)
            {
                Total totalDialog = new Total(GetDocument(), this);
                totalDialog.ShowDialog();
            }
            else
            {
                MessageBox.Show("Llenar todos los campos por favor");

            }
        }
        /// <summary>
        /// The correlative and factor are read again right before the document is built, so the
        /// number and factor reflect the database at that moment, not when the screen was opened.
        /// </summary>
        private Document GetDocument()
        {
            getCorrelative(_Type);
            getFactor();
            string DocumentNumber = InvoiceNumberTextBlock.Text;
            // Each grid row becomes one DocumentItems carrying the same document number and type
            // code.
            List<DocumentItems> items = ItemsList.Select(item => new DocumentItems(
                DocumentNumber,
                _Type,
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
                0,
                item.Price,
                item.Quantity,
                item.IsService,
                item.IsTax,
                item.IsVehicle
            )).ToList();

            return new Document(DocumentNumber, _Type, txtCustomerName.Text, null, txtCustomer.Text, txtSeller.Text, txtWarehouse.Text, Total, Taxable, Tax, Exempt, 0, 0, 0, Factor, items, user);
        }
        private void ItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // A lookup miss is detected by a null Code. Then the item search dialog opens with
                // the typed text, and the search box is left as typed.
                Items item = itemsService.GetItemsById(txtSearchItem.Text);
                if (item.Code != null)
                {
                    GetItem(item);
                    txtSearchItem.Clear();
                }
                else
                {
                    ItemsView dialog = new ItemsView("Select", txtSearchItem.Text, this, "Todos");
                    dialog.ShowDialog();
                }
            }
        }
        private void Clear_ItemList(object sender, RoutedEventArgs e)
        {
            Clear();
        }
        private void Click_Items(object sender, RoutedEventArgs e)
        {
            ItemsView dialog = new ItemsView("Select", txtSearchItem.Text, this, "Todos");
            dialog.ShowDialog();
        }
        /// <summary>
        /// These setters write both code and display name, so a caller holding this control can
        /// fill the header fields directly.
        /// </summary>
        public void setCustomer(string code, string name)
        {
            txtCustomer.Text = code;
            txtCustomerName.Text = name;
        }
        public void setWarehouse(string code, string name)
        {
            txtWarehouse.Text = code;
            txtWarehouseName.Text = name;
        }
        public void setSeller(string code, string name)
        {
            txtSeller.Text = code;
            txtSellerName.Text = name;
        }
        /// <summary>
        /// Every call adds a new row with quantity 1, even if the same code is already listed. The
        /// price is picked according to the price-level combo box.
        /// </summary>
        public void GetItem(Items item)
        {
            decimal SelectPrice = GetSelectPrice(item);
            DtoDocItems ItemtoAdd = new DtoDocItems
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
                Price = SelectPrice,
                Cost = item.Cost,
                Quantity = 1,
                IsTax = item.IsTax,
                IsService = item.IsService,
            };
            ItemsList.Add(ItemtoAdd);
        }
        /// <summary>
        /// Prices are treated as including 16% tax. For a taxed line with price 116 and quantity 2,
        /// Taxable grows by 100 × 2 = 200 and Tax by 16 × 2 = 32. An untaxed line adds price ×
        /// quantity to Exempt. Total sums each line's own Total property.
        /// </summary>
        private void DataGrid_AnyChange(object sender, EventArgs e)
        {
            try
            {
                Taxable = 0;
                Exempt = 0;
                Total = 0;
                Tax = 0;

                // An exception from any line, including the per-item service call, stops the loop
                // and leaves the amounts partly accumulated. It is reported in a message box, and
                // the screen text is not updated.
                foreach (var item in ItemsList)
                {
                    decimal stock = itemsService.GetQuantity(item.Code);
                    if (item.IsTax)
                    {
                        Taxable += item.Price / 1.16m * item.Quantity;
                        Tax += item.Price / 1.16m * 0.16m * item.Quantity;

                    }
                    else
                    {
                        Exempt += item.Price * item.Quantity;

                    }
                    Total += item.Total;
                }

                // Amounts are formatted as two-decimal numbers using the es-EC culture's
                // separators, including the item count.
                var culture = new CultureInfo("es-EC");
                TotalTextBlock.Text = Total.ToString("N2", culture);
                TaxableTextBlock.Text = Taxable.ToString("N2", culture);
                TaxTextBlock.Text = Tax.ToString("N2", culture);
                ExemptTextBlock.Text = Exempt.ToString("N2", culture);
                AmountTextBlock.Text = (Taxable + Exempt).ToString("N2", culture);
                CountItemsTextBlock.Text = ItemsList.Count.ToString("N2", culture);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error al calcular totales: " + ex.Message);
                MessageBox.Show("Error al calcular totales: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void Click_DeleteItem(object sender, RoutedEventArgs e)
        {
            DeleteItemDt();
        }
        private void KeyDown_DeleteItem(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteItemDt();
            }

        }
        /// <summary>
        /// Nothing happens when no row is selected. Removing a row raises CollectionChanged, which
        /// recomputes the totals.
        /// </summary>
        private void DeleteItemDt()
        {
            DtoDocItems selectedItem = ProductsDataGrid.SelectedItem as DtoDocItems;
            if (selectedItem != null)
            {
                ItemsList.Remove(selectedItem);
            }
        }
        private void ItemsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Obtener el ítem seleccionado en el DataGrid
            DtoDocItems selectedItem = ProductsDataGrid.SelectedItem as DtoDocItems;
            if (selectedItem == null) return;

            var cell = GetCell(e);
            // Only a double click on the "Descripción" column opens the editor. The header text
            // must match exactly, accent included.
            if (cell != null && cell.Column.Header.ToString() == "Descripción")
            {
                // Pending edits are committed first, the row and then the cell, so the grid is out
                // of edit mode before the dialog changes the same item.
                ProductsDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                ProductsDataGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                AbrirVentanaEdicion(selectedItem); // Abrir la ventana de edición
            }
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest DataGridCell. It
        /// returns null when the click was not inside a cell, for example on a header.
        /// </summary>
        private DataGridCell GetCell(MouseButtonEventArgs e)
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            while (dependencyObject != null)
            {
                if (dependencyObject is DataGridCell cell)
                    return cell;
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            return null;
        }
        private void AbrirVentanaEdicion(DtoDocItems itemToEdit)
        {
            // Pasar los datos del ítem a la ventana de edición
            DescripDetail editWindow = new DescripDetail(itemToEdit);
            // The dialog is modal and works on the same DtoDocItems instance. Refresh then redraws
            // the grid so the edited descriptions appear.
            editWindow.ShowDialog(); // Abre la ventana de edición

            // Refrescar los ítems para mostrar los cambios en la descripción
            ProductsDataGrid.Items.Refresh();
        }
        /// <summary>
        /// Picks the item price matching the selected combo entry's text. No selection, or any text
        /// other than "Precio 1" to "Precio 3", gives a price of 0. A selected item that is not a
        /// ComboBoxItem makes the cast throw.
        /// </summary>
        private decimal GetSelectPrice(Items item)
        {
            // Obtener el texto del ComboBoxItem seleccionado
            string Price = ((ComboBoxItem)PrecioComboBox.SelectedItem)?.Content.ToString();
            decimal SelectPrice = 0.00m;

            switch (Price)
            {
                case "Precio 1":
                    SelectPrice = item.Price1;
                    break;
                case "Precio 2":
                    SelectPrice = item.Price2;
                    break;
                case "Precio 3":
                    SelectPrice = item.Price3;
                    break;
                default:
                    break;
            }
            return SelectPrice;
        }
        public void Clear()
        {

            // Clearing the list raises CollectionChanged, which also resets the total fields
            // through DataGrid_AnyChange.
            ItemsList.Clear();
            txtSearchItem.Clear();
            txtCustomer.Clear();
            txtCustomerName.Text = "";
            txtWarehouse.Clear();
            txtWarehouseName.Text = "";
            txtSeller.Clear();
            txtSellerName.Text = "";
            // An invoice always gets its fixed warehouse and seller defaults back after clearing,
            // matching the constructor.
            if (_Type == "FAC")
            {
                txtWarehouse.Text = "D000";
                txtWarehouseName.Text = "Principal";
                txtSeller.Text = "001";
                txtSellerName.Text = "Defecto";
            }
            decimal Taxable = 0;
            decimal Exempt = 0;
            decimal Total = 0;
            // The summary text blocks are written with zero amounts and the empty item count.
            CultureInfo culture = new CultureInfo("es-EC");
            TotalTextBlock.Text = Total.ToString("N2", culture);
            TaxableTextBlock.Text = Taxable.ToString("N2", culture);
            TaxTextBlock.Text = Exempt.ToString("N2", culture);
            ExemptTextBlock.Text = Exempt.ToString("N2", culture);
            AmountTextBlock.Text = (Taxable + Exempt).ToString("N2", culture);
            CountItemsTextBlock.Text = ItemsList.Count.ToString("N2", culture);
            // Reloads the next correlative and the factor so a new document starts with current
            // values.
            getCorrelative(_Type);
            getFactor();
        }
        public void SetDocument(Document doc)
        {
            txtCustomer.Text = doc.CustomerCode;
            txtCustomerName.Text = doc.Descrip;
            txtSeller.Text = doc.SellerCode;
            txtSellerName.Text = doc.SellerCode;
            txtWarehouse.Text = doc.WarehouseCode;
            InvoiceNumberTextBlock.Text = doc.DocumentNumber;
            // The existing lines are cleared before loading. Each later Add fires the totals
            // recalculation again.
            ItemsList.Clear();
            // Reloads the correlative and factor, so the number displayed afterwards is the
            // current correlative for this control's type.
            getCorrelative(_Type);
            getFactor();
            foreach (var item in doc.items)
            {
                var itemToAdd = new DtoDocItems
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
                    IsService = item.IsService,
                };
                ItemsList.Add(itemToAdd);

            }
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
