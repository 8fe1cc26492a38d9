using CECommon.Interfaces;
using CECommon.Structures;
using ImageMagick;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CEActRemoval
{
    /// <summary>
    /// Finds the blank pages of a document's PDF: a page is blank when its rendering (ghostscript
    /// through Magick.NET) is white all over, within a small tolerance.
    /// </summary>
    public class BlankPageDetectorPdf
    {
        private const int Dpi = 50;
        private const double Tolerance = 0.1;

        private IProgress<ProgressMessage> progress;
        private int processId;
        private CancellationToken ct;

        public BlankPageDetectorPdf(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        public List<IAlternative> Execute(WorkflowDocument document)
        {
            List<IAlternative> blank = new List<IAlternative>();
            using (MagickImageCollection pages = new MagickImageCollection(document.Media[0].FileName, new MagickReadSettings { Density = new Density(Dpi) }))
            {
                for (int i = 0; i < pages.Count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    IMagickImage<byte> page = pages[i];
                    // Pages are rendered on a transparent background: flatten them onto white.
                    page.BackgroundColor = MagickColors.White;
                    page.Alpha(AlphaOption.Remove);
                    page.Grayscale();
                    if (page.Statistics().GetChannel(PixelChannel.Gray).Minimum >= Quantum.Max * (1 - Tolerance))
                    {
                        blank.Add(new BlankPage { PageIndex = i });
                    }
                }
            }
            return blank;
        }

        private class BlankPage : IAlternative
        {
            public int PageIndex { get; set; }
        }
    }
}
