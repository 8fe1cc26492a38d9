using CEActImageCleanup.Settings;
using CECommon.Structures;
using ImageMagick;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CEActImageCleanup
{
    /// <summary>
    /// Image cleanup as its settings name it: an image whose resolution is below
    /// ResampleDpiLowerLimit is resampled up to it. The work is done by Magick.NET.
    /// </summary>
    public class ImageCleaner
    {
        private IProgress<ProgressMessage> progress;
        private int processId;
        private CancellationToken ct;

        public ImageCleaner(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        /// <summary>
        /// Cleans every page of each file and writes it as a new file of the same format beside it,
        /// "a.tif" giving "a_cl.tif". A PDF's pages are rendered at the lower limit (300 dpi when
        /// it is 0) and rebuilt as a PDF, one page per source page at the source page's size.
        /// </summary>
        public List<string> PerformCleanup(List<string> files, CleanupSettings settings)
        {
            List<string> cleaned = new List<string>();
            foreach (string file in files)
            {
                bool isPdf = Path.GetExtension(file).Equals(".pdf", StringComparison.OrdinalIgnoreCase);
                MagickReadSettings readSettings = new MagickReadSettings();
                if (isPdf)
                {
                    readSettings.Density = new Density(settings.ResampleDpiLowerLimit > 0 ? settings.ResampleDpiLowerLimit : 300);
                }
                string dest = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_cl" + Path.GetExtension(file));
                using (MagickImageCollection pages = new MagickImageCollection(file, readSettings))
                {
                    int page = 1;
                    foreach (MagickImage image in pages)
                    {
                        ct.ThrowIfCancellationRequested();
                        progress.Report(new ProgressMessage("Cleaning page " + page++ + " of " + pages.Count + " of " + Path.GetFileName(file), processId, ProgressTypes.Conversion));
                        if (isPdf)
                        {
                            // Rendered pages are transparent where nothing is painted.
                            image.BackgroundColor = MagickColors.White;
                            image.Alpha(AlphaOption.Remove);
                            image.Settings.Compression = CompressionMethod.Zip;
                        }
                        PerformCleanup(settings, image);
                    }
                    pages.Write(dest);
                }
                cleaned.Add(dest);
            }
            return cleaned;
        }

        /// <summary>
        /// Cleans one image in place. An image without a stored resolution counts as 72 dpi.
        /// </summary>
        public void PerformCleanup(CleanupSettings settings, MagickImage image)
        {
            Density density = image.Density.Units == DensityUnit.PixelsPerCentimeter ? image.Density.ChangeUnits(DensityUnit.PixelsPerInch) : image.Density;
            double dpiX = density.X > 0 ? density.X : 72;
            double dpiY = density.Y > 0 ? density.Y : dpiX;
            if (Math.Min(dpiX, dpiY) < settings.ResampleDpiLowerLimit)
            {
                progress.Report(new ProgressMessage("Resampling from " + Math.Round(dpiX) + " to " + settings.ResampleDpiLowerLimit + " dpi", processId, ProgressTypes.Conversion));
                image.Density = new Density(dpiX, dpiY, DensityUnit.PixelsPerInch);
                image.Resample(settings.ResampleDpiLowerLimit, settings.ResampleDpiLowerLimit);
            }
        }
    }
}
