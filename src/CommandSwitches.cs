/*
 * Holds the switches parsed from the command line: paths for the log, the source file or folder,
 * and flags that steer the import run.
 */
namespace ResearchDbImport
{
    public class CommandSwitches
    {
        public string OutputFilePath { get; set; }
        public string SourceFilePath { get; set; }
        public string SourceFolder { get; set; }
        public bool isHelp { get; set; }
        public bool isFolder { get; set; }
        public bool Overwrite { get; set; }
        public bool WaitForKeyPress { get; set; }
        public bool Append { get; set; }
    }
}
