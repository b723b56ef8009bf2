// Stand-in for the Revit API: a straight curve; its raw parameter is the distance from its origin.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Line : Curve
    {
        /// <summary>Shorter curves are refused, as Revit refuses them.</summary>
        internal const double c_shortCurveTolerance = 2.5602645572916664E-03;

        private readonly XYZ m_origin;
        private readonly XYZ m_direction;

        private Line(XYZ origin, XYZ direction, double p0, double p1) : base(p0, p1)
        {
            m_origin = origin;
            m_direction = direction;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            var length = endpoint1.DistanceTo(endpoint2);
            if (length < c_shortCurveTolerance)
                throw new ArgumentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, (endpoint2 - endpoint1) / length, 0, length);
        }

        /// <summary>The line through origin along direction, without ends.</summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, direction.Normalize(), 0, 0) { m_bound = false };

        public XYZ Origin => m_origin;

        public XYZ Direction => m_direction;

        internal override XYZ evaluate(double t) => m_origin + m_direction * t;

        internal override XYZ[] derivatives(double t) => new[] { m_direction, XYZ.Zero };

        internal double distanceToLine(XYZ p) => (p - m_origin).CrossProduct(m_direction).GetLength();

        public override double Length => m_p1 - m_p0;

        public override IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };

        public override IntersectionResult Project(XYZ point)
        {
            var t = (point - m_origin).DotProduct(m_direction);
            if (m_bound)
                t = Math.Max(m_p0, Math.Min(m_p1, t));
            return new IntersectionResult(evaluate(t), t, evaluate(t).DistanceTo(point));
        }

        public override Curve CreateOffset(double offsetDist, XYZ referenceVector) =>
            CreateBound(offsetPoint(m_p0, offsetDist, referenceVector), offsetPoint(m_p1, offsetDist, referenceVector));

        public override Curve CreateReversed() =>
            m_bound ? CreateBound(GetEndPoint(1), GetEndPoint(0)) : CreateUnbound(m_origin, -m_direction);

        public override Curve CreateTransformed(Transform transform) =>
            m_bound ? CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)))
                : CreateUnbound(transform.OfPoint(m_origin), transform.OfVector(m_direction));
    }
}
