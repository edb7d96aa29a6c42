/*
 * Shows a dialog where an item's three sale prices are edited in pairs, each price without tax
 * beside its price with tax, and saves them together with a new cost. The constructor fills the
 * item details and loads the stored prices. Each TextChanged handler recomputes the other box of
 * its pair, and a shared isUpdating flag stops the two boxes from rewriting each other. Saving
 * first validates all six boxes, then writes the cost through ItemsService and the six prices with
 * one SQL UPDATE. After the window closes, the caller reads PricesSaved or DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Purchases
{
    public partial class PriceUpdateWindow : Window
    {
        private readonly ItemsService _itemsService;
        private readonly string _itemCode;
        private readonly decimal _newCost;
        /// <summary>
        /// Set only after both the item update and the price UPDATE succeed, and exposed through
        /// PricesSaved.
        /// </summary>
        private bool _pricesSaved = false;
        /// <summary>
        /// Multiplier between a price without tax and its price with tax: 100.00 becomes 116.00,
        /// and 116.00 divides back to 100.00.
        /// </summary>
        private const decimal IMPUESTO = 1.16m;
        /// <summary>
        /// Shared by all six boxes. While a handler writes the other box of a pair, that box's
        /// TextChanged fires and returns at once instead of writing back.
        /// </summary>
        private bool isUpdating = false;
        private bool _isCreatingNew = false;

        public bool PricesSaved => _pricesSaved;

        public PriceUpdateWindow(ItemsService itemsService, string itemCode, string itemDescription, decimal newCost)
        {
            InitializeComponent();
            _itemsService = itemsService;
            _itemCode = itemCode;
            _newCost = newCost;

            // Both calls need the controls that InitializeComponent creates, so they must come
            // after it.
            LoadProductInfo(itemDescription);
            LoadCurrentPrices();
        }

        private void LoadProductInfo(string description)
        {
            txtProductCode.Text = _itemCode;
            txtProductDescription.Text = description;
            txtNewCost.Text = _newCost.ToString();
        }

        private void TxtPriceRef1_TextChanged(object sender, TextChangedEventArgs e)
        {
            PriceWithTaxChanged(txtPrecio1, txtPrecioRef1);
        }
        private void TxtPriceRef2_TextChanged(object sender, TextChangedEventArgs e)
        {
            PriceWithTaxChanged(txtPrecio2, txtPrecioRef2);
        }

        private void TxtPriceRef3_TextChanged(object sender, TextChangedEventArgs e)
        {
            PriceWithTaxChanged(txtPrecio3, txtPrecioRef3);
        }

        private void TxtPrice1_TextChanged(object sender, TextChangedEventArgs e)
        {
            PriceChanged(txtPrecio1, txtPrecioRef1);
        }
        private void TxtPrice2_TextChanged(object sender, TextChangedEventArgs e)
        {
            PriceChanged(txtPrecio2, txtPrecioRef2);
        }

        private void TxtPrice3_TextChanged(object sender, TextChangedEventArgs e)
        {
            PriceChanged(txtPrecio3, txtPrecioRef3);
        }

        /// <summary>
        /// Recomputes the with-tax box from the box without tax, rounded to two decimals. Text that
        /// is not empty and does not parse, such as "1.2.", leaves the other box as it was.
        /// </summary>
        private void PriceChanged(TextBox txtprice, TextBox txtPriceTax)
        {
            if (isUpdating) return;

            if (decimal.TryParse(txtprice.Text, out decimal price))
            {
                isUpdating = true;
                decimal priceTax = price * IMPUESTO;
                txtPriceTax.Text = priceTax.ToString("F2");
                isUpdating = false;
            }
            else if (string.IsNullOrWhiteSpace(txtprice.Text))
            {
                isUpdating = true;
                txtPriceTax.Text = "";
                isUpdating = false;
            }
        }

        /// <summary>
        /// Works the other way from PriceChanged. Because the guard stops the reverse step, a pair
        /// can stay slightly off: typing 10 gives 10 / 1.16 = 8.6206..., shown as 8.62, while the
        /// with-tax box keeps 10, and BtnSave stores both shown values.
        /// </summary>
        private void PriceWithTaxChanged(TextBox txtprice, TextBox txtPriceTax)
        {
            if (isUpdating) return;
            if (decimal.TryParse(txtPriceTax.Text, out decimal priceTax))
            {
                isUpdating = true;
                decimal price = priceTax / IMPUESTO;
                txtprice.Text = price.ToString("F2");
                isUpdating = false;
            }
            else if (string.IsNullOrWhiteSpace(txtPriceTax.Text))
            {
                isUpdating = true;
                txtprice.Text = "";
                isUpdating = false;
            }
        }

        private void LoadCurrentPrices()
        {
            try
            {
                // A null item or an exception leaves the boxes as the window created them.
                var item = _itemsService.GetItemsById(_itemCode);
                if (item != null)
                {
                    // Los precios con impuesto se llenan por los TextChanged de estas cajas.
                    txtPrecio1.Text = item.Price1.ToString("F2");
                    txtPrecio2.Text = item.Price2.ToString("F2");
                    txtPrecio3.Text = item.Price3.ToString("F2");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar precios: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Validation ensures the six decimal.Parse calls below only see text that TryParse has
            // already accepted.
            if (!ValidatePrices())
                return;

            try
            {
                var item = _itemsService.GetItemsById(_itemCode);

               
                // When the item is not found, nothing is saved, no message is shown and the window
                // stays open.
                if (item != null)
                {
                    // UpdateItems writes the cost; the prices entered, with and without tax, go to
                    // SAPROD's Precio1..3 and PrecioI1..3, where the items are read from.
                    item.Cost = _newCost;
                    // The && skips the SQL UPDATE when UpdateItems returns false. The UPDATE
                    // counts as done only if it changed at least one row with this CodProd.
                    bool success = _itemsService.UpdateItems(item)
                        && new DatabaseOperations().ExecuteNonQuery(new DataBaseConnection().GetSQLConnectionString(),
                            "UPDATE SAPROD SET Precio1 = @P1, Precio2 = @P2, Precio3 = @P3, PrecioI1 = @PI1, PrecioI2 = @PI2, PrecioI3 = @PI3 WHERE CodProd = @Code",
                            new
                            {
                                P1 = decimal.Parse(txtPrecio1.Text), P2 = decimal.Parse(txtPrecio2.Text), P3 = decimal.Parse(txtPrecio3.Text),
                                PI1 = decimal.Parse(txtPrecioRef1.Text), PI2 = decimal.Parse(txtPrecioRef2.Text), PI3 = decimal.Parse(txtPrecioRef3.Text),
                                Code = _itemCode
                            }) > 0;

                    if (success)
                    {
                        _pricesSaved = true;
                        MessageBox.Show("Precios actualizados correctamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // makes ShowDialog return true.
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Error al actualizar los precios.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, including a parse or database error, is reported here and the
                // window stays open so the user can try again.
                MessageBox.Show($"Error al guardar: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool ValidatePrices()
        {
            // All six boxes must parse, because either box of a pair can be edited by hand, not
            // only derived from its partner.
            if (!decimal.TryParse(txtPrecio1.Text, out _) ||
                !decimal.TryParse(txtPrecioRef1.Text, out _) ||
                !decimal.TryParse(txtPrecio2.Text, out _) ||
                !decimal.TryParse(txtPrecioRef2.Text, out _) ||
                !decimal.TryParse(txtPrecio3.Text, out _) ||
                !decimal.TryParse(txtPrecioRef3.Text, out _))
            {
                MessageBox.Show("Todos los campos de precio deben contener valores numéricos válidos.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves PricesSaved false, so the caller knows nothing was stored.
            this.DialogResult = false;
            this.Close();
        }

        private void NumberValidation(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Checks only the text being typed. Each input must be digits or dots, so a minus sign
            // or a comma is rejected, while several dots in one box still pass here and are caught
            // later by TryParse.
            var regex = new System.Text.RegularExpressions.Regex("^[0-9.]+$");
            e.Handled = !regex.IsMatch(e.Text);
        }
    }
}
