using CEScriptObjects;
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CEScripting
{
    /// <summary>
    /// The scripting solution: a folder of C# files, one class per file named after it, in
    /// sub-folders such as "Conversion", compiled at run time into one assembly.
    /// </summary>
    public static class Scripting
    {
        private static string compiledKey;
        private static Assembly compiled;
        private static readonly object lockCompile = new object();

        /// <summary>
        /// The solution's folder; the host sets it.
        /// </summary>
        public static string SolutionFolder { get; set; }

        private static string[] Files()
        {
            return Directory.Exists(SolutionFolder) ? Directory.GetFiles(SolutionFolder, "*.cs", SearchOption.AllDirectories).OrderBy(p => p).ToArray() : new string[0];
        }

        private static string FindFile(string className)
        {
            return Files().FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Equals(className, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Compiles every C# file of the solution against PelvaDex and the framework assemblies
        /// the scripts use; the assembly is compiled again only when the files changed.
        /// </summary>
        public static Task<Assembly> GetCompilationAssembly(CancellationToken ct)
        {
            return Task.Run(() =>
            {
                string[] files = Files();
                string key = string.Join("|", files.Select(p => p + File.GetLastWriteTimeUtc(p).Ticks));
                lock (lockCompile)
                {
                    if (key == compiledKey)
                        return compiled;
                    var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Drawing.dll", "System.Xml.dll", typeof(ConversionScriptBase).Assembly.Location }) { GenerateInMemory = true };
                    CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(parameters, files);
                    var errors = results.Errors.Cast<CompilerError>().Where(p => !p.IsWarning).ToList();
                    if (errors.Count > 0)
                        throw new Exception("Scripting solution does not compile: " + string.Join("; ", errors.Select(p => Path.GetFileName(p.FileName) + "(" + p.Line + "): " + p.ErrorText)));
                    compiledKey = key;
                    return compiled = results.CompiledAssembly;
                }
            }, ct);
        }

        public static bool ClassNameExists(string className)
        {
            return !string.IsNullOrWhiteSpace(className) && FindFile(className) != null;
        }

        /// <summary>
        /// The text of the class's file, wherever it is in the solution.
        /// </summary>
        public static string DocumentLoadAndGetText(string className, string folder, string subFolder, bool a, bool b)
        {
            return File.ReadAllText(FindFile(className) ?? Path.Combine(SolutionFolder, folder, subFolder, className + ".cs"));
        }

        /// <summary>
        /// Adds the class's file to the folder. When the class exists, it is left as it is, or with
        /// rename the text is added under the first free name "&lt;class&gt;N"; returns the class
        /// name used.
        /// </summary>
        public static string AddDocument(string folder, string className, string text, bool rename, bool b)
        {
            string name = className;
            for (int i = 1; ClassNameExists(name); i++)
            {
                if (!rename)
                    return className;
                name = className + i;
            }
            Directory.CreateDirectory(Path.Combine(SolutionFolder, folder));
            File.WriteAllText(Path.Combine(SolutionFolder, folder, name + ".cs"), Regex.Replace(text, @"\b" + Regex.Escape(className) + @"\b", name));
            return name;
        }

        public static void OverwriteDocument(string folder, string className, string text)
        {
            string file = FindFile(className) ?? Path.Combine(SolutionFolder, folder, className + ".cs");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }
    }
}
