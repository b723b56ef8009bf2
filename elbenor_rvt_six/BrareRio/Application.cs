using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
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
        /// The document the add-in works on: the one of the host's active view (viewActivated). Handing
        /// it another document raises DocumentSwitched.
        /// </summary>
        public Document RevitDocument
        {
            get { return m_revitDocument; }
            set
            {
                var switched = value != null && value != m_revitDocument;
                m_revitDocument = value;
                if (switched)
                    DocumentSwitched?.Invoke(value);
            }
        }

        private Document m_revitDocument;

        /// <summary>
        /// Raised when the add-in is handed another document than the one it worked on.
        /// </summary>
        public event Action<Document> DocumentSwitched;

        /// <summary>
        /// Points closer than this are one point: Revit's shortest curve length.
        /// </summary>
        public static double FusionTolerance => BrareRio.Revit.Geometry.GeomFunc.ShortCurveTolerance;

        /// <summary>
        /// The host's UI application, as the running command got it.
        /// </summary>
        public Autodesk.Revit.UI.UIApplication RevitUIApplication { get; set; }

        /// <summary>
        /// The host's active UI document; null without a UI application.
        /// </summary>
        public Autodesk.Revit.UI.UIDocument RevitUIDocument => RevitUIApplication?.ActiveUIDocument;

        /// <summary>
        /// True once the host has shown the add-in the document it works on.
        /// </summary>
        public bool IsRevitContextSet => RevitDocument != null;

        /// <summary>
        /// True for an empty path or one with characters no path may hold.
        /// </summary>
        public static bool IsInvalidPathName(string path)
        {
            return string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        /// <summary>
        /// Passes Revit's document events on to this application's events; the add-in's start calls
        /// it with the application Revit hands over.
        /// </summary>
        public void attachDocumentEvents(ControlledApplication revitApplication)
        {
            revitApplication.DocumentSaving += (sender, e) => DocumentSaving?.Invoke(sender, e);
            revitApplication.DocumentSavedAs += (sender, e) => DocumentSavedAs?.Invoke(sender, e);
            revitApplication.DocumentClosing += (sender, e) => DocumentClosing?.Invoke(sender, e);
            revitApplication.DocumentClosed += (sender, e) => DocumentClosed?.Invoke(sender, e);
        }

        /// <summary>
        /// The main analysis database of the document's project: a file named after the document,
        /// in a folder of that name beside it. Empty while the document has no file.
        /// </summary>
        public string MainSystemPathName(Autodesk.Revit.DB.Document document)
        {
            if (string.IsNullOrEmpty(document.PathName))
                return string.Empty;
            var name = Path.GetFileNameWithoutExtension(document.PathName);
            return Path.Combine(Path.GetDirectoryName(document.PathName), name, name + ".cdb");
        }

        public void logMessage(string message) => log("Message", message);

        public void logWarning(string message) => log("Warning", message);

        public void logError(string message, Exception error = null)
            => log("Error", error == null ? message : message + " " + error);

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

        private View m_previousView;

        /// <summary>
        /// The view that was active before the current one; null before the host activated a second view.
        /// </summary>
        public View getPreviousView()
        {
            return m_previousView;
        }

        /// <summary>
        /// The host activated another view (the add-in's start subscribes this): the add-in keeps the
        /// view left and works on the document of the active one.
        /// </summary>
        public void viewActivated(View previous, View current)
        {
            m_previousView = previous;
            RevitDocument = current.Document;
        }

        /// <summary>
        /// Runs the action with the host's UI application and the data, where the host allows API
        /// calls; without a UI application it is not run and the log says so.
        /// </summary>
        public void executeInRevitContext(Action<Autodesk.Revit.UI.UIApplication, object> action, object data)
        {
            if (RevitUIApplication == null)
            {
                logCritical("Revit Context is not set. Cannot execute the action.");
                return;
            }
            action(RevitUIApplication, data);
        }
    }
}
