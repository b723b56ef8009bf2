using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A direction or displacement in space. A default vector is the zero vector, which the
    /// evaluating methods fill in place.
    /// </summary>
    public class Vector3d
    {
        private double m_x;
        private double m_y;
        private double m_z;

        public Vector3d() { }

        public Vector3d(double x, double y) : this(x, y, 0) { }

        public Vector3d(double x, double y, double z)
        {
            set(x, y, z);
        }

        public double x() { return m_x; }
        public double y() { return m_y; }
        public double z() { return m_z; }

        internal void set(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        internal void set(Vector3d v)
        {
            set(v.m_x, v.m_y, v.m_z);
        }

        public double length()
        {
            return Math.Sqrt(dot(this));
        }

        public double dot(Vector3d v)
        {
            return m_x * v.m_x + m_y * v.m_y + m_z * v.m_z;
        }

        public Vector3d crossProduct(Vector3d v)
        {
            return new Vector3d(m_y * v.m_z - m_z * v.m_y, m_z * v.m_x - m_x * v.m_z, m_x * v.m_y - m_y * v.m_x);
        }

        /// <summary>
        /// The unit vector in the same direction; the zero vector stays zero.
        /// </summary>
        public Vector3d normalize()
        {
            var len = length();
            return len < 1e-15 ? new Vector3d() : this * (1.0 / len);
        }

        /// <summary>
        /// The two directions are parallel or opposite, within tol of the angle between them
        /// (radians); a zero vector is parallel to none.
        /// </summary>
        public bool isParallelTo(Vector3d v, double tol)
        {
            double a = length(), b = v.length();
            if (a < 1e-15 || b < 1e-15)
            {
                return false;
            }
            return crossProduct(v).length() / (a * b) <= Math.Sin(tol);
        }

        public Vector3d reverse()
        {
            return this * -1.0;
        }

        public Vector3d reversed()
        {
            return reverse();
        }

        /// <summary>
        /// The vector rotated by the axes of the transformation; the translation does not apply.
        /// </summary>
        public Vector3d transform(Xform xf)
        {
            return xf.ofVector(this);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.m_x * s, a.m_y * s, a.m_z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => a * (1.0 / s);
    }
}
