using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A point in space. A default point is the origin, which the evaluating methods fill in
    /// place.
    /// </summary>
    public class Point3d
    {
        private double m_x;
        private double m_y;
        private double m_z;

        public Point3d() { }

        public Point3d(double x, double y) : this(x, y, 0) { }

        public Point3d(double x, double y, double z)
        {
            set(x, y, z);
        }

        public static Point3d Origin => new Point3d();

        public double x() { return m_x; }
        public double y() { return m_y; }
        public double z() { return m_z; }

        /// <summary>
        /// The point read as a parameter: its x, the station of a point (station, value) of a
        /// profile.
        /// </summary>
        public double param() { return m_x; }

        internal void set(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        internal void set(Point3d pt)
        {
            set(pt.m_x, pt.m_y, pt.m_z);
        }

        public double distanceTo(Point3d pt)
        {
            return (this - pt).length();
        }

        /// <summary>
        /// The projection to the XY plane (z = 0).
        /// </summary>
        public Point3d convertToXY()
        {
            return new Point3d(m_x, m_y, 0);
        }

        /// <summary>
        /// The projection to the XZ plane (y = 0).
        /// </summary>
        public Point3d convertToXZ()
        {
            return new Point3d(m_x, 0, m_z);
        }

        /// <summary>
        /// The distance of the projections to the XY plane (the Z coordinates left out).
        /// </summary>
        public double distanceToXY(Point3d pt)
        {
            return Math.Sqrt((m_x - pt.m_x) * (m_x - pt.m_x) + (m_y - pt.m_y) * (m_y - pt.m_y));
        }

        public bool coincidesWithXZ(Point3d pt, double tol)
        {
            return distanceToXZ(pt) <= tol;
        }

        /// <summary>
        /// The distance of the projections to the XZ plane (the Y coordinates left out).
        /// </summary>
        public double distanceToXZ(Point3d pt)
        {
            return Math.Sqrt((m_x - pt.m_x) * (m_x - pt.m_x) + (m_z - pt.m_z) * (m_z - pt.m_z));
        }

        public Vector3d asVector()
        {
            return new Vector3d(m_x, m_y, m_z);
        }

        public Point3d transform(Xform xf)
        {
            return xf.ofPoint(this);
        }

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.m_x + v.x(), p.m_y + v.y(), p.m_z + v.z());
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.m_x - v.x(), p.m_y - v.y(), p.m_z - v.z());
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    }
}
