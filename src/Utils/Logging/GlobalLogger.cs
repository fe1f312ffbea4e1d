using System;
using System.IO;

namespace Lantedor.UnitCertificationTool.Utils.Logging
{
    /// <summary>
    /// The application's own log file.
    /// </summary>
    public static class GlobalLogger
    {
        private static readonly object s_lock = new object();

        /// <summary>
        /// Path of the application's log file.
        /// </summary>
        public static string LogFilePath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lantedor_inc", "GUCT.log");

        /// <summary>
        /// True when the dates of the logs are given in UTC.
        /// </summary>
        public static bool UseLogFormatDateTimeUTC { get; set; }

        /// <summary>
        /// Gets the date and time of the logs.
        /// </summary>
        public static DateTime GetDateTime()
        {
            return UseLogFormatDateTimeUTC ? DateTime.UtcNow : DateTime.Now;
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        public static void LogToFile(string message)
        {
            lock (s_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, GetDateTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }

        /// <summary>
        /// Writes an exception to the log file.
        /// </summary>
        public static void LogToFile(Exception e)
        {
            LogToFile(Helpers.GetPrettyPrintedException(e));
        }

        /// <summary>
        /// Reports a message: writes it to the log file and, when asked, to the standard error.
        /// </summary>
        public static void Log(string message, string caption, bool writeToConsole = true, int indentLevel = 0)
        {
            string text = new string(' ', indentLevel * 4) + caption + ": " + message;
            LogToFile(text);
            if (writeToConsole)
            {
                Console.Error.WriteLine(text);
            }
        }

        /// <summary>
        /// Reports an exception with a message.
        /// </summary>
        public static void Log(Exception e, string message, string caption = "Lantedor Unit Certification Tool - Error")
        {
            Log((message == null ? "" : message + Environment.NewLine) + Helpers.GetPrettyPrintedException(e), caption);
        }

        /// <summary>
        /// Reports an exception.
        /// </summary>
        public static void Log(Exception e)
        {
            Log(e, null);
        }
    }
}
