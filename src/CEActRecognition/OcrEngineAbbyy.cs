using CEActRecognition.Settings;
using CECommon.Interfaces;
using CECommon.Structures;
using Interop.FREngine;
using System;
using System.IO;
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

        /// <summary>
        /// Exports the file as a searchable PDF "&lt;name&gt;_ocr.pdf" beside it, the pages
        /// rasterised at the settings' resolution (300 when unset), and gives the document's media of
        /// that file the new PDF's name.
        /// </summary>
        public void ExportPdfDocument(string file, AbbyyPdfExportSettings settings, OcrSettings ocrSettings, WorkflowDocument document, IDocumentProcess process)
        {
            ct.ThrowIfCancellationRequested();
            string pdf = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_ocr.pdf");
            progress.Report(new ProgressMessage("OCR PDF export of " + Path.GetFileName(file), processId, ProgressTypes.Conversion));
            AbbyyEngine.GetEngine().ExportSearchablePdf(file, settings.Resolution > 0 ? settings.Resolution : 300, pdf);
            foreach (Medium m in document.Media)
            {
                if (m.FileName.Equals(file))
                    m.FileName = pdf;
            }
        }
    }

    /// <summary>
    /// The one OCR engine shared by every export of a run.
    /// </summary>
    public static class AbbyyEngine
    {
        private static Engine engine;
        private static readonly object lockEngine = new object();

        /// <summary>
        /// The loaded engine, loaded on first use.
        /// </summary>
        internal static Engine GetEngine()
        {
            lock (lockEngine)
            {
                return engine ?? (engine = new Engine());
            }
        }

        public static void UnloadEngine()
        {
            lock (lockEngine)
            {
                if (engine == null)
                    return;
                engine.Dispose();
                engine = null;
            }
        }
    }
}
