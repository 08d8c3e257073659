// Stand-in for the outside PdfSharp.Xps library (not served by NuGet): the XPS to PDF step of PrintClass's
// export. WPF draws each fixed page (the export's pages are pictures of the canvases) and PDFsharp 6.2.4
// writes them as the pages of the PDF, at the pages' own size.
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Drawing resolution of the pages, in dots per inch.
        /// </summary>
        private const double Dpi = 150;

        /// <summary>
        /// Writes document number docIndex of the XPS file to pdfPath, replacing any file there.
        /// </summary>
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfPath, int docIndex)
        {
            FixedDocumentSequence sequence = xpsDocument.Package.GetFixedDocumentSequence();
            FixedDocument document = sequence.References[docIndex].GetDocument(false);
            using (PdfDocument pdf = new PdfDocument())
            {
                foreach (PageContent content in document.Pages)
                {
                    FixedPage page = content.GetPageRoot(false);
                    Size size = new Size(page.Width, page.Height);
                    page.Measure(size);
                    page.Arrange(new Rect(size));
                    page.UpdateLayout();

                    RenderTargetBitmap bitmap = new RenderTargetBitmap(
                        (int)(size.Width * Dpi / 96), (int)(size.Height * Dpi / 96), Dpi, Dpi, PixelFormats.Pbgra32);
                    bitmap.Render(page);
                    PngBitmapEncoder png = new PngBitmapEncoder();
                    png.Frames.Add(BitmapFrame.Create(bitmap));
                    MemoryStream stream = new MemoryStream();
                    png.Save(stream);
                    stream.Position = 0;

                    // WPF measures in 1/96 inch, PDF in points (1/72 inch).
                    PdfPage pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(size.Width * 72 / 96);
                    pdfPage.Height = XUnit.FromPoint(size.Height * 72 / 96);
                    using (XGraphics graphics = XGraphics.FromPdfPage(pdfPage))
                    using (XImage image = XImage.FromStream(stream))
                    {
                        graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                    }
                }
                pdf.Save(pdfPath);
            }
        }
    }
}
