/*
 * Appends formatted entries to a per-day text log under the application's base directory. Error,
 * Info and Fatal only choose a one-letter type code and forward to one of two private LogToFile
 * overloads; the longer one also writes a section -> method line. Each call opens the day's file,
 * appends a dashed block with a timestamp and the message, and closes it again, so no writer is
 * held between calls.
 */
using System;
using System.Globalization;
using System.IO;

namespace GarveRex
{
    /// <summary>
    /// Application Logger
    /// </summary>
    public static class AppLog
    {
        /// <summary>
        /// Both branches reach the five-argument LogToFile, since a four-string call binds to it
        /// with an empty stack trace; the stack trace line appears only when stacktrace is
        /// non-empty.
        /// </summary>
        public static void Error(string section, string method, string message, string stacktrace = "")
        {
            if (!String.IsNullOrEmpty(stacktrace))
                LogToFile("E", section, method, message, stacktrace);
            else
                LogToFile("E", section, method, message);
        }

        public static void Info(string section, string method, string message)
        {
            LogToFile("I", section, method, message);
        }

        /// <summary>
        /// Goes to the short overload, so the entry has no section -&gt; method line.
        /// </summary>
        public static void Info(string message)
        {
            LogToFile("I", message);
        }

        /// <summary>
        /// Empty section and method still produce a header line holding only the arrow.
        /// </summary>
        public static void Fatal(string message)
        {
            LogToFile("F", "", "", message);
        }

        /// <summary>
        /// Log a message to a file
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="section"></param>
        /// <param name="method"></param>
        /// <param name="message"></param>
        /// <param name="stacktrace"></param>
        private static void LogToFile(string messageType, string section, string method, string message, string stacktrace = "")
        {
            // The AppLog folder must already exist under the base directory, because
            // File.AppendText creates the file but not folders; the invariant yyyyMMdd stamp gives
            // one file per day.
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppLog\\AppLog_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            StreamWriter sw = File.AppendText(logFile);
            try
            {
                sw.WriteLine(" -----------------------------------------------------------------");
                sw.WriteLine(" :: {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t");
                // section and method are trimmed, so neither may be null.
                sw.WriteLine(" :: {0} -> {1}", section.Trim(), method.Trim());
                // The code is trimmed and lower-cased first, so "E" and " e" take the same branch;
                // an unknown code writes no message line.
                if (messageType.Trim().ToLower() == "e")
                    sw.WriteLine(" :: Error Message : {0}", message.Trim());
                else if (messageType.Trim().ToLower() == "i")
                    sw.WriteLine(" :: Information : {0}", message.Trim());
                else if (messageType.Trim().ToLower() == "f")
                    sw.WriteLine(" :: Fatal Error : {0}", message.Trim());
                if (!String.IsNullOrEmpty(stacktrace))
                    sw.WriteLine(" :: Stack Trace : {0}", stacktrace.Trim());
                // The embedded line break plus WriteLine's own leaves a blank line between
                // entries.
                sw.WriteLine(" -----------------------------------------------------------------\r\n");
            }
            finally
            {
                // Disposing flushes the text and releases the file even when a write throws, so
                // the next call can open it again.
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// Log a message to a file
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="message"></param>
        /// <param name="stacktrace"></param>
        private static void LogToFile(string messageType, string message, string stacktrace = "")
        {
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppLog\\AppLog_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
            StreamWriter sw = File.AppendText(logFile);
            try
            {
                sw.WriteLine(" -----------------------------------------------------------------");
                sw.WriteLine(" :: {0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\t");
                if (messageType.Trim().ToLower() == "e")
                    sw.WriteLine(" :: Error Message : {0}", message.Trim());
                else if (messageType.Trim().ToLower() == "i")
                    sw.WriteLine(" :: Information : {0}", message.Trim());
                if (!String.IsNullOrEmpty(stacktrace))
                    sw.WriteLine(" :: Stack Trace : {0}", stacktrace.Trim());
                sw.WriteLine(" -----------------------------------------------------------------\r\n");
            }
            finally
            {
                if (sw != null)
                {
                    sw.Dispose();
                }
            }
        }
    }
}
