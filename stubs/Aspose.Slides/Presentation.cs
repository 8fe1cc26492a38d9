// Stand-in for Aspose.Slides. Hands on to: msoffcrypto-tool for an encrypted file (one try per
// password); DocumentFormat.OpenXml for the slides' text (a PPT or ODP is first made pptx by
// LibreOffice); LibreOffice's impress_pdf_Export filter for the PDF (JpegQuality as its Quality,
// PdfA1b as SelectPdfVersion 1; LibreOffice always Flate-compresses text and keeps metafiles as
// vectors, so TextCompression and SaveMetafilesAsPng change nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Stubs;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public class Presentation : IDisposable
    {
        private readonly string source;
        private readonly List<string> tempFolders = new List<string>();
        private List<Slide> slides;

        public Presentation(string file) : this(file, null) { }

        public Presentation(string file, LoadOptions options)
        {
            // Nothing opens an unencrypted file here, so a missing file only fails when Slides is
            // first read or Save runs; Aspose.Slides opens it in this constructor.
            source = file;
            if (Tools.IsEncryptedOffice(file))
            {
                if (options?.Password == null || !Tools.TryDecryptOffice(file, options.Password, out source))
                    throw new InvalidPasswordException("The presentation '" + file + "' is encrypted and the password does not open it.");
                tempFolders.Add(Path.GetDirectoryName(source));
            }
        }

        /// <summary>
        /// The slides in show order, read on first use.
        /// </summary>
        public List<Slide> Slides => slides ?? (slides = ReadSlides());

        /// <summary>
        /// The format argument is ignored in this stub, which always writes a PDF.
        /// </summary>
        public void Save(string file, Export.SaveFormat format, Export.PdfOptions options)
        {
            string filter = "{\"Quality\":{\"type\":\"long\",\"value\":\"" + options.JpegQuality + "\"}";
            if (options.Compliance == Export.PdfCompliance.PdfA1b)
                filter += ",\"SelectPdfVersion\":{\"type\":\"long\",\"value\":\"1\"}";
            string pdf = Tools.Soffice(source, "pdf:impress_pdf_Export:" + filter + "}", NewTempFolder());
            File.Copy(pdf, file, true);
        }

        public void Dispose()
        {
            foreach (string dir in tempFolders)
                try { Directory.Delete(dir, true); } catch (IOException) { }
            tempFolders.Clear();
        }

        private string NewTempFolder()
        {
            string dir = Tools.NewTempFolder();
            tempFolders.Add(dir);
            return dir;
        }

        private List<Slide> ReadSlides()
        {
            string pptx = source;
            if (!Path.GetExtension(source).Equals(".pptx", StringComparison.OrdinalIgnoreCase))
                pptx = Tools.Soffice(source, "pptx", NewTempFolder());
            using (PresentationDocument doc = PresentationDocument.Open(pptx, false))
            {
                PresentationPart part = doc.PresentationPart;
                var ids = part.Presentation.SlideIdList?.Elements<P.SlideId>() ?? Enumerable.Empty<P.SlideId>();
                return ids.Select(id => new Slide(((SlidePart)part.GetPartById(id.RelationshipId)).Slide)).ToList();
            }
        }
    }

    public class Slide
    {
        internal readonly TextFrame[] TextFrames;

        /// <summary>
        /// Every text body of the slide: shapes (also in groups) and table cells.
        /// </summary>
        internal Slide(OpenXmlElement slide)
        {
            TextFrames = slide.Descendants().Where(e => e is P.TextBody || e is A.TextBody).Select(e => new TextFrame(e)).ToArray();
        }
    }

    public class TextFrame
    {
        internal TextFrame(OpenXmlElement body)
        {
            Paragraphs = body.Elements<A.Paragraph>().Select(p => new Paragraph(p)).ToList();
        }

        public IEnumerable<Paragraph> Paragraphs { get; }
    }

    public class Paragraph
    {
        internal Paragraph(A.Paragraph paragraph)
        {
            Portions = paragraph.Elements().Where(e => e is A.Run || e is A.Field).Select(e => new Portion(e.GetFirstChild<A.Text>()?.Text ?? "")).ToList();
        }

        public IEnumerable<Portion> Portions { get; }
    }

    public class Portion
    {
        internal Portion(string text) { Text = text; }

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
        public static TextFrame[] GetAllTextBoxes(Slide slide) => slide.TextFrames;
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
