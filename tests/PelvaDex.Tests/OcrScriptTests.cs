/*
 * Tests OCR export and script conversions. WordsImage draws a line of text into a PNG or an
 * image-only PDF. UseSolution points the static Scripting.SolutionFolder at a new folder holding
 * the example's sample conversion script. ScriptSettingsFor builds a SCRIPT profile that names a
 * script class. The OCR test checks that a PDF profile counts as an OCR conversion only after it
 * is linked to an export profile of the ABBYY type, and that the output can then be searched for
 * the drawn words. The script tests call UseSolution first, because their conversions and class
 * lookups work against that folder.
 */
using CECommon;
using CEScripting;
using ImageMagick;
using ImageMagick.Drawing;
using PelvaDex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace PelvaDex.Tests
{
    public class OcrScriptTests
    {
        /// <summary>
        /// An image (PNG, or an image-only PDF) carrying printed words.
        /// </summary>
        private static string WordsImage(string dir, string name)
        {
            // ImageMagick chooses the output format from the extension of name, so the same
            // drawing becomes either a PNG or a PDF that holds only an image.
            string file = Path.Combine(dir, name);
            using (var img = new MagickImage(MagickColors.White, 900, 160))
            {
                // The font is read from this fixed file path, so it must exist on the test
                // machine. The text "Invoice Pelican 4711" is what the OCR test searches for
                // afterwards. A 48-point font on a baseline at y=100 fits inside the
                // 160-pixel-high canvas.
                new Drawables().Font("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf").FontPointSize(48).FillColor(MagickColors.Black).Text(20, 100, "Invoice Pelican 4711").Draw(img);
                // The density gives a PDF written from this image its page size. At 150 DPI,
                // 900x160 pixels is 6 by about 1.07 inches.
                img.Density = new Density(150, 150, DensityUnit.PixelsPerInch);
                img.Write(file);
            }
            return file;
        }

        /// <summary>
        /// A fresh scripting solution holding the example's sample conversion script.
        /// </summary>
        private static void UseSolution([CallerFilePath] string me = "")
        {
            // Each call gets a fresh folder, so a class copied by one test cannot show up in
            // another test's solution.
            Scripting.SolutionFolder = TestHost.NewFolder();
            string folder = Directory.CreateDirectory(Path.Combine(Scripting.SolutionFolder, ScriptSettings.FolderName)).FullName;
            // CallerFilePath fills me with this source file's path, so the sample script is found
            // two levels above the tests folder whatever the working directory is.
            File.Copy(Path.Combine(Path.GetDirectoryName(me), "..", "..", "example", "Scripts", "Conversion", "SampleConversion.cs"), Path.Combine(folder, "SampleConversion.cs"));
        }

        private static ConvertSettings ScriptSettingsFor(string scriptClass, params SupportedFileFormats[] selected)
        {
            // The cast on the next line expects the SCRIPT format to give ScriptSettings as the
            // active type settings.
            var conv = TestHost.Settings(ConversionFormats.SCRIPT, selected);
            ((ScriptSettings)conv.GeneralSettings.ActiveTypeSettings).ScriptClass = scriptClass;
            return conv;
        }

        [Fact]
        public void AbbyyExportMakesSearchablePdfOfImageAndPdf()
        {
            string dir = TestHost.NewFolder();
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.PNG, SupportedFileFormats.PDF);
            var converter = new FileConverter(null, 1, CancellationToken.None);
            // A PNG under a PDF profile is not an OCR conversion until an export profile is
            // linked.
            Assert.False(converter.IsAbbyyConversion(conv, "a.png"));

            // The export profile is added through TestHost and linked by its Id on the next line.
            var abbyy = TestHost.Add(new PdfExportSettings { PdfExportType = PdfExportTypes.ABBYY });
            ((PdfSettings)conv.GeneralSettings.ActiveTypeSettings).PdfExportSettingsId = abbyy.Id;
            foreach (string file in new[] { WordsImage(dir, "photo.png"), WordsImage(dir, "scan.pdf") })
            {
                Assert.True(converter.IsAbbyyConversion(conv, file));
                string result = TestHost.Convert(conv, file).Single();
                // Both the PNG and the PDF input give a file in the same folder, named with the
                // input's base name plus "_ocr.pdf".
                Assert.Equal(Path.Combine(dir, Path.GetFileNameWithoutExtension(file) + "_ocr.pdf"), result);
                // \s+ lets the match work whatever spacing OCR puts between the two words.
                Assert.True(PdfAnalyzer.RegexExists(result, @"Pelican\s+4711", true));
            }
        }

        [Fact]
        public void ScriptConvertsPngAndNamesMissingClass()
        {
            UseSolution();
            string dir = TestHost.NewFolder();
            string png = Path.Combine(dir, "a.png");
            // These bytes are not a valid PNG. The sample script only copies the file, and the
            // copy is compared byte for byte.
            File.WriteAllBytes(png, new byte[] { 1, 2, 3 });

            var (process, progress) = TestHost.Run(ScriptSettingsFor(ScriptSettings.DefaultName, SupportedFileFormats.PNG), png);
            Assert.Equal(Path.Combine(dir, "a_sc.png"), process.Documents.Single().Media.Single().FileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "a_sc.png")));
            Assert.Contains(progress.Messages, m => m.Message == "SampleConversion: a.png copied to a_sc.png");

            // When the class is unknown, the whole run fails with a message that names the
            // requested class.
            var e = Assert.ThrowsAny<Exception>(() => TestHost.Run(ScriptSettingsFor("NoSuchConversion", SupportedFileFormats.PNG), png));
            Assert.Equal("Script conversion 'NoSuchConversion' has no corresponding class in scripting solution", e.Message);
        }

        [Fact]
        public void ScriptPdfIsClassifiedFirst()
        {
            UseSolution();
            string dir = TestHost.NewFolder();
            string scan = WordsImage(dir, "scan.pdf");
            string text = Path.Combine(dir, "text.pdf");
            // tesseract with the "pdf" config writes text.pdf from the rendered PNG: a PDF that
            // carries both an image and recognised text.
            Stubs.Tools.Run("tesseract", WordsImage(dir, "text.png"), Path.Combine(dir, "text"), "pdf");

            // Image-and-text PDFs are passed on as they are; other PDFs go to the script.
            var conv = ScriptSettingsFor(ScriptSettings.DefaultName, SupportedFileFormats.PDF, SupportedFileFormats.PDFNONE);
            // PDFNONE gets its own NONE target, so text.pdf comes back as a plain "_c" copy, while
            // scan.pdf goes to the script and gets "_sc".
            conv.SpecificSettings.Add(new ConvertTypeSettings { FileFormat = SupportedFileFormats.PDFNONE, ConversionFormat = ConversionFormats.NONE });

            Assert.Equal(new[] { Path.Combine(dir, "scan_sc.pdf") }, TestHost.Convert(conv, scan));
            Assert.Equal(new[] { Path.Combine(dir, "text_c.pdf") }, TestHost.Convert(conv, text));
        }

        [Fact]
        public void ScriptSettingsValidateAndPasteWithRename()
        {
            UseSolution();
            var settings = new ScriptSettings { ScriptClass = "" };
            // The empty-name error is reported before ExecutingAssembly is changed.
            Assert.Contains(settings.Validate(null), r => r.Message == "Conversion script class cannot be empty");
            // Global.ExecutingAssembly is static and shared, so it is restored in finally even if
            // an assertion fails.
            Global.ExecutingAssembly = ExecutingAssembly.ActConvert;
            try
            {
                settings.ScriptClass = "NoSuchConversion";
                Assert.Equal("Conversion script class is selected but cannot be found in the script solution.", settings.Validate(null).Single().Message);
                settings.ScriptClass = ScriptSettings.DefaultName;
                Assert.Empty(settings.Validate(null));
            }
            finally
            {
                Global.ExecutingAssembly = ExecutingAssembly.Desktop;
            }

            // StoreItems has to run before UpdateFromStored. With Rename, the pasted class takes
            // the next free name, here SampleConversion with 1 added.
            settings.StoreItems();
            settings.UpdateFromStored(RulePasteLogic.Rename);
            Assert.Equal("SampleConversion1", settings.ScriptClass);
            // Both classes compile side by side: the copy's text carries its new name.
            Assert.NotNull(Scripting.GetCompilationAssembly(CancellationToken.None).Result.GetType("SampleConversion1"));
        }
    }
}
