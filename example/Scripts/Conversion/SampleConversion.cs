using CEScriptObjects;
using System.IO;

/// <summary>
/// The plainest conversion script: writes the target as a copy of the source and returns the
/// source's extension.
/// </summary>
public class SampleConversion : ConversionScriptBase
{
    public override string ConvertFile(string sourceFile, string targetFile)
    {
        LogInfo("SampleConversion: " + Path.GetFileName(sourceFile) + " copied to " + Path.GetFileName(targetFile));
        File.Copy(sourceFile, targetFile, true);
        return Path.GetExtension(sourceFile);
    }
}
