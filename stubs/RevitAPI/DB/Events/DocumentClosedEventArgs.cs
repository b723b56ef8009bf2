// Stand-in for the Revit API: the arguments of the event raised after a document is closed.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(int documentId, RevitAPIEventStatus status)
        {
            DocumentId = documentId;
            Status = status;
        }

        public int DocumentId { get; }

        public RevitAPIEventStatus Status { get; }
    }
}
