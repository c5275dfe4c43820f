/*
 * Appends each log entry, framed by dashed lines, to a file named after the current local date
 * under ApplicationVariables.ApplicationPath. Error and Info differ only in the type letter they
 * pass to LogToFile. LogToFile writes under a shared lock, so entries from concurrent threads of
 * this process don't interleave.
 */
using System;
using System.Globalization;
using System.IO;

namespace TelreVo.Common
{
    /// <summary>
    /// Application Logger
    /// </summary>
    public static class AppLog
    {
        public static bool WriteLock = false;
        /// <summary>
        /// The lock object is public, so any lock taken on it elsewhere also holds off log writes.
        /// </summary>
        public static readonly object locker = new object();

        public static void Error(string section, string method, string message, string stacktrace = "")
        {
            LogToFile("E", section, method, message, stacktrace);
        }

        public static void Info(string message)
        {
            LogToFile("I", "", "", message);
        }

        /// <summary>
        /// Log a message to the day's file, AppLog\AppLog_yyyyMMdd.log under the application path
        /// </summary>
        private static void LogToFile(string messageType, string section, string method, string message, string stacktrace = "")
        {
            lock (locker)
            {
                // The invariant culture keeps the file name in Gregorian digits whatever the
                // thread culture is, and entries written after midnight go to the next day's file.
                string logFile = Path.Combine(ApplicationVariables.ApplicationPath, @"AppLog\", "AppLog_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
                // File.AppendText fails when the folder is missing, so the folder is created
                // first; this call does nothing if the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine(" -----------------------------------------------------------------");
                    sw.WriteLine(" :: {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t");
                    // When either label is non-empty, both are trimmed, so neither may be null in
                    // that case.
                    if (!String.IsNullOrEmpty(section) || !String.IsNullOrEmpty(method))
                        sw.WriteLine(" :: {0} -> {1}", section.Trim(), method.Trim());
                    // Only "E" gets the error label; any other type letter is logged as
                    // information.
                    if (messageType == "E")
                        sw.WriteLine(" :: Error Message : {0}", (message ?? "").Trim());
                    else
                        sw.WriteLine(" :: Information : {0}", (message ?? "").Trim());
                    if (!String.IsNullOrEmpty(stacktrace))
                        sw.WriteLine(" :: Stack Trace : {0}", stacktrace.Trim());
                    // The trailing line break plus WriteLine's own line break leave a blank line
                    // between entries.
                    sw.WriteLine(" -----------------------------------------------------------------\r\n");
                }
            }
        }
    }
}
