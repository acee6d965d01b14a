/*
 * Runs an import from parsed switches and writes a text log of each run. Process checks the paths,
 * opens the log writer, and sets up one DataSeriesImporter. It then passes either every file of a
 * folder or the single source file to InternalProcess. InternalProcess runs the importer on one
 * file, then writes its counts and errors to the log and a coloured summary to the console. The
 * log writer is kept in a field so ProgressChanged, which the importer calls back during a run,
 * can write into the same log. The returned code is the importer's error flag, a validation error,
 * or 5 on an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using ResearchDB;
using ResearchDB.Models;


namespace ResearchDbImport
{
    public class ConsoleImporter
    {
        /// <summary>
        /// Set by ValidateCommandSwichData and returned as the exit code when validation fails;
        /// Process resets it at the start of each call.
        /// </summary>
        private enImportError ConsoleError = enImportError.NoError;
        /// <summary>
        /// Log writer shared by Process, InternalProcess and ProgressChanged; it is only opened
        /// after validation passes, so nothing is logged for invalid switches.
        /// </summary>
        private TextWriter tw = null;
        public ConsoleImporter()
        {

        }

        /// <summary>
        /// Returns the code Main exits with. Validation runs before the log is opened, so a missing
        /// output directory or source is reported on the console only.
        /// </summary>
        public int Process(CommandSwitches cs)
        {

            int result = 0;
            ConsoleError = enImportError.NoError;


            try
            {

                if (ValidateCommandSwichData(cs))
                {
                    // A true second argument appends to an existing log and false replaces it; if
                    // the path cannot be opened the constructor throws and the catch returns 5.
                    tw = new StreamWriter(cs.OutputFilePath, cs.Append);

                    DataSeriesImporter _importer = new DataSeriesImporter();

                    // Progress callbacks from the importer go to ProgressChanged, which writes
                    // into tw, so tw has to be open before Execute runs.
                    _importer.ReportProgress = ProgressChanged;

                    _importer.SetConnectionString = true;

                    // Comes from the -r switch; InternalProcess reads it back to decide whether to
                    // report the updated count.
                    _importer.OverriteDSID = cs.Overwrite;
                    if (cs.isFolder == true)
                    {
                        
                        // Directory.GetFiles with no pattern lists the files of this folder only,
                        // not of its subfolders, and in no guaranteed order.
                        string[] allfiles = Directory.GetFiles(cs.SourceFolder);
                        foreach (string ss in allfiles)
                        {
                            InternalProcess(ss, _importer);
                            // Overwritten on each pass, so after the loop result holds the error
                            // flag of the last file processed; an empty folder leaves it at 0.
                            result = (int)_importer.ErrorFlag;
                        }
                    }
                    else
                    {
                        InternalProcess(cs.SourceFilePath, _importer);
                        result = (int)_importer.ErrorFlag;
                    }
                }
                else
                {
                    // When several checks fail, ConsoleError holds the last failing one, so this
                    // code reflects that check.
                    result = (int)ConsoleError;
                }

                if (tw != null)
                {
                    // Disposing closes the writer and flushes the log; after an exception the catch
                    // does it.
                    using (tw)
                    {
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad output path or a failing import, collapses to
                // code 5; its message is shown and, once the log is open, logged.
                result = 5;
                Console.WriteLine(ex.Message);
                if (tw != null)
                {
                    tw.WriteLine(ex.Message);
                    tw.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Imports one file with the shared importer and reports on it; tw must already be open,
        /// since every step writes to it.
        /// </summary>
        private void InternalProcess(string fileName, DataSeriesImporter _importer)
        {
            tw.WriteLine("*********************************************Importing****************************************");
            tw.WriteLine();
            tw.WriteLine("                                             Version Info                                     ");
            tw.WriteLine("Console Application Version      :  {0}",Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // Version of the assembly holding ResearchImportUtility, logged beside this program's
            // own version so a log shows which library build did the import.
            tw.WriteLine("ResearchDB Application Version   :  {0}",Assembly.GetAssembly(typeof(ResearchImportUtility)).GetName().Version.ToString());
            tw.WriteLine("                          Date   :  {0}", DateTime.Now.ToString("MM/dd/yyyy"));
            tw.WriteLine("                          Time   :  {0}", DateTime.Now.ToString("hh:mm:ss tt"));
            tw.WriteLine();
            tw.WriteLine("Processing {0}", fileName);
            FileInfo fi = new System.IO.FileInfo(fileName);
            // The importer takes the file as a FileItem built from the bare file name, the file's
            // creation time and the full path.
            _importer.SelectedFileName = new FileItem(Path.GetFileName(fileName), fi.CreationTime.ToString("MM/dd/yyyy HH:mm:ss tt"), "", fileName);
            // While Execute runs, ProgressChanged receives callbacks and writes detail lines
            // between the header above and the summary below.
            _importer.Execute();
            tw.WriteLine("Completed {0}", fileName);
            tw.WriteLine();

            tw.WriteLine("Summary");
            tw.WriteLine();
            tw.WriteLine(_importer.Information);
            tw.WriteLine("\t\tTotal Processed {0}", _importer.Processed);
            tw.WriteLine("\t\tTotal Added {0}", _importer.Added);
            // The updated count is logged only when the run was set to overwrite.
            if (_importer.OverriteDSID == true)
            {
                tw.WriteLine();
                tw.WriteLine("\t\t\tOverwrite Flag Found!");
                tw.WriteLine("\t\t\tTotal Updated {0} ", _importer.Updated);
                tw.WriteLine();
            }
            tw.WriteLine("\t\tTotal Skipped {0}", _importer.Skipped);
            tw.WriteLine("\t\tN/A Value Count {0} ", _importer.NullValue);
            tw.WriteLine("\t\tDSID Not Found Count {0} ", _importer.NotFound);

            tw.WriteLine("\t\tDate Parse Error Count {0} ", _importer.DateParseError);


            // ColumnTally pairs each key with a total, printed one per line.
            foreach (KeyValuePair<string, double> kv in _importer.ColumnTally)
            {
                tw.WriteLine("\t\t{0}  Total = {1}", kv.Key, kv.Value);
            }
            if (_importer.ErrorFlag != enImportError.NoError)
            {
                tw.WriteLine();
                tw.WriteLine("Error Flag Detail {0}", _importer.ErrorFlag);
                tw.WriteLine();
            }
            tw.WriteLine();
            tw.WriteLine();

            // The coloured console summary appears only for a clean run; any error flag prints a
            // single red failure line instead, while the log above gets the full counts either
            // way.
            if (_importer.ErrorFlag == enImportError.NoError)
            {
                
                Console.WriteLine();
                Console.WriteLine("Summary");
                Console.WriteLine();
                Console.WriteLine(_importer.Information);
                Console.ForegroundColor = ConsoleColor.Blue;
                Console.WriteLine("\t\tTotal Processed {0}", _importer.Processed);
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("\t\tTotal Added {0}", _importer.Added);

                if (_importer.OverriteDSID == true)
                {
                    Console.WriteLine();
                    Console.WriteLine("\t\t\tOverwrite Flag Found ");
                    Console.WriteLine("\t\t\tTotal Updated {0} ", _importer.Updated);
                    Console.WriteLine();
                }

                // Each count prints red when above zero and white otherwise; the colour is left as
                // set, and Main restores the original one before exiting.
                this.SetColor(_importer.Skipped);
                Console.WriteLine("\t\tTotal Skipped {0} ", _importer.Skipped);
                this.SetColor(_importer.NullValue);
                Console.WriteLine("\t\tN/A Value Count {0} ", _importer.NullValue);
                this.SetColor(_importer.NotFound);
                Console.WriteLine("\t\tDSID Not Found Count {0} ", _importer.NotFound);
                this.SetColor(_importer.DateParseError);
                Console.WriteLine("\t\tDate Parse Error Count {0} ", _importer.DateParseError);

                Console.ForegroundColor = ConsoleColor.White;
                foreach (KeyValuePair<string, double> kv in _importer.ColumnTally)
                {
                    Console.WriteLine("\t\t{0}  Total = {1}", kv.Key, kv.Value);
                }

            }
            else
            {
                // 1 counts as a positive count, so this forces red.
                this.SetColor(1);
                Console.WriteLine("Failed to Import!");
                tw.WriteLine("Failed to Import");
            }

            // Individual error lines go to the log only, never to the console.
            if (_importer.Errors.Count > 0)
            {
                tw.WriteLine("------------------------------------Error Summary--------------------------------------------");
                _importer.Errors.ForEach(a =>
                {
                    tw.WriteLine(a);
                    
                });

                tw.WriteLine("---------------------------------------------------------------------------------------------");
                tw.WriteLine();
                tw.WriteLine();
            }
            Console.WriteLine();
            Console.WriteLine();
            tw.WriteLine("*********************************************Done-----****************************************");
            tw.WriteLine();
            tw.WriteLine();
            tw.WriteLine();
            
        }
        /// <summary>
        /// Picks red for a count above zero and white for zero or below; for example 3 skipped rows
        /// print red and 0 prints white.
        /// </summary>
        private void SetColor(int cnt)
        {
            if (cnt > 0)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.White;
            }
        }

        /// <summary>
        /// Checks that the output directory exists and that the folder or file to import exists.
        /// Each check runs even after an earlier one fails, so every problem is printed.
        /// ConsoleError keeps only the last failure: a missing output directory together with a
        /// missing source file gives SourceFileDirectoryNotFound.
        /// </summary>
        private bool ValidateCommandSwichData(CommandSwitches cs)
        {

            bool valid = true;
            // Saved so the red used for the messages below can be undone before returning.
            ConsoleColor currentForeground = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;

            // Directory.Exists returns false both when -o was not given and when it is a bare file
            // name, so the log path must include an existing directory.
            if (Directory.Exists(Path.GetDirectoryName(cs.OutputFilePath)) == false)
            {
                valid = false;
                this.ConsoleError = enImportError.OutputFileDirectoryNotFound;
                Console.WriteLine("Output Directory {0} not Found", Path.GetDirectoryName(cs.OutputFilePath));
            }

            // In folder mode only the folder is checked and the -s path is ignored, matching the
            // branch Process takes.
            if (cs.isFolder == true)
            {
                if(Directory.Exists(cs.SourceFolder) == false)
                {
                    valid = false;
                    this.ConsoleError = enImportError.SourceFolderDirectoryNotFound;
                    Console.WriteLine("Source Folder {0} not Found", cs.SourceFolder);
                }
            }
            else
            {
                if (File.Exists(cs.SourceFilePath) == false)
                {
                    valid = false;
                    this.ConsoleError = enImportError.SourceFileDirectoryNotFound;
                    Console.WriteLine("Source File {0} not Found", cs.SourceFilePath);
                }
            }

            Console.ForegroundColor = currentForeground;
            return valid;
        }

        /// <summary>
        /// Callback handed to the importer. It logs skipped-data messages flush left and date and
        /// DSID messages indented by two tabs, and it ignores any other progress value. It writes
        /// nothing while the log is not open.
        /// </summary>
        private void ProgressChanged(int progress, object arg)
        {
            if (tw != null)
            {
                if (progress == (int)enProgress.SkippedData)
                {
                    tw.WriteLine("{0}", arg.ToString());
                }
                if (progress == (int)enProgress.Dates)
                {
                    tw.WriteLine("\t\t{0}", arg.ToString() );
                }
                if (progress == (int)enProgress.DSID)
                {
                    tw.WriteLine("\t\t{0}", arg.ToString());
                }
            }
        }
       
    }
}
