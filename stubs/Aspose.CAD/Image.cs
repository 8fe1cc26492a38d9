// Stand-in for Aspose.CAD, declared so that the project builds; the CAD issue hands DXF drawing on
// to LibreOffice Draw.
using System;

namespace Aspose.CAD
{
    public class Image : IDisposable
    {
        internal const string Issue = "Presentations, CAD drawings and the licence calls";

        public static Image Load(string file) { throw new NotImplementedException(Issue); }

        public void Dispose() { }
    }

    public enum Color { White, Black }
    public enum SmoothingMode { None, AntiAlias }
    public enum TextRenderingHint { SystemDefault, AntiAlias }
    public enum InterpolationMode { Default, HighQualityBicubic }
}

namespace Aspose.CAD.FileFormats.Cad
{
    public enum CadDrawTypeMode { UseDrawColor, UseObjectColor }

    public class CadImage : Image
    {
        public void Save(string file, ImageOptions.PdfOptions options) { throw new NotImplementedException(Issue); }
    }
}

namespace Aspose.CAD.ImageOptions
{
    public class PdfOptions
    {
        public CadRasterizationOptions VectorRasterizationOptions { get; set; }
    }

    public class CadRasterizationOptions
    {
        public bool AutomaticLayoutsScaling { get; set; }
        public bool NoScaling { get; set; }
        public float PageWidth { get; set; }
        public float PageHeight { get; set; }
        public FileFormats.Cad.CadDrawTypeMode DrawType { get; set; }
        public Color BackgroundColor { get; set; }
        public GraphicsOptions GraphicsOptions { get; set; }
    }

    public class GraphicsOptions
    {
        public TextRenderingHint TextRenderingHint { get; set; }
        public SmoothingMode SmoothingMode { get; set; }
        public InterpolationMode InterpolationMode { get; set; }
    }
}
