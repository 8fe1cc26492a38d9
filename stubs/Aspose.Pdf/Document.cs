// Stand-in for Aspose.Pdf's Document, pages and options: the PDF structure (open with password,
// pages, merge, delete, decrypt, save, compression) is handed to PDFsharp; page rendering to
// Magick.NET with ghostscript; flattening and PDF/A (1a made as 1b) to ghostscript's pdfwrite.
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Stubs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Pdf
{
    public partial class Document : IDisposable
    {
        internal PdfDocument Pdf;
        internal string FilePath;
        internal string Password = "";

        /// <summary>
        /// The PDF/A that ghostscript wrote, kept as it is until the document changes: PDFsharp
        /// always writes XMP metadata of its own when saving, which would drop the PDF/A part.
        /// </summary>
        internal byte[] PdfaBytes;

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
        /// Opens this document's file again in the given mode, with its password. PDFsharp
        /// modifies only what the owner password opens: a document that the user password opens
        /// is rebuilt from its imported pages.
        /// </summary>
        internal PdfDocument Open(PdfDocumentOpenMode mode)
        {
            try
            {
                return PdfReader.Open(FilePath, Password, mode);
            }
            catch (PdfReaderException e) when (mode == PdfDocumentOpenMode.Modify && e.Message.Contains("owner password is required"))
            {
                var rebuilt = new PdfDocument();
                foreach (PdfPage page in Open(PdfDocumentOpenMode.Import).Pages)
                    rebuilt.AddPage(page);
                return rebuilt;
            }
            catch (PdfReaderException e) when (e.Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new InvalidPasswordException(e.Message);
            }
        }

        /// <summary>
        /// The document as it stands now as PDF bytes, without encryption. PDFsharp saves a
        /// document only once, so it is opened again from these bytes and stays usable.
        /// </summary>
        internal byte[] Snapshot()
        {
            if (PdfaBytes != null)
                return PdfaBytes;
            var ms = new MemoryStream();
            Pdf.Save(ms, false);
            byte[] bytes = ms.ToArray();
            Pdf = PdfReader.Open(new MemoryStream(bytes), Password, PdfDocumentOpenMode.Modify);
            return bytes;
        }

        /// <summary>
        /// This document, as it stands now, opened for importing its pages into another one.
        /// </summary>
        internal PdfDocument OpenForImport()
        {
            return PdfReader.Open(new MemoryStream(Snapshot()), Password, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// The document as it stands now, pages first to last (one-based; every page when 0)
        /// rendered by ghostscript through Magick.NET at the given resolution, on white.
        /// </summary>
        internal MagickImageCollection Render(int dpi, int firstPage = 0, int lastPage = 0)
        {
            var settings = new MagickReadSettings { Density = new Density(dpi), Format = MagickFormat.Pdf };
            if (firstPage > 0)
            {
                settings.FrameIndex = (uint)(firstPage - 1);
                settings.FrameCount = (uint)(lastPage - firstPage + 1);
            }
            var images = new MagickImageCollection(Snapshot(), settings);
            foreach (IMagickImage<byte> image in images)
            {
                image.BackgroundColor = MagickColors.White;
                image.Alpha(AlphaOption.Remove);
            }
            return images;
        }

        /// <summary>
        /// The document, as it stands now, rewritten by ghostscript's pdfwrite with the given
        /// options; returns what ghostscript wrote and, in log, what it printed.
        /// </summary>
        private byte[] Rewrite(out string log, params string[] options)
        {
            string dir = Tools.NewTempFolder();
            try
            {
                string src = Path.Combine(dir, "in.pdf"), dst = Path.Combine(dir, "out.pdf");
                File.WriteAllBytes(src, Snapshot());
                log = Tools.Run("gs", new[] { "-dBATCH", "-dNOPAUSE", "-dSAFER", "-sDEVICE=pdfwrite", "-sOutputFile=" + dst }
                    .Concat(options).Concat(new[] { src }).ToArray());
                byte[] bytes = File.ReadAllBytes(dst);
                Pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
                return bytes;
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Form fields and annotations drawn into the page content (ghostscript), when there are any.
        /// </summary>
        public void Flatten()
        {
            if (Pdf.Internals.Catalog.Elements.ContainsKey("/AcroForm") || Pdf.Pages.Cast<PdfPage>().Any(p => p.Annotations.Count > 0))
            {
                PdfaBytes = null;
                Rewrite(out _, "-dPreserveAnnots=false", "-dShowAnnots=true", "-dShowAcroForm=true");
            }
        }

        /// <summary>
        /// True when the document's XMP metadata declares a PDF/A part.
        /// </summary>
        public bool IsPdfaCompliant
        {
            get
            {
                byte[] xmp = Pdf.Internals.Catalog.Elements.GetDictionary("/Metadata")?.Stream?.UnfilteredValue;
                return xmp != null && Encoding.UTF8.GetString(xmp).Contains("pdfaid:part");
            }
        }

        /// <summary>
        /// PDF/A-1b through ghostscript's pdfwrite (it makes no tagged PDF, so 1a is made as 1b),
        /// with an sRGB output intent. Features that PDF/A forbids are dropped
        /// (ConvertErrorAction.Delete) or kept (None: the file then may not comply). The log gets
        /// what ghostscript printed; false when it failed.
        /// </summary>
        public bool Convert(string outputLogFileName, PdfFormat format, ConvertErrorAction action)
        {
            string def = Path.Combine(Tools.NewTempFolder(), "pdfa_def.ps");
            File.WriteAllText(def, "[/_objdef {icc} /type /stream /OBJ pdfmark\n[{icc} << /N 3 >> /PUT pdfmark\n"
                + "[{icc} (" + IccProfile + ") (r) file /PUT pdfmark\n[/_objdef {intent} /type /dict /OBJ pdfmark\n"
                + "[{intent} << /Type /OutputIntent /S /GTS_PDFA1 /DestOutputProfile {icc} /OutputConditionIdentifier (sRGB) >> /PUT pdfmark\n"
                + "[{Catalog} << /OutputIntents [ {intent} ] >> /PUT pdfmark\n");
            try
            {
                byte[] bytes = Rewrite(out string log, "-dPDFA=1", "-dNOOUTERSAVE", "-sColorConversionStrategy=RGB",
                    "-dPDFACompatibilityPolicy=" + (action == ConvertErrorAction.Delete ? "1" : "0"), "--permit-file-read=" + IccProfile, def);
                File.WriteAllText(outputLogFileName, log);
                PdfaBytes = IsPdfaCompliant ? bytes : null;
                return PdfaBytes != null;
            }
            catch (InvalidOperationException e)
            {
                File.WriteAllText(outputLogFileName, e.Message);
                return false;
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(def), true);
            }
        }

        private const string IccProfile = "/usr/share/color/icc/ghostscript/srgb.icc";

        /// <summary>
        /// PDFsharp's compression: content streams and other streams flate-compressed at the
        /// best level, bilevel images CCITT, and (CompressImages) JPEG images written again by
        /// Magick.NET at ImageQuality when that makes them smaller. Unused objects are left out
        /// by PDFsharp's save in any case.
        /// </summary>
        public void OptimizeResources(OptimizationOptions options)
        {
            PdfaBytes = null;
            Pdf.Options.CompressContentStreams = true;
            Pdf.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
            Pdf.Options.EnableCcittCompressionForBilevelImages = true;
            if (!options.CompressImages || options.ImageQuality <= 0)
                return;
            foreach (PdfDictionary image in Pdf.Internals.GetAllObjects().OfType<PdfDictionary>())
            {
                if (image.Elements.GetName("/Subtype") != "/Image" || image.Elements.GetName("/Filter") != "/DCTDecode" || image.Elements.ContainsKey("/Decode"))
                    continue;
                using (var jpeg = new MagickImage(image.Stream.Value))
                {
                    if (jpeg.ColorSpace == ColorSpace.CMYK)
                        continue;
                    jpeg.Quality = (uint)options.ImageQuality;
                    byte[] smaller = jpeg.ToByteArray(MagickFormat.Jpeg);
                    if (smaller.Length < image.Stream.Value.Length)
                    {
                        image.Stream.Value = smaller;
                        image.Elements.SetInteger("/Length", smaller.Length);
                    }
                }
            }
        }

        /// <summary>
        /// The document is saved without encryption from now on.
        /// </summary>
        public void Decrypt()
        {
            Pdf.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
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
            File.WriteAllBytes(outputFileName, Snapshot());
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
        public Page this[int index] => new Page(owner, index);

        public Page Add()
        {
            owner.PdfaBytes = null;
            owner.Pdf.AddPage();
            return new Page(owner, Count);
        }

        public void Add(PageCollection pages)
        {
            owner.PdfaBytes = null;
            PdfDocument source = pages.owner.OpenForImport();
            foreach (PdfPage page in source.Pages)
            {
                owner.Pdf.AddPage(page);
            }
        }

        public void Delete(int index)
        {
            owner.PdfaBytes = null;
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
        internal readonly int Number;

        internal Page(Document owner, int number)
        {
            Owner = owner;
            Number = number;
        }

        /// <summary>
        /// Looked up by number: the owner's PDFsharp document is opened again after each snapshot.
        /// </summary>
        internal PdfPage PdfPage => Owner.Pdf.Pages[Number - 1];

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
