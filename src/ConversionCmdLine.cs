/*
 * Holds a list of file types together with a command line string; the list starts empty, while the
 * command line stays null until set.
 */
using System.Collections.Generic;

namespace PelvaDex
{
    public class ConversionCmdLine
    {
        private List<string> fileTypes;

        private string cmdLine;

        public ConversionCmdLine()
        {
            fileTypes = new List<string>();
        }

        public List<string> FileTypes
        {
            get { return this.fileTypes; }
            set { this.fileTypes = value; }
        }

        public string CmdLine
        {
            get { return this.cmdLine; }
            set { this.cmdLine = value; }
        }
    }
}
