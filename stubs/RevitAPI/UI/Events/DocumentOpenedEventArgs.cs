// Stand-in for the Revit API: the arguments of the event raised after a document is opened.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }
}
