// Stand-in for Aspose.Pdf: the members of the PDF conversions issue, declared so that the project
// builds; their work is handed on to PDFsharp, PdfPig, Magick.NET and ghostscript when that issue
// is done.
using System;
using System.IO;

namespace Aspose.Pdf
{
    public partial class Document
    {
        internal const string Issue = "PDF conversions, PDF analyzers and the document viewer (Aspose.Pdf stand-in)";

        public class OptimizationOptions
        {
            public bool AllowReusePageContent { get; set; }
            public bool CompressImages { get; set; }
            public bool LinkDuplcateStreams { get; set; }
            public bool RemoveUnusedObjects { get; set; }
            public bool RemoveUnusedStreams { get; set; }
            public int ImageQuality { get; set; }
        }
    }

    public partial class PageCollection
    {
        public void Accept(Text.TextAbsorber absorber) { throw new NotImplementedException(Document.Issue); }
    }

    public partial class Page
    {
        public Collection Contents => throw new NotImplementedException(Document.Issue);
        public Collection Annotations => throw new NotImplementedException(Document.Issue);

        public void Accept(Text.TextAbsorber absorber) { throw new NotImplementedException(Document.Issue); }
    }

    public class Collection
    {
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

    public class TiffDevice
    {
        public TiffDevice(Resolution resolution, TiffSettings settings) { }

        public void Process(Document document, string outputFile) { throw new NotImplementedException(Document.Issue); }
    }

    public class JpegDevice
    {
        public JpegDevice(Resolution resolution, int quality) { }

        public void Process(Page page, Stream output) { throw new NotImplementedException(Document.Issue); }
        public void Process(Page page, string outputFile) { throw new NotImplementedException(Document.Issue); }
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfFileInfo : IDisposable
    {
        public PdfFileInfo(string file) { }

        public bool IsPdfFile => throw new NotImplementedException(Document.Issue);
        public bool IsEncrypted => throw new NotImplementedException(Document.Issue);

        public void Dispose() { }
    }
}
