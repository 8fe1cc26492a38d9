using CECommon.Interfaces;
using System;
using System.Threading;

namespace CEScriptObjects
{
    /// <summary>
    /// The base of a conversion script of the scripting solution.
    /// </summary>
    public abstract class ConversionScriptBase
    {
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public SCProcess Batch { get; set; }

        /// <summary>
        /// Writes targetFile from sourceFile and returns the extension it produced.
        /// </summary>
        public abstract string ConvertFile(string sourceFile, string targetFile);
    }

    /// <summary>
    /// The run a script works in.
    /// </summary>
    public class SCProcess
    {
        public IDocumentProcess Process { get; private set; }

        public void Initialize(IDocumentProcess process)
        {
            Process = process;
        }
    }
}
