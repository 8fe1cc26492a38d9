/*
 * MakeDeck writes a flat ODF presentation and has LibreOffice turn it into the wanted format
 * through Tools.Soffice. PageTexts reads the text of each PDF page with PdfPig. DataFile finds
 * files in the Data folder beside this source. The tests cover presentations to PDF (including
 * PDF/A-1b through an export profile), encrypted PPTX, rasterising presentations to JPEG and DXF
 * drawings to TIFF, DXF to an A4 PDF or a NONE copy, PptAnalyzer text search, refused licences,
 * and mapping TIFF compression names to Aspose.Imaging values.
 */
using ImageMagick;
using PelvaDex.Settings;
using Stubs;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Aspose.Imaging.FileFormats.Tiff.Enums;
using Xunit;
using PdfPigDocument = UglyToad.PdfPig.PdfDocument;

namespace PelvaDex.Tests
{
    public class SlidesCadTests
    {
        /// <summary>
        /// A minimal DXF made of group-code and value line pairs. It has only an ENTITIES section,
        /// holding a LINE from (0,0) to (100,50) and a TEXT entity "PLAN A" that the DXF tests look
        /// for.
        /// </summary>
        private const string Dxf = "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0\n20\n0\n11\n100\n21\n50\n0\nTEXT\n8\n0\n10\n10\n20\n40\n40\n5\n1\nPLAN A\n0\nENDSEC\n0\nEOF\n";

        /// <summary>
        /// CallerFilePath makes the path relative to this source file rather than to the working
        /// directory.
        /// </summary>
        private static string DataFile(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", name);

        /// <summary>
        /// A presentation with one text slide per entry, written as flat ODF and made `ext` by
        /// LibreOffice.
        /// </summary>
        private static string MakeDeck(string dir, string ext, params string[] slides)
        {
            string fodp = Path.Combine(dir, "deck.fodp");
            // Each slide's text goes into the XML as it is, so entries must not contain markup
            // characters such as < or &.
            File.WriteAllText(fodp, "<?xml version=\"1.0\"?><office:document xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" office:version=\"1.2\" office:mimetype=\"application/vnd.oasis.opendocument.presentation\"><office:body><office:presentation>"
                + string.Concat(slides.Select(t => "<draw:page><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"20cm\" svg:height=\"3cm\"><draw:text-box><text:p>" + t + "</text:p></draw:text-box></draw:frame></draw:page>"))
                + "</office:presentation></office:body></office:document>");
            // The file that is returned keeps the base name deck, which the tests expect in output
            // names such as deck_c.pdf.
            return Tools.Soffice(fodp, ext, dir);
        }

        private static string[] PageTexts(string pdf)
        {
            // ToArray reads every page before the using block disposes the document. Select is
            // lazy, so without ToArray the pages would be read after disposal.
            using (var doc = PdfPigDocument.Open(pdf))
                return doc.GetPages().Select(p => p.Text).ToArray();
        }

        [Fact]
        public void PptxToPdfHasAPagePerSlideAndPdfA1bThroughTheExportProfile()
        {
            string dir = TestHost.NewFolder();
            string src = MakeDeck(dir, "pptx", "Alpha one", "Beta two");
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.PPTX);

            Assert.Equal(new[] { Path.Combine(dir, "deck_c.pdf") }, TestHost.Convert(conv, src));
            string[] pages = PageTexts(Path.Combine(dir, "deck_c.pdf"));
            Assert.Equal(2, pages.Length);
            // Spaces are removed before comparing, so the check does not depend on how the
            // extracted text spaces the words.
            Assert.Contains("Alphaone", pages[0].Replace(" ", ""));
            Assert.Contains("Betatwo", pages[1].Replace(" ", ""));

            var export = TestHost.Add(new PdfExportSettings());
            export.PdfExportTypeSettings.PdfComplianceFormat = PdfComplianceFormats.PDF_A_1b;
            ((PdfSettings)conv.GeneralSettings.ActiveTypeSettings).PdfExportSettingsId = export.Id;
            TestHost.Convert(conv, src);
            // The pattern accepts the PDF/A-1 marker in both XMP forms: the attribute
            // pdfaid:part='1' and the element <pdfaid:part>1.
            Assert.Matches("pdfaid:part(='|>)1", File.ReadAllText(Path.Combine(dir, "deck_c.pdf")));
        }

        [Fact]
        public void EncryptedPptxOpensWithTheListedPasswordAndFailsWithoutOne()
        {
            string dir = TestHost.NewFolder();
            string src = Path.Combine(dir, "locked.pptx");
            File.Copy(DataFile("encrypted.pptx"), src);
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.PPTX);
            // Only "secret" opens the encrypted file. "wrong" is also in the list.
            conv.GeneralSettings.ActiveTypeSettings.PptPassWords = new[] { "wrong", "secret" }.ToList();

            Assert.Equal(new[] { Path.Combine(dir, "locked_c.pdf") }, TestHost.Convert(conv, src));
            Assert.Contains("Lockeddeck", PageTexts(Path.Combine(dir, "locked_c.pdf")).Single().Replace(" ", ""));

            conv.GeneralSettings.ActiveTypeSettings.PptPassWords = new[] { "", "wrong" }.ToList();
            // A list holding only an empty and a wrong password fails with
            // AsposeConversionException.
            Assert.Throws<AsposeConversionException>(() => TestHost.Convert(conv, src));
        }

