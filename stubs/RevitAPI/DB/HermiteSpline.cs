// Stand-in for the Revit API: a cubic Hermite spline through points, parameterized by chord length.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class HermiteSpline : Curve
    {
        private readonly XYZ[] m_points;
        private readonly XYZ[] m_tangents;
        private readonly double[] m_params;

        private HermiteSpline(XYZ[] points, XYZ[] tangents, double[] parameters, double p0, double p1) : base(p0, p1)
        {
            m_points = points;
            m_tangents = tangents;
            m_params = parameters;
        }

        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic) => Create(controlPoints, periodic, null);

        /// <summary>Inner tangents follow the neighbouring points; given end tangents set only the
        /// directions at the ends.</summary>
        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic, HermiteSplineTangents tangents)
        {
            var pts = controlPoints.ToList();
            if (periodic && !pts.First().IsAlmostEqualTo(pts.Last()))
                pts.Add(pts.First());
            var n = pts.Count;
            if (n < 2)
                throw new ArgumentException("At least two points are needed.");
            var t = new double[n];
            for (var i = 1; i < n; ++i)
                t[i] = t[i - 1] + pts[i].DistanceTo(pts[i - 1]);
            var m = new XYZ[n];
            for (var i = 1; i < n - 1; ++i)
                m[i] = (pts[i + 1] - pts[i - 1]) / (t[i + 1] - t[i - 1]);
            if (periodic && n > 2)
                m[0] = m[n - 1] = (pts[1] - pts[n - 2]) / (t[1] + t[n - 1] - t[n - 2]);
            else
            {
                m[0] = (pts[1] - pts[0]) / t[1];
                m[n - 1] = (pts[n - 1] - pts[n - 2]) / (t[n - 1] - t[n - 2]);
            }
            if (tangents?.StartTangent != null)
                m[0] = tangents.StartTangent.Normalize();
            if (tangents?.EndTangent != null)
                m[n - 1] = tangents.EndTangent.Normalize();
            return new HermiteSpline(pts.ToArray(), m, t, 0, t[n - 1]);
        }

        private int segment(double t)
        {
            var k = Array.BinarySearch(m_params, t);
            k = k >= 0 ? k : ~k - 1;
            return Math.Max(0, Math.Min(m_params.Length - 2, k));
        }

        private XYZ basis(double t, int order)
        {
            var k = segment(t);
            var h = m_params[k + 1] - m_params[k];
            var s = (t - m_params[k]) / h;
            double[] w;
            if (order == 0)
                w = new[] { 2 * s * s * s - 3 * s * s + 1, s * s * s - 2 * s * s + s, -2 * s * s * s + 3 * s * s, s * s * s - s * s };
            else if (order == 1)
                w = new[] { 6 * s * s - 6 * s, 3 * s * s - 4 * s + 1, -6 * s * s + 6 * s, 3 * s * s - 2 * s };
            else
                w = new[] { 12 * s - 6, 6 * s - 4, -12 * s + 6, 6 * s - 2 };
            var p = m_points[k] * w[0] + m_tangents[k] * (w[1] * h) + m_points[k + 1] * w[2] + m_tangents[k + 1] * (w[3] * h);
            return p / Math.Pow(h, order);
        }

        internal override XYZ evaluate(double t) => basis(t, 0);

        internal override XYZ[] derivatives(double t) => new[] { basis(t, 1), basis(t, 2) };

        /// <summary>
        /// Revit picks tessellation points by its own tolerance, but this stub samples a count
        /// fixed by the number of spans, eight for each span between control points.
        /// </summary>
        public override IList<XYZ> Tessellate() => sample(8 * (m_points.Length - 1));

        public override Curve CreateReversed()
        {
            var total = m_params.Last();
            return new HermiteSpline(m_points.Reverse().ToArray(), m_tangents.Reverse().Select(v => -v).ToArray(),
                m_params.Reverse().Select(p => total - p).ToArray(), total - m_p1, total - m_p0);
        }

        public override Curve CreateTransformed(Transform transform) =>
            new HermiteSpline(m_points.Select(transform.OfPoint).ToArray(), m_tangents.Select(transform.OfVector).ToArray(),
                m_params, m_p0, m_p1);
    }
}
