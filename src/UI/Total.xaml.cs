using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI
{
    /// <summary>
    /// Totaliza el documento de Sales: muestra sus montos, toma el pago en efectivo y a crédito,
    /// lo guarda con sus líneas, avanza el correlativo del tipo y limpia la pantalla de ventas.
    /// </summary>
    public partial class Total : Window
    {
        private readonly Document _document;
        private readonly Sales _sales;
        private readonly DocumentService _docService;
        private readonly string _connStr = new DataBaseConnection().GetSQLConnectionString();
        // El total como se muestra (N2 redondea 0,005 hacia arriba); el efectivo y el crédito se miden con él.
        private readonly decimal _total;
        private readonly CultureInfo _culture = new CultureInfo("es-EC");

        public Total(Document document, Sales sales)
        {
            InitializeComponent();
            _document = document;
            _sales = sales;
            _docService = new DocumentService(new DocumentRepository(new DocumentDao(_connStr)));
            _total = Math.Round(document.Total, 2, MidpointRounding.AwayFromZero);

            TxtDocument.Text = document.Type + " " + document.DocumentNumber + " - " + document.Descrip;
            TxtTaxBase.Text = document.TaxBase.ToString("N2", _culture);
            TxtTaxAmount.Text = document.TaxAmount.ToString("N2", _culture);
            TxtExempt.Text = document.Exempt.ToString("N2", _culture);
            TxtTotal.Text = document.Total.ToString("N2", _culture);
            // Por defecto todo se paga en efectivo; lo que falte queda a crédito.
            TxtCash.Text = document.Total.ToString("N2", _culture);
            TxtCash.Focus();
        }

        /// <summary>
        /// Efectivo leído con la cultura de los montos; null si no es un monto entre 0 y el total.
        /// </summary>
        private decimal? ReadCash()
        {
            if (decimal.TryParse(TxtCash.Text, NumberStyles.Number, _culture, out decimal cash) && cash >= 0 && cash <= _total)
                return cash;
            return null;
        }

        private void TxtCash_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal? cash = ReadCash();
            TxtCredit.Text = cash.HasValue ? (_total - cash.Value).ToString("N2", _culture) : "";
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            decimal? cash = ReadCash();
            if (!cash.HasValue)
            {
                MessageBox.Show("El efectivo debe ser un monto entre 0 y el total.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Lo pagado a crédito queda como saldo pendiente del documento.
            _document.Cash = cash.Value;
            _document.Credit = _total - cash.Value;
            _document.Balance = _document.Credit;

            if (_docService.AddDocumentCom(_document))
            {
                _docService.AdvanceCorrelative(_document.Type);
                _sales.Clear();
                // Imprime lo guardado como Reimprimir, en la impresora por defecto de la estación.
                try
                {
                    ReprintingDocView.PrintDocument(_connStr, _document, false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error al imprimir: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                Close();
            }
            else
            {
                MessageBox.Show("Error al guardar el documento.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
