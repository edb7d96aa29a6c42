/*
 * Opens a PDF for viewing, or prints it silently, by starting a PDF viewer executable that must
 * sit in the application's base directory. The relative path is resolved against the current
 * working directory and checked first, so a missing file throws before any process starts.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ralvenor.Helpers
{
    public class PrintHelper
    {
        public void ProcesarDocumentoPdf(string rutaRelativa, bool abrirEnNavegador, string nombreImpresora, int nroCopias)
        {
            // Convertir a ruta absoluta desde ruta relativa
            string rutaAbsoluta = Path.GetFullPath(rutaRelativa);

            if (!File.Exists(rutaAbsoluta))
            {
                throw new FileNotFoundException("No se encontró el archivo PDF en la ruta: " + rutaAbsoluta);
            }

            if (abrirEnNavegador)
            {
                // Ruta al ejecutable de SumatraPdf
                String sumatraPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SumatraPDF-3.5.2-64.exe");

                var startInfo = new ProcessStartInfo
                {
                    FileName = sumatraPath,
                    Arguments = $"\"{rutaAbsoluta}\"",
                    UseShellExecute = false
                };

                 // Disposing the Process object only releases its handle; the viewer keeps running
                 // and this method returns without waiting for it.
                 Process.Start(startInfo)?.Dispose();
            }
            else
            {
                string sumatraPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SumatraPDF-3.5.2-64.exe");
                // Quotes are stripped from the printer name so it cannot close the quoted
                // -print-to argument early; a null name becomes empty.
                string impresora = (nombreImpresora ?? string.Empty).Replace("\"", string.Empty);

                // One process is started per copy, one after another, so a copy count of 0 or less
                // prints nothing.
                for (int i = 0; i < nroCopias; i++)
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = sumatraPath,
                        Arguments = $"-print-to \"{impresora}\" -silent \"{rutaAbsoluta}\"",
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false
                    };

                    using (Process proceso = Process.Start(startInfo))
                    {
                        // WaitForExit with a timeout does not stop the process; after 30 seconds
                        // the loop simply starts the next copy.
                        proceso?.WaitForExit(30000); // Espera hasta 30 segundos por copia
                    }
                }
            }
        }
    }
}
