// Stand-in for the OCR engine's interop (Interop.FREngine): an engine that exports an image or PDF
// file as one searchable PDF. Pages are rasterised by Magick.NET (PDF pages through ghostscript)
// into one multi-page TIFF, which Debian's tesseract recognises (`tesseract pages.tif out pdf`).
using ImageMagick;
using Stubs;
using System;
using System.IO;

namespace Interop.FREngine
{
    public class Engine : IDisposable
    {
        private bool loaded;

        /// <summary>
        /// Loads the engine: tesseract must run.
        /// </summary>
        public Engine()
        {
            Tools.Run("tesseract", "--version");
            loaded = true;
        }

        /// <summary>
        /// Writes the searchable PDF of every page of sourceFile to pdfFile, the pages rasterised at
        /// the given resolution (dots per inch).
        /// </summary>
        public void ExportSearchablePdf(string sourceFile, int resolution, string pdfFile)
        {
            if (!loaded)
                throw new ObjectDisposedException("Engine");
            string dir = Tools.NewTempFolder();
            try
            {
                bool isPdf = Path.GetExtension(sourceFile).Equals(".pdf", StringComparison.OrdinalIgnoreCase);
                var read = new MagickReadSettings();
                if (isPdf)
                    read.Density = new Density(resolution);
                using (var pages = new MagickImageCollection(sourceFile, read))
                {
                    foreach (IMagickImage<byte> page in pages)
                    {
                        // An image is resampled from its own resolution; one without keeps its pixels.
                        if (!isPdf && page.Density.X > 0)
                        {
                            page.Density = page.Density.ChangeUnits(DensityUnit.PixelsPerInch);
                            page.Resample(resolution, resolution);
                        }
                        page.Density = new Density(resolution, resolution, DensityUnit.PixelsPerInch);
                        page.Alpha(AlphaOption.Remove);
                    }
                    pages.Write(Path.Combine(dir, "pages.tif"), MagickFormat.Tiff);
                }
                Tools.Run("tesseract", Path.Combine(dir, "pages.tif"), Path.Combine(dir, "out"), "pdf");
                File.Copy(Path.Combine(dir, "out.pdf"), pdfFile, true);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        public void Dispose()
        {
            loaded = false;
        }
    }
}
