/*
 * Shows a search dialog that fills the dgMaster grid with code and description pairs for a given
 * search type, then hands the chosen row back to the caller. The constructor builds the connection
 * string and a SearchConfigurationService, then runs a first search. The search button and the
 * Enter key run GetData again, using the type stored in _Type. GetData tries a configured dynamic
 * search first; otherwise it falls back to one of the per-type Get* methods, each of which builds
 * its own Dao, repository and service chain and turns the results into ItemDataGrid rows. Picking
 * a row either closes the dialog with DialogResult true or, when a callback was given, pushes the
 * values through IitemsSearch before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Infrastructure.Persistence;


namespace Ralvenor.UI.Master
{
    /// <summary>
    /// Lógica de interacción para MasterSearch.xaml
    /// </summary>
    public partial class MasterSearch : Window, ISearchWindow
    {
        /// <summary>
        /// Caller object passed in. When it implements IitemsSearch, SetItemValue writes the
        /// selection into it; when it is null, the selection is only exposed through SelectedCode
        /// and SelectedDescription.
        /// </summary>
        object _callback;
        /// <summary>
        /// Search type kept for later searches from the button and the Enter key, and for choosing
        /// the setter in SetItemValue.
        /// </summary>
        string _Type;
        /// <summary>
        /// Connection string shared by the search configuration service and by every Dao that the
        /// Get* methods create.
        /// </summary>
        string connStr;
        private SearchConfigurationService _searchConfigService;
        /// <summary>
        /// Set on every row selection before either return path is taken, so a caller of ShowDialog
        /// can read it after the dialog returns.
        /// </summary>
        public string SelectedCode { get; set; }
        public string SelectedDescription { get; set; }
        public MasterSearch( string Type, string SearchName, object callback)
        {
            
            // InitializeComponent must run first because the Focus call and GetData both touch
            // txtSearch and dgMaster.
            InitializeComponent();
            txtSearch.Focus();
            DataBaseConnection dataBase = new DataBaseConnection();
            connStr = dataBase.GetSQLConnectionString();

            // connStr and this service must exist before GetData runs, since GetData reads both.
            // _Type and _callback are assigned afterwards, which works only because the first
            // search uses the Type parameter rather than _Type.
            _searchConfigService = new SearchConfigurationService(connStr);
            GetData(Type, SearchName);
            // Puts the initial search text in the box, so a later Enter or button press repeats
            // that search unless the user edits it.
            txtSearch.Text = SearchName;
            _callback = callback;
            _Type = Type;
        }
      

        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter starts a search; every other key is left to normal text entry.
            if (e.Key != Key.Return)
                return;
            else
                GetData(_Type, txtSearch.Text);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            GetData(_Type, txtSearch.Text);
        }
        /// <summary>
        /// Replaces the grid's ItemsSource with the rows for Type, filtered by SearchName. Example:
        /// Type "Customers" with an empty SearchName and no dynamic configuration goes to
        /// GetCustomers(""), which lists every customer as Code = CustomerCode and Description =
        /// Name.
        /// </summary>
        private void GetData(string Type, string SearchName)
        {
            // Primero intentar búsqueda dinámica
            if (_searchConfigService.IsSearchTypeConfigured(Type))
            {
                // A configured type takes priority over the hardcoded cases below. Configuring a
                // type such as "Customers" therefore changes what the grid shows without touching
                // this switch.
                dgMaster.ItemsSource = _searchConfigService.ExecuteDynamicSearch(Type, SearchName);
                return;
            }

            // Fallback a métodos hardcodeados existentes
            switch (Type)
            {
                case "Warehouses":
                    dgMaster.ItemsSource = GetWarehouse(SearchName);
                    break;

                case "Customers":
                    dgMaster.ItemsSource = GetCustomers(SearchName);
                    break;
                case "Sellers":
                    dgMaster.ItemsSource = GetSellers(SearchName);
                    break;
                case "Instances":
                    dgMaster.ItemsSource = GetInstance(SearchName);

                    break;
                case "Users":
                    dgMaster.ItemsSource = GetUsers(SearchName);

                    break;
                case "Providers":
                    dgMaster.ItemsSource = GetProviders(SearchName);

                    break;
                case "Ref":
                    dgMaster.ItemsSource = GetRef(SearchName);

                    break;
                default:
                    // A type that is neither configured nor listed leaves the grid empty instead
                    // of keeping rows from an earlier search.
                    dgMaster.ItemsSource = new List<ItemDataGrid>();
                    break;
            }
        }

        /// <summary>
        /// Like the other Get* methods, this builds a fresh Dao, repository and service on each
        /// call. SearchName must be non-null because its Length is read, and an empty string lists
        /// every warehouse instead of filtering.
        /// </summary>
        public List<ItemDataGrid> GetWarehouse(string SearchName)
        {
            var warehouseDao = new WarehouseDao(connStr);
            var warehouseRepository = new WarehouseRepository(warehouseDao);
            var warehouseService = new WarehouseService(warehouseRepository);
            List<Warehouses> warehouses = new List<Warehouses>();
            if (SearchName.Length > 0)
            {
                warehouses = warehouseService.GetWarehousesByName(SearchName);
            }
            else
            {
                warehouses = warehouseService.GetAllWarehouses();
            }
       
            // Turns each record into the grid's two-column shape; the other Get* methods do the
            // same with their own code and name fields.
            return warehouses.Select(a => new ItemDataGrid
            {
                Code = a.WarehouseCode,
                Description = a.Description
            }).ToList();

        }
        public List<ItemDataGrid> GetUsers(string SearchName)
        {
            var Dao = new UsersDao(connStr);
            var Repository = new UsersRepository(Dao);
            var Service = new UsersService(Repository);
            List<Users> users = new List<Users>();
            if (SearchName.Length > 0)
            {
                users = Service.GetUsersByName(SearchName);
            }
            else
            {
                users = Service.GetUsers();
            }

            return users.Select(a => new ItemDataGrid
            {
                Code = a.UserCode,
                Description = a.UserName
            }).ToList();

        }
        public List<ItemDataGrid> GetCustomers(string SearchName)
        {
            var customerDao = new CustomersDao(connStr);
            var customerRepository = new CustomersRepository(customerDao);
            var customerService = new CustomersServices(customerRepository);
            List<Customers> customers = new List<Customers>();
            if (SearchName.Length > 0)
            {
                customers = customerService.GetCustomersByName(SearchName);
            }
            else
            {
                customers = customerService.GetAllCustomers();
            }
            return customers.Select(a => new ItemDataGrid
            {
                Code = a.CustomerCode,
                Description = a.Name
            }).ToList();

        }

        public List<ItemDataGrid> GetSellers(string SearchName)
        {
            var sellerDao = new SellerDao(connStr);
            var sellerRepository = new SellerRepository(sellerDao);
            var sellerService = new SellerService(sellerRepository);
            List<Ralvenor.Infrastructure.Models.Seller> Seller = new List<Ralvenor.Infrastructure.Models.Seller>();
            if (SearchName.Length > 0)
            {
                Seller = sellerService.GetSellerByName(SearchName);
            }
            else
            {
                Seller = sellerService.GetAllSeller();
            }
            return Seller.Select(a => new ItemDataGrid
            {
                Code = a.SellerCode,
                Description = a.Name
            }).ToList();

        }

        public List<ItemDataGrid> GetProviders(string SearchName)
        {
            var providerDao = new ProviderDao(connStr);
            var providerRepository = new ProviderRepository(providerDao);
            var providerService = new ProviderService(providerRepository);
            List<Providers> Providers = new List<Providers>();
            if (SearchName.Length > 0)
            {
                Providers = providerService.GetProvidersByName(SearchName);
            }
            else
            {
                Providers = providerService.GetAllProviders();
            }
            // The provider code is converted with ToString to fill the string Code column, just as
            // IdInstance is in GetInstance.
            return Providers.Select(a => new ItemDataGrid
            {
                Code = a.ProviderCode.ToString(),
                Description = a.Name
            }).ToList();

        }
        public List<ItemDataGrid> GetInstance(string SearchName)
        {
            var instanceDao = new InstanceDao(connStr);
            var instanceRepository = new InstanceRepository(instanceDao);
            var instanceService = new InstanceService(instanceRepository);
            List<Instances> Instance = new List<Instances>();
            if (SearchName.Length > 0)
            {
                Instance = instanceService.GetInstancesByName(SearchName);
            }
            else
            {
                Instance = instanceService.GetAllInstances();
            }
            return Instance.Select(a => new ItemDataGrid
            {
                Code = a.IdInstance.ToString(),
                Description = a.NameInstance
            }).ToList();

        }

        /// <summary>
        /// References come back from the instance service as plain strings, so each string serves
        /// as both the code and the description of its row.
        /// </summary>
        public List<ItemDataGrid> GetRef(string SearchName)
        {
            var instanceDao = new InstanceDao(connStr);
            var instanceRepository = new InstanceRepository(instanceDao);
            var instanceService = new InstanceService(instanceRepository);
            List<string> refs = new List<string>();
            if (SearchName.Length > 0)
            {
                refs = instanceService.GetRefByName(SearchName);
            }
            else
            {
                refs = instanceService.GetAllRef();
            }
            return refs.Select(a => new ItemDataGrid
            {
                Code = a.ToString(),
                Description = a.ToString()
            }).ToList();

        }
        /// <summary>
        /// Both double-click and the select button end here. When nothing is selected, or the
        /// selected item is not an ItemDataGrid, the window stays open.
        /// </summary>
        private void dgMaster_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgMaster.SelectedItem == null)
                return;
            if (dgMaster.SelectedItem is ItemDataGrid selected)
            {
                string code = selected.Code;
                string description = selected.Description;
                SelectedCode = selected.Code;
                SelectedDescription = selected.Description;
                // Si el callback es null, solo retornar el resultado (patrón moderno)
                if (_callback == null)
                {
                    // WPF allows setting DialogResult only on a window opened with ShowDialog, and
                    // ShowDialog then returns true to the caller, which reads SelectedCode and
                    // SelectedDescription.
                    this.DialogResult = true;
                    this.Close();
                    return;
                }

                // Si hay callback, usar el patrón antiguo
                SetItemValue(code, description);
                this.Close();
            }
        }


        /// <summary>
        /// Passes null event args, which the handler never reads.
        /// </summary>
        private void btnSeleccionar_Click(object sender, RoutedEventArgs e) => dgMaster_MouseDoubleClick(sender, null);

        /// <summary>
        /// Sends the chosen pair to the IitemsSearch setter that matches _Type. Providers, and any
        /// type not listed, go through setCustomer. A callback that does not implement IitemsSearch
        /// gets nothing, although the caller still closes the window afterwards.
        /// </summary>
        private void SetItemValue(string code, string description)
        {
            if (_callback is IitemsSearch item)
            {
                switch (_Type)
                {
                    case "Warehouses":
                        item.setWarehouse(code, description);
                        break;
                    case "Customers":
                        item.setCustomer(code, description);
                        break;
                    case "Sellers":
                        item.setSeller(code, description);
                        break;
                    case "Instances":
                        item.setInstance(code, description);
                        break;
                    case "Users":
                        item.setUser(code, description);
                        break;
                    case "Providers":
                        item.setCustomer(code, description);
                        break;
                    case "Ref":
                        item.setRefe(code, description);
                        break;
                    default:
                        item?.setCustomer(code, description);
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Row model bound to dgMaster. The double-click handler acts only on rows of this type, so a
    /// search whose rows are not ItemDataGrid cannot return a selection.
    /// </summary>
    public class ItemDataGrid
    {

        public string Code { get; set; }
        public string Description { get; set; }
    }
}
