// Stand-in for the Revit API: the arguments of an event raised before an action on a document,
// which a handler may cancel.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIPreDocEventArgs : EventArgs
    {
        public RevitAPIPreDocEventArgs(Document document) { Document = document; }

        public Document Document { get; }

        public bool Cancellable => true;

        internal bool isCancelled { get; private set; }

        public void Cancel() => isCancelled = true;
    }
}
