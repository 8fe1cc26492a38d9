using CEActImageCleanup.Settings;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using PelvaDex.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Example
{
    /// <summary>
    /// The host's profile registry: every profile of the settings file, found by id, and Guid.Empty
    /// finding the default profile (IsDefault) of a kind.
    /// </summary>
    public class ProfileStore
    {
        public List<SettingsProfile> Profiles { get; } = new List<SettingsProfile>();

        /// <summary>
        /// Reads every SettingsProfile element under the root; each element is named after its
        /// profile's type, as SaveToXml writes it. A kind with no default profile gets one.
        /// </summary>
        public static ProfileStore Load(string settingsFile)
        {
            var store = new ProfileStore();
            var xml = new XmlDocument();
            xml.Load(settingsFile);
            foreach (XmlElement xn in xml.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                Type type = typeof(ConvertSettings).Assembly.GetType(xn.Name, true);
                var profile = (SettingsProfile)Activator.CreateInstance(type);
                profile.LoadFromXml(xn, true);
                store.Profiles.Add(profile);
            }
            store.AddDefaults();
            return store;
        }

        /// <summary>
        /// Adds a default profile of each linked kind that has none.
        /// </summary>
        public void AddDefaults()
        {
            foreach (SettingsProfile def in new SettingsProfile[] { new CleanupSettings(), new TifCompressionSettings(), new JpegCompressionSettings(), new PdfExportSettings() })
            {
                if (!Profiles.Any(p => p.GetType() == def.GetType() && p.IsDefault))
                {
                    def.IsDefault = true;
                    Profiles.Add(def);
                }
            }
        }

        public T Find<T>(Guid id) where T : SettingsProfile
        {
            return Profiles.OfType<T>().FirstOrDefault(p => id == Guid.Empty ? p.IsDefault : p.Id == id);
        }

        /// <summary>
        /// Subscribes the static profile events of the settings classes to this store.
        /// </summary>
        public void Register()
        {
            TypeSettings.GetImageCleanupSettings += id => Find<CleanupSettings>(id);
            TifSettings.GetCompressionSettings += id => Find<TifCompressionSettings>(id);
            JpegSettings.GetCompressionSettings += id => Find<JpegCompressionSettings>(id);
            PdfSettings.GetPdfExportSettings += id => Find<PdfExportSettings>(id);
            TypeSettings.AddProfileGlobal += Paste;
            TypeSettings.ReplaceProfileGlobal += profile => Profiles[Profiles.FindIndex(p => p.Id == profile.Id)] = profile;
        }

        /// <summary>
        /// A pasted profile: skipped when its id is known, added under a new id when renaming.
        /// </summary>
        private void Paste(SettingsProfile profile, bool rename)
        {
            if (rename)
            {
                profile.Id = Guid.NewGuid();
            }
            if (!Profiles.Any(p => p.Id == profile.Id))
            {
                Profiles.Add(profile);
            }
        }

        public ConvertSettings ConvertSettings => Profiles.OfType<ConvertSettings>().First();
    }

    /// <summary>
    /// One run of the workflow: a document per input file.
    /// </summary>
    public class DocumentProcess : IDocumentProcess, ISelectedWorkflow
    {
        public DocumentProcess(IEnumerable<string> files)
        {
            Documents = files.Select(f => new WorkflowDocument(f, new Medium(f))).ToList();
        }

        public List<WorkflowDocument> Documents { get; }
        public int ProcessId { get; set; } = 1;
        public bool OptimizeWorkingFolder { get; set; }
        public bool IgnoreErrorDocuments { get; set; }

        public IEnumerable<WorkflowDocument> CurrentExportDocuments => Documents.ToList();
        public IEnumerable<WorkflowDocument> AllExportDocuments => Documents;
        public ISelectedWorkflow ISelectedWorkflow => this;

        public void RemoveDocument(WorkflowDocument doc, bool deleteFiles)
        {
            Documents.Remove(doc);
        }
    }

    /// <summary>
    /// Progress messages, printed as they come and kept.
    /// </summary>
    public class ConsoleProgress : IProgress<ProgressMessage>
    {
        public List<ProgressMessage> Messages { get; } = new List<ProgressMessage>();
        public bool Print { get; set; }

        public void Report(ProgressMessage value)
        {
            lock (Messages)
            {
                Messages.Add(value);
            }
            if (Print)
                Console.WriteLine("  [" + value.Type + "] " + value.Message);
        }
    }
}
