/*
 * Shows a PDF one page at a time inside a Windows Forms panel hosted in this WPF window, with page
 * navigation and zoom. LoadPdf opens the document and resets page and zoom. ShowCurrentPage
 * renders the current page once at a fixed resolution into originalPageImage. ApplyZoomToImage
 * then scales that render into the PictureBox and centres it. Every page or zoom change runs this
 * render-then-scale path, and UpdateUI then syncs the buttons and page boxes. The document, the
 * unscaled render and the displayed bitmap are owned here and disposed on reload and on close.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using PdfiumViewer;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Ralvenor.UI.Master
{
    public partial class PDFViewer : Window
    {
        /// <summary>
        /// Gray scrolling host for the page image; AutoScroll supplies scrollbars whenever the
        /// scaled image is larger than its client area.
        /// </summary>
        private System.Windows.Forms.Panel containerPanel;
        private System.Windows.Forms.PictureBox pictureBox;

        private PdfiumViewer.PdfDocument pdfDocument;
        /// <summary>
        /// Zero-based index into the document; the page box shows this value plus one.
        /// </summary>
        private int currentPage = 0;
        private int totalPages = 0;
        private double zoomFactor = 1.0;
        /// <summary>
        /// Resolution used for every page render; zoom then resamples that render rather than
        /// rendering again.
        /// </summary>
        private readonly int baseDpi = 150;
        /// <summary>
        /// Unscaled render of the current page, kept separate from pictureBox.Image so that each
        /// zoom level is drawn from this source rather than from an already resized copy.
        /// </summary>
        private System.Drawing.Image originalPageImage;

        /// <summary>
        /// A path of length 0 or 1 opens the window empty, leaving the open button as the way to
        /// load a file.
        /// </summary>
        public PDFViewer(string Path)
        {
            InitializeComponent();
            InitializePdfViewer();
            if (Path.Length > 1)
            {
                LoadPdf(Path);
                CenterImageInPanel();
            }
        }

        private void InitializePdfViewer()
        {
            
            // Pressing the left button anywhere on the WPF surface starts a window drag.
            this.MouseLeftButtonDown += (sender, e) => this.DragMove();
            Title = "Visor de PDF - Jalvino UI";
            WindowState = WindowState.Maximized;

            containerPanel = new System.Windows.Forms.Panel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                AutoScroll = true,
                BackColor = System.Drawing.Color.Gray,
                Padding = new System.Windows.Forms.Padding(10)
            };

            pictureBox = new System.Windows.Forms.PictureBox
            {
                BackColor = System.Drawing.Color.Transparent,
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal
            };

            // The wheel handler goes on both the panel and the picture so that Ctrl+wheel zooms
            // wherever the pointer is.
            containerPanel.MouseWheel += Container_MouseWheel;
            pictureBox.MouseWheel += Container_MouseWheel;
            containerPanel.Controls.Add(pictureBox);
            windowsFormsHost1.Child = containerPanel;
            UpdateUI();

        }

        private void btnOpenPdf_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*",
                Title = "Seleccionar archivo PDF"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                LoadPdf(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// The old render and the old document are disposed before the new load, so their resources
        /// are released even if the new file then fails to open. Any exception goes to the message
        /// box and status text, and the previous state is not restored.
        /// </summary>
        public void LoadPdf(string pdfPath)
        {
            try
            {
                txtStatus.Text = "Cargando PDF...";

                if (originalPageImage != null)
                {
                    originalPageImage.Dispose();
                    originalPageImage = null;
                }

                if (pdfDocument != null)
                {
                    pdfDocument.Dispose();
                    pdfDocument = null;
                }

                pdfDocument = PdfiumViewer.PdfDocument.Load(pdfPath);
                totalPages = pdfDocument.PageCount;
                currentPage = 0;
                // Every newly loaded file starts at the first page and 100% zoom.
                zoomFactor = 1.0;
                cmbZoom.SelectedIndex = 3;
                ShowCurrentPage();
                txtFileName.Text = Path.GetFileName(pdfPath);
                txtStatus.Text = $"PDF cargado: {totalPages} páginas";
                UpdateUI();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar el PDF: {ex.Message}", "Error",
                              MessageBoxButton.OK, MessageBoxImage.Error);
                txtStatus.Text = "Error al cargar PDF";
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored silently. For example, currentPage is -1 after "last
        /// page" on a document with no pages, and nothing is rendered.
        /// </summary>
        private void ShowCurrentPage()
        {
            if (pdfDocument != null && currentPage >= 0 && currentPage < totalPages)
            {
                try
                {
                    if (originalPageImage != null)
                    {
                        originalPageImage.Dispose();
                        originalPageImage = null;
                    }
                    originalPageImage = pdfDocument.Render(currentPage, baseDpi, baseDpi, true);
                    ApplyZoomToImage();
                    // The percent is truncated, so a zoom of 1.5625 shows as 156%.
                    txtStatus.Text = $"Página {currentPage + 1} de {totalPages} - Zoom: {(int)(zoomFactor * 100)}%";
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error al mostrar la página: {ex.Message}", "Error");
                }
            }
        }

        /// <summary>
        /// Scaling always starts from originalPageImage. For example, a 1240 px wide render at zoom
        /// 0.5 becomes a 620 px bitmap. The previous displayed bitmap is disposed only after the
        /// new one is built, and the PictureBox is resized to match because its size mode does not
        /// stretch.
        /// </summary>
        private void ApplyZoomToImage()
        {
            if (originalPageImage == null) return;

            try
            {
                int newWidth = (int)(originalPageImage.Width * zoomFactor);
                int newHeight = (int)(originalPageImage.Height * zoomFactor);

                Bitmap resizedBitmap = new Bitmap(newWidth, newHeight);
                using (Graphics g = Graphics.FromImage(resizedBitmap))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(originalPageImage, 0, 0, newWidth, newHeight);
                }

                if (pictureBox.Image != null)
                {
                    pictureBox.Image.Dispose();
                }

                pictureBox.Image = resizedBitmap;

                pictureBox.Size = new System.Drawing.Size(newWidth, newHeight);
                CenterImageInPanel();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al aplicar zoom: {ex.Message}", "Error");
            }
        }

        /// <summary>
        /// Centring only applies while the image is smaller than the panel. A 600 px image in a
        /// 1000 px panel sits at x = 200. A 1400 px image gives -200, which is clamped to 0 so the
        /// scrollbars reach its left and top edges.
        /// </summary>
        private void CenterImageInPanel()
        {
            if (pictureBox.Image == null) return;

            int x = Math.Max(0, (containerPanel.ClientSize.Width - pictureBox.Width) / 2);
            int y = Math.Max(0, (containerPanel.ClientSize.Height - pictureBox.Height) / 2);

            pictureBox.Location = new System.Drawing.Point(x, y);
        }

        /// <summary>
        /// First/previous are enabled only past page one, and next/last only before the final page.
        /// With no document, every control is off and the page box shows 0.
        /// </summary>
        private void UpdateUI()
        {
            bool hasDocument = pdfDocument != null;
            btnPreviousPage.IsEnabled = hasDocument && currentPage > 0;
            btnNextPage.IsEnabled = hasDocument && currentPage < totalPages - 1;
            btnFirstPage.IsEnabled = hasDocument && currentPage > 0;
            btnLastPage.IsEnabled = hasDocument && currentPage < totalPages - 1;
            btnZoomIn.IsEnabled = hasDocument;
            btnZoomOut.IsEnabled = hasDocument;
            cmbZoom.IsEnabled = hasDocument;
            txtCurrentPage.Text = hasDocument ? (currentPage + 1).ToString() : "0";
            txtTotalPages.Text = totalPages.ToString();

        }

        /// <summary>
        /// Zoom is clamped to 25%–500%. For example, 4.5 × 1.25 = 5.625 becomes 5.0, and 0.25 /
        /// 1.25 = 0.2 becomes 0.25. Calls with no document loaded change nothing.
        /// </summary>
        private void SetZoom(double newZoomFactor)
        {
            if (pdfDocument != null)
            {
                zoomFactor = Math.Max(0.25, Math.Min(5.0, newZoomFactor));
                ApplyZoomToImage();
            }
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            SetZoom(zoomFactor * 1.25);
            UpdateZoomCombo();
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            SetZoom(zoomFactor / 1.25);
            UpdateZoomCombo();
        }

        /// <summary>
        /// Entries are read from their text. "Ajustar" fits the page to the window, and any "N%"
        /// entry becomes N / 100. Entries that do not parse are ignored.
        /// </summary>
        private void cmbZoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbZoom.SelectedItem is ComboBoxItem selectedItem)
            {
                string selectedZoom = selectedItem.Content.ToString();

                if (selectedZoom == "Ajustar")
                {
                    FitToWindow();
                }
                else if (selectedZoom.EndsWith("%"))
                {

                    if (double.TryParse(selectedZoom.Replace("%", ""), out double zoomPercent))
                    {
                        SetZoom(zoomPercent / 100.0);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the smaller of the width and height ratios and leaves a 10% margin. For example, a
        /// 1000×800 panel and a 1240×1754 render give 0.806 and 0.456, so the zoom becomes 0.456 ×
        /// 0.9 ≈ 0.41.
        /// </summary>
        private void FitToWindow()
        {
            if (originalPageImage == null || containerPanel == null) return;

            double zoomByWidth = (double)containerPanel.ClientSize.Width / originalPageImage.Width;
            double zoomByHeight = (double)containerPanel.ClientSize.Height / originalPageImage.Height;
            double fitZoom = Math.Min(zoomByWidth, zoomByHeight) * 0.9;

            SetZoom(fitZoom);
        }

        /// <summary>
        /// Selects the combo entry whose number equals the truncated current percent. The last
        /// entry is never compared. When nothing matches, for example at 110%, the combo is left
        /// with no selection.
        /// </summary>
        private void UpdateZoomCombo()
        {
            int currentPercent = (int)(zoomFactor * 100);

            for (int i = 0; i < cmbZoom.Items.Count - 1; i++)
            {
                if (cmbZoom.Items[i] is ComboBoxItem item)
                {
                    string itemText = item.Content.ToString().Replace("%", "");
                    if (int.TryParse(itemText, out int itemPercent) && itemPercent == currentPercent)
                    {
                        cmbZoom.SelectedIndex = i;
                        return;
                    }
                }
            }

            cmbZoom.SelectedIndex = -1;
        }

        private void Container_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Requires Ctrl alone, so Ctrl+Shift+wheel falls through to normal scrolling. Each
            // notch scales zoom by 1.1.
            if (pdfDocument != null && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                if (e.Delta > 0)
                    SetZoom(zoomFactor * 1.1);
                else
                    SetZoom(zoomFactor / 1.1);

                UpdateZoomCombo();
                ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            if (pdfDocument != null)
            {
                currentPage = 0;
                ShowCurrentPage();
                UpdateUI();
            }
        }

        private void btnPreviousPage_Click(object sender, RoutedEventArgs e)
        {
            if (pdfDocument != null && currentPage > 0)
            {
                currentPage--;
                ShowCurrentPage();
                UpdateUI();
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (pdfDocument != null && currentPage < totalPages - 1)
            {
                currentPage++;
                ShowCurrentPage();
                UpdateUI();
            }
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            if (pdfDocument != null)
            {
                currentPage = totalPages - 1;
                ShowCurrentPage();
                UpdateUI();
            }
        }

        /// <summary>
        /// The typed number is clamped to the document. For example, 0 becomes page 1, and 99 in a
        /// 10-page file becomes page 10 (index 9). Text that is not a number is left as typed.
        /// </summary>
        private void txtCurrentPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && pdfDocument != null)
            {
                if (int.TryParse(txtCurrentPage.Text, out int pageNumber))
                {
                    pageNumber = Math.Max(1, Math.Min(pageNumber, totalPages));
                    currentPage = pageNumber - 1;
                    ShowCurrentPage();
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// Releases the displayed bitmap, the unscaled render and the document before the base
        /// close logic runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (pictureBox?.Image != null)
            {
                pictureBox.Image.Dispose();
            }
            if (originalPageImage != null)
            {
                originalPageImage.Dispose();
            }
            if (pdfDocument != null)
            {
                pdfDocument.Dispose();
            }
            base.OnClosed(e);
        }
    }
}
