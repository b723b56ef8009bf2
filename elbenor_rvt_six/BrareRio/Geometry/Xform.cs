using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A coordinate system: an origin and three axes. The evaluation of a curve fills one with
    /// the point (origin), the tangent (x axis) and the two normal directions. A default Xform is
    /// the identity.
    /// </summary>
    public class Xform
    {
        private Point3d m_origin = new Point3d();
        private Vector3d m_x = new Vector3d(1, 0, 0);
        private Vector3d m_y = new Vector3d(0, 1, 0);
        private Vector3d m_z = new Vector3d(0, 0, 1);

        public Xform() { }

        public Point3d origin() { return m_origin; }
        public Vector3d x_axis() { return m_x; }
        public Vector3d y_axis() { return m_y; }
        public Vector3d z_axis() { return m_z; }

        internal void set(Point3d origin, Vector3d x, Vector3d y, Vector3d z)
        {
            m_origin = new Point3d(origin.x(), origin.y(), origin.z());
            m_x = new Vector3d(x.x(), x.y(), x.z());
            m_y = new Vector3d(y.x(), y.y(), y.z());
            m_z = new Vector3d(z.x(), z.y(), z.z());
        }

        public static Xform translation(Vector3d v)
        {
            var res = new Xform();
            res.m_origin = new Point3d(v.x(), v.y(), v.z());
            return res;
        }

        public Vector3d ofVector(Vector3d v)
        {
            return m_x * v.x() + m_y * v.y() + m_z * v.z();
        }

        public Point3d ofPoint(Point3d p)
        {
            return m_origin + ofVector(p.asVector());
        }

        /// <summary>
        /// The inverse transformation, for axes that are orthonormal: it maps global coordinates
        /// to coordinates in this system.
        /// </summary>
        public Xform inverse()
        {
            var res = new Xform();
            res.m_x = new Vector3d(m_x.x(), m_y.x(), m_z.x());
            res.m_y = new Vector3d(m_x.y(), m_y.y(), m_z.y());
            res.m_z = new Vector3d(m_x.z(), m_y.z(), m_z.z());
            res.m_origin = new Point3d() - res.ofVector(m_origin.asVector());
            return res;
        }

        /// <summary>
        /// Rotates the system in place by angle (radians, by the right-hand rule about axis) about
        /// the line through center along axis.
        /// </summary>
        public void rotate(double angle, Point3d center, Vector3d axis)
        {
            var k = axis.normalize();
            Func<Vector3d, Vector3d> rot = v => v * Math.Cos(angle) + k.crossProduct(v) * Math.Sin(angle) + k * (k.dot(v) * (1 - Math.Cos(angle)));
            m_origin = center + rot(m_origin - center);
            m_x = rot(m_x);
            m_y = rot(m_y);
            m_z = rot(m_z);
        }
    }
}
