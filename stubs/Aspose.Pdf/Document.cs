// Stand-in for Aspose.Pdf's Document, pages and options: the PDF structure (open with password,
// pages, merge, delete, save) is handed to PDFsharp.
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aspose.Pdf
{
    public partial class Document : IDisposable
    {
        internal PdfDocument Pdf;
        internal string FilePath;
        internal string Password = "";

        public Document()
        {
            Pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string filename) : this(filename, "")
        {
        }

        public Document(string filename, string password)
        {
            FilePath = filename;
            Password = password ?? "";
            Pdf = Open(PdfDocumentOpenMode.Modify);
            Pages = new PageCollection(this);
        }

        public PageCollection Pages { get; }
        public PageInfo PageInfo { get; } = new PageInfo();

        /// <summary>
        /// Opens this document's file again in the given mode, with its password.
        /// </summary>
        internal PdfDocument Open(PdfDocumentOpenMode mode)
        {
            try
            {
                return PdfReader.Open(FilePath, Password, mode);
            }
            catch (PdfReaderException e) when (e.Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new InvalidPasswordException(e.Message);
            }
        }

        /// <summary>
        /// This document, as it stands now, opened for importing its pages into another one.
        /// </summary>
        internal PdfDocument OpenForImport()
        {
            var ms = new MemoryStream();
            Pdf.Save(ms, false);
            ms.Position = 0;
            return PdfReader.Open(ms, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// The document as it stands now, pages first to last (one-based; every page when 0)
        /// rendered by ghostscript through Magick.NET at the given resolution.
        /// </summary>
        internal MagickImageCollection Render(int dpi, int firstPage = 0, int lastPage = 0)
        {
            var ms = new MemoryStream();
            Pdf.Save(ms, false);
            var settings = new MagickReadSettings { Density = new Density(dpi), Format = MagickFormat.Pdf };
            if (firstPage > 0)
            {
                settings.FrameIndex = (uint)(firstPage - 1);
                settings.FrameCount = (uint)(lastPage - firstPage + 1);
            }
            return new MagickImageCollection(ms.ToArray(), settings);
        }

        public void Save(string outputFileName)
        {
            if (Pdf.PageCount == 0)
            {
                // PDFsharp writes no document without pages: this one has an empty page tree.
                string pdf = "%PDF-1.4\n", cat = "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n", pages = "2 0 obj\n<< /Type /Pages /Kids [] /Count 0 >>\nendobj\n";
                int xref = pdf.Length + cat.Length + pages.Length;
                File.WriteAllText(outputFileName, pdf + cat + pages + "xref\n0 3\n0000000000 65535 f \n" + pdf.Length.ToString("D10") + " 00000 n \n" +
                    (pdf.Length + cat.Length).ToString("D10") + " 00000 n \ntrailer\n<< /Size 3 /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                return;
            }
            Pdf.Save(outputFileName);
        }

        public void Dispose()
        {
            Pdf?.Dispose();
        }
    }

    public partial class PageCollection : IEnumerable<Page>
    {
        private readonly Document owner;

        internal PageCollection(Document owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Pdf.PageCount;

        /// <summary>
        /// One-based, as in Aspose.Pdf.
        /// </summary>
        public Page this[int index] => new Page(owner, owner.Pdf.Pages[index - 1]);

        public Page Add()
        {
            return new Page(owner, owner.Pdf.AddPage());
        }

        public void Add(PageCollection pages)
        {
            PdfDocument source = pages.owner.OpenForImport();
            foreach (PdfPage page in source.Pages)
            {
                owner.Pdf.AddPage(page);
            }
        }

        public void Delete(int index)
        {
            owner.Pdf.Pages.RemoveAt(index - 1);
        }

        public IEnumerator<Page> GetEnumerator()
        {
            return Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class Page : IDisposable
    {
        internal readonly Document Owner;
        internal readonly PdfPage PdfPage;

        internal Page(Document owner, PdfPage page)
        {
            Owner = owner;
            PdfPage = page;
        }

        public PageInfo PageInfo { get; } = new PageInfo();

        public void Dispose()
        {
        }
    }

    public class PageInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public MarginInfo Margin { get; set; } = new MarginInfo();
    }

    public class MarginInfo
    {
        public MarginInfo()
        {
        }

        public MarginInfo(double left, double bottom, double right, double top)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
        }

        public double Left { get; set; }
        public double Bottom { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

    public enum PdfFormat
    {
        PDF_A_1A,
        PDF_A_1B
    }

    public enum ConvertErrorAction
    {
        Delete,
        None
    }
}
