/*
 * Answers yes/no questions about PDF files through Aspose.Pdf: whether a file is encrypted,
 * signed, has extractable text, or has text matching a pattern. Each method first checks that the
 * path ends in .pdf, in any case. Any other file returns false without being opened, so callers
 * can pass arbitrary paths.
 */
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Text;
using System.IO;

using System.Text.RegularExpressions;


namespace PelvaDex
{
    public static class PdfAnalyzer
    {
        public static bool IsPdfEncrypted(string sPdf)
        {
            // The path must not be null, since ToLower runs first. For example, Report.PDF yields
            // .pdf and is opened, while a.pdf.bak yields .bak and returns false.
            if (!Path.GetExtension(sPdf.ToLower()).Equals(".pdf"))
                return false;
            using (PdfFileInfo info = new PdfFileInfo(sPdf))
                return info.IsEncrypted;
        }

        public static bool IsPdfSigned(string sPdf)
        {
            // As for encryption, only a file named .pdf (any case) is opened.
            if (!Path.GetExtension(sPdf.ToLower()).Equals(".pdf"))
                return false;
            using (PdfFileSignature signature = new PdfFileSignature(sPdf))
                return signature.ContainsSignature();
        }

        public static bool IsPdfImageAndText(string sPdf)
        {
            if (Path.GetExtension(sPdf.ToLower()).Equals(".pdf"))
            {
                using (Document d = new Document(sPdf))
                {
                    // Only pages 1 to 5 are examined. The first of them that yields any extracted
                    // text returns true; a document with no text in those pages returns false.
                    for (int i = 1; i <= d.Pages.Count; i++)// only check the first 5 pages at most
                    {
                        if (i <= 5)
                        {
                            Page page = d.Pages[i];
                            TextAbsorber txtAbsorber = new TextAbsorber(new TextExtractionOptions(TextExtractionOptions.TextFormattingMode.MemorySaving));
                            page.Accept(txtAbsorber);
                            if (!string.IsNullOrEmpty(txtAbsorber.Text))
                            {
                                // Each examined page is disposed whether or not it held text, both
                                // before returning and before moving to the next page.
                                page.Dispose();
                                return true;
                            }
                            page.Dispose();
                        }
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        public static bool RegexExists(string fileName, string pattern, bool isRegex)
        {
            // A null or empty file name or pattern returns false before any file access.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(pattern))
                return false;

            if (!Path.GetExtension(fileName.ToLower()).Equals(".pdf"))
            {
                return false;
            }
            else
            {
                using (var pdf = new Aspose.Pdf.Document(fileName))
                {
                    var absorb = new Aspose.Pdf.Text.TextAbsorber();
                    // Text is collected from every page, not just the first five as in
                    // IsPdfImageAndText.
                    pdf.Pages.Accept(absorb);
                    if (!string.IsNullOrEmpty(absorb.Text))
                    {
                        // Matching ignores case, and an invalid pattern makes the Regex
                        // constructor throw ArgumentException.
                        Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);

                        return reg.Match(absorb.Text).Success;
                    }
                }
            }

            // Also reached when the PDF has no extractable text at all.
            return false;
        }

    }
}
