using CECommon.Interfaces;
using System;
using System.Threading;

namespace CEScriptObjects
{
    public abstract class ConversionScriptBase
    {
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public SCProcess Batch { get; set; }

        public abstract string ConvertFile(string sourceFile, string targetFile);
    }

    public class SCProcess
    {
        public void Initialize(IDocumentProcess process)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }
    }
}
