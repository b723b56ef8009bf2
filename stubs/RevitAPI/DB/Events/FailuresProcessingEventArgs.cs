// Stand-in for the Revit API: the arguments of the application's FailuresProcessing event.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class FailuresProcessingEventArgs : EventArgs
    {
        private readonly FailuresAccessor m_accessor;

        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { m_accessor = accessor; }

        public FailuresAccessor GetFailuresAccessor() => m_accessor;
    }
}
