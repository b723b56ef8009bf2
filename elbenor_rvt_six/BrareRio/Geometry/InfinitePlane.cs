using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// The unbounded plane through an origin, normal to a direction.
    /// </summary>
    public class InfinitePlane
    {
        private readonly Point3d m_origin;
        private readonly Vector3d m_normal;

        public InfinitePlane(Point3d origin, Vector3d normal)
        {
            m_origin = new Point3d(origin.x(), origin.y(), origin.z());
            m_normal = normal.normalize();
        }

        public Point3d origin() { return m_origin; }
        public Vector3d normal() { return m_normal; }

        /// <summary>
        /// Positive on the side the normal points to.
        /// </summary>
        public double signedDistanceTo(Point3d pt)
        {
            return (pt - m_origin).dot(m_normal);
        }

        public double distanceTo(Point3d pt)
        {
            return Math.Abs(signedDistanceTo(pt));
        }

        /// <summary>
        /// Where the ray from start along dir meets the plane: start + t dir. False when the ray
        /// runs parallel to the plane or away from it.
        /// </summary>
        public bool intersect(Point3d start, Vector3d dir, ref double t)
        {
            var d = dir.dot(m_normal);
            if (Math.Abs(d) < 1e-12)
            {
                return false;
            }
            var res = -signedDistanceTo(start) / d;
            if (res < 0)
            {
                return false;
            }
            t = res;
            return true;
        }
    }
}
