/*
 * Builds workbooks with ClosedXML, converts them through TestHost and checks the media by file
 * name, page text and page size, which are read back with PdfPig. The local Settings helper
 * selects XLSX, XLS and CSV sources and lets a test change the active type settings before the
 * run. The cases cover which sheets become media, A4 to A3 scaling, blank pages and page limits,
 * merging, passwords, legacy XLS, text output and ExcelAnalyzer.
 */
using ClosedXML.Excel;
using PelvaDex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using Xunit;

namespace PelvaDex.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// Lets fill add the sheets, saves the workbook as dir/name and returns that path.
        /// </summary>
        private static string Book(string dir, string name, Action<XLWorkbook> fill)
        {
            string file = Path.Combine(dir, name);
            using (var book = new XLWorkbook())
            {
                fill(book);
                book.SaveAs(file);
            }
            return file;
        }

        /// <summary>
        /// The text of each page.
        /// </summary>
        private static string[] Pages(string pdf)
        {
            using (PdfDocument doc = PdfDocument.Open(pdf))
                return doc.GetPages().Select(p => p.Text).ToArray();
        }

        /// <summary>
        /// The page sizes in points, as "width x height".
        /// </summary>
        private static string[] Sizes(string pdf)
        {
            // Sizes are rounded to whole points, so A4 landscape reads "842x595" and A3 landscape
            // reads "1191x842".
            using (PdfDocument doc = PdfDocument.Open(pdf))
                return doc.GetPages().Select(p => Math.Round(p.Width) + "x" + Math.Round(p.Height)).ToArray();
        }

        private static ConvertSettings Settings(ConversionFormats format, Action<TypeSettings> set = null)
        {
            var conv = TestHost.Settings(format, SupportedFileFormats.XLSX, SupportedFileFormats.XLS, SupportedFileFormats.CSV);
            // set changes the active type settings in place, before the conversion reads them.
            set?.Invoke(conv.GeneralSettings.ActiveTypeSettings);
            return conv;
        }

        /// <summary>
        /// CallerFilePath gives this source file's path at compile time, so the file is found in a
        /// Data folder beside the test source.
        /// </summary>
        private static string DataFile(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", name);

        [Fact]
        public void OnePdfPerVisibleNonEmptySheet()
        {
            string dir = TestHost.NewFolder();
            string four = Book(dir, "four.xlsx", b =>
            {
                b.AddWorksheet("Data").Cell(1, 1).SetValue("Hello");
                b.AddWorksheet("Secret").Hide().Cell(1, 1).SetValue("Hidden");
                b.AddWorksheet("Empty");
                b.AddWorksheet("Notes").Cell(1, 1).SetValue("World");
            });
            string one = Book(dir, "one.xlsx", b => b.AddWorksheet("Only").Cell(1, 1).SetValue("Single"));
            string empty = Book(dir, "empty.xlsx", b => { b.AddWorksheet("A"); b.AddWorksheet("B"); });

            string[] media = TestHost.Convert(Settings(ConversionFormats.PDF), four);

            // There is one medium per visible sheet with content, named workbook + "_c_" + sheet
            // name + "_" + sheet index. Data is 0 and Notes is 3, while the hidden Secret (1) and
            // Empty (2) give no medium.
            Assert.Equal(new[] { "four_c_Data_0.pdf", "four_c_Notes_3.pdf" }, media.Select(Path.GetFileName));
            Assert.Equal(new[] { "Hello" }, Pages(media[0]));
            Assert.Equal(new[] { "World" }, Pages(media[1]));
            // A one-sheet workbook gives a single PDF named only workbook + "_c", with no sheet
            // name or index.
            Assert.Equal(new[] { Path.Combine(dir, "one_c.pdf") }, TestHost.Convert(Settings(ConversionFormats.PDF), one));
            // The last empty sheet is still rendered, but its one blank page is removed, so the
            // sheet is dropped and the workbook stays the medium.
            Assert.Equal(new[] { empty }, TestHost.Convert(Settings(ConversionFormats.PDF), empty));
        }

        [Fact]
        public void A4ScalingTurnsLandscapeThenA3AndHonoursTheA3Limit()
        {
            string dir = TestHost.NewFolder();
            string file = Book(dir, "wide.xlsx", b =>
            {
                IXLWorksheet mid = b.AddWorksheet("Mid"), wide = b.AddWorksheet("Wide");
                for (int c = 1; c <= 30; c++)
                {
                    if (c <= 10) mid.Cell(1, c).SetValue("Mid " + c);
                    wide.Cell(1, c).SetValue("Wide " + c);
                }
                mid.Columns(1, 10).Width = 15;
                wide.Columns(1, 30).Width = 16;
            });

            string[] media = TestHost.Convert(Settings(ConversionFormats.PDF), file);

            // Mid's ten columns of width 15 fit A4 once the page is turned to landscape. Wide's
            // thirty columns of width 16 need A3 landscape.
            Assert.Equal(new[] { "842x595" }, Sizes(media[0]));
            Assert.Equal(new[] { "1191x842" }, Sizes(media[1]));
            // Wide's scale on A3 comes to 41, below the limit of 50 set here, so the run throws
            // with that number in the message.
            var e = Assert.ThrowsAny<Exception>(() => TestHost.Convert(Settings(ConversionFormats.PDF, t => t.ExcelThrowErrorBelowA3Scale = 50), file));
            Assert.Contains("Excel conversion exceeds min allowed scaling on A3 papersize: 41", e.Message);
        }

        [Fact]
        public void BlankPagesAreRemovedAndMaxPagesFails()
        {
            string dir = TestHost.NewFolder();
            string file = Book(dir, "pages.xlsx", b =>
            {
                IXLWorksheet gap = b.AddWorksheet("Gap");
                gap.Cell(1, 1).SetValue("Top");
                // A lone space far down the sheet stretches the print area onto a later page that
                // shows nothing, so that page counts as blank.
                gap.Cell(120, 1).SetValue(" ");
                b.AddWorksheet("Blank").Cell(1, 1).SetValue(" ");
            });

            string[] media = TestHost.Convert(Settings(ConversionFormats.PDF), file);

            // Only Gap remains, with one page. The Blank sheet holds only a space and is dropped.
            Assert.Equal(new[] { "pages_c_Gap_0.pdf" }, media.Select(Path.GetFileName));
            Assert.Equal(new[] { "Top" }, Pages(media[0]));
            // A limit of one page makes the run fail, although only one page is left in the
            // output.
            var e = Assert.ThrowsAny<Exception>(() => TestHost.Convert(Settings(ConversionFormats.PDF, t => t.ExcelThrowErrorOnMaxPages = 1), file));
            Assert.Contains("Excel conversion exceeds max allowed amount of pdf pages", e.Message);
        }

        [Fact]
        public void MergedSheetsAndSubDocuments()
        {
            string dir = TestHost.NewFolder();
            string file = Book(dir, "merge.xlsx", b =>
            {
                b.AddWorksheet("First").Cell(1, 1).SetValue("One");
                b.AddWorksheet("Second").Cell(1, 1).SetValue("Two");
            });

            string[] merged = TestHost.Convert(Settings(ConversionFormats.PDF, t => t.ExcelMergeSheets = true), file);
            // Merging gives one PDF named after the workbook with no "_c" part, holding one page
            // per sheet in sheet order.
            Assert.Equal(new[] { Path.Combine(dir, "merge.pdf") }, merged);
            Assert.Equal(new[] { "One", "Two" }, Pages(merged[0]));

            var run = TestHost.Run(Settings(ConversionFormats.PDF, t => t.ExcelCreateSubDocuments = true), file);
            // With sub-documents, each sheet becomes a child of the workbook's document.
            Assert.Equal(2, run.process.Documents.Single().Children.Count);

            // The merge reads the sheets' PDFs also when the target is TIF, and is named after it.
            string[] tif = TestHost.Convert(Settings(ConversionFormats.TIF, t => t.ExcelMergeSheets = true), file);
            Assert.Equal(new[] { Path.Combine(dir, "merge.tif") }, tif);
            // Each page of the merged PDF becomes one TIF frame.
            Assert.Equal(2, new ImageMagick.MagickImageCollection(tif[0]).Count);
        }

        [Fact]
        public void PdfAExportAddsEachSheetOnce()
        {
            string dir = TestHost.NewFolder();
            string file = Book(dir, "pdfa.xlsx", b =>
            {
                b.AddWorksheet("First").Cell(1, 1).SetValue("One");
                b.AddWorksheet("Second").Cell(1, 1).SetValue("Two");
            });
            // Add registers the export settings so that PdfExportSettingsId can find them by Id.
            var export = TestHost.Add(new PdfExportSettings());
            export.PdfExportTypeSettings.PdfComplianceFormat = PdfComplianceFormats.PDF_A_1b;

            string[] media = TestHost.Convert(Settings(ConversionFormats.PDF, t => ((PdfSettings)t).PdfExportSettingsId = export.Id), file);

            // PDF/A export still gives exactly one medium per sheet.
            Assert.Equal(new[] { "pdfa_c_First_0.pdf", "pdfa_c_Second_1.pdf" }, media.Select(Path.GetFileName));
        }

        [Fact]
        public void EncryptedWorkbookOpensWithListedPasswordAndXlsConverts()
        {
            string dir = TestHost.NewFolder();
            string locked = Path.Combine(dir, "locked.xlsx");
            // Copied into the folder so the output lands beside it.
            File.Copy(DataFile("encrypted.xlsx"), locked);
            // A wide sheet: the page setup that LibreOffice writes must not stop the fit to width.
            string xls = Stubs.Tools.Soffice(Book(dir, "old.xlsx", b =>
            {
                IXLWorksheet old = b.AddWorksheet("Old");
                old.Cell(1, 1).SetValue("Legacy");
                old.Cell(1, 30).SetValue("End");
                old.Columns(1, 30).Width = 16;
            }), "xls", TestHost.NewFolder());
            File.Move(xls, Path.Combine(dir, "legacy.xls"));

            // The passwords are tried in list order: the empty one and "wrong" fail, and "secret"
            // opens the file.
            string[] media = TestHost.Convert(Settings(ConversionFormats.PDF, t => t.ExcelPassWords = new[] { "", "wrong", "secret" }.ToList()), locked);

            Assert.Equal(new[] { Path.Combine(dir, "locked_c.pdf") }, media);
            Assert.Contains("locked", Pages(media[0])[0]);
            // When no listed password works, the error carries "Invalid password".
            var e = Assert.ThrowsAny<Exception>(() => TestHost.Convert(Settings(ConversionFormats.PDF, t => t.ExcelPassWords = new[] { "wrong" }.ToList()), locked));
            Assert.Contains("Invalid password", e.Message);
            string legacy = TestHost.Convert(Settings(ConversionFormats.PDF), Path.Combine(dir, "legacy.xls")).Single();
            // Thirty columns of width 16, as in the scaling test, so the XLS also lands on A3
            // landscape.
            Assert.Equal(new[] { "1191x842" }, Sizes(legacy));
            Assert.Contains("Legacy", Pages(legacy)[0]);
        }

        [Fact]
        public void SheetsAndCsvToTextWithTheSeparator()
        {
            string dir = TestHost.NewFolder();
            string file = Book(dir, "text.xlsx", b =>
            {
                IXLWorksheet rows = b.AddWorksheet("Rows");
                rows.Cell(1, 1).SetValue("a");
                rows.Cell(1, 2).SetValue("b;c");
                rows.Cell(2, 1).SetValue(7);
                b.AddWorksheet("More").Cell(1, 1).SetValue("x");
            });
            string csv = Path.Combine(dir, "list.csv");
            File.WriteAllText(csv, "name,qty\n\"Smith, J\",3\n");

            string[] csvs = TestHost.Convert(Settings(ConversionFormats.CSV, t => ((CsvSettings)t).ExcelTxtSeparator = "|"), file);
            string[] txts = TestHost.Convert(Settings(ConversionFormats.CSV, t => ((CsvSettings)t).ExcelConversionFormat = ExcelConversionFormats.Txt), file);
            string[] fromCsv = TestHost.Convert(Settings(ConversionFormats.CSV, t => ((CsvSettings)t).ExcelTxtSeparator = "|"), csv);

            Assert.Equal(new[] { "text_c_Rows_0.Csv", "text_c_More_1.Csv" }, csvs.Select(Path.GetFileName));
            // With "|" as the separator, the ";" inside "b;c" needs no quotes. Row 2's empty
            // second cell still gets its separator, and lines end in CRLF.
            Assert.Equal("a|b;c\r\n7|\r\n", File.ReadAllText(csvs[0]));
            Assert.Equal("x\r\n", File.ReadAllText(csvs[1]));
            // The Txt format separates with ";", so "b;c" is quoted, and the file gets the .Txt
            // extension.
            Assert.Equal("a;\"b;c\"\r\n7;\r\n", File.ReadAllText(txts[0]));
            Assert.Equal("text_c_Rows_0.Txt", Path.GetFileName(txts[0]));
            // The CSV source is read with its commas and quotes and written with "|", so "Smith,
            // J" loses its quotes.
            Assert.Equal("name|qty\r\nSmith, J|3\r\n", File.ReadAllText(fromCsv.Single()));
        }

        [Fact]
        public void AnalyzerFindsTextAndRegexInAnySheet()
        {
            string file = Book(TestHost.NewFolder(), "find.xlsx", b =>
            {
                b.AddWorksheet("First").Cell(1, 1).SetValue("nothing here");
                b.AddWorksheet("Second").Cell(3, 2).SetValue("Invoice 2024-117 (copy)");
            });
            var analyzer = new ExcelAnalyzer();

            // The search ignores case: the lower-case "invoice" finds the capitalised cell.
            Assert.True(analyzer.TextExists(file, "invoice 2024"));
            // Parentheses are matched as plain text.
            Assert.True(analyzer.TextExists(file, "(copy)"));
            Assert.False(analyzer.TextExists(file, "receipt"));
            // An empty or null path gives false rather than an error.
            Assert.False(analyzer.TextExists("", "invoice"));
            Assert.True(analyzer.RegexExists(file, new Regex(@"\d{4}-\d{3}")));
            // No cell holds only digits, so the anchored pattern fails even though digits occur.
            Assert.False(analyzer.RegexExists(file, new Regex(@"^\d+$")));
            Assert.False(analyzer.RegexExists(null, new Regex(".")));
        }
    }
}
