using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using ClosedXML.Excel;
using Dapper;
using Ralvenor.Helpers;
using Ralvenor.UI.Master;

namespace Ralvenor.UI.Reports
{
    /// <summary>
    /// Pide los parámetros de un reporte y lo genera: .frx a PDF en el visor, .rtm por la
    /// PrnReports.dll del sistema, y definiciones .json/.xml a una hoja de cálculo.
    /// </summary>
    public class ReportManager
    {
        public void ShowReportParameters(string reportPath, string name, string description)
        {
            var values = AskParameters(reportPath, name, description);
            if (values == null)
                return;

            var dbCnn = new DataBaseConnection();
            if (Path.GetExtension(reportPath).ToLower() == ".rtm")
            {
                new RtmReportHelper().GenerarReporte(dbCnn.GetRTMConnectionString(), reportPath, parameters: values);
                return;
            }

            string pdfPath = TempFile(reportPath, ".pdf");
            new FastReportHelper().GenerarPdf(dbCnn.GetSQLConnectionString(), reportPath, pdfPath, values);
            new PdfViewerWindow(pdfPath).Show();
        }

        public void ShowExcelReport(string reportPath, string name, string description, string connectionString)
        {
            var values = AskParameters(reportPath, name, description);
            if (values == null)
                return;

            string file = ExportExcelReport(reportPath, values, connectionString);
            Process.Start(new ProcessStartInfo { FileName = file, UseShellExecute = true });
        }

        /// <summary>
        /// Ejecuta la consulta de la definición con los valores como parámetros (@Nombre) y escribe
        /// sus columnas en un .xlsx de la carpeta temporal; devuelve la ruta del archivo.
        /// </summary>
        public string ExportExcelReport(string definitionPath, Dictionary<string, object> values, string connectionString)
        {
            var definition = ExcelReportDefinitionReader.ReadFromFile(definitionPath);
            List<IDictionary<string, object>> rows;
            using (var conn = new SqlConnection(connectionString))
            {
                rows = conn.Query(definition.Query, new DynamicParameters(values)).Cast<IDictionary<string, object>>().ToList();
            }

            string file = TempFile(definitionPath, ".xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Reporte");
                for (int c = 0; c < definition.Columns.Count; c++)
                {
                    sheet.Cell(1, c + 1).Value = definition.Columns[c].Header;
                    for (int r = 0; r < rows.Count; r++)
                        sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(rows[r][definition.Columns[c].Field]);
                }
                workbook.SaveAs(file);
            }
            return file;
        }

        private static string TempFile(string reportPath, string extension) =>
            Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(reportPath) + DateTime.Now.ToString("yyyyMMddHHmmss") + extension);

        /// <summary>
        /// Abre el formulario de parámetros con sus búsquedas; null si el archivo no se pudo leer
        /// (la ventana ya se cerró) o si se canceló.
        /// </summary>
        private Dictionary<string, object> AskParameters(string reportPath, string name, string description)
        {
            var window = new ReportParametersWindow(reportPath, name, description)
            {
                OpenWarehouseSearch = () => new MasterSearch("Warehouses", "", null),
                OpenClientSearch = () => new MasterSearch("Customers", "", null),
                OpenProductSearch = () => new ItemsView("Search", "", null, "Todos"),
                OpenVendorSearch = () => new MasterSearch("Sellers", "", null),
                OpenSupplierSearch = () => new MasterSearch("Providers", "", null),
                OpenDocumentsSearch = () => new InvoiceSearchWindow(null),
                OpenInstancesSearch = () => new MasterSearch("Instances", "", null),
                OpenUserSearch = () => new MasterSearch("Users", "", null),
                OpenRefSearch = () => new MasterSearch("Ref", "", null),
                CreateDynamicSearch = type => new MasterSearch(type, "", null)
            };

            if (window.GetParameters() == null)
                return null;
            window.Owner = Application.Current?.MainWindow;
            return window.ShowDialog() == true ? window.ParameterValues : null;
        }
    }
}
