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
            File.WriteAllText(csv, "a;b\nc;d\n");
            string png = Path.Combine(dir, "pic.png");
            File.WriteAllBytes(png, new byte[] { 1, 2, 3 });

            var conv = TestHost.Settings(ConversionFormats.PDF);

            Assert.Equal(new[] { Path.Combine(dir, "data_cco.csv") }, TestHost.Convert(conv, csv));
            Assert.Equal("a;b\r\nc;d\r\n", File.ReadAllText(Path.Combine(dir, "data_cco.csv"), Encoding.UTF8));
            Assert.Equal(new[] { png }, TestHost.Convert(conv, png));
        }
    }
}
