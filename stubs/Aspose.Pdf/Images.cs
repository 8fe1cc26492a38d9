// Stand-in for Aspose.Pdf's image paragraphs, PageSize and the Facades PdfConverter. An image is
// decoded by Magick.NET and drawn on its page by PDFsharp (XGraphics); PdfConverter renders pages
// through Document.Render (Magick.NET with ghostscript).
using ImageMagick;
using PdfSharp.Drawing;
using System;
using System.IO;

namespace Aspose.Pdf
{
    public partial class Document
    {
        /// <summary>
        /// Magick.NET's native library carries a GLib of its own: under Mono it must be loaded
        /// before System.Drawing (libgdiplus) loads the system's GLib, else the process aborts.
        /// The callers make a Document before their first Bitmap.
        /// </summary>
        static Document()
        {
            MagickNET.Initialize();
        }
    }

    public partial class Page
    {
        public Paragraphs Paragraphs => new Paragraphs(this);
    }

    public class Paragraphs
    {
        private readonly Page page;

        internal Paragraphs(Page page)
        {
            this.page = page;
        }

        public void Add(Image image)
        {
            image.Page = page;
            image.Place();
        }
    }

    /// <summary>
    /// Drawn on its page as soon as it has both a page and a stream, with the page's PageInfo as
    /// it stands then: the page gets PageInfo's size (the image's size when none is given) and
    /// the image is drawn at its top left inside the margins, one pixel to one point, scaled down
    /// to fit. Setting IsBlackWhite to true stores it as a bilevel image. One frame only: a
    /// multi-frame image throws.
    /// </summary>
    public class Image
    {
        private Stream imageStream;
        private bool isBlackWhite;
        internal Page Page;

        public Stream ImageStream
        {
            get { return imageStream; }
            set { imageStream = value; Place(); }
        }

        public bool IsBlackWhite
        {
            get { return isBlackWhite; }
            set { bool changed = value != isBlackWhite; isBlackWhite = value; if (changed) Place(); }
        }

        internal void Place()
        {
            if (Page == null || imageStream == null)
                return;
            byte[] bytes = ReadAll(imageStream);
            MagickImageCollection frames = new MagickImageCollection(bytes);
            using (frames)
            {
                if (frames.Count != 1)
                    throw new NotSupportedException("An image of " + frames.Count + " frames cannot be placed on one page");
                IMagickImage<byte> frame = frames[0];
                if (isBlackWhite)
                    frame.ColorType = ColorType.Bilevel;
                // PDFsharp takes JPEG as it is, but not every kind of PNG: everything else is
                // handed over as 8-bit RGB(A) PNG, bilevel images with a two-colour palette.
                if (frame.ColorType == ColorType.Bilevel)
                    bytes = frame.ToByteArray(MagickFormat.Png8);
                else if (frame.Format != MagickFormat.Jpeg)
                    bytes = frame.ToByteArray(frame.HasAlpha ? MagickFormat.Png32 : MagickFormat.Png24);
                PageInfo info = Page.PageInfo;
                double pageWidth = info.Width > 0 ? info.Width : frame.Width;
                double pageHeight = info.Height > 0 ? info.Height : frame.Height;
                double scale = Math.Min(1, Math.Min((pageWidth - info.Margin.Left - info.Margin.Right) / frame.Width, (pageHeight - info.Margin.Top - info.Margin.Bottom) / frame.Height));
                Page.PdfPage.Width = XUnit.FromPoint(pageWidth);
                Page.PdfPage.Height = XUnit.FromPoint(pageHeight);
                using (XImage xImage = XImage.FromStream(new MemoryStream(bytes)))
                using (XGraphics gfx = XGraphics.FromPdfPage(Page.PdfPage, XGraphicsPdfPageOptions.Replace))
                {
                    gfx.DrawImage(xImage, info.Margin.Left, info.Margin.Top, frame.Width * scale, frame.Height * scale);
                }
            }
        }

        /// <summary>
        /// The whole stream from its start, wherever its position stands.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            if (stream is MemoryStream memory)
                return memory.ToArray();
            var copy = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }

    public static class PageSize
    {
        public static PageInfo A4 => new PageInfo { Width = 595, Height = 842 };
    }
}

namespace Aspose.Pdf.Facades
{
    /// <summary>
    /// Renders the bound PDF's pages StartPage to EndPage (every page when unset) at 150 dpi;
    /// GetNextImage writes them one after another.
    /// </summary>
    public class PdfConverter : IDisposable
    {
        private const int Dpi = 150;
        private Document document;
        private MagickImageCollection rendered;
        private int next;

        public int PageCount => document.Pages.Count;
        public int StartPage { get; set; }
        public int EndPage { get; set; }

        public void BindPdf(string file)
        {
            document = new Document(file);
        }

        public void DoConvert()
        {
            rendered?.Dispose();
            rendered = document.Render(Dpi, StartPage > 0 ? StartPage : 1, EndPage > 0 ? EndPage : PageCount);
            next = 0;
        }

        public void GetNextImage(Stream output, System.Drawing.Imaging.ImageFormat format)
        {
            rendered[next++].Write(output, (MagickFormat)Enum.Parse(typeof(MagickFormat), format.ToString()));
        }

        public void Dispose()
        {
            rendered?.Dispose();
            document?.Dispose();
        }
    }
}
