using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CEScripting
{
    public static class Scripting
    {
        public static Task<Assembly> GetCompilationAssembly(CancellationToken ct)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }

        public static bool ClassNameExists(string className)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }

        public static string DocumentLoadAndGetText(string className, string folder, string subFolder, bool a, bool b)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }

        public static string AddDocument(string folder, string className, string text, bool rename, bool b)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }

        public static void OverwriteDocument(string folder, string className, string text)
        {
            throw new NotImplementedException("OCR PDF export and script conversions");
        }
    }
}
