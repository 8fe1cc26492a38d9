// Stand-in for Aspose.Pdf's page contents and annotations (PDFsharp), Aspose.Pdf.Text (text through
// PdfPig), Aspose.Pdf.Devices (pages rendered by ghostscript through Magick.NET, written as TIFF
// or JPEG) and Aspose.Pdf.Facades (PdfFileInfo: PDFsharp's header test, PdfPig's encryption test;
// PdfFileSignature: PDFsharp's form fields).
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.IO;
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Exceptions;

namespace Aspose.Pdf
{
    public partial class Document
    {
        public class OptimizationOptions
        {
            public bool AllowReusePageContent { get; set; }
            public bool CompressImages { get; set; }
            public bool LinkDuplcateStreams { get; set; }
            public bool RemoveUnusedObjects { get; set; }
            public bool RemoveUnusedStreams { get; set; }
            public int ImageQuality { get; set; }
        }

        /// <summary>
        /// The text of pages first to last (one-based) in content order, read by PdfPig; the pages
        /// that have text joined by line breaks.
        /// </summary>
        internal string Text(int firstPage, int lastPage)
        {
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open(Snapshot()))
                return string.Join("\r\n", Enumerable.Range(firstPage, lastPage - firstPage + 1).Select(i => ContentOrderTextExtractor.GetText(pdf.GetPage(i))).Where(t => t.Length > 0));
        }
    }

    public partial class PageCollection
    {
        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = owner.Text(1, Count);
        }
    }

    public partial class Page
    {
        /// <summary>
        /// The operators of the page's content stream.
        /// </summary>
        public Collection Contents => new Collection(ContentReader.ReadContent(PdfPage).Count);

        public Collection Annotations => new Collection(PdfPage.Annotations.Count);

        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = Owner.Text(Number, Number);
        }
    }

    public class Collection
    {
        internal Collection(int count) { Count = count; }

        public int Count { get; }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextExtractionOptions
    {
        public enum TextFormattingMode { Pure, Raw, MemorySaving }

        public TextExtractionOptions(TextFormattingMode mode) { FormattingMode = mode; }

        public TextFormattingMode FormattingMode { get; }
    }

    /// <summary>
    /// Gets the text of what accepts it; every formatting mode reads the same content-order text.
    /// </summary>
    public class TextAbsorber
    {
        public TextAbsorber() { }
        public TextAbsorber(TextExtractionOptions options) { }

        public string Text { get; internal set; }
    }
}

namespace Aspose.Pdf.Devices
{
    public enum CompressionType { None, LZW, CCITT3, CCITT4, RLE }

    public class Resolution
    {
        public Resolution(int value) { Value = value; }
        public int Value { get; }
    }

    public class TiffSettings
    {
        public CompressionType Compression { get; set; } = CompressionType.LZW;
        public bool SkipBlankPages { get; set; }
    }

    /// <summary>
    /// All pages as one multi-page TIFF at the resolution, with the compression asked (CCITT
    /// pages made bilevel); blank (single-colour) pages left out when asked.
    /// </summary>
    public class TiffDevice
    {
        private readonly Resolution resolution;
        private readonly TiffSettings settings;

        public TiffDevice(Resolution resolution, TiffSettings settings)
        {
            this.resolution = resolution;
            this.settings = settings;
        }

        public void Process(Document document, string outputFile)
        {
            using (MagickImageCollection pages = document.Render(resolution.Value))
            {
                var tiff = new MagickImageCollection();
                foreach (IMagickImage<byte> page in pages.Where(p => !settings.SkipBlankPages || p.TotalColors > 1))
                {
                    page.Density = new Density(resolution.Value, DensityUnit.PixelsPerInch);
                    if (settings.Compression == CompressionType.CCITT3 || settings.Compression == CompressionType.CCITT4)
                        page.ColorType = ColorType.Bilevel;
                    page.Settings.Compression = settings.Compression == CompressionType.None ? CompressionMethod.NoCompression
                        : settings.Compression == CompressionType.LZW ? CompressionMethod.LZW
                        : settings.Compression == CompressionType.CCITT3 ? CompressionMethod.Fax
                        : settings.Compression == CompressionType.CCITT4 ? CompressionMethod.Group4 : CompressionMethod.RLE;
                    tiff.Add(page.Clone());
                }
                tiff.Write(outputFile, MagickFormat.Tiff);
                tiff.Dispose();
            }
        }
    }

    /// <summary>
    /// One page as JPEG at the resolution and quality given.
    /// </summary>
    public class JpegDevice
    {
        private readonly Resolution resolution;
        private readonly int quality;

        public JpegDevice(Resolution resolution, int quality)
        {
            this.resolution = resolution;
            this.quality = quality;
        }

        public void Process(Page page, Stream output)
        {
            using (MagickImageCollection images = page.Owner.Render(resolution.Value, page.Number, page.Number))
            {
                images[0].Quality = (uint)quality;
                images[0].Density = new Density(resolution.Value, DensityUnit.PixelsPerInch);
                images[0].Write(output, MagickFormat.Jpeg);
            }
        }

        public void Process(Page page, string outputFile)
        {
            using (var output = File.Create(outputFile))
                Process(page, output);
        }
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo : IDisposable
    {
        private readonly string file;

        public PdfFileInfo(string file) { this.file = file; }

        /// <summary>
        /// The file starts as a PDF does.
        /// </summary>
        public bool IsPdfFile => PdfReader.TestPdfFile(file) > 0;

        /// <summary>
        /// Encrypted, whether or not it opens without a password.
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                try
                {
                    using (var pdf = UglyToad.PdfPig.PdfDocument.Open(file))
                        return pdf.IsEncrypted;
                }
                catch (PdfDocumentEncryptedException)
                {
                    return true;
                }
            }
        }

        public void Dispose() { }
    }

    public class PdfFileSignature : IDisposable
    {
        private readonly string file;

        public PdfFileSignature(string file) { this.file = file; }

        /// <summary>
        /// A signature field of the form holds a signature value; the signature is not verified.
        /// </summary>
        public bool ContainsSignature()
        {
            using (var document = new Document(file))
                return document.Pdf.Internals.GetAllObjects().OfType<PdfDictionary>().Any(d => d.Elements.GetName("/FT") == "/Sig" && d.Elements.ContainsKey("/V"));
        }

        public void Dispose() { }
    }
}
