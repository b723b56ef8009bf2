// Stand-in for the Revit API: the arguments of the event raised before the host shows a dialog box.
using System;

namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : EventArgs
    {
        public DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }

        public string DialogId { get; }

        /// <summary>The result is not kept here (nothing reads it): it can always be overridden.</summary>
        public bool OverrideResult(int resultCode) => true;
    }
}
