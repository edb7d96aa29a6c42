/*
 * Window for creating a customer. It opens with the code supplied by the caller and requires both
 * code and name. It saves through a service built on the SQL connection string, then hands the
 * code and name back to the caller and closes with DialogResult true. If the save throws, the
 * window stays open with the message so the user can correct the data and retry.
 */
using System;
using System.Windows;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Master.Clients
{
    /// <summary>
    /// Crea un cliente nuevo y devuelve su código y nombre a la ventana que lo pidió.
    /// </summary>
    public partial class CustomersView : Window
    {
        /// <summary>
        /// May be null; the customer is then saved without being reported back to any window.
        /// </summary>
        private readonly IitemsSearch _caller;
        private readonly CustomersServices _customersService;

        public CustomersView(string code, IitemsSearch caller)
        {
            InitializeComponent();
            _caller = caller;
            // The service chain is built here rather than injected, so each window creates its own
            // repository and DAO from the current connection string.
            _customersService = new CustomersServices(new CustomersRepository(new CustomersDao(new DataBaseConnection().GetSQLConnectionString())));
            TxtCode.Text = code;
            TxtName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only code and name are required. Every field is trimmed when saved, and text of only
            // spaces counts as empty here.
            if (string.IsNullOrWhiteSpace(TxtCode.Text) || string.IsNullOrWhiteSpace(TxtName.Text))
            {
                MessageBox.Show("El código y el nombre son obligatorios.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var customer = new Customers
            {
                CustomerCode = TxtCode.Text.Trim(),
                Name = TxtName.Text.Trim(),
                Address = TxtAddress.Text.Trim(),
                Phone = TxtPhone.Text.Trim(),
                State = TxtState.Text.Trim(),
                City = TxtCity.Text.Trim(),
                Municipality = TxtMunicipality.Text.Trim(),
                Urbanization = TxtUrbanization.Text.Trim(),
                Street = TxtStreet.Text.Trim(),
                House = TxtHouse.Text.Trim()
            };

            try
            {
                _customersService.AddCustomer(customer);
                // Runs only after AddCustomer returns without throwing, so the caller never
                // receives a customer that failed to save.
                _caller?.setCustomer(customer.CustomerCode, customer.Name);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al guardar el cliente: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
