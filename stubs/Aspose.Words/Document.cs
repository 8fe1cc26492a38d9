// Stand-in for Aspose.Words: a document is its file, rendered by LibreOffice headless
// (Tools.Soffice) to PDF and to UTF-8 text (GetText); an encrypted Office file is opened with
// msoffcrypto-tool per password; an MHTML stream is parsed by MimeKit and its HTML part rendered.
// Both PDF/A compliances become LibreOffice's PDF/A-1, which is tagged and declared conformance A
// (so it meets 1b too); JPEG image compression and the downsampling resolution go to its PDF export.
// LibreOffice lays the document out itself, so: UpdateTableLayout does nothing, GetChildNodes finds
// no tables or shapes, UseHighQualityRendering is kept only, and the one section's PageSetup values
// are kept only, except that an MHTML document's margins go in as CSS @page (see Aspose.Pdf/Html.cs).
using MimeKit;
using Stubs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Words
{
    public class Document : IEnumerable
    {
        private readonly string source;
        private readonly string html;
        private string text;

        public Document(string fileName) : this(fileName, new Loading.LoadOptions())
        {
        }

        public Document(string fileName, Loading.LoadOptions loadOptions)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("The file does not exist.", fileName);
            source = fileName;
            if (Tools.IsEncryptedOffice(fileName)
                && (loadOptions.Password == null || !Tools.TryDecryptOffice(fileName, loadOptions.Password, out source)))
                throw new IncorrectPasswordException("The document password is incorrect.");
        }

        /// <summary>
        /// Reads an MHTML stream from its start (the caller does not rewind what it wrote).
        /// </summary>
        public Document(Stream stream, Loading.LoadOptions loadOptions)
        {
            stream.Position = 0;
            html = MimeMessage.Load(stream).HtmlBody ?? "";
            source = Path.Combine(Tools.NewTempFolder(), "document.html");
            File.WriteAllText(source, html, new UTF8Encoding(true));
        }

        public SectionCollection Sections { get; } = new SectionCollection { new Section() };

        public string GetText()
        {
            if (text == null)
            {
                string txt = Tools.Soffice(source, "txt:Text (encoded):UTF8", Tools.NewTempFolder());
                text = File.ReadAllText(txt, Encoding.UTF8);
                Directory.Delete(Path.GetDirectoryName(txt), true);
            }
            return text;
        }

        public void UpdateTableLayout()
        {
        }

        public IEnumerable<Node> GetChildNodes(NodeType type, bool isDeep)
        {
            return Enumerable.Empty<Node>();
        }

        public void Save(string fileName, Saving.PdfSaveOptions options)
        {
            string filter = "{" + Option("SelectPdfVersion", "long", options.Compliance == Saving.PdfCompliance.Pdf17 ? "0" : "1")
                + "," + Option("UseLosslessCompression", "boolean", options.ImageCompression == Saving.PdfImageCompression.Jpeg ? "false" : "true")
                + "," + Option("ReduceImageResolution", "boolean", "true")
                + "," + Option("MaxImageResolution", "long", options.DownsampleOptions.Resolution.ToString(CultureInfo.InvariantCulture)) + "}";
            PageSetup p = Sections[0].PageSetup;
            string pdf = html == null ? Tools.Soffice(source, "pdf:writer_pdf_Export:" + filter, Tools.NewTempFolder())
                : HtmlPage.ToPdf(Encoding.UTF8.GetBytes(html), null, p.TopMargin, p.RightMargin, p.BottomMargin, p.LeftMargin, "pdf:writer_pdf_Export:" + filter);
            File.Copy(pdf, fileName, true);
            Directory.Delete(Path.GetDirectoryName(pdf), true);
        }

        public IEnumerator GetEnumerator() { return Sections.GetEnumerator(); }

        private static string Option(string name, string type, string value)
        {
            return "\"" + name + "\":{\"type\":\"" + type + "\",\"value\":\"" + value + "\"}";
        }
    }

    public class SectionCollection : List<Section>
    {
    }

    public class Section : Node
    {
        public PageSetup PageSetup { get; } = new PageSetup();
    }

    public class PageSetup
    {
        public double TopMargin { get; set; }
        public double RightMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double HeaderDistance { get; set; }
        public double FooterDistance { get; set; }
        public double PageWidth { get; set; }
    }

    public class Node
    {
    }

    public enum NodeType { Table, Shape }

    public enum LoadFormat { Auto, Mhtml }

    public class IncorrectPasswordException : Exception
    {
        public IncorrectPasswordException(string message) : base(message) { }
    }
}

namespace Aspose.Words.Settings
{
    public enum MsWordVersion { Word2016 }
}

namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public LoadOptions() { }
        public LoadOptions(string password) { Password = password; }

        public string Password { get; set; }
        public LoadFormat LoadFormat { get; set; }
        public Settings.MsWordVersion MswVersion { get; set; }
    }
}

namespace Aspose.Words.Tables
{
    public class Table : Node
    {
        public PreferredWidth PreferredWidth { get; set; }
    }

    public class PreferredWidth
    {
        public static PreferredWidth FromPercent(double percent) { return new PreferredWidth { Percent = percent }; }

        public double Percent { get; private set; }
    }
}

namespace Aspose.Words.Drawing
{
    public enum ShapeType { Image, Other }

    public class Shape : Node
    {
        public ShapeType ShapeType { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public enum PdfImageCompression { Auto, Jpeg }
    public enum PdfCompliance { Pdf17, PdfA1a, PdfA1b }

    public class DownsampleOptions
    {
        public int Resolution { get; set; } = 220;
    }

    public class PdfSaveOptions
    {
        public PdfImageCompression ImageCompression { get; set; }
        public DownsampleOptions DownsampleOptions { get; } = new DownsampleOptions();
        public bool UseHighQualityRendering { get; set; }
        public PdfCompliance Compliance { get; set; }
    }
}
