/*
 * Lets the user pick a printer, page size, resolution, orientation and fit option, and writes the
 * choices into the PrintConfig object it was given. On load it fills the printer and page-size
 * lists, then copies the saved values into the controls. Choosing a preset page size fills and
 * locks the width and height boxes, while "Custom" unlocks them. OK validates the inputs, writes
 * every field back into the same object and closes with DialogResult true. Cancel closes without
 * changing anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralvenor.UI.Reports
{
    public partial class PrintOptionsWindow : Window
    {
        /// <summary>
        /// Holds the same instance the caller passed in, so changes made on OK are visible to the
        /// caller through either reference.
        /// </summary>
        public PrintConfig PrintConfig { get; private set; }

        public PrintOptionsWindow(PrintConfig config)
        {
            InitializeComponent();
            this.PrintConfig = config;
            
            this.Loaded += PrintOptionsWindow_Loaded;
        }

        /// <summary>
        /// Page sizes load before the saved values so that txtWidth and txtHeight end up with the
        /// config's millimetres rather than the preset's.
        /// </summary>
        private void PrintOptionsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadPrinters();
            LoadPageSizes();
            LoadConfigValues();
        }

        /// <summary>
        /// Selects the saved printer when it is installed, otherwise the system default. If neither
        /// name is in the list, the combo stays unselected and validation later asks for a printer.
        /// </summary>
        private void LoadPrinters()
        {
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                cmbPrinters.Items.Add(printer);
            }
            
            if (cmbPrinters.Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(PrintConfig.PrinterName) && cmbPrinters.Items.Contains(PrintConfig.PrinterName))
                {
                    cmbPrinters.SelectedItem = PrintConfig.PrinterName;
                }
                else
                {
                    string defaultPrinter = new System.Drawing.Printing.PrinterSettings().PrinterName;
                    cmbPrinters.SelectedItem = defaultPrinter;
                }
            }
        }

        private void LoadPageSizes()
        {
            var pageSizes = new[]
            {
                new { Name = "A4 (210 x 297 mm)", Tag = "A4" },
                new { Name = "A3 (297 x 420 mm)", Tag = "A3" },
                new { Name = "Letter (216 x 279 mm)", Tag = "Letter" },
                new { Name = "Legal (216 x 356 mm)", Tag = "Legal" },
                new { Name = "Personalizado", Tag = "Custom" }
            };

            foreach (var size in pageSizes)
            {
                var item = new ComboBoxItem { Content = size.Name, Tag = size.Tag };
                cmbPageSize.Items.Add(item);
            }

            // Starts on the saved PageSizeName (A4 when it is not listed), so a custom size keeps
            // its boxes unlocked.
            cmbPageSize.SelectedItem = cmbPageSize.Items.Cast<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Tag == PrintConfig.PageSizeName) ?? cmbPageSize.Items[0];
        }

        private void LoadConfigValues()
        {
            txtWidth.Text = PrintConfig.PageWidthMm.ToString();
            txtHeight.Text = PrintConfig.PageHeightMm.ToString();

            string dpiValue = PrintConfig.Dpi.ToString();
            // A DPI not in the list (150, 300, 600) leaves nothing selected, and validation then
            // asks for one.
            foreach (ComboBoxItem item in cmbDpi.Items)
            {
                if (item.Content.ToString() == dpiValue)
                {
                    cmbDpi.SelectedItem = item;
                    break;
                }
            }

            cmbOrientation.SelectedIndex = PrintConfig.IsLandscape ? 1 : 0;
            chkFitToPage.IsChecked = PrintConfig.FitToPage;
        }

        /// <summary>
        /// Preset sizes overwrite the boxes with whole-millimetre values and lock them, so Letter
        /// is 216×279 here. "Custom" only unlocks the boxes and keeps whatever numbers they already
        /// hold.
        /// </summary>
        private void CmbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPageSize.SelectedItem is ComboBoxItem item)
            {
                string sizeTag = item.Tag.ToString();
                
                switch (sizeTag)
                {
                    case "A4":
                        txtWidth.Text = "210";
                        txtHeight.Text = "297";
                        txtWidth.IsEnabled = false;
                        txtHeight.IsEnabled = false;
                        break;
                    case "A3":
                        txtWidth.Text = "297";
                        txtHeight.Text = "420";
                        txtWidth.IsEnabled = false;
                        txtHeight.IsEnabled = false;
                        break;
                    case "Letter":
                        txtWidth.Text = "216";
                        txtHeight.Text = "279";
                        txtWidth.IsEnabled = false;
                        txtHeight.IsEnabled = false;
                        break;
                    case "Legal":
                        txtWidth.Text = "216";
                        txtHeight.Text = "356";
                        txtWidth.IsEnabled = false;
                        txtHeight.IsEnabled = false;
                        break;
                    case "Custom":
                        txtWidth.IsEnabled = true;
                        txtHeight.IsEnabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Validation runs first so that the Parse calls and the DPI cast below cannot fail. The
        /// page-size cast relies on LoadPageSizes always leaving an entry selected.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateInputs())
                return;

            PrintConfig.PrinterName = cmbPrinters.SelectedItem?.ToString() ?? "";
            PrintConfig.PageSizeName = ((ComboBoxItem)cmbPageSize.SelectedItem).Tag.ToString();
            PrintConfig.PageWidthMm = double.Parse(txtWidth.Text);
            PrintConfig.PageHeightMm = double.Parse(txtHeight.Text);
            
            var selectedDpiItem = (ComboBoxItem)cmbDpi.SelectedItem;
            PrintConfig.Dpi = int.Parse(selectedDpiItem.Content.ToString());
            
            PrintConfig.IsLandscape = cmbOrientation.SelectedIndex == 1;
            PrintConfig.FitToPage = chkFitToPage.IsChecked == true;

            // Setting DialogResult to true is what makes the caller's ShowDialog return true and
            // start printing.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure with a warning. Width and height must
        /// parse and be above zero, so "0", "-5" and "abc" are all rejected.
        /// </summary>
        private bool ValidateInputs()
        {
            if (cmbPrinters.SelectedItem == null)
            {
                MessageBox.Show("Seleccione una impresora.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (cmbDpi.SelectedItem == null)
            {
                MessageBox.Show("Seleccione una resolución.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!double.TryParse(txtWidth.Text, out double width) || width <= 0)
            {
                MessageBox.Show("El ancho debe ser un número válido mayor que 0.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (!double.TryParse(txtHeight.Text, out double height) || height <= 0)
            {
                MessageBox.Show("El alto debe ser un número válido mayor que 0.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false to ShowDialog, and the config is left as it was when the dialog opened.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
