using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ResearchDbImport.Tests
{
    /// <summary>
    /// Starts the built console as a user does, in a working folder of its own that holds
    /// research.db, and reads its exit code, output and log.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The blank line is dropped. "n/a" is null and "notadate" fails to parse. The last line
        /// holds a bad GDP value and no CPI cell. UNKNOWN is not seeded. Stored are GDP 100.5 and
        /// CPI 2.5 and 2.75.
        /// </summary>
        private const string DataFile = "Date,GDP,CPI,UNKNOWN\n\n2024-01-31,100.5,2.5,7\n2024-02-29,n/a,2.75,8\nnotadate,1,2,3\n2024-03-31,abc\n";

        // A space and a '-' in every path, passed unquoted, so each switch's value spans arguments.
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rdb data-" + Path.GetRandomFileName().Replace(".", ""));

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(folder, name);
        }

        private Process Start(string switches)
        {
            // The switches are joined into one argument string with unquoted paths, as a user
            // would type them.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ResearchDbImport.dll") + " " + switches)
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            return Process.Start(info);
        }

        private (int Code, string Output) Run(string switches)
        {
            using (Process process = Start(switches))
            {
                // Closing input lets a console that waits for a line read end of input instead of
                // hanging.
                process.StandardInput.Close();
                // Output is read before waiting for exit, so a full output pipe cannot block the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private object Sql(string sql, string dsid = "")
        {
            // Pooling is off so the file handle is released and Dispose can delete the folder.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + PathOf("research.db") + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddWithValue("$dsid", dsid);
                return command.ExecuteScalar();
            }
        }

        private void CreateDatabase()
        {
            Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            // Only GDP and CPI are seeded, so the UNKNOWN column is reported as not found.
            Sql("INSERT INTO DataSeries (DSID) VALUES ($dsid)", "GDP");
            Sql("INSERT INTO DataSeries (DSID) VALUES ($dsid)", "CPI");
        }

        private string Import(string switches)
        {
            Assert.Equal(0, Run(switches + " -o " + PathOf("import.log")).Code);
            return File.ReadAllText(PathOf("import.log"));
        }

        [Theory]
        [InlineData("-h")]
        [InlineData("-x")]
        public void HelpAndUnknownSwitchShowOptionsWithoutImporting(string help)
        {
            (int code, string output) = Run(help + " -s " + PathOf("data.csv") + " -o " + PathOf("import.log"));

            Assert.Equal(0, code);
            Assert.Contains("ResearchDB Console Switch options", output);
            Assert.Contains(" usage - -h", output);
            // No log file means nothing was imported.
            Assert.False(File.Exists(PathOf("import.log")));
        }

        [Theory]
        [InlineData("-s {0}/data.csv -o {0}/missing/import.log", 1, "Output Directory")]
        [InlineData("-s {0}/missing.csv -o {0}/import.log", 3, "Source File")]
        [InlineData("-f {0}/missing -o {0}/import.log", 2, "Source Folder")]
        public void MissingPathsReturnTheirCodes(string switches, int expectedCode, string message)
        {
            File.WriteAllText(PathOf("data.csv"), DataFile);

            (int code, string output) = Run(string.Format(switches, folder));

            Assert.Equal(expectedCode, code);
            Assert.Contains(message, output);
            Assert.Contains("not Found", output);
        }

        [Fact]
        public void WaitSwitchWaitsForALineAfterTheResult()
        {
            using (Process process = Start("-h -w"))
            {
                // Still running after 1.5 seconds shows the console is waiting for a line.
                Assert.False(process.WaitForExit(1500));

                process.StandardInput.WriteLine();
                Assert.True(process.WaitForExit(10000));
                Assert.Contains("Result 0\nPress Any Key to Return", process.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void ImportsAFileAndLogsItsCounts()
        {
            CreateDatabase();
            File.WriteAllText(PathOf("data.csv"), DataFile);

            string log = Import("-s " + PathOf("data.csv"));

            Assert.Contains("data.csv: 3 series, 4 dates", log);
            // GDP and CPI on each of the 3 dated lines make 6.
            Assert.Contains("Total Processed 6", log);
            Assert.Contains("Total Added 3", log);
            Assert.Contains("Total Skipped 1", log);
            // The two null values are "n/a" and the missing CPI cell on the last line.
            Assert.Contains("N/A Value Count 2", log);
            Assert.Contains("DSID Not Found Count 1", log);
            Assert.Contains("Date Parse Error Count 1", log);
            Assert.Contains("GDP  Total = 100.5", log);
            Assert.Contains("CPI  Total = 5.25", log);
            Assert.Contains("UNKNOWN", log);
            Assert.Contains("Line 5", log);
            Assert.Contains("abc", log);
            Assert.Equal(3L, Sql("SELECT COUNT(*) FROM DataValue"));
            // 2.5 + 2.75 = 5.25.
            Assert.Equal(5.25, Sql("SELECT SUM(Value) FROM DataValue WHERE DSID = $dsid", "CPI"));
        }

        [Fact]
        public void ReimportSkipsStoredValuesUnlessOverwrite()
        {
            CreateDatabase();
            File.WriteAllText(PathOf("data.csv"), DataFile);
            Import("-s " + PathOf("data.csv"));
            File.WriteAllText(PathOf("data.csv"), DataFile.Replace("100.5", "200"));

            string log = Import("-s " + PathOf("data.csv"));
            Assert.Contains("Total Added 0", log);
            // The 3 stored values plus "abc" make 4 skipped, and nothing is added.
            Assert.Contains("Total Skipped 4", log);
            Assert.Equal(100.5, Sql("SELECT Value FROM DataValue WHERE DSID = $dsid", "GDP"));

            log = Import("-s " + PathOf("data.csv") + " -r");
            // With -r all three stored values are rewritten, even unchanged ones, while "abc" is
            // still skipped.
            Assert.Contains("Total Updated 3", log);
            Assert.Contains("Total Skipped 1", log);
            Assert.Equal(200.0, Sql("SELECT Value FROM DataValue WHERE DSID = $dsid", "GDP"));
        }

        [Fact]
        public void ImportsEveryFileOfAFolderWithASummaryEach()
        {
            CreateDatabase();
            Directory.CreateDirectory(PathOf("data"));
            File.WriteAllText(PathOf("data/first.csv"), DataFile);
            File.WriteAllText(PathOf("data/second.csv"), "Date,GDP\n2024-04-30,120\n");

            string log = Import("-f " + PathOf("data"));

            Assert.Contains("first.csv: 3 series, 4 dates", log);
            Assert.Contains("second.csv: 1 series, 1 dates", log);
            // The trailing newline excludes larger counts, so this shows second.csv's counts were
            // reset rather than added to first.csv's 6.
            Assert.Contains("Total Processed 1\n", log);
            // The first file adds 3 values and the second adds 1.
            Assert.Equal(4L, Sql("SELECT COUNT(*) FROM DataValue"));
        }

        [Fact]
        public void AppendKeepsTheEarlierLog()
        {
            CreateDatabase();
            File.WriteAllText(PathOf("data.csv"), DataFile);
            Import("-s " + PathOf("data.csv"));

            // -a appends to the earlier log, and without it the log is replaced.
            Assert.Equal(2, Regex.Matches(Import("-s " + PathOf("data.csv") + " -a"), "Completed").Count);
            Assert.Single(Regex.Matches(Import("-s " + PathOf("data.csv")), "Completed"));
        }

        [Fact]
        public void EmptyFileReturns4AndMissingTablesReturn5()
        {
            File.WriteAllText(PathOf("empty.csv"), "");
            (int code, string output) = Run("-s " + PathOf("empty.csv") + " -o " + PathOf("import.log"));
            // The empty file fails before the database is opened, so no database is needed.
            Assert.Equal(4, code);
            Assert.Contains("Failed to Import!", output);
            Assert.Contains("empty.csv has no header", File.ReadAllText(PathOf("import.log")));

            File.WriteAllText(PathOf("data.csv"), DataFile);
            // No schema was created, so opening gives an empty research.db whose missing tables
            // return 5. The Processing line shows the log was written before the failure.
            Assert.Equal(5, Run("-s " + PathOf("data.csv") + " -o " + PathOf("import.log")).Code);
            Assert.Contains("Processing " + PathOf("data.csv"), File.ReadAllText(PathOf("import.log")));
        }
    }
}
