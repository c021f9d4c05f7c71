using System;
using System.IO;
using MobileApp.Utils;

namespace MobileApp.Logging
{
    /// <summary>
    /// The app log. Every line goes to the debug output with a timestamp and level, and, while
    /// AppSettings.LoggingEnabled is set, is appended to the log file in the app folder.
    /// </summary>
    public class CrossLoggingService
    {
        private static readonly Lazy<CrossLoggingService> Instance = new Lazy<CrossLoggingService>(() => new CrossLoggingService(), true);

        public static CrossLoggingService Current => Instance.Value;

        /// <summary>
        /// Taken for every access to the log file, also by LogfileAccess.
        /// </summary>
        internal static readonly object LogfileLock = new object();

        internal static string LogfilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MobileApp.log");

        private CrossLoggingService()
        {
        }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(Exception exception, string message) => Write("ERROR", message + Environment.NewLine + exception);

        public void Fatal(string message) => Write("FATAL", message);

        public void Fatal(Exception exception, string message) => Write("FATAL", message + Environment.NewLine + exception);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            System.Diagnostics.Debug.WriteLine(line);

            if (!AppSettings.LoggingEnabled)
                return;

            lock (LogfileLock)
            {
                File.AppendAllText(LogfilePath, line + Environment.NewLine);
            }
        }
    }
}
