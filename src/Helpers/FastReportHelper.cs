using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlClient;
using FastReport;
using FastReport.Data;
using FastReport.Export.PdfSimple;
using FastReport.Utils;
using PdfiumViewer;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Helpers
{
    internal class FastReportHelper
    {

        /// <summary>
        /// Genera un archivo PDF a partir de un reporte FR3/FRX con conexión SQL Server
        /// </summary>
        /// <param name="connectionString">Cadena de conexión SQL Server</param>
        /// <param name="reportPath">Ruta del archivo FR3/FRX</param>
        /// <param name="outputPath">Ruta donde se guardará el PDF generado</param>
        /// <param name="parameters">Diccionario de parámetros (opcional)</param>
        public void GenerarPdf(string connectionString, string reportPath, string outputPath, Dictionary<string, object> parameters = null)
        {
            // Config.EnableScriptSecurity is static, so switching it off here stays in effect for
            // every report prepared later in this process.
            using (Report report = new Report())
            {
                // Desactiva la seguridad de scripts del reporte
                FastReport.Utils.Config.EnableScriptSecurity = false;

                // Agrega conexión SQL Server en memoria
                RegisteredObjects.AddConnection(typeof(MsSqlDataConnection), "");
                var connection = new MsSqlDataConnection();
                report.Report.Dictionary.Connections.Add(connection);

                // Carga el reporte y configura conexión
                report.Load(reportPath);

                if (report.Dictionary.Connections.Count > 0)
                {
                    // Only the first connection stored in the report gets the given connection
                    // string. Any further connections keep the ones saved in the file.
                    var conn = report.Dictionary.Connections[0];
                    conn.ConnectionString = connectionString;
                }

                // Asigna parámetros si existen
                if (parameters != null)
                {
                    foreach (var param in parameters)
                    {
                        // A parameter that fails to set is written to the console and skipped, so
                        // the remaining ones are still applied.
                        try
                        {
                            report.SetParameterValue(param.Key, param.Value);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"No se pudo establecer el parámetro '{param.Key}': {ex.Message}");
                        }
                    }
                }

                // Aquí aplicás las optimizaciones
                ConfigureOptionsPerformance(report);

                // ImageQuality was set to 75 after the caller's values, so a caller-supplied
                // ImageQuality is overwritten.
                try
                {
                    report.Prepare();
                    using (PDFSimpleExport pdf = new PDFSimpleExport())
                    {
                        report.Export(pdf, outputPath);
                        
                    }
                }
                catch (Exception ex)
                {
                    // The failure is appended to Logs\log.txt, relative to the working directory,
                    // and then rethrown unchanged.
                    File.AppendAllText("Logs\\log.txt",
                        $"[{DateTime.Now}] Error al generar {Path.GetFileName(reportPath)}:\n{ex}\n\n");
                    throw;
                }
            }
        }

        /// <summary>
        /// Configura las optimizaciones recomendadas antes de procesar un reporte grande.
        /// </summary>
        private void ConfigureOptionsPerformance(Report report)
        {
            // Parámetro de calidad de imagen del reporte
            report.SetParameterValue("ImageQuality", 75);

            // No almacenar el reporte en los recursos
            report.StoreInResources = false;

        }

    }
}
