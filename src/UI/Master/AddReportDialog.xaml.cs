/*
 * Collects one report menu entry in a modal window and returns it to the caller through Result.
 * The browse button fills the path box from a file picker. The save button validates the boxes and
 * builds the ReportMenu. Either button ends the dialog by setting DialogResult, so a caller checks
 * ShowDialog's return value before reading Result.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.UI.Master
{
    public partial class AddReportDialog : Window
    {
        /// <summary>
        /// Stays null unless save passes validation; it is assigned just before DialogResult
        /// becomes true.
        /// </summary>
        public ReportMenu Result { get; private set; }
        private readonly string _userCode;

        public AddReportDialog(string userCode)
        {
            InitializeComponent();
            _userCode = userCode;
            TxtHeaderUser.Text = "Usuario: " + userCode;
        }

        private void BtnBrowsePath_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists only restricts the picker, and the path box can still be typed by
            // hand, so save only checks that a path is non-empty.
            var dialog = new OpenFileDialog
            {
                Title = "Seleccionar Reporte",
                Filter = "Reportes (*.frx)|*.frx|Todos los archivos (*.*)|*.*",
                CheckFileExists = true,
            };

            if (dialog.ShowDialog() == true)
            {
                TxtPath.Text = dialog.FileName;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in form order; the first empty required field gets focus and stops the
            // save.
            string menu = TxtMenu.Text?.Trim();
            string name = TxtName.Text?.Trim();
            string type = TxtType.Text?.Trim();
            string path = TxtPath.Text?.Trim();
            string desc = TxtDescription.Text?.Trim();

            if (string.IsNullOrEmpty(menu))
            {
                MessageBox.Show("Ingrese el menú al que pertenece el reporte.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtMenu.Focus();
                return;
            }

            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Ingrese el nombre del reporte.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtName.Focus();
                return;
            }

            if (string.IsNullOrEmpty(path))
            {
                MessageBox.Show("Ingrese o seleccione la ruta del reporte.", "Validación", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtPath.Focus();
                return;
            }

            // ?? replaces only null, so a blank type or description box stores an empty string
            // rather than the fallback; entries made here always get IsDb false.
            Result = new ReportMenu
            {
                Menu = menu,
                Name = name,
                Type = type ?? "Report",
                Path = path,
                Description = desc ?? string.Empty,
                IsDb = false
            };

            DialogResult = true;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
