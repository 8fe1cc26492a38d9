using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    /// <summary>
    /// A workflow step that the host creates and runs over a document process.
    /// </summary>
    public interface IActivity
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop);
    }

    /// <summary>
    /// The host's view of one run: its documents and the workflow options. Implemented by the host.
    /// </summary>
    public interface IDocumentProcess
    {
        int ProcessId { get; }
        IEnumerable<WorkflowDocument> CurrentExportDocuments { get; }
        IEnumerable<WorkflowDocument> AllExportDocuments { get; }
        bool OptimizeWorkingFolder { get; }
        ISelectedWorkflow ISelectedWorkflow { get; }
        void RemoveDocument(WorkflowDocument doc, bool deleteFiles);
    }

    public interface ISelectedWorkflow
    {
        bool IgnoreErrorDocuments { get; }
    }

    /// <summary>
    /// Fills index fields; handed in by the host.
    /// </summary>
    public interface IFieldPopulator
    {
    }

    public interface IValidate
    {
        List<ValidateResult> Validate(List<Guid> parentIds);
    }

    public interface ISettingsObject
    {
        XmlElement SaveToXml(XmlDocument xml);
        ISettingsObject LoadFromXml(XmlNode xn, bool optional);
    }

    /// <summary>
    /// Copy/paste of settings with the profiles they link to.
    /// </summary>
    public interface IItemsCopyPaste
    {
        void StoreItems();
        void UnStoreItems();
        void UpdateFromStored(RulePasteLogic logic);
        void ReplaceProfileId(Guid oldId, Guid newId);
    }

    public interface IAlternative
    {
        int PageIndex { get; }
    }

    public class ValidateResult
    {
        public enum Weights
        {
            Low,
            FATAL
        }

        public ValidateResult(string message) : this(message, Weights.FATAL) { }
        public ValidateResult(string message, Weights weight)
        {
            Message = message;
            Weight = weight;
        }

        public string Message { get; }
        public Weights Weight { get; }
    }
}
