// Stand-in for the Revit API: the planes that bound what a plan view shows: each at an offset
// from a level.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class PlanViewRange
    {
        private readonly Dictionary<PlanViewPlane, ElementId> m_levelIds = new Dictionary<PlanViewPlane, ElementId>();
        private readonly Dictionary<PlanViewPlane, double> m_offsets = new Dictionary<PlanViewPlane, double>();

        internal PlanViewRange copy()
        {
            var range = new PlanViewRange();
            foreach (var p in m_levelIds)
                range.m_levelIds[p.Key] = p.Value;
            foreach (var p in m_offsets)
                range.m_offsets[p.Key] = p.Value;
            return range;
        }

        public void SetLevelId(PlanViewPlane planViewPlane, ElementId levelId) => m_levelIds[planViewPlane] = levelId;

        public void SetOffset(PlanViewPlane planViewPlane, double offset) => m_offsets[planViewPlane] = offset;
    }
}
