/*
 * Appends timestamped entries to one log file in a folder and rotates it by day. Before each
 * write, a file last written on an earlier day is zipped under that day's name, old logs and
 * archives in the folder are deleted, and a fresh empty file is created. The last write time is
 * read from disk once and then tracked in memory, and that value decides rotation. Errors inside
 * Log are reported on the console error stream rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Shared.Debug.Interfaces;

namespace Shared.Debug
{
    public class FileLog : ILogTarget, IDisposable
    {
        private const int RetentionDays = 30;

        private readonly string _logFolder;
        private readonly string _logFilePath;
        private readonly string _basename;
        private StreamWriter _stream;
        /// <summary>
        /// Null until first read from disk, then set to DateTime.Now after each write, so rotation
        /// checks normally do not touch the file system.
        /// </summary>
        private DateTime? _lastEditTime;

        /// <summary>
        /// True when the last write is on or after midnight today, local time; a file last written
        /// at 23:59 yesterday makes this false at the next write.
        /// </summary>
        private bool IsEditedToday => LastEditTime >= DateTime.Today;
        private bool LogFileExists => _stream != null || File.Exists(_logFilePath);

        private DateTime LastEditTime
        {
            get
            {
                if (!_lastEditTime.HasValue)
                {
                    _lastEditTime = File.GetLastWriteTime(_logFilePath);
                }

                return _lastEditTime.Value;
            }
        }

        public FileLog(string logFolder, string basename = "log")
        {
            _logFolder = logFolder;
            _basename = basename;
            _logFilePath = Path.Combine(_logFolder, basename + ".log");
        }

        public void Dispose()
        {
            CloseLogFile();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(DateTime time, LogLevel level, string output)
        {
            // Rotation runs before the write so that the entry which triggers it goes into the new
            // file, not into the archive.
            CleanUpOldLogFiles();
            WriteLogEntry(time, output);
            UpdateLastWriteTime();
        }

        private void CleanUpOldLogFiles()
        {
            // An IOException stops the remaining steps; because the write time is then set to now
            // anyway, rotation is not tried again until a later day.
            if (LogFileExists && !IsEditedToday)
            {
                try
                {
                    CloseLogFile();
                    RenameAndCompressLogFile();
                    RemoveOldLogFiles(RetentionDays);
                    File.Create(_logFilePath).Close();
                    // Creation time is stamped explicitly because RemoveOldLogFiles ages files by
                    // creation time, not by last write.
                    File.SetCreationTime(_logFilePath, DateTime.Now);
                }
                catch (IOException ex)
                {
                    Console.Error.WriteLine($"Error during cleanup of old files " + ex.Message);
                }
            }
        }

        private void RenameAndCompressLogFile()
        {
            // The archive is named after the day of the last write, not today; basename "log"
            // gives log-yyyy-MM-dd.zip for the day being closed.
            string timestamp = LastEditTime.ToString("yyyy-MM-dd");
            string compressedLogPath = Path.Combine(_logFolder, $"{_basename}-{timestamp}.zip");

            try
            {
                if (File.Exists(compressedLogPath))
                {
                    // An existing archive for that day is moved aside to .bak; if a .bak already
                    // exists the move throws and the rethrown IOException ends the rotation.
                    File.Move(compressedLogPath, compressedLogPath + ".bak");
                }

                using (var zipFile = new FileStream(compressedLogPath, FileMode.Create))
                {
                    using (var archive = new ZipArchive(zipFile, ZipArchiveMode.Create))
                    {
                        archive.CreateEntryFromFile(_logFilePath, $"{_basename}-{timestamp}.log");
                    }
                }

                File.Delete(_logFilePath);
            }
            catch (IOException ex)
            {
                Console.WriteLine($"Error during compressing log files. " + ex.Message);
                throw;
            }
        }

        private void OpenLogFile()
        {
            if (_stream == null)
            {
                // Recheck folder in case manually cleared.
                if (!Directory.Exists(_logFolder))
                {
                    Directory.CreateDirectory(_logFolder);
                }

                // Append mode creates the file when missing; FileShare.Read lets other processes
                // read the log while it is open for writing.
                var fileStream = File.Open(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                _stream = new StreamWriter(fileStream);
            }
        }

        private void CloseLogFile()
        {
            _stream?.Close();
            _stream = null;
        }

        private void WriteLogEntry(DateTime time, string output)
        {
            try
            {
                // A failure to open is only reported; AppendLog then finds no stream and skips the
                // entry.
                OpenLogFile();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error! Unable to write log files in {_logFolder}. {ex.Message}");
            }

            try
            {
                AppendLog(time, output);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error! Unable to write to {_logFilePath}. {ex.Message}");
            }
        }

        private void AppendLog(DateTime time, string output)
        {
            if (_stream != null)
            {
                _stream.WriteLine($"[{time.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'")}] {output}");
                _stream.Flush();
            }
        }

        private void UpdateLastWriteTime()
        {
            _lastEditTime = DateTime.Now;
        }

        private void RemoveOldLogFiles(int days)
        {
            var filesToRemove = new List<string>();

            // Files are picked by extension alone, so logs and archives with other basenames in
            // the same folder are aged and removed too.
            foreach (var filePath in Directory.EnumerateFiles(_logFolder))
            {
                var file = filePath;
                var isLogFile = file.EndsWith(".log", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".log.bak", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".zip.bak", StringComparison.OrdinalIgnoreCase);
                var fileInfo = new FileInfo(file);
                fileInfo.Refresh(); // Must refresh since the files might have been modified

                if (isLogFile)
                {
                    // Age is today's midnight minus creation time; with RetentionDays at 30, a
                    // file created 31 days before today's midnight is removed.
                    if ((DateTime.Today - fileInfo.CreationTime).TotalDays > days)
                    {
                        filesToRemove.Add(file);
                    }
                }
            }

            foreach (var file in filesToRemove)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        public static void ExportLog(string logFolder, string outputFilePath)
        {
            try
            {
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }

                // Zips the folder's contents without the folder itself as a root entry, replacing
                // any earlier output file; an IOException is logged through Log and rethrown.
                ZipFile.CreateFromDirectory(logFolder, outputFilePath, CompressionLevel.Optimal, false);
            }
            catch (IOException ex)
            {
                Shared.Debug.Log.Error($"Error during compressing log files. " + ex.Message);
                throw;
            }
        }
    }
}
