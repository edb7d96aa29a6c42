// Stand-in for PdfiumViewer (the PDFium-based PDF renderer), which is not served: only the members
// Ralvenor calls (src/UI/Reports/PdfViewerWindow.xaml.cs, src/UI/Master/PDFViewer.xaml.cs).
// A PDF renderer is not rebuilt: Load reads the page count and page sizes (in points) from the file
// with iTextSharp.LGPLv2.Core's PdfReader, and Render draws blank white pages of those sizes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private PdfDocument(IList<SizeF> pageSizes) => PageSizes = pageSizes;

        public int PageCount => PageSizes.Count;

        /// <summary>Each page's width and height in points (1/72 inch), rotation applied.</summary>
        public IList<SizeF> PageSizes { get; }

        /// <summary>A missing file throws FileNotFoundException; a file that is not a PDF throws
        /// from the reader.</summary>
        public static PdfDocument Load(string path)
        {
            using var stream = File.OpenRead(path);
            var reader = new PdfReader(stream);
            try
            {
                return new PdfDocument(Enumerable.Range(1, reader.NumberOfPages)
                    .Select(i => reader.GetPageSizeWithRotation(i))
                    .Select(r => new SizeF(r.Width, r.Height)).ToList().AsReadOnly());
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>Renders the page (0-based) at its own size scaled to the resolution given.</summary>
        public Image Render(int page, float dpiX, float dpiY, bool forPrinting) =>
            Render(page, (int)(PageSizes[page].Width * dpiX / 72), (int)(PageSizes[page].Height * dpiY / 72), dpiX, dpiY, forPrinting);

        /// <summary>Renders the page (0-based) as a blank white image of width x height pixels.</summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            if (page < 0 || page >= PageCount)
                throw new ArgumentOutOfRangeException(nameof(page));
            var bitmap = new Bitmap(width, height);
            bitmap.SetResolution(dpiX, dpiY);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            return bitmap;
        }

        public void Dispose() { }
    }
}
