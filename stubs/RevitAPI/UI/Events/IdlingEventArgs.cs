// Stand-in for the Revit API: the arguments of the host's Idling event.
using System;

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}
