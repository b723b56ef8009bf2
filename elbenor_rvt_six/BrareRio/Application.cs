using System;
using System.IO;
using Autodesk.Revit.DB;

namespace BrareRio
{
    /// <summary>
    /// The add-in's application object: one instance, holding the log file that every part writes
    /// its messages to.
    /// </summary>
    public class Application
    {
        private static Application s_instance;

        private readonly object m_logLock = new object();

        public static Application Instance => s_instance ?? (s_instance = new Application());

        private Application()
        {
            LogFilePath = Path.Combine(Path.GetTempPath(), "BrareRio", "elbenor_rvt_six.log");
        }

        public string LogFilePath { get; }

        /// <summary>
        /// The document the add-in works on.
        /// </summary>
        public Document RevitDocument { get; set; }

        public void logMessage(string message) => log("Message", message);

        public void logWarning(string message) => log("Warning", message);

        public void logError(string message) => log("Error", message);

        public void logError(string message, Exception error) => log("Error", message + " " + error);

        public void logCritical(string message, Exception error = null)
            => log("Critical", error == null ? message : message + " " + error);

        private void log(string level, string message)
        {
            lock (m_logLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level}: {message}{Environment.NewLine}");
            }
        }
    }
}
