// Stand-in for Aspose.CAD. Image.Load gives a CadImage for a DXF or DWG file (known by its first
// bytes) and a plain Image otherwise. CadImage.Save hands a DXF to LibreOffice Draw, which draws it
// fitted to its page, and PDFsharp sets that page, scaled to fit, onto a page in the proportions
// of PageWidth x PageHeight pixels; the only caller sizes these as A4 at its DPI, so the page is
// 8.27 inches wide. DWG has no served reader: its stand-in is plain, a page of that size that only
// says so (its note written by LibreOffice). The drawing options change nothing.
using System;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Stubs;

namespace Aspose.CAD
{
    public class Image : IDisposable
    {
        public static Image Load(string file)
        {
            byte[] head = new byte[64];
            int read;
            using (var fs = File.OpenRead(file))
                read = fs.Read(head, 0, head.Length);
            string start = Encoding.ASCII.GetString(head, 0, read);
            if (start.StartsWith("AC1"))
                return new FileFormats.Cad.CadImage(file, false);
            string[] codes = start.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (start.StartsWith("AutoCAD Binary DXF") || (codes.Length > 1 && (codes[0].Trim() == "999" || codes[0].Trim() == "0" && codes[1].Trim() == "SECTION")))
                return new FileFormats.Cad.CadImage(file, true);
            return new Image();
        }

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
        private readonly string file;
        private readonly bool isDxf;

        internal CadImage(string file, bool isDxf)
        {
            this.file = file;
            this.isDxf = isDxf;
        }

        public void Save(string file, ImageOptions.PdfOptions options)
        {
            string dir = Tools.NewTempFolder();
            try
            {
                string drawn;
                if (isDxf)
                {
                    drawn = Tools.Soffice(this.file, "pdf", dir);
                }
                else
                {
                    string note = Path.Combine(dir, "note.txt");
                    File.WriteAllText(note, "DWG drawing '" + Path.GetFileName(this.file) + "': no DWG reader is served here, so this page stands in for it.");
                    drawn = Tools.Soffice(note, "pdf", dir);
                }
                var raster = options.VectorRasterizationOptions;
                using (XPdfForm form = XPdfForm.FromFile(drawn))
                using (var pdf = new PdfDocument())
                {
                    PdfPage page = pdf.AddPage();
                    page.Width = XUnit.FromInch(8.27);
                    page.Height = XUnit.FromInch(8.27 * raster.PageHeight / raster.PageWidth);
                    double scale = Math.Min(page.Width.Point / form.PointWidth, page.Height.Point / form.PointHeight);
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                        gfx.DrawImage(form, (page.Width.Point - form.PointWidth * scale) / 2, (page.Height.Point - form.PointHeight * scale) / 2, form.PointWidth * scale, form.PointHeight * scale);
                    pdf.Save(file);
                }
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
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
