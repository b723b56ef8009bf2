// Stand-in for the Revit API: a path reinforcement system in a host, with its bar sets.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class PathReinforcement : Element
    {
        internal ElementId m_hostId = ElementId.InvalidElementId;

        public ElementId GetHostId() => m_hostId;

        public IList<ElementId> GetRebarInSystemIds() =>
            Document.elements.OfType<RebarInSystem>().Where(bar => bar.SystemId.Equals(Id)).Select(bar => bar.Id).ToList();
    }
}
