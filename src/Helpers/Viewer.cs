/*
 * Creating a Viewer launches the SumatraPDF executable from the application's base directory on
 * the given PDF, without waiting for it to exit.
 */
using System;

namespace Ralvenor.Helpers
{
    internal class Viewer
    {
        public Viewer(string pdfPath)
        {
            AbrirPdfConNavegador(pdfPath);
        }

        private void AbrirPdfConNavegador(string pdfPath)
        {
            string sumatraPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SumatraPDF-3.5.2-64.exe");
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = sumatraPath,
                // Argumentos: ruta del PDF
                Arguments = $"\"{pdfPath}\"",
                UseShellExecute = false
            };

            System.Diagnostics.Process.Start(startInfo);
        }
    }
}
