// Stand-in for the Revit API: one set of bars in a rebar container.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainerItem
    {
        internal readonly BarSet m_set = new BarSet();

        public XYZ Normal => m_set.m_normal;

        public ElementId BarTypeId => m_set.m_typeId;

        public ElementId RebarShapeId => m_set.m_shapeId;

        public ElementId GetHookTypeId(int end) => m_set.m_hookTypeIds[end];

        public void SetHookTypeId(int end, ElementId hookTypeId) => m_set.m_hookTypeIds[end] = hookTypeId;

        public RebarHookOrientation GetHookOrientation(int end) => m_set.m_hookOrientations[end];

        public void SetHookOrientation(int end, RebarHookOrientation orientation) => m_set.m_hookOrientations[end] = orientation;

        public RebarLayoutRule LayoutRule => m_set.m_rule;

        public double MaxSpacing => m_set.m_spacing;

        public double ArrayLength => m_set.m_arrayLength;

        public bool IncludeFirstBar => m_set.m_includeFirst;

        public bool IncludeLastBar => m_set.m_includeLast;

        public bool BarsOnNormalSide => m_set.m_barsOnNormalSide;

        public int NumberOfBarPositions => m_set.NumberOfBarPositions;

        public int Quantity => m_set.Quantity;

        public double TotalLength => m_set.TotalLength;

        public double Volume => m_set.Volume;

        /// <summary>
        /// All three flags are ignored in this stub, so hooks and bend radii are never suppressed,
        /// unlike Revit, which honors them.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) => m_set.GetCenterlineCurves(0);

        /// <summary>The stand-in's shapes are planar: every option gives the same curves.</summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, MultiplanarOption multiplanarOption) =>
            m_set.GetCenterlineCurves(0);

        public Transform GetBarPositionTransform(int barPositionIndex) => m_set.GetBarPositionTransform(barPositionIndex);

        public Line GetDistributionPath() => m_set.GetDistributionPath();

        public RebarBendData GetBendData() => m_set.GetBendData();

        /// <summary>
        /// Always false in this stub, unlike Revit, which checks whether the bars are cut by the
        /// view.
        /// </summary>
        public bool IsRebarInSection(View dBView) => false;

        /// <summary>
        /// Always true in this stub, unlike Revit, which checks the view.
        /// </summary>
        public bool CanApplyPresentationMode(View dBView) => true;

        public bool IsBarHidden(View view, int barIndex) => m_set.IsBarHidden(view, barIndex);

        public void SetBarHiddenStatus(View view, int barIndex, bool hide) => m_set.SetBarHiddenStatus(view, barIndex, hide);

        public void SetLayoutAsSingle() => m_set.setLayout(RebarLayoutRule.Single, 1, 0, 0, true, true, true);

        public void SetLayoutAsFixedNumber(int numberOfBarPositions, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            m_set.setLayout(RebarLayoutRule.FixedNumber, numberOfBarPositions, 0, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsMaximumSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            m_set.setLayout(RebarLayoutRule.MaximumSpacing, 0, spacing, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsMinimumClearSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            m_set.setLayout(RebarLayoutRule.MinimumClearSpacing, 0, spacing, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsNumberWithSpacing(int numberOfBarPositions, double spacing, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            m_set.setLayout(RebarLayoutRule.NumberWithSpacing, numberOfBarPositions, spacing, 0, barsOnNormalSide, includeFirstBar, includeLastBar);
    }
}
