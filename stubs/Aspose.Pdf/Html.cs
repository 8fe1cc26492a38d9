// Stand-in for Aspose.Pdf's HTML loading: the page is rendered to PDF by LibreOffice headless
// (Writer's HTML import; PageInfo.Margin given as CSS @page, undeclared text read as UTF-8) and
// that PDF is opened as the PDFsharp-backed Document.
using Stubs;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Pdf
{
    public class HtmlLoadOptions
    {
        public PageInfo PageInfo { get; } = new PageInfo();
    }

    public partial class Document
    {
        public Document(string filename, HtmlLoadOptions options)
            : this(HtmlPage.ToPdf(File.ReadAllBytes(filename), Path.GetDirectoryName(Path.GetFullPath(filename)), options.PageInfo.Margin.Top, options.PageInfo.Margin.Right, options.PageInfo.Margin.Bottom, options.PageInfo.Margin.Left, "pdf:writer_pdf_Export"))
        {
        }

        public Document(Stream stream, HtmlLoadOptions options)
            : this(HtmlPage.ToPdf(ReadAll(stream), null, options.PageInfo.Margin.Top, options.PageInfo.Margin.Right, options.PageInfo.Margin.Bottom, options.PageInfo.Margin.Left, "pdf:writer_pdf_Export"))
        {
        }

        private static byte[] ReadAll(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }
}

namespace Stubs
{
    internal static class HtmlPage
    {
        private static readonly byte[] Bom = { 0xEF, 0xBB, 0xBF };

        /// <summary>
        /// Renders an HTML page with LibreOffice into a new temporary folder and returns the
        /// converted file: the margins (points) go in as CSS @page, relative links resolve against
        /// baseDir, and a page that declares no charset is read as UTF-8 (a declared one wins).
        /// </summary>
        internal static string ToPdf(byte[] page, string baseDir, double top, double right, double bottom, double left, string convertTo)
        {
            string head = string.Format(CultureInfo.InvariantCulture, "<style>@page {{ margin: {0}pt {1}pt {2}pt {3}pt; }}</style>", top, right, bottom, left);
            if (baseDir != null)
                head += "<base href=\"" + new Uri(baseDir + Path.DirectorySeparatorChar).AbsoluteUri + "\">";
            int skip = page.Take(3).SequenceEqual(Bom) ? 3 : 0;
            string file = Path.Combine(Tools.NewTempFolder(), "page.html");
            File.WriteAllBytes(file, Bom.Concat(Encoding.UTF8.GetBytes(head)).Concat(page.Skip(skip)).ToArray());
            // Writer/Web's own PDF export leaves a one-paragraph page blank; Writer's does not.
            return Tools.Soffice(file, convertTo, Path.GetDirectoryName(file), "HTML (StarWriter)");
        }
    }
}
