using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI
{
    /// <summary>
    /// Busca un documento de venta ya guardado (Documents) y lo vuelve a imprimir con el formato
    /// reports/&lt;Tipo&gt;.frx, en pantalla o en la impresora por defecto de Station.txt.
    /// </summary>
    public partial class ReprintingDocView : Window
    {
        private readonly string _connStr;
        private readonly DocumentService _docService;

        public ReprintingDocView()
        {
            InitializeComponent();
            _connStr = new DataBaseConnection().GetSQLConnectionString();
            _docService = new DocumentService(new DocumentRepository(new DocumentDao(_connStr)));
            LoadDocuments();
            TxtSearch.Focus();
        }

        private void LoadDocuments()
        {
            DgDocuments.ItemsSource = _docService.GetSales(TxtSearch.Text.Trim());
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e) => LoadDocuments();

        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                LoadDocuments();
                e.Handled = true;
            }
        }

        private void BtnScreen_Click(object sender, RoutedEventArgs e) => Reprint(true);
        private void BtnPrint_Click(object sender, RoutedEventArgs e) => Reprint(false);

        /// <summary>
        /// Same chain as the purchases' printDoc: the report gets DOC = type + number, goes to a PDF
        /// in temp/ and PrintHelper shows or prints it.
        /// </summary>
        private void Reprint(bool screen)
        {
            if (!(DgDocuments.SelectedItem is Document d))
            {
                MessageBox.Show("Seleccione un documento.", "Reimprimir", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                PrintDocument(_connStr, d, screen);
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al reimprimir: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Prints the document with reports/&lt;Tipo&gt;.frx to the default printer (or on screen); Total
        /// prints the document it saves through here too.
        /// </summary>
        public static void PrintDocument(string connStr, Document d, bool screen)
        {
            string pdf = "temp/" + d.Type + d.DocumentNumber + ".pdf";
            new FastReportHelper().GenerarPdf(connStr, "reports/" + d.Type + ".frx", pdf, new Dictionary<string, object> { { "DOC", d.Type + d.DocumentNumber } });
            new PrintHelper().ProcesarDocumentoPdf(pdf, screen, DefaultPrinter(), 1);
        }

        /// <summary>
        /// DefaultPrinter from Station.txt (key=value lines), null when missing.
        /// </summary>
        private static string DefaultPrinter()
        {
            if (!File.Exists("Station.txt"))
                return null;
            return File.ReadAllLines("Station.txt")
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && pair[0].Trim().Equals("DefaultPrinter", StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair[1].Trim())
                .LastOrDefault();
        }
    }
}
