/*
 * Renders a PDF document to a TIFF file, using a static lock so that concurrent calls run one at a
 * time across the whole process.
 */
using System.Diagnostics;
using Aspose.Pdf;
using Aspose.Pdf.Devices;

namespace ZendeNix
{
    public static class TiffDeviceHandler
    {
        private static object thisLock = new object();

        internal static void ProcessTiff(string destFile, Document pdfDocument, Resolution resolution, TiffSettings tiffSettings)
        {
            lock (thisLock)
            {
                new TiffDevice(resolution, tiffSettings).Process(pdfDocument, destFile);
            }
        }
    }
}
