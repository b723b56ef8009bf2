// Stand-in for the Revit API: the application handed to an add-in at start, raising the document
// events; the host's part (the host example or a test) tells it when a document is saved or closed.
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

        /// <summary>Never raised: a stand-in document posts no failures.</summary>
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        /// <summary>The host's part: the document is being saved.</summary>
        public void saveDocument(Document document)
        {
            DocumentSaving?.Invoke(this, new DocumentSavingEventArgs(document));
        }

        /// <summary>The host's part: the document was saved under a new name, or failed to be.</summary>
        public void saveDocumentAs(Document document, RevitAPIEventStatus status)
        {
            DocumentSavedAs?.Invoke(this, new DocumentSavedAsEventArgs(document, status));
        }

        /// <summary>The host's part: the document is closing, then closed, or failed to close.</summary>
        public void closeDocument(Document document, RevitAPIEventStatus status)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(status));
        }
    }
}
