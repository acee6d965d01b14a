using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using ResearchDB.Models;

namespace ResearchDB
{
    /// <summary>
    /// Imports one comma-separated file per Execute call into the DataValue table. Every row is
    /// written in one transaction, and a cell is stored only when its column's DSID is already in
    /// DataSeries.
    /// </summary>
    public class DataSeriesImporter
    {
        private string connectionString;

        public Action<int, object> ReportProgress { get; set; }

        /// <summary>
        /// True loads the configured ResearchDB connection string and false clears it. The getter
        /// only reports whether one is held.
        /// </summary>
        public bool SetConnectionString
        {
            get { return connectionString != null; }
            set { connectionString = value ? ResearchImportUtility.GetConnectionString() : null; }
        }

        public bool OverriteDSID { get; set; }
        public FileItem SelectedFileName { get; set; }
        public string Information { get; private set; }
        public int Processed { get; private set; }
        public int Added { get; private set; }
        public int Updated { get; private set; }
        public int Skipped { get; private set; }
        public int NullValue { get; private set; }
        public int NotFound { get; private set; }
        public int DateParseError { get; private set; }
        public Dictionary<string, double> ColumnTally { get; private set; } = new Dictionary<string, double>();
        public enImportError ErrorFlag { get; private set; }
        public List<string> Errors { get; private set; } = new List<string>();

        /// <summary>
        /// Imports the file at SelectedFileName: a header of the date column and DSIDs, then a date
        /// and one value for each DSID a line. The counts, tallies and errors are this file's own.
        /// </summary>
        public void Execute()
        {
            // The counts, tallies and errors are reset so that each Execute reports only its own
            // file, even when the same instance is reused.
            Processed = Added = Updated = Skipped = NullValue = NotFound = DateParseError = 0;
            ColumnTally = new Dictionary<string, double>();
            Errors = new List<string>();
            ErrorFlag = enImportError.NoError;

            // Blank lines are left out, each other line keeps its number in the file for the reports.
            var lines = File.ReadAllLines(SelectedFileName.FullPath)
                .Select((text, index) => new { Number = index + 1, Text = text, Cells = text.Split(',').Select(c => c.Trim()).ToArray() })
                .Where(line => line.Text.Trim().Length > 0)
                .ToList();
            string[] header = lines.Count > 0 ? lines[0].Cells : new string[0];
            // The date column is not a series, and every line after the header counts as a date,
            // even one that fails to parse. For the test data, 4 header cells give 3 series and 4
            // dates, because the blank line is dropped.
            Information = string.Format("{0}: {1} series, {2} dates", SelectedFileName.FileName, Math.Max(header.Length - 1, 0), Math.Max(lines.Count - 1, 0));
            // This returns before the database is opened, so an empty or header-only file never
            // touches it.
            if (header.Length < 2)
            {
                ErrorFlag = enImportError.InvalidFileFormat;
                Errors.Add(string.Format("{0} has no header naming a DSID", SelectedFileName.FullPath));
                return;
            }

            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                // The whole file commits together. An exception before Commit rolls every row back
                // when the transaction is disposed.
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    // This holds the indexes of header cells whose DSID exists. Cells under an
                    // unknown DSID are never read. A DSID named twice keeps both columns but
                    // shares one tally.
                    List<int> columns = new List<int>();
                    for (int i = 1; i < header.Length; i++)
                    {
                        if (Query(transaction, "SELECT COUNT(*) FROM DataSeries WHERE DSID = $dsid", header[i]) > 0)
                        {
                            columns.Add(i);
                            ColumnTally[header[i]] = 0;
                        }
                        else
                        {
                            NotFound++;
                            ReportProgress?.Invoke((int)enProgress.DSID, string.Format("DSID {0} not found", header[i]));
                        }
                    }

                    foreach (var line in lines.Skip(1))
                    {
                        DateTime date;
                        // A line whose date fails to parse is dropped whole, and none of its cells
                        // count as processed.
                        if (!ResearchImportUtility.TryParseDate(line.Cells[0], out date))
                        {
                            DateParseError++;
                            ReportProgress?.Invoke((int)enProgress.Dates, string.Format("Line {0} date not parsed: {1}", line.Number, line.Text));
                            continue;
                        }

                        // The date is stored as invariant yyyy-MM-dd text, such as 2024-01-31. The
                        // existence check and the update therefore match however the file wrote
                        // the date.
                        string valueDate = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        foreach (int i in columns)
                        {
                            // This counts every cell of a known column on a dated line, whatever
                            // its outcome. For example, 2 columns × 3 dated lines gives 6.
                            Processed++;
                            string dsid = header[i];
                            // A short line's missing cells count as empty, so they are null
                            // values.
                            string cell = i < line.Cells.Length ? line.Cells[i] : "";
                            double value;
                            // An empty cell or N/A in any case writes nothing and leaves any
                            // stored value as it is.
                            if (cell.Length == 0 || string.Equals(cell, "N/A", StringComparison.OrdinalIgnoreCase))
                            {
                                NullValue++;
                            }
                            else if (!ResearchImportUtility.TryParseValue(cell, out value))
                            {
                                Skipped++;
                                ReportProgress?.Invoke((int)enProgress.SkippedData, string.Format("{0} {1}: {2} is not a number", dsid, valueDate, cell));
                            }
                            else
                            {
                                // The tally is added before the store check, so it includes values
                                // skipped as already stored.
                                ColumnTally[dsid] += value;
                                if (Query(transaction, "SELECT COUNT(*) FROM DataValue WHERE DSID = $dsid AND ValueDate = $date", dsid, valueDate) == 0)
                                {
                                    Query(transaction, "INSERT INTO DataValue (DSID, ValueDate, Value) VALUES ($dsid, $date, $value)", dsid, valueDate, value);
                                    Added++;
                                }
                                else if (OverriteDSID)
                                {
                                    Query(transaction, "UPDATE DataValue SET Value = $value WHERE DSID = $dsid AND ValueDate = $date", dsid, valueDate, value);
                                    Updated++;
                                }
                                else
                                {
                                    // Skipped covers both cells that are not numbers and dates
                                    // already stored.
                                    Skipped++;
                                    ReportProgress?.Invoke((int)enProgress.SkippedData, string.Format("{0} {1}: a value is already stored", dsid, valueDate));
                                }
                            }
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// All three parameters are bound on every call, with defaults for any the SQL does not
        /// name. The result is the scalar as a long, such as a COUNT.
        /// </summary>
        private static long Query(SqliteTransaction transaction, string sql, string dsid, string date = "", double value = 0)
        {
            using (SqliteCommand command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                command.Parameters.AddWithValue("$dsid", dsid);
                command.Parameters.AddWithValue("$date", date);
                command.Parameters.AddWithValue("$value", value);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
