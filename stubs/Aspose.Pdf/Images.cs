// Stand-in for Aspose.Pdf: the members of the image conversions issue, declared so that the
// project builds.
using System;
using System.IO;

namespace Aspose.Pdf
{
    public partial class Page
    {
        private const string ImageIssue = "Image conversions and image cleanup";

        public Paragraphs Paragraphs => throw new NotImplementedException(ImageIssue);
    }

    public class Paragraphs
    {
        public void Add(Image image) { throw new NotImplementedException("Image conversions and image cleanup"); }
    }

    public class Image
    {
        public Stream ImageStream { get; set; }
        public bool IsBlackWhite { get; set; }
    }

    public static class PageSize
    {
        public static PageInfo A4 => throw new NotImplementedException("Image conversions and image cleanup");
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfConverter : IDisposable
    {
        private const string Issue = "Image conversions and image cleanup";

        public int PageCount => throw new NotImplementedException(Issue);
        public int StartPage { get; set; }
        public int EndPage { get; set; }

        public void BindPdf(string file) { throw new NotImplementedException(Issue); }
        public void DoConvert() { throw new NotImplementedException(Issue); }
        public void GetNextImage(Stream output, System.Drawing.Imaging.ImageFormat format) { throw new NotImplementedException(Issue); }
        public void Dispose() { }
    }
}
