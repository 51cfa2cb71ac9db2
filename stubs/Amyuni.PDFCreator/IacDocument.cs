// Stand-in for Amyuni PDF Creator's document (a commercial PDF library no registry serves): opens an XPS
// document and saves it as PDF. Each XPS page is drawn with WPF into a bitmap and PDFsharp writes the bitmaps
// as PDF pages of the same size.
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Amyuni.PDFCreator
{
    public enum IacFileSaveOption
    {
        iacSaveOverwrite
    }

    public class IacDocument
    {
        private const double Dpi = 192.0;
        private Stream _xps;

        public IacDocument(object owner)
        {
        }

        /// <summary>Takes the XPS document to convert; it is read when the document is saved.</summary>
        public void OpenEx(Stream xpsStream, string password)
        {
            _xps = xpsStream;
        }

        /// <summary>Writes the opened XPS document to the stream as PDF, one page for each XPS page.</summary>
        public void Save(Stream stream, IacFileSaveOption option)
        {
            if (_xps == null) throw new InvalidOperationException("No document is open.");
            _xps.Position = 0;
            Uri uri = new Uri("memorystream://" + Guid.NewGuid().ToString("N") + ".xps");
            using (Package package = Package.Open(_xps, FileMode.Open, FileAccess.Read))
            using (PdfDocument pdf = new PdfDocument())
            {
                PackageStore.AddPackage(uri, package);
                try
                {
                    using (XpsDocument xps = new XpsDocument(package, CompressionOption.Maximum, uri.AbsoluteUri))
                    {
                        DocumentPaginator paginator = xps.GetFixedDocumentSequence().DocumentPaginator;
                        for (int i = 0; i < paginator.PageCount; i++)
                        {
                            AddPage(pdf, paginator.GetPage(i));
                        }
                    }
                }
                finally
                {
                    PackageStore.RemovePackage(uri);
                }
                pdf.Save(stream, false);
            }
        }

        private static void AddPage(PdfDocument pdf, DocumentPage page)
        {
            Size size = page.Size;
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * Dpi / 96.0),
                (int)Math.Ceiling(size.Height * Dpi / 96.0), Dpi, Dpi, PixelFormats.Pbgra32);
            bitmap.Render(page.Visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream png = new MemoryStream())
            {
                encoder.Save(png);
                png.Position = 0;
                PdfPage pdfPage = pdf.AddPage();
                // WPF units are 1/96 inch, PDF points 1/72 inch.
                pdfPage.Width = XUnit.FromPoint(size.Width * 72.0 / 96.0);
                pdfPage.Height = XUnit.FromPoint(size.Height * 72.0 / 96.0);
                using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                using (XImage image = XImage.FromStream(png))
                {
                    gfx.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                }
            }
        }
    }
}
