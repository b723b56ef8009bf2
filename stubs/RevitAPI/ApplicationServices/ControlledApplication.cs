// Stand-in for the Revit API: the application handed to an add-in at start, raising the document
// events; the host's part (the host example or a test) tells it when a document is closed.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public string VersionNumber { get; set; } = "2020";

        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        /// <summary>Raised when a transaction that has posted failures commits.</summary>
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        internal void raiseFailuresProcessing(FailuresProcessingEventArgs args) => FailuresProcessing?.Invoke(this, args);

        /// <summary>The host's view activation, which the UI applications of this application pass on.</summary>
        internal event EventHandler<UI.Events.ViewActivatedEventArgs> m_viewActivated;

        /// <summary>Raised when another view becomes the active one.</summary>
        internal void activateView(View previous, View current)
        {
            if (current != null && current != previous)
                m_viewActivated?.Invoke(this, new UI.Events.ViewActivatedEventArgs(previous, current));
        }

        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;

        /// <summary>The host's part: the document is closing, then closed, or failed to close.</summary>
        public void closeDocument(Document document, RevitAPIEventStatus status)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document.id, status));
        }
    }
}
