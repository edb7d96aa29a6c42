/*
 * Shows every page of one PDF file in a stacked list and can save a copy of the file or print it.
 * PrintConfig carries the printer, page size, resolution, orientation and fit settings between
 * this window and the print options dialog. PdfViewerWindow loads the file once the window has
 * loaded and keeps the document open for printing until it closes. Printing renders each page on
 * demand inside the PrintPage callback, either fitted to the printable area or at the configured
 * paper size.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using PdfiumViewer;

namespace Ralvenor.UI.Reports
{
    /// <summary>
    /// Default settings are A4 portrait at 300 DPI, fitted to the page, with no printer name.
    /// </summary>
    public class PrintConfig
    {
        public string PrinterName { get; set; }
        public string PageSizeName { get; set; }
        public double PageWidthMm { get; set; }
        public double PageHeightMm { get; set; }
        public int Dpi { get; set; }
        public bool IsLandscape { get; set; }
        public bool FitToPage { get; set; }

        public PrintConfig()
        {
            PrinterName = "";
            PageSizeName = "A4";
            PageWidthMm = 210;
            PageHeightMm = 297;
            Dpi = 300;
            IsLandscape = false;
            FitToPage = true;
        }
    }

    public partial class PdfViewerWindow : Window
    {
        private string _pdfPath;
        private PrintConfig _printConfig;
        private PdfDocument _pdfDocument;

        /// <summary>
        /// A null config is replaced by the defaults, so _printConfig is never null afterwards.
        /// </summary>
        public PdfViewerWindow(string pdfPath, PrintConfig printConfig = null)
        {
            InitializeComponent();
            _pdfPath = pdfPath;
            _printConfig = printConfig ?? new PrintConfig();
            
            // Loading waits for Loaded, so the page container exists before pages are added to it.
            this.Loaded += PdfViewerWindow_Loaded;
        }

        private void PdfViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadPdf();
        }

        private void LoadPdf()
        {
            try
            {
                // A missing file shows an error and leaves the window empty, with _pdfDocument
                // still null.
                if (!File.Exists(_pdfPath))
                {
                    MessageBox.Show("El archivo PDF no existe.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                _pdfDocument = PdfDocument.Load(_pdfPath);
                RenderPdfPages();
                
                txtPageInfo.Text = $"Páginas: {_pdfDocument.PageCount}";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar el PDF: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Every page is rendered 800 px wide, with its height taken from the page's aspect ratio.
        /// For example, a 612×792 page gives 800 × 792 / 612 = 1035 px. The System.Drawing render
        /// is disposed once it has been converted to a WPF image.
        /// </summary>
        private void RenderPdfPages()
        {
            pdfContainer.Children.Clear();

            for (int i = 0; i < _pdfDocument.PageCount; i++)
            {
                var pageSize = _pdfDocument.PageSizes[i];
                int renderWidth = 800;
                int renderHeight = (int)(renderWidth * pageSize.Height / pageSize.Width);

                using (var pageImage = _pdfDocument.Render(i, renderWidth, renderHeight, 96, 96, false))
                {
                    var bitmapImage = ConvertToBitmapImage(pageImage);
                    
                    var image = new Image
                    {
                        Source = bitmapImage,
                        Margin = new Thickness(10),
                        Stretch = System.Windows.Media.Stretch.Uniform
                    };

                    pdfContainer.Children.Add(image);
                }
            }
        }

        /// <summary>
        /// The image is copied through an in-memory PNG. Using OnLoad makes the BitmapImage decode
        /// fully during EndInit, so the stream can be disposed right after. Freeze makes the result
        /// read-only and usable from any thread.
        /// </summary>
        private BitmapImage ConvertToBitmapImage(System.Drawing.Image image)
        {
            using (var memory = new MemoryStream())
            {
                image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var saveDialog = new SaveFileDialog
            {
                Filter = "Archivos PDF (*.pdf)|*.pdf",
                DefaultExt = "pdf",
                FileName = Path.GetFileName(_pdfPath)
            };

            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    // Saving is a straight file copy of the source PDF, and it overwrites an
                    // existing target.
                    File.Copy(_pdfPath, saveDialog.FileName, true);
                    MessageBox.Show("PDF guardado exitosamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al guardar: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The options dialog edits the config object it is given, and only when OK is pressed.
        /// Cancel therefore leaves the current settings untouched.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printOptions = new PrintOptionsWindow(_printConfig);
            if (printOptions.ShowDialog() == true)
            {
                _printConfig = printOptions.PrintConfig;
                PrintPdf();
            }
        }

        private void PrintPdf()
        {
            try
            {
                var printDocument = new System.Drawing.Printing.PrintDocument();
                
                printDocument.PrinterSettings.PrinterName = _printConfig.PrinterName;
                printDocument.DefaultPageSettings.Landscape = _printConfig.IsLandscape;

                // Captured by the PrintPage lambda, this counter carries the page position from
                // one callback to the next. HasMorePages, set at the end of each call, tells the
                // print system to call again.
                int currentPage = 0;
                
                printDocument.PrintPage += (s, ev) =>
                {
                    if (currentPage < _pdfDocument.PageCount)
                    {
                        var printArea = ev.MarginBounds;

                        // Fit mode compares aspect ratios to choose the limiting side. For
                        // example, a 612×792 page (0.773) in a 650×900 margin area (0.722) is
                        // wider than the area, so width = 650 and height = 650 / 0.773 ≈ 841. The
                        // leftover 59 units are split to centre the image vertically.
                        if (_printConfig.FitToPage)
                        {
                            var pageSize = _pdfDocument.PageSizes[currentPage];
                            float scale = pageSize.Width / pageSize.Height;
                            float targetScale = (float)printArea.Width / printArea.Height;

                            int renderWidth, renderHeight;
                            if (scale > targetScale)
                            {
                                renderWidth = printArea.Width;
                                renderHeight = (int)(printArea.Width / scale);
                            }
                            else
                            {
                                renderHeight = printArea.Height;
                                renderWidth = (int)(printArea.Height * scale);
                            }

                            using (var pageImage = _pdfDocument.Render(currentPage, renderWidth, renderHeight, _printConfig.Dpi, _printConfig.Dpi, false))
                            {
                                int x = printArea.Left + (printArea.Width - renderWidth) / 2;
                                int y = printArea.Top + (printArea.Height - renderHeight) / 2;
                                ev.Graphics.DrawImage(pageImage, x, y, renderWidth, renderHeight);
                            }
                        }
                        else
                        {
                            // Without fitting, the configured paper size is converted from
                            // millimetres to pixels. For example, A4 at 300 DPI gives 210 × 300 /
                            // 25.4 ≈ 2480 by 3507 px. That image is then stretched to the margin
                            // bounds whatever their shape.
                            int renderWidth = (int)(_printConfig.PageWidthMm * _printConfig.Dpi / 25.4);
                            int renderHeight = (int)(_printConfig.PageHeightMm * _printConfig.Dpi / 25.4);

                            using (var pageImage = _pdfDocument.Render(currentPage, renderWidth, renderHeight, _printConfig.Dpi, _printConfig.Dpi, false))
                            {
                                ev.Graphics.DrawImage(pageImage, printArea);
                            }
                        }

                        currentPage++;
                        ev.HasMorePages = currentPage < _pdfDocument.PageCount;
                    }
                };

                // Print() runs the PrintPage callbacks before returning, so the success message
                // follows the whole job's submission.
                printDocument.Print();
                MessageBox.Show("Impresión enviada correctamente.", "Éxito", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al imprimir: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            _pdfDocument?.Dispose();
            base.OnClosed(e);
        }
    }
}
