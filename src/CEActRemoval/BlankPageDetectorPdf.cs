using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CEActRemoval
{
    public class BlankPageDetectorPdf
    {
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
            throw new NotImplementedException("Spreadsheets: Excel to PDF per sheet, Excel and CSV to text, ExcelAnalyzer");
        }
    }
}
