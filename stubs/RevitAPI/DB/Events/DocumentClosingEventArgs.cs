// Stand-in for the Revit API: the arguments of the event raised before a document is closed.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }
}
