/*
 * Maintains supplier records in a WPF window: it reads every supplier through a service built over
 * a DAO and a repository, and keeps them in a master collection. A second collection is the one
 * bound to the grid, and it holds either all suppliers or those matching the search text.
 * Selecting a row copies its fields into the form and enables update and delete. Create and update
 * validate the form and reject a code already used by another supplier before calling the service,
 * and delete asks for confirmation first. The local collections change only after the service
 * reports success, or are reloaded when an update fails. Changes to the master list become visible
 * only once RefreshGrid or FilterProviders copies them into the bound collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Helpers;

namespace Ralvenor.UI.Master
{
    public partial class ProviderView : Window
    {
        /// <summary>
        /// Master list of every supplier read from the service; the search filter and the
        /// duplicate-code checks read this list, never the grid's collection.
        /// </summary>
        private ObservableCollection<Providers> providers;
        /// <summary>
        /// The grid's item source; RefreshGrid and FilterProviders rebuild it from providers with
        /// Clear and Add, so the grid keeps the same bound instance.
        /// </summary>
        private ObservableCollection<Providers> filteredProviders;
        /// <summary>
        /// Row last picked in the grid; update edits this object in place and delete removes it by
        /// reference, so it must be an instance held in providers.
        /// </summary>
        private Providers selectedProvider;

        // DAO y repositorio

        private DataBaseConnection _dbCnn;
        private ProviderDao dao;
        private ProviderRepository repository;
        private ProviderService service;

        /// <summary>
        /// The connection string feeds the DAO, the DAO feeds the repository and the repository
        /// feeds the service; InitializeData comes after InitializeComponent because it binds
        /// dgProviders.
        /// </summary>
        public ProviderView()
        {
            InitializeComponent();
            _dbCnn = new DataBaseConnection();
            dao = new ProviderDao(_dbCnn.GetSQLConnectionString());
            repository = new ProviderRepository(dao);
            service = new ProviderService(repository);

            InitializeData();

        }


        /// <summary>
        /// Both collections are created before the grid is bound, so later Clear and Add calls on
        /// filteredProviders reach the grid without rebinding.
        /// </summary>
        private void InitializeData()
        {
            // Inicializar colecciones


            providers = new ObservableCollection<Providers>();
            filteredProviders = new ObservableCollection<Providers>();


            dgProviders.ItemsSource = filteredProviders;
            LoadProviders();
            // RefreshGrid copies every loaded supplier, so the grid opens unfiltered.
            RefreshGrid();
        }


        /// <summary>
        /// Loads the rows from the service and replaces any cached list.
        /// </summary>
        private void LoadProviders()
        {
            // Clearing first means a reload, such as the one after a failed update, replaces the
            // edited objects instead of appending a second copy of each row.
            providers.Clear();
            var listaProveedores = service.GetAllProviders();

            foreach (var p in listaProveedores)
            {
                providers.Add(p);
            }
        }


        private void RefreshGrid()
        {
            // Ignores the search box and shows every supplier; only FilterProviders applies the
            // search text.
            filteredProviders.Clear();
            foreach (var prov in providers)
            {
                filteredProviders.Add(prov);
            }
        }



        // Buscar
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            FilterProviders();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterProviders();
        }


        private void FilterProviders()
        {
            // Trimming and lower-casing the query, and lower-casing each field below, make the
            // match case-insensitive: " acme " becomes "acme" and matches the name "ACME Corp".
            string searchText = txtSearch.Text.ToLower().Trim();
            filteredProviders.Clear();
            // An empty or whitespace-only query keeps every supplier. Otherwise a supplier is kept
            // if its code, RIF or name contains the text, and null fields count as no match
            // instead of throwing.
            var filtered = string.IsNullOrWhiteSpace(searchText)
                ? providers
                : providers.Where(p =>
                    (p.ProviderCode != null && p.ProviderCode.ToLower().Contains(searchText)) ||
                    (p.Rif != null && p.Rif.ToLower().Contains(searchText)) ||
                    (p.Name != null && p.Name.ToLower().Contains(searchText))
                );

            foreach (var p in filtered)
            {
                filteredProviders.Add(p);
            }
        }



        //Funcion para seleccionar un proveedor de la lista de grid

        private void DgProviders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, for example after ClearForm sets SelectedItem to null, the form
            // is emptied and both buttons are disabled; selectedProvider is left as it was.
            if (dgProviders.SelectedItem is Providers selected)
            {
                selectedProvider = selected;
                LoadProviderDetails(selected);

                btnUpdate.IsEnabled = true;
                btnDelete.IsEnabled = true;
            }
            else
            {
                ClearForm();
                btnUpdate.IsEnabled = false;
                btnDelete.IsEnabled = false;
            }
        }


        private void LoadProviderDetails(Providers provider)
        {
            txtProviderCode.Text = provider.ProviderCode;
            txtRif.Text = provider.Rif;
            txtName.Text = provider.Name;
            txtAddress.Text = provider.Address;
            txtPhone.Text = provider.Phone;

            // Hides error labels left by an earlier validation so they do not appear next to a
            // different supplier's data.
            ClearErrors();
        }




        // Crear    
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            // The duplicate check compares the trimmed input with stored codes by exact,
            // case-sensitive equality, so "ABC" and "abc" can both be created.
            if (!ValidateForm())
                return;

            // Verificar si el código ya existe
            if (providers.Any(p => p.ProviderCode == txtProviderCode.Text.Trim()))
            {
                ShowError(lblProviderCodeError, "El código del proveedor ya existe");
                return;
            }


            // Crear proveedor
            var newProvider = new Providers
            {
                ProviderCode = txtProviderCode.Text.Trim(),
                Rif = txtRif.Text.Trim(),
                Name = txtName.Text.Trim(),
                Address = txtAddress.Text.Trim(),
                Phone = txtPhone.Text.Trim(),
            };

            // The local list is updated only after CreateProvider succeeds; otherwise the grid
            // never shows the record.
            if (!service.CreateProvider(newProvider))
            {
                MessageBox.Show("Error al crear el proveedor", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The new object goes into the master list, and RefreshGrid then shows the full list
            // even if a search was active.
            providers.Add(newProvider);
            RefreshGrid();
            ClearForm();

            MessageBox.Show("Proveedor creado exitosamente", "Éxito",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }



        // Modificar 
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Also reached when the form is edited without a row having been picked.
            if (selectedProvider == null)
            {
                MessageBox.Show("Debe seleccionar un proveedor", "Advertencia",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // On the next check, excluding selectedProvider by reference lets a supplier keep its
            // own code, while another supplier with the same trimmed code blocks the change.
            if (!ValidateForm())
                return;

            // Verificar si el código ya existe en otro proveedor
            if (providers.Any(p => p.ProviderCode == txtProviderCode.Text.Trim() && p != selectedProvider))
            {
                ShowError(lblProviderCodeError, "El código del proveedor ya existe");
                return;
            }

            //actualiza los datos

            selectedProvider.ProviderCode = txtProviderCode.Text.Trim();
            selectedProvider.Rif = txtRif.Text.Trim();
            selectedProvider.Name = txtName.Text.Trim();
            selectedProvider.Address = txtAddress.Text.Trim();
            selectedProvider.Phone = txtPhone.Text.Trim();

            // The selected object is already changed here, before the service call; Items.Refresh
            // redraws the rows so the grid shows the new values.
            dgProviders.Items.Refresh();

            // When the update is not stored, the list is read again so it shows what is stored.
            if (!service.UpdateProvider(selectedProvider))
            {
                LoadProviders();
                RefreshGrid();
                MessageBox.Show("Error al actualizar el proveedor", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("Proveedor actualizado exitosamente", "Éxito",
                MessageBoxButton.OK, MessageBoxImage.Information);

        }



        // Eliminar 
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (selectedProvider == null)
            {
                MessageBox.Show("Debe seleccionar un proveedor", "Advertencia",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = MessageBox.Show(
                $"¿Está seguro de eliminar el proveedor '{selectedProvider.Name}'?",
                "Confirmar Eliminación",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // The supplier leaves the list only once the service has deleted it.
                var providerCode = selectedProvider.ProviderCode;
                // Deletion is keyed on the code taken from selectedProvider just before the call.
                if (!service.DeleteProvider(providerCode))
                {
                    MessageBox.Show("Error al eliminar el proveedor", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                providers.Remove(selectedProvider);
                RefreshGrid();
                ClearForm();
                // Resetting the selection makes the update and delete guards refuse until a new
                // row is picked.
                selectedProvider = null;
                btnUpdate.IsEnabled = false;
                btnDelete.IsEnabled = false;

                MessageBox.Show("Proveedor eliminado exitosamente", "Éxito",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }



        // Metodos de validacion
        private bool ValidateForm()
        {
            // Every field is checked without stopping at the first failure, so all errors show at
            // once; the result is false if any check fails.
            bool isValid = true;
            ClearErrors();

            // Validar código
            if (string.IsNullOrWhiteSpace(txtProviderCode.Text))
            {
                ShowError(lblProviderCodeError, "El código del proveedor es obligatorio");
                isValid = false;
            }
            else if (txtProviderCode.Text.Trim().Length < 3)
            {
                // Length is measured after trimming: " ab " counts as 2 characters and is
                // rejected.
                ShowError(lblProviderCodeError, "El código debe tener al menos 3 caracteres");
                isValid = false;
            }

            // Validar RIF
            if (string.IsNullOrWhiteSpace(txtRif.Text))
            {
                ShowError(lblRifError, "El RIF es obligatorio");
                isValid = false;
            }
            else if (!IsValidRif(txtRif.Text.Trim()))
            {
                // The RIF is trimmed but not upper-cased before the pattern check, so
                // "j-12345678-9" is rejected.
                ShowError(lblRifError, "Formato de RIF inválido (Ej: J-12345678-9)");
                isValid = false;
            }

            // Validar nombre
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowError(lblNameError, "El nombre es obligatorio");
                isValid = false;
            }
            else if (txtName.Text.Trim().Length < 3)
            {
                ShowError(lblNameError, "El nombre debe tener al menos 3 caracteres");
                isValid = false;
            }

            // Validar dirección

            if (string.IsNullOrWhiteSpace(txtAddress.Text))
            {
                ShowError(lblAddressError, "La dirección es obligatoria");
                isValid = false;
            }
            else if (txtAddress.Text.Trim().Length < 10)
            {
                // Address must reach 10 characters after trimming.
                ShowError(lblAddressError, "La dirección debe tener al menos 10 caracteres");
                isValid = false;
            }

            // Validar teléfono
            if (string.IsNullOrWhiteSpace(txtPhone.Text))
            {
                ShowError(lblPhoneError, "El teléfono es obligatorio");
                isValid = false;
            }
            else if (!IsValidPhone(txtPhone.Text.Trim()))
            {
                ShowError(lblPhoneError, "Formato de teléfono inválido (Ej: 0212-5551234 o 0414-1234567)");
                isValid = false;
            }

            return isValid;
        }



        private bool IsValidRif(string rif)
        {
            // Formato: J-12345678-9 o V-12345678-9 o E-12345678-9 o G-12345678-9
            var regex = new System.Text.RegularExpressions.Regex(@"^[VJEG]-\d{8}-\d$");
            // Requires one of the capitals V, J, E or G, a hyphen, exactly eight digits, a hyphen
            // and one digit: "J-12345678-9" passes, while "J-1234567-9" (seven digits) fails.
            return regex.IsMatch(rif);
        }


        private bool IsValidPhone(string phone)
        {
            // Formato: 0212-5551234 o 0414-1234567
            var regex = new System.Text.RegularExpressions.Regex(@"^0\d{3}-\d{7}$");
            // Requires a leading 0, three more digits, a hyphen and exactly seven digits:
            // "0414-1234567" passes, while "414-1234567" and "0414 1234567" fail.
            return regex.IsMatch(phone);
        }


        private void ShowError(TextBlock label, string message)
        {
            // Each field has its own label, so several errors can be shown together.
            label.Text = message;
            label.Visibility = Visibility.Visible;
        }


        private void ClearErrors()
        {
            lblProviderCodeError.Visibility = Visibility.Collapsed;
            lblRifError.Visibility = Visibility.Collapsed;
            lblNameError.Visibility = Visibility.Collapsed;
            lblAddressError.Visibility = Visibility.Collapsed;
            lblPhoneError.Visibility = Visibility.Collapsed;
        }


        private void ClearForm()
        {
            txtProviderCode.Clear();
            txtRif.Clear();
            txtName.Clear();
            txtAddress.Clear();
            txtPhone.Clear();

            ClearErrors();
            // Clearing the selection raises DgProviders_SelectionChanged, which empties the form
            // again and disables update and delete.
            dgProviders.SelectedItem = null;
        }
    }
}
