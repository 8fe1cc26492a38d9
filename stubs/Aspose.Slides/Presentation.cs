// Stand-in for Aspose.Slides, declared so that the project builds; the presentations issue hands
// its work on to DocumentFormat.OpenXml, LibreOffice and msoffcrypto-tool.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Slides
{
    public class Presentation : IDisposable
    {
        internal const string Issue = "Presentations, CAD drawings and the licence calls";

        public Presentation(string file) { throw new NotImplementedException(Issue); }
        public Presentation(string file, LoadOptions options) { throw new NotImplementedException(Issue); }

        public List<Slide> Slides { get; }

        public void Save(string file, Export.SaveFormat format, Export.PdfOptions options) { throw new NotImplementedException(Issue); }
        public void Dispose() { }
    }

    public class Slide
    {
    }

    public class TextFrame
    {
        public IEnumerable Paragraphs { get; }
    }

    public class Paragraph
    {
        public IEnumerable Portions { get; }
    }

    public class Portion
    {
        public string Text { get; }
    }

    public class LoadOptions
    {
        public string Password { get; set; }
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message) { }
    }
}

namespace Aspose.Slides.Util
{
    public static class SlideUtil
    {
        public static TextFrame[] GetAllTextBoxes(Slide slide) { throw new NotImplementedException(Presentation.Issue); }
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat { Pdf }
    public enum PdfTextCompression { None, Flate }
    public enum PdfCompliance { Pdf15, PdfA1b }

    public class PdfOptions
    {
        public byte JpegQuality { get; set; }
        public bool SaveMetafilesAsPng { get; set; }
        public PdfTextCompression TextCompression { get; set; }
        public PdfCompliance Compliance { get; set; }
    }
}
