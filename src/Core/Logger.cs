/*
 * Appends timestamped single-line entries to a log file for each day under the local application
 * data folder, and deletes old files. Info, Warn and Error all pass through Write. Write
 * serializes file access with one lock and swallows any I/O failure, so logging never throws to
 * its caller.
 */
using System;
using System.IO;
using System.Text;

namespace mirazo.Core
{
    /// <summary>
    /// Günlük log dosyası: %LOCALAPPDATA%\Welronex\CallerID\Logs\callerid-yyyyMMdd.log.
    /// Her kayıt tek satır; birden fazla iş parçacığından güvenle yazılır,
    /// yazılamazsa çağıranı etkilemez.
    /// </summary>
    internal static class Logger
    {
        private const int KeepDays = 30;

        /// <summary>
        /// Every Write call shares this lock, so concurrent appends to the same file do not
        /// interleave.
        /// </summary>
        private static readonly object _sync = new object();

        private static string LogDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Welronex", "CallerID", "Logs");
            }
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message, Exception ex)
        {
            // Exception text is flattened by dropping carriage returns and turning newlines into "
            // | ". This keeps a multi-line stack trace on one log line.
            Write("ERROR", ex == null ? message : message + ": " + ex.ToString().Replace("\r", String.Empty).Replace("\n", " | "));
        }

        /// <summary>30 günden eski log dosyalarını siler.</summary>
        public static void CleanupOldLogs()
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(LogDirectory);
                if (!directory.Exists)
                {
                    return;
                }
                // Age is judged by last write time, not by the date in the file name. With
                // KeepDays at 30, a file last written 31 days ago is deleted.
                DateTime limit = DateTime.Now.AddDays(-KeepDays);
                foreach (FileInfo file in directory.GetFiles("*.log"))
                {
                    if (file.LastWriteTime < limit)
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a locked file, ends the loop and is logged as a warning.
                // The remaining files stay until a later call.
                Write("WARN", "Eski loglar silinemedi: " + ex.Message);
            }
        }

        private static void Write(string level, string message)
        {
            // One timestamp feeds both the line and the file name. An entry stamped 23:59:59.999
            // therefore lands in that day's file even if the lock is only acquired after midnight.
            DateTime now = DateTime.Now;
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine;
            lock (_sync)
            {
                try
                {
                    string directory = LogDirectory;
                    Directory.CreateDirectory(directory);
                    File.AppendAllText(Path.Combine(directory, "callerid-" + now.ToString("yyyyMMdd") + ".log"), line, Encoding.UTF8);
                }
                catch (Exception)
                {
                    // Log yazılamazsa uygulama çalışmaya devam eder.
                }
            }
        }
    }
}
