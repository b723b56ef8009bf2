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

        public ElementId GetLevelId(PlanViewPlane planViewPlane) => m_levelIds.TryGetValue(planViewPlane, out var id) ? id : ElementId.InvalidElementId;

        public void SetLevelId(PlanViewPlane planViewPlane, ElementId levelId) => m_levelIds[planViewPlane] = levelId;

        public double GetOffset(PlanViewPlane planViewPlane) => m_offsets.TryGetValue(planViewPlane, out var offset) ? offset : 0;

        public void SetOffset(PlanViewPlane planViewPlane, double offset) => m_offsets[planViewPlane] = offset;
    }
}
