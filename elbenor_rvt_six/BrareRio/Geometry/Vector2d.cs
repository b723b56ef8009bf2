using System;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A direction in a plane.
    /// </summary>
    public class Vector2d
    {
        private readonly double m_x;
        private readonly double m_y;

        public Vector2d(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public double x() { return m_x; }
        public double y() { return m_y; }

        /// <summary>
        /// The unit vector in the same direction; the zero vector stays zero.
        /// </summary>
        public Vector2d normalize()
        {
            var len = Math.Sqrt(m_x * m_x + m_y * m_y);
            return len < 1e-15 ? new Vector2d(0, 0) : new Vector2d(m_x / len, m_y / len);
        }
    }
}
