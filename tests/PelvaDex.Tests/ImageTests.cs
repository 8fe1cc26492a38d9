/*
 * Generates gradient pictures with Magick.NET and converts them through TestHost, or passes them
 * straight to ImageCleaner. It checks output names, densities, compression, page widths and the
 * pixel width of each page's first image, read with PDFsharp. A page's effective resolution is
 * image pixels divided by page points, times 72. Files lists a folder to show that no intermediate
 * file is left behind.
 */
using CEActImageCleanup;
using CEActImageCleanup.Settings;
using CECommon.Structures;
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PelvaDex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace PelvaDex.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A blue-to-yellow gradient at the given pixel size and pixels per inch. bilevel makes it
        /// a one-bit image.
        /// </summary>
        private static MagickImage Picture(uint width, uint height, double dpi, bool bilevel = false)
        {
            var image = new MagickImage("gradient:blue-yellow", width, height) { Density = new Density(dpi, dpi, DensityUnit.PixelsPerInch) };
            if (bilevel)
            {
                image.ColorType = ColorType.Bilevel;
                image.Depth = 1;
            }
            return image;
        }

        private static string Write(string dir, string name, params MagickImage[] frames)
        {
            // Writes all frames to one file in the format the extension names; a PDF gets one page
            // per frame.
            new MagickImageCollection(frames).Write(Path.Combine(dir, name));
            return Path.Combine(dir, name);
        }

        // Two pages: 2 x 3 inches, then 3 x 2 inches.
        private static string Pdf(string dir) => Write(dir, "doc.pdf", Picture(72, 108, 36), Picture(108, 72, 36));

        // Each page's width in points and the pixel width of its (first) image.
        private static (double Page, int Image)[] Pages(string file)
        {
            using (PdfDocument pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                return pdf.Pages.Cast<PdfPage>().Select(p =>
                {
                    // Takes the page's XObject dictionary and uses its first key as the image.
                    PdfDictionary images = p.Resources.Elements.GetDictionary("/XObject");
                    return (p.Width.Point, images.Elements.GetDictionary(images.Elements.Keys.First()).Elements.GetInteger("/Width"));
                }).ToArray();
        }

        private static string[] Files(string dir) => Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        /// <summary>
        /// Registers the settings with TestHost so a conversion can find them by Id; the quality of
        /// 40 is read back from the outputs.
        /// </summary>
        private static JpegCompressionSettings Jpeg40()
        {
            var jpeg = TestHost.Add(new JpegCompressionSettings());
            jpeg.CompressionSettingsColor.CompressionTypeInt = 3;
            jpeg.CompressionSettingsColor.Quality = 40;
            return jpeg;
        }

        private static ConvertSettings Settings(ConversionFormats format, Guid cleanup, Guid compression, params SupportedFileFormats[] selected)
        {
            ConvertSettings conv = TestHost.Settings(format, selected);
            conv.GeneralSettings.ActiveTypeSettings.ImageCleanupSettingsId = cleanup;
            conv.GeneralSettings.ActiveTypeSettings.CompressionSettingsId = compression;
            return conv;
        }

        [Fact]
        public void ImagesToPdfOnA4AndMultiFrameTiffPerFrame()
        {
            string dir = TestHost.NewFolder();
            string jpg = Write(dir, "photo.jpg", Picture(640, 480, 72));
            string tif = Write(dir, "scan.tif", Picture(400, 300, 100), Picture(300, 400, 100, true));
            ConvertSettings conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.JPG, SupportedFileFormats.TIF);

            Assert.Equal(new[] { Path.Combine(dir, "photo_cp.pdf") }, TestHost.Convert(conv, jpg));
            // A 640 x 480 photo lands on a page 842 points wide, which is A4 landscape, and keeps
            // its 640 pixels.
            Assert.Equal(new[] { (842.0, 640) }, Pages(Path.Combine(dir, "photo_cp.pdf")));
            Assert.Equal(new[] { Path.Combine(dir, "scan_cp.pdf") }, TestHost.Convert(conv, tif));
            // The two TIFF frames become two pages of one PDF, keeping widths of 400 and 300
            // pixels.
            Assert.Equal(new[] { 400, 300 }, Pages(Path.Combine(dir, "scan_cp.pdf")).Select(p => p.Image));
            // Few colours: Magick.NET writes a palette PNG, which PDFsharp does not take as it is.
            string png = Write(dir, "grey.png", new MagickImage("pattern:checkerboard", 300, 200));
            conv.SelectedFileFormats.Add(SupportedFileFormats.PNG);
            Assert.Equal(new[] { Path.Combine(dir, "grey_cp.pdf") }, TestHost.Convert(conv, png));
            // Only the sources and their PDFs remain.
            Assert.Equal(new[] { "grey.png", "grey_cp.pdf", "photo.jpg", "photo_cp.pdf", "scan.tif", "scan_cp.pdf" }, Files(dir));
        }

        [Fact]
        public void ImagesToJpegAndTifWithCompressionByBitDepth()
        {
            string dir = TestHost.NewFolder();
            string png = Write(dir, "pic.png", Picture(300, 200, 72));

            string[] jpg = TestHost.Convert(Settings(ConversionFormats.JPEG, Guid.Empty, Jpeg40().Id, SupportedFileFormats.PNG), png);
            Assert.Equal(new[] { Path.Combine(dir, "pic_ct.jpg") }, jpg);
            Assert.Equal(40u, new MagickImage(jpg[0]).Quality);

            var tifCompression = TestHost.Add(new TifCompressionSettings());
            tifCompression.CompressionSettingsColor.CompressionTypeInt = 2;
            tifCompression.CompressionSettingsMono.CompressionTypeInt = 3;
            string gif = Write(dir, "anim.gif", Picture(300, 200, 72), Picture(300, 200, 72, true));

            string[] tif = TestHost.Convert(Settings(ConversionFormats.TIF, Guid.Empty, tifCompression.Id, SupportedFileFormats.GIF), gif);
            Assert.Equal(new[] { Path.Combine(dir, "anim_ct.tif") }, tif);
            Assert.Equal(2, new MagickImageCollection(tif[0]).Count);
            string mono = Write(dir, "mono.png", Picture(300, 200, 72, true));
            string monoTif = TestHost.Convert(Settings(ConversionFormats.TIF, Guid.Empty, tifCompression.Id, SupportedFileFormats.PNG), mono).Single();
            // The bilevel image takes the mono settings rather than the colour ones, and comes out
            // Group4.
            Assert.Equal(CompressionMethod.Group4, new MagickImage(monoTif).Compression);
            string[] frames = TestHost.Convert(Settings(ConversionFormats.JPEG, Guid.Empty, Guid.Empty, SupportedFileFormats.GIF), gif);
            // JPEG holds one frame per file, so each GIF frame gets its own file, with "-0" and
            // "-1" after the name.
            Assert.Equal(new[] { "anim_ct-0.jpg", "anim_ct-1.jpg" }, frames.Select(Path.GetFileName));
            Assert.Equal(new[] { "anim.gif", "anim_ct.tif", "anim_ct-0.jpg", "anim_ct-1.jpg", "mono.png", "mono_ct.tif", "pic.png", "pic_ct.jpg" }, Files(dir));
        }

        [Fact]
        public void HeicToPdfThroughJpeg()
        {
            string dir = TestHost.NewFolder();
            string heic = Path.Combine(dir, "phone.heic");
            File.Copy(Path.Combine(Here(), "Files", "phone.heic"), heic);

            Assert.Equal(new[] { Path.Combine(dir, "phone_cp.pdf") }, TestHost.Convert(TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.HEIC), heic));
            // The page holds a 320-pixel-wide image. The listing below shows that no intermediate
            // JPEG remains.
            Assert.Equal(320, Pages(Path.Combine(dir, "phone_cp.pdf")).Single().Image);
            Assert.Equal(new[] { "phone.heic", "phone_cp.pdf" }, Files(dir));
        }

        [Fact]
        public void PdfToTifAndJpegWithCleanupAndCompression()
        {
            string dir = TestHost.NewFolder();
            string pdf = Pdf(dir);
            var cleanup = TestHost.Add(new CleanupSettings { ResampleDpiLowerLimit = 150 });
            var tifCompression = TestHost.Add(new TifCompressionSettings());

            string[] tif = TestHost.Convert(Settings(ConversionFormats.TIF, cleanup.Id, tifCompression.Id, SupportedFileFormats.PDF), pdf);
            // The PDF is rasterised ("_c") and then written as one TIF ("_ct") holding both pages.
            Assert.Equal(new[] { Path.Combine(dir, "doc_c_ct.tif") }, tif);
            // Both pages come out at 150 dpi, the lower limit in the cleanup settings.
            Assert.Equal(new[] { 150.0, 150.0 }, new MagickImageCollection(tif[0]).Select(i => i.Density.X));

            TestHost.Run(Settings(ConversionFormats.JPEG, Guid.Empty, Jpeg40().Id, SupportedFileFormats.PDF), pdf);
            Assert.Equal(40u, new MagickImage(Path.Combine(dir, "doc_c_2_ct.jpg")).Quality);
            // Rasterising for JPEG numbers the pages from 1 and writes one file per page.
            Assert.Equal(new[] { "doc.pdf", "doc_c_1_ct.jpg", "doc_c_2_ct.jpg", "doc_c_ct.tif" }, Files(dir));
        }

        [Fact]
        public void CleanupResamplesImagesAndPdfPagesTo300Dpi()
        {
            string dir = TestHost.NewFolder();
            string png = Write(dir, "scan.png", Picture(150, 200, 72));
            string pdf = Pdf(dir);
            var pageByPage = TestHost.Add(new CleanupSettings { ResampleDpiLowerLimit = 300 });
            var imageFirst = TestHost.Add(new CleanupSettings { ResampleDpiLowerLimit = 300, CleanupProcess = CleanupProcess.ImageFirst });

            ConvertSettings conv = Settings(ConversionFormats.PDF, pageByPage.Id, Guid.Empty, SupportedFileFormats.PNG, SupportedFileFormats.PDF);
            // 150 pixels at 72 dpi, resampled to 300 dpi, gives 150 / 72 * 300 = 625 pixels, with
            // one pixel of rounding allowed.
            Assert.InRange(Pages(TestHost.Convert(conv, png).Single()).Single().Image, 624, 626);
            Assert.Equal(new[] { Path.Combine(dir, "doc_c.pdf") }, TestHost.Convert(conv, pdf));
            // Pages 144 and 216 points wide are 2 and 3 inches, so at 300 dpi their images should
            // be 600 and 900 pixels wide, within 3 pixels.
            Assert.All(Pages(Path.Combine(dir, "doc_c.pdf")).Zip(new[] { 144.0, 216.0 }, (p, source) => p.Image - source / 72 * 300), d => Assert.InRange(d, -3, 3));

            string[] cleaned = TestHost.Convert(Settings(ConversionFormats.PDF, imageFirst.Id, Guid.Empty, SupportedFileFormats.PDF), pdf);
            // ImageFirst cleanup names the output doc_cl.pdf rather than doc_c.pdf.
            Assert.Equal(new[] { Path.Combine(dir, "doc_cl.pdf") }, cleaned);
            Assert.All(Pages(cleaned[0]), p => Assert.InRange(p.Image / p.Page * 72, 299, 301));
        }

        [Fact]
        public void CleanerResamplesOnlyBelowTheLimit()
        {
            var cleaner = new ImageCleaner(new Progress<ProgressMessage>(), 1, CancellationToken.None);
            var settings = new CleanupSettings { ResampleDpiLowerLimit = 300 };
            var perInch = Picture(144, 144, 72);
            var perCm = Picture(144, 144, 0);
            // 72 / 2.54 pixels per centimetre equals 72 per inch, the same as perInch but stated
            // in other units.
            perCm.Density = new Density(72 / 2.54, DensityUnit.PixelsPerCentimeter);
            var none = Picture(144, 144, 0);
            var fine = Picture(144, 144, 400);

            foreach (MagickImage image in new[] { perInch, perCm, none, fine })
                cleaner.PerformCleanup(settings, image);

            // 144 pixels at 72 dpi gives 144 * 300 / 72 = 600. The per-centimetre image and the
            // one with no density come out the same. At 400 dpi the image is already above the
            // limit and stays at 144.
            Assert.Equal(new uint[] { 600, 600, 600, 144 }, new[] { perInch, perCm, none, fine }.Select(i => i.Width));
            Assert.Equal(300, perCm.Density.X, 1);
        }

        /// <summary>
        /// CallerFilePath gives this source file's path, so Files/phone.heic is found beside the
        /// test source.
        /// </summary>
        private static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);
    }
}
