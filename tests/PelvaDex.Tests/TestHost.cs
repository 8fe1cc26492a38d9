using CECommon.Settings;
using CECommon.Structures;
using Example;
using PelvaDex;
using PelvaDex.Settings;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace PelvaDex.Tests
{
    /// <summary>
    /// Runs the activity the way the example host does: one profile store registered once for
    /// the whole test run (the profile events are static), a document per input file.
    /// </summary>
    public static class TestHost
    {
        public static readonly ProfileStore Store = CreateStore();

        private static ProfileStore CreateStore()
        {
            var store = new ProfileStore();
            store.AddDefaults();
            store.Register();
            return store;
        }

        public static T Default<T>() where T : SettingsProfile => Store.Find<T>(Guid.Empty);

        /// <summary>
        /// Registers a non-default profile and returns it.
        /// </summary>
        public static T Add<T>(T profile) where T : SettingsProfile
        {
            Store.Profiles.Add(profile);
            return profile;
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pelvadex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Settings whose general profile converts to the given format, with these file types
        /// selected.
        /// </summary>
        public static ConvertSettings Settings(ConversionFormats general, params SupportedFileFormats[] selected)
        {
            var conv = new ConvertSettings();
            conv.GeneralSettings.ConversionFormat = general;
            if (conv.GeneralSettings.ActiveTypeSettings != null)
                conv.GeneralSettings.ActiveTypeSettings.ExcelScalingFormat = ScalingFormats.A4;
            conv.SelectedFileFormats.AddRange(selected);
            return conv;
        }

        public static (DocumentProcess process, ConsoleProgress progress) Run(ConvertSettings conv, params string[] files)
        {
            var process = new DocumentProcess(files);
            var progress = new ConsoleProgress();
            new FileConverter(progress, process.ProcessId, CancellationToken.None).Execute(process, conv, null);
            return (process, progress);
        }

        /// <summary>
        /// The media file names of one run's only document.
        /// </summary>
        public static string[] Convert(ConvertSettings conv, string file)
        {
            return Run(conv, file).process.Documents.Single().Media.Select(m => m.FileName).ToArray();
        }
    }
}
