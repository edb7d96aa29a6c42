/*
 * Modal dialog that collects the quantity, unit, scrap and notes for one material. The caller
 * reads the properties after ShowDialog returns true. If the dialog is cancelled, they keep their
 * defaults.
 */
using System.Windows;

namespace Ralvenor.UI.Master
{
    /// <summary>
    /// Pide la cantidad, unidad, merma y notas de un material de la lista de materiales.
    /// </summary>
    public partial class BOMQuantityDialog : Window
    {
        public decimal Quantity { get; private set; }
        public string Unit { get; private set; }
        public decimal Scrap { get; private set; }
        public string Notes { get; private set; }

        public BOMQuantityDialog(string material, string description)
        {
            InitializeComponent();
            TxtMaterial.Text = material;
            TxtDescription.Text = description;
            TxtQuantity.Focus();
            TxtQuantity.SelectAll();
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Parsing uses the current culture. For example, "0" or "abc" shows the warning and
            // keeps the dialog open.
            if (!decimal.TryParse(TxtQuantity.Text, out decimal quantity) || quantity <= 0)
            {
                MessageBox.Show("Ingrese una cantidad mayor que cero.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtQuantity.Focus();
                return;
            }

            // Scrap is optional: text that does not parse leaves scrap at 0 instead of blocking
            // the save.
            decimal.TryParse(TxtScrap.Text, out decimal scrap);
            Quantity = quantity;
            Unit = TxtUnit.Text?.Trim();
            Scrap = scrap;
            Notes = TxtNotes.Text?.Trim();
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
