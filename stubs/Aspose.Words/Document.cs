// Stand-in for Aspose.Words, declared so that the project builds; the Word/HTML issue hands its
// work on to LibreOffice headless and msoffcrypto-tool.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Words
{
    public class Document : IEnumerable
    {
        internal const string Issue = "Word-family, TXT, XML, HTML and email body to PDF";

        public Document(string fileName) { throw new NotImplementedException(Issue); }
        public Document(string fileName, Loading.LoadOptions loadOptions) { throw new NotImplementedException(Issue); }
        public Document(Stream stream, Loading.LoadOptions loadOptions) { throw new NotImplementedException(Issue); }

        public SectionCollection Sections { get; }

        public string GetText() { throw new NotImplementedException(Issue); }
        public void UpdateTableLayout() { throw new NotImplementedException(Issue); }
        public IEnumerable<Node> GetChildNodes(NodeType type, bool isDeep) { throw new NotImplementedException(Issue); }
        public void Save(string fileName, Saving.PdfSaveOptions options) { throw new NotImplementedException(Issue); }

        public IEnumerator GetEnumerator() { return Sections.GetEnumerator(); }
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
