/*
 * Tests the converter end to end. Each test writes input files into a fresh temporary folder and
 * converts them through TestHost with settings built for that case. It then asserts on the output
 * paths, and on the text that PdfPig extracts from the resulting PDFs. The cases cover per-type
 * format overrides, Word passwords, a PDF export profile and UBL invoices. The last test calls
 * FileConverter.ConvertHtmlBody directly on mail messages built with Aspose.Email.
 */
using Aspose.Email;
using CECommon.Structures;
using PelvaDex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using Xunit;

namespace PelvaDex.Tests
{
    public class WordTests
    {
        /// <summary>
        /// The words of every page in content order (as the product's text absorber reads them,
        /// not by position, which depends on the fonts installed), joined by single spaces.
        /// </summary>
        private static string Text(string pdf)
        {
            // The regex turns every whitespace run into one space, including the line breaks
            // between pages, and Trim drops the ends. So a document written from "Word text
            // Ärger\n" compares equal to "Word text Ärger".
            using (PdfDocument document = PdfDocument.Open(pdf))
                return Regex.Replace(string.Join(" ", document.GetPages().Select(p => ContentOrderTextExtractor.GetText(p))), @"\s+", " ").Trim();
        }

        /// <summary>
        /// A document of the given type that LibreOffice writes from one line of text.
        /// </summary>
        private static string Make(string dir, string name, string type)
        {
            string txt = Path.Combine(dir, name + ".txt");
            // The Ä checks that a non-ASCII character survives the round trip through LibreOffice
            // and the converter, since the tests expect "Word text Ärger" back.
            File.WriteAllText(txt, "Word text Ärger\n");
            string made = Stubs.Tools.Soffice(txt, type, dir);
            // Only the made document stays in the folder. This matters because outputs land in the
            // same folder, and one test asserts that no PDF is left there.
            File.Delete(txt);
            return made;
        }

        /// <summary>
        /// CallerFilePath is filled in by the compiler with this source file's path. Data files are
        /// therefore found next to the test source, not relative to the working directory.
        /// </summary>
        private static string DataFile(string name, [CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "Data", name);

        /// <summary>
        /// A minimal UBL Invoice-2 document. Its ID, date, party names, line item and amounts are
        /// the strings that the invoice assertions look for in the rendered output.
        /// </summary>
        private const string Invoice = "<Invoice xmlns='urn:oasis:names:specification:ubl:schema:xsd:Invoice-2' xmlns:cbc='urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2' xmlns:cac='urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2'>"
            + "<cbc:ID>INV-042</cbc:ID><cbc:IssueDate>2024-03-15</cbc:IssueDate>"
            + "<cac:AccountingSupplierParty><cac:Party><cac:PartyName><cbc:Name>Bakery</cbc:Name></cac:PartyName></cac:Party></cac:AccountingSupplierParty>"
            + "<cac:AccountingCustomerParty><cac:Party><cac:PartyLegalEntity><cbc:RegistrationName>Coffeehouse</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingCustomerParty>"
            + "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID='EUR'>121.00</cbc:PayableAmount></cac:LegalMonetaryTotal>"
            + "<cac:InvoiceLine><cbc:InvoicedQuantity>4</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID='EUR'>100.00</cbc:LineExtensionAmount><cac:Item><cbc:Name>Croissants</cbc:Name></cac:Item></cac:InvoiceLine></Invoice>";

        [Fact]
        public void WordFamilyAndTextBecomePdfWithTheirText()
        {
            string dir = TestHost.NewFolder();
            // Inputs are named w plus the type, e.g. dir/wdocx.docx, so each expected output is
            // dir/wdocx_c.pdf.
            string[] files = new[] { "docx", "doc", "rtf", "odt" }.Select(t => Make(dir, "w" + t, t)).ToArray();
            string utf8 = Path.Combine(dir, "utf8.txt");
            // The same text is written as UTF-8 without a BOM and as ISO-8859-1. Both must read
            // back as "Café Ärger", so the text reader has to handle either encoding.
            File.WriteAllText(utf8, "Café Ärger\n", new UTF8Encoding(false));
            string latin1 = Path.Combine(dir, "latin1.txt");
            File.WriteAllText(latin1, "Café Ärger\n", Encoding.GetEncoding("iso-8859-1"));
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.DOCX, SupportedFileFormats.DOC, SupportedFileFormats.RTF, SupportedFileFormats.ODT, SupportedFileFormats.TXT);

            // Single requires exactly one media file per document. The resulting array keeps the
            // order of the input files, which the next assertion relies on.
            var docs = TestHost.Run(conv, files.Concat(new[] { utf8, latin1 }).ToArray()).process.Documents.Select(d => d.Media.Single().FileName).ToArray();

            // Text files get "_cco" before the "_c.pdf" suffix, unlike the Word-family files.
            Assert.Equal(files.Select(f => Path.ChangeExtension(f, null) + "_c.pdf").Concat(new[] { Path.Combine(dir, "utf8_cco_c.pdf"), Path.Combine(dir, "latin1_cco_c.pdf") }), docs);
            // The first four outputs come from the LibreOffice-made documents and the last two
            // from the text files.
            foreach (string pdf in docs.Take(4))
                Assert.Equal("Word text Ärger", Text(pdf));
            foreach (string pdf in docs.Skip(4))
                Assert.Equal("Café Ärger", Text(pdf));
        }

