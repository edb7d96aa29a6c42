/*
 * Dialog for entering a positive decimal rate: it filters keystrokes so the box holds only digits
 * and one separator, turns commas into dots, and on confirm writes the rate to the FACTOR column
 * of COMPANY. The input handlers run before text reaches the box, TextChanged then rewrites the
 * text, and the click handler parses it with the invariant culture. That parse relies on the
 * comma-to-dot rewrite having already happened. The result is exposed through TasaActualizada and
 * Actualizado.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Ralvenor.UI.Master
{
    /// <summary>
    /// Interaction logic for FactorView.xaml
    /// </summary>
    public partial class FactorView : Window
    {
        Helpers.DataBaseConnection dbCnn;
        Helpers.DatabaseOperations dbOps;
        /// <summary>
        /// Holds the parsed rate only after a successful update; it stays 0 otherwise.
        /// </summary>
        public decimal TasaActualizada { get; private set; }
        /// <summary>
        /// Set true only after the database update returns, so callers can check it once the dialog
        /// closes.
        /// </summary>
        public bool Actualizado { get; private set; }

        public FactorView()
        {
            InitializeComponent();
            txtTasa.Focus();
            // Both helpers are built once per window and reused by the click handler for the
            // connection string and the update.
            dbOps = new Helpers.DatabaseOperations();
            dbCnn = new Helpers.DataBaseConnection();            
        }

        public void VentanaModificacionTasa(decimal tasaActual)
        {
            InitializeComponent();
            txtTasa.Text = tasaActual.ToString("0.00");
            txtTasa.Focus();
        }

        private void TxtTasa_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Acepta solo números y punto decimal
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[0-9.,]+$");
            // Rejects any typed chunk holding a character other than a digit, dot or comma; a
            // multi-character chunk must match as a whole.
            e.Handled = !regex.IsMatch(e.Text);

            // También valida manualmente para asegurar solo un punto decimal
            TextBox textBox = sender as TextBox;
            // Dots and commas count together as one separator, so with '3,5' already present,
            // typing '.' is blocked.
            if ((e.Text == "." || e.Text == ",") &&
                (textBox.Text.Contains(".") || textBox.Text.Contains(",")))
            {
                e.Handled = true;
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("^[0-9]*(?:\\.[0-9]*)?$");
            // Appends the new input at the end regardless of caret position, so '12' plus '.'
            // gives '12.' and matches, while '1.2' plus '.' gives '1.2.' and is rejected.
            var fullText = ((TextBox)sender).Text + e.Text;
            e.Handled = !regex.IsMatch(fullText);
        }

        private void TxtTasa_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Impide el uso de la tecla espacio
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TxtTasa_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reemplaza comas por puntos automáticamente 
            TextBox textBox = sender as TextBox;
            // Replace swaps characters one for one, so the length is unchanged and the saved caret
            // index stays valid; with '2,5' and the caret at 2, the result is '2.5' with the caret
            // still at 2.
            if (textBox != null && !string.IsNullOrEmpty(textBox.Text))
            {
                // Guardar posición actual del cursor
                int selectionStart = textBox.SelectionStart;

                // Reemplazar comas por puntos
                textBox.Text = textBox.Text.Replace(',', '.');

                // Restaurar posición del cursor
                textBox.SelectionStart = selectionStart;
            }
        }

        private void BtnActualizar_Click(object sender, RoutedEventArgs e)
        {
            // Validaciones
            if (string.IsNullOrWhiteSpace(txtTasa.Text))
            {
                MessageBox.Show("Por favor ingrese la tasa", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtTasa.Focus();
                return;
            }

            // Intentar convertir a decimal (las comas ya se reemplazaron por puntos)
            if (decimal.TryParse(txtTasa.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal tasa))
            {
                // Invariant parsing reads '1.25' as 1.25 whatever the system locale; zero or below
                // is refused and left selected for retyping.
                if (tasa <= 0)
                {
                    MessageBox.Show("La tasa debe ser mayor a cero", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtTasa.SelectAll();
                    txtTasa.Focus();
                    return;
                }

                // Guardar y cerrar
                TasaActualizada = tasa;
               //actualizar campo en la base Factor
                dbOps.ExecuteQuery(dbCnn.GetSQLConnectionString(),
                    "UPDATE COMPANY SET FACTOR = " + tasa.ToString(CultureInfo.InvariantCulture));
                // Actualizado and DialogResult are set only after ExecuteQuery returns, so an
                // exception there leaves both unchanged and the window open.
                Actualizado = true;
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // Reached when the text does not parse as a number, for example a lone '.'.
                MessageBox.Show("Por favor ingrese un valor numérico válido", "Validación", MessageBoxButton.OK, MessageBoxImage.Error);
                txtTasa.SelectAll();
                txtTasa.Focus();
            }
        }


    }
}
