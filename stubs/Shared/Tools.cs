// Helpers of the stand-ins: runs the outside programs that do their work (LibreOffice headless,
// msoffcrypto-tool).
using System;
using System.Diagnostics;
using System.IO;

namespace Stubs
{
    public static class Tools
    {
        /// <summary>
        /// Runs a program to its end; a non-zero exit throws with what it printed.
        /// </summary>
        public static string Run(string program, params string[] args)
        {
            var psi = new ProcessStartInfo(program)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = string.Join(" ", Array.ConvertAll(args, a => "\"" + a.Replace("\"", "\\\"") + "\"")),
            };
            using (Process p = Process.Start(psi))
            {
                var stderr = p.StandardError.ReadToEndAsync();
                string stdout = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(program + " failed (" + p.ExitCode + "): " + stderr.Result + stdout);
                return stdout;
            }
        }

        public static string NewTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "stubs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Converts a file with LibreOffice headless (a fresh user profile per call, so parallel
        /// calls do not collide) and returns the path of the converted file in outDir; inFilter
        /// names LibreOffice's import filter when its own detection is not wanted.
        /// </summary>
        public static string Soffice(string srcFile, string convertTo, string outDir, string inFilter = null)
        {
            string profile = NewTempFolder();
            try
            {
                Run("soffice", "-env:UserInstallation=file://" + profile, "--headless", "--norestore", "--infilter=" + inFilter, "--convert-to", convertTo, "--outdir", outDir, srcFile);
            }
            finally
            {
                try { Directory.Delete(profile, true); } catch (IOException) { }
            }
            string ext = convertTo.Split(':')[0];
            string result = Path.Combine(outDir, Path.GetFileNameWithoutExtension(srcFile) + "." + ext);
            if (!File.Exists(result))
                throw new InvalidOperationException("LibreOffice could not convert '" + srcFile + "' to " + ext);
            return result;
        }

        /// <summary>
        /// Decrypts an encrypted Office file with msoffcrypto-tool into a new temporary file;
        /// false when the password does not open it.
        /// </summary>
        public static bool TryDecryptOffice(string srcFile, string password, out string decrypted)
        {
            decrypted = Path.Combine(NewTempFolder(), Path.GetFileName(srcFile));
            try
            {
                Run("msoffcrypto-tool", "-p", password ?? "", srcFile, decrypted);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// True for an OLE compound file (encrypted OOXML files are stored in one).
        /// </summary>
        public static bool IsCompoundFile(string file)
        {
            byte[] head = new byte[8];
            using (var fs = File.OpenRead(file))
                fs.Read(head, 0, 8);
            return head[0] == 0xD0 && head[1] == 0xCF && head[2] == 0x11 && head[3] == 0xE0;
        }

        /// <summary>
        /// True for an encrypted Office file: a compound file that msoffcrypto-tool finds
        /// encrypted (it exits 0 when it is).
        /// </summary>
        public static bool IsEncryptedOffice(string file)
        {
            if (!IsCompoundFile(file))
                return false;
            try
            {
                Run("msoffcrypto-tool", "-t", file);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
