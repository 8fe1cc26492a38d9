/*
 * Reads up to four bytes from the start of the file and returns the first listed encoding whose
 * non-empty byte order mark they begin with, or null.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace CECommon
{
    public static class TextEncodingDetector
    {
        /// <summary>
        /// UTF-32 little-endian is listed before Encoding.Unicode because its mark FF FE 00 00
        /// begins with UTF-16's FF FE.
        /// </summary>
        private static readonly Encoding[] BomEncodings =
        {
            new UTF32Encoding(false, true), new UTF32Encoding(true, true), Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode
        };

        /// <summary>
        /// The encoding named by the file's byte order mark, or null when it has none.
        /// </summary>
        public static Encoding DetectEncoding(string path)
        {
            byte[] head = new byte[4];
            int read;
            using (var fs = File.OpenRead(path))
            {
                read = fs.Read(head, 0, head.Length);
            }
            return BomEncodings.FirstOrDefault(e =>
            {
                byte[] bom = e.GetPreamble();
                // Short files need the read check: a two-byte FF FE file leaves head padded to FF
                // FE 00 00, which must not count as UTF-32.
                return bom.Length > 0 && read >= bom.Length && head.Take(bom.Length).SequenceEqual(bom);
            });
        }
    }
}
