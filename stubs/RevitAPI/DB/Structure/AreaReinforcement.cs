// Stand-in for the Revit API: an area reinforcement system in a host, with its major direction
// and its bar sets.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class AreaReinforcement : Element
    {
        internal ElementId m_hostId = ElementId.InvalidElementId;

        public XYZ Direction { get; internal set; } = XYZ.BasisX;

        public ElementId GetHostId() => m_hostId;

        public IList<ElementId> GetRebarInSystemIds() =>
            Document.elements.OfType<RebarInSystem>().Where(bar => bar.SystemId.Equals(Id)).Select(bar => bar.Id).ToList();

        /// <summary>Replaces the system by a rebar for each of its bar sets; the ids of the new rebars.</summary>
        public static IList<ElementId> RemoveAreaReinforcementSystem(Document doc, AreaReinforcement system)
        {
            var bars = doc.elements.OfType<RebarInSystem>().Where(bar => bar.SystemId.Equals(system.Id)).ToList();
            var ids = new List<ElementId>();
            foreach (var bar in bars)
            {
                var rebar = doc.add(new Rebar { m_hostId = bar.m_hostId });
                rebar.m_set.copy(bar.m_set);
                rebar.m_typeId = bar.m_set.m_typeId;
                rebar.m_constraints = new RebarConstraintsManager(new List<RebarConstrainedHandle>());
                ids.Add(rebar.Id);
                doc.Delete(bar.Id);
            }
            doc.Delete(system.Id);
            return ids;
        }
    }
}
