using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Geometry
{
    /// <summary>
    /// A function of station through supporting points (x, y): between two points it runs as
    /// the type of the first of them says. Beyond the first and last point it keeps their
    /// values.
    /// </summary>
    public class SegmentalBezierFunction : ScalarFunction
    {
        /// <summary>
        /// A point of the function with the inclination dy (slope) it may leave with.
        /// </summary>
        public class SupportingPoint
        {
            /// <summary>
            /// How the function runs from this point to the next: LINEAR straight; QUADRATIC a
            /// parabola leaving with the inclination dy_value; INTEGRATED a parabola leaving with
            /// the slope the function arrives with (dy_value at the first point), so the slope
            /// has no kink; RELATIVE and SCALED straight, as the value runs in proportion to the
            /// length between the points.
            /// </summary>
            public enum Type
            {
                LINEAR,
                QUADRATIC,
                INTEGRATED,
                RELATIVE,
                SCALED
            }

            public Type type { get; set; }
            public double x_value { get; set; }
            public double y_value { get; set; }
            public double dy_value { get; set; }
        }

        private readonly List<SupportingPoint> m_points;
        // Start slope and quadratic coefficient of each segment.
        private readonly double[] m_slopes;
        private readonly double[] m_quad;

        private SegmentalBezierFunction(List<SupportingPoint> points, string name)
        {
            m_points = points;
            Name = name;
            var n = points.Count;
            m_slopes = new double[Math.Max(n - 1, 0)];
            m_quad = new double[Math.Max(n - 1, 0)];
            double arriving = n > 0 ? points[0].dy_value : 0;
            for (int i = 0; i + 1 < n; ++i)
            {
                double h = points[i + 1].x_value - points[i].x_value, dy = points[i + 1].y_value - points[i].y_value;
                double g = dy / h;
                switch (points[i].type)
                {
                    case SupportingPoint.Type.QUADRATIC:
                        g = points[i].dy_value;
                        break;
                    case SupportingPoint.Type.INTEGRATED:
                        g = arriving;
                        break;
                }
                m_slopes[i] = g;
                m_quad[i] = (dy - g * h) / (h * h);
                arriving = g + 2 * m_quad[i] * h;
            }
        }

        public string Name { get; }

        /// <summary>
        /// The function through the points, sorted by x; null for no point or two points at one
        /// x.
        /// </summary>
        public static SegmentalBezierFunction create(SupportingPoint_Vector points, string name)
        {
            var pts = points.OrderBy(p => p.x_value).ToList();
            if (!pts.Any())
            {
                return null;
            }
            for (int i = 1; i < pts.Count; ++i)
            {
                if (pts[i].x_value - pts[i - 1].x_value <= 0)
                {
                    return null;
                }
            }
            return new SegmentalBezierFunction(pts, name);
        }

        public override Interval x_range()
        {
            return new Interval(m_points.First().x_value, m_points.Last().x_value);
        }

        public override double eval(double x)
        {
            if (x <= m_points.First().x_value)
            {
                return m_points.First().y_value;
            }
            if (x >= m_points.Last().x_value)
            {
                return m_points.Last().y_value;
            }
            int i = 0;
            while (x > m_points[i + 1].x_value)
            {
                ++i;
            }
            var u = x - m_points[i].x_value;
            return m_points[i].y_value + m_slopes[i] * u + m_quad[i] * u * u;
        }
    }
}
