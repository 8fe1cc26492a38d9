/*
 * Builds PDFs with PDFsharp (text pages, image-only pages, a user password or a marked signature
 * field) and runs them through the converter and PdfAnalyzer. The tests cover PDF-to-PDF/A with a
 * list of passwords; separate targets for the encrypted, signed and PDFNONE kinds of PDF;
 * rasterising to one multi-page TIFF or to one JPEG per page; file type detection by content;
 * rendering for the document viewer; and PdfAnalyzer's checks. Frames opens multi-frame images,
 * and the caller must dispose the collection it returns.
 */
using ImageMagick;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PelvaDex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace PelvaDex.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// A PDF made by PDFsharp, one page per entry: text in Helvetica (a standard font, so no font
        /// file is needed), or for null an image only, as a scan has. Optionally with a user
        /// password, or with a signature field holding a (not verifiable) signature.
        /// </summary>
        private static string MakePdf(string file, string[] pages, string password = null, bool signed = false)
        {
            var pdf = new PdfDocument();
            foreach (string text in pages)
            {
                PdfPage page = pdf.AddPage();
                // A null entry gives a page that has only an image, like a scan.
                if (text == null)
                {
                    // XImage.FromFile reads from a path, so the gray image is first written as
                    // file + ".jpg" beside the PDF. That file stays on disk.
                    using (var scan = new MagickImage(MagickColors.Gray, 100, 100))
                        scan.Write(file + ".jpg");
                    using (XGraphics g = XGraphics.FromPdfPage(page))
                    using (XImage image = XImage.FromFile(file + ".jpg"))
                        g.DrawImage(image, 50, 50, 300, 300);
                    continue;
                }
                // The font dictionary is registered as /F1 in the page resources, which is the
                // name the content stream's Tf operator uses.
                var font = new PdfDictionary(pdf);
                font.Elements.SetName("/Type", "/Font");
                font.Elements.SetName("/Subtype", "/Type1");
                font.Elements.SetName("/BaseFont", "/Helvetica");
                var fonts = new PdfDictionary(pdf);
                fonts.Elements["/F1"] = font;
                page.Resources.Elements["/Font"] = fonts;
                // Inside BT...ET this selects F1 at 24 points, moves to 72,700 (measured from the
                // bottom-left) and shows the string with Tj. The text is put inside the
                // parentheses as it is, so each entry must be ASCII without parentheses or
                // backslashes.
                page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("BT /F1 24 Tf 72 700 Td (" + text + ") Tj ET"));
            }
            if (signed)
            {
                var value = new PdfDictionary(pdf);
                value.Elements.SetName("/Type", "/Sig");
                value.Elements.SetName("/Filter", "/Adobe.PPKLite");
                value.Elements["/Contents"] = new PdfString("0000");
                // One dictionary serves as both the signature field (/FT /Sig) and its widget
                // annotation, so the same object is listed in the page's /Annots and in the form's
                // /Fields.
                var field = new PdfDictionary(pdf);
                field.Elements.SetName("/FT", "/Sig");
                field.Elements.SetName("/Type", "/Annot");
                field.Elements.SetName("/Subtype", "/Widget");
                field.Elements["/Rect"] = new PdfRectangle(new XRect(72, 72, 200, 50));
                field.Elements["/T"] = new PdfString("Signature1");
                field.Elements["/V"] = value;
                // Adding the field as an indirect object gives it the Reference that both arrays
                // point to.
                pdf.Internals.AddObject(field);
                pdf.Pages[0].Elements["/Annots"] = new PdfArray(pdf, field.Reference);
                var form = new PdfDictionary(pdf);
                form.Elements["/Fields"] = new PdfArray(pdf, field.Reference);
                // SigFlags 3 sets bit 1 (SignaturesExist) and bit 2 (AppendOnly), as the PDF
                // standard defines them.
                form.Elements.SetInteger("/SigFlags", 3);
                pdf.Internals.Catalog.Elements["/AcroForm"] = form;
            }
            if (password != null)
            {
                // Setting a user password makes PDFsharp encrypt the file when it is saved. The
                // owner password is the user password plus "-owner".
                pdf.SecuritySettings.UserPassword = password;
                pdf.SecuritySettings.OwnerPassword = password + "-owner";
            }
            pdf.Save(file);
            return file;
        }

        private static MagickImageCollection Frames(string file) => new MagickImageCollection(file);

        [Fact]
        public void PdfToPdfOpensWithListedPasswordAndWritesUnencryptedPdfA()
        {
            string dir = TestHost.NewFolder();
            string src = MakePdf(Path.Combine(dir, "secret.pdf"), new[] { "Page one", "Page two" }, "s3cret");
            var export = TestHost.Add(new PdfExportSettings());
            // The PDF/A-1b compliance is set on the export profile, which is linked to the PDF
            // settings below.
            export.PdfExportTypeSettings.PdfComplianceFormat = PdfComplianceFormats.PDF_A_1b;
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.PDF);
            var pdfSettings = (PdfSettings)conv.GeneralSettings.ActiveTypeSettings;
            pdfSettings.PdfExportSettingsId = export.Id;
            // Only "s3cret" opens the file as its user. "wrong" opens nothing.
            pdfSettings.PdfPassWords = new[] { "wrong", "s3cret", "s3cret-owner" }.ToList();

            string[] media = TestHost.Convert(conv, src);

            Assert.Equal(new[] { Path.Combine(dir, "secret_c.pdf") }, media);
            // The output is opened without a password, which only works if it is not encrypted.
            using (PdfDocument result = PdfReader.Open(media[0], PdfDocumentOpenMode.Import))
                Assert.Equal(2, result.PageCount);
            // PDF/A-1 is identified in the XMP metadata, written here in attribute form.
            Assert.Contains("pdfaid:part='1'", File.ReadAllText(media[0]));
            Assert.False(PdfAnalyzer.IsPdfEncrypted(media[0]));

            // With neither usable password in the list, the conversion fails with
            // AsposeConversionException.
            pdfSettings.PdfPassWords = new[] { "", "wrong" }.ToList();
            Assert.Throws<AsposeConversionException>(() => TestHost.Convert(conv, src));
        }

        [Fact]
        public void PdfKindsTakeTheirOwnSettingsAndUniformUnselectedPassesThrough()
        {
            string dir = TestHost.NewFolder();
            string encrypted = MakePdf(Path.Combine(dir, "enc.pdf"), new[] { "Locked" }, "pw");
            string signed = MakePdf(Path.Combine(dir, "sig.pdf"), new[] { "Signed", "Two" }, signed: true);
            string text = MakePdf(Path.Combine(dir, "text.pdf"), new[] { "Text" });
            string scan = MakePdf(Path.Combine(dir, "scan.pdf"), new string[] { null });
            // The general target is NONE for all four selected PDF kinds. The loop gives three of
            // these kinds their own settings and targets.
            var conv = TestHost.Settings(ConversionFormats.NONE, SupportedFileFormats.PDFENCRY, SupportedFileFormats.PDFSIGNED, SupportedFileFormats.PDFNONE, SupportedFileFormats.PDF);
            foreach (var kind in new[] { (SupportedFileFormats.PDFENCRY, ConversionFormats.TIF), (SupportedFileFormats.PDFSIGNED, ConversionFormats.JPEG), (SupportedFileFormats.PDFNONE, ConversionFormats.PDF) })
            {
                conv.AddSpecificSettings(kind.Item1);
                conv.GetSpecificSettings(kind.Item1).ConversionFormat = kind.Item2;
            }
            // The password is added only to the encrypted kind's own settings.
            conv.GetSpecificSettings(SupportedFileFormats.PDFENCRY).ActiveTypeSettings.PdfPassWords.Add("pw");

            Assert.Equal(new[] { Path.Combine(dir, "enc_c.tif") }, TestHost.Convert(conv, encrypted));
            // The signed PDF's JPEG pages come back as one child document per page, named _c_1 and
            // _c_2.
            Assert.Equal(new[] { Path.Combine(dir, "sig_c_1.jpg"), Path.Combine(dir, "sig_c_2.jpg") }, TestHost.Run(conv, signed).process.Documents.Single().Children.Select(c => c.Media.Single().FileName));
            Assert.Equal(new[] { Path.Combine(dir, "text_c.pdf") }, TestHost.Convert(conv, text));
            Assert.Equal(new[] { Path.Combine(dir, "scan_c.pdf") }, TestHost.Convert(conv, scan));
            // The image-only scan goes through NONE and comes out as an exact byte copy named with
            // "_c".
            Assert.Equal(File.ReadAllBytes(scan), File.ReadAllBytes(Path.Combine(dir, "scan_c.pdf")));

            // The profile selects only TXT, so the PDF is not converted and its own path is
            // returned.
            Assert.Equal(new[] { text }, TestHost.Convert(TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.TXT), text));
        }

        [Fact]
        public void PdfToTifIsOneMultiPageTiffAndToJpegOneFilePerPage()
        {
            string dir = TestHost.NewFolder();
            string src = MakePdf(Path.Combine(dir, "two.pdf"), new[] { "One", "Two" });

            string[] tif = TestHost.Convert(TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.PDF), src);

            Assert.Equal(new[] { Path.Combine(dir, "two_c.tif") }, tif);
            using (var frames = Frames(tif[0]))
            {
                Assert.Equal(2, frames.Count);
                // 300 DPI times 8.27 inches, the width of PDFsharp's default A4 page, is about
                // 2481 pixels. The range allows for rounding.
                Assert.Equal(300.0, frames[0].Density.X);
                Assert.InRange(frames[0].Width, 2478u, 2481u);
            }

            var jpeg = TestHost.Run(TestHost.Settings(ConversionFormats.JPEG, SupportedFileFormats.PDF), src).process.Documents.Single();
            // Unlike the signed case above, these pages come back as two media on the single
            // document.
            Assert.Equal(new[] { Path.Combine(dir, "two_c_1.jpg"), Path.Combine(dir, "two_c_2.jpg") }, jpeg.Media.Select(m => m.FileName));
            using (var page = new MagickImage(jpeg.Media[1].FileName))
                Assert.Equal(MagickFormat.Jpeg, page.Format);
        }

        [Fact]
        public void IdentifyUnknownFileTypeReadsTheContent()
        {
            string dir = TestHost.NewFolder();
            var converter = new FileConverter(null, 1, CancellationToken.None);
            string pdf = MakePdf(Path.Combine(dir, "a.bin"), new[] { "x" });
            string png = Path.Combine(dir, "b.bin"), jpg = Path.Combine(dir, "c.bin"), txt = Path.Combine(dir, "d.bin");
            using (var image = new MagickImage(MagickColors.Red, 10, 10))
            {
                image.Write(png, MagickFormat.Png);
                image.Write(jpg, MagickFormat.Jpeg);
            }
            File.WriteAllText(txt, "just some text");

            // All four files share the .bin extension, so the type must be found from the content.
            // Plain text gives ".unk".
            Assert.Equal(new[] { ".pdf", ".png", ".jpg", ".unk" }, new[] { pdf, png, jpg, txt }.Select(converter.IdentifyUnknownFileType));
        }

        [Fact]
        public void DocumentViewerRendersPdfPagesAndImageFrames()
        {
            string dir = TestHost.NewFolder();
            var converter = new FileConverter(null, 1, CancellationToken.None);
            string pdf = MakePdf(Path.Combine(dir, "v.pdf"), new[] { "One", "Two", "Three" });
            string tif = Path.Combine(dir, "two-frames.tif");
            using (var frames = new MagickImageCollection { new MagickImage(MagickColors.Red, 20, 20), new MagickImage(MagickColors.Blue, 40, 40) })
                frames.Write(tif);

            // The whole PDF becomes a TIFF with one frame per page, each at 200 DPI.
            converter.GenerateDocViewerTiff(pdf, Path.Combine(dir, "view.tif"));
            // The page number is 1-based, so 2 means the second page. At 200 DPI, 8.27 inches is
            // about 1654 pixels.
            converter.GenerateDocViewerJpeg(pdf, Path.Combine(dir, "p2.jpg"), 2);
            // The same call also works on an image file. Here it takes the TIFF's second frame,
            // the 40-pixel blue one.
            converter.GenerateDocViewerJpeg(tif, Path.Combine(dir, "f2.jpg"), 2);

            Assert.Equal(3, converter.GetPdfPageCount(pdf));
            using (var view = Frames(Path.Combine(dir, "view.tif")))
                Assert.Equal(new[] { 200.0, 200.0, 200.0 }, view.Select(f => f.Density.X));
            using (var page = new MagickImage(Path.Combine(dir, "p2.jpg")))
                Assert.InRange(page.Width, 1652u, 1654u);
            using (var frame = new MagickImage(Path.Combine(dir, "f2.jpg")))
                Assert.InRange(frame.Width, 100u, 120u);
        }

        [Fact]
        public void PdfAnalyzerTellsEncryptedSignedTextAndPattern()
        {
            string dir = TestHost.NewFolder();
            string encrypted = MakePdf(Path.Combine(dir, "enc.pdf"), new[] { "x" }, "pw");
            // The upper-case .PDF extension is used on purpose, to show that the signature check
            // does not depend on extension case.
            string signed = MakePdf(Path.Combine(dir, "sig.PDF"), new[] { "x" }, signed: true);
            string text = MakePdf(Path.Combine(dir, "text.pdf"), new[] { "Nothing here", "Invoice 4711 due" });
            string scan = MakePdf(Path.Combine(dir, "scan.pdf"), new string[] { null, null });

            Assert.Equal(new[] { true, false }, new[] { encrypted, text }.Select(PdfAnalyzer.IsPdfEncrypted));
            Assert.Equal(new[] { true, false }, new[] { signed, text }.Select(PdfAnalyzer.IsPdfSigned));
            Assert.True(PdfAnalyzer.IsPdfImageAndText(text));
            Assert.False(PdfAnalyzer.IsPdfImageAndText(scan));
            // The upper-case pattern matches "Invoice 4711" on the second page, so with true the
            // search ignores case and covers every page.
            Assert.True(PdfAnalyzer.RegexExists(text, @"INVOICE\s+\d+", true));
            Assert.False(PdfAnalyzer.RegexExists(text, "receipt", true));
            // Even "." finds nothing in the scan, because its pages have no text layer.
            Assert.False(PdfAnalyzer.RegexExists(scan, ".", true));
        }
    }
}
