// Stand-in for the Revit API: the arguments of the event raised after a document is saved under a new name.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavedAsEventArgs : EventArgs
    {
        public DocumentSavedAsEventArgs(Document document, RevitAPIEventStatus status) { Document = document; Status = status; }

        public Document Document { get; }
        public RevitAPIEventStatus Status { get; }
    }
}
