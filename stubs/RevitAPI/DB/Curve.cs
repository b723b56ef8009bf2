// Stand-in for the Revit API: a curve, evaluated at raw parameters; a bound curve runs between its two
// end parameters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Curve : GeometryObject
    {
        internal const double c_hitTol = 1e-6;

        protected double m_p0;
        protected double m_p1;

        protected bool m_bound = true;

        protected Curve(double p0, double p1) { m_p0 = p0; m_p1 = p1; }

        public bool IsBound => m_bound;

        /// <summary>
        /// Only the flag changes here: the end parameters stay, so evaluation, sampling and Project
        /// still run between them, while Revit's unbound curve loses its ends (a line becomes
        /// infinite).
        /// </summary>
        public virtual void MakeUnbound() => m_bound = false;

        /// <summary>The reference to the curve in its element; null for a curve of no element.</summary>
        public Reference Reference { get; internal set; }

        /// <summary>Null for a curve of no element.</summary>
        public Reference GetEndPointReference(int index) => Reference?.endPoint(index);

        /// <summary>
        /// Revit gives a quick estimate here that need not equal Length; this stub returns Length
        /// itself.
        /// </summary>
        public double ApproximateLength => Length;

        /// <summary>The curve moved at each point by offsetDist along referenceVector x tangent.</summary>
        public virtual Curve CreateOffset(double offsetDist, XYZ referenceVector) =>
            HermiteSpline.Create(Enumerable.Range(0, 65).Select(i => offsetPoint(m_p0 + (m_p1 - m_p0) * i / 64, offsetDist, referenceVector)).ToList(), false);

        internal XYZ offsetPoint(double t, double offsetDist, XYZ referenceVector) =>
            evaluate(t) + referenceVector.CrossProduct(derivatives(t)[0]).Normalize() * offsetDist;

        /// <summary>The point at raw parameter t.</summary>
        internal abstract XYZ evaluate(double t);

        /// <summary>The first and second derivatives at raw parameter t.</summary>
        internal abstract XYZ[] derivatives(double t);

        public abstract IList<XYZ> Tessellate();

        public abstract Curve CreateReversed();

        public abstract Curve CreateTransformed(Transform transform);

        /// <summary>
        /// Any index other than 0 gives the end parameter here; Revit throws
        /// ArgumentOutOfRangeException for an index that is not 0 or 1.
        /// </summary>
        public double GetEndParameter(int index) => index == 0 ? m_p0 : m_p1;

        public XYZ GetEndPoint(int index) => evaluate(GetEndParameter(index));

        public double ComputeNormalizedParameter(double rawParameter) => (rawParameter - m_p0) / (m_p1 - m_p0);

        public double ComputeRawParameter(double normalizedParameter) => m_p0 + normalizedParameter * (m_p1 - m_p0);

        public XYZ Evaluate(double parameter, bool normalized) => evaluate(normalized ? ComputeRawParameter(parameter) : parameter);

        /// <summary>Origin: the point; BasisX: first derivative; BasisY: second derivative;
        /// BasisZ: their cross product (zero on a straight curve).</summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var t = normalized ? ComputeRawParameter(parameter) : parameter;
            var d = derivatives(t);
            var xf = Transform.Identity;
            xf.Origin = evaluate(t);
            xf.BasisX = d[0];
            xf.BasisY = d[1];
            xf.BasisZ = d[0].CrossProduct(d[1]);
            return xf;
        }

        /// <summary>Chord length of a fine polyline; lines and arcs give their exact length.</summary>
        public virtual double Length
        {
            get
            {
                var pts = sample(512);
                return pts.Zip(pts.Skip(1), (a, b) => a.DistanceTo(b)).Sum();
            }
        }

        internal List<XYZ> sample(int segments) =>
            Enumerable.Range(0, segments + 1).Select(i => evaluate(m_p0 + (m_p1 - m_p0) * i / segments)).ToList();

        /// <summary>The nearest point of the bounded curve.</summary>
        public virtual IntersectionResult Project(XYZ point)
        {
            const int n = 128;
            var best = 0;
            var bestDistance = evaluate(m_p0 + (m_p1 - m_p0) * best / n).DistanceTo(point);
            for (var i = 1; i <= n; ++i)
            {
                var distance = evaluate(m_p0 + (m_p1 - m_p0) * i / n).DistanceTo(point);
                if (distance < bestDistance)
                {
                    best = i;
                    bestDistance = distance;
                }
            }
            // Golden-section search in the intervals beside the nearest sample.
            double a = m_p0 + (m_p1 - m_p0) * Math.Max(0, best - 1) / n, b = m_p0 + (m_p1 - m_p0) * Math.Min(n, best + 1) / n;
            var g = (Math.Sqrt(5) - 1) / 2;
            for (var k = 0; k < 80; ++k)
            {
                double c = b - g * (b - a), d = a + g * (b - a);
                if (evaluate(c).DistanceTo(point) < evaluate(d).DistanceTo(point)) b = d; else a = c;
            }
            var t = (a + b) / 2;
            return new IntersectionResult(evaluate(t), t, evaluate(t).DistanceTo(point));
        }

        public double Distance(XYZ point) => Project(point).Distance;

        public Curve Clone() => (Curve)MemberwiseClone();

        public void MakeBound(double startParameter, double endParameter)
        {
            m_p0 = startParameter;
            m_p1 = endParameter;
            m_bound = true;
        }

        public SetComparisonResult Intersect(Curve other) => Intersect(other, out _);

        /// <summary>Overlap with the points where the curves cross; two straight curves on one line
        /// give Equal, Subset or Superset; else Disjoint. UVPoint holds the parameters on this and
        /// on the other curve.</summary>
        public SetComparisonResult Intersect(Curve other, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            var results = new IntersectionResultArray();
            if (this is Line && other is Line && ((Line)this).Direction.CrossProduct(((Line)other).Direction).IsZeroLength()
                && ((Line)this).distanceToLine(other.GetEndPoint(0)) <= c_hitTol)
            {
                var dir = ((Line)this).Direction;
                var start = GetEndPoint(0);
                double s0 = (other.GetEndPoint(0) - start).DotProduct(dir), s1 = (other.GetEndPoint(1) - start).DotProduct(dir);
                double lo = Math.Max(0, Math.Min(s0, s1)), hi = Math.Min(Length, Math.Max(s0, s1));
                if (hi < lo - c_hitTol)
                    return SetComparisonResult.Disjoint;
                if (hi - lo > c_hitTol)
                {
                    bool thisIn = lo <= c_hitTol && hi >= Length - c_hitTol, otherIn = Math.Abs(s1 - s0) <= hi - lo + c_hitTol;
                    return thisIn && otherIn ? SetComparisonResult.Equal : thisIn ? SetComparisonResult.Subset : SetComparisonResult.Superset;
                }
                results.add(hit(other, start + dir * lo));
                resultArray = results;
                return SetComparisonResult.Overlap;
            }
            var pa = Tessellate();
            var pb = other.Tessellate();
            for (var i = 0; i + 1 < pa.Count; ++i)
            {
                for (var j = 0; j + 1 < pb.Count; ++j)
                {
                    if (!segmentsMeet(pa[i], pa[i + 1], pb[j], pb[j + 1], out var q))
                        continue;
                    // Alternate projections move the polyline crossing onto both curves.
                    for (var k = 0; k < 20; ++k)
                        q = other.Project(Project(q).XYZPoint).XYZPoint;
                    if (Distance(q) > c_hitTol || results.Cast<IntersectionResult>().Any(r => r.XYZPoint.IsAlmostEqualTo(q, c_hitTol)))
                        continue;
                    results.add(hit(other, q));
                }
            }
            if (results.Size == 0)
                return SetComparisonResult.Disjoint;
            resultArray = results;
            return SetComparisonResult.Overlap;
        }

        private IntersectionResult hit(Curve other, XYZ q)
        {
            var t = Project(q).Parameter;
            return new IntersectionResult(q, t, 0) { UVPoint = new UV(t, other.Project(q).Parameter) };
        }

        private static bool segmentsMeet(XYZ p1, XYZ q1, XYZ p2, XYZ q2, out XYZ point)
        {
            point = null;
            XYZ d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            double a = d1.DotProduct(d1), e = d2.DotProduct(d2), b = d1.DotProduct(d2), c = d1.DotProduct(r), f = d2.DotProduct(r);
            var denom = a * e - b * b;
            if (denom <= 1e-12 * a * e)
                return false;
            var s = Math.Max(0, Math.Min(1, (b * f - c * e) / denom));
            var t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Math.Max(0, Math.Min(1, -c / a)); }
            else if (t > 1) { t = 1; s = Math.Max(0, Math.Min(1, (b - c) / a)); }
            XYZ x1 = p1 + d1 * s, x2 = p2 + d2 * t;
            if (x1.DistanceTo(x2) > c_hitTol)
                return false;
            point = (x1 + x2) / 2;
            return true;
        }
    }
}
