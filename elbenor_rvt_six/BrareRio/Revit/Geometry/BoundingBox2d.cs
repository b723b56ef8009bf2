using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.Revit.Geometry
{
    /// <summary>
    /// Axis-aligned box in the UV plane.
    /// </summary>
    public class BoundingBox2d
    {
        private UV m_min;
        private UV m_max;

        /// <summary>
        /// The two corners may be given in any order.
        /// </summary>
        public BoundingBox2d(UV a, UV b)
        {
            m_min = new UV(System.Math.Min(a.U, b.U), System.Math.Min(a.V, b.V));
            m_max = new UV(System.Math.Max(a.U, b.U), System.Math.Max(a.V, b.V));
        }

        public BoundingBox2d(IEnumerable<UV> pts)
            : this(new UV(pts.Min(p => p.U), pts.Min(p => p.V)), new UV(pts.Max(p => p.U), pts.Max(p => p.V)))
        {
        }

        public double Width { get { return m_max.U - m_min.U; } }

        public double Height { get { return m_max.V - m_min.V; } }

        public UV min()
        {
            return m_min;
        }

        public UV center()
        {
            return (m_min + m_max) * 0.5;
        }

        public UV halfwidth()
        {
            return (m_max - m_min) * 0.5;
        }

        /// <summary>
        /// Inside the box grown by tol.
        /// </summary>
        public bool contains(UV pt, double tol)
        {
            return pt.U >= m_min.U - tol && pt.U <= m_max.U + tol && pt.V >= m_min.V - tol && pt.V <= m_max.V + tol;
        }

        public bool contains(BoundingBox2d other, double tol)
        {
            return contains(other.m_min, tol) && contains(other.m_max, tol);
        }

        /// <summary>
        /// On the border within tol.
        /// </summary>
        public bool intersects(UV pt, double tol)
        {
            var inner = pt.U > m_min.U + tol && pt.U < m_max.U - tol && pt.V > m_min.V + tol && pt.V < m_max.V - tol;
            return contains(pt, tol) && !inner;
        }

        /// <summary>
        /// The boxes overlap or touch within tol.
        /// </summary>
        public bool intersects(BoundingBox2d other, double tol)
        {
            return other.m_min.U <= m_max.U + tol && other.m_max.U >= m_min.U - tol &&
                   other.m_min.V <= m_max.V + tol && other.m_max.V >= m_min.V - tol;
        }

        /// <summary>
        /// Grows the box to hold the point.
        /// </summary>
        public void insert(UV pt)
        {
            m_min = new UV(System.Math.Min(m_min.U, pt.U), System.Math.Min(m_min.V, pt.V));
            m_max = new UV(System.Math.Max(m_max.U, pt.U), System.Math.Max(m_max.V, pt.V));
        }
    }
}
