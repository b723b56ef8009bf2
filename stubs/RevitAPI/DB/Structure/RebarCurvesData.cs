// Stand-in for the Revit API: what a rebar update server gets to generate a bar's curves, and the
// bar geometry it adds, one list of curves a bar.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarCurvesData
    {
        private readonly RebarUpdateCurvesData m_update;
        internal readonly List<IList<Curve>> m_added = new List<IList<Curve>>();

        internal RebarCurvesData(RebarUpdateCurvesData update) { m_update = update; }

        public RebarUpdateCurvesData GetRebarUpdateCurvesData() => m_update;

        /// <summary>Adds the curves of a bar when they join end to end.</summary>
        public RebarFreeFormValidationResult AddBarGeometry(IList<Curve> curves)
        {
            if (!Rebar.isChain(curves))
            {
                return RebarFreeFormValidationResult.CurvesNotContinuous;
            }
            m_added.Add(curves.ToList());
            return RebarFreeFormValidationResult.Success;
        }

        public void ClearAllAddedBarGeometry() => m_added.Clear();
    }
}
