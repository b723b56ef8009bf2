// Stand-in for the Revit API: a bar set of an area or path reinforcement system.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarInSystem : Element
    {
        internal readonly BarSet m_set = new BarSet();
        internal ElementId m_hostId = ElementId.InvalidElementId;
        private readonly HashSet<int> m_solidInViews = new HashSet<int>();
        private readonly HashSet<int> m_unobscuredInViews = new HashSet<int>();

        public ElementId SystemId { get; internal set; } = ElementId.InvalidElementId;

        public ElementId GetHostId() => m_hostId;

        public ElementId RebarShapeId => m_set.m_shapeId;

        public XYZ Normal => m_set.m_normal;

        public RebarLayoutRule LayoutRule => m_set.m_rule;

        public double ArrayLength => m_set.m_arrayLength;

        public double MaxSpacing => m_set.m_spacing;

        public bool BarsOnNormalSide => m_set.m_barsOnNormalSide;

        public int NumberOfBarPositions => m_set.NumberOfBarPositions;

        public int Quantity => m_set.Quantity;

        public double TotalLength => m_set.TotalLength;

        public double Volume => m_set.Volume;

        public ElementId GetHookTypeId(int end) => m_set.m_hookTypeIds[end];

        /// <summary>
        /// All three arguments are ignored in this stub, which always returns bar position 0's
        /// stored curves; in Revit the flags change the curves returned.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) => m_set.GetCenterlineCurves(0);

        public Line GetDistributionPath() => m_set.GetDistributionPath();

        public Transform GetBarPositionTransform(int barPositionIndex) => m_set.GetBarPositionTransform(barPositionIndex);

        public RebarBendData GetBendData() => m_set.GetBendData();

        public ReinforcementRoundingManager GetReinforcementRoundingManager() => new RebarRoundingManager();

        /// <summary>
        /// Always false in this stub for any view, unlike Revit, which checks the given view.
        /// </summary>
        public bool IsRebarInSection(View dBView) => false;

        public bool CanApplyPresentationMode(View dBView) => true;

        public bool IsBarHidden(View view, int barIndex) => m_set.IsBarHidden(view, barIndex);

        public void SetBarHiddenStatus(View view, int barIndex, bool hide) => m_set.SetBarHiddenStatus(view, barIndex, hide);

        public bool IsSolidInView(View3D view) => m_solidInViews.Contains(view.GetHashCode());

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid) m_solidInViews.Add(view.GetHashCode()); else m_solidInViews.Remove(view.GetHashCode());
        }

        public bool IsUnobscuredInView(View view) => m_unobscuredInViews.Contains(view.GetHashCode());

        public void SetUnobscuredInView(View view, bool unobscured)
        {
            if (unobscured) m_unobscuredInViews.Add(view.GetHashCode()); else m_unobscuredInViews.Remove(view.GetHashCode());
        }
    }
}
