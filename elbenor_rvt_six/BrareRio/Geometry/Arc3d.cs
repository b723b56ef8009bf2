/*
 * Builds a circular arc through three points and evaluates it by length along it. create finds the
 * circumcentre from the cross product of the two chords from start. It sets a unit frame in the
 * arc's plane, with u pointing toward start, and stores the angle of end in that frame. evaluate
 * turns a length into an angle about the centre.
 */
using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A circular arc parametrised by its length from the start point: domain [0, length].
    /// </summary>
    public class Arc3d : IFCurve3d
    {
        public const double QUARTER_CIRCLE_RAD = Math.PI / 2;

        private readonly Point3d m_center;
        private readonly Vector3d m_u;
        private readonly Vector3d m_v;
        private readonly double m_radius;
        private readonly double m_angle;

        private Arc3d(Point3d center, Vector3d u, Vector3d v, double radius, double angle)
        {
            m_center = center;
            m_u = u;
            m_v = v;
            m_radius = radius;
            m_angle = angle;
        }

        /// <summary>
        /// The arc from start to end through a third point on it; null when the three points lie
        /// on one line.
        /// </summary>
        public static Arc3d create(Point3d start, Point3d end, Point3d onArc)
        {
            var a = onArc - start;
            var b = end - start;
            var n = a.crossProduct(b);
            var nn = n.dot(n);
            // nn is the squared length of the chords' cross product; below 1e-18 the chords are
            // all but parallel and no circle fits.
            if (nn < 1e-18)
            {
                return null;
            }
            // Circumcentre of the triangle start, onArc, end.
            var c = start + (n.crossProduct(a) * b.dot(b) + b.crossProduct(n) * a.dot(a)) * (0.5 / nn);
            var u = (start - c).normalize();
            var radius = start.distanceTo(c);
            // v lies a quarter turn from u about the plane normal, so angles measured from u
            // toward v run from start through onArc to end.
            var v = n.normalize().crossProduct(u);
            Func<Point3d, double> angleOf = p =>
            {
                var ang = Math.Atan2((p - c).dot(v), (p - c).dot(u));
                // Atan2 returns values in (-π, π]; adding 2π to negatives makes the sweep run over
                // [0, 2π), so an end at -π/2 gives a sweep of 3π/2.
                return ang < 0 ? ang + 2 * Math.PI : ang;
            };
            return new Arc3d(c, u, v, radius, angleOf(end));
        }

        public double radius()
        {
            return m_radius;
        }

        public Point3d center()
        {
            return m_center;
        }

        protected override Interval naturalDomain()
        {
            // The length of the arc is radius times sweep: radius 2 and sweep π give [0, 2π].
            return new Interval(0, m_radius * m_angle);
        }

        protected override void evaluate(double t, Point3d pt, Vector3d deriv)
        {
            // Dividing the length by the radius gives the angle, so the derivative below is a unit
            // vector.
            var phi = t / m_radius;
            pt.set(m_center + m_u * (m_radius * Math.Cos(phi)) + m_v * (m_radius * Math.Sin(phi)));
            deriv.set(m_u * -Math.Sin(phi) + m_v * Math.Cos(phi));
        }

        protected override Curve3d copy()
        {
            return new Arc3d(m_center, m_u, m_v, m_radius, m_angle);
        }

        public override Type objectType()
        {
            return Type.Arc;
        }
    }
}
