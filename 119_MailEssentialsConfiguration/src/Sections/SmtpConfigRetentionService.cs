/*
 * Moves configuration history rows older than a retention cutoff into a gzip-compressed CSV file,
 * deletes those rows from the database, and reports counts and statistics about the history table.
 * ArchiveOldHistory runs in a fixed order: resolve the archive directory from the registry or a
 * built-in default, create it, check free disk space, export the matching rows to an in-memory
 * CSV, compress it to disk, verify the file, then delete rows using the same cutoff. Nothing is
 * written or deleted when no row is old enough. Each public method opens its own connection from
 * the stored connection string, and failures are logged and rethrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Win32;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Handles retention and archival of SMTP configuration history.
    /// Archives old history records to compressed CSV files before deletion.
    /// </summary>
    public class SmtpConfigRetentionService
    {
        /// <summary>
        /// Each public method opens and disposes its own connection from this string, so no
        /// connection stays open between calls.
        /// </summary>
        private readonly string _connectionString;
        private static readonly ILogger Log = LogManager.GetLogger("SmtpConfigRetentionService");
        
        /// <summary>
        /// Default retention period in months
        /// </summary>
        public const int DefaultRetentionMonths = 12;

        /// <summary>
        /// Minimum disk space in MB required before archival
        /// </summary>
        public const long MinimumFreeDiskSpaceMB = 100;

        /// <summary>
        /// Initializes a new instance of the SmtpConfigRetentionService class
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        public SmtpConfigRetentionService(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentException("Connection string cannot be null or empty", nameof(connectionString));
            }
            _connectionString = connectionString;
        }

        /// <summary>
        /// Archives and deletes history records older than the specified retention period.
        /// Archives to compressed CSV files with naming: smtp_history_archive_YYYYMMDD_HHMMSS.csv.gz
        /// </summary>
        /// <param name="retentionMonths">Number of months to retain history (default: 12)</param>
        /// <param name="archivePath">Directory path for archive files (default: {MailEssentialsInstallDir}/Data/Archives/SmtpConfigHistory)</param>
        /// <returns>Number of records archived and deleted</returns>
        public int ArchiveOldHistory(int retentionMonths = DefaultRetentionMonths, string archivePath = null)
        {
            // Values below 1 throw; 0 would put the cutoff at the current time and cover every
            // existing row.
            if (retentionMonths < 1)
            {
                throw new ArgumentException("Retention period must be at least 1 month", nameof(retentionMonths));
            }

            // Set default archive path if not provided
            if (string.IsNullOrEmpty(archivePath))
            {
                // Fallback install directory, used when the registry value is missing, empty or
                // unreadable.
                string installDir = @"C:\Program Files (x86)\LANDETRO\MailEssentials";
                try
                {
                    // Registry.GetValue returns null when the key or value is absent, and the
                    // as-cast also yields null for a non-string value, so both cases keep the
                    // fallback.
                    var regInstallPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials", "InstallPath", null) as string;
                    if (!string.IsNullOrEmpty(regInstallPath))
                    {
                        installDir = regInstallPath;
                    }
                }
                catch
                {
                    // Registry access failed, use default
                }
                
                archivePath = Path.Combine(installDir, "Data", "Archives", "SmtpConfigHistory");
            }

            // Ensure archive directory exists
            if (!Directory.Exists(archivePath))
            {
                try
                {
                    // A creation failure is wrapped in an IOException with the original as its
                    // inner exception, and it is thrown before any database work starts.
                    Directory.CreateDirectory(archivePath);
                    Log.Info("Created archive directory: {0}", archivePath);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to create archive directory {0}: {1}", archivePath, ex.Message);
                    throw new IOException($"Cannot create archive directory: {archivePath}", ex);
                }
            }

            // Check disk space before proceeding
            CheckDiskSpace(archivePath);

            // Computed once in local time and reused by both the SELECT and the DELETE, so both
            // statements target the same rows. Example: retentionMonths 12 keeps the last year of
            // rows.
            DateTime cutoffDate = DateTime.Now.AddMonths(-retentionMonths);
            // This .csv name is only a stem; the file actually written is this name with .gz
            // appended.
            string archiveFilename = Path.Combine(archivePath, 
                "smtp_history_archive_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv");

            // Create compressed archive filename
            string compressedArchiveFilename = archiveFilename + ".gz";

            try
            {
                // Opening the connection can throw an OleDbException, which the matching catch
                // below logs and rethrows.
                using (OleDbConnection connection = new OleDbConnection(_connectionString))
                {
                    connection.Open();

                    Log.Info("Starting history archival - retaining records newer than {0}", 
                        cutoffDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    Log.Info("Archive file: {0}", compressedArchiveFilename);

                    // Create in-memory buffer for archival data
                    int recordsToArchive = 0;
                    FileInfo compressedFileInfo;
                    // The whole CSV is built in memory before any file is written, so a query
                    // failure leaves no partial archive; memory use grows with the number of old
                    // rows.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Encoding.UTF8 makes the writer emit a byte order mark at the start of
                        // the CSV.
                        using (StreamWriter writer = new StreamWriter(memoryStream, Encoding.UTF8, 4096))
                        {
                            // Write CSV header
                            writer.WriteLine("change_id,config_key,old_value,new_value,changed_date,changed_by,change_type");

                            // Query records to archive
                            using (OleDbCommand selectCommand = connection.CreateCommand())
                            {
                                // Ordering by changed_date makes the archive read oldest first,
                                // and the strict < keeps a row dated exactly at the cutoff.
                                selectCommand.CommandText = @"SELECT [change_id], [config_key], [old_value], [new_value], 
                                                  [changed_date], [changed_by], [change_type]
                                                  FROM [smtp_config_history]
                                                  WHERE [changed_date] < @cutoffDate
                                                  ORDER BY [changed_date]";

                                // OleDb binds parameters by position, not by name; the name here
                                // only labels the parameter.
                                selectCommand.Parameters.AddWithValue("@cutoffDate", cutoffDate);

                                using (OleDbDataReader reader = selectCommand.ExecuteReader())
                                {
                                    // change_id and changed_date are written unescaped through
                                    // their default formatting, so the date text follows the
                                    // current culture.
                                    while (reader.Read())
                                    {
                                        // Escape CSV values
                                        string line = string.Format("{0},{1},{2},{3},{4},{5},{6}",
                                            reader["change_id"],
                                            EscapeCsvField(reader["config_key"]?.ToString()),
                                            EscapeCsvField(reader["old_value"]?.ToString()),
                                            EscapeCsvField(reader["new_value"]?.ToString()),
                                            reader["changed_date"],
                                            EscapeCsvField(reader["changed_by"]?.ToString()),
                                            EscapeCsvField(reader["change_type"]?.ToString()));

                                        writer.WriteLine(line);
                                        recordsToArchive++;
                                    }
                                }
                            }

                            // Moves the writer's buffered text into memoryStream before the writer
                            // is disposed and the bytes are read.
                            writer.Flush();
                        }

                        // With no old rows, no file is written and nothing is deleted; only the
                        // directory created above may remain.
                        if (recordsToArchive == 0)
                        {
                            Log.Info("No records found to archive");
                            return 0;
                        }

                        Log.Info("Exported {0} records, compressing...", recordsToArchive);

                        // Buffered data stays readable after the writer has closed the stream
                        byte[] csvBytes = memoryStream.ToArray();

                        // Compress and write to archive file
                        using (FileStream compressedFileStream = new FileStream(
                            compressedArchiveFilename, FileMode.Create, FileAccess.Write))
                        {
                            // The nested usings dispose the GZipStream before the FileStream,
                            // which writes the gzip trailer before the file closes.
                            using (GZipStream gzipStream = new GZipStream(
                                compressedFileStream, CompressionMode.Compress))
                            {
                                gzipStream.Write(csvBytes, 0, csvBytes.Length);
                            }
                        }
                    }

                    // Verify compressed archive file was created successfully
                    if (!File.Exists(compressedArchiveFilename))
                    {
                        // The file's existence and non-zero length are both checked before the
                        // DELETE, so rows are removed only once an archive file is in place.
                        throw new IOException($"Compressed archive file was not created: {compressedArchiveFilename}");
                    }

                    compressedFileInfo = new FileInfo(compressedArchiveFilename);
                    if (compressedFileInfo.Length == 0)
                    {
                        throw new IOException($"Compressed archive file is empty: {compressedArchiveFilename}");
                    }

                    // Integer division rounds the KB figure down; for example, 1500 bytes is shown
                    // as 1 KB.
                    Log.Info("Archive file compressed successfully - size: {0} bytes ({1} KB)",
                        compressedFileInfo.Length, compressedFileInfo.Length / 1024);

                    // Delete archived records from database
                    int recordsDeleted = 0;
                    // Deletes with the same cutoffDate used for the export, on the same
                    // connection.
                    using (OleDbCommand deleteCommand = connection.CreateCommand())
                    {
                        deleteCommand.CommandText = @"DELETE FROM [smtp_config_history] 
                                                WHERE [changed_date] < @cutoffDate";

                        deleteCommand.Parameters.AddWithValue("@cutoffDate", cutoffDate);

                        recordsDeleted = deleteCommand.ExecuteNonQuery();
                    }

                    // A mismatch, for example 40 exported and 42 deleted, only logs a warning, and
                    // the deleted count is what gets returned.
                    if (recordsToArchive != recordsDeleted)
                    {
                        Log.Warn("Archive count mismatch: exported {0}, deleted {1}", 
                            recordsToArchive, recordsDeleted);
                    }

                    Log.Info("History archival completed - archived {0} records older than {1} months to {2}",
                        recordsDeleted, retentionMonths, compressedArchiveFilename);

                    return recordsDeleted;
                }
            }
            catch (OleDbException ex)
            {
                // Every catch logs by category and rethrows the same exception, so callers still
                // see the original type.
                Log.Error("Database error during history archival: {0}", ex);
                throw;
            }
            catch (IOException ex)
            {
                Log.Error("File I/O error during history archival: {0}", ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error("Access denied during history archival: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error during history archival: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks available disk space and throws exception if insufficient
        /// </summary>
        private void CheckDiskSpace(string archivePath)
        {
            try
            {
                // For an absolute path, GetPathRoot gives the drive root, such as C:\.
                string driveLetter = Path.GetPathRoot(archivePath);
                DriveInfo drive = new DriveInfo(driveLetter);
                // Integer division truncates: 104,857,599 free bytes give 99 MB, which is below
                // the 100 MB minimum, so the check throws.
                long freeSpaceMB = drive.AvailableFreeSpace / (1024 * 1024);
                long totalSpaceMB = drive.TotalSize / (1024 * 1024);

                Log.Info("Disk space on {0}: {1} MB free of {2} MB total", driveLetter, freeSpaceMB, totalSpaceMB);

                if (freeSpaceMB < MinimumFreeDiskSpaceMB)
                {
                    string message = $"Insufficient disk space for archival. Available: {freeSpaceMB} MB, Required: {MinimumFreeDiskSpaceMB} MB on drive {driveLetter}";
                    Log.Error(message);
                    throw new IOException(message);
                }

                Log.Info("Disk space check passed - {0} MB available", freeSpaceMB);
            }
            catch (IOException)
            {
                throw; // Re-throw IOException for disk space issues
            }
            catch (Exception ex)
            {
                // Any other failure, such as a root that DriveInfo cannot use, only logs a warning
                // and lets archival continue without a space check.
                Log.Warn("Could not check disk space: {0}. Proceeding with archival.", ex.Message);
            }
        }

        /// <summary>
        /// Escapes a value for CSV output by quoting if it contains special characters
        /// </summary>
        private string EscapeCsvField(string value)
        {
            // Null and empty both become an empty field, so the archive does not distinguish
            // between them.
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            // If contains comma, quote, or newline, wrap in quotes and escape internal quotes
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
            {
                // Example: a"b,c becomes "a""b,c", with the inner quote doubled and the whole
                // value wrapped in quotes.
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
        }

        /// <summary>
        /// Gets the count of history records that would be archived with the specified retention period
        /// </summary>
        /// <param name="retentionMonths">Number of months to retain history</param>
        /// <returns>Count of records that would be archived</returns>
        public int GetOldHistoryCount(int retentionMonths = DefaultRetentionMonths)
        {
            if (retentionMonths < 1)
            {
                throw new ArgumentException("Retention period must be at least 1 month", nameof(retentionMonths));
            }

            try
            {
                using (OleDbConnection connection = new OleDbConnection(_connectionString))
                {
                    connection.Open();

                    // The cutoff is taken at call time, so a later ArchiveOldHistory run may match
                    // more rows than this count.
                    DateTime cutoffDate = DateTime.Now.AddMonths(-retentionMonths);

                    using (OleDbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = @"SELECT COUNT(*) FROM [smtp_config_history] 
                                          WHERE [changed_date] < @cutoffDate";

                        command.Parameters.AddWithValue("@cutoffDate", cutoffDate);

                        // The unboxing cast requires the provider to return COUNT(*) as a boxed
                        // int.
                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error getting old history count: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error getting old history count: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets statistics about the history table
        /// </summary>
        /// <returns>Hashtable containing: TotalRecords, OldestRecord, NewestRecord, ChangeTypeCounts</returns>
        public Hashtable GetHistoryStatistics()
        {
            // Filled with TotalRecords as an int, OldestRecord and NewestRecord as nullable
            // DateTime values, and ChangeTypeCounts as a nested Hashtable from change type to
            // count.
            Hashtable stats = new Hashtable();

            try
            {
                using (OleDbConnection connection = new OleDbConnection(_connectionString))
                {
                    connection.Open();

                    // Total record count
                    using (OleDbCommand countCommand = connection.CreateCommand())
                    {
                        countCommand.CommandText = "SELECT COUNT(*) FROM [smtp_config_history]";
                        stats["TotalRecords"] = (int)countCommand.ExecuteScalar();
                    }

                    // Date range
                    using (OleDbCommand dateCommand = connection.CreateCommand())
                    {
                        dateCommand.CommandText = "SELECT MIN([changed_date]) FROM [smtp_config_history]";
                        object minDate = dateCommand.ExecuteScalar();
                        // MIN and MAX return NULL on an empty table, which is stored here as a
                        // null DateTime.
                        stats["OldestRecord"] = minDate == DBNull.Value ? (DateTime?)null : (DateTime)minDate;
                        
                        // The command is reused by swapping its text, which works because it has
                        // no parameters to clear.
                        dateCommand.CommandText = "SELECT MAX([changed_date]) FROM [smtp_config_history]";
                        object maxDate = dateCommand.ExecuteScalar();
                        stats["NewestRecord"] = maxDate == DBNull.Value ? (DateTime?)null : (DateTime)maxDate;
                    }

                    // Change type counts
                    using (OleDbCommand typeCommand = connection.CreateCommand())
                    {
                        typeCommand.CommandText = @"SELECT [change_type], COUNT(*) as cnt 
                                          FROM [smtp_config_history] 
                                          GROUP BY [change_type]";

                        using (OleDbDataReader reader = typeCommand.ExecuteReader())
                        {
                            Hashtable typeCounts = new Hashtable();
                            while (reader.Read())
                            {
                                // Each count is stored as the reader's raw object, without
                                // conversion.
                                typeCounts[reader["change_type"].ToString()] = reader["cnt"];
                            }
                            stats["ChangeTypeCounts"] = typeCounts;
                        }
                    }
                }

                return stats;
            }
            catch (Exception ex)
            {
                // A single catch covers every error in this method, logging it and rethrowing.
                Log.Error("Error getting history statistics: {0}", ex);
                throw;
            }
        }
    }
}
