// Stand-in for the Revit API: the shape-driven part of a rebar: its normal, layout and bar positions.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarShapeDrivenAccessor
    {
        private readonly Rebar m_rebar;

        internal RebarShapeDrivenAccessor(Rebar rebar) { m_rebar = rebar; }

        private BarSet Set => m_rebar.m_set;

        public XYZ Normal => Set.m_normal;

        public bool BarsOnNormalSide => Set.m_barsOnNormalSide;

        public double ArrayLength => Set.m_arrayLength;

        /// <summary>The stand-in's shapes are planar.</summary>
        public double MultiplanarDepth => 0;

        public Line GetDistributionPath() => Set.GetDistributionPath();

        public Transform GetBarPositionTransform(int barPositionIndex) => Set.GetBarPositionTransform(barPositionIndex);

        public void SetLayoutAsSingle() => Set.setLayout(RebarLayoutRule.Single, 1, 0, 0, true, true, true);

        public void SetLayoutAsFixedNumber(int numberOfBarPositions, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            Set.setLayout(RebarLayoutRule.FixedNumber, numberOfBarPositions, 0, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsMaximumSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            Set.setLayout(RebarLayoutRule.MaximumSpacing, 0, spacing, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsMinimumClearSpacing(double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            Set.setLayout(RebarLayoutRule.MinimumClearSpacing, 0, spacing, arrayLength, barsOnNormalSide, includeFirstBar, includeLastBar);

        public void SetLayoutAsNumberWithSpacing(int numberOfBarPositions, double spacing, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
            Set.setLayout(RebarLayoutRule.NumberWithSpacing, numberOfBarPositions, spacing, 0, barsOnNormalSide, includeFirstBar, includeLastBar);

        /// <summary>Stretches a straight bar over the box's length: it then runs from origin along
        /// vecX (the width direction only places the box).</summary>
        public void ScaleToBox(XYZ origin, XYZ vecX, XYZ vecY)
        {
            // Revit fits the rebar's own shape into the box, but this stub replaces the set's
            // curves with one straight line, set in from origin by half a bar diameter along vecY.
            var start = origin + vecY.Normalize() * (Set.BarDiameter / 2);
            Set.m_curves = new System.Collections.Generic.List<Curve> { Line.CreateBound(start, start + vecX) };
        }
    }
}
