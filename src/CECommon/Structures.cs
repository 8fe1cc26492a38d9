/*
 * Data shapes passed through a run: media files with their flags and page data, separation ranges,
 * document state, workflow documents and progress messages. A workflow document starts with one
 * medium and can be split into children, either one per medium or by index ranges over its media
 * list. The ProgressMessage constructors chain down to the three-argument one, and the overload
 * taking an exception always sets the type to Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CECommon.Structures
{
    /// <summary>
    /// Marked Serializable so a medium can be deep-copied through ObjectCopier's binary
    /// serialisation.
    /// </summary>
    [Serializable]
    public class Medium
    {
        public Medium(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
        public object OcrResults { get; set; }
        public List<int> ValidationPages { get; set; }
        public bool IsGenerated { get; set; }
        public bool IsForceHighQualityValidationImages { get; set; }
        public bool IsPreventPdfGeneration { get; set; }
        public bool IsForceStandardTextExtraction { get; set; }
        public string OcrResultsExportFile { get; set; }
        public int PageCount { get; set; }

        /// <summary>
        /// Pages removed from this medium; the field and RemovedPages are one list.
        /// </summary>
        public List<int> removedPages = new List<int>();
        /// <summary>
        /// The setter replaces the field as well, so both names always refer to the same list;
        /// assigning null makes both null.
        /// </summary>
        public List<int> RemovedPages { get { return removedPages; } set { removedPages = value; } }
    }

    public class SeparationData
    {
        /// <summary>
        /// Start and End are inclusive indexes into the parent document's media list, as
        /// GenerateChildren uses them.
        /// </summary>
        public SeparationData(int start, int end, Medium medium, bool isGenerated)
        {
            Start = start;
            End = end;
            Medium = medium;
            IsGenerated = isGenerated;
        }

        public int Start { get; }
        public int End { get; }
        public Medium Medium { get; }
        public bool IsGenerated { get; }
    }

    public class DocumentState
    {
        public enum DocumentStates
        {
            Ok,
            Error
        }

        public DocumentStates State { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// One document of a run: its media (files) and the child documents split from it.
    /// </summary>
    public class WorkflowDocument
    {
        public WorkflowDocument(string fileName, Medium medium)
        {
            FileName = fileName;
            // A new document always starts with exactly one medium.
            Media = new List<Medium> { medium };
        }

        public string FileName { get; }
        public List<Medium> Media { get; set; }
        public List<WorkflowDocument> Children { get; } = new List<WorkflowDocument>();
        public bool ExecuteSeparateChildren { get; set; }
        public DocumentState DocumentState { get; } = new DocumentState();

        /// <summary>
        /// One child document per medium.
        /// </summary>
        public void SeparateMedia()
        {
            // Each child takes its medium's file name and shares that Medium object rather than
            // copying it; calling this twice adds the children again.
            Children.AddRange(Media.Select(m => new WorkflowDocument(m.FileName, m)));
        }

        /// <summary>
        /// One child per entry, holding the media from its start to its end index. The flag is the
        /// host's (whether children are made during a run) and changes nothing here.
        /// </summary>
        public void GenerateChildren(List<SeparationData> separations, bool duringRun)
        {
            foreach (SeparationData sd in separations)
            {
                // The child's name comes from sd.Medium, but the next line replaces its media list
                // with the range, so sd.Medium need not be in it.
                var child = new WorkflowDocument(sd.Medium.FileName, sd.Medium);
                // The range is inclusive: Start 1 and End 3 take the media at indexes 1, 2 and 3.
                // If End is below Start, the count is zero or negative and the list is empty.
                // Indexes past the end are simply cut off.
                child.Media = Media.Skip(sd.Start).Take(sd.End - sd.Start + 1).ToList();
                Children.Add(child);
            }
        }
    }

    public enum ProgressTypes
    {
        Normal,
        Conversion,
        Error
    }

    public class ProgressMessage
    {
        /// <summary>
        /// The short forms default to process 0 and type Normal.
        /// </summary>
        public ProgressMessage(string message) : this(message, 0, ProgressTypes.Normal) { }
        public ProgressMessage(string message, int processId) : this(message, processId, ProgressTypes.Normal) { }
        public ProgressMessage(string message, int processId, ProgressTypes type)
        {
            Message = message;
            ProcessId = processId;
            Type = type;
        }
        /// <summary>
        /// A message built with an exception is always of type Error, whether or not isFatal is
        /// set.
        /// </summary>
        public ProgressMessage(string message, Exception exception, bool isFatal, int processId) : this(message, processId, ProgressTypes.Error)
        {
            Exception = exception;
            IsFatal = isFatal;
        }

        public string Message { get; }
        public int ProcessId { get; }
        public ProgressTypes Type { get; }
        public Exception Exception { get; }
        public bool IsFatal { get; }

        public override string ToString()
        {
            // A cleanup message prints as, for example, "Conversion: Cleaning page 1 of 3 of
            // a.tif".
            return Type + ": " + Message;
        }
    }
}