        [Fact]
        public void PresentationToJpegAndDrawingToTifRasteriseTheirPdf()
        {
            string dir = TestHost.NewFolder();
            string deck = MakeDeck(dir, "odp", "One", "Two");
            string plan = Path.Combine(dir, "plan.dxf");
            File.WriteAllText(plan, Dxf);

            // Each slide becomes its own JPEG, numbered from 1.
            Assert.Equal(new[] { "deck_c_1.jpg", "deck_c_2.jpg" }, TestHost.Convert(TestHost.Settings(ConversionFormats.JPEG, SupportedFileFormats.ODP), deck).Select(Path.GetFileName));
            // The DXF becomes a single TIFF page, at 300 DPI the size of A4: 8.27x11.69 inches
            // gives about 2481x3507 pixels.
            Assert.Equal(new[] { Path.Combine(dir, "plan_c.tif") }, TestHost.Convert(TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.DXF), plan));
            using (var frames = new MagickImageCollection(Path.Combine(dir, "plan_c.tif")))
            {
                Assert.Equal(1, frames.Count);
                Assert.Equal(300.0, frames[0].Density.X);
                Assert.InRange(frames[0].Width, 2478u, 2481u);
                Assert.InRange(frames[0].Height, 3504u, 3507u);
            }
        }

        [Fact]
        public void DxfIsDrawnOnOneA4PageAndNoneCopiesTheSource()
        {
            string dir = TestHost.NewFolder();
            string plan = Path.Combine(dir, "plan.dxf");
            File.WriteAllText(plan, Dxf);
            string notCad = Path.Combine(dir, "note.dxf");
            File.WriteAllText(notCad, "just text");
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.DXF);

            var run = TestHost.Run(conv, plan);
            Assert.Equal(new[] { Path.Combine(dir, "plan_c.pdf") }, run.process.Documents.Single().Media.Select(m => m.FileName));
            // Run also returns the progress messages, and one of them reports the A4 raster size
            // at 300 DPI.
            Assert.Contains(run.progress.Messages, m => m.Message.Contains("2481x3507 pixels (300 DPI)"));
            using (var doc = PdfPigDocument.Open(Path.Combine(dir, "plan_c.pdf")))
            {
                var page = doc.GetPages().Single();
                // PdfPig gives the page size in points, so A4 is 8.27 times 72, about 595.4, by
                // 11.69 times 72, about 841.7. The check uses one decimal place.
                Assert.Equal(8.27 * 72, page.Width, 1);
                Assert.Equal(11.69 * 72, page.Height, 1);
                Assert.Contains("PLAN", page.Text);
            }
            // A .dxf file that contains plain text instead of a drawing fails with
            // AsposeConversionException.
            Assert.Throws<AsposeConversionException>(() => TestHost.Convert(conv, notCad));

            // A NONE target copies the DXF to "_c.dxf", and its text must match the source
            // exactly.
            Assert.Equal(new[] { Path.Combine(dir, "plan_c.dxf") }, TestHost.Convert(TestHost.Settings(ConversionFormats.NONE, SupportedFileFormats.DXF), plan));
            Assert.Equal(Dxf, File.ReadAllText(Path.Combine(dir, "plan_c.dxf")));
        }

        [Fact]
        public void PptAnalyzerMatchesPortionsCaseSensitivelyAndByRegex()
        {
            string dir = TestHost.NewFolder();
            string pptx = MakeDeck(dir, "pptx", "Alpha one", "Beta two");
            var analyzer = new PptAnalyzer();

            Assert.True(analyzer.TextExists(pptx, "Beta"));
            // The search is case-sensitive, so "beta" does not match "Beta".
            Assert.False(analyzer.TextExists(pptx, "beta"));
            // The anchors ^ and $ match the single text "Alpha one" only if it is tested on its
            // own, not as part of the whole deck.
            Assert.True(analyzer.RegexExists(pptx, new Regex(@"^Alpha\s+one$")));
            Assert.False(analyzer.RegexExists(pptx, new Regex("Gamma")));
            // An empty path gives false rather than an exception.
            Assert.False(analyzer.TextExists("", "Beta"));
            Assert.False(analyzer.RegexExists("", new Regex(".")));

            // The presentation is released: the pptx that LibreOffice made of the odp is gone.
            string odp = MakeDeck(dir, "odp", "Gamma three");
            // The stubs-* temporary folders are counted before and after the odp searches. Equal
            // counts mean none are left behind.
            int tempFolders = Directory.GetDirectories(Path.GetTempPath(), "stubs-*").Length;
            Assert.True(analyzer.TextExists(odp, "Gamma three"));
            Assert.True(analyzer.RegexExists(odp, new Regex("three$")));
            Assert.Equal(tempFolders, Directory.GetDirectories(Path.GetTempPath(), "stubs-*").Length);
        }

        [Fact]
        public void LicencesAreRefused()
        {
            // Loading the Aspose licences is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new LicenseHandler().LoadAsposeLicenses());
        }

        [Fact]
        public void TiffCompressionNamesMapToImagingTiffCompressions()
        {
            var settings = new BaseCompressionSettings();
            // Each of the five names maps to the Aspose.Imaging TIFF compression in the same
            // position. RLE, for example, gives CcittRle.
            Assert.Equal(new[] { TiffCompressions.CcittFax3, TiffCompressions.CcittFax4, TiffCompressions.Lzw, TiffCompressions.CcittRle, TiffCompressions.None },
                new[] { "CCITT3", "CCITT4", "LZW", "RLE", "NONE" }.Select(settings.CompressionTypeAsposeImagingTiff).ToArray());
            // This mapping rejects the single-C spelling "CITT4", which
            // TifCompressionSettings.CompressionTypeAspose accepts.
            Assert.Throws<Exception>(() => settings.CompressionTypeAsposeImagingTiff("CITT4"));
        }
    }
}
