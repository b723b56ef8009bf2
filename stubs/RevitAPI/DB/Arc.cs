// Stand-in for the Revit API: a circular arc; its raw parameter is the angle from its X direction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Arc : Curve
    {
        private readonly XYZ m_center;
        private readonly double m_radius;
        private readonly XYZ m_x;
        private readonly XYZ m_y;

        private Arc(XYZ center, double radius, XYZ x, XYZ y, double p0, double p1) : base(p0, p1)
        {
            m_center = center;
            m_radius = radius;
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// Revit throws for a radius that is not greater than zero; this overload builds the arc
        /// from whatever radius and angles it is given.
        /// </summary>
        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
            new Arc(plane.Origin, radius, plane.XVec, plane.YVec, startAngle, endAngle);

        /// <summary>
        /// Revit throws unless both axes are of unit length and perpendicular; this stub normalizes
        /// them instead and does not check that they are perpendicular.
        /// </summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new Arc(center, radius, xAxis.Normalize(), yAxis.Normalize(), startAngle, endAngle);

        public XYZ Center => m_center;

        public double Radius => m_radius;

        public XYZ Normal => m_x.CrossProduct(m_y);

        /// <summary>An unbound arc is its whole circle.</summary>
        public override void MakeUnbound()
        {
            m_p1 = m_p0 + 2 * Math.PI;
            m_bound = false;
        }

        /// <summary>The arc from end0 through pointOnArc to end1.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - end1, b = pointOnArc - end1, axb = a.CrossProduct(b);
            if (axb.GetLength() <= XYZ.c_tol * Math.Max(1.0, a.GetLength() * b.GetLength()))
                throw new ArgumentException("The points are collinear.");
            var center = end1 + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / (2 * axb.DotProduct(axb));
            var normal = (pointOnArc - end0).CrossProduct(end1 - pointOnArc).Normalize();
            var radius = center.DistanceTo(end0);
            var x = (end0 - center) / radius;
            var y = normal.CrossProduct(x);
            var v = end1 - center;
            var angle = Math.Atan2(v.DotProduct(y), v.DotProduct(x));
            return new Arc(center, radius, x, y, 0, angle <= 0 ? angle + 2 * Math.PI : angle);
        }

        internal override XYZ evaluate(double t) => m_center + (m_x * Math.Cos(t) + m_y * Math.Sin(t)) * m_radius;

        internal override XYZ[] derivatives(double t) => new[]
        {
            (m_y * Math.Cos(t) - m_x * Math.Sin(t)) * m_radius,
            -(m_x * Math.Cos(t) + m_y * Math.Sin(t)) * m_radius
        };

        public override double Length => m_radius * (m_p1 - m_p0);

        public override IList<XYZ> Tessellate() => sample(Math.Max(2, (int)Math.Ceiling((m_p1 - m_p0) / (Math.PI / 36))));

        public override IntersectionResult Project(XYZ point)
        {
            var v = point - m_center;
            var t = Math.Atan2(v.DotProduct(m_y), v.DotProduct(m_x));
            while (t < m_p0) t += 2 * Math.PI;
            while (t >= m_p0 + 2 * Math.PI) t -= 2 * Math.PI;
            if (m_bound && t > m_p1)
                t = new[] { m_p0, m_p1 }.OrderBy(e => evaluate(e).DistanceTo(point)).First();
            return new IntersectionResult(evaluate(t), t, evaluate(t).DistanceTo(point));
        }

        public override Curve CreateOffset(double offsetDist, XYZ referenceVector) =>
            Create(offsetPoint(m_p0, offsetDist, referenceVector), offsetPoint(m_p1, offsetDist, referenceVector),
                offsetPoint((m_p0 + m_p1) / 2, offsetDist, referenceVector));

        public override Curve CreateReversed() => Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));

        public override Curve CreateTransformed(Transform transform) =>
            Create(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)), transform.OfPoint(Evaluate(0.5, true)));
    }
}
