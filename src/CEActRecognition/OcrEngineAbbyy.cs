using CEActRecognition.Settings;
using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Threading;

namespace CEActRecognition.Engines
{
    public class OcrEngineAbbyy
    {
        private IProgress<ProgressMessage> progress;
        private int processId;
        private CancellationToken ct;

        public OcrEngineAbbyy(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }

        public void ExportPdfDocument(string file, AbbyyPdfExportSettings settings, OcrSettings ocrSettings, WorkflowDocument document, IDocumentProcess process)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }
    }

    /// <summary>
    /// The one OCR engine shared by every export of a run.
    /// </summary>
    public static class AbbyyEngine
    {
        private static object engine;

        public static void UnloadEngine()
        {
            if (engine == null)
                return;
            throw new NotImplementedException("OCR PDF export and script conversions");
        }
    }
}
