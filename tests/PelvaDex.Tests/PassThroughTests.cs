/*
 * Checks inputs that pass through without conversion. A type that is not selected comes back under
 * its own path, except text files, which get a UTF-8 "_cco" copy with LF line ends turned into
 * CRLF. A NONE target returns the input untouched, except XML, which is copied to a "_c" file. The
 * text test covers how the source encoding is read: from a BOM when there is one, otherwise as
 * Latin-1. It also shows that a file that already contains CRLF keeps its mixed line ends.
 */
using PelvaDex.Settings;
using System.IO;
using System.Text;
using Xunit;

namespace PelvaDex.Tests
{
    public class PassThroughTests
    {
        [Fact]
        public void UnselectedTypeIsReturnedAndTextGetsUtf8Copy()
        {
            string dir = TestHost.NewFolder();
            string csv = Path.Combine(dir, "data.csv");
            // The input has LF line ends, and the copy is expected to have CRLF.
            File.WriteAllText(csv, "a;b\nc;d\n");
            string png = Path.Combine(dir, "pic.png");
            File.WriteAllBytes(png, new byte[] { 1, 2, 3 });

            // No file formats are selected, so neither the CSV nor the PNG is converted.
            var conv = TestHost.Settings(ConversionFormats.PDF);

            Assert.Equal(new[] { Path.Combine(dir, "data_cco.csv") }, TestHost.Convert(conv, csv));
            Assert.Equal("a;b\r\nc;d\r\n", File.ReadAllText(Path.Combine(dir, "data_cco.csv"), Encoding.UTF8));
            // The PNG gets no copy: its own path is returned.
            Assert.Equal(new[] { png }, TestHost.Convert(conv, png));
        }

        [Fact]
        public void NoneTargetGivesBackTheInput()
        {
            string dir = TestHost.NewFolder();
            var conv = TestHost.Settings(ConversionFormats.NONE, SupportedFileFormats.PNG, SupportedFileFormats.HTML);
            foreach (string name in new[] { "pic.png", "page.html" })
            {
                string file = Path.Combine(dir, name);
                File.WriteAllText(file, "content");

                Assert.Equal(new[] { file }, TestHost.Convert(conv, file));
                // The source file must be left unchanged.
                Assert.Equal("content", File.ReadAllText(file));
            }

            // XML with NONE goes through the Word conversion, which copies it.
            string xml = Path.Combine(dir, "invoice.xml");
            File.WriteAllText(xml, "<Invoice>content</Invoice>");
            // XML is added to the same profile's selection, so the NONE target now applies to it
            // as well.
            conv.SelectedFileFormats.Add(SupportedFileFormats.XML);
            Assert.Equal(new[] { Path.Combine(dir, "invoice_c.xml") }, TestHost.Convert(conv, xml));
            Assert.Equal("<Invoice>content</Invoice>", File.ReadAllText(Path.Combine(dir, "invoice_c.xml")));
        }

        [Fact]
        public void TextIsReencodedFromItsBomOrLatin1AndKeepsExistingCrLf()
        {
            string dir = TestHost.NewFolder();
            var conv = TestHost.Settings(ConversionFormats.PDF);
            string utf16 = Path.Combine(dir, "utf16.txt"), latin = Path.Combine(dir, "latin.txt"), mixed = Path.Combine(dir, "mixed.txt");
            // Encoding.Unicode writes UTF-16 little-endian with a BOM.
            File.WriteAllText(utf16, "één\ntwee", Encoding.Unicode);
            // Latin-1 bytes without a BOM. Here é is the single byte 0xE9, so reading it as UTF-8
            // would corrupt it.
            File.WriteAllBytes(latin, Encoding.GetEncoding("iso-8859-1").GetBytes("café\n"));
            // This file already contains one CRLF, and the expected copy keeps the bare LF before
            // "c".
            File.WriteAllText(mixed, "a\r\nb\nc");

            TestHost.Convert(conv, utf16);
            TestHost.Convert(conv, latin);
            TestHost.Convert(conv, mixed);

            Assert.Equal("één\r\ntwee", File.ReadAllText(Path.Combine(dir, "utf16_cco.txt"), Encoding.UTF8));
            Assert.Equal("café\r\n", File.ReadAllText(Path.Combine(dir, "latin_cco.txt"), Encoding.UTF8));
            Assert.Equal("a\r\nb\nc", File.ReadAllText(Path.Combine(dir, "mixed_cco.txt"), Encoding.UTF8));
            // The copy of the Latin-1 file starts with the UTF-8 BOM EF BB BF.
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, new BinaryReader(File.OpenRead(Path.Combine(dir, "latin_cco.txt"))).ReadBytes(3));
        }
    }
}
