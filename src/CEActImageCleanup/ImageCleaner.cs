using CEActImageCleanup.Settings;
using CECommon.Structures;
using ImageMagick;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CEActImageCleanup
{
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

        public List<string> PerformCleanup(List<string> files, CleanupSettings settings)
        {
            throw new NotImplementedException("Image conversions and image cleanup");
        }

        public void PerformCleanup(CleanupSettings settings, MagickImage image)
        {
            throw new NotImplementedException("Image conversions and image cleanup");
        }
    }
}