        [Fact]
        public void TifAndJpegRasteriseTheSavedPdfAndNoneCopies()
        {
            string dir = TestHost.NewFolder();
            string docx = Make(dir, "tif", "docx");
            string rtf = Make(dir, "none", "rtf");
            string html = Path.Combine(dir, "page.html");
            File.WriteAllText(html, "<html><body><p>Page</p></body></html>");
            string xml = Path.Combine(dir, "invoice.xml");
            File.WriteAllText(xml, Invoice);
            // TIF is the general format. The loop below adds specific settings so that RTF uses
            // NONE and HTML uses JPEG, overriding the general format for those two types only.
            var conv = TestHost.Settings(ConversionFormats.TIF, SupportedFileFormats.DOCX, SupportedFileFormats.RTF, SupportedFileFormats.HTML, SupportedFileFormats.XML);
            conv.GeneralSettings.ActiveTypeSettings.XmlUblToImage = true;
            foreach (var kind in new[] { (SupportedFileFormats.RTF, ConversionFormats.NONE), (SupportedFileFormats.HTML, ConversionFormats.JPEG) })
            {
                conv.AddSpecificSettings(kind.Item1);
                conv.GetSpecificSettings(kind.Item1).ConversionFormat = kind.Item2;
            }

            Assert.Equal(new[] { Path.Combine(dir, "tif_c.tif") }, TestHost.Convert(conv, docx));
            // With NONE the file is only copied under the "_c" name. The following assertion
            // checks that it is byte-identical to the source.
            Assert.Equal(new[] { Path.Combine(dir, "none_c.rtf") }, TestHost.Convert(conv, rtf));
            Assert.Equal(File.ReadAllBytes(rtf), File.ReadAllBytes(Path.Combine(dir, "none_c.rtf")));
            // JPEG output is numbered per page, so a one-page HTML file gives page_1.jpg.
            Assert.Equal(new[] { Path.Combine(dir, "page_1.jpg") }, TestHost.Convert(conv, html));
            Assert.Equal(new[] { Path.Combine(dir, "invoice.tif") }, TestHost.Convert(conv, xml));
            // None of the four runs leaves a PDF behind, even though the TIF and JPEG results are
            // rasterised from a saved PDF.
            Assert.Empty(Directory.GetFiles(dir, "*.pdf"));
        }

        [Fact]
        public void EncryptedDocxOpensWithTheFittingPasswordElseFailsNamingTheFile()
        {
            string dir = TestHost.NewFolder();
            string docx = Path.Combine(dir, "secret.docx");
            File.Copy(DataFile("encrypted.docx"), docx);
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.DOCX);
            // The empty and wrong passwords come before the fitting one, so a failed attempt must
            // not stop the remaining passwords from being tried.
            conv.GeneralSettings.ActiveTypeSettings.WordPassWords = new[] { "", "wrong", "s3cret" }.ToList();

            Assert.Equal("Encrypted body text", Text(TestHost.Convert(conv, docx).Single()));

            // Without the fitting password the conversion throws, and the exception message must
            // contain the full input path.
            conv.GeneralSettings.ActiveTypeSettings.WordPassWords = new[] { "", "wrong" }.ToList();
            var e = Assert.Throws<AsposeConversionException>(() => TestHost.Convert(conv, docx));
            Assert.Contains(docx, e.Message);
        }

        [Fact]
        public void PdfExportProfileWithPdfA1bGivesPdfA()
        {
            string dir = TestHost.NewFolder();
            string odt = Make(dir, "archive", "odt");
            // Add puts the profile into the static Store shared by the whole test run, so it stays
            // registered for later tests. It is linked to the PDF settings only through its Id.
            var export = TestHost.Add(new PdfExportSettings());
            export.PdfExportTypeSettings.PdfComplianceFormat = PdfComplianceFormats.PDF_A_1b;
            // The cast on the next line requires the active type settings of a PDF conversion to
            // be PdfSettings; otherwise it throws InvalidCastException.
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.ODT);
            ((PdfSettings)conv.GeneralSettings.ActiveTypeSettings).PdfExportSettingsId = export.Id;

