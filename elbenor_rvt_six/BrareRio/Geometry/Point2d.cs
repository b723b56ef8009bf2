/*
 * A pair of plane coordinates set once by the constructor; ScalarFunction samples its functions
 * into lists of them.
 */
namespace BrareRio.Geometry
{
    /// <summary>
    /// A point in a plane.
    /// </summary>
    public class Point2d
    {
        private readonly double m_x;
        private readonly double m_y;

        public Point2d(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public double x() { return m_x; }
        public double y() { return m_y; }
    }
}
