/*
 * Runs a conversion from the command line. It loads the profiles from the settings file, hooks
 * them into the settings lookups and builds one document per remaining argument. It then runs
 * FileConverter with the store's ConvertSettings and prints each document tree with its media and
 * any error note. It returns 2 for bad usage, 1 when the conversion throws, and 0 otherwise.
 */
using CECommon;
using CECommon.Structures;
using PelvaDex;
using System;
using System.Linq;
using System.Threading;

namespace Example
{
    /// <summary>
    /// The host's part: loads the settings file, makes one document per input file, runs the
    /// file conversion activity and prints each document's resulting media.
    /// Usage: Example.exe settings.xml file1 [file2 ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Example.exe settings.xml file [file ...]");
                // Exit code 2 marks wrong usage, which keeps it apart from 1 for a failed
                // conversion.
                return 2;
            }
            Global.ExecutingAssembly = ExecutingAssembly.Desktop;
            // The Scripts folder sits beside the settings file, so a settings file in C:\run gives
            // C:\run\Scripts.
            CEScripting.Scripting.SolutionFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(args[0])), "Scripts");
            ProfileStore store = ProfileStore.Load(args[0]);
            // The settings classes' static lookups find profiles by id only through this
            // subscription, so it must happen before the converter runs.
            store.Register();
            // Documents get absolute paths, so later names derived beside each file resolve the
            // same way whatever the working folder.
            var process = new DocumentProcess(args.Skip(1).Select(System.IO.Path.GetFullPath));
            var progress = new ConsoleProgress { Print = true };
            try
            {
                // No field populator is passed here; the third argument is null.
                new FileConverter(progress, process.ProcessId, CancellationToken.None).Execute(process, store.ConvertSettings, null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Conversion failed: " + e.Message);
                return 1;
            }
            // This is reached only when Execute did not throw; a failure of one document shows up
            // in its printed state, not in the exit code.
            foreach (WorkflowDocument doc in process.Documents)
            {
                Print(doc, "");
            }
            return 0;
        }

        private static void Print(WorkflowDocument doc, string indent)
        {
            Console.WriteLine(indent + "Document " + doc.FileName + (doc.DocumentState.State == DocumentState.DocumentStates.Error ? " (error: " + doc.DocumentState.Note + ")" : ""));
            foreach (Medium m in doc.Media)
            {
                Console.WriteLine(indent + "  medium: " + m.FileName);
            }
            foreach (WorkflowDocument child in doc.Children)
            {
                // Children print recursively, and each level adds "  child " to the indent.
                Print(child, indent + "  child ");
            }
        }
    }
}
