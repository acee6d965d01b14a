/*
 * Entry point of the console importer. Main prints a header and joins the raw arguments into one
 * string with a line per switch. It parses that string into CommandSwitches, then either shows
 * help or runs ConsoleImporter.Process, and returns its code as the exit code. The console colour
 * is saved at the start and restored before the result is printed, because the import summary
 * changes it.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using ResearchDB;
using ResearchDB.Models;

namespace ResearchDbImport
{
    class Program
    {
        static int Main(string[] args)
        {
            int result = 0;
            ConsoleColor currentForeground = Console.ForegroundColor;
            ShowHeader();
            StringBuilder sb = new StringBuilder();
            // Each argument starting with '-' begins a new line; the others are joined with spaces,
            // so a path keeps its spaces and hyphens.
            foreach (string s in args)
            {
                sb.Append(s.StartsWith("-") ? "\n" : " ");
                sb.Append(s);
            }

            Console.WriteLine(sb.ToString());

            ConsoleImporter ci = new ConsoleImporter();
           

            // The string echoed above is exactly the input the parser sees.
            CommandSwitches cs =   ProcessArgs(sb.ToString());
            if (cs.isHelp == true)
            {
                ShowHelp();
            }
            else
            {
                result = ci.Process(cs);
            }

            Console.ForegroundColor = currentForeground;

            Console.WriteLine("Result {0}", result);

            // Console.ReadLine waits for a whole line, so the wait ends when Enter is pressed.
            if (cs.WaitForKeyPress == true)
            {
                Console.WriteLine("Press Any Key to Return");
                Console.ReadLine();
            }
            return result;
        }

        /// <summary>
        /// Reads the first character of each piece, ignoring case, as the switch letter and the
        /// trimmed rest as its value. For example, -s C:\my data\in.csv gives the piece s C:\my
        /// data\in.csv and the SourceFilePath C:\my data\in.csv. Extra leading dashes are dropped,
        /// so --h works like -h. A later switch with the same letter replaces an earlier value.
        /// </summary>
        private static CommandSwitches ProcessArgs(string args)
        {
            // Leading '-' are cut and empty pieces dropped, so s[0] below always has a character.
            string[] sarr = args.Split('\n');
            var items = from a in sarr let p = a.TrimStart('-') where !string.IsNullOrEmpty(p) select p;
            CommandSwitches result = new CommandSwitches();
            foreach (string s in items)
            {
                // A first argument without a leading dash becomes a piece starting with a space,
                // so it falls to the default case and turns on help.
                char c = s[0];

                switch (char.ToUpper(c))
                {
                    case 'S':
                        result.SourceFilePath = s.Substring(1).Trim();
                        break;
                    case 'O':
                        result.OutputFilePath = s.Substring(1).Trim();
                        break;
                    case 'H':
                        result.isHelp = true;
                        break;
                    // Flag switches ignore any text after their letter.
                    case 'R':
                        result.Overwrite = true;
                        break;
                    case 'W':
                        result.WaitForKeyPress = true;
                        break;
                    // Turns on folder mode, which makes both validation and Process ignore any -s
                    // value.
                    case 'F':
                        result.SourceFolder = s.Substring(1).Trim();
                        result.isFolder = true;
                        break;
                    case 'A':
                        result.Append = true;
                        break;
                    // Any unknown letter turns on help, and Main then skips the import.
                    default:
                        result.isHelp = true;
                        break;
                }
            }

            return result;
        }
        private static void ShowHeader()
        {
            Console.WriteLine();
            Console.WriteLine("Welcome to ResearchDB Console Applicatoin");
            Console.WriteLine("Console Application Version {0}",Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Console.WriteLine("ResearchDB Application Version {0}",Assembly.GetAssembly(typeof(ResearchImportUtility)).GetName().Version.ToString());
            Console.WriteLine(" -h command options will provide the the Usage");
            Console.WriteLine();
            Console.WriteLine();
        }
        private static void ShowHelp()
        {
            Console.WriteLine("ResearchDB Console Switch options");
            Console.WriteLine("-o");
            Console.WriteLine(" usage - -o <filename>");
            Console.WriteLine("File Name should be Full Path");
            Console.WriteLine("-s");
            Console.WriteLine(" usage - -s <Source Filename>");
            Console.WriteLine("Source File Name to be imported");
            Console.WriteLine("-w");
            Console.WriteLine(" usage - -w ");
            Console.WriteLine("Program will wait for the User input at the end of Importing");
            Console.WriteLine("-f");
            Console.WriteLine(" usage - -f <Source Foldername>");
            Console.WriteLine("Source Folder Name - Import all the files with in the directory");
            Console.WriteLine("-s will be ignored");
            Console.WriteLine("-h");
            Console.WriteLine(" usage - -h");
            Console.WriteLine("Show help");
            Console.WriteLine("-h will ignore all other command line options");
        }
    }
}
