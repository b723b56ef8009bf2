// Stand-in for the Revit API: the arguments of the event raised before a document is saved.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentSavingEventArgs : EventArgs
    {
        public DocumentSavingEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }
}
