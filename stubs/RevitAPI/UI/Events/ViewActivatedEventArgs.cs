// Stand-in for the Revit API: the arguments of the event raised when the host's active view changes.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(View previousActiveView, View currentActiveView)
        {
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        /// <summary>The document of the view now active.</summary>
        public Document Document => CurrentActiveView.Document;

        public View CurrentActiveView { get; }

        /// <summary>Null when no view was active before.</summary>
        public View PreviousActiveView { get; }
    }
}
