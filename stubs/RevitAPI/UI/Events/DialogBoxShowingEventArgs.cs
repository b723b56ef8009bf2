// Stand-in for the Revit API: the arguments of the event raised before the host shows a dialog box.
using System;

namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : EventArgs
    {
        public DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }

        public string DialogId { get; }

        internal int? m_overriddenResult;

        public bool OverrideResult(int resultCode)
        {
            m_overriddenResult = resultCode;
            return true;
        }
    }
}
