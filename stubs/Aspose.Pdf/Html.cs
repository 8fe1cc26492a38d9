// Stand-in for Aspose.Pdf: HTML loading, declared so that the project builds; the Word/HTML issue
// hands it on to LibreOffice.
using System;
using System.IO;

namespace Aspose.Pdf
{
    public class HtmlLoadOptions
    {
        public PageInfo PageInfo { get; } = new PageInfo();
    }

    public partial class Document
    {
        public Document(string filename, HtmlLoadOptions options) { throw new NotImplementedException("Word-family, TXT, XML, HTML and email body to PDF"); }
        public Document(Stream stream, HtmlLoadOptions options) { throw new NotImplementedException("Word-family, TXT, XML, HTML and email body to PDF"); }
    }
}