            // PDF/A identification is stored as XMP metadata inside the file, so reading the raw
            // file as text finds the part number set by PDF/A-1b.
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", File.ReadAllText(TestHost.Convert(conv, odt).Single()));
        }

        [Fact]
        public void HtmlAndUblInvoiceBecomePdfAndOtherXmlGoesThroughWords()
        {
            string dir = TestHost.NewFolder();
            string html = Path.Combine(dir, "page.html");
            File.WriteAllText(html, "<html><body><h1>Heading</h1><p>Page café</p></body></html>");
            string htm = Path.Combine(dir, "short.htm");
            File.WriteAllText(htm, "<p>Short page</p>");
            string invoice = Path.Combine(dir, "invoice.xml");
            File.WriteAllText(invoice, Invoice);
            string other = Path.Combine(dir, "other.xml");
            File.WriteAllText(other, "<root>Other data</root>");
            // XmlUblToImage is still off here, so the invoice is converted only after the flag is
            // set further down.
            var conv = TestHost.Settings(ConversionFormats.PDF, SupportedFileFormats.HTML, SupportedFileFormats.XML);

            Assert.Equal("Heading Page café", Text(TestHost.Convert(conv, html).Single()));
            Assert.Equal("Short page", Text(TestHost.Convert(conv, htm).Single()));
            // XML that is not handled as UBL comes out with its markup as literal page text.
            Assert.Equal("<root>Other data</root>", Text(TestHost.Convert(conv, other).Single()));
            conv.GeneralSettings.ActiveTypeSettings.XmlUblToImage = true;
            string text = Text(TestHost.Convert(conv, invoice).Single());
            // Only containment is checked, because the layout order of the rendered invoice fields
            // is not asserted.
            foreach (string shown in new[] { "INV-042", "2024-03-15", "Bakery", "Coffeehouse", "Croissants", "100.00", "121.00" })
                Assert.Contains(shown, text);
        }

        [Fact]
        public void HtmlBodyOfEmailsBecomesPdfWithHeader()
        {
            string dir = TestHost.NewFolder();
            // ConvertHtmlBody is called on a converter made here with process id 1, bypassing
            // TestHost.Run. It returns the PDF path that Text reads.
            var converter = new FileConverter(new Example.ConsoleProgress(), 1, CancellationToken.None);
            // Date is set to the current time, so the assertions match the Sent value with ".*".
            MailMessage Mail(string subject) => new MailMessage { From = new MailAddress("anna@example.org"), Subject = subject, Date = DateTime.Now };
            var plain = Mail("Plain mail");
            plain.Body = "Plain body\r\nsecond line";
            var html = Mail("Html mail");
            html.IsBodyHtml = true;
            html.HtmlBody = "<html><body><p>Html <b>body</b></p></body></html>";
            html.Attachments.Add(new Attachment { Name = "report.pdf", ContentDisposition = "attachment" });
            var picture = Mail("Picture mail");
            picture.Body = "See the picture";
            picture.IsBodyHtml = true;
            picture.HtmlBody = "<html><body><img src=\"cid:picture\"></body></html>";
            picture.Attachments.Add(new Attachment { Name = "photo.jpg", ContentDisposition = "attachment" });

            // Each PDF is named after its message's subject, so every case writes its own file.
            string Convert(MailMessage m, bool header) => Text(converter.ConvertHtmlBody(m, Path.Combine(dir, m.Subject + ".pdf"), null, header));

            // The header lines From, Sent and Subject precede the body. The body's "\r\n" becomes
            // a single space through Text.
            Assert.Matches("^From: anna@example.org Sent: .* Subject: Plain mail Plain body second line$", Convert(plain, true));
            // Attachment names are listed in an Attachments header line ahead of the HTML body
            // text.
            Assert.Matches("^From: anna@example.org .* Subject: Html mail Attachments: report.pdf Html body$", Convert(html, true));
            // A message with no body produces only the header.
            Assert.Matches("^From: anna@example.org .* Subject: No body$", Convert(Mail("No body"), true));
            // The picture's page has no text, so the body is rebuilt as a page of its own.
            Assert.Matches("^From: anna@example.org .* Subject: Picture mail Attachments: photo.jpg;$", Convert(picture, false));
        }
    }
}
